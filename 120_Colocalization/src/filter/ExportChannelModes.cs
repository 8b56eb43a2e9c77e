namespace Colocalization.filter
{
    internal enum ExportChannelModes
    {
        /// <summary>
        /// Ways an exported channel gets its values.
        /// </summary>
        ConstantValue,
        ScaledSourceChannel,
        SourceChannel,
        /// <summary>A binary mask of the colocalized region: one channel of a constant value.</summary>
        Mask = ConstantValue,
    }
}
