/*
 * Declares enums for pixel depth and for dimension exchange, each member with a Description text
 * and each enum tied to its own TypeConverter. It also declares an interface that transfers a
 * block of pixel values between native arrays using source and target value ranges.
 */
using System;
using System.ComponentModel;

using BrowserControls;

using calnera.data.transformation.resources;

namespace calnera.data.transformation.general
{
    /// <summary>
    /// The 10, 12 and 14 bit members are described as that many bits held in 16-bit pixels.
    /// </summary>
    [TypeConverter(typeof(PixelTypeWrapperEnumConverter))]
    public enum PixelTypeWrapper 
    {
        [Description("8 bit")]
        UInt8,

        [Description("10 bit (of 16 bit)")]
        UInt10,

        [Description("12 bit (of 16 bit)")]
        UInt12,

        [Description("14 bit (of 16 bit)")]
        UInt14,

        [Description("16 bit")]
        UInt16,

        [Description("32 bit")]
        UInt32,

        [Description("32 bit float")]
        Float32
    }

    /// <summary>
    /// Each member names, by its Description, the pair of dimensions involved.
    /// </summary>
    [TypeConverter(typeof(ExchangeModeEnumConverter))]
    public enum ExchangeMode
    {
        [Description("channels and time points")]
        CHANNELSFRAMES,

        [Description("channels and planes")]
        CHANNELSPLANES,

        [Description("time points and planes")]
        FRAMESPLANES,

        [Description("channels and components")]
        CHANNELSCOMPONENTS
    }

    interface IColorTransfer
    {
        /// <summary>
        /// pixelCount values go from sourceArray to targetArray. The source range comes as minimum,
        /// maximum and difference, and the target only as minimum and difference.
        /// </summary>
        void TransferArray(
            IntPtr sourceArray, 
            IntPtr targetArray, 
            long pixelCount,
            double sourceMinimum, 
            double sourceMaximum, 
            double sourceDifference,
            double targetMinimum, 
            double targetDifference);
    }
}
