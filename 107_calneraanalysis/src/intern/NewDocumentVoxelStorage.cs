/*
 * Creates a new document file holding a single scope built from the extent, then writes voxels
 * into it. Open creates the parent folder first, because the file cannot be created without it.
 * Close saves only when changes are kept and saving is requested, and it always disposes the
 * storage.
 */
using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using System;
using System.IO;

namespace calnera.analysis.intern
{
    /// <summary>
    /// A voxel storage for new documents. Can be set to overwrite an existing document.
    /// The parent-folder of the file will be created if it didn't exist before.
    /// </summary>
    class NewDocumentVoxelStorage : AbstractFileVoxelStorage
    {

        public NewDocumentVoxelStorage(IAnalysisSite site, Extent extent, IReaderWriterMetricFactory metricFactory) : base(site, extent, metricFactory)
        {
        }

        public NewDocumentVoxelStorage(Extent extent, IReaderWriterMetricFactory metricFactory) : this(AnalysisCore.Site, extent, metricFactory)
        {
        }

        internal void Open(string filename, string scopeName, string compression, Extent extent)
        {
            string dir = Directory.GetParent(filename).FullName;
            // DirectoryInfo.Create does nothing when the folder already exists, so an existing
            // folder is reused.
            new DirectoryInfo(dir).Create();

            var stack = new StackDescription();

            ScopeDescription scope = CreateScopeHelper.GetScopeDescription(extent, scopeName);
            stack.Scopes.Add(scope);
            stack.Compression = compression;

            IDocument doc = Site.CreateDocument(filename, stack);

            if (doc == null)
            {
                // CreateDocument signals failure with null, and the length check only picks which
                // exception to throw. A file name over 220 characters or a full path over 240
                // gives filePathTooLong. For example, a 230-character file name in a short folder
                // counts as too long.
                if (Path.GetFileName(filename).Length > 220 || filename.Length > 240)
                {
                    throw new AnalysisException("Name is too long.", AnalysisExceptionType.filePathTooLong);
                }
                else
                {
                    throw new Exception("Document could not be opened");
                }
            }

            var scopeHandle = doc.ImageContainer.DefaultImage;
            // Binds this storage to the new document's default image using the given extent.
            Initialize(doc, scopeHandle, extent);
        }

        public override void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            if (IsClosed)
                return;

            try
            {
                // revertChanges wins over saveChanges: if both are true, nothing is saved.
                if (!revertChanges)
                {
                    if (saveChanges)
                        Site.SaveDocument(m_impl.Document);
                }
            }
            finally
            {
                // Runs in finally, so disposal and monitor.Done happen even when SaveDocument
                // throws.
                m_impl?.Dispose();
                m_impl = null;
                monitor.Done();
            }
        }
    }
}
