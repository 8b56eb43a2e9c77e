/*
 * Opens an existing document and appends the extent's channels to one of its images, then writes
 * voxels there through a VoxelStorageImpl. Open must run before Close, because Close reverts with
 * m_undoCommand and reads m_impl.Document.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis.intern
{
    /// <summary>
    /// A voxel storage that writes to an existing file. Inserts some channels ("extent.Channels") of the scope.
    /// </summary>
    class NewChannelVoxelStorage : AbstractFileVoxelStorage
    {
        /// <summary>
        /// Command returned by InsertChannels; Close hands it to RevertCommand to undo the channel
        /// insertion.
        /// </summary>
        private IAnalysisCommand m_undoCommand;

        public NewChannelVoxelStorage(IAnalysisSite site, Extent extent) : base(site, extent, null)
        {
        }

        public NewChannelVoxelStorage(Extent extent) : this(AnalysisCore.Site, extent)
        {
        }

        internal void Open(string filename, string scopeId)
        {
            IDocument doc = Site.GetDocumentForFile(filename, false);
            var scope = doc.ImageContainer.GetImage(scopeId);

            // New channels go after the existing ones: with 3 existing channels and 2 in the
            // extent, they land at indices 3 and 4.
            int oldChannels = scope.Bounds.SizeC;
            m_undoCommand = Site.InsertChannels(doc, scope, oldChannels, Extent.Channels.Length);

            ChannelIdentifier[] channels = Extent.Channels;
            for (int i = 0; i < channels.Length; i++)
            {
                // Settings are read from the old source index before that index is overwritten, so
                // each new channel copies its source channel's settings.
                ChannelSettings settings = scope.GetChannelSettings(channels[i].SourceChannelIndex);
                channels[i].SourceChannelIndex = i + oldChannels;
                scope.SetChannelSettings(i + oldChannels, settings);
            }

            m_impl = new VoxelStorageImpl(Site, "Channel Voxel Storage", doc, scope, true);

        }

        public override void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            if (IsClosed)
                return;

            try
            {
                // Only a revert touches the document here; saveChanges has no effect in this
                // class.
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
