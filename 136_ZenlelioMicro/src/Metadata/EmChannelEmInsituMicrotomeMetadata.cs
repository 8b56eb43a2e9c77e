namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Part of the electron microscope channel settings (element <c>EmChannelEmInsituMicrotome</c>). The settings are kept as
    /// the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class EmChannelEmInsituMicrotomeMetadata : MetadataStore
    {
        public new EmChannelEmInsituMicrotomeMetadata Clone()
        {
            var clone = new EmChannelEmInsituMicrotomeMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "EmChannelEmInsituMicrotome" };
        }
    }
}
