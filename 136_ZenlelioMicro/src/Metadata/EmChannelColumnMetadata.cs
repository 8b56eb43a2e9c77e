namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Part of the electron microscope channel settings (element <c>EmChannelColumn</c>). The settings are kept as
    /// the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class EmChannelColumnMetadata : MetadataStore
    {
        public new EmChannelColumnMetadata Clone()
        {
            var clone = new EmChannelColumnMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "EmChannelColumn" };
        }
    }
}
