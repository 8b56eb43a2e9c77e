/*
 * Gives an analysis operation's preview the document, image, viewer state, histograms and color
 * settings it needs, and turns pipeline and viewer events into ContextChanged notifications.
 * Setting Operation subscribes to the pipeline's active-operation and selection events. Setting
 * Context subscribes to the viewer's events and calls SetSource, which holds a DocumentLock on the
 * current document while both document and scope are set. Two nested handlers cache per-channel
 * data keyed by ChannelIdentifier: HistogramHandler returns low-resolution histogram rows at once,
 * while ColorSettingsHandler schedules a background job, returns null until the settings arrive,
 * then raises ColorSettings. Both caches are emptied when the active operation or selection
 * changes, and refill on the next query; their dictionaries are only touched on the UI thread,
 * through BrowserUI.RunUI or by returning null when BrowserUI.InvokeRequired.
 */
using calnera.analysis.core;
using calnera.browser;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.shareui.controls;
using calnera.shareui.controls.histogram;

namespace calnera.analysis.ui.preview
{
    /// <summary>
    /// A standard analysis preview context.
    /// </summary>
    public class AnalysisPreviewContext : IPreviewContext, IDisposable
    {
        #region ImageSetChannelReference

        /// <summary>
        /// Points to one channel of one image in a document. The image is kept as an id and looked
        /// up in Document.ImageContainer on every read of Scope, so Document must be set before
        /// Scope is read; assigning null to Scope clears the id.
        /// </summary>
        private class ImageSetChannelReference
        {
            private string m_scopeId;
            public Document Document { get; set; }
            public IImage5D Scope { get { return Document.ImageContainer.GetImage(m_scopeId); } set { if (value == null) { m_scopeId = null; } else { m_scopeId = value.Id; } } }
            public int ChannelIndex;

            /// <summary>
            /// Copies document, image and channel index from a Compatibility match, casting the
            /// document to the concrete Document type.
            /// </summary>
            public static ImageSetChannelReference FromImageSetChannel(Compatibility.ImageSetChannel imageSetChannel)
            {
                return new ImageSetChannelReference()
                {
                    Document = (Document)imageSetChannel.Document,
                    Scope = imageSetChannel.Scope,
                    ChannelIndex = imageSetChannel.Channel
                };
            }
        }

        /// <summary>
        /// Adds the HistogramData that holds the channel's rows; several references share one
        /// HistogramData when they resolve to the same image.
        /// </summary>
        private class HistogramReference : ImageSetChannelReference
        {
            public HistogramData Histogram;
        }

        #endregion

        #region HistogramHandler

        /// <summary>
        /// Caches a low-resolution histogram reference per ChannelIdentifier and keeps one Changed
        /// subscription per distinct HistogramData it holds, so a Reset or Invalidate raised by
        /// shared data is handled once.
        /// </summary>
        private class HistogramHandler
        {
            #region Private Members

            private bool m_disposed;
            private AnalysisPreviewContext m_context;
            /// <summary>
            /// Filled lazily by GetHistogram and emptied by Release; only read or written on the UI
            /// thread.
            /// </summary>
            private Dictionary<ChannelIdentifier, HistogramReference> m_channelDictionary = new Dictionary<ChannelIdentifier, HistogramReference>();

            #endregion

            #region Constructor

            public HistogramHandler(AnalysisPreviewContext context)
            {
                m_context = context;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// The flag is set before Release so handler callbacks already queued on the UI thread,
            /// and later GetHistogramData calls, return early.
            /// </summary>
            public void Dispose()
            {
                m_disposed = true;
                Release();
            }

            /// <summary>
            /// Unsubscribes from each distinct HistogramData and empties the cache on the UI
            /// thread; Distinct keeps shared data from being unsubscribed twice. The flag is not
            /// touched, so after a plain Release the next GetHistogramData call repopulates the
            /// cache.
            /// </summary>
            public void Release()
            {
                BrowserUI.RunUI(() =>
                {
                    foreach (var histogram in m_channelDictionary.Values.Select(hist => hist.Histogram).Distinct())
                    {
                        histogram.Changed -= HandleHistogramDataChanged;
                    }

                    m_channelDictionary.Clear();
                });
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// A Reset makes the context raise HistogramData so consumers query again. An
            /// Invalidate drops the subscription to the stale data, fetches fresh low-resolution
            /// data for the same document and image, subscribes to it and points every reference
            /// that used the old data at it. Other change types are ignored.
            /// </summary>
            private void HandleHistogramDataChanged(object sender, HistogramDataEventArgs e)
            {
                BrowserUI.RunUI(() =>
                {
                    if (m_disposed)
                    {
                        return;
                    }

                    if (e.Change == HistogramDataChangedTypes.Reset)
                    {
                        m_context.RaiseContextChanged(ContextChange.HistogramData);
                        return;
                    }

                    if (e.Change == HistogramDataChangedTypes.Invalidate)
                    {
                        var data = sender as HistogramData;
                        if (data != null)
                        {
                            data.Changed -= HandleHistogramDataChanged;

                            //We only need to check the first histogram because all histograms within an HistogramData object are for the same IImage5D
                            var histograms = m_channelDictionary.Values.Where(histogram => histogram.Histogram == data).ToArray();
                            // No cached reference uses this data (for example after Release) or
                            // its image can no longer be resolved, so there is nothing to replace;
                            // the old subscription has already been dropped above.
                            if (histograms.Length == 0 || histograms.First().Scope == null)
                            {
                                return;
                            }

                            // The replacement comes from GetLowResolution, the same call
                            // GetHistogram uses, so rows keep the resolution they had.
                            var highResHistogramData = DocumentHistogramProvider.ForDocument(histograms[0].Document).GetLowResolution(histograms[0].Scope);
                            highResHistogramData.Changed += HandleHistogramDataChanged;
                            foreach (var imageSetHistogram in histograms)
                            {
                                imageSetHistogram.Histogram = highResHistogramData;
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// Returns the cached reference, or resolves the channel against the context's current
            /// operation, document and scope. A failed match returns null and is not cached, so it
            /// is tried again on the next call.
            /// </summary>
            private HistogramReference GetHistogram(ChannelIdentifier channel)
            {
                HistogramReference reference;
                if (m_channelDictionary.TryGetValue(channel, out reference))
                {
                    return reference;
                }

                var imageSetChannel = Compatibility.FindMatchingChannel(m_context.Operation, m_context.Document, m_context.Scope, (InputId)(InputIdentifier)channel, false);
                if (imageSetChannel == null)
                {
                    return null;
                }

                var histogramProvider = DocumentHistogramProvider.ForDocument((Document)imageSetChannel.Document);
                HistogramData histogramData = histogramProvider.GetLowResolution(imageSetChannel.Scope);

                // Subscribes only if no cached reference already holds this HistogramData, so
                // shared data does not invoke the handler twice per change.
                if (!m_channelDictionary.Values.Any(imageSetHistogram => (imageSetHistogram.Histogram == histogramData)))
                {
                    histogramData.Changed += HandleHistogramDataChanged;
                }

                var imageSetHistogram = new HistogramReference()
                {
                    Document = (Document)imageSetChannel.Document,
                    Scope = imageSetChannel.Scope,
                    ChannelIndex = imageSetChannel.Channel,
                    Histogram = histogramData
                };
                m_channelDictionary[channel] = imageSetHistogram;

                return imageSetHistogram;
            }

            #endregion

            #region IPreviewContext Methods

            /// <summary>
            /// Returns null when disposed, when called off the UI thread (the cache is UI-thread
            /// only), when the operation has no voxel input port, the id maps to no channel, no
            /// image channel matches, the histogram is still updating or it has no rows for the
            /// channel. Callers treat null as "not available yet".
            /// </summary>
            public HistogramDataRow GetHistogramData(InputId channelId)
            {
                if (m_disposed)
                {
                    return null;
                }

                if (BrowserUI.InvokeRequired)
                {
                    return null;
                }

                var storagePort = m_context.Operation.InputPorts.FirstOrDefault(port => port.StorageType == StorageType.Voxel);
                if (storagePort == null)
                {
                    return null;
                }

                var channel = StorageFactory.GetChannelIdentifier(storagePort, channelId);
                if (channel == null)
                {
                    return null;
                }

                var imageSetHistogram = GetHistogram(channel);
                if (imageSetHistogram == null)
                {
                    return null;
                }

                if (imageSetHistogram.Histogram.IsUpdating)
                {
                    return null;
                }

                if (!imageSetHistogram.Histogram.GetDataRowsForChannel(imageSetHistogram.ChannelIndex).Any())
                {
                    return null;
                }

                // Component 0 is used unless IsValue is false for the requested component and the
                // image's pixel type is compound, in which case the index comes from that pixel
                // type's information; a failed lookup leaves 0.
                int component = 0;

                if (!channelId.Component.IsValue())
                {
                    // Need to calculate the component index of the calling pipeline's pixel type
                    var compoundPixelTypeInformation = imageSetHistogram.Scope.PixelType.Info() as ICompoundPixelTypeInformation;
                    if (compoundPixelTypeInformation != null)
                    {
                        try
                        {
                            component = compoundPixelTypeInformation.GetComponentIndex(channelId.Component);
                        }
                        catch (Exception)
                        {
                            // Catch exception because the mapped image may not have the same pixel type as the requested (calling pipeline settings)
                        }
                    }
                }

                return imageSetHistogram.Histogram.GetDataRow(imageSetHistogram.ChannelIndex, component);
            }

            #endregion
        }

        #endregion

        #region ColorSettingsHandler

        /// <summary>
        /// Background DocumentJob that reads one channel's settings and hands them to its handler.
        /// belongsTo ties every job to the handler that made it, so the handler's Release can
        /// cancel all of them with cancelFamily.
        /// </summary>
        private class ColorSettingsJob : calnera.browser.jobs.DocumentJob
        {
            private ColorSettingsHandler m_handler;
            public ChannelIdentifier Channel;
            public ImageSetChannelReference InputId;
            public ColorSettingsJob(ColorSettingsHandler handler, ChannelIdentifier channel, ImageSetChannelReference reference)
                : base(reference.Document, false)
            {
                m_handler = handler;
                Channel = channel;
                InputId = reference;
            }

            public override bool belongsTo(object family)
            {
                return family == m_handler;
            }

            /// <summary>
            /// Finishes without buffering anything when the image can no longer be resolved, the
            /// channel index is outside 0..SizeC-1 (index 3 with SizeC 3 is rejected), no settings
            /// come back or the job was canceled. It returns Finished in every case.
            /// </summary>
            public override calnera.browser.jobs.JobResult run(IProgressMonitor monitor)
            {
                var image = InputId.Scope;
                if (image == null)
                {
                    return calnera.browser.jobs.JobResult.Finished;
                }
                if (InputId.ChannelIndex < 0 || InputId.ChannelIndex >= image.Bounds.SizeC)
                {
                    return calnera.browser.jobs.JobResult.Finished;
                }
                var channelSettings = image.GetChannelSettings(InputId.ChannelIndex);
                if (channelSettings == null || monitor.IsCanceled)
                {
                    return calnera.browser.jobs.JobResult.Finished;
                }

                m_handler.BufferSettings(Channel, InputId, channelSettings);
                return calnera.browser.jobs.JobResult.Finished;
            }
        }

        /// <summary>
        /// Caches channel settings per ChannelIdentifier. Settings are read by a job off the UI
        /// thread, so a first query schedules the job and returns null, and the answer arrives
        /// later through BufferSettings.
        /// </summary>
        private class ColorSettingsHandler
        {
            #region Private Members

            private bool m_disposed;
            private AnalysisPreviewContext m_context;
            /// <summary>
            /// Completed results: the reference the settings were read for, paired with the
            /// settings. Entries with the same document share one ColorSettingsChanged
            /// subscription.
            /// </summary>
            private Dictionary<ChannelIdentifier, Tuple<ImageSetChannelReference, ChannelSettings>> m_channelDictionary = new Dictionary<ChannelIdentifier, Tuple<ImageSetChannelReference, ChannelSettings>>();
            /// <summary>
            /// The job in flight for each channel; its presence stops GetChannelSettings from
            /// scheduling a second job for that channel.
            /// </summary>
            private Dictionary<ChannelIdentifier, ColorSettingsJob> m_channelJobs = new Dictionary<ChannelIdentifier, ColorSettingsJob>();

            #endregion

            #region Constructor

            public ColorSettingsHandler(AnalysisPreviewContext context)
            {
                m_context = context;
            }

            #endregion

            #region Public Methods

            public void Dispose()
            {
                m_disposed = true;
                Release();
            }

            /// <summary>
            /// Runs on the UI thread even though it is called from a job. A result is kept only if
            /// the job still recorded for the channel was given this same reference object, so jobs
            /// dropped by Release or by a color change are thrown away. The first entry for a
            /// document subscribes to its ColorSettingsChanged, and raising ColorSettings makes the
            /// preview query again and get the cached value.
            /// </summary>
            public void BufferSettings(ChannelIdentifier channel, ImageSetChannelReference reference, ChannelSettings settings)
            {
                BrowserUI.RunUI(() =>
                {
                    ColorSettingsJob job;
                    if (!m_channelJobs.TryGetValue(channel, out job) || job.InputId != reference)
                    {
                        return;
                    }
                    m_channelJobs.Remove(channel);

                    if (m_channelDictionary.Values.All(imageSet => imageSet.Item1.Document != reference.Document))
                    {
                        reference.Document.ColorSettingsChanged += HandleColorSettingsChanged;
                    }
                    m_channelDictionary[channel] = new Tuple<ImageSetChannelReference, ChannelSettings>(reference, settings);
                    m_context.RaiseContextChanged(ContextChange.ColorSettings);
                });
            }

            /// <summary>
            /// Cancels this handler's jobs at once, then on the UI thread unsubscribes each
            /// distinct document and clears both maps. With m_channelJobs cleared, a job that still
            /// finishes is rejected by BufferSettings.
            /// </summary>
            public void Release()
            {
                Browser.JobManager.cancelFamily(this);

                BrowserUI.RunUI(() =>
                {
                    foreach (var documentGrouping in m_channelDictionary.Values.Select(isc => isc.Item1.Document).Distinct())
                    {
                        documentGrouping.ColorSettingsChanged -= HandleColorSettingsChanged;
                    }

                    m_channelDictionary.Clear();
                    m_channelJobs.Clear();
                });
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Drops cached entries whose image is the changed one, cancels any job still recorded
            /// for those channels and unsubscribes from documents left with no entries. It then
            /// raises ColorSettings so the next GetChannelSettings schedules a fresh read. Nothing
            /// happens when no entry uses that image.
            /// </summary>
            private void HandleColorSettingsChanged(object sender, ColorSettingsEventArgs e)
            {
                BrowserUI.RunUI(() =>
                {
                    var resetEntries = m_channelDictionary.Where(entry => entry.Value.Item1.Scope == e.Image).ToArray();
                    if (resetEntries.Length == 0)
                    {
                        return;
                    }

                    foreach (var entry in resetEntries)
                    {
                        m_channelDictionary.Remove(entry.Key);
                        ColorSettingsJob job;
                        if (m_channelJobs.TryGetValue(entry.Key, out job))
                        {
                            Browser.JobManager.cancelJob(job);
                            m_channelJobs.Remove(entry.Key);
                        }
                    }
                    var affectedDocuments = resetEntries.Select(entry => entry.Value.Item1.Document).Distinct().ToArray();
                    for (int i = 0; i < affectedDocuments.Length; ++i)
                    {
                        var document = affectedDocuments[i];
                        if (m_channelDictionary.Values.All(entry => entry.Item1.Document != document))
                        {
                            document.ColorSettingsChanged -= HandleColorSettingsChanged;
                        }
                    }

                    m_context.RaiseContextChanged(ContextChange.ColorSettings);
                });
            }

            #endregion

            #region IPreviewContext Methods

            /// <summary>
            /// Has the same guards as GetHistogramData, then returns the cached settings if
            /// present, null while a job is pending, or schedules a job and returns null. For a new
            /// channel the first call gives null; after the job runs, BufferSettings raises
            /// ColorSettings and the repeat call gets the settings.
            /// </summary>
            public ChannelSettings GetChannelSettings(InputId channelId)
            {
                if (m_disposed)
                {
                    return null;
                }

                if (BrowserUI.InvokeRequired)
                {
                    return null;
                }

                var storagePort = m_context.Operation.InputPorts.FirstOrDefault(port => port.StorageType == StorageType.Voxel);
                if (storagePort == null)
                {
                    return null;
                }

                var channel = StorageFactory.GetChannelIdentifier(storagePort, channelId);
                if (channel == null)
                {
                    return null;
                }

                Tuple<ImageSetChannelReference, ChannelSettings> colorSettings;
                if (m_channelDictionary.TryGetValue(channel, out colorSettings))
                {
                    return colorSettings.Item2;
                }

                if (m_channelJobs.ContainsKey(channel))
                {
                    return null;
                }

                var imageSetChannel = Compatibility.FindMatchingChannel(m_context.Operation, m_context.Document, m_context.Scope, (InputId)(InputIdentifier)channel, false);
                if (imageSetChannel == null)
                {
                    return null;
                }

                var imageSetChannelReference = ImageSetChannelReference.FromImageSetChannel(imageSetChannel);
                var job = new ColorSettingsJob(this, channel, imageSetChannelReference);
                m_channelJobs[channel] = job;
                Browser.JobManager.schedule(job);

                return null;
            }

            #endregion
        }

        #endregion

        #region Private Members

        protected Operation m_operation;
        protected Pipeline m_pipeline;
        protected IExperimentAdapter m_experimentAdapter;
        protected ViewerContext m_viewerContext;
        private HistogramHandler m_histogramHandler;
        private ColorSettingsHandler m_colorSettingsHandler;
        /// <summary>
        /// Held on the current Document while both Document and Scope are non-null; SetSource
        /// releases it before switching source.
        /// </summary>
        private DocumentLock m_documentLock;

        #endregion

        #region Constructor

        /// <summary>
        /// Operation is set first so RaiseContextChanged's pipeline check can pass when the viewer
        /// context is connected below. The handlers exist before any event can reach them.
        /// </summary>
        public AnalysisPreviewContext(Experiment experiment, Operation operation, bool connectToViewerManager = false)
        {
            Operation = operation;

            m_histogramHandler = new HistogramHandler(this);
            m_colorSettingsHandler = new ColorSettingsHandler(this);

            if (connectToViewerManager)
            {
                m_experimentAdapter = calnera.analysisui.PipelineService.GetExperimentAdapter(experiment.SourceDocument);
                m_experimentAdapter.ExperimentViewerContextChanged += ExperimentAdapter_ExperimentViewerContextChanged;
                // Called once by hand to pick up a viewer context the experiment already has, not
                // only later changes.
                ExperimentAdapter_ExperimentViewerContextChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clearing Operation unsubscribes the pipeline events. Clearing Context unsubscribes the
        /// viewer events and calls SetSource with nulls, which releases the document lock and the
        /// pixel-size subscription; the change events it raises are dropped because Operation is
        /// already null.
        /// </summary>
        public virtual void Dispose()
        {
            Operation = null;
            Context = null;
            m_colorSettingsHandler.Dispose();
            m_histogramHandler.Dispose();

            if (m_experimentAdapter != null)
            {
                m_experimentAdapter.ExperimentViewerContextChanged -= ExperimentAdapter_ExperimentViewerContextChanged;
                m_experimentAdapter = null;
            }
        }

        #endregion

        #region IPreviewContext Events

        public event EventHandler<ContextChangedEventArgs> ContextChanged;

        /// <summary>
        /// Runs on the UI thread and drops the event when there is no operation, it has no
        /// pipeline, or its adapter is no longer in that pipeline (IndexOf gives -1), so a removed
        /// operation's preview gets no more notifications.
        /// </summary>
        public void RaiseContextChanged(ContextChange change)
        {
            BrowserUI.RunUI(() =>
            {
                if (m_operation == null || m_operation.Pipeline == null || m_operation.Pipeline.IndexOf(m_operation.Adapter) == -1)
                {
                    return;
                }
                ContextChanged?.Invoke(this, new ContextChangedEventArgs() { Change = change });
            });
        }

        #endregion

        #region IPreviewContext Properties

        public Document Document { get; private set; }

        public IImage5D Scope { get; private set; }

        /// <summary>
        /// Unsubscribes from the previously stored pipeline, then subscribes to the new operation's
        /// pipeline. The pipeline is kept in m_pipeline when set, so the unsubscribe targets the
        /// same pipeline even if the operation's Pipeline later changes. Setting the same operation
        /// again unsubscribes before subscribing, so handlers are not doubled.
        /// </summary>
        public Operation Operation
        {
            get
            {
                return m_operation;
            }
            set
            {
                if (m_pipeline != null)
                {
                    m_pipeline.ActiveOperationChanged -= HandleActiveOperationChanged;

                    var selectionOperation = Compatibility.GetSelectionOperation(m_pipeline);
                    if (selectionOperation != null)
                    {
                        selectionOperation.PropertyChanged -= HandleSelectionChanged;
                    }
                }

                m_operation = value;
                m_pipeline = m_operation == null ? null : m_operation.Pipeline;

                if (m_pipeline != null)
                {
                    m_pipeline.ActiveOperationChanged += HandleActiveOperationChanged;

                    var selectionOperation = Compatibility.GetSelectionOperation(m_pipeline);
                    if (selectionOperation != null)
                    {
                        selectionOperation.PropertyChanged += HandleSelectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the document and image from the new context before swapping. The seven viewer
        /// event handlers are rewired only when the context object changes, but SetSource is called
        /// with viewerContextChanged true every time, so even setting the same context raises
        /// ViewerContext.
        /// </summary>
        public ViewerContext Context
        {
            get
            {
                return m_viewerContext;
            }
            set
            {
                Document viewerContextDocument = null;
                IImage5D viewerContextImage = null;
                if (value != null)
                {
                    viewerContextDocument = value.getDocument();
                    viewerContextImage = value.getStackViewModel().getScope();
                }

                if (m_viewerContext != value)
                {
                    if (m_viewerContext != null)
                    {
                        m_viewerContext.ScopeChanged -= HandleViewerContextScopeChanged;
                        m_viewerContext.DocumentChanged -= HandleViewerContextDocumentChanged;
                        m_viewerContext.PlaneChanged -= HandleViewerContextPlaneChanged;
                        m_viewerContext.FrameChanged -= HandleViewerContextFrameChanged;
                        m_viewerContext.ViewerTypeChanged -= HandleViewerContextViewerTypeChanged;
                        m_viewerContext.ViewPortChanged -= HandleViewerContextViewPortChanged;
                        m_viewerContext.ChannelVisibilityChanged -= HandleViewerContextChannelVisiblityChanged;
                    }

                    m_viewerContext = value;

                    if (m_viewerContext != null)
                    {
                        m_viewerContext.ScopeChanged += HandleViewerContextScopeChanged;
                        m_viewerContext.DocumentChanged += HandleViewerContextDocumentChanged;
                        m_viewerContext.PlaneChanged += HandleViewerContextPlaneChanged;
                        m_viewerContext.FrameChanged += HandleViewerContextFrameChanged;
                        m_viewerContext.ViewerTypeChanged += HandleViewerContextViewerTypeChanged;
                        m_viewerContext.ViewPortChanged += HandleViewerContextViewPortChanged;
                        m_viewerContext.ChannelVisibilityChanged += HandleViewerContextChannelVisiblityChanged;
                    }
                }

                SetSource(viewerContextDocument, viewerContextImage, true);
            }
        }

        /// <summary>
        /// Handles the experiment's discovery and loss of a stack viewer context.
        /// </summary>
        private void ExperimentAdapter_ExperimentViewerContextChanged(object source, EventArgs args)
        {
            // Assigns whatever context the adapter has now, which may be null when the experiment
            // has lost its viewer.
            Context = m_experimentAdapter.ExperimentViewerContext;
        }

        /// <summary>
        /// The origin is always 0,0; with no viewer a 512 by 512 rectangle is returned, otherwise
        /// the viewer's width and height.
        /// </summary>
        public System.Drawing.Rectangle ViewerBounds
        {
            get
            {
                if (m_viewerContext == null)
                {
                    return new System.Drawing.Rectangle(0, 0, 512, 512);
                }

                var viewerBounds = m_viewerContext.getViewerBounds();
                return new System.Drawing.Rectangle(0, 0, viewerBounds.Width, viewerBounds.Height);
            }
        }

        #endregion

        #region IPreviewContext Methods

        /// <summary>
        /// When document and image are unchanged, only ViewerContext is raised, and only if asked.
        /// Otherwise the old lock and PixelSizeChanged subscription are released, the new source is
        /// stored, and a lock and subscription are taken only if both are non-null; the release
        /// condition matches the acquire condition so they pair up. ViewerContext (if asked) is
        /// raised before Scope.
        /// </summary>
        protected virtual void SetSource(Document document, IImage5D image, bool viewerContextChanged)
        {
            if ((Document == document) && (Scope == image))
            {
                if (viewerContextChanged)
                {
                    RaiseContextChanged(ContextChange.ViewerContext);
                }
                return;
            }

            if (m_documentLock != null)
            {
                m_documentLock.Release();
                m_documentLock = null;
            }

            if (Document != null && Scope != null)
            {
                Document.PixelSizeChanged -= HandlePixelSizeChanged;
            }

            Document = document;
            Scope = image;

            if ((Document != null) && (Scope != null))
            {
                m_documentLock = new DocumentLock(Document);
                m_documentLock.Acquire();

                Document.PixelSizeChanged += HandlePixelSizeChanged;
            }

            if (viewerContextChanged)
            {
                RaiseContextChanged(ContextChange.ViewerContext);
            }
            RaiseContextChanged(ContextChange.Scope);
        }

        #endregion

        #region Private Event Handling

        /// <summary>
        /// Both caches are emptied and both change kinds raised, so consumers query again and
        /// channels are resolved anew under the new active operation.
        /// </summary>
        private void HandleActiveOperationChanged(object sender, EventArgs e)
        {
            m_colorSettingsHandler.Release();
            m_histogramHandler.Release();
            RaiseContextChanged(ContextChange.ColorSettings);
            RaiseContextChanged(ContextChange.HistogramData);
        }

        /// <summary>
        /// Does the same as an active-operation change, and also raises ViewPort when the changed
        /// property is CropToBounds.
        /// </summary>
        private void HandleSelectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            m_colorSettingsHandler.Release();
            m_histogramHandler.Release();
            RaiseContextChanged(ContextChange.ColorSettings);
            RaiseContextChanged(ContextChange.HistogramData);
            if (e.PropertyName == "CropToBounds")
            {
                RaiseContextChanged(ContextChange.ViewPort);
            }
        }

        /// <summary>
        /// With no viewer context both values stay null. A new document different from the current
        /// one brings its DefaultImage as scope; when the new document is the current one, the
        /// image stays null, so SetSource receives a null scope. ViewerContext is not raised here.
        /// </summary>
        private void HandleViewerContextDocumentChanged(object sender, DocumentChangedEventArgs args)
        {
            Document viewerContextDocument = null;
            IImage5D viewerContextImage = null;
            if (m_viewerContext != null)
            {
                viewerContextDocument = args.NewDocument;
                if (viewerContextDocument != null)
                {
                    if (viewerContextDocument != Document)
                    {
                        viewerContextImage = viewerContextDocument.ImageContainer.DefaultImage;
                    }
                }
            }
            SetSource(viewerContextDocument, viewerContextImage, false);
        }

        /// <summary>
        /// Keeps the current document and swaps only the image.
        /// </summary>
        private void HandleViewerContextScopeChanged(object sender, ScopeEventArgs args)
        {
            SetSource(Document, args.Image, false);
        }

        private void HandleViewerContextViewerTypeChanged(object sender, EventArgs e)
        {
            RaiseContextChanged(ContextChange.ViewerType);
        }

        private void HandleViewerContextViewPortChanged(object sender, ViewPortChangedEventArgs e)
        {
            RaiseContextChanged(ContextChange.ViewPort);
        }

        private void HandleViewerContextFrameChanged(object sender, FramePlaneEventArgs e)
        {
            RaiseContextChanged(ContextChange.TimePoint);
        }
        
        private void HandleViewerContextPlaneChanged(object sender, FramePlaneEventArgs e)
        {
            RaiseContextChanged(ContextChange.Plane);
        }

        private void HandleViewerContextChannelVisiblityChanged(StackViewModel sender, ChannelVisibilityChangedEventArgs args)
        {
            RaiseContextChanged(ContextChange.VisibleChannels);
        }

        /// <summary>
        /// The document event covers all of its images, so PixelSize is raised only when the
        /// changed image is the current scope.
        /// </summary>
        private void HandlePixelSizeChanged(object sender, ScopeEventArgs e)
        {
            if (e.Image == Scope)
            {
                RaiseContextChanged(ContextChange.PixelSize);
            }
        }

        #endregion

        #region IPreviewContext Methods

        /// <summary>
        /// Gives the matching channel index in the current scope, or -1 when there is no match.
        /// This is the only lookup here that passes true as the last argument.
        /// </summary>
        public int GetCorrespondingScopeChannel(InputId channel)
        {
            var imageSetChannel = Compatibility.FindMatchingChannel(Operation, (IDocument)Document, Scope, channel, true);
            return imageSetChannel == null ? -1 : imageSetChannel.Channel;
        }

        /// <summary>
        /// Builds the set of visible channel indices from the viewer, then keeps the operation's
        /// primary-input channels whose matched scope channel is in that set. Context must be set,
        /// since it is dereferenced without a check.
        /// </summary>
        public InputId[] GetVisibleChannels()
        {
            var visibleChannels = Context.getStackViewModel().getVisibleChannels().Select(ch => (int)ch).ToHashSet();

            return StorageFactory.FindChannels(Operation.GetPrimaryInputPort())
                .Select(x => (InputId)(InputIdentifier)x)
                .Where(ch => visibleChannels.Contains(GetCorrespondingScopeChannel(ch)))
                .ToArray();
        }

        /// <summary>
        /// For each channel with a row available, takes the lower edge of the lowest and of the
        /// highest non-empty bin: RangeMin + i / BinCount * (RangeMax - RangeMin). With range
        /// 0..256, 256 bins and non-empty bins 10 through 200, this gives 10 and 200; the last
        /// value is a lower edge, not 201. Results across channels combine into the overall minimum
        /// and maximum. It returns false while minimum is still infinite, as when every row is
        /// unavailable or empty.
        /// </summary>
        public bool GetDataRange(InputId[] channels, out double minimum, out double maximum)
        {
            minimum = double.PositiveInfinity;
            maximum = double.NegativeInfinity;
            if (Document == null || Scope == null || channels == null || channels.Length == 0)
            {
                return false;
            }

            foreach (var ch in channels)
            {
                var histogram = m_histogramHandler.GetHistogramData(ch);
                if (histogram != null)
                {
                    for (int i = 0; i < histogram.BinCount; ++i)
                    {
                        if (histogram.Values[i] > 0)
                        {
                            minimum = Math.Min(minimum, histogram.RangeMin + ((double)i) / histogram.BinCount * (histogram.RangeMax - histogram.RangeMin));
                            break;
                        }
                    }

                    for (int i = histogram.BinCount - 1; i >= 0; --i)
                    {
                        if (histogram.Values[i] > 0)
                        {
                            maximum = Math.Max(maximum, histogram.RangeMin + ((double)i) / histogram.BinCount * (histogram.RangeMax - histogram.RangeMin));
                            break;
                        }
                    }
                }
            }

            return !double.IsInfinity(minimum);
        }

        /// <summary>
        /// Resamples the given channels' rows onto one array covering minimum..maximum and sums
        /// their counts. It returns false for no source or no channels and for an empty or inverted
        /// range, but true with an empty array when no row is available yet.
        /// </summary>
        public virtual bool GetHistogram(InputId[] channels, double minimum, double maximum, out ulong[] histogram)
        {
            histogram = null;
            if (Document == null || Scope == null || channels == null || channels.Length == 0)
            {
                return false;
            }

            if (maximum <= minimum)
            {
                return false;
            }

            var histogramData = channels.Select(ch => m_histogramHandler.GetHistogramData(ch)).Where(row => row != null).ToArray();
            int len = 0;

            foreach (var hist in histogramData)
            {
                if (hist.RangeMax - hist.RangeMin > 0)
                {
                    // The output length is the largest number of source bins the range covers in
                    // any row, clamped to that row's bins. With range 0..100, 100 bins, minimum 20
                    // and maximum 50, min is 20, max is 50 and len is 31; a zero-width row still
                    // counts as one bin.
                    int min = (int)Math.Max(0, Math.Min(hist.BinCount - 1, Math.Floor((minimum - hist.RangeMin) / (hist.RangeMax - hist.RangeMin) * hist.BinCount)));
                    int max = (int)Math.Max(0, Math.Min(hist.BinCount - 1, Math.Ceiling((maximum - hist.RangeMin) / (hist.RangeMax - hist.RangeMin) * hist.BinCount)));
                    len = Math.Max(len, max - min + 1);
                }
                else
                {
                    len = Math.Max(len, 1);
                }
            }

            histogram = new ulong[len];
            // Maps a value to an output bin: (len - 1) / (maximum - minimum), which is 30 / 30 = 1
            // in the example above.
            double factor = maximum - minimum > 0 ? (len - 1) / (maximum - minimum) : 0d;

            foreach (var hist in histogramData)
            {
                // Width of one source bin, 1 in the example; zero-width rows are skipped here
                // although they counted toward len.
                double inBetween = (hist.RangeMax - hist.RangeMin) / hist.BinCount;
                if (inBetween <= 0)
                {
                    continue;
                }

                int minBin = (int)Math.Max(0, Math.Min(hist.BinCount - 1, Math.Floor((minimum - hist.RangeMin) / inBetween)));
                int maxBin = (int)Math.Max(0, Math.Min(hist.BinCount - 1, Math.Ceiling((maximum - hist.RangeMin) / inBetween)));

                for (int i = minBin; i <= maxBin; ++i)
                {
                    // Places source bin i by its lower edge: in the example, bin 20 goes to (20 +
                    // 0 - 20) * 1 = 0 and bin 50 goes to 30. Bins that land outside 0..len-1 are
                    // dropped, and rows with different ranges add into the same array.
                    int histBin = (int)Math.Floor(((i * inBetween) + hist.RangeMin - minimum) * factor);
                    if (histBin >= 0 && histBin < len)
                    {
                        histogram[histBin] += hist.Values[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null until the settings for the channel have been read in the background and
        /// cached.
        /// </summary>
        public ChannelSettings GetColorSettings(InputId channel)
        {
            return m_colorSettingsHandler.GetChannelSettings(channel);
        }

        public PixelType GetPixelType(InputId channel)
        {
            var imageSetChannel = Compatibility.FindMatchingChannel(Operation, (IDocument)Document, Scope, channel, false);
            // (PixelType)(-1) marks "no matching channel or image"; callers must check for it
            // before using the value as a real pixel type.
            return imageSetChannel == null || imageSetChannel.Scope == null ? (PixelType)(-1) : imageSetChannel.Scope.PixelType;
        }

        /// <summary>
        /// Returns an empty string when no channel matches, "Channel #" plus the index when the
        /// match has no image, and the image's channel label otherwise.
        /// </summary>
        public string GetChannelName(InputId channel)
        {
            var imageSetChannel = Compatibility.FindMatchingChannel(Operation, (IDocument)Document, Scope, channel, false);
            if (imageSetChannel == null)
            {
                return string.Empty;
            }
            else if (imageSetChannel.Scope == null)
            {
                return "Channel #" + imageSetChannel.Channel.ToString();
            }
            else
            {
                return ChannelLabelProvider.GetLabel(imageSetChannel.Scope, imageSetChannel.Channel);
            }
        }

        #endregion
    }
}
