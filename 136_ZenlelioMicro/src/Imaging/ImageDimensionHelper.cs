using System;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Converts dimensions to and from their letter code ('X' = 88 ...), the form used in CZI
    /// dimension entries and subset strings.
    /// </summary>
    public static class ImageDimensionHelper
    {
        /// <summary>The dimension of an upper-case letter, or <see cref="ImageDimension.None"/>.</summary>
        public static ImageDimension FromChar(char c)
        {
            return FromInt32(c);
        }

        /// <summary>The dimension of a letter code, or <see cref="ImageDimension.None"/>.</summary>
        public static ImageDimension FromInt32(int value)
        {
            return value != 0 && Enum.IsDefined(typeof(ImageDimension), value) ? (ImageDimension)value : ImageDimension.None;
        }

        public static int ToInt32(ImageDimension dimension)
        {
            return (int)dimension;
        }

        /// <summary>The localized name of the dimension (see <see cref="Zenlelio.Micro.Utilities.EnumLocalizationExtensions"/>).</summary>
        public static string ToLocalizedString(this ImageDimension dimension)
        {
            return Zenlelio.Micro.Utilities.EnumLocalizationExtensions.ToLocalizedString(dimension);
        }
    }
}
