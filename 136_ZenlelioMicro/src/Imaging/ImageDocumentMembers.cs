namespace Zenlelio.Micro.Imaging
{
    public partial class ImageDocument
    {
        /// <summary>
        /// Values attached to the image by id while the program works on it (such as analysis
        /// results); they are not saved with the document. Metadata texts read them by id.
        /// </summary>
        public Dictionary<string, object> AttachedMetadata { get; } = new Dictionary<string, object>();

        /// <summary>Opens the document from the file or URI with the default options.</summary>
        public void Open(string uriString)
        {
            Open(uriString, new ImageOpeningOptions());
        }

        /// <summary>True for a live image: a document fed through a live connection (<see cref="Interfaces.ILiveDocument"/>).</summary>
        public bool IsDocumentTypeLiveImage()
        {
            return this is Interfaces.ILiveDocument;
        }

        /// <summary>True while the document reads its file.</summary>
        public bool IsLoading => isLoading;

        /// <summary>True while the document is locked for reading or writing.</summary>
        public bool IsLocked => sequencer.IsLocked;
    }
}
