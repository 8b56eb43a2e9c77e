/*
 * Adds a new scope, sized from the extent, to an existing document and writes voxels into it.
 * AddScope returns an undo command, and Close replays it through RevertCommand when changes are
 * reverted.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis.intern
{
    /// <summary>
    /// Class to write into a scope of an existing document
    /// </summary>
    class NewScopeVoxelStorage : AbstractFileVoxelStorage
    {

        private IAnalysisCommand m_undoCommand;

        public NewScopeVoxelStorage(IAnalysisSite site, Extent extent) : base(site, extent, null)
        {
        }

        public NewScopeVoxelStorage(Extent extent) : this(AnalysisCore.Site, extent)
        {
        }

        internal void Open(string filename, string scopeName, Extent extent)
        {
            IDocument doc = Site.GetDocumentForFile(filename, false);
            // Bounds come from the extent's cropped bounds, and the channel count from
            // extent.Channels.
            var bounds = CreateScopeHelper.GetPixelBounds(extent);
            IImage5D scopeHandle = Site.AddScope(doc, scopeName, bounds, extent.PixelType, out m_undoCommand);

            Initialize(doc, scopeHandle, extent);
        }

        public override void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            if (IsClosed)
                return;

            try
            {
                // saveChanges is not used; unless a revert is requested, the added scope stays in
                // the document.
                if (revertChanges)
                    Site.RevertCommand(errorHandler, m_impl.Document, m_undoCommand, false);
            }
            finally
            {
                m_impl?.Dispose();
                m_impl = null;
                monitor.Done();
            }
        }
    }
}
