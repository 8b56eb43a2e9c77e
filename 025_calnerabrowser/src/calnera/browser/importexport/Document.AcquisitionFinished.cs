using System;

namespace calnera.browser
{
    /// <summary>How the pixels of a finished acquisition or import were stored.</summary>
    [Flags]
    public enum AcquisitionFinishedFlags
    {
        NONE = 0,
        JPEG_COMPRESSED = 1
    }

    /// <summary>Tells that an acquisition or import into a document has finished.</summary>
    public class AcquisitionFinishedEventArgs : EventArgs
    {
        public AcquisitionFinishedEventArgs(string source, AcquisitionFinishedFlags flags)
        {
            Source = source;
            Flags = flags;
        }

        /// <summary>What wrote the pixels, for example "Import from file".</summary>
        public string Source { get; }

        public AcquisitionFinishedFlags Flags { get; }
    }

    public partial class Document
    {
        /// <summary>For documents without an image stack that stand in for one while an import writes a file.</summary>
        protected Document()
        {
        }

        /// <summary>Raised once an acquisition or import into the document has finished.</summary>
        public event EventHandler<AcquisitionFinishedEventArgs> AcquisitionFinished;

        /// <summary>Tells the document's listeners that an acquisition or import has finished.</summary>
        public virtual void fireAcquisitionFinished(AcquisitionFinishedEventArgs args)
        {
            OnAcquisitionFinished(args);
        }

        protected void OnAcquisitionFinished(AcquisitionFinishedEventArgs args)
        {
            AcquisitionFinished?.Invoke(this, args);
        }
    }
}
