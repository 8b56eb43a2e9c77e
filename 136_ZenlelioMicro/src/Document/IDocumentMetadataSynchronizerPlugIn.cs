namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Keeps the properties of documents of some type and the metadata of their assets in step:
    /// each plug-in names the document types it handles and copies values both ways.
    /// </summary>
    public interface IDocumentMetadataSynchronizerPlugIn
    {
        bool SupportsDocumentType(Type documentType);

        void UpdateDocumentFromMetadata(DocumentBase document, AssetMetadata metadata);

        void UpdateMetadataFromDocument(AssetMetadata metadata, DocumentBase document);
    }

    /// <summary>
    /// The metadata of an asset (a stored document): named values, such as "Scaling.Reflector".
    /// </summary>
    public class AssetMetadata
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);

        /// <summary>The values by name.</summary>
        public IReadOnlyDictionary<string, object> Values => values;

        /// <summary>Sets the value of the name; null removes it.</summary>
        public void SetValue(string name, object value)
        {
            if (value == null)
            {
                values.Remove(name);
            }
            else
            {
                values[name] = value;
            }
        }
    }
}
