/*
 * Hosts an analysis panel next to a viewer. The panel has a header, a home screen listing the
 * document's pipelines, and a pipeline editor built either as WPF or as Windows Forms depending on
 * a feature toggle. It follows its viewer's document: each document change closes any open
 * experiment, claims the new document for this panel through PipelineService, and reopens the
 * document's active pipeline. Opening a pipeline builds an Experiment and assigns it to the
 * Experiment property, whose setter tears down the previous experiment, configures the new one and
 * swaps home screen and editor visibility. As the pipeline creates or disposes storages, the
 * separate output viewer is moved to the matching document, image, frame, plane, zoom, offset and
 * channels, and result documents stay locked until their storage is disposed. Most entry points
 * marshal their work onto the UI thread through BrowserUI.RunUI or RunAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.integration;
using calnera.analysis.ui;
using calnera.analysisui.preferences;
using calnera.analysisui.documents;
using calnera.analysisui.wpf;

using calnera.browser;
using calnera.browser.commands;
using calnera.browser.ui;
using calnera.browser.runtime;

using calnera.analysisui.controls;

using calnera.ImageAbstraction;
using calnera.visionui;

using Log4NetCompatibility = Microsoft.Extensions.Logging.Log4NetCompatibility;
using LogManager = Microsoft.Extensions.Logging.LogManager;


namespace calnera.analysisui.viewpanel
{
    /// <summary>
    /// Panel implementing IViewPanel, so the viewer manager can host and close it, and
    /// IExperimentAdapter, so pipeline code and view parts can reach the current experiment,
    /// preview state and output viewer.
    /// </summary>
    [DesignerCategory("Generic")]
    internal class AnalysisViewPanel : System.Windows.Forms.Panel, IViewPanel, IExperimentAdapter
    {
        /// <summary>
        /// Builds the child controls, hooks the viewer's document events, and adopts the main
        /// viewer's scope when both viewers show the same document. It then calls
        /// handleDocumentChanged once by hand with a null old document, so the panel starts in the
        /// same state a real document change would produce.
        /// </summary>
        public AnalysisViewPanel(ViewerContext viewerContext)
        {
            Name = "AnalysisPanel";

            // Starts AI model support without awaiting it; InternalOpenPipeline later checks
            // IsInitialized and uses an initialization dialog if start-up has not finished.
            AiModelSupportProvider.AiModelSupport.StartAsync();

            m_header = new AnalysisHeader
            {
                Text = "Analysis",
                AutoSize = true,
                Dock = DockStyle.Top,
                ExperimentAdapter = this,
            };
            // Close tears down the whole panel, while Home only closes the experiment and returns
            // to the home screen.
            m_header.CloseClick += OnClose_Click;
            m_header.HomeClick += OnHome_Click;

            // One-pixel separators on the left and top edges, drawn in ControlDark.
            var viewLeftBorder = new Panel
            {
                Width = 1,
                Dock = DockStyle.Left,
                BackColor = SystemColors.ControlDark,
            };

            var viewTopBorder = new Panel
            {
                Height = 1,
                Dock = DockStyle.Top,
                BackColor = SystemColors.ControlDark,
            };

            // The home screen is a WPF control hosted in WinForms through an ElementHost; its
            // model receives this panel as its experiment adapter.
            m_homeScreen = new HomeScreen();
            m_homeScreenHost = new ElementHost { Dock = DockStyle.Fill, Child = m_homeScreen };
            m_homeScreenModel = new RuntimeHomeScreenModel(this);
            m_homeScreen.DataContext = m_homeScreenModel;

            // The toggle is read once, so the editor kind is fixed for the panel's lifetime; every
            // later visibility or dispose step branches on m_useWpf.
            m_useWpf = FeatureToggleServiceExtensions.IsEnabled<AnalysisWPFFeatureToggleDefinition>(Browser.GetApplicationService<IFeatureToggleService>());
            // In the WPF path m_pipelineViewPartForms stays null; in the Forms path the host, the
            // WPF part and its view model stay null. m_pipelineViewPart holds whichever part was
            // built and is used wherever the concrete type does not matter.
            if (m_useWpf)
            {
                m_pipelineViewPartWpf = new calnera.analysisui.wpf.PipelineViewPart();
                // Starts hidden; the Experiment setter shows it once an experiment exists.
                m_pipelineViewPartHost = new ElementHost { Dock = DockStyle.Fill, Child = m_pipelineViewPartWpf, Visible = false};
                m_pipelineViewPartModel = new PipelineViewModel(this);
                m_pipelineViewPartWpf.DataContext = m_pipelineViewPartModel;
                m_pipelineViewPart = m_pipelineViewPartWpf;
            }
            else
            {
                m_pipelineViewPartForms = new calnera.analysisui.controls.PipelineViewPart(this)
                {
                    Dock = DockStyle.Fill,
                    Visible = false,
                };
                m_pipelineViewPart = m_pipelineViewPartForms;
            }

            // Fill controls are added first and edge controls last, because WinForms docks from
            // the last-added control backwards. The top border therefore takes the full top edge,
            // the left border the left edge below it, the header the top of what remains, and the
            // hosts fill the rest.
            Controls.Add(m_homeScreenHost);
            Controls.Add(m_useWpf ? m_pipelineViewPartHost : (Control)m_pipelineViewPartForms);
            Controls.Add(m_header);
            Controls.Add(viewLeftBorder);
            Controls.Add(viewTopBorder);

            // Only DocumentChanged is detached from this viewer on close; DocumentClosing is also
            // subscribed on the output viewer through setExperimentViewerContext.
            m_viewerContext = viewerContext;
            m_viewerContext.DocumentChanged += handleDocumentChanged;
            m_viewerContext.DocumentClosing += handleDocumentClosing;

            // If the active viewer of this browser window shows the same document, this panel's
            // viewer takes over its scope so both start on the same image.
            IBrowserWindow browserWindow = BrowserUI.WindowManager.GetBrowserWindow(viewerContext);
            if (browserWindow != null)
            {
                ViewerContext mainViewerContext = browserWindow.GetActiveViewer().getViewerContext();
                if (mainViewerContext != null && m_viewerContext.getDocument() == mainViewerContext.getDocument())
                    m_viewerContext.getStackViewModel().setScope(mainViewerContext.getStackViewModel().getScope());
            }

            // Synthesizes a change from no document to the current one.
            DocumentChangedEventArgs docArgs = new DocumentChangedEventArgs(null, viewerContext.getDocument());
            handleDocumentChanged(viewerContext.getViewModel(), docArgs);
        }

        /// <summary>
        /// Fixed in the constructor from the feature toggle.
        /// </summary>
        private readonly bool m_useWpf;
        private readonly AnalysisHeader m_header;
        private readonly ElementHost m_homeScreenHost;
        private readonly HomeScreen m_homeScreen;
        /// <summary>
        /// Not readonly because CloseAnalysisUIOnUI disposes it and sets it to null.
        /// </summary>
        private RuntimeHomeScreenModel m_homeScreenModel;

        /// <summary>
        /// Common interface over the editor part that was built; of the two concrete fields below,
        /// the one for the unused path is null.
        /// </summary>
        private readonly IPipelineViewPart m_pipelineViewPart;
        private readonly calnera.analysisui.controls.PipelineViewPart m_pipelineViewPartForms;
        private readonly ElementHost m_pipelineViewPartHost;
        private readonly calnera.analysisui.wpf.PipelineViewPart m_pipelineViewPartWpf;
        private PipelineViewModel m_pipelineViewPartModel;

        /// <summary>
        /// Current experiment, or null while the home screen is shown; assigned only through the
        /// Experiment property so teardown and event wiring stay paired.
        /// </summary>
        private Experiment m_experiment;
        /// <summary>
        /// The viewer this panel is attached to; its document decides which pipelines are listed.
        /// Cleared when the panel closes.
        /// </summary>
        private ViewerContext m_viewerContext;
        /// <summary>
        /// The viewer where pipeline outputs are displayed; changed only through
        /// setExperimentViewerContext, which keeps its event subscriptions in step.
        /// </summary>
        private ViewerContext m_experimentViewerContext;

        public Experiment Experiment
        {
            get { return m_experiment; }
            // The old experiment is unhooked from StorageChanged before Reset and Close, so
            // storage events raised during its teardown are not handled here. Its result-document
            // locks and command-stack handlers are released before it is closed.
            private set
            {
                if (m_experiment != null)
                {
                    m_experiment.Pipeline.StorageChanged -= handleStorageChanged;
                    m_experiment.Reset(false, true);
                    // Each lock was taken in internalHandleStorageChanged for a result document.
                    // The source document keeps its adapter registration because the panel still
                    // shows it.
                    foreach (var l in m_documentLockList)
                    {
                        var d = l.ViewerDocumentLock.Document;
                        d.CommandStackChanged -= handleCommandStackChanged;
                        if (d != m_experiment.SourceDocument)
                            PipelineService.SetExperimentAdapter(d, null);
                        l.ViewerDocumentLock.Release();
                    }
                    m_documentLockList.Clear();
                    m_experiment.Close();
                }

                // Only a change between no experiment and some experiment swaps the layout;
                // replacing one experiment with another keeps the editor visible. Example: old
                // null and new set makes expStateChanged2 true, which shows the editor and the
                // Home button and hides the home screen.
                var expStateChanged1 = m_experiment != null && value == null;
                var expStateChanged2 = m_experiment == null && value != null;
                
                m_experiment = value;

                // Global behaviors follow the new pipeline's compatibility settings, or an empty
                // dictionary when there is no experiment or pipeline.
                AnalysisCore.Site.ResetBehaviors(m_experiment?.Pipeline?.CompatibilitySettings ?? new Dictionary<string, string>());

                if (m_experiment != null)
                {
                    // Runs the default, voxel result and store annotation operation checks against
                    // the output viewer, and activates the first operation if none is active. It
                    // then configures the whole pipeline before subscribing to its storage events.
                    m_experiment.CheckDefaultOperations(m_experimentViewerContext);
                    m_experiment.CheckVoxelResultOperation();
                    m_experiment.CheckStoreAnnotationOperation();
                    if (m_experiment.Pipeline.ActiveOperation == null)
                        m_experiment.Pipeline.ActivateFirstOperation();
                    m_experiment.Pipeline.ConfigureAll();
                    m_experiment.Pipeline.StorageChanged += handleStorageChanged;
                }

                // Layout is suspended around the visibility swap so the header and hosts lay out
                // once.
                if (expStateChanged1 || expStateChanged2)
                {
                    SuspendLayout();
                    m_header.SuspendLayout();
                    if (m_useWpf)
                        m_pipelineViewPartHost.Visible = expStateChanged2;
                    else
                        m_pipelineViewPartForms.Visible = expStateChanged2;
                    m_homeScreenHost.Visible = expStateChanged1;
                    m_header.ShowHome = expStateChanged2;
                    m_header.ShowNew = expStateChanged1;
                    m_header.ResumeLayout();
                    ResumeLayout(true);
                }

                // Raised on every assignment, including one experiment replacing another and null
                // replacing null.
                ExperimentChanged?.Invoke(this, EventArgs.Empty);
            }
        }



        /// <summary>
        /// Document of the panel's own viewer, or null once the panel has closed.
        /// </summary>
        public Document MainDocument
        {
            get
            {
                return m_viewerContext?.getDocument();
            }
        }

        /// <summary>
        /// Viewer where outputs are shown; null until SubViewChanged supplies one, and again after
        /// close.
        /// </summary>
        public virtual ViewerContext ExperimentViewerContext => m_experimentViewerContext;


        public virtual event EventHandler ExperimentChanged;
        public virtual event EventHandler ExperimentViewerContextChanged;


        /// <summary>
        /// Deactivates tools and preview on every operation view part except the given one, then
        /// records the given adapter as the preview operation. When its primary input is fed by a
        /// finished operation, that upstream output is shown. Passing null only turns every preview
        /// off, which is how DisablePreview works.
        /// </summary>
        public virtual void SetActivePreviewControl(OperationAdapter operationAdapter)
        {
            if (m_experiment?.Pipeline == null)
                return;

            foreach (var owner in m_pipelineViewPart.GetOperationViewParts())
            {
                if (owner.OperationAdapter != operationAdapter)
                {
                    if (owner.SettingsControl is IToolsViewModel tools)
                        tools.DeactivateTools();

                    if (owner.SettingsControl is IPreviewSettingsControl control)
                        control.PreviewState = PreviewStates.Inactive;
                }
            }

            m_experiment.PreviewOperation = operationAdapter;

            if (operationAdapter == null)
                return;

            InputPort inputPort = operationAdapter.Operation.GetPrimaryInputPort();
            if (inputPort == null || !inputPort.IsConnected)
                return;

            // Takes the operation behind the first connected upstream port, then its first output
            // port whose storage type matches the input's; either lookup can yield null.
            OperationAdapter opAdapter = inputPort.GetConnectedPorts().FirstOrDefault()?.Owner.Adapter;

            OutputPort outputPort = opAdapter?.Operation.OutputPorts.FirstOrDefault(port => port.StorageType == inputPort.StorageType);

            // We need to show a preview when this operation is done with execution, 
            // - it has an output port (for example it may not have one if canceled
            // - it is done execution OperationState.completed
            // - the connected operation is not the results operation since results come in via tiles 
            // - in this situation the parent might be a results operation (another display will be shown)
            if (opAdapter != null &&
                outputPort?.Storage != null &&
                opAdapter.State == OperationState.Finished &&
                opAdapter != m_experiment.VoxelOutputOperation)
            {
                InternalShowVoxelOutput(opAdapter, outputPort.Storage);
            }
        }

        /// <summary>
        /// Shows the operation's first output storage. An operation without output ports is passed
        /// with null storage, so InternalShowVoxelOutput looks up its primary object storage
        /// instead. When the preference is set, previews are switched off first, and a null adapter
        /// stops after that.
        /// </summary>
        public virtual void ShowVoxelOutput(OperationAdapter operationAdapter)
        {
            if (AnalysisUIPreferences.DisablePreviewOnVoxelOutputChange)
                DisablePreview();

            if (operationAdapter == null)
                return;

            if (operationAdapter.Operation.OutputPorts.Count > 0)
            {
                InternalShowVoxelOutput(operationAdapter, operationAdapter.Operation.OutputPorts[0].Storage);
            }
            else
            {
                InternalShowVoxelOutput(operationAdapter, null);
            }
        }

        /// <summary>
        /// On the UI thread, closes any open experiment and stops if the user cancels. It then adds
        /// a new pipeline to the main document's list and opens it. Nothing opens when the document
        /// has no pipeline list or adding returns null.
        /// </summary>
        public virtual void NewPipeline()
        {
            BrowserUI.RunUI(() =>
            {
                // Calls go through the interface so the explicitly implemented CloseExperiment is
                // reachable.
                IExperimentAdapter experimentAdapter = this;
                if (experimentAdapter.Experiment != null && !experimentAdapter.CloseExperiment())
                    return;

                DocumentPipelines docPipelines = DocumentPipelines.GetInstance(experimentAdapter.MainDocument);
                if (docPipelines != null)
                {
                    PipelineDescriptor descriptor = docPipelines.AddNewPipeline(null);
                    if (descriptor == null)
                        return;

                    experimentAdapter.OpenPipeline(descriptor);
                }
            });
        }


        /// <summary>
        /// Runs the open on the UI thread asynchronously and passes suppressWarnings through;
        /// OpenPipeline passes null instead, leaving the choice to LoadPipeline.
        /// </summary>
        public virtual Task OpenPipelineAsync(PipelineDescriptor pipelineDescriptor, bool suppressWarnings)
        {
            return BrowserUI.RunAsync(() => InternalOpenPipeline(pipelineDescriptor, suppressWarnings));
        }

        public virtual void OpenPipeline(PipelineDescriptor pipelineDescriptor)
        {
            BrowserUI.RunUI<PipelineDescriptor, bool?>(InternalOpenPipeline, pipelineDescriptor, null);
        }

        /// <summary>
        /// Returns without opening unless the viewer has a document and a scope. Otherwise it
        /// builds the experiment, loads the pipeline into it, makes the descriptor the document's
        /// active pipeline, binds the experiment to the current document and scope, and finally
        /// assigns Experiment, which tears down any previous one.
        /// </summary>
        private void InternalOpenPipeline(PipelineDescriptor pipelineDescriptor, bool? suppressWarnings)
        {
            StackViewModel stackViewModel = m_viewerContext?.getStackViewModel();
            if (stackViewModel == null)
                return;

            Document document = stackViewModel.getDocument();
            IImage5D scope = stackViewModel.getScope();
            if (document == null || scope == null)
                return;

            // AiModelSupport works in different way, and also needs its own ui for indeterminate progress
            Experiment experiment;
            // A pipeline with containerized operations, while AI model support exists but is not
            // initialized, gets a modal dialog that shows its own progress and supplies the
            // experiment.
            if (pipelineDescriptor.HasContainerizedOperation() && AiModelSupportProvider.AiModelSupport != null && !AiModelSupportProvider.AiModelSupport.IsInitialized)
            {
                InitAiModelStoreDilaog initDialog = new InitAiModelStoreDilaog(false);
                initDialog.PipelineDescriptor = pipelineDescriptor;
                BrowserUI.WindowManager.ShowDialog(initDialog);

                experiment = initDialog.Experiment;
            }
            else
                experiment = new Experiment(pipelineDescriptor, new calnera.browser.runtime.MessageBoxErrorHandler());

            // The descriptor is checked against the document before its content is loaded into the
            // new pipeline.
            pipelineDescriptor.CheckLoaded(document);
            pipelineDescriptor.LoadPipeline(experiment.Pipeline, suppressWarnings);

            if (document != null && pipelineDescriptor != null)
                DocumentPipelines.GetInstance(document).ActivePipeline = pipelineDescriptor;

            // The scope is stored by Id; InternalShowVoxelOutput later looks the image up in the
            // document's ImageContainer with this Id.
            experiment.SourceDocument = document;
            experiment.SourceScopeId = scope.Id;
            experiment.CheckDefaultOperations(m_experimentViewerContext);
            experiment.CheckVoxelResultOperation();
            experiment.CheckStoreAnnotationOperation();
            Experiment = experiment;
        }

        /// <summary>
        /// Same close, with the saved descriptor discarded.
        /// </summary>
        bool IExperimentAdapter.CloseExperiment()
        {
            return ((IExperimentAdapter)this).CloseExperiment(out _);
        }

        /// <summary>
        /// Closes only the experiment, not the panel. With panelClosing false the document's
        /// pipeline descriptors are kept, the active pipeline is cleared, and the user may be asked
        /// about saving. Returns false when the user cancels or the pipeline cannot be locked.
        /// </summary>
        bool IExperimentAdapter.CloseExperiment(out PipelineDescriptor savePipelineDescriptor)
        {
            // The tuple carries the out value back from the UI-thread call, because a lambda
            // cannot assign an out parameter of the enclosing method.
            var result = BrowserUI.RunUI(() => (InternalCloseExperiment(false, false, out var savePipeline), savePipeline));
            savePipelineDescriptor = result.Item2;
            return result.Item1;
        }

        public virtual void DisablePreview()
        {
            SetActivePreviewControl(null);
        }

        /// <summary>
        /// Forwarded to whichever editor part was built.
        /// </summary>
        public virtual void SetCollapsed(bool isCollapsed)
        {
            m_pipelineViewPart.SetCollapsed(isCollapsed);
        }

        public virtual void ShowAddOperation()
        {
            m_pipelineViewPart.ShowAddOperation();
        }

        public virtual IOperationViewPart GetViewPart(OperationAdapter adapter)
        {
            return m_pipelineViewPart.FindPipelinePart(adapter);
        }

        /// <summary>
        /// Identifies this panel kind; close also uses it to hide the panel and to look for other
        /// open analysis panels.
        /// </summary>
        string IViewPanel.ViewPanelId => AnalysisViewPanelDescriptor.VIEWPANEL_ID;

        Control IViewPanel.ViewPanelControl => this;

        /// <summary>
        /// The viewer manager reports the sub viewer that should display outputs; rebinding
        /// detaches handlers from the previous one.
        /// </summary>
        void IViewPanel.SubViewChanged(ViewerContext newSubViewer)
        {
            setExperimentViewerContext(newSubViewer);
        }

        /// <summary>
        /// A forced API close maps to a reason that CloseAnalysisUIOnUI treats as non-interactive.
        /// An unforced API close may prompt, and in both cases the panel is not hidden by this
        /// code.
        /// </summary>
        bool IViewPanel.Close(bool force)
        {
            // if the UI is forced to be closed we tell it that it is from the API
            var closeReason = force ? AnalysisCloseReason.ViewPanelAPIForced : AnalysisCloseReason.ViewPanelAPI;
            return CloseAnalysisUI(closeReason);
        }

        public bool CloseAnalysisUI(AnalysisCloseReason closeReason)
        {
            return CloseAnalysisUI(closeReason, out _);
        }

        /// <summary>
        /// Reports whether the close went through, and the descriptor saved along the way, if any.
        /// </summary>
        public bool CloseAnalysisUI(AnalysisCloseReason closeReason, out PipelineDescriptor savedPipelineDescriptor)
        {
            var result = BrowserUI.RunUI(CloseAnalysisUIOnUI, closeReason);
            savedPipelineDescriptor = result.Item2;
            return result.Item1;
        }

        (bool, PipelineDescriptor) CloseAnalysisUIOnUI(AnalysisCloseReason closeReason)
        {
            // Forced API closes and scripting closes skip the save prompt and the running-pipeline
            // message box.
            bool nonInteractive = false;
            if (closeReason == AnalysisCloseReason.ViewPanelAPIForced || closeReason == AnalysisCloseReason.Scripting) // close initiated from API, non-interactive
                nonInteractive = true;
            
            // Everything below runs only if the experiment closed. A cancelled save or a locked
            // pipeline leaves the panel intact and returns false.
            bool closeState = InternalCloseExperiment(true, nonInteractive, out var savePipelineDescriptor);
            if (closeState && m_viewerContext != null)
            {
                Document document = m_viewerContext.getDocument();
                // Releases the document's adapter registration only if this panel holds it, so
                // another panel's claim is left untouched.
                if (document != null && PipelineService.GetExperimentAdapter(document) == this)
                    PipelineService.SetExperimentAdapter(document, null);

                // Turns analysis object display off in the output viewer if it was on.
                if (m_experimentViewerContext != null && m_experimentViewerContext.getStackViewModel() != null)
                {
                    ObjectViewSettings settings = m_experimentViewerContext.getStackViewModel().ObjectSettings;
                    if (settings.UseAnalysis)
                    {
                        settings.UseAnalysis = false;
                        m_experimentViewerContext.getStackViewModel().ObjectSettings = settings;
                    }
                }
                // Detaches from the output viewer; with the experiment already cleared, no part
                // needs its tools disabled.
                setExperimentViewerContext(null);

                // Kept in a local because the field is cleared before HideViewPanel needs the
                // context.
                var viewerContext = m_viewerContext;
                m_viewerContext.DocumentChanged -= handleDocumentChanged;
                m_viewerContext = null;

                // close the panel if the user closed the UI
                if (closeReason != AnalysisCloseReason.ViewPanelAPI)
                    BrowserUI.ViewerManager.HideViewPanel(viewerContext, AnalysisViewPanelDescriptor.VIEWPANEL_ID);

                // Only the model or control built for the chosen path is disposed.
                if (m_useWpf)
                {
                    m_pipelineViewPartModel.Dispose();
                    m_pipelineViewPartModel = null;
                }
                else
                    m_pipelineViewPartForms.Dispose();
                
                m_homeScreenModel.Dispose();
                m_homeScreenModel = null;

                // stop docker containers
                if (AiModelSupportProvider.AiModelSupport != null)
                {
                    // Containers are stopped only when no browser window still shows an analysis
                    // panel; the stop is started without waiting for it.
                    if (!BrowserUI.WindowManager.GetAllBrowserWindows().Any(win => win.GetViewPanel()?.ViewPanelId == AnalysisViewPanelDescriptor.VIEWPANEL_ID))
                    {
                        AiModelSupportProvider.AiModelSupport.StopAllContainersAsync();
                    }
                }
            }

            return (closeState, savePipelineDescriptor);
        }

        /// <summary>
        /// F1 opens context help and marks the request handled so it does not bubble to parent
        /// controls.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(1090);
            hevent.Handled = true;
        }

        public void MakeActivePreviewControlVisible()
        {
            m_pipelineViewPart?.MakeActivePreviewControlVisible();
        }

        /// <summary>
        /// Returns true when there is no experiment or it was closed, and false when the user
        /// cancels or the pipeline is running. Non-interactive closes save without asking;
        /// otherwise AggregationResultsChecker asks and may already report a saved descriptor.
        /// </summary>
        private bool InternalCloseExperiment(bool panelClosing, bool nonInteractive, out PipelineDescriptor savedPipeline)
        {
            savedPipeline = null;
            
            if (m_experiment == null)
                return true;

            SavePipelineOptions option = nonInteractive ? SavePipelineOptions.ContinueSave : AggregationResultsChecker.SaveActivePipeline(this, true, out savedPipeline);
            switch (option)
            {
                case SavePipelineOptions.Cancel:
                    return false;

                // Drops the experiment without the save and cleanup steps below.
                case SavePipelineOptions.ContinueNoSave:
                    m_pipelineViewPart.NoExperimentError = string.Empty;
                    Experiment = null;
                    return true;

                // Any other option saves. Under the pipeline lock, the pipeline is saved, the
                // document's pipeline list is updated and saved if modified, and the output viewer
                // is reset, all before the experiment is cleared.
                default:
                    // suspend the pipeline runner ...
                    using (Lock pipelineLock = new Lock(m_experiment.Pipeline.SyncRoot))
                    {
                        // Failed means the pipeline's SyncRoot could not be taken, which the
                        // message ties to a running pipeline.
                        if (pipelineLock.Failed)
                        {
                            if (nonInteractive)
                                return false;
                            
                            MessageBox.Show("The analysis panel cannot be closed while the analysis pipeline is running.",
                                "Analysis", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        m_experiment.SavePipeline();
                        savedPipeline = m_experiment.PipelineDescriptor;

                        var docPipelines = DocumentPipelines.GetInstance(Experiment.SourceDocument);
                        // Closing only the experiment clears the active pipeline, so
                        // handleDocumentChanged will not reopen it. Closing the panel keeps the
                        // active pipeline for the save and then resets all descriptors.
                        if (!panelClosing)
                            docPipelines.ActivePipeline = null;
                        if (docPipelines.HasModifiedPipelines() || docPipelines.ActivePipelineModified)
                            docPipelines.SavePipelines();

                        // If the output viewer is not on the source scope, calling
                        // InternalShowVoxelOutput with no adapter and no storage moves it back to
                        // the source document and image.
                        if (m_experimentViewerContext.getStackViewModel().getScope() != m_experiment.SourceScope)
                            InternalShowVoxelOutput(null, null);

                        // clear all pipeline descriptors for the document if the panel is closed
                        if (panelClosing)
                           DocumentPipelines.GetInstance(Experiment.SourceDocument).Reset();
                        m_experiment.SourceDocument.getCommandStack().UndoNotModifying(null);
                    }
                    // Cleared so the editor shows no stale message once the experiment is gone.
                    m_pipelineViewPart.NoExperimentError = string.Empty;
                    Experiment = null;
                    return true;
            }
        }

        /// <summary>
        /// Unhooks the old output viewer and disables preview and tools on every operation part
        /// while the old viewer is still set. It then swaps the field, hooks the new viewer, raises
        /// ExperimentViewerContextChanged, and hands the new viewer to every part. Passing null
        /// only detaches.
        /// </summary>
        private void setExperimentViewerContext(ViewerContext experimentViewerContext)
        {
            if (m_experimentViewerContext != null)
            {
                m_experimentViewerContext.DocumentClosing -= handleDocumentClosing;
                m_experimentViewerContext.DocumentChanged -= handleExperimentViewerContextDocumentChanged;
                m_experimentViewerContext.ViewerContextClosing -= handleViewerContextClosing;
            }

            // Tools should be closed and disabled
            if (m_experiment != null)
            {
                foreach (OperationAdapter adapter in m_experiment.Pipeline.Items)
                {
                    var viewPart = m_pipelineViewPart.FindPipelinePart(adapter);
                    viewPart?.DisablePreviewAndTools();
                }
            }

            m_experimentViewerContext = experimentViewerContext;

            if (m_experimentViewerContext != null)
            {
                m_experimentViewerContext.DocumentClosing += handleDocumentClosing;
                m_experimentViewerContext.DocumentChanged += handleExperimentViewerContextDocumentChanged;
                m_experimentViewerContext.ViewerContextClosing += handleViewerContextClosing;
            }

            ExperimentViewerContextChanged?.Invoke(this, EventArgs.Empty);

            if (m_experiment != null)
            {
                foreach (OperationAdapter adapter in m_experiment.Pipeline.Items)
                {
                    var viewPart = m_pipelineViewPart.FindPipelinePart(adapter);
                    viewPart?.SetViewerContext(m_experimentViewerContext);
                }
            }
        }

        private void OnClose_Click(object sender, EventArgs e)
        {
            CloseAnalysisUI(AnalysisCloseReason.AnalysisUI);
        }

        private void OnHome_Click(object sender, EventArgs e)
        {
            ((IExperimentAdapter)this).CloseExperiment();
        }

        /// <summary>
        /// With an experiment open, the output viewer's close is refused while the pipeline is
        /// running, and a full panel close is attempted. The viewer close is cancelled whenever the
        /// experiment is still open afterwards.
        /// </summary>
        private void handleViewerContextClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            if (m_experiment == null)
                return;
            if (args.Cancel)
                return;

            using (Lock pipelineLock = new Lock(m_experiment.Pipeline.SyncRoot))
            {
                if (pipelineLock.Failed)
                {
                    MessageBox.Show("The viewer can not be closed while the analysis pipeline is running.");
                    args.Cancel = true;
                }
            }

            OnClose_Click(this, EventArgs.Empty);
            args.Cancel = m_experiment != null;
        }

        /// <summary>
        /// Closes issued by this panel's own commands carry m_sourceComponent and are ignored.
        /// Scripting closes are non-interactive, other document closes may prompt, and a refused
        /// panel close cancels the document close.
        /// </summary>
        private void handleDocumentClosing(object sender, DocumentClosingEventArgs args)
        {
            if (args.Cancel)
                return;

            if (args.SourceComponent == m_sourceComponent)
                return;

            AnalysisCloseReason closeReason = args.SourceComponent == ScriptingSupport.Instance ? AnalysisCloseReason.Scripting : AnalysisCloseReason.Document;
            if (!CloseAnalysisUI(closeReason))
                args.Cancel = true;
        }

        /// <summary>
        /// Marker set as SourceComponent on commands this panel issues, so its own document changes
        /// and closes can be recognized and skipped.
        /// </summary>
        private static object m_sourceComponent = "Analysis";

        /// <summary>
        /// When the output viewer switches document for any other reason, the panel's own viewer
        /// follows on the UI thread; file opens from InternalShowVoxelOutput are tagged and
        /// skipped.
        /// </summary>
        private void handleExperimentViewerContextDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            if (args.SourceComponent == m_sourceComponent)
                return;

            BrowserUI.RunUI(m_viewerContext.setDocument, args.NewDocument);
        }

        /// <summary>
        /// On the UI thread, closes any open experiment, and leaves everything unchanged if the
        /// user refuses. It then moves this panel's claim from the old document to the new one and
        /// reopens the new document's active pipeline.
        /// </summary>
        private void handleDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                if (m_experiment != null)
                {
                    if (!((IExperimentAdapter)this).CloseExperiment())
                        return;
                }
                // Gives up the old document's claim only if this panel held it.
                if (args.OldDocument != null && PipelineService.GetExperimentAdapter(args.OldDocument) == this)
                    PipelineService.SetExperimentAdapter(args.OldDocument, null);
                if (args.NewDocument == null)
                {
                    m_pipelineViewPart.NoExperimentError = "The analysis experiment for the current document is shown in another viewer.";
                    Experiment = null;
                    m_header.HasDocument = false;
                    m_homeScreenModel.SetDocumentPipelines(null);
                    return;
                }
                // Returns false when the document is already claimed; the panel then shows the
                // home screen without pipelines, and the editor shows the message.
                if (!PipelineService.SetExperimentAdapter(args.NewDocument, this))
                {
                    m_pipelineViewPart.NoExperimentError = "The analysis experiment for the current document is shown in another viewer.";
                    Experiment = null;
                    m_header.HasDocument = false;
                    m_homeScreenModel.SetDocumentPipelines(null);
                    return;
                }

                m_header.HasDocument = true;

                DocumentPipelines docPipelines = DocumentPipelines.GetInstance(args.NewDocument);
                m_homeScreenModel.SetDocumentPipelines(docPipelines);
                // A document that remembers an active pipeline opens it right away.
                PipelineDescriptor pipelineDescriptor = docPipelines.ActivePipeline;
                if (pipelineDescriptor != null)
                    OpenPipeline(pipelineDescriptor);
            });
        }

        /// <summary>
        /// Marshals storage events to the UI thread and ignores them while there is no output
        /// viewer. Failures are logged and shown in a message box instead of propagating.
        /// </summary>
        private void handleStorageChanged(object sender, StorageEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                if (m_experimentViewerContext == null)
                    return;

                try
                {
                    internalHandleStorageChanged(args);
                }
                catch (Exception err)
                {
                    string message = string.Format("Could not show output for Operation '{0}'", args.OperationAdapter?.Name);

                    Log4NetCompatibility.Error(LogManager.GetLogger(typeof(AnalysisViewPanel)), message, err);
                    MessageBox.Show(message);
                }
            });
        }

        private void internalHandleStorageChanged(StorageEventArgs args)
        {
            OperationAdapter operationAdapter = null;
            Storage storage = null;

            // A created storage is shown as is. For a disposed one, the nearest earlier operation
            // whose primary output still has storage is shown instead; for example, disposing at
            // index 3 tries 2, then 1, then 0. If none has storage, both values stay null and the
            // source image is shown.
            if (args.StorageCreated)
            {
                operationAdapter = args.OperationAdapter;
                storage = args.Storage;
            }
            else if (args.StorageDisposed)
            {
                // find the storage associated with the previous adapter that is still up to date
                for (int i = m_experiment.Pipeline.IndexOf(args.OperationAdapter) - 1; i >= 0 && storage == null; --i)
                {
                    var adapter = m_experiment.Pipeline.Items[i];
                    if (adapter.Operation.OutputPorts.Count > 0 && adapter.Operation.GetPrimaryOutputPort().Storage != null)
                    {
                        operationAdapter = adapter;
                        storage = adapter.Operation.OutputPorts[0].Storage;
                    }
                }
            }

            // Created storages that are not primary are not displayed, but still take part in the
            // locking below.
            if (args.StorageDisposed || args.IsPrimaryStorage)
                InternalShowVoxelOutput(operationAdapter, storage);

            if (args.StorageCreated && storage != null)
            {
                // Result documents are locked for the panel's viewer and claimed for this panel,
                // and edits on them reach handleCommandStackChanged. The lock is tracked only when
                // acquired, while the handler and claim are set in both cases.
                if (storage.Document is Document document)
                {
                    ViewerDocumentLock viewerDocumentLock = new ViewerDocumentLock(m_viewerContext, document) { Label = "Analysis UI: " + args.OperationAdapter.Name };
                    Browser.DocumentHandler.Acquire(viewerDocumentLock);
                    if (viewerDocumentLock.IsAcquired)
                        m_documentLockList.Add(new AnalysisUIDocumentLock(viewerDocumentLock, args.OperationAdapter));

                    document.CommandStackChanged += handleCommandStackChanged;
                    PipelineService.SetExperimentAdapter(document, this);
                }
            }
            if (args.StorageDisposed)
            {
                // Walks backwards so RemoveAt does not skip entries; every lock belonging to the
                // disposed operation is released.
                for (int i = m_documentLockList.Count - 1; i >= 0; --i)
                {
                    var documentLock = m_documentLockList[i];
                    if (documentLock.Operation == args.OperationAdapter)
                    {
                        Document document = documentLock.ViewerDocumentLock.Document;
                        document.CommandStackChanged -= handleCommandStackChanged;
                        if (document != m_experiment.SourceDocument)
                            PipelineService.SetExperimentAdapter(document, null);

                        documentLock.ViewerDocumentLock.Release();
                        m_documentLockList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the output viewer to the document and image of the given storage, of the
        /// operation's primary object storage, or of the experiment's source. The current frame,
        /// plane and visible rectangle are carried over by converting them to physical units with
        /// the viewer's pixel size and back to pixels of the target image, with crop origins
        /// applied. It also picks visible channels, object tags and 3D mode, and records the
        /// adapter as VoxelOutputOperation.
        /// </summary>
        private void InternalShowVoxelOutput(OperationAdapter operationAdapter, Storage storage)
        {
            StackViewModel stackViewModel = m_experimentViewerContext.getStackViewModel();
            if (stackViewModel == null)
                return;

            Document targetDocument = null;
            IImage5D targetImage = null;

            // Local channel sources: every channel of the target image, the selection operation's
            // second output channels, or a mix chosen by the voxel result operation's mode.
            IEnumerable<int> fromScope()
            {
                return Enumerable.Range(0, targetImage.Bounds.SizeC);
            }
            IEnumerable<int> fromSelection()
            {
                var op = Compatibility.GetSelectionOperation(m_experiment.Pipeline);
                return op.OutputPorts[1].Extent.Channels.Select(sp => sp.ChannelIndex);
            }
            // Replace mode shows the selection channels that no result channel originates from,
            // plus the result channels. Annotation mode shows all selection channels plus the
            // result channels. Otherwise all target channels are shown, except for object output
            // not used as an object target, which gets the selection channels.
            IEnumerable<int> fromResultStorage(bool objectOutput)
            {
                var voxelResult = m_experiment.Pipeline.Items.FirstOrDefault(item => item.Operation is VoxelResultOperation)?.Operation as VoxelResultOperation;
                Extent resultExtent = voxelResult?.GetPrimaryOutputPort().Extent;
                if (voxelResult.Mode == VoxelResultMode.Replace)
                {
                    var selectionOperation = Compatibility.GetSelectionOperation(m_experiment.Pipeline);
                    // Example: selection channels with ids a, b and c, and one result channel
                    // whose OriginalId is b, give a, c and the result channel; Union drops
                    // duplicate indices.
                    return selectionOperation.OutputPorts[1].Extent.Channels.Where(channel => resultExtent.Channels
                        .All(tch => channel.Id != tch.OriginalId)).Select(ch => ch.ChannelIndex).Union(resultExtent.Channels.Select(ch => ch.ChannelIndex));
                }

                if (voxelResult.Mode == VoxelResultMode.Annotation)
                    return Compatibility.GetSelectionOperation(m_experiment.Pipeline).OutputPorts[1].Extent.Channels.Select(ch => ch.ChannelIndex)
                        .Union(resultExtent.Channels.Select(ch => ch.ChannelIndex));
                
                if (!objectOutput || voxelResult.UseAsObjectTarget)
                    return fromScope();
                else
                    return fromSelection();
            }

            // 3D display is on by default and only a store operation turns it off.
            bool allow3D = true;
            string[] displayObjectTags = null;

            if (storage == null && operationAdapter != null)
                storage = StorageFactory.FindPrimaryObjectStorage(operationAdapter);

            if (storage != null)
            {
                targetDocument = storage.Document as Document;
                targetImage = storage.Scope;
            }
            else
            {
                // Without a storage, the experiment's source image is used, found by the stored
                // scope id.
                targetDocument = m_experiment.SourceDocument;
                targetImage = targetDocument?.ImageContainer.GetImage(m_experiment.SourceScopeId);
            }


            if (operationAdapter != null)
            {
                if (operationAdapter.HasOutputStorages && storage is ObjectStorage objects)
                {
                    allow3D = true;

                    if (objects.Extent.ObjectTags != null && objects.Extent.ObjectTags.Any())
                        displayObjectTags = objects.Extent.ObjectTags.Select(tag => tag.Name).ToArray();
                }
                else if (operationAdapter.Operation is IObjectStoreOperation storeOperation)
                {
                    allow3D = false; // make sure that we use polygons for displaying and not the 3d regions
                    String tag = storeOperation.GetStoreTag();
                    if (!string.IsNullOrEmpty(tag))
                        displayObjectTags = new string[] { tag };
                }
            }

            // Falls back to the document's default image when the lookup found nothing.
            if (targetDocument != null && targetImage == null)
                targetImage = targetDocument.ImageContainer.DefaultImage;

            // resultExtent is the crop of the output shown now: the first port extent of the
            // current voxel output, else its primary object storage's extent, else the selection
            // output when no voxel output is set. targetExtent belongs to the new storage, or to
            // the selection output when there is no storage.
            Extent resultExtent = m_experiment.VoxelOutputOperation?.Operation.OutputPorts?.FirstOrDefault()?.Extent;
            Extent targetExtent = storage?.Extent;
            if (resultExtent == null && m_experiment.VoxelOutputOperation != null)
                resultExtent = StorageFactory.FindPrimaryObjectStorage(m_experiment.VoxelOutputOperation)?.Extent;
            if (storage == null)
                targetExtent = Compatibility.GetSelectionOperation(m_experiment.Pipeline).OutputPorts[1].Extent;
            if (m_experiment.VoxelOutputOperation == null)
                resultExtent = Compatibility.GetSelectionOperation(m_experiment.Pipeline).OutputPorts[1].Extent;

            // Current viewer state, read before anything is changed.
            IImage5D scope = stackViewModel.getScope();
            double zoom = stackViewModel.getZoomFactor();
            int time = (int)stackViewModel.getTick();
            int plane = (int)stackViewModel.getPlane();
            Rectangle area = Rectangle.Empty;
            var size = stackViewModel.getViewBounds().Size;
            var rect = stackViewModel.TransformViewerRectangle(new Rectangle(Point.Empty, size));
            if (rect.IsValid)
                area = rect.Bounds;

            // Positions are shifted by the current output's crop origin, and targetExtent's origin
            // is added back below. Example: tick 5 with T1 2 gives time 3.
            if (resultExtent != null)
            {
                time -= resultExtent.CroppedBounds.T1;
                plane -= resultExtent.CroppedBounds.Z1;
                if (!area.IsEmpty)
                    area.Offset(-resultExtent.CroppedBounds.X1, -resultExtent.CroppedBounds.Y1);
            }

            // The viewer's current pixel size turns plane and area into physical units; the target
            // image's pixel size turns them back.
            PixelSize voxelSize = scope.PixelSize;

            // Example: plane 4 with Z 0.5 gives depth 2.0, and a target Z of 1.0 then rounds it to
            // display plane 2.
            double depthPosition = plane * voxelSize.Z;

            double[] rectangParamRealWorld = null;
            if (!area.IsEmpty)
                rectangParamRealWorld = new double[]
                {
                    area.Left * voxelSize.X, area.Top * voxelSize.Y,
                    area.Right * voxelSize.X, area.Bottom * voxelSize.Y
                };

            // map the current scope state to image coordinates
            PixelSize pixelSize = targetImage.PixelSize;

            int displayFrame = time;
            int displayPlane = (int)Math.Round(depthPosition / pixelSize.Z);
            // Without a valid viewer area, the whole 2D bounds of the target image are used.
            Rectangle displayArea = rectangParamRealWorld == null ? targetImage.Bounds.Bounds2D :
                Rectangle.FromLTRB((int)Math.Round(rectangParamRealWorld[0] / pixelSize.X),
                (int)Math.Round(rectangParamRealWorld[1] / pixelSize.Y),
                (int)Math.Round(rectangParamRealWorld[2] / pixelSize.X),
                (int)Math.Round(rectangParamRealWorld[3] / pixelSize.Y));

            // Shifts into the new output's cropped coordinates, mirroring the subtraction of the
            // current crop above.
            if (targetExtent != null)
            {
                displayFrame += targetExtent.CroppedBounds.T1;
                displayPlane += targetExtent.CroppedBounds.Z1;
                displayArea.Offset(targetExtent.CroppedBounds.X1, targetExtent.CroppedBounds.Y1);
            }

            // Clamped into the target's bounds; for example, frame 12 with MaxT 9 becomes 9.
            displayFrame = Math.Max(0, Math.Min(targetImage.Bounds.MaxT, displayFrame));
            displayPlane = Math.Max(0, Math.Min(targetImage.Bounds.MaxZ, displayPlane));

            // Keeps the same physical area on screen. Example: zoom 2, with a 400-unit-wide area
            // mapped to 200 target pixels, gives 4. Stays 1 when either width is 0.
            double displayZoom = 1;
            if (area.Width > 0 && displayArea.Width > 0)
                displayZoom = zoom * area.Width / displayArea.Width;

            var displayOffset = displayArea.Location;

            uint[] displayChannels = null;
            if (targetImage != null)
            {
                try
                {
                    // Reads the stack viewer's channel limit from preferences, falling back to 20;
                    // at most that many channels are made visible.
                    int maxChannels = Browser.PreferencesService.getPreferences("com.calnera.browser.plugin.StackViewPlugin").getPreferencesNode("channels").getInt32("MaxChannelNumber", 20);
                    IEnumerable<int> channels = null;

                    // A selection with scaling other than 1 shows scope channels, and an unscaled
                    // one shows its own channels. A voxel result uses the result rules. Object
                    // storage uses the selection channels, or the result rules for object output
                    // when the pipeline has a voxel result operation. Anything else, or a missing
                    // adapter or target extent, shows all scope channels.
                    if (operationAdapter == null || targetExtent == null)
                        channels = fromScope();
                    else if (operationAdapter.Operation is SelectionOperation selectionOperation)
                    {
                        if (selectionOperation.Scaling != 1)
                            channels = fromScope();
                        else
                            channels = fromSelection();
                    }
                    else if (operationAdapter.Operation is VoxelResultOperation)
                    {
                        channels = fromResultStorage(false);
                    }
                    else if (storage is ObjectStorage)
                    {
                        VoxelResultOperation opResult = m_experiment.Pipeline.Items.FirstOrDefault(item => item.Operation is VoxelResultOperation)?.Operation as VoxelResultOperation;
                        if (opResult == null)
                        {
                            channels = fromSelection();
                        }
                        else
                        {
                            channels = fromResultStorage(true);
                        }
                    }
                    else
                        channels = fromScope();

                    if (channels != null)
                        displayChannels = channels.Take(maxChannels).Select(i => (uint)i).ToArray();
                }
                catch
                {
                    // A failure while computing channels leaves channel visibility unchanged.
                    displayChannels = null;
                }
            }

            // Recorded before the viewer changes, so the next call reads it as the output shown
            // now.
            m_experiment.VoxelOutputOperation = operationAdapter;

            // Opens the target document in the output viewer through a command tagged with
            // m_sourceComponent, so the panel's own document handlers skip it.
            if (m_experimentViewerContext.getDocument() != targetDocument)
            {
                var reference = new ViewerContextReference(m_experimentViewerContext);
                OpenFileCommand command = BrowserUI.CommandFactory.getOpenFileCommand(targetDocument.getFilePath(), reference, false);
                command.SourceComponent = m_sourceComponent;
                Browser.ExecuteCommand(command);
            }


            if (stackViewModel.getScope() != targetImage)
            {
                StackViewModelCommands.SetScope(m_experimentViewerContext, targetImage);
            }

            if (targetImage != null)
            {
                // Each viewer property changes only when the target value is in range and differs
                // from the current one; the plane range is checked at the current tick.
                if (displayFrame >= 0 && displayFrame <= targetImage.Bounds.MaxT && displayFrame != stackViewModel.getTick())
                {
                    StackViewModelCommands.SetFrame(m_experimentViewerContext, displayFrame);
                }
                if (displayPlane >= 0 && displayPlane < targetImage.GetSizeZ((int)stackViewModel.getTick()) && displayPlane != stackViewModel.getPlane())
                {
                    StackViewModelCommands.SetPlane(m_experimentViewerContext, displayPlane);
                }
                // Zoom and offset are applied only when they differ from the defaults. The offset
                // is scaled by zoom and by the pixel aspect ratio along the wider axis; for
                // example, x 100 from origin 0 with zoom 2 and aspect 1.5 gives x 300.
                if (displayOffset != Point.Empty || displayZoom != 1)
                {
                    StackViewModelCommands.SetZoom(m_experimentViewerContext, displayZoom, false);

                    double aspectRatio = targetImage.PixelSize.X / targetImage.PixelSize.Y;
                    Rectangle fitRect = targetImage.Bounds.Bounds2D;
                    if (aspectRatio > 1)
                    {
                        displayOffset.X = (int)Math.Ceiling((displayOffset.X - fitRect.X) * displayZoom * aspectRatio);
                        displayOffset.Y = (int)Math.Ceiling((displayOffset.Y - fitRect.Y) * displayZoom);
                    }
                    else
                    {
                        displayOffset.X = (int)Math.Ceiling((displayOffset.X - fitRect.X) * displayZoom);
                        displayOffset.Y = (int)Math.Ceiling((displayOffset.Y - fitRect.Y) * displayZoom / aspectRatio);
                    }
                    StackViewModelCommands.SetViewOffset(m_experimentViewerContext, displayOffset.X, displayOffset.Y);
                }
                if (displayChannels != null && displayChannels.Length > 0)
                {
                    StackViewModelCommands.SetChannelVisibility(m_experimentViewerContext, displayChannels.Select(c => (int)c).ToArray());
                }
            }

            // Object display settings are rewritten only when they differ from what this output
            // needs: matching tags, no type filter, filter off, and UseAnalysis equal to allow3D.
            var settings = stackViewModel.ObjectSettings;
            var objFilter = ObjectFilterSettings.CopyOrDefault(settings.Primary);
            bool changeType = !ObjectViewSettings.IsEqual(objFilter.Tags, displayObjectTags);
            if (settings.UseAnalysis != allow3D || changeType || settings.FilterMode != ObjectFilterMode.Off || objFilter.ObjectTypes != null)
            {
                objFilter.Tags = displayObjectTags;
                objFilter.ObjectTypes = null;
                settings.Primary = objFilter;
                settings.FilterMode = ObjectFilterMode.Off;
                settings.UseAnalysis = allow3D;
                stackViewModel.ObjectSettings = settings;
            }

        }

        /// <summary>
        /// Reacts to executed commands on locked result documents. When the command belongs to an
        /// operation before the active one, the runner is undone by the difference; for example,
        /// active index 5 and a command from operation 2 give UndoN(3). Other changes, unmapped
        /// commands, and operations at or after the active one are ignored.
        /// </summary>
        private void handleCommandStackChanged(object sender, CommandStackEventArgs args)
        {
            if (IsDisposed)
                return;

            if (m_experiment == null)
                return;

            if (args.Change != CommandStackChange.Execute)
                return;

            OperationAdapter adapter = m_experiment.Pipeline.GetOperationForCommand(args.Command);
            if (adapter == null)
                return;

            int operationIndex = adapter.Index;
            int operationOffset = m_experiment.Pipeline.ActiveOperationIndex - operationIndex;
            if (operationOffset > 0)
                m_experiment.PipelineRunner.UndoN(operationOffset);
        }

        /// <summary>
        /// One entry per acquired viewer lock on a result document, tagged with the operation that
        /// produced it; released when that storage is disposed or the experiment is replaced.
        /// </summary>
        private readonly List<AnalysisUIDocumentLock> m_documentLockList = new List<AnalysisUIDocumentLock>();
    }
}
