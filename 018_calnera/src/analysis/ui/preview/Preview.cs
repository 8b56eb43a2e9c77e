/*
 * Drives the live preview of one preview-aware operation in the current image viewer and serves as
 * the view model behind the preview controls. PreviewState is a three-state machine (Inactive,
 * Active, Standby). It decides whether a preview is computed, kept hidden for reuse or discarded,
 * and operation, preference and viewer-context events all feed into it. CreatePreview turns either
 * the visible viewer region or the 3D preview box into a PreviewRequest through ExtractRequest,
 * then schedules a PreviewJob. OnPreviewCompleted installs the finished figure, and
 * ShowCurrentLayer pushes the selected layer's objects, styles and messages to the preview
 * adapter. Work that touches the viewer is marshalled through BrowserUI.RunUI, and only the result
 * of the most recently scheduled job is applied.
 */
using System.ComponentModel;

using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.preview;
using static calnera.Browser;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.browser.preview;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.styles;

using Vision.Wpf.Controls;

using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

using UI = calnera.analysisui.preferences.AnalysisUIPreferences;


namespace calnera.analysis.ui.preview
{
    /// <summary>
    /// The constructor subscribes to operation, viewer-context and static preference events, so
    /// Dispose must be called to detach them. Otherwise the static UI.PropertyChanged event keeps
    /// this instance reachable.
    /// </summary>
    public class Preview : PropertyChangedModel, IDisposable, IPreviewSettingsAdapter, IPreviewViewModel
    {
        #region PA
        private const int LogPreviewCancelSeconds = 20;
        #endregion



        #region Constants

        public const string PreviewProgressText = "Calculating Preview";
        public const string WarningText = "The preview may be inaccurate.";
        public const string WrongDataText = "Not all inputs have been executed.";
        public const string WrongZoomText = "Zoom level is below 100 %.";
        /// <summary>
        /// Filled with the ratio of desired to requested X size as a percentage. For example, 397
        /// of 500 pixels gives 79.4, which the {0:0} format prints as "79".
        /// </summary>
        public const string ScaledDownText = "The preview resolution has been scaled down to {0:0} %.\nDrag the \"Performance\" slider to the right or scale down the Preview ROI for higher resolution.";
        public const string WrongDimensionalityText = "The preview is calculated in 2D only. It will not be accurate regarding shape and connectivity.\nDrag the \"Performance\" slider to the right to use more planes for preview calculation.";
        public const string InsufficientDimensionalityText = "The preview might not be using sufficient planes to be accurate regarding shape and connectivity.\nDrag the \"Performance\" slider to the right to use more planes for preview calculation.";
        public const string WrongColorRangeText = "The preview is using a different color range.";
        public const string ObjectLimitReachedText = "Preview object limit reached.";
        public const string ErrorText = "Cannot calculate preview for this operation:";
        public const string ErrorPreviewNotPossible = "The operation providing input objects must be executed.";
        /// <summary>
        /// Layer descriptions last reported by the operation or by a finished job.
        /// UpdatePreviewLayers replaces them only when their id sequence changes.
        /// </summary>
        private PreviewLayerDescription[] m_previewLayers = new PreviewLayerDescription[0];
        /// <summary>
        /// Starts as true and is recomputed from the viewer factory id in HandleContextChanged,
        /// which the constructor calls immediately.
        /// </summary>
        private bool m_isWorkingIn2d = true;

        /// <summary>
        /// The coloring mode the currently shown preview legend was opened with. None means no
        /// legend is shown, so hide calls are skipped.
        /// </summary>
        private ObjectColoringMode m_legendColorMode = ObjectColoringMode.None;
        #endregion

        #region Creation
        /// <summary>
        /// Layers are loaded before the viewer context exists. The final synthetic ViewerContext
        /// change then wires the mouse, layer and adapter through the same path that later viewer
        /// switches use.
        /// </summary>
        public Preview(Experiment experiment, IPreviewAwareOperation operation)
        {
            m_previewOperation = operation;
            m_previewOperation.SupportsPreviewAccuracyChanged += HandleIs2DPreviewAccurateChanged;

            // A null layer list from the operation is treated as an empty array, so the later LINQ
            // calls never see null.
            UpdatePreviewLayers(operation.PreviewLayers() ?? new PreviewLayerDescription[0]);

            // Operations that are not an Operation, or that have no adapter, get no property or
            // state handlers. For them, only accuracy-support changes trigger updates.
            Operation op = m_previewOperation as Operation;
            OperationAdapter opa = op?.Adapter;
            if (opa != null)
            {
                opa.Operation.PropertyChanged += HandleOperationPropertyChanged;
                opa.StateChanged += HandleOperationStateChanged;
            }

            UI.PropertyChanged += HandleAnalysisPreferencesChanged;

            ViewerContext = new AnalysisPreviewContext(experiment, op, true);
            ViewerContext.ContextChanged += HandleContextChanged;

            // Runs the full context-change path once, with Change = ViewerContext, so support
            // flags, state and settings are valid before the first user interaction.
            HandleContextChanged(ViewerContext, new ContextChangedEventArgs { Change = ContextChange.ViewerContext });
        }

        public IPreviewContext ViewerContext { get; private set; }
        #endregion

        #region Event Handling

        /// <summary>
        /// Detaches every handler subscribed in the constructor, HandleContextChanged and
        /// CreatePreview, removes the drawn figure and ends the adapter edit. It then drops all
        /// viewer references and sets IsDisposed.
        /// </summary>
        public void Dispose()
        {
            m_previewOperation.SupportsPreviewAccuracyChanged -= HandleIs2DPreviewAccurateChanged;

            Operation op = m_previewOperation as Operation;
            if (op != null)
            {
                op.PropertyChanged -= HandleOperationPropertyChanged;

                OperationAdapter opa = op.Adapter;
                if (opa != null)
                    opa.StateChanged -= HandleOperationStateChanged;
            }

            UI.PropertyChanged -= this.HandleAnalysisPreferencesChanged;

            // The handler is unsubscribed before the context is disposed, so a change raised
            // during disposal cannot re-enter this instance.
            if (ViewerContext != null)
            {
                ViewerContext.ContextChanged -= HandleContextChanged;
                (ViewerContext as IDisposable)?.Dispose();
                ViewerContext = null;
            }
            if (m_layer3D != null)
            {
                m_layer3D.PreviewBoxBoundsChanging -= OnPreviewBoxBoundsChanging;
                m_layer3D.PreviewBoxBoundsChanged -= OnPreviewBoxBoundsChanged;
            }
            if (m_mouseControl != null)
            {
                m_mouseControl.MouseMove -= HandleMouseMoved;
                m_mouseControl = null;
            }

            // The figure is removed from the preview layer and the layer is updated before the
            // reference is dropped, so the viewer stops drawing the stale preview.
            if (m_previewLayer != null)
            {
                if (m_figure != null)
                {
                    m_previewLayer.remove(m_figure);
                    m_figure = null;
                }

                m_previewLayer.update();
                m_previewLayer = null;
            }
            if (PreviewAdapter != null)
            {
                PreviewAdapter.EndEdit();
                PreviewAdapter = null;
            }

            // Clearing PreviewJob here does not cancel a running job. A later completion is
            // ignored because OnPreviewCompleted only applies the job that matches PreviewJob.
            PreviewJob = null;
            PreviewData = null;
            m_viewModel = null;

            IsDisposed = true;
        }

        /// <summary>
        /// Recomputes the layer list, its tooltip and the Has* capability flags that tell the UI
        /// which controls to show. It is called after any change to layers, viewer, state or the
        /// selected layer.
        /// </summary>
        private void UpdatePreviewSettings()
        {
            // Description of the selected layer, or null when the selected id is not in
            // m_previewLayers. Every flag below that depends on it is then false.
            var layer = m_previewLayers.FirstOrDefault(layer => layer.Id == PreviewLayerID);

            // The viewer with this factory id is the one treated as not 2D (see IsWorkingIn2D).
            // There, only object layers are listed; every other viewer lists all layers.
            if (ViewerContext?.Context?.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
            {
                Layers = (from x in m_previewLayers where x.Type.IsObjectLayer() select x.Name).ToArray();
                // One tooltip line per layer in the form "\"Name\" Description", joined with
                // newlines in the same order as Layers.
                LayersTooltip = string.Join("\n", from x in m_previewLayers where x.Type.IsObjectLayer() select "\"" + x.Name + "\" " + x.Description);
            }
            else
            {
                Layers = (from x in m_previewLayers select x.Name).ToArray();
                LayersTooltip = string.Join("\n", from x in m_previewLayers select "\"" + x.Name + "\" " + x.Description);
            }

            // In the 3D viewer, accuracy is adjustable only when the operation supports preview
            // scaling. In 2D it depends on whether extra planes are needed.
            if (ViewerContext?.Context?.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
                HasAccuracy = m_previewOperation.SupportsPreviewScaling;
            else
                HasAccuracy = RequiresAdditionalPlanesFor2DPreview();

            // Z projection applies only in 2D, when the selection spans more than one cropped
            // plane and the selected layer is a neuron layer.
            if (ViewerContext?.Context?.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
                HasZProjection = false;
            else
                HasZProjection = IsCalculating3D() && layer != null && layer.Type.IsNeuron();

            HasUseOutputStyle = false;
            // Output recoloring and filtered-part toggling require an object layer plus support
            // from the operation. Display style requires only a neuron layer.
            HasOutputColor = layer != null && layer.Type.IsObjectLayer() && m_previewOperation.SupportsPreviewRecoloring;
            HasDisplayStyle = layer != null && layer.Type.IsNeuron();
            HasShowFilteredParts = layer != null && layer.Type.IsObjectLayer() && m_previewOperation.FiltersParts;
        }

        /// <summary>
        /// True when the operation asks for extra planes and the selection's primary output spans
        /// more than one plane. Bounds are read from the cropped or the complete extent, depending
        /// on the selection's CropToBounds.
        /// </summary>
        private bool RequiresAdditionalPlanesFor2DPreview()
        {
            if (!m_previewOperation.RequiresAdditionalPlanesFor2DPreview)
                return false;

            SelectionOperation op = (m_previewOperation as Operation)?.Pipeline.GetSelectionOperation();
            Extent extent = op?.GetPrimaryOutputPort()?.Extent;

            // An unknown selection or extent is treated as needing extra planes, so the accuracy
            // control stays available.
            if (extent == null)
                return true;

            // Example: with CropToBounds set and a cropped SizeZ of 1, the result is false even if
            // the complete stack has 20 planes.
            return op.CropToBounds ? extent.CroppedBounds.SizeZ > 1 : extent.CompleteBounds.SizeZ > 1;
        }

        /// <summary>
        /// Uses the cropped bounds only, whatever CropToBounds says. A missing extent or a single
        /// plane counts as 2D.
        /// </summary>
        private bool IsCalculating3D()
        {
            Extent extent = ((m_previewOperation as Operation)?.Pipeline.GetSelectionOperation())?.GetPrimaryOutputPort()?.Extent;

            if (extent == null || extent.CroppedBounds.SizeZ <= 1)
                return false;

            return true;
        }

        private void HandleIs2DPreviewAccurateChanged(object sender, EventArgs e)
        {
            UpdatePreviewSettings();
        }

        /// <summary>
        /// Any change to an operation property makes a hidden Standby result stale, so it is
        /// discarded through the Inactive transition. Active previews are refreshed by
        /// HandleOperationStateChanged once the operation finishes.
        /// </summary>
        private void HandleOperationPropertyChanged(object sender, EventArgs e)
        {
            if (PreviewState == PreviewStates.Standby)
                PreviewState = PreviewStates.Inactive;
        }

        /// <summary>
        /// Returns true and adopts the new list when the ordered id sequence differs. The same ids
        /// in a different order count as a change, and equal id sequences keep the old description
        /// objects.
        /// </summary>
        private bool UpdatePreviewLayers(PreviewLayerDescription[] previewLayers)
        {
            if (m_previewLayers == null || !(m_previewLayers.Select(l => l.Id).SequenceEqual(previewLayers.Select(i=> i.Id))))
            {
                m_previewLayers = previewLayers;
                // Keeps the user's selection while its id still exists. Otherwise it falls back to
                // the last layer, or to null when the list is empty.
                if (m_previewLayers.All(layer => layer.Id != m_layerId))
                {
                    // Assigning through the property runs its side effects: the figure's layer id,
                    // settings, the shown layer, logging and change notifications.
                    PreviewLayerID = m_previewLayers.LastOrDefault()?.Id;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reacts only while Active and only when the adapter reports Finished. Other states wait
        /// for the next explicit update.
        /// </summary>
        private void HandleOperationStateChanged(object sender, EventArgs e)
        {
            if (PreviewState != PreviewStates.Active)
                return;

            OperationAdapter oa = (m_previewOperation as Operation)?.Adapter;

            if (oa != null && oa.State == OperationState.Finished)
            {
                // When the operation's layer set has changed, the old figure and PreviewData are
                // dropped first, because they were built for the previous layer ids.
                if (UpdatePreviewLayers(m_previewOperation.PreviewLayers() ?? new PreviewLayerDescription[0]))
                {
                    RemovePreviewCore();
                }

                UpdatePreviewSettings();
                Update();
            }
        }

        /// <summary>
        /// Only an existing figure is updated here. A figure installed later reads
        /// UI.ShowPreviewDetails in OnPreviewCompleted.
        /// </summary>
        protected void HandleAnalysisPreferencesChanged(object sender, EventArgs e)
        {
            if (m_figure != null)
                m_figure.ShowDetails = UI.ShowPreviewDetails;
        }

        /// <summary>
        /// Rewires to a new viewer on ViewerContext or ViewerType changes, then decides for every
        /// change whether a preview is supported and refreshes or deactivates it.
        /// </summary>
        protected virtual void HandleContextChanged(object sender, ContextChangedEventArgs e)
        {
            if (e.Change == ContextChange.ViewerContext || e.Change == ContextChange.ViewerType)
            {
                // Only the viewer with this factory id counts as 3D. A null context also counts as
                // 2D, because the comparison with a null id is unequal.
                IsWorkingIn2D = ViewerContext?.Context?.getViewerFactoryId() != "eveviewerplugin.viewer.eve";

                // The preview box belongs to the old viewer's temporary layer, so it is disabled
                // and unsubscribed. CreatePreview fetches a new one later.
                if (m_layer3D != null)
                {
                    m_layer3D.IsPreviewBoxEnabled = false;
                    m_layer3D.PreviewBoxBoundsChanging -= OnPreviewBoxBoundsChanging;
                    m_layer3D.PreviewBoxBoundsChanged -= OnPreviewBoxBoundsChanged;
                    m_layer3D = null;
                }

                if (m_mouseControl != null)
                    m_mouseControl.MouseMove -= HandleMouseMoved;

                // Removes the drawn preview but leaves PreviewState untouched. The state handling
                // further down decides what happens next.
                RemovePreviewCore();

                // Without a viewer context, every viewer-bound reference is cleared. The support
                // check below then marks the preview as unsupported.
                if (ViewerContext?.Context == null)
                {
                    m_mouseControl = null;
                    m_previewLayer = null;
                    PreviewAdapter = null;
                    m_viewModel = null;
                }
                else
                {
                    m_viewModel = ViewerContext.Context.getStackViewModel();
                    m_mouseControl = BrowserUI.ViewerManager.getViewer(ViewerContext.Context)?.getMouseControl();
                    m_previewLayer = ContextPreviewLayer;
                    // The callback lets the adapter switch this preview to Inactive, which runs
                    // the removal path in the PreviewState setter.
                    PreviewAdapter = PreviewAdapterFactory.CreatePreviewAdapter(ViewerContext.Context, ViewerLayer.Overlay, () => PreviewState = PreviewStates.Inactive);

                    if (m_mouseControl != null)
                        m_mouseControl.MouseMove += HandleMouseMoved;
                }

                // Forces CreatePreview to fetch the temporary object layer again from the new
                // adapter and to resubscribe to its box events.
                m_layer3DInitialized = false;
            }

            // Non-3D viewers always count as having an object layer. Only the 3D viewer requires
            // at least one object layer among the descriptions.
            bool hasObjectLayer = true;
            if (ViewerContext?.Context != null && ViewerContext.Context.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
            {
                hasObjectLayer = m_previewLayers.Any(layer => layer.Type.IsObjectLayer());

            }

            // && binds tighter than ||, so this reads: no object layer, or neither a preview layer
            // nor an adapter is available.
            if (!hasObjectLayer || m_previewLayer == null && PreviewAdapter == null)
            {
                RemovePreview();
                PreviewState = PreviewStates.Inactive;
                IsPreviewSupported = false;
            }
            else
            {
                IsPreviewSupported = true;

                // Only an Active preview is recalculated, using the change kind. Standby goes to
                // Inactive and drops its hidden result; Inactive stays unchanged.
                if (PreviewState == PreviewStates.Active)
                    Update(e.Change);
                else
                    PreviewState = PreviewStates.Inactive;

                // In the 3D viewer, a selected layer that is not an object layer is reset to null,
                // which the PreviewLayerID setter turns into the last layer's id.
                if (ViewerContext.Context != null && ViewerContext.Context.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
                {
                    PreviewLayerDescription layer = m_previewLayers.FirstOrDefault(layer => layer.Id == PreviewLayerID);

                    if (layer == null || !layer.Type.IsObjectLayer())
                        PreviewLayerID = null;
                }
            }

            UpdatePreviewSettings();
        }

        /// <summary>
        /// Runs after the user finishes moving the 3D preview box. Programmatic moves made inside
        /// CreatePreview are ignored through m_layer3DUpdatingROI.
        /// </summary>
        private void OnPreviewBoxBoundsChanged(object sender, EventArgs e)
        {
            if (m_layer3DUpdatingROI)
                return;

            // Marks the box as user-defined, so later recalculations keep it, clipped to the
            // maximum bounds, instead of resetting it to GetInitialBounds.
            m_layer3DInitialROI = false;

            Update(ContextChange.Scope);

            if (TryGetOperationDescriptorId(out string operationId))
                PreviewUsageLogger.LogPreviewBoxChanged(operationId, m_initialLayer3DBounds, m_layer3DBounds);
        }

        /// <summary>
        /// Cancels any running preview as soon as the box starts moving, so a result for the old
        /// box is never applied.
        /// </summary>
        private void OnPreviewBoxBoundsChanging(object sender, EventArgs e)
        {
            JobManager.cancelFamily(m_previewOperation);
            PreviewJob = null;
        }

        /// <summary>
        /// Forwards the mouse position to the figure only while Active. A hidden Standby figure is
        /// left untouched.
        /// </summary>
        protected void HandleMouseMoved(object sender, MouseEventArgs e)
        {
            if (PreviewState != PreviewStates.Active)
                return;

            if (m_figure != null)
                m_figure.MousePosition = e.Location;
        }

        #endregion


        #region Properties / Fields

        /// <summary>
        /// Temporary 3D object layer obtained from the adapter. It is null in viewers that do not
        /// provide one, and the preview box is only managed when it is set.
        /// </summary>
        internal ITemporaryObjectLayer3d m_layer3D;
        /// <summary>
        /// False after every viewer switch, so the next CreatePreview fetches m_layer3D again.
        /// </summary>
        private bool m_layer3DInitialized;
        /// <summary>
        /// True while the box holds computed initial bounds rather than bounds the user dragged.
        /// </summary>
        private bool m_layer3DInitialROI = true;
        /// <summary>
        /// Set only while CreatePreview assigns box bounds, so the changed handler does not start
        /// another update.
        /// </summary>
        private bool m_layer3DUpdatingROI;
        /// <summary>
        /// Last box bounds, reapplied when a new 3D layer is obtained so the box survives a viewer
        /// switch.
        /// </summary>
        private GeometryBounds m_layer3DBounds;
        /// <summary>
        /// Initial box bounds computed by GetInitialBounds, logged against the current bounds
        /// whenever the user moves the box.
        /// </summary>
        private GeometryBounds m_initialLayer3DBounds;
        /// <summary>
        /// Per-tag style rules from the previous GetPreviewStyles call, keyed by tag name, so later
        /// calls can keep them.
        /// </summary>
        private Dictionary<string, AnalysisPreviewEngineRule> m_lastOutputTagRules = new Dictionary<string, AnalysisPreviewEngineRule>();

        private StackViewModel m_viewModel;
        private Layer m_previewLayer;
        private System.Windows.Forms.Control m_mouseControl;
        private PreviewLayerType m_activePreviewLayerType;
        private PreviewFigure m_figure;
        private string m_layerId;
        private bool m_isPreviewSupported;
        /// <summary>
        /// Defaults to Inactive, the first enum value only if that is how PreviewStates is
        /// declared. The constructor's context handling sets it explicitly in every case.
        /// </summary>
        private PreviewStates m_previewState;
        private bool m_hasAccuracy;
        private bool m_hasZProjection;
        private bool m_hasUseOutputStyle;
        private bool m_useOutputStyle;
        private bool m_hasOutputColor;
        private bool m_hasDisplayStyle;
        private bool m_hasShowFilteredParts;
        private string[] m_layers = new string[0];
        private string m_layersTooltip = string.Empty;
        /// <summary>
        /// Settings start from the analysis preferences at construction time.
        /// </summary>
        private double m_accuracy = UI.PreviewAccuracy;
        private double m_zProjection = UI.PreviewZProjection;
        /// <summary>
        /// Output recoloring starts in random mode.
        /// </summary>
        private DynamicColoringOptions m_customOutputColor = new DynamicColoringOptions { Mode = ObjectColoringMode.Random };
        private double m_opacity = UI.PreviewOpacity;
        private ObjectVisualization m_displayStyle = UI.PreviewDisplayStyle;
        private bool m_showFilteredParts = UI.PreviewShowFiltered;

        public event EventHandler PreviewSupportChanged;
        public event EventHandler PreviewStateChanged;

        private readonly IPreviewAwareOperation m_previewOperation;
        /// <summary>
        /// Raises PreviewSupportChanged only on an actual change.
        /// </summary>
        public bool IsPreviewSupported
        {
            get { return m_isPreviewSupported; }
            set
            {
                if (value == m_isPreviewSupported)
                    return;
                m_isPreviewSupported = value;
                PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each real state change runs the transition for the new state, then raises
        /// PreviewStateChanged. Setting the current value does nothing.
        /// </summary>
        public PreviewStates PreviewState
        {
            get { return m_previewState; }
            set
            {
                if (value == m_previewState)
                    return;
                PreviewStates oldState = m_previewState;
                m_previewState = value;

                switch (value)
                {
                    case PreviewStates.Inactive:
                        // When leaving Standby, HidePreview has already disabled the box, so the
                        // removal keeps the box flag as it is.
                        RemovePreview(oldState != PreviewStates.Standby);
                        break;

                    case PreviewStates.Active:
                        UpdatePreviewSettings();
                        // Coming from Standby reuses the kept figure and data. Any other previous
                        // state schedules a new job with a full removal first.
                        if (oldState == PreviewStates.Standby)
                            ShowPreview();
                        else
                            CreatePreview(true);

                        if (TryGetOperationDescriptorId(out string operationId))
                            PreviewUsageLogger.LogPreviewActivated(operationId, GetActiveViewerNamePA());
                        break;

                    case PreviewStates.Standby:
                        // Standby is only meaningful with a finished result and no job running.
                        // Otherwise the state falls back to Inactive and everything is removed.
                        if (PreviewJob != null || PreviewData == null)
                        {
                            // Writes the field directly, so the Inactive case of this setter is
                            // not re-entered. RemovePreview is called explicitly instead.
                            m_previewState = PreviewStates.Inactive;
                            RemovePreview();
                        }
                        else
                            HidePreview();
                        break;
                }

                // Also raised when a Standby request fell back to Inactive, so listeners should
                // read PreviewState rather than assume the requested value.
                PreviewStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The preview drawing layer of the current viewer's layered pane, or null when there is no
        /// context or no pane.
        /// </summary>
        private Layer ContextPreviewLayer
        {
            get
            {
                if (ViewerContext?.Context == null)
                    return null;

                return BrowserUI.ViewerManager.getLayeredPane(ViewerContext.Context)?.getPreviewLayer();
            }
        }

        /// <summary>
        /// Null becomes an empty array, and an element-wise equal list raises no notification.
        /// </summary>
        public string[] Layers
        {
            get { return m_layers; }
            private set
            {
                if (value == null)
                    value = new string[0];
                if (value.SequenceEqual(m_layers))
                    return;
                m_layers = value;
                OnPropertyChanged(nameof(Layers));
            }
        }

        public string LayersTooltip
        {
            get { return m_layersTooltip; }
            private set
            {
                if (value == m_layersTooltip)
                    return;
                m_layersTooltip = value;
                OnPropertyChanged(nameof(LayersTooltip));
            }
        }

        /// <summary>
        /// Maps between layer names and ids. With duplicate names, the first match wins. An unknown
        /// name yields a null id, which the ID setter turns into the last layer.
        /// </summary>
        public string ActiveLayer
        {
            get
            {
                string layerId = PreviewLayerID;
                return m_previewLayers.FirstOrDefault(x => x.Id == layerId)?.Name;
            }
            set
            {
                PreviewLayerID = m_previewLayers.FirstOrDefault(x => x.Name == value)?.Id;
            }
        }

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public PreviewLayerType ActiveLayerType
        {
            get { return m_activePreviewLayerType; }
            private set
            {
                m_activePreviewLayerType = value;
                OnPropertyChanged(nameof(ActiveLayerType));
            }
        }

        /// <summary>
        /// The getter falls back to the last layer's id while no id is stored. The setter stores
        /// null as that same fallback.
        /// </summary>
        public string PreviewLayerID
        {
            get { return string.IsNullOrEmpty(m_layerId) ? m_previewLayers.LastOrDefault()?.Id : m_layerId; }
            set
            {
                // Compares against the stored field, not the getter. Setting null while the field
                // is already null therefore returns before any side effect.
                if (m_layerId == value)
                    return;

                // A null value selects the last layer, so after this line the field is only null
                // when no layers exist.
                m_layerId = value ?? m_previewLayers.LastOrDefault()?.Id;

                if (m_figure != null)
                    m_figure.LayerID = PreviewLayerID;

                UpdatePreviewSettings();

                // Switching layers while Active reuses the existing PreviewData and only changes
                // which layer's objects the adapter shows.
                if (m_previewState == PreviewStates.Active)
                    ShowCurrentLayer();

                if (TryGetOperationDescriptorId(out string operationId) && m_layerId != null)
                    PreviewUsageLogger.LogPreviewLayerChanged(operationId, m_layerId);

                OnPropertyChanged(nameof(PreviewLayerID));
                OnPropertyChanged(nameof(ActiveLayer));

                // A selected id that is not found reports the layer type as Z.
                ActiveLayerType = m_previewLayers.FirstOrDefault(x => x.Id == m_layerId)?.Type ?? PreviewLayerType.Z;

                if (OutputColor.Mode == ObjectColoringMode.Feature && ActiveLayerType == PreviewLayerType.Thresholded && ActiveLayerType == PreviewLayerType.NewThresholded)
                {
                    OutputColor.Mode = ObjectColoringMode.Random;
                }
            }
        }

        public bool HasAccuracy
        {
            get { return m_hasAccuracy; }
            private set
            {
                if (value == m_hasAccuracy)
                    return;

                m_hasAccuracy = value;
                OnPropertyChanged(nameof(HasAccuracy));
            }
        }

        /// <summary>
        /// Recalculates the preview when Active, or discards a Standby result, then notifies and
        /// logs. It is used as the request accuracy only while HasAccuracy is true.
        /// </summary>
        public double Accuracy
        {
            get { return m_accuracy; }
            set
            {
                if (value == m_accuracy)
                    return;

                m_accuracy = value;

                Update();
                OnPropertyChanged(nameof(Accuracy));

                if (TryGetOperationDescriptorId(out string operationId))
                    PreviewUsageLogger.LogPreviewAccuracyChanged(operationId, GetActiveViewerNamePA(), m_accuracy);
            }
        }

        public bool HasZProjection
        {
            get { return m_hasZProjection; }
            private set
            {
                if (value == m_hasZProjection)
                    return;

                m_hasZProjection = value;
                OnPropertyChanged(nameof(HasZProjection));
            }
        }

        /// <summary>
        /// Only restyles the trace fade-out, without a new job. GetPreviewStyles multiplies it with
        /// Accuracy.
        /// </summary>
        public double ZProjection
        {
            get { return m_zProjection; }
            set
            {
                if (value == m_zProjection)
                    return;

                m_zProjection = value;
                UpdatePreviewStyles(false);
                OnPropertyChanged(nameof(ZProjection));

                if (TryGetOperationDescriptorId(out string operationId))
                    PreviewUsageLogger.LogZProjectionChanged(operationId, m_zProjection);
            }
        }

        public bool HasUseOutputStyle
        {
            get { return m_hasUseOutputStyle; }
            private set
            {
                if (value == m_hasUseOutputStyle)
                    return;

                m_hasUseOutputStyle = value;
                OnPropertyChanged(nameof(HasUseOutputStyle));
            }
        }

        /// <summary>
        /// Switches GetPreviewStyles between its two rule sets and refreshes the legend.
        /// </summary>
        public bool UseOutputStyle
        {
            get { return m_useOutputStyle; }
            set
            {
                if (value == m_useOutputStyle)
                    return;
                
                m_useOutputStyle = value;
                UpdatePreviewStyles(true);
                OnPropertyChanged(nameof(UseOutputStyle));
            }
        }

        public bool HasOutputColor
        {
            get { return m_hasOutputColor; }
            private set
            {
                if (value == m_hasOutputColor)
                    return;

                m_hasOutputColor = value;
                OnPropertyChanged(nameof(HasOutputColor));
            }
        }

        /// <summary>
        /// Compares references only. Changing Mode on the current instance does not restyle or
        /// notify until another assignment or refresh.
        /// </summary>
        public DynamicColoringOptions OutputColor
        {
            get { return m_customOutputColor; }
            set
            {
                if (value == m_customOutputColor)
                    return;

                m_customOutputColor = value;
                UpdatePreviewStyles(true);
                OnPropertyChanged(nameof(OutputColor));
            }
        }

        public bool ShowMultipleOutputColorsWarning { get; set; }

        public bool ShowCustomDimensionalityWarning { get; set; }

        public bool HasOpacity => true;

        /// <summary>
        /// Applied both to the drawn figure and to the adapter styles, so both preview paths follow
        /// the slider.
        /// </summary>
        public double Opacity
        {
            get { return m_opacity; }
            set
            {
                if (m_opacity != value)
                {
                    m_opacity = value;

                    if (m_figure != null)
                        m_figure.Opacity = value;

                    UpdatePreviewStyles(false);
                    OnPropertyChanged(nameof(Opacity));
                }
            }
        }

        public bool HasDisplayStyle
        {
            get { return m_hasDisplayStyle; }
            private set
            {
                if (value == m_hasDisplayStyle)
                    return;

                m_hasDisplayStyle = value;
                OnPropertyChanged(nameof(HasDisplayStyle));
            }
        }

        /// <summary>
        /// Only restyles. It sets the 2D and 3D visualization of the output rule in
        /// GetPreviewStyles.
        /// </summary>
        public ObjectVisualization DisplayStyle
        {
            get { return m_displayStyle; }
            set
            {
                if (value == m_displayStyle)
                    return;

                m_displayStyle = value;
                UpdatePreviewStyles(false);
                OnPropertyChanged(nameof(DisplayStyle));
            }
        }

        public bool HasShowFilteredParts
        {
            get { return m_hasShowFilteredParts; }
            private set
            {
                if (value == m_hasShowFilteredParts)
                    return;

                m_hasShowFilteredParts = value;
                OnPropertyChanged(nameof(HasShowFilteredParts));
            }
        }

        /// <summary>
        /// Refilters the objects already in PreviewData through ShowCurrentLayer instead of
        /// scheduling a new job.
        /// </summary>
        public bool ShowFilteredParts
        {
            get { return m_showFilteredParts; }
            set
            {
                if (value == m_showFilteredParts)
                    return;

                m_showFilteredParts = value;

                if (PreviewState == PreviewStates.Active)
                    ShowCurrentLayer();

                OnPropertyChanged(nameof(ShowFilteredParts));
            }
        }
        /// <summary>
        /// Notifies on every assignment, including unchanged values, because the setter runs on
        /// every viewer-context change.
        /// </summary>
        public bool IsWorkingIn2D
        {
            get { return m_isWorkingIn2d; }
            private set
            {
                m_isWorkingIn2d = value;
                OnPropertyChanged(nameof(IsWorkingIn2D));
            }
        }

        /// <summary>
        /// Returns the point unchanged while no figure exists.
        /// </summary>
        public System.Drawing.Point TransformToPreviewData(System.Drawing.Point point)
        {
            if (m_figure == null)
                return point;

            // Interpolate the mouse position over the preview data to match a point in the preview image
            return m_figure.TransformToPreviewData(point);
        }


        /// <summary>
        /// Adapter that shows preview objects, messages and styles in the viewer. It is recreated
        /// for each viewer context.
        /// </summary>
        internal IPreviewAdapter PreviewAdapter { get; private set; }

        internal bool IsDisposed { get; private set; }

        /// <summary>
        /// The job whose result will be applied. Cleared on cancel, on removal and when that job
        /// finishes.
        /// </summary>
        internal PreviewJob PreviewJob { get; private set; }

        /// <summary>
        /// Result of the last completed job. Null means nothing can be shown or put on Standby.
        /// </summary>
        public PreviewResult PreviewData { get; private set; }

        /// <summary>
        /// Centers a cube of side sizeEdge on each axis that is longer than sizeEdge. The bounds
        /// are returned unchanged when all three axes are shorter.
        /// </summary>
        private GeometryBounds GetInitialBounds(GeometryBounds croppedBounds)
        {
            double performanceLevel = 0.5;
            // Example: the cube root of 0.5 is about 0.794, and 400 / 0.794 is about 503.97, which
            // rounds up to 504.
            int sizeEdge = (int)Math.Ceiling(400 / Math.Pow(performanceLevel, 1.0 / 3.0));

            // All three axes must be below 504. A 1000×300×10 volume still goes on, but only X is
            // shrunk.
            if (croppedBounds.SizeX < sizeEdge && croppedBounds.SizeY < sizeEdge && croppedBounds.SizeZ < sizeEdge)
                return croppedBounds;

            // Example: for X from 0 to 999 the center is 499 and half the edge is 252, so X
            // becomes 247 to 751.
            int halfSizeEdge = sizeEdge / 2;

            int x1 = croppedBounds.X1;
            int x2 = croppedBounds.X2;
            if (croppedBounds.SizeX > sizeEdge)
            {
                int xc = (x1 + x2) / 2;
                x1 = xc - halfSizeEdge;
                x2 = xc + halfSizeEdge;
            }

            int y1 = croppedBounds.Y1;
            int y2 = croppedBounds.Y2;
            if (croppedBounds.SizeY > sizeEdge)
            {
                int yc = (y1 + y2) / 2;
                y1 = yc - halfSizeEdge;
                y2 = yc + halfSizeEdge;
            }

            int z1 = croppedBounds.Z1;
            int z2 = croppedBounds.Z2;
            if (croppedBounds.SizeZ > sizeEdge)
            {
                int zc = (z1 + z2) / 2;
                z1 = zc - halfSizeEdge;
                z2 = zc + halfSizeEdge;
            }

            return new GeometryBounds
            {
                X1 = x1,
                X2 = x2,
                Y1 = y1,
                Y2 = y2,
                Z1 = z1,
                Z2 = z2
            };
        }

        /// <summary>
        /// Convenience overload without a 3D layer. The 3D path then takes its box from the
        /// document's "4d_roi" data or the full output extent.
        /// </summary>
        public static bool ExtractRequest(Operation operation, ViewerContext context, double accuracy, out PreviewRequest request)
        {
            return ExtractRequest(operation, context, null, accuracy, out request);
        }
        /// <summary>
        /// Fills a PreviewRequest that maps the viewer's view, or the 3D box, from output
        /// coordinates into the operation's preview input coordinates. Returns false when an extent
        /// or a transform is missing, or when the bounds or the resolution are empty.
        /// </summary>
        public static bool ExtractRequest(Operation operation, ViewerContext context, ITemporaryObjectLayer3d layer3D, double accuracy, out PreviewRequest request)
        {
            request = new PreviewRequest();

            StackViewModel viewModel = context.getStackViewModel();
            // The request is built from a fresh PreviewRequest every time. The out value is always
            // assigned, even when false is returned.
            calnera.analysis.core.Extent outputExtent = Compatibility.FindExtent(operation.Pipeline, viewModel.getDocument(), viewModel.getScope());

            if (outputExtent == null)
                return false;

            IPreviewAwareOperation previewOperation = operation as IPreviewAwareOperation;
            // Preview-aware operations may use a dedicated input port; all others use the primary
            // input.
            InputPort ip = previewOperation != null ? previewOperation.GetPreviewInputPort() : operation.GetPrimaryInputPort();
            calnera.analysis.core.Extent extent = ip.Extent;

            if (extent == null)
                return false;

            // Per-axis scale from output to input. Example: input 1000 wide and output 500 wide
            // gives sx = 2, so output x = 100 maps to input x = 200 when both crops start at 0.
            double sx = extent.CompleteBounds.SizeX / (double)outputExtent.CompleteBounds.SizeX;
            double sy = extent.CompleteBounds.SizeY / (double)outputExtent.CompleteBounds.SizeY;
            double sz = extent.CompleteBounds.SizeZ / (double)outputExtent.CompleteBounds.SizeZ;

            // Shifts the viewer tick by the difference of the two cropped time origins. Example:
            // tick 5, output T1 = 2 and input T1 = 0 give time 3.
            int time = (int)viewModel.getTick() - outputExtent.CroppedBounds.T1 + extent.CroppedBounds.T1;

            // In the 3D viewer the preview covers a whole box across Z at full Z accuracy. The 2D
            // branch below covers one plane around the visible region.
            if (context.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
            {
                request.Provide3DPreview = true;
                request.AccuracyInZ = 1.0;

                // Starts from the complete output bounds. The preview box or the document ROI then
                // overrides X, Y and Z.
                Bounds4D objectBounds = outputExtent.CompleteBounds;
                if (layer3D != null)
                {
                    objectBounds.X1 = layer3D.PreviewBoxBounds.X1;
                    objectBounds.X2 = layer3D.PreviewBoxBounds.X2;
                    objectBounds.Y1 = layer3D.PreviewBoxBounds.Y1;
                    objectBounds.Y2 = layer3D.PreviewBoxBounds.Y2;
                    objectBounds.Z1 = layer3D.PreviewBoxBounds.Z1;
                    objectBounds.Z2 = layer3D.PreviewBoxBounds.Z2;
                }
                else 
                {
                    // The "4d_roi" data is read as six values: X, Y and Z start, then X, Y and Z
                    // size.
                    if (viewModel.getDocument().UserData.GetData("4d_roi", out object dataRoi))
                    {
                        long[] fourDimRoi = dataRoi as long[];
                        if (fourDimRoi.Length == 6)
                        {
                            objectBounds.X1 = (int)fourDimRoi[0];
                            // End is start + size − 1. Example: [10, 20, 0, 100, 50, 5] gives X
                            // 10–109, Y 20–69 and Z 0–4.
                            objectBounds.X2 = (int)(fourDimRoi[0] + fourDimRoi[3] - 1L);
                            objectBounds.Y1 = (int)fourDimRoi[1];
                            objectBounds.Y2 = (int)(fourDimRoi[1] + fourDimRoi[4] - 1L);
                            objectBounds.Z1 = (int)fourDimRoi[2];
                            objectBounds.Z2 = (int)(fourDimRoi[2] + fourDimRoi[5] - 1L);
                        }
                    }
                }

                objectBounds.SetT((int)viewModel.getTick());

                request.ObjectBounds = outputExtent;
                // Lower edges use Floor and upper edges use Ceiling, so the scaled range in input
                // space never shrinks inside the requested output range.
                request.PreviewBounds = new Bounds4D(
                    (int)Math.Floor((objectBounds.X1 - outputExtent.CroppedBounds.X1) * sx) + extent.CroppedBounds.X1,
                    (int)Math.Ceiling((objectBounds.X2 - outputExtent.CroppedBounds.X1) * sx) + extent.CroppedBounds.X1,
                    (int)Math.Floor((objectBounds.Y1 - outputExtent.CroppedBounds.Y1) * sy) + extent.CroppedBounds.Y1,
                    (int)Math.Ceiling((objectBounds.Y2 - outputExtent.CroppedBounds.Y1) * sy) + extent.CroppedBounds.Y1,
                    (int)Math.Floor((objectBounds.Z1 - outputExtent.CroppedBounds.Z1) * sz) + extent.CroppedBounds.Z1,
                    (int)Math.Ceiling((objectBounds.Z2 - outputExtent.CroppedBounds.Z1) * sz) + extent.CroppedBounds.Z1,
                    time,
                    time);

                Bounds4D box = request.PreviewBounds;
                // The volume used for the budget is clipped to the cropped input only when the
                // selection crops to bounds. PreviewBounds itself stays unclipped.
                if (operation.Pipeline.GetSelectionOperation().CropToBounds)
                    box = Bounds4D.Intersect(box, extent.CroppedBounds);

                double previewVolume = box.Volume;

                // The preference is given in millions of pixels. Example: a value of 8 gives a
                // budget of 8,000,000 voxels.
                double maximumVolume = UI.MaximumPreviewDataInMillionPixels * 1000.0 * 1000.0;
                // Takes the cube root of the smaller of the accuracy factor and the volume budget
                // ratio, so each axis shrinks equally. Example: accuracy 0.5 with a small volume
                // gives 0.505^(1/3) ≈ 0.796.
                double scale = Math.Pow(Math.Min(0.01 + (0.99 * accuracy), maximumVolume / previewVolume), 1.0 / 3.0);

                // X and Y resolution is at least 32. Example: scale 0.796 on a width of 500 gives
                // floor(398.1 − 1) = 397. For Z with SizeZ 10, min(32, 9) = 9 beats floor(6.96) =
                // 6.
                request.DesiredResolution = new Bounds4D(
                    0, (int)Math.Max(32, Math.Floor(scale * request.PreviewBounds.SizeX - 1)),
                    0, (int)Math.Max(32, Math.Floor(scale * request.PreviewBounds.SizeY - 1)),
                    0, (int)Math.Max(Math.Min(32, request.PreviewBounds.SizeZ - 1), Math.Floor(scale * request.PreviewBounds.SizeZ - 1)),
                    0, 0
                );
            }
            else
            {
                request.Provide3DPreview = false;
                request.AccuracyInZ = accuracy;

                // Turns the whole viewer client area into an image location holding the visible
                // stack rectangle and the current plane.
                Rectangle viewerBounds = context.getViewerBounds();
                ImageStackLocation location = viewModel.TransformViewerRectangle(new Rectangle(0, 0, viewerBounds.Width, viewerBounds.Height));

                if (location.IsInvalid)
                    return false;

                // Increase view port to compensate for zoom
                Rectangle roi = new Rectangle(location.Bounds.X - 10, location.Bounds.Y - 10, location.Bounds.Width + 20, location.Bounds.Height + 20);
                // Clips the widened rectangle to the frame at the current tick. If they do not
                // overlap, the rectangle becomes empty and the IsEmpty check at the end fails.
                roi.Intersect(viewModel.getScope().GetFrameRectangle((int)viewModel.getTick()));
                location.Bounds = roi;

                // The clipped region is converted back to viewer pixels and becomes the desired
                // resolution, so the 2D preview is computed at screen size.
                Rectangle? rectangle = viewModel.TransformStackRectangle(location);
                if (rectangle == null)
                    return false;

                // Maps the viewed plane into input Z with Zoom. If mapping the result back with 1
                // / sz lands past the original plane on either side, overZ is stepped by one
                // toward it.
                int originalZ = (int)location.Plane;
                int overZ = RegionMaskOperations.Zoom(originalZ, outputExtent.CroppedBounds.Z1, extent.CroppedBounds.Z1, sz, true);
                if (originalZ < RegionMaskOperations.Zoom(overZ, extent.CroppedBounds.Z1, outputExtent.CroppedBounds.Z1, 1 / sz, true))
                    overZ--;
                else if (originalZ > RegionMaskOperations.Zoom(overZ, extent.CroppedBounds.Z1, outputExtent.CroppedBounds.Z1, 1 / sz, false))
                    overZ++;


                // Only the X and Y of the viewer rectangle are used for resolution. Z and T are 0
                // because one plane at one tick is computed.
                request.DesiredResolution = new Bounds4D(rectangle.Value, 0, 0, 0, 0);
                request.ObjectBounds = outputExtent;
                request.PreviewBounds = new Bounds4D(
                    (int)Math.Floor((roi.X - outputExtent.CroppedBounds.X1) * sx) + extent.CroppedBounds.X1,
                    (int)Math.Ceiling((roi.Right - 1 - outputExtent.CroppedBounds.X1) * sx) + extent.CroppedBounds.X1,
                    (int)Math.Floor((roi.Y - outputExtent.CroppedBounds.Y1) * sy) + extent.CroppedBounds.Y1,
                    (int)Math.Ceiling((roi.Bottom - 1 - outputExtent.CroppedBounds.Y1) * sy) + extent.CroppedBounds.Y1,
                    overZ,
                    overZ,
                    time,
                    time);
            }

            // Empty bounds, for example from a region clipped away entirely, mean there is nothing
            // to compute.
            if (request.PreviewBounds.IsEmpty || request.DesiredResolution.IsEmpty)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the viewer rectangle of the output's cropped bounds on the current plane and
        /// tick. The figure uses it as the input ROI outline. In the 3D viewer, or without
        /// operation or context, it returns null.
        /// </summary>
        public static Rectangle? ExtractRoIBounds(Operation operation, ViewerContext context)
        {
            if (operation == null || context == null || context.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
                return null;

            StackViewModel viewModel = context.getStackViewModel();
            calnera.analysis.core.Extent outputExtent = Compatibility.FindExtent(operation.Pipeline, viewModel.getDocument(), viewModel.getScope());

            if (outputExtent == null)
                return null;

            ImageStackLocation location = new ImageStackLocation
            {
                Bounds = outputExtent.CroppedBounds.Bounds2D,
                Image = viewModel.getScope(),
                Plane = viewModel.getPlane(),
                Tick = viewModel.getTick()
            };

            return viewModel.TransformStackRectangle(location);
        }

        #endregion

        #region Refresh Preview / Create Preview

        /// <summary>
        /// Routes a context change by state. While Active, display-only changes just repaint,
        /// navigation recalculates except in the 3D viewer, and everything else recalculates. While
        /// Standby, any change except a display-only one discards the hidden result.
        /// </summary>
        public void Update(ContextChange change)
        {
            switch (PreviewState)
            {
                case PreviewStates.Active:
                    switch (change)
                    {
                        // Channel, color and histogram changes only alter how the existing data is
                        // drawn, so the figure repaints without a new job.
                        case ContextChange.VisibleChannels:
                        case ContextChange.ColorSettings:
                        case ContextChange.HistogramData:
                            m_figure?.RefreshPreview();
                            return;

                        // In the 3D viewer the preview follows the box, not the viewport or plane,
                        // so navigation is ignored.
                        case ContextChange.ViewPort:
                        case ContextChange.Plane:
                            if (ViewerContext?.Context?.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
                                return;
                            CreatePreview(true);
                            return;

                        default:
                            // Also reached for Scope changes from OnPreviewBoxBoundsChanged, which
                            // recalculate with the new box.
                            CreatePreview(true);
                            return;
                    }

                case PreviewStates.Standby:
                    switch (change)
                    {
                        case ContextChange.ViewPort:
                        case ContextChange.Plane:
                            if (ViewerContext?.Context?.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
                                return;
                            PreviewState = PreviewStates.Inactive;
                            return;

                        case ContextChange.VisibleChannels:
                        case ContextChange.ColorSettings:
                        case ContextChange.HistogramData:
                            return;

                        default:
                            PreviewState = PreviewStates.Inactive;
                            return;
                    }
            }
        }

        /// <summary>
        /// Used after setting or operation changes. While Active it recalculates without first
        /// removing the shown figure, so the old preview stays visible until the new job completes.
        /// A Standby result is discarded.
        /// </summary>
        public void Update()
        {
            switch (PreviewState)
            {
                case PreviewStates.Active:
                    CreatePreview(false);
                    return;

                case PreviewStates.Standby:
                    PreviewState = PreviewStates.Inactive;
                    return;
            }
        }

        /// <summary>
        /// Runs on the UI thread. It cancels the previous job, prepares the 3D preview box, builds
        /// the request and its warnings or errors, then schedules the new job. removeOldPreview
        /// controls whether the current figure disappears immediately.
        /// </summary>
        private void CreatePreview(bool removeOldPreview)
        {
            BrowserUI.RunUI(() =>
            {
                // Cancels every job in the operation's family before anything else, so at most one
                // preview job per operation runs.
                JobManager.cancelFamily(m_previewOperation);
                PreviewJob = null;

                // Without a drawing layer, an adapter or an operation there is nowhere to show or
                // nothing to compute.
                if (m_previewLayer == null && PreviewAdapter == null || m_previewOperation == null)
                    return;

                PreviewAdapter?.HideNotifications();

                if (removeOldPreview)
                    RemovePreviewCore();

                Operation operation = m_previewOperation as Operation;
                // Only an operation that has finished and has its primary input connected can be
                // previewed. Otherwise the method returns with no job and no figure.
                if (operation?.Adapter == null || operation.Adapter.State != OperationState.Finished || !operation.IsPrimaryInputConnected)
                    return;

                // Opens an empty adapter edit, which clears shown objects before the 3D layer is
                // queried.
                PreviewAdapter?.BeginEdit(null, new IEngineRule[0]);

                // The guard stays set until the finally block, so box bounds assigned below never
                // trigger OnPreviewBoxBoundsChanged.
                m_layer3DUpdatingROI = true;
                try
                {
                    // Done once per viewer context. Handlers added here are removed in
                    // HandleContextChanged and Dispose.
                    if (!m_layer3DInitialized)
                    {
                        m_layer3D = PreviewAdapter?.GetTemporaryObjectLayer() as ITemporaryObjectLayer3d;
                        if (m_layer3D != null)
                        {
                            // Restores the previous box when the layer is re-fetched. Without
                            // stored bounds, the box is marked as initial so it is recomputed
                            // below.
                            if (m_layer3DBounds != null)
                                m_layer3D.PreviewBoxBounds = m_layer3DBounds;
                            else
                                m_layer3DInitialROI = true;

                            m_layer3D.PreviewBoxBoundsChanging += OnPreviewBoxBoundsChanging;
                            m_layer3D.PreviewBoxBoundsChanged += OnPreviewBoxBoundsChanged;
                        }

                        m_layer3DInitialized = true;
                    }

                    if (m_layer3D != null)
                    {
                        if (m_viewModel != null)
                        {
                            Extent extent = Compatibility.FindExtent(operation.Pipeline, m_viewModel.getDocument(), m_viewModel.getScope());
                            if (extent != null)
                            {
                                // The box may not exceed the cropped output extent, further
                                // narrowed to the document's "4d_roi" when that data has six
                                // values.
                                GeometryBounds maxBounds = extent.CroppedBounds.ToGeometryBounds();

                                m_viewModel.getDocument().UserData.GetData("4d_roi", out object dataRoi);
                                long[] fourDimRoi = dataRoi as long[];
                                if (fourDimRoi != null && fourDimRoi.Length == 6)
                                {
                                    GeometryBounds roiBounds = new GeometryBounds
                                    {
                                        X1 = (int)fourDimRoi[0],
                                        X2 = (int)(fourDimRoi[0] + fourDimRoi[3] - 1L),
                                        Y1 = (int)fourDimRoi[1],
                                        Y2 = (int)(fourDimRoi[1] + fourDimRoi[4] - 1L),
                                        Z1 = (int)fourDimRoi[2],
                                        Z2 = (int)(fourDimRoi[2] + fourDimRoi[5] - 1L)
                                    };
                                    GeometryBounds.Intersects(maxBounds, roiBounds, out maxBounds);
                                }

                                m_layer3D.PreviewBoxMaxBounds = maxBounds;

                                // A user-moved box is kept, clipped to the maximum bounds. An
                                // initial box, a missing box or one that lies outside the maximum
                                // bounds is reset to GetInitialBounds.
                                if (!m_layer3DInitialROI && m_layer3D.PreviewBoxBounds != null && GeometryBounds.Intersects(m_layer3D.PreviewBoxBounds, m_layer3D.PreviewBoxMaxBounds, out GeometryBounds boxBounds))
                                {
                                    m_layer3D.PreviewBoxBounds = boxBounds;
                                }
                                else
                                {
                                    m_initialLayer3DBounds = GetInitialBounds(maxBounds);
                                    m_layer3D.PreviewBoxBounds = m_initialLayer3DBounds;
                                    m_layer3DInitialROI = true;
                                }
                            }
                        }

                        // Remembers the current box, so a later re-fetch of the layer or a
                        // box-change log can use it.
                        m_layer3DBounds = m_layer3D.PreviewBoxBounds;
                        m_layer3D.IsPreviewBoxEnabled = true;
                    }
                }
                finally
                {
                    m_layer3DUpdatingROI = false;
                }

                // Accuracy is forced to 1.0 when the accuracy control is not offered. A failed
                // extraction leaves the previous figure removed or unchanged, with no job.
                if (!ExtractRequest(operation, ViewerContext.Context, m_layer3D, m_hasAccuracy ? m_accuracy : 1.0, out PreviewRequest request))
                    return;

                List<string> warnings = new List<string>();
                List<string> errors = new List<string>();
                bool allInputsExecuted = true;
                bool inputObjectsAvailable = true;

                // Checks only required inputs that have no stored data. A missing object input is
                // an error; any other missing input is a warning unless it is fed by the
                // selection.
                foreach (InputPort inputPort in operation.InputPorts)
                {
                    if (inputPort.MustBeConnected && inputPort.Storage == null)
                    {
                        if (inputPort.StorageType == StorageType.Objects)
                            inputObjectsAvailable = false;
                        else if (!Compatibility.IsConnectedToSelection(inputPort))
                            allInputsExecuted = false;
                    }
                }

                if (!inputObjectsAvailable)
                    errors.Add(ErrorPreviewNotPossible);

                string[] customWarnings = null;
                // When an error exists, no warnings are collected, so the job carries only the
                // error.
                if (!errors.Any())
                {
                    if (!allInputsExecuted)
                        warnings.Add(WrongDataText);

                    if (m_previewOperation.SupportsPreviewScaling)
                    {
                        // Warns when the request computes fewer pixels than the preview covers: in
                        // 3D with the achieved percentage, in 2D as a zoom warning.
                        if (request.DesiredResolution.SizeX < request.PreviewBounds.SizeX || request.DesiredResolution.SizeY < request.PreviewBounds.SizeY)
                        {
                            if (request.Provide3DPreview)
                                warnings.Add(string.Format(ScaledDownText, 100.0 * request.DesiredResolution.SizeX / request.PreviewBounds.SizeX));
                            else
                                warnings.Add(WrongZoomText);
                        }
                    }

                    // 2D accuracy warnings: 0 means a single-plane preview, unless a custom
                    // dimensionality warning is shown elsewhere. Values between 0 and 1 mean
                    // possibly too few planes.
                    if (!request.Provide3DPreview && HasAccuracy)
                    {
                        if (m_accuracy <= 0.0)
                        {
                            if (!ShowCustomDimensionalityWarning)
                                warnings.Add(WrongDimensionalityText);
                        }
                        else if (m_accuracy < 1.0)
                        {
                            warnings.Add(InsufficientDimensionalityText);
                        }
                    }

                    // The operation may add its own warnings for this request.
                    if (m_previewOperation.HasCustomPreviewWarnings(request, out customWarnings))
                        warnings.AddRange(customWarnings);
                }

                // Viewer and image sizes and the preview size are only collected for usage
                // logging.
                Rectangle viewerBounds = ViewerContext.ViewerBounds;
                PixelBounds imageBounds = m_viewModel.getScope().Bounds;
                PreviewUsageLogger.ComputedEventData eventData = new PreviewUsageLogger.ComputedEventData
                {
                    Accuracy = m_hasAccuracy ? m_accuracy : 1.0,
                    IsCalculating3D = IsCalculating3D(),
                    ViewerType = GetActiveViewerNamePA(),
                    ImageSize = new int[] { imageBounds.SizeX, imageBounds.SizeY, imageBounds.SizeZ, imageBounds.SizeT },
                    PreviewSize = new int[] { request.PreviewBounds.SizeX, request.PreviewBounds.SizeY, request.PreviewBounds.SizeZ, request.PreviewBounds.SizeT }
                };

                // The job receives the warnings and errors up front, and PreviewData later exposes
                // them again as Warnings and Errors for ShowCurrentLayer.
                PreviewJob job = new PreviewJob(m_previewOperation, request, m_viewModel.getDocument(), viewerBounds, eventData);
                job.JobFinished += OnPreviewCompleted;
                job.PreviewWarnings = warnings.ToArray();
                job.PreviewErrors = errors.ToArray();

                // The reporter links this preview with the job, so progress and cancellation from
                // the job manager reach this instance.
                PreviewProgressReporter reporter = new PreviewProgressReporter { Preview = this, CurrentJob = job };
                UIProgressProvider progressProvider = new UIProgressProvider();
                progressProvider.setProgressControl(reporter);
                progressProvider.setTaskControl(reporter);
                JobManager.registerProgressProvider(progressProvider, job);
                JobManager.schedule(job);

                // Set only after scheduling, so OnPreviewCompleted compares finished jobs against
                // this latest one.
                PreviewJob = job;
                m_viewModel.ActivePreview = ActivePreview.Preview;
                PreviewAdapter?.UpdateStyles(GetPreviewStyles());
            });
        }

        /// <summary>
        /// Cancels any running job, removes the figure and the data, hides the preview legend and,
        /// unless told otherwise, disables the 3D preview box.
        /// </summary>
        private void RemovePreview(bool removePreviewBox = true)
        {
            BrowserUI.RunUI(() =>
            {

                JobManager.cancelFamily(m_previewOperation);
                PreviewJob = null;

                RemovePreviewCore();

                if (m_legendColorMode != ObjectColoringMode.None)
                    BrowserUI.LegendsManager.HidePreviewLegend(ViewerContext?.Context);

                if (removePreviewBox && m_layer3D != null)
                    m_layer3D.IsPreviewBoxEnabled = false;
            });
        }

        // remove preview figure but don't disable the actual preview mode (i.e. when changing preview settings we don't want the user to change back to the normal mode)
        private void RemovePreviewCore()
        {
            if (m_previewLayer != null)
            {
                if (m_figure != null)
                {
                    m_previewLayer.remove(m_figure);
                    m_figure = null;
                }

                m_previewLayer.update();
            }

            PreviewAdapter?.EndEdit();

            // Clearing the data makes a later Standby request fall back to Inactive and makes
            // ShowCurrentLayer show nothing.
            PreviewData = null;

            if (m_viewModel != null)
                m_viewModel.ActivePreview = ActivePreview.None;
        }

        /// <summary>
        /// Reverses HidePreview for the Standby-to-Active transition: it re-adds the kept figure,
        /// reapplies the layer objects and re-enables the box, without a new job.
        /// </summary>
        private void ShowPreview()
        {
            BrowserUI.RunUI(() =>
            {
                if (m_previewLayer != null)
                {
                    if (m_figure != null)
                    {
                        m_previewLayer.add(m_figure);
                        m_figure?.RefreshPreview();
                    }

                    m_previewLayer.update();
                }

                ShowCurrentLayer();

                if (m_viewModel != null)
                    m_viewModel.ActivePreview = ActivePreview.Preview;

                if (m_layer3D != null)
                    m_layer3D.IsPreviewBoxEnabled = true;
            });
        }

        /// <summary>
        /// Hides the result for Standby but keeps m_figure and PreviewData, so ShowPreview can
        /// bring them back without recalculating.
        /// </summary>
        private void HidePreview()
        {
            BrowserUI.RunUI(() =>
            {
                if (m_previewLayer != null)
                {
                    if (m_figure != null)
                    {
                        m_previewLayer.remove(m_figure);
                    }

                    m_previewLayer.update();
                }

                PreviewAdapter?.EndEdit();

                if (m_viewModel != null)
                    m_viewModel.ActivePreview = ActivePreview.None;

                if (m_layer3D != null)
                    m_layer3D.IsPreviewBoxEnabled = false;

                if (m_legendColorMode != ObjectColoringMode.None)
                    BrowserUI.LegendsManager.HidePreviewLegend(ViewerContext?.Context);
            });
        }

        /// <summary>
        /// Applies a finished job on the UI thread, but only if it is still the current PreviewJob.
        /// Older, replaced jobs are unsubscribed and ignored.
        /// </summary>
        private void OnPreviewCompleted(calnera.browser.jobs.Job job)
        {
            BrowserUI.RunUI(() =>
            {
                try
                {
                    PreviewJob prev = job as PreviewJob;

                    // Unsubscribes first, so each job triggers this handler at most once, whatever
                    // its outcome.
                    prev.JobFinished -= OnPreviewCompleted;

                    if (prev == PreviewJob)
                    {
                        PreviewAdapter?.HideNotifications();

                        if (job.State != JobState.Canceled && job.Result == JobResult.Completed)
                        {
                            PreviewData = prev.PreviewFigure.Data;

                            // A result may report a different layer set than the operation did
                            // before, so settings are refreshed when the ids changed.
                            if (UpdatePreviewLayers(PreviewData.LayerDescriptions))
                            {
                                UpdatePreviewSettings();
                            }

                            Layer layer = m_previewLayer;

                            if (layer != null)
                            {
                                if (job.State != JobState.Canceled && job.Result == JobResult.Completed && prev == PreviewJob)
                                {
                                    // Starts with an off-screen mouse position and carries over
                                    // the old figure's position, so details under the cursor
                                    // remain after a refresh.
                                    System.Drawing.Point oldMousePosition = new System.Drawing.Point(int.MaxValue, int.MaxValue);
                                    if (m_figure != null)
                                    {
                                        layer.remove(m_figure);
                                        oldMousePosition = m_figure.MousePosition;
                                    }

                                    PreviewFigure figure = prev.PreviewFigure;
                                    figure.Opacity = Opacity;
                                    figure.LayerID = PreviewLayerID;
                                    figure.Context = ViewerContext;
                                    figure.ShowDetails = UI.ShowPreviewDetails;
                                    // Each new figure receives the current opacity, layer,
                                    // context, detail preference and input ROI outline, because
                                    // the job created it without them.
                                    figure.InputROIBounds = Preview.ExtractRoIBounds(m_previewOperation as Operation, ViewerContext?.Context);
                                    m_figure = figure;
                                    m_figure.MousePosition = oldMousePosition;
                                    layer.add(m_figure);
                                }

                                layer.update();
                                layer.invalidateAll(); layer.update(); // refresh, since the layer could be part of a figure.
                            }
                            
                            // Passes false, so tag style rules are rebuilt from the current output
                            // ports instead of merged with earlier ones.
                            ShowCurrentLayer(false);
                        }
                    }
                }
                finally
                {
                    // Runs even if applying the result throws, so a failed completion never leaves
                    // PreviewJob pointing at a finished job.
                    if (job == PreviewJob)
                    {
                        PreviewJob = null;
                    }
                }
            });
        }

        /// <summary>
        /// Sends the selected layer's objects, style rules and feedback messages to the adapter.
        /// Without PreviewData it only clears objects and messages.
        /// </summary>
        private void ShowCurrentLayer(bool maintainOldOutputTagStyles = true)
        {
            BrowserUI.RunUI(() =>
            {
                // Temporary objects from a previous call are cleared first, so switching layers
                // does not stack objects from several layers.
                PreviewAdapter?.ClearTemporaryObjects();

                if (PreviewData == null)
                {
                    PreviewAdapter?.HideMessages();
                    return;
                }

                // Show preview feedback
                List<FeedbackMessage> messages = new List<FeedbackMessage>();
                List<StorageObject> objects;

                // A selected layer that has no objects in the result still gets its styles and
                // messages, through an edit without objects.
                if (PreviewData.LayerObjects.TryGetValue(PreviewLayerID, out objects))
                {
                    if (!m_showFilteredParts)
                    {
                        // Objects that carry the filtered tag are dropped unless the user asked to
                        // see filtered parts.
                        objects = objects.Where(obj => obj.Tags.All(tag => tag.Name != PreviewResult.FilteredPreviewTag)).ToList();
                    }

                    // we truncate the objects, not the messages, since the preview data is available in full for interactive refiltering
                    if (UI.PreviewObjectLimit > 0 && objects.Count > UI.PreviewObjectLimit)
                    {
                        // sort objects by size (in xy), descending
                        objects = objects.OrderByDescending(obj => obj.Bounds.SizeX * obj.Bounds.SizeY).Take(UI.PreviewObjectLimit).ToList();
                        // Example: with a limit of 500 and 800 objects, the 500 objects with the
                        // largest XY box area are kept. Ties keep their original order because
                        // OrderByDescending is stable.
                        messages.Add(new FeedbackMessage{ Type=FeedbackMessageType.Warning, Text =ObjectLimitReachedText});
                    }

                    PreviewAdapter?.BeginEdit(objects, GetPreviewStyles(maintainOldOutputTagStyles));
                }
                else
                {
                    PreviewAdapter?.BeginEdit(null, GetPreviewStyles(maintainOldOutputTagStyles));
                }

                // Layer messages come first, then the result's warnings and errors. All of them
                // are finally ordered by their Type value.
                DetermineLayerMessages(messages);
                foreach (string warning in PreviewData.Warnings)
                    messages.Add(new FeedbackMessage { Type = FeedbackMessageType.Warning, Text = warning });
                foreach (string error in PreviewData.Errors)
                    messages.Add(new FeedbackMessage { Type = FeedbackMessageType.Error, Text = error });
                PreviewAdapter?.ShowMessages(messages.OrderBy(message => message.Type).ToArray());
                UpdatePreviewLegend();
            });
        }

        /// <summary>
        /// Always hides the legend that is currently shown before opening a new one, so at most one
        /// preview legend exists per viewer.
        /// </summary>
        private void UpdatePreviewLegend()
        {
            if (m_legendColorMode != ObjectColoringMode.None)
                BrowserUI.LegendsManager.HidePreviewLegend(ViewerContext?.Context);

            m_legendColorMode = GetPreviewLegendColorMode();

            if (m_legendColorMode != ObjectColoringMode.None)
            {
                DynamicColoringOptions dynamicStyle = new DynamicColoringOptions
                {
                    Mode = m_legendColorMode
                };

                BrowserUI.LegendsManager.ShowPreviewLegend(ViewerContext?.Context, dynamicStyle);
            }
        }
        /// <summary>
        /// A legend is shown only when output recoloring is available and the chosen mode is one
        /// the legends manager supports. Otherwise the result is None.
        /// </summary>
        private ObjectColoringMode GetPreviewLegendColorMode()
        {
            System.Collections.Generic.IReadOnlyList<ObjectColoringMode> legendColorModes = BrowserUI.LegendsManager.GetLegendColorModes();

            if (HasOutputColor && m_customOutputColor != null && legendColorModes.Contains(m_customOutputColor.Mode))
            {
                return m_customOutputColor.Mode;
            }

            return ObjectColoringMode.None;
        }

        /// <summary>
        /// Adds a note when the selected layer is an intermediate step rather than the last layer
        /// of a multi-layer result. Deconvolution and PSF layers also get a color-range warning.
        /// </summary>
        private void DetermineLayerMessages(List<FeedbackMessage> messages)
        {
            if (PreviewData?.LayerDescriptions == null || PreviewData.LayerDescriptions.Length <= 1)
                return;

            PreviewLayerDescription description = PreviewData.LayerDescriptions.FirstOrDefault(desc => desc.Id == PreviewLayerID);

            // The currently active preview layer might not be part of the results returned by the operation preview.
            // This can happen when switching between operations (i.e. object filter -> threshold).
            if (description == null)
                return;

            // The last layer description is treated as the final result, so it gets no
            // intermediate note.
            if (PreviewData.LayerDescriptions.Last() == description)
                return;

            messages.Add(new FeedbackMessage { Text = description.Name + " (intermediate preview)" });
            if (description.Type == PreviewLayerType.Deconvolution || description.Type == PreviewLayerType.PSF)
                messages.Add(new FeedbackMessage { Type = FeedbackMessageType.Warning, Text = WrongColorRangeText });

        }

        /// <summary>
        /// Restyling applies only while Active. Standby and Inactive pick up the current settings
        /// the next time styles are built.
        /// </summary>
        private void UpdatePreviewStyles(bool updatePreviewLegend)
        {
            if (PreviewState == PreviewStates.Active)
            {
                PreviewAdapter?.UpdateStyles(GetPreviewStyles());
                if (updatePreviewLegend)
                    UpdatePreviewLegend();
            }
        }

        /// <summary>
        /// Builds the ordered rule list for the adapter: the output style, opacity, the optional
        /// recolor rule, a rule hiding object type 30, per-tag rules and a final cyan color rule.
        /// </summary>
        private IEngineRule[] GetPreviewStyles(bool maintainOldOutputTagStyles = true)
        {
            List<IEngineRule> rules = new List<IEngineRule>();

            if (HasUseOutputStyle && UseOutputStyle)
            {
                // Example: accuracy 0.5 and Z projection 0.4 give a trace fade-out of 0.2. A
                // product of 0 turns the fade-out off.
                float opacity = (float)(m_accuracy * m_zProjection);
                ObjectStyle outputStyle = new ObjectStyle
                {
                    ShowTraceFadeOut = opacity > 0f,
                    TraceFadeOut = opacity
                };

                rules.Add(new AnalysisPreviewEngineRule(outputStyle));
            }
            else
            {
                float opacity = (float)(m_accuracy * m_zProjection);
                ObjectStyle outputStyle = new ObjectStyle
                {
                    ObjectType = 50,
                    ShowTraceFadeOut = opacity > 0f,
                    TraceFadeOut = opacity,
                    Visualization2D = m_displayStyle,
                    Visualization3D = m_displayStyle
                };

                PreviewLayerDescription currentDescription = m_previewLayers.FirstOrDefault(layer => layer.Id == PreviewLayerID);

                // Every visible display style forces full 2D and 3D opacity in this rule. The user
                // opacity follows in a separate rule.
                if (m_displayStyle != ObjectVisualization.Hidden)
                {
                    outputStyle.Opacity2D = 1.0f;
                    outputStyle.Opacity3D = 1.0f;
                }

                rules.Add(new AnalysisPreviewEngineRule(outputStyle));

                ObjectStyle opacityStyle = new ObjectStyle
                {
                    Opacity2D = (float)m_opacity,
                    Opacity3D = (float)m_opacity
                };
                rules.Add(new AnalysisPreviewEngineRule(opacityStyle));

                // Fixed and Random build fresh styles, None adds no rule, and every other mode
                // passes the user's options object through as is.
                if (HasOutputColor && m_customOutputColor != null)
                {
                    ObjectStyle outputColor = null;
                    switch (m_customOutputColor.Mode)
                    {
                        case ObjectColoringMode.Fixed:
                            outputColor = new ObjectStyle
                            {
                                Color = new StyleColor(m_customOutputColor.FixedColor)
                            };
                            break;
                        case ObjectColoringMode.Random:
                            outputColor = new ObjectStyle
                            {
                                DynamicColoring = new DynamicColoringOptions
                                {
                                    Mode = ObjectColoringMode.Random
                                }
                            };
                            break;
                        case ObjectColoringMode.None:
                            break;
                        default:
                            outputColor = new ObjectStyle
                            {
                                DynamicColoring = m_customOutputColor
                            };
                            break;
                    }

                    if (outputColor != null)
                        rules.Add(new AnalysisPreviewEngineRule(outputColor));
                }
            }

            var outlinesOff = new ObjectStyle
            {
                ObjectType = 30,
                Visualization2D = ObjectVisualization.Hidden,
                Visualization3D = ObjectVisualization.Hidden
            };
            rules.Add(new AnalysisPreviewEngineRule(outlinesOff));

            // When styles are kept, the previous dictionary is updated in place, so rules for tags
            // that no longer appear on any output stay in the list. Otherwise a fresh dictionary
            // replaces it.
            var existingRules = maintainOldOutputTagStyles ? m_lastOutputTagRules : new Dictionary<string, AnalysisPreviewEngineRule>();

            if (m_previewOperation is Operation previewOperation)
            {
                foreach (OutputPort outputPort in previewOperation.OutputPorts)
                {
                    if (outputPort.Extent?.ObjectTags != null && outputPort.Extent.ObjectTags.Any())
                    {
                        foreach (ObjectTagIdentifier tag in outputPort.Extent.ObjectTags)
                        {
                            ObjectStyle objectStyle = null;
                            switch (tag.ColorMode)
                            {
                                case ColorMode.RANDOM:
                                    objectStyle = new ObjectStyle
                                    {
                                        DynamicColoring = new DynamicColoringOptions
                                        {
                                            Mode = ObjectColoringMode.Random
                                        }
                                    };
                                    break;
                                case ColorMode.CUSTOM:
                                    objectStyle = new ObjectStyle
                                    {
                                        Color = new StyleColor(tag.CustomColor.ToArgb())
                                    };
                                    break;
                                case ColorMode.TRACK:
                                    objectStyle = new ObjectStyle
                                    {
                                        DynamicColoring = new DynamicColoringOptions
                                        {
                                            Mode = ObjectColoringMode.Parent,
                                            ParentType = 40
                                        }
                                    };
                                    break;
                                case ColorMode.ORIGINAL:
                                    objectStyle = new ObjectStyle
                                    {
                                        DynamicColoring = new DynamicColoringOptions
                                        {
                                            Mode = ObjectColoringMode.Feature
                                        }
                                    };
                                    break;
                            }

                            if (objectStyle != null)
                            {
                                // Keyed by tag name, so a tag that appears on several output ports
                                // keeps the rule from the last port visited.
                                existingRules[tag.Name] = new AnalysisPreviewEngineRule(objectStyle, tag.Name);
                            }
                            else
                            {
                                // A tag whose color mode has no case here removes any earlier rule
                                // for that name.
                                existingRules.Remove(tag.Name);
                            }
                        }
                    }
                }
            }

            // Tag rules are added in dictionary order after the general rules, and the dictionary
            // is stored for the next call.
            rules.AddRange(existingRules.Values);

            m_lastOutputTagRules = existingRules;

            var artifactsOff = new ObjectStyle
            {
                Color = new StyleColor(Color.Cyan.ToArgb())
            };
            rules.Add(new AnalysisPreviewEngineRule(artifactsOff));

            return rules.ToArray();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Only an Operation has a descriptor id, so usage logging is skipped for other
        /// preview-aware implementations.
        /// </summary>
        private bool TryGetOperationDescriptorId(out string id)
        {
            if (m_previewOperation is Operation operation)
            {
                id = operation.Descriptor.Identifier;
                return true;
            }

            id = null;
            return false;
        }

        /// <summary>
        /// Maps IsWorkingIn2D to the two viewer names used in usage logs.
        /// </summary>
        private string GetActiveViewerNamePA()
        {
            if (!IsWorkingIn2D)
                return "viewer_3d";

            return "viewer_2d";
        }

        #endregion
    }

}
