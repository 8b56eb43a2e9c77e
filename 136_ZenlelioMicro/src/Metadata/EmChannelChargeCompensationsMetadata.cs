namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Part of the electron microscope channel settings (element <c>EmChannelChargeCompensations</c>). The settings are kept as
    /// the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class EmChannelChargeCompensationsMetadata : MetadataStore
    {
        public new EmChannelChargeCompensationsMetadata Clone()
        {
            var clone = new EmChannelChargeCompensationsMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "EmChannelChargeCompensations" };
        }
    }
}
