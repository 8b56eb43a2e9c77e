/*
 * Binds one analysis pipeline to the image document and scope it runs on, and keeps the two
 * consistent. Assigning SourceDocument moves the document event subscriptions. Those handlers
 * reset the experiment on snapshot restore, fall back to the default image when scopes disappear,
 * and reconfigure the pipeline when pixel size or bounds change, unless the runner is busy.
 * CheckDefaultOperations makes the selection operation first and the end operation last, and
 * pushes the document path and scope into the selection settings. The two other Check methods add
 * or remove helper operations through AnalysisCommands. Close detaches every handler and closes
 * the pipeline.
 */
using calnera.objectstore.commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysisui.commands;
using calnera.analysisui.documents;
using calnera.analysisui.jobs;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui
{
    public class Experiment
    {
        readonly Pipeline m_pipeline;

        public Pipeline Pipeline
        {
            get { return m_pipeline; }
        }

        string m_sourceScopeId;
        public string SourceScopeId
        {
            get { return m_sourceScopeId; }
            set
            {
                // Events fire only on a real change. Changing is raised while the old id is still
                // in place, and Changed after the new id is stored.
                if (m_sourceScopeId != value)
                {
                    // The handler is copied to a local first, so an unsubscribe between the null
                    // check and the call cannot leave a null delegate to invoke.
                    var changing = SourceScopeChanging;
                    if (changing != null)
                        changing(this, EventArgs.Empty);

                    m_sourceScopeId = value;

                    var changed = SourceScopeChanged;
                    if (changed != null)
                        changed(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// This is null when there is no document. Otherwise the current scope id is resolved
        /// against the document's image container on each read.
        /// </summary>
        public IImage5D SourceScope => SourceDocument?.ImageContainer.GetImage(SourceScopeId);

        Document m_sourceDocument;
        public Document SourceDocument
        {
            get { return m_sourceDocument; }
            set
            {
                // Handlers are detached from the outgoing document before replacing it, so its
                // events stop reaching this experiment.
                if (m_sourceDocument != null)
                {
                    m_sourceDocument.RestorePointManager.SnapshotRestoring -= OnSnapshotRestoring;
                    m_sourceDocument.RestorePointManager.SnapshotRestored -= OnSnapshotRestored;
                    m_sourceDocument.ScopeRemoved -= OnScopeRemoved;
                    m_sourceDocument.PixelSizeChanged -= OnPixelSizeChanged;
                    m_sourceDocument.ImageBoundsChanged -= OnImageBoundsChanged;
                }

                m_sourceDocument = value;

                if (value == null)
                {
                    // Clearing the document also clears the scope id, which raises the scope
                    // events if an id was set.
                    SourceScopeId = null;
                }
                else
                {
                    // The scope defaults to the container's default image, or null when there is
                    // none. It is set before the new handlers are attached.
                    SourceScopeId = value.ImageContainer.DefaultImage?.Id;
                    m_sourceDocument.RestorePointManager.SnapshotRestoring += OnSnapshotRestoring;
                    m_sourceDocument.RestorePointManager.SnapshotRestored += OnSnapshotRestored;
                    m_sourceDocument.ScopeRemoved += OnScopeRemoved;
                    m_sourceDocument.PixelSizeChanged += OnPixelSizeChanged;
                    m_sourceDocument.ImageBoundsChanged += OnImageBoundsChanged;
                }
            }
        }

        private OperationAdapter m_voxelOutputAdapter;
        public OperationAdapter VoxelOutputOperation
        {
            get
            {
                // While no voxel output has been assigned, the getter falls back to whatever item
                // is currently first in the pipeline, or null for an empty pipeline. The field
                // itself stays null, so the fallback follows later pipeline edits.
                if (m_voxelOutputAdapter == null)
                {
                    if (m_pipeline.Count == 0)
                        return null;
                    return m_pipeline.Items[0]; // Should be selection operation
                }

                return m_voxelOutputAdapter;
            }
            set
            {
                // The comparison is by reference, so assigning the same adapter again raises no
                // event.
                if (this.m_voxelOutputAdapter != value)
                {
                    this.m_voxelOutputAdapter = value;
                    if (this.VoxelOutputOperationChanged != null)
                    {
                        this.VoxelOutputOperationChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        private OperationAdapter m_previewOperation;
        public OperationAdapter PreviewOperation
        {
            get
            {
                return m_previewOperation;
            }
            set
            {
                if (this.m_previewOperation != value)
                {
                    this.m_previewOperation = value;
                    if (this.PreviewOperationChanged != null)
                    {
                        this.PreviewOperationChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler SourceScopeChanging;
        public event EventHandler SourceScopeChanged;
        public event EventHandler SavingPipeline;
        public event EventHandler VoxelOutputOperationChanged;
        public event EventHandler PreviewOperationChanged;

        #region UIDs

        readonly PipelineDescriptor m_pipelineDescriptor;
        readonly AsyncPipelineRunner m_pipelineRunner;

        #endregion

        /// <summary>
        /// Throws on a null descriptor. The pipeline id is the descriptor's PipelineId formatted
        /// with the invariant culture, so it does not vary with locale. The settings-changed
        /// subscription made here is removed again in Close.
        /// </summary>
        public Experiment(PipelineDescriptor pipelineDescriptor, IErrorHandler pipelineErrorHandler)
        {
            m_pipelineDescriptor = pipelineDescriptor ?? throw new ArgumentNullException(nameof(pipelineDescriptor));
            m_pipeline = new Pipeline(pipelineErrorHandler);
            m_pipeline.Id = pipelineDescriptor.PipelineId.ToString(CultureInfo.InvariantCulture);
            m_pipelineRunner = new AsyncPipelineRunner(this);
            m_sourceDocument = null;
            m_sourceScopeId = null;
            Pipeline.OperationSettingsChanged += OnOperationChanged;
        }

        /// <summary>
        /// AI model support is started before the experiment exists. Because of
        /// ConfigureAwait(false), the constructor may then run on a thread-pool thread rather than
        /// the caller's context.
        /// </summary>
        public static async Task<Experiment> CreateWithAiModelSupportAsync(PipelineDescriptor pipelineDescriptor, IErrorHandler pipelineErrorHandler)
        {
            await AiModelSupportProvider.AiModelSupport.StartAsync().ConfigureAwait(false);
            return new Experiment(pipelineDescriptor, pipelineErrorHandler);
        }

        public PipelineDescriptor PipelineDescriptor => m_pipelineDescriptor;

        /// <summary>
        /// SavingPipeline handlers run before the descriptor writes the pipeline, so changes they
        /// make are included in what is saved.
        /// </summary>
        public void SavePipeline()
        {
            var saving = SavingPipeline;
            if (saving != null)
                saving(this, EventArgs.Empty);

            m_pipelineDescriptor.InternalSavePipeline(m_pipeline, null);
        }

        public void CheckDefaultOperations(ViewerContext context)
        {
            var extensionRegistry = AnalysisCore.AnalysisExtensionRegistry;
            var selectionOperationDescriptor = extensionRegistry.GetOperationDescriptor("calnera.analysis.selection");
            var endOperationDescriptor = extensionRegistry.GetOperationDescriptor("calnera.analysis.endOfPipeline");

            // A selection operation is inserted when the pipeline is empty or its first item has
            // another descriptor. When a view scope exists, its channel range is preselected. For
            // example, bounds.C 2 with SizeC 3 gives channels [2, 3, 4].
            if (m_pipeline.Items.Count == 0 || m_pipeline.Items[0].OperationDescriptor != selectionOperationDescriptor)
            {
                var adapter = new OperationAdapter(selectionOperationDescriptor);

                var viewModel = context?.getStackViewModel();
                if (viewModel?.getScope() != null)
                {
                    var selOp = adapter.Operation as SelectionOperation;
                    var bounds = viewModel.getScope().Bounds;
                    selOp.Channels = Enumerable.Range(bounds.C, bounds.SizeC).ToArray();
                }

                m_pipeline.Insert(0, adapter);
            }
            // By this point item 0 carries the selection descriptor, so the cast relies on that
            // descriptor producing a SelectionOperation.
            var selectionOperation = m_pipeline.Items[0].Operation as SelectionOperation;
            var selOpSettings = selectionOperation.Settings;
            IImage5D scope = null;
            // FilePath is filled only when a document exists. The image set and scope switch
            // happen only when the current scope id resolves to an image.
            if (m_sourceDocument != null)
            {
                selOpSettings.FilePath = m_sourceDocument.getFilePath();
                scope = m_sourceDocument.ImageContainer.GetImage(m_sourceScopeId);
            }
            if (scope != null)
            {
                selOpSettings.ImageSetId = scope.Id;
                selOpSettings.SwitchToScope(scope);
            }
            selectionOperation.Settings = selOpSettings;

            // The list cannot be empty here, because a selection item was ensured above. The end
            // operation is appended only if the last item is not already one.
            if ((m_pipeline.Items[m_pipeline.Items.Count - 1].OperationDescriptor != endOperationDescriptor))
            {
                var endOpAdapter = new OperationAdapter(endOperationDescriptor);
                m_pipeline.Add(endOpAdapter);
            }
        }

        public void CheckVoxelResultOperation()
        {
            // Each index keeps the last position of its category, and -1 means the category was
            // not found.
            int vopIndex = -1, vrIndex = -1;
            for (int i = 0; i < m_pipeline.Count; i++)
            {
                var cat = m_pipeline.Items[i].OperationDescriptor.Category;
                if (cat == OperationCategory.VoxelResult)
                {
                    vrIndex = i;
                }
                if (cat == OperationCategory.VoxelOperations)
                {
                    vopIndex = i;
                }
            }

            if (vopIndex != -1 && vrIndex == -1)
            {
                // Needs Voxel Result operation
                var descriptor = AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.voxelresult");
                // The voxel result goes at the last position the pipeline allows for that
                // descriptor. If no valid range exists, nothing is added.
                var pipelineInsertRange = m_pipeline.GetInsertRange(descriptor);
                if (pipelineInsertRange.IsValid)
                {
                    AnalysisCommands.AddOperation(this, descriptor, pipelineInsertRange.Last);
                }
            }

            // Only the last voxel result found is deleted per call, so a pipeline with several
            // would need repeated calls.
            if (vopIndex == -1 && vrIndex != -1)
            {
                // Remove Voxel Result operation
                AnalysisCommands.DeleteOperator(this, vrIndex);
            }
        }

        public void CheckStoreAnnotationOperation()
        {
            // add or remove the store operation depending on whether object operations are in the pipeline
            int objopIndex = -1, storeAnnoIndex = -1;
            for (int i = 0; i < m_pipeline.Count; i++)
            {
                var op = m_pipeline.Items[i].OperationDescriptor;
                var cat = op.Category;
                // The store operation is recognised by its identifier, while object operations are
                // recognised by category.
                if (op.Identifier == "calnera.analysis.store.StoreObjects")
                {
                    storeAnnoIndex = i;
                }
                if (cat == OperationCategory.CreateObjectsOperations || cat == OperationCategory.ObjectOperations)
                {
                    objopIndex = i;
                }
            }

            if (objopIndex != -1 && storeAnnoIndex == -1)
            {
                // Needs StoreAnnotation operation
                var descriptor = AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.store.StoreObjects");
                var pipelineInsertRange = m_pipeline.GetInsertRange(descriptor);
                if (pipelineInsertRange.IsValid)
                {
                    AnalysisCommands.AddOperation(this, descriptor, pipelineInsertRange.Last);
                }
            }

            if (objopIndex == -1 && storeAnnoIndex != -1)
            {
                // Remove StoreAnnotation operation
                AnalysisCommands.DeleteOperator(this, storeAnnoIndex);
            }
        }

        /// <summary>
        /// Describes the storage that results should go to. The first VoxelResultOperation in the
        /// pipeline decides the shape. Used as an object target, it takes its shape entirely from
        /// that operation's output extent. In annotation mode, it takes the source scope's shape
        /// with enough channels to hold the highest output channel index. In every other case,
        /// including when no such operation exists, the source scope's shape is used.
        /// </summary>
        public ScopeDescription GetResultStorageScopeDescription()
        {
            if (Pipeline == null || Pipeline.Count == 0)
                return null;

            var operation = Pipeline.Items.FirstOrDefault(op => op.Operation is VoxelResultOperation)?.Operation;

            if (operation is VoxelResultOperation voxOprator)
            {
                if (voxOprator.UseAsObjectTarget)
                {
                    var extent = voxOprator.GetPrimaryOutputPort().Extent;
                    if (extent == null) return null;
                    // The extent's own channel array sets the count, which is 0 when it is null. A
                    // missing extent yields null instead of a description.
                    var channelCount = extent.Channels == null ? 0 : extent.Channels.Length;
                    return new ScopeDescription("",
                        channelCount, extent.PixelType, extent.CroppedBounds.SizeT, extent.CroppedBounds.SizeZ, extent.CroppedBounds.Bounds2D)
                    { PixelSize = extent.PixelSize }; ;
                }
                if (voxOprator.Mode == VoxelResultMode.Annotation)
                {
                    var extent = voxOprator.GetPrimaryOutputPort().Extent;
                    if (extent?.Channels == null || extent.Channels.Length == 0)
                        return FromSourceScope();
                    // The channel count is the highest index plus one, not the number of channels.
                    // For example, output indices 0 and 3 give 4 channels.
                    var maxChannelIdx = extent.Channels.Max(chIn => chIn.ChannelIndex);

                    return FromSourceScope(maxChannelIdx + 1);
                }
            }
            return FromSourceScope();
        }

        /// <summary>
        /// Returns null when there is no source image or no selection operation. A channelCount of
        /// zero or less means the count is derived here.
        /// </summary>
        private ScopeDescription FromSourceScope(int channelCount = -1)
        {
            var sourceImage = SourceScope;
            if (sourceImage == null)
                return null;

            var selOp = Compatibility.GetSelectionOperation(Pipeline);
            if (selOp == null)
                return null;

            PixelBounds bounds = sourceImage.Bounds;
            if (channelCount <= 0)
            {
                var ch = selOp.Channels;
                if (ch.Any())
                {
                    // The count covers both the scope and the highest selected channel. For
                    // example, SizeC 3 with selected channels {1, 4} gives max(3, 5) = 5.
                    var allChannels = Math.Max(bounds.SizeC, ch.Max() + 1);
                    channelCount = allChannels;
                }
                else
                {
                    channelCount = bounds.SizeC;
                }
            }
            return new ScopeDescription("",
                                channelCount, sourceImage.PixelType, bounds.SizeT, bounds.SizeZ, bounds.Bounds2D)
            { PixelSize = sourceImage.PixelSize }; ;
        }

        public AsyncPipelineRunner PipelineRunner => m_pipelineRunner;

        public bool IsLocked => m_pipeline.SyncRoot.IsLocked;

        /// <summary>
        /// Rolls back the object store of every active document plus the source document, then
        /// resets the runner. Each rollback sits between BeginObjectUpdate and EndObjectUpdate. A
        /// failure is logged rather than thrown, so EndObjectUpdate still runs and the remaining
        /// documents are still processed. The method always returns true.
        /// </summary>
        public bool Reset(bool revertChanges, bool saveChanges)
        {
            IList<IDocument> documents = m_pipeline.ActiveDocuments;
            if (m_sourceDocument!= null && !documents.Contains(m_sourceDocument))
                documents.Add(m_sourceDocument);
            foreach (Document document in documents)
            {
                if (document != null && document.ImageContainer != null)
                {
                    document.BeginObjectUpdate(true);
                    try
                    {
                        DocumentObjectStore.GetStore(document, true).Rollback();
                    }
                    catch (Exception ex)
                    {
                        Log4NetCompatibility.Error(LogManager.GetLogger(typeof(Experiment)), "Error on Reset", ex);
                    }
                    document.EndObjectUpdate(true);
                }
            }

            PipelineRunner.ResetAll(revertChanges, saveChanges);

            return true;
        }

        /// <summary>
        /// Mirrors the detach in the SourceDocument setter but leaves the field set. The pipeline
        /// is closed without progress reporting.
        /// </summary>
        public void Close()
        {
            if(m_sourceDocument != null)
            {
                m_sourceDocument.RestorePointManager.SnapshotRestoring -= OnSnapshotRestoring;
                m_sourceDocument.RestorePointManager.SnapshotRestored -= OnSnapshotRestored;
                m_sourceDocument.ScopeRemoved -= OnScopeRemoved;
                m_sourceDocument.PixelSizeChanged -= OnPixelSizeChanged;
                m_sourceDocument.ImageBoundsChanged -= OnImageBoundsChanged;
            }
            if (Pipeline != null)
            {
                Pipeline.OperationSettingsChanged -= OnOperationChanged;
                Pipeline.Close(new NullProgressMonitor());
            }
        }

        /// <summary>
        /// Pixel size changes are ignored while the runner is busy. Otherwise every operation is
        /// reconfigured.
        /// </summary>
        private void OnPixelSizeChanged(object sender, ScopeEventArgs e)
        {
            if (PipelineRunner.IsBusy)
            {
                return;
            }
            Pipeline.ConfigureAll();
        }

        private void OnImageBoundsChanged(object sender, ImageBoundsEventArgs e)
        {
            if (PipelineRunner.IsBusy)
            {
                return;
            }
            Pipeline.ConfigureAll();
        }

        /// <summary>
        /// After a restore of the source document, the scope is reset to the container's default
        /// image. Restores of other documents are ignored.
        /// </summary>
        private void OnSnapshotRestored(object sender, SnapshotEventArgs args)
        {
            if (sender == m_sourceDocument && m_sourceDocument != null)
            {
                SourceScopeId = m_sourceDocument.ImageContainer.DefaultImage?.Id;
            }
        }

        /// <summary>
        /// A restore of the source document first resets the experiment, with revertChanges false
        /// and saveChanges true.
        /// </summary>
        private void OnSnapshotRestoring(object sender, SnapshotEventArgs args)
        {
            if (sender == m_sourceDocument && m_sourceDocument != null)
            {
                Reset(false, true);
            }
        }

        private void OnScopeRemoved(object sender, ScopeEventArgs args)
        {
            if (sender == m_sourceDocument && m_sourceDocument != null)
            {
                // The scope changes only when the removed image is the current one, and it falls
                // back to the default image.
                if (args.Image.Id == SourceScopeId)
                {
                    SourceScopeId = m_sourceDocument.ImageContainer.DefaultImage?.Id;
                }
            }
        }

        private void OnOperationChanged(object sender, EventArgs e)
        {
            // Senders that are not operation adapters are ignored. For an adapter, its index is
            // passed to ConfigureAll.
            if (sender is OperationAdapter adapter)
            {
                m_pipeline.ConfigureAll(adapter.Index);
            }
        }
    }
}
