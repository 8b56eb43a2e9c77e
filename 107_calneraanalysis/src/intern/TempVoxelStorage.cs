/*
 * Provides a voxel store backed by a new document that is created from an extent's pixel type,
 * channels and cropped bounds. Without a filename the document is temporary, and Close hands it
 * back to the site before disposing the underlying implementation. Open must be called before use;
 * Close does nothing on an already closed storage.
 */
using System;
using System.IO;
using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.ImageAbstraction;

namespace calnera.analysis.intern;

internal class TempVoxelStorage : AbstractFileVoxelStorage
{
    /// <summary>
    /// Set only when Open created a temporary document, so Close knows to release it back to the
    /// site.
    /// </summary>
    private  bool isTmpDocument;

    public TempVoxelStorage(IAnalysisSite site, Extent extent, IReaderWriterMetricFactory metricFactory)
        : base(site, extent, metricFactory)
    {
    }

    public TempVoxelStorage(Extent extent, IReaderWriterMetricFactory metricFactory)
        : this(AnalysisCore.Site, extent, metricFactory)
    {
    }

    internal void Open(Extent extent, string compression)
    {
        Open(null, compression, extent);
    }

    internal void Open(string filename, string compression, Extent extent)
    {
        var channelCount = extent.Channels.Length;
        var frameCount   = extent.CroppedBounds.SizeT;
        var planeCount   = extent.CroppedBounds.SizeZ;

        // Channel, frame and plane counts and the 2D bounds all come from the cropped extent, so
        // the document matches the region being analysed.
        var stackDescription = new StackDescription(new ScopeDescription()
                                                    {PixelType = extent.PixelType, Channels = channelCount, Frames = frameCount, Planes = planeCount, Bounds = extent.CroppedBounds.Bounds2D });
        stackDescription.Compression = compression;
        IDocument document;

        if (String.IsNullOrEmpty(filename))
        {
            document = Site.CreateTemporaryDocument(stackDescription);
            isTmpDocument = true;
        }
        else
        {
            document = Site.CreateDocument(filename, stackDescription);
        }

        // A null document with a long name is reported as a path-length error: for example a
        // 230-character file name or a 250-character full path gives the specific exception, while
        // any other failure gives the generic one.
        if (document == null)
        {
            var fn = Path.GetFileName(filename);
            if (!String.IsNullOrEmpty(filename) && (fn.Length > 220 || filename.Length > 240))
            {
                throw new AnalysisException("Name is too long.", AnalysisExceptionType.filePathTooLong);
            }
            throw new Exception("Document could not be opened");
        }

        var image = document.ImageContainer.DefaultImage;
        Initialize(document, image, extent);
    }

    public override void Close(
        IErrorHandler       errorHandler,
        bool                revertChanges,
        bool                saveChanges,
        IProgressMonitor    monitor)
    {
        if (IsClosed)
            return;

        // The implementation reference is cleared first, so the storage counts as closed even if
        // releasing or disposing throws.
        var temp = m_impl;
        m_impl = null;

        if (isTmpDocument)
            Site.ReleaseTemporaryDocument(temp.Document);

        if (temp != null)
            temp.Dispose();
        
        monitor.Done();
    }
}
