namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Part of the electron microscope channel settings (element <c>EmChannelDetectors</c>). The settings are kept as
    /// the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class EmChannelDetectorsMetadata : MetadataStore
    {
        public new EmChannelDetectorsMetadata Clone()
        {
            var clone = new EmChannelDetectorsMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "EmChannelDetectors" };
        }
    }
}
