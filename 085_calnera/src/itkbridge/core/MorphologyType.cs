using System.ComponentModel;

namespace calnera.itkbridge.core
{
    /// <summary>
    /// The grey-value morphology operation of the morphology filter: erosion, dilation, opening
    /// (erosion then dilation) or closing (dilation then erosion).
    /// </summary>
    [TypeConverter(typeof(MorphologyTypeEnumConverter))]
    public enum MorphologyType
    {
        [Description("Erosion")]
        Erode,
        [Description("Dilation")]
        Dilate,
        [Description("Opening")]
        Opening,
        [Description("Closing")]
        Closing
    }
}
