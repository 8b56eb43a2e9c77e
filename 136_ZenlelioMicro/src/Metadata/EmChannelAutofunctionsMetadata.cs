namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The autofunction settings of an electron microscope channel (element <c>EmChannelAutofunctions</c>). The
    /// settings are kept as the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class EmChannelAutofunctionsMetadata : MetadataStore
    {
        public new EmChannelAutofunctionsMetadata Clone()
        {
            var clone = new EmChannelAutofunctionsMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "EmChannelAutofunctions" };
        }
    }
}
