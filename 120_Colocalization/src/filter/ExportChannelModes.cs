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
    }
}
