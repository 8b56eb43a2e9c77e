namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The processing operations applied to a detector channel (element <c>Processing</c>). The operations are
    /// kept as the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class ProcessingProcessingOperationMetaDataCollection : MetadataStore
    {
        protected override string[] GetSchemaPath()
        {
            return new[] { "Processing" };
        }
    }
}
