namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Part of the electron microscope channel settings (element <c>EmChannelFrameAveraging</c>). The settings are kept as
    /// the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class EmChannelFrameAveragingMetadata : MetadataStore
    {
        public new EmChannelFrameAveragingMetadata Clone()
        {
            var clone = new EmChannelFrameAveragingMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "EmChannelFrameAveraging" };
        }
    }
}
