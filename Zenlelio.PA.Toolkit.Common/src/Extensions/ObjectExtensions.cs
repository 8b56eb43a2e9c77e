using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.PA.Toolkit.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>True when the value equals one of the candidates.</summary>
        public static bool In<T>(this T value, params T[] candidates)
        {
            return candidates.Contains(value, EqualityComparer<T>.Default);
        }
    }
}
