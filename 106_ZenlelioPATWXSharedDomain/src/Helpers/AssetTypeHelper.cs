/*
 * Maps a text label to an AssetType by matching each member's Description or field name in
 * declaration order, with one fixed alias checked first.
 */
using System;
using System.Linq;
using System.Reflection;
using Zenlelio.PA.Toolkit.Common.Extensions;
using Zenlelio.PA.TWX.Shared.Domain.Thing;

namespace Zenlelio.PA.TWX.Shared.Domain.Helpers
{
    public static class AssetTypeHelper
    {
        /// <summary>
        /// "LSM" in any casing returns LSM800. All other matches are case-sensitive: "Smartzoom 5"
        /// gives Smartzoom5, but "smartzoom5" throws ArgumentException. A null content throws
        /// NullReferenceException.
        /// </summary>
        public static AssetType FromString(string content)
        {
            foreach (var entry in Enum.GetValues(typeof(AssetType)).Cast<AssetType>().Select(d => (d, typeof(AssetType).GetField(d.ToString()))).ToDictionary(d => d.Item1, d => d.Item2))
            {
                if (content.Equals("LSM", StringComparison.CurrentCultureIgnoreCase))
                {
                    return AssetType.LSM800;
                }
                if (content.Equals(entry.Key.GetDescriptionValue()))
                {
                    return entry.Key;
                }

                if (content.Equals(entry.Value.Name))
                {
                    return entry.Key;
                }
            }

            throw new ArgumentException("No Asset type could be generated from \"" + content + "\".");
        }
    }
}
