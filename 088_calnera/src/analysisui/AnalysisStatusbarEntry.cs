/*
 * Shows a status bar label that lists every drive an analysis pipeline writes to, with each
 * drive's free space, and refreshes it on document, analysis or experiment changes and every 20
 * seconds. AnalysisStatusbarEntry puts the label only into status bars. The label follows the
 * viewer's document, then that document's experiment adapter, moving its event subscriptions
 * whenever either changes. DiskSpaceUsageAnalyzer estimates output bytes per drive root from the
 * pipeline's voxel output extents. It reads free space through the Win32 GetDiskFreeSpaceEx call.
 * ExperimentAdapterExtension adds pipeline lookups for the last executed category and the ids of
 * single-instance operations.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.browser;
using calnera.browser.menus;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysisui
{
    internal class AnalysisStatusbarEntry : IMenuToolbarEntry
    {
        #region interface implementation

        public String Id { get { return "calnera.analysis.statusbar.spaceusage"; } }

        public void FillMenubar(IMenuToolBar menubar, System.Windows.Forms.ToolStripItemCollection itemCollection)
        {
            // Only status bars get the label; any other menubar kind passed to this entry gets no
            // items.
            if(menubar.Kind == MenuToolBarKind.Statusbar)
            {
                // Each call creates a new label bound to the viewer context; the label subscribes
                // to events only once it is given a parent tool strip.
                itemCollection.Add(new AnalysisStatusbarLabel(menubar.ViewerContext));
            }
        }

        #endregion
    }

    internal static class DiskSpaceUsageAnalyzer
    {
        [System.Runtime.InteropServices.DllImport(KERNEL32, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto, BestFitMapping = false)]
        static private extern bool GetDiskFreeSpaceEx(string drive, out long freeBytesForUser, out long totalBytes, out long freeBytes);
        /// <summary>
        /// Bytes per gigabyte, used with integer division, so 5,905,580,032 free bytes shows as 5
        /// GB and fractions are dropped.
        /// </summary>
        public const long GigaByteToByteFactor = (1024L * 1024L * 1024L);
        public const string KERNEL32 = "kernel32.dll";

        /// <summary>
        /// Returns the bytes free for the calling user on the given drive root, or -1 if the native
        /// call reports failure or throws; GetText checks for that -1.
        /// </summary>
        static public long AvailableFreeSpace(string drive)
        {
            try
            {
                // Only the per-user free bytes are used; the total size and total free outputs are
                // discarded.
                if (GetDiskFreeSpaceEx(drive, out var freeBytesForUser, out var _, out var _))
                {
                    return freeBytesForUser;
                }
            }
            catch (Exception)
            {
            }

            return -1L;
        }
        
        /// <summary>
        /// Maps each upper-cased drive root to the summed estimated output bytes of the pipeline's
        /// voxel-producing operations; with unexecutedOnly set, executed steps are skipped. Returns
        /// an empty map when there is no experiment or source document. Any exception ends the scan
        /// and returns the totals gathered up to that point.
        /// </summary>
        static public Dictionary<string, long> GetRequiredDiskSpace(Experiment experiment, bool unexecutedOnly = true)
        {
            var usageOnDrives = new Dictionary<string, long>();
            try
            {
                if(experiment?.SourceDocument == null)
                {
                    return usageOnDrives;
                }

                for (int i = 0; i < experiment.Pipeline.Count; i++)
                {
                    var op = experiment.Pipeline[i];
                    if(op == null)
                    {
                        continue;
                    }

                    if(unexecutedOnly && op.IsExecuted)
                    {
                        continue;
                    }

                    string path = string.Empty;
                    if (op.Operation is calnera.analysis.impl.SelectionOperation selectionOp)
                    {
                        // Selection operations count only when Scaling is below 1, and then under
                        // a generated storage file name.
                        if (selectionOp.Scaling >= 1)
                        {
                            continue;
                        }

                        path = StorageFactory.CreateUniqueVoxelStorageFilename(op, null, experiment.SourceDocument);
                    }
                    else if (op.Operation is IVoxelOperation voxelOperation)
                    {
                        // A voxel operation writing a new document counts against its chosen
                        // output path; every other output mode counts against a generated storage
                        // file name.
                        if (voxelOperation.OutputMode == VoxelOperationOutputMode.NewDocument)
                        {
                            path = voxelOperation.OutputFilePath;
                        }
                        else
                        {
                            path = StorageFactory.CreateUniqueVoxelStorageFilename(op, null, experiment.SourceDocument);
                        }
                    }
                    else if (op.Operation is calnera.analysis.impl.VoxelResultOperation voxelResultOp)
                    {
                        // NewImageSet, Replace and NewChannels count against the source document's
                        // drive, NewDocument against the user's output path, and TempDocument
                        // against a generated storage file name.
                        switch (voxelResultOp.Mode)
                        {
                            case calnera.analysis.impl.VoxelResultMode.Annotation:
                            case calnera.analysis.impl.VoxelResultMode.Undefined:
                                // Annotation and Undefined modes write no voxel data, so they take no space.
                                continue;
                            case calnera.analysis.impl.VoxelResultMode.NewImageSet: 
                            case calnera.analysis.impl.VoxelResultMode.Replace: case calnera.analysis.impl.VoxelResultMode.NewChannels: 
                                path = experiment.SourceDocument.getFilePath();
                                break;
                            case calnera.analysis.impl.VoxelResultMode.NewDocument:
                                path = voxelResultOp.OutputFilePath;
                                break;
                            case calnera.analysis.impl.VoxelResultMode.TempDocument:
                                path = StorageFactory.CreateUniqueVoxelStorageFilename(op, null, experiment.SourceDocument);
                                break;
                        }
                    }
                    else
                    {
                        // Operations of any other type add nothing to the estimate.
                        continue;
                    }

                    // First throws when the operation has no voxel output port; the outer catch
                    // then ends the whole scan.
                    var outputPort = op.Operation.OutputPorts.First(port => port.StorageType == StorageType.Voxel);
                    if (outputPort.Extent?.Channels == null|| outputPort.Extent.Channels.Length == 0)
                    {
                        continue;
                    }

                    // The first operand is cast to long, so the whole product is computed in 64
                    // bits. For example, cropped bounds with a volume of 512×512×100 = 26,214,400,
                    // with SizeT 2, 3 channels and 2-byte pixels, give 314,572,800 bytes.
                    long usage = ((long)outputPort.Extent.CroppedBounds.Volume) * outputPort.Extent.CroppedBounds.SizeT
                        * outputPort.Extent.Channels.Length * outputPort.Extent.PixelType.Info().SizeInBytes;

                    // The root is upper-cased so that "c:\" and "C:\" add into the same entry.
                    var drive = (new System.IO.FileInfo(path)).Directory.Root.FullName.ToUpper();
                    // Several operations on one drive add up; the first one creates the entry.
                    if(usageOnDrives.TryGetValue(drive, out long bytes) )
                    {
                        usageOnDrives[drive] = bytes + usage;
                    }
                    else
                    {
                        usageOnDrives[drive] = usage;
                    }
                }
            }
            catch(Exception)
            {
            }

            return usageOnDrives;
        }
    }

    /// <summary>
    /// Status bar label whose text lists drive roots with their free space. It re-reads the adapter
    /// and recomputes the text on each document, analysis or experiment change and on each timer
    /// tick.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    internal class AnalysisStatusbarLabel : System.Windows.Forms.ToolStripStatusLabel
    {
        #region private fields

        /// <summary>
        /// Current document; the label is subscribed to its AnalysisChanged event while this field
        /// is set.
        /// </summary>
        private calnera.browser.Document m_document = null;
        /// <summary>
        /// Adapter read from the current document; the label is subscribed to its ExperimentChanged
        /// event while this field is set.
        /// </summary>
        private IExperimentAdapter m_experimentAdapter = null;
        private ViewerContext m_viewerContext = null;
        /// <summary>
        /// The timer is enabled only while an experiment adapter is present.
        /// </summary>
        private System.Windows.Forms.Timer m_diskSpaceTimer = null;
        #endregion

        #region private methods

        /// <summary>
        /// Without a source document the text is cleared. Otherwise executed steps are included too
        /// (unexecutedOnly false), so the listed drives cover the whole pipeline. The per-drive
        /// sums serve only as the set of drive keys; the text shows free space, for example
        /// "Analysis stores data on C:\ (free: 120 GB), D:\ (free: unknown)".
        /// </summary>
        private void UpdateUI()
        {
            if(m_experimentAdapter?.Experiment?.SourceDocument == null)
            {
                UpdateText(string.Empty);
            }
            else
            {
                var usageOnDrives = DiskSpaceUsageAnalyzer.GetRequiredDiskSpace(m_experimentAdapter.Experiment, false);

                var info = new System.IO.FileInfo(m_experimentAdapter.Experiment.SourceDocument.getFilePath());
                // The root is derived and upper-cased the same way as in GetRequiredDiskSpace, so
                // this key matches the keys in the map.
                var drive = (new System.IO.FileInfo(info.FullName)).Directory.Root.FullName.ToUpper();
                if(!usageOnDrives.ContainsKey(drive))
                {
                    // Ensures the source document's own drive is always listed, even if no
                    // operation writes there.
                    usageOnDrives[drive] = 0;
                }

                // Drives are sorted by root name so the order stays the same across refreshes.
                UpdateText("Analysis stores data on " + String.Join(", ", usageOnDrives.OrderBy(drive => drive.Key).Select(drive => GetText(drive.Key))));
            }
        }

        private string GetText(string drive)
        {
            // Despite the variable name, this is the free byte count, or -1 when it is
            // unavailable.
            var usage = DiskSpaceUsageAnalyzer.AvailableFreeSpace(drive);

            if (usage >= 0)
            {
                return $"{drive} (free: {usage / DiskSpaceUsageAnalyzer.GigaByteToByteFactor} GB)";
            }

            return drive+" (free: unknown)";
        }

        /// <summary>
        /// Every text change goes through here, including clearing the text to an empty string.
        /// </summary>
        private void UpdateText(string text)
        {
            BrowserUI.RunAsync(() => { this.Text = text; });
        }

        #endregion

        #region constructor / overriden events

        /// <summary>
        /// The timer is created stopped; it is enabled only through the AnalysisChanged handler
        /// once an adapter exists.
        /// </summary>
        public AnalysisStatusbarLabel(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
            m_diskSpaceTimer = new System.Windows.Forms.Timer();
            m_diskSpaceTimer.Interval = 20000; // each 20sec
            m_diskSpaceTimer.Tick += m_diskSpaceTimer_Tick;
        }

        /// <summary>
        /// The timer is stopped first and turned back on only if the new state has an adapter.
        /// </summary>
        protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
        {
            base.OnParentChanged(oldParent, newParent);

            m_diskSpaceTimer.Stop();
            if (newParent == null)
            {
                // On removal the label unhooks from the viewer context and, through
                // SetDocument(null), from the document and adapter too.
                m_viewerContext.DocumentChanged -= m_viewerContext_DocumentChanged;
                SetDocument(null);
            }
            else
            {
                // On attach the label hooks the viewer context and starts from its current
                // document.
                m_viewerContext.DocumentChanged += m_viewerContext_DocumentChanged;
                SetDocument(m_viewerContext.getDocument());
            }
        }

        #endregion

        #region private handlers

        private void m_viewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            SetDocument(m_viewerContext.getDocument());
        }

        /// <summary>
        /// Moves the AnalysisChanged subscription from the old document to the new one. It then
        /// runs the analysis handler directly so the adapter, the timer and the text all match the
        /// new document.
        /// </summary>
        private void SetDocument(calnera.browser.Document document)
        {
            if(m_document != null)
            {
                m_document.AnalysisChanged -= m_document_AnalysisChanged;
            }

            m_document = document;
            if(m_document != null)
            {
                m_document.AnalysisChanged += m_document_AnalysisChanged;
            }
            // The handler ignores its arguments, so passing nulls is enough.
            m_document_AnalysisChanged(null, null);
        }

        /// <summary>
        /// The adapter is looked up again on each call because the document's stored adapter may
        /// have been added or removed; the ExperimentChanged subscription moves with it.
        /// </summary>
        private void m_document_AnalysisChanged(object sender, AnalysisChangedEventArgs e)
        {
            if(m_experimentAdapter != null )
            {
                m_experimentAdapter.ExperimentChanged -= m_experimentAdapter_ExperimentChanged;
            }

            m_experimentAdapter = PipelineService.GetExperimentAdapter(m_document);
            if (m_experimentAdapter != null)
            {
                m_experimentAdapter.ExperimentChanged += m_experimentAdapter_ExperimentChanged;
            }

            // Periodic ticks catch free-space changes that no event reports.
            m_diskSpaceTimer.Enabled = m_experimentAdapter != null;            
            UpdateUI();
        }

        private void m_experimentAdapter_ExperimentChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void m_diskSpaceTimer_Tick(object sender, EventArgs e)
        {
            UpdateUI();
        }
        #endregion
    }

    internal static class ExperimentAdapterExtension
    {
        #region public methods

        /// <summary>
        /// Returns the category of the operation just before ActiveOperationIndex. For example, an
        /// index of 3 reads item 2. Returns null when the adapter, experiment or pipeline is null
        /// or has no items.
        /// </summary>
        public static calnera.analysis.core.OperationCategory GetLastExecutedCategory(this IExperimentAdapter experimentAdapter)
        {
            var pipeline = experimentAdapter?.Experiment?.Pipeline;

            // if there is at least a pipeline step after the datasource
            if (pipeline != null && pipeline.Items.Count > 0)
            {
                // Clamping keeps an ActiveOperationIndex of 0 from giving index -1; in that case
                // item 0 is read.
                var activeIdx = Math.Max(0, pipeline.ActiveOperationIndex - 1);

                // get the last active operation
                return pipeline[activeIdx].OperationDescriptor.Category;
            }

            // otherwise there was no change to the pipeline, thus no category was changed
            return null;
        }

        /// <summary>
        /// This will return an array of ids of operations that must exist once only within a pipeline, as it's a single instance operation
        /// </summary>
        /// <returns> All id's that can only appear once</returns>
        public static string[] GetPipelineSingleInstanceOpIds(this calnera.analysis.ui.IExperimentAdapter experimentAdapter)
        {
            // Ids come in pipeline order, once per matching item, so a repeated operation gives
            // repeated ids. A null adapter, experiment or pipeline gives an empty array.
            return experimentAdapter?.Experiment?.Pipeline?.Items.Where(op => !op.OperationDescriptor.AllowMultiple).Select(el => el.OperationDescriptor.Identifier).ToArray()
                ?? Array.Empty<string>();
        }        

        #endregion
    }
}
