/*
 * Edits the input region of a selection operation: the 2D bounds, the plane and time-point ranges,
 * the image set, the channels, the scaling and the cropping. These values come either from the
 * current viewer state or, in Custom mode, from text the user types. The mode combo picks a
 * SelectionHint. UpdateSelectionSettings then reads the viewer's stack view model, fills
 * SelectionOperationSettings for that hint, writes them to the operation and refreshes the edit
 * controls through UpdateEditControls. Viewer events and the pipeline's active-operation change
 * all lead into UpdateSelectionSettings, while the edit handlers write parsed text straight back
 * to the operation. Two flags, m_isUpdatingUIControls and m_isUpdatingSettings, make the handlers
 * return while code itself is writing controls or settings, so the control and the operation do
 * not feed each other in a loop.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.InteropServices;
// using Ookii.Dialogs.Wpf; (not in this code base; nothing of it is used here)

using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using DialogResult = System.Windows.Forms.DialogResult;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Clipboard = System.Windows.Forms.Clipboard;
using Point = System.Drawing.Point;
using TextBox = System.Windows.Forms.TextBox;
using Color = System.Drawing.Color;
using UserControl = System.Windows.Forms.UserControl;
using GroupBox = System.Windows.Forms.GroupBox;
using CheckBox = System.Windows.Forms.CheckBox;
using Label = System.Windows.Forms.Label;
using ComboBox = BrowserControls.ComboBoxLight;
using Control = System.Windows.Forms.Control;
using NumericUpDown = System.Windows.Forms.NumericUpDown;
using SendKeys = System.Windows.Forms.SendKeys;
using Panel = System.Windows.Forms.Panel;
using TabPage = System.Windows.Forms.TabPage;
using Range = calnera.browser.filter.Range;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
using SelectionBounds = calnera.analysis.impl.SelectionBounds;

using calnera.analysis.impl;
using calnera.analysis.ui;
using calnera.analysis.core;
// using calnera.analysis.ports; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.settings;
// using calnera.analysis.links; (no such namespace; nothing of it is used here)
using BrowserControls;
using calnera.browser;
using calnera.browser.labelprovider;
using calnera.browser.image;
using calnera.browser.filter;
// using calnera.browser.filter.transferFunction; (no such namespace; nothing of it is used here)
using calnera.browser.commands;
// using calnera.browser.colocalization; (no such namespace; nothing of it is used here)
// using calnera.browser.colormapping; (no such namespace; nothing of it is used here)
// using calnera.browser.containeroverview; (no such namespace; nothing of it is used here)
using calnera.core;
using static calnera.BrowserUI;
// using calnera.containerApps.aiModels; (no such namespace; nothing of it is used here)
using calnera.objectstore.commands;
using calnera.objectstore;
using calnera.analysisui.jobs;
// using calnera.analysisui.experiments; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.settings
{
    internal partial class SelectionSettingsControl : UserControl, ExpandableSettingsControl, ContextAwareSettingsControl, IContextMenuSettingsControl, DisposableSettingsControl, IOutputSettingsControl
    {
        /// <summary>
        /// One entry in the bounds, planes and frames drop-downs. OnDrawPresetItem paints it as
        /// "PresetText: Value", while ToString returns only Value, so the text taken for a picked
        /// item is just the value the edit handlers parse.
        /// </summary>
        class PresetItem
        {
            public string PresetText;
            public string Value;
            public PresetItem(string presetText, string value)
            {
                PresetText = presetText;
                Value = value;
            }

            /// <summary>
            /// Label and value for the drop-down list, e.g. "Current: 5".
            /// </summary>
            public string ToLongString() => $"{PresetText}: {Value}";

            public override string ToString() => Value;
        }

        /// <summary>
        /// Maps the mode combo index to a hint. The order must match the five strings added to
        /// m_modeCombobox in the constructor: index 0 is CurrentView and index 4 is Custom.
        /// </summary>
        private static readonly SelectionHint[] s_hints = {
            SelectionHint.CurrentView,
            SelectionHint.CurrentPlane,
            SelectionHint.CurrentTimePoint,
            SelectionHint.CurrentImageSet,
            SelectionHint.Custom };

        /// <summary>
        /// Set while UpdateUIControls or an exit handler writes a control itself; UpdateUIControls
        /// and OnSelectionModeChanged return early while it is set.
        /// </summary>
        private bool m_isUpdatingUIControls = false;
        /// <summary>
        /// Starts true so that the constructor's Expanded = false counts as a change, because the
        /// setter only acts when the value differs.
        /// </summary>
        private bool m_expanded = true;

        /// <summary>
        /// Set while settings are pushed into the operation or the controls are refreshed from it;
        /// the text, checked and selection handlers return on it, so those writes do not come back
        /// to the operation.
        /// </summary>
        private bool m_isUpdatingSettings = false;

        /// <summary>
        /// Rows shown only while expanded and enabled only in Custom mode.
        /// </summary>
        private Control[] m_editControls;

        private Experiment m_experiment;

        private SelectionOperation m_operation = null;
        private ViewerContext m_viewerContext = null;
        /// <summary>
        /// Feeds m_channels from the operation and reports the user's channel picks through
        /// SelectionChanged.
        /// </summary>
        private SelectionChannelSelectionAdapter m_channelSelectionAdapter;


        /// <summary>
        /// Win32 SendMessage with plain int parameters, used here only to send CB_SETEXTENDEDUI to
        /// the editable combos.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessageInt(IntPtr hWnd, int Msg, int wParam, int lParam);

        const int CB_SETEXTENDEDUI = 341;

        /// <summary>
        /// Sets up the child controls, the channel adapter and the mode list, then collapses the
        /// edit rows. Setting SelectedIndex = 0 raises OnSelectionModeChanged, but
        /// UpdateSelectionSettings does nothing yet because m_operation is still null.
        /// </summary>
        public SelectionSettingsControl()
        {
            InitializeComponent();

            m_expanded = true;

            m_editControls = new Control[]{
                    m_bounds,
                    m_boundsLabel,
                    m_planes,
                    m_planesLabel,
                    m_frames,
                    m_framesLabel,
                    m_scope,
                    m_scopeLabel
                };


            // Overrides the designer's ShowSelectAll = false, since InitializeComponent has
            // already run.
            m_channels.ShowSelectAll = true;
            m_channelSelectionAdapter = new SelectionChannelSelectionAdapter(m_channels);
            m_channelSelectionAdapter.AllowMultiSelection = true;

            // Same order as s_hints; UpdateUIControls and UpdateSelectionSettings translate
            // between the two by index.
            m_modeCombobox.Items.Add("Current view (2D)");
            m_modeCombobox.Items.Add("Current plane");
            m_modeCombobox.Items.Add("Current time point");
            m_modeCombobox.Items.Add("Current image set");
            m_modeCombobox.Items.Add("Custom");

            m_modeCombobox.SelectedIndex = 0;

            // Since m_expanded is true here, the setter sees a change, hides every edit row and
            // raises ExpandedChanged.
            Expanded = false;

            // The message needs the native handle, so it is sent from HandleCreated, which also
            // fires again if a handle is recreated.
            EventHandler comboHandleCreated = OnComboBoxHandleCreated;
            m_bounds.HandleCreated += comboHandleCreated;
            m_planes.HandleCreated += comboHandleCreated;
            m_frames.HandleCreated += comboHandleCreated;

            // Created once here and added to a menu by InitContextMenu; its Click runs the same
            // remap as the channel control's remap request.
            m_remapChannels = new ToolStripMenuItem("Match channels...");
            m_remapChannels.Click += OnChannelsRemapClicked;
        }

        public virtual bool CanBeExpanded => true;

        /// <summary>
        /// The setter acts only on a real change. It toggles every edit row inside one layout
        /// suspend/resume, stores the state before raising ExpandedChanged so handlers read the new
        /// value, and clears any text highlight in the three editable combos when they are shown.
        /// </summary>
        public virtual bool Expanded
        {
            get => m_expanded;
            set
            {
                if (m_expanded != value)
                {
                    m_tableLayout.SuspendLayout();
                    foreach (Control c in m_editControls)
                    {
                        c.Visible = value;
                    }
                    m_tableLayout.ResumeLayout(true);
                    m_expanded = value;
                    ExpandedChanged?.Invoke(this, EventArgs.Empty);

                    if (m_expanded)
                    {
                        m_bounds.SelectionLength = 0;
                        m_planes.SelectionLength = 0;
                        m_frames.SelectionLength = 0;
                    }
                }
            }
        }


        public virtual event EventHandler ExpandedChanged;

        /// <summary>
        /// Moves the four viewer subscriptions from the old context to the new one; passing null
        /// only detaches, as DisposeSettingsControl does. It syncs once before subscribing: through
        /// OnScopeChanged with the current scope when the context has a stack view model (which
        /// ends in UpdateSelectionSettings), otherwise through UpdateSelectionSettings directly.
        /// </summary>
        public virtual void SetViewerContext(ViewerContext viewerContext)
        {
            // Unsubscribes first so a replaced context no longer calls into this control.
            if (m_viewerContext != null)
            {
                m_viewerContext.ViewPortChanged -= OnViewPortChanged;
                m_viewerContext.PlaneChanged -= OnFramePlaneChanged;
                m_viewerContext.FrameChanged -= OnFramePlaneChanged;
                m_viewerContext.ScopeChanged -= OnScopeChanged;
            }

            m_viewerContext = viewerContext;

            if (m_viewerContext != null && m_viewerContext.getStackViewModel() != null)
            {
                OnScopeChanged(null, new ScopeEventArgs(m_viewerContext.getStackViewModel().getScope()));
            }
            else
            {
                UpdateSelectionSettings();
            }

            if (m_viewerContext != null)
            {
                m_viewerContext.ViewPortChanged += OnViewPortChanged;
                m_viewerContext.PlaneChanged += OnFramePlaneChanged;
                m_viewerContext.FrameChanged += OnFramePlaneChanged;
                m_viewerContext.ScopeChanged += OnScopeChanged;
            }
        }

        /// <summary>
        /// Re-selects the mode combo from the operation's SelectionHint, falling back to index 0
        /// (CurrentView) for a hint missing from s_hints, then re-derives the settings. Calls
        /// arriving while either flag is set are ignored.
        /// </summary>
        public virtual void UpdateUIControls(SettingsControlChanges changes)
        {
            if (m_isUpdatingUIControls || m_isUpdatingSettings)
                return;
            m_isUpdatingUIControls = true;
            if (m_operation != null)
            {
                int i = Array.IndexOf(s_hints, m_operation.SelectionHint);
                // This raises OnSelectionModeChanged, which returns because m_isUpdatingUIControls
                // is set, so UpdateSelectionSettings runs exactly once, on the next line.
                m_modeCombobox.SelectedIndex = (i == -1 ? 0 : i);
                UpdateSelectionSettings();
            }
            m_isUpdatingUIControls = false;
        }

        /// <summary>
        /// Detaches from the viewer and unbinds the channel adapter from the operation and
        /// experiment.
        /// </summary>
        public virtual void DisposeSettingsControl()
        {
            SetViewerContext(null);
            m_channelSelectionAdapter.SelectionChanged -= OnChannelSelectionChanged;
            m_channelSelectionAdapter.SetOperation(null, null);
        }
        public virtual void InitializeOperation()
        {
        }
        #region Implementation of IOutputSettingsControl
        /// <summary>
        /// This control shows no outputs, so both visualizations are None and the extra text is
        /// empty.
        /// </summary>
        OutputVisualization IOutputSettingsControl.OutputControlVisualization => OutputVisualization.None;
        OutputVisualization IOutputSettingsControl.OutputDialogVisualization => OutputVisualization.None;
        string IOutputSettingsControl.AdditionalInformationAboutOutputs => String.Empty;
        #endregion
        /// <summary>
        /// Order matters. The adapter is bound and the operation's channels are selected before
        /// SelectionChanged is subscribed, so the initial selection is not handled as a user
        /// change. Then the settings are derived from the viewer, the mode combo is synced, and the
        /// channel and pipeline events are hooked. The operation must be non-null, because
        /// SetSelectedChannels and the pipeline subscription both dereference it.
        /// </summary>
        internal void SetOperation(Experiment experiment, SelectionOperation operation)
        {
            m_experiment = experiment;
            m_operation = operation;

            m_channelSelectionAdapter.SetOperation(experiment, operation);
            SetSelectedChannels(m_operation?.Channels ?? Array.Empty<int>());

            m_channelSelectionAdapter.SelectionChanged += OnChannelSelectionChanged;

            UpdateSelectionSettings();

            UpdateUIControls(SettingsControlChanges.Reset);

            m_channels.RemapClicked += OnChannelsRemapClicked;
            m_channels.DropDownOpening += OnChannelsDropDownOpening;
            m_operation.Adapter.Pipeline.ActiveOperationChanged += OnActiveOperationChanged;

        }

        /// <summary>
        /// Chooses the remap mode each time the channel list opens: None when every item is valid.
        /// If any item is invalid, it is Rematch when the experiment has channels to remap,
        /// otherwise Remove.
        /// </summary>
        private void OnChannelsDropDownOpening(object sender, EventArgs e)
        {
            if (m_channelSelectionAdapter.GetAllItems().Any(item => item.Invalid))
            {
                if(PipelineUpgradeHelper.HasChannelsToRemap(m_experiment))
                {
                    m_channels.Remapping = ChannelSelectionControl.RemappingMode.Rematch;
                }
                else
                {
                    m_channels.Remapping = ChannelSelectionControl.RemappingMode.Remove;
                }
                
            }
            else
                m_channels.Remapping = ChannelSelectionControl.RemappingMode.None;
        }

        /// <summary>
        /// Both the channel control's remap request and the context-menu item end here.
        /// </summary>
        private void OnChannelsRemapClicked(object sender, EventArgs e)
        {
            PipelineUpgradeHelper.RemapChannels(m_experiment);
        }

        /// <summary>
        /// Resolves each index to the adapter's channel with that ChannelIndex. An index with no
        /// match gets an entry from builder.AddMissingSource for the source scope's pixel type, and
        /// nulls are dropped. For example, indices {0, 3} against adapter channels 0 to 2 give
        /// channel 0 plus a missing-source entry for 3. Null input leaves the selection as it is.
        /// </summary>
        private void SetSelectedChannels(int[] channels)
        {
            if (channels == null) return;
            var builder = new ChannelIdentifierBuilder(m_operation.GetPrimaryOutputPort(), true);
            var allItems = m_channelSelectionAdapter.GetAllChannels();
            var selected = channels
                .Select(i => allItems.FirstOrDefault(ch => ch.ChannelIndex == i) ?? builder.AddMissingSource(m_experiment.SourceScope.PixelType, i))
                .Where(ch => ch != null)
                .ToArray();
            m_channelSelectionAdapter.SetSelectedChannels(selected);
        }

        /// <summary>
        /// Lazy projection to channel indices, which the caller enumerates.
        /// </summary>
        private IEnumerable<int> GetSelectedChannels()
        {
            return m_channelSelectionAdapter.GetSelectedChannelIdentifier().Select(x => x.ChannelIndex);
        }

        /// <summary>
        /// Ignored during UpdateUIControls, which calls UpdateSelectionSettings itself after
        /// changing the index.
        /// </summary>
        private void OnSelectionModeChanged(object sender, EventArgs e)
        {
            if (m_isUpdatingUIControls)
                return;

            UpdateSelectionSettings();
        }

        /// <summary>
        /// Owner-draw for the bounds, planes and frames combos. Index -1 (no item) only paints the
        /// background. Every item is cast to PresetItem, which holds because OnPresetDropDownOpen
        /// is the only code that fills these lists.
        /// </summary>
        private void OnDrawPresetItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                e.DrawBackground();
                return;
            }
            PresetItem presetItem = (PresetItem)((ComboBox)sender).Items[e.Index];

            e.DrawBackground();
            TextRenderer.DrawText(e.Graphics, presetItem.ToLongString(), e.Font, e.Bounds, e.ForeColor, TextFormatFlags.VerticalCenter);
            e.DrawFocusRectangle();
        }


        /// <summary>
        /// Rebuilds the presets of whichever combo is opening from the live viewer: "All" from the
        /// scope bounds, "View" or "Current" from the viewer's position, and "Object" only when the
        /// selected objects have stored bounds. Without a scope the list is left unchanged.
        /// </summary>
        private void OnPresetDropDownOpen(object sender, EventArgs e)
        {
            StackViewModel stackViewModel = m_viewerContext == null ? null : m_viewerContext.getStackViewModel();
            calnera.ImageAbstraction.IImage5D sourceScope = stackViewModel?.getScope();
            if (sourceScope == null)
                return;

            Rectangle objectRect = Rectangle.Empty;
            int objectFirstPlane = 0;
            int objectLastPlane = 0;
            int objectFirstFrame = 0;
            int objectLastFrame = 0;
            // Computed once, whichever of the three combos is opening.
            bool hasObjectBounds = GetObjectBounds(stackViewModel, ref objectRect, ref objectFirstPlane, ref objectLastPlane, ref objectFirstFrame, ref objectLastFrame);

            if (sender == m_bounds)
            {
                RectangleConverter converter = new RectangleConverter();
                Rectangle viewRect = stackViewModel.getViewBounds();

                // Passes the reciprocal zoom factors, e.g. 0.5 for a zoom factor of 2, to bring
                // the view rectangle back to image pixels.
                RectUtil.Zoom(ref viewRect, 1d / stackViewModel.ZoomFactorX, 1d / stackViewModel.ZoomFactorY);

                m_bounds.BeginUpdate();
                m_bounds.Items.Clear();
                m_bounds.Items.Add(new PresetItem("All", converter.ConvertToInvariantString(sourceScope.Bounds.Bounds2D)));
                m_bounds.Items.Add(new PresetItem("View", converter.ConvertToInvariantString(viewRect)));
                if (hasObjectBounds)
                {
                    m_bounds.Items.Add(new PresetItem("Object", converter.ConvertToInvariantString(objectRect)));
                }
                m_bounds.EndUpdate();
            }
            if (sender == m_planes)
            {
                m_planes.BeginUpdate();
                m_planes.Items.Clear();
                // The current plane index is shown with one added, e.g. index 4 as "5"; the All
                // and Object entries are formatted by RangeConverter.
                m_planes.Items.Add(new PresetItem("Current", $"{stackViewModel.getPlane() + 1}"));
                m_planes.Items.Add(new PresetItem("All", RangeConverter.ToString(new Range(0, sourceScope.Bounds.MaxZ), false)));
                if (hasObjectBounds)
                {
                    m_planes.Items.Add(new PresetItem("Object", RangeConverter.ToString(new Range(objectFirstPlane, objectLastPlane), false)));
                }
                m_planes.EndUpdate();
            }
            if (sender == m_frames)
            {
                m_frames.BeginUpdate();
                m_frames.Items.Clear();
                m_frames.Items.Add(new PresetItem("Current", $"{stackViewModel.getTick() + 1}"));
                m_frames.Items.Add(new PresetItem("All", RangeConverter.ToString(new Range(0, sourceScope.Bounds.MaxT), false)));
                if (hasObjectBounds)
                {
                    m_frames.Items.Add(new PresetItem("Object", RangeConverter.ToString(new Range(objectFirstFrame, objectLastFrame), false)));
                }
                m_frames.EndUpdate();
            }
        }
    


    /// <summary>
    /// Runs on every text change. It parses the text as a rectangle with RectangleConverter in the
    /// invariant culture and stores it as Bounds2D. Empty text or a parse failure leaves the
    /// operation unchanged, so half-typed input is harmless.
    /// </summary>
    private void OnBoundsEdited(object sender, EventArgs e)
        {
            if (m_isUpdatingSettings)
                return;

            if (string.IsNullOrEmpty(m_bounds.Text))
                return;

            try
            {
                RectangleConverter converter = new RectangleConverter();
                Rectangle rect = (Rectangle)converter.ConvertFromInvariantString(m_bounds.Text);
                m_operation.Bounds2D = rect;
            }
            catch
            {
                // nop
            }
        }

        /// <summary>
        /// On focus loss, parses again and clips the rectangle to the source image set's 2D bounds,
        /// falling back to the full source rectangle when nothing overlaps. With a source of
        /// 0,0,512,512: typed 400,400,200,200 becomes 400,400,112,112, and typed 600,600,10,10
        /// becomes 0,0,512,512.
        /// </summary>
        private void OnBoundsExit(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_bounds.Text))
                return;

            try
            {
                RectangleConverter converter = new RectangleConverter();
                Rectangle rect = (Rectangle)converter.ConvertFromInvariantString(m_bounds.Text);
                if (m_experiment != null && m_experiment.SourceDocument != null)
                {
                    Rectangle sourceRect = m_experiment.SourceDocument.ImageContainer.GetImage(m_experiment.SourceScopeId).Bounds.Bounds2D;
                    rect = Rectangle.Intersect(sourceRect, rect);

                    // A zero width or height counts as empty; Rectangle.Intersect returns
                    // Rectangle.Empty when there is no overlap.
                    if (rect.Width * rect.Height == 0)
                        rect = sourceRect;

                    // This text write still raises OnBoundsEdited, which is not gated by this flag
                    // and stores the same clipped rectangle.
                    m_isUpdatingUIControls = true;
                    m_bounds.Text = converter.ConvertToInvariantString(rect);
                    m_isUpdatingUIControls = false;
                }
                m_operation.Bounds2D = rect;
            }
            catch (Exception)
            {
                // nop
            }
        }

        /// <summary>
        /// Parses single values or ranges into First and Last and stores them as Planes; unparsable
        /// text keeps the previous value.
        /// </summary>
        private void OnPlanesEdited(object sender, EventArgs e)
        {
            if (m_isUpdatingSettings)
                return;
            try
            {
                Range range = new Range();

                if (RangeConverter.TryParse(range, m_planes.Text, false))
                {
                    m_operation.Planes = (range.First, range.Last);
                }
            }
            catch (Exception)
            {
                // nop
            }
        }

        /// <summary>
        /// Applies the text once more, then rewrites all edit controls from the operation under
        /// m_isUpdatingSettings, so an unparsable entry reverts to the stored range.
        /// </summary>
        private void OnPlanesLeft(object sender, EventArgs e)
        {
            OnPlanesEdited(sender, e);
            m_isUpdatingSettings = true;
            UpdateEditControls();
            m_isUpdatingSettings = false;
        }

        /// <summary>
        /// Same as OnPlanesEdited, but stores the range as Frames.
        /// </summary>
        private void OnFramesEdited(object sender, EventArgs e)
        {
            if (m_isUpdatingSettings)
                return;
            try
            {
                Range range = new Range();

                if (RangeConverter.TryParse(range, m_frames.Text, false))
                {
                    m_operation.Frames = (range.First, range.Last);
                }
            }
            catch (Exception)
            {
                // nop
            }
        }

        /// <summary>
        /// Same as OnPlanesLeft: the text is re-applied and then shown again as the operation
        /// stored it.
        /// </summary>
        private void OnFramesLeft(object sender, EventArgs e)
        {
            OnFramesEdited(sender, e);
            m_isUpdatingSettings = true;
            UpdateEditControls();
            m_isUpdatingSettings = false;
        }

        /// <summary>
        /// Picking an image set does not write the operation. It switches the viewer's scope, and
        /// the viewer's ScopeChanged then returns through OnScopeChanged to update the settings.
        /// Without a viewer context nothing happens.
        /// </summary>
        private void OnScopeSelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_isUpdatingSettings)
                return;

            var selected = m_scope.SelectedItem as ScopeDescriptor;

            if (selected == null)
                return;

            calnera.ImageAbstraction.IImage5D image = m_experiment.SourceDocument.ImageContainer.GetImage(selected.ScopeId);

            if (image == null)
                return;

            if (m_viewerContext != null)
            {
                StackViewModelCommands.SetScope(m_viewerContext, image);
            }
        }

        /// <summary>
        /// Removes the current culture's percent symbol, parses the rest with the current culture
        /// and stores it as a fraction: "50 %" gives 0.5. Text that does not parse keeps the old
        /// Scaling. Either way, Include Z is enabled only when downscaling over more than one
        /// plane, and cropping only at 100 % or above outside CurrentImageSet mode.
        /// </summary>
        private void OnZoomEdited(object sender, EventArgs e)
        {
            if (m_isUpdatingSettings)
                return;
            try
            {
                double zoom = 1.0;
                string zoomText = m_zoomCombo.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, "");

                // Handlers reached while the operation applies the new scaling see this flag and
                // return.
                m_isUpdatingSettings = true;
                if (double.TryParse(zoomText, out zoom))
                {
                    m_operation.Scaling = zoom / 100;
                }
                m_isUpdatingSettings = false;

                (int firstPlane, int lastPlane) = m_operation.Planes;
                m_includeZ.Enabled = m_operation.Scaling < 1 && lastPlane > firstPlane;
                m_cropInputData.Enabled = m_operation.Scaling >= 1.0 && m_operation.SelectionHint != SelectionHint.CurrentImageSet;
            }
            catch
            {
                // nop
            }
        }

        /// <summary>
        /// Normalizes the typed text to the stored scaling with G5 formatting, e.g. 0.5 gives "50
        /// %" and 1/3 gives "33.333 %".
        /// </summary>
        private void OnZoomExit(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_zoomCombo.Text))
                return;

            m_isUpdatingUIControls = true;
            m_zoomCombo.Text = $"{m_operation.Scaling * 100:G5} %";
            m_isUpdatingUIControls = false;
        }


        /// <summary>
        /// Stores the Include Z check state on the operation.
        /// </summary>
        private void OnRestrictZoomEdit(object sender, EventArgs e)
        {
            if (m_isUpdatingSettings)
                return;

            m_isUpdatingSettings = true;
            m_operation.ScalingIncludeZ = m_includeZ.Checked;
            m_isUpdatingSettings = false;
        }

        /// <summary>
        /// Central sync, run through BrowserUI.RunUI. It takes the file path from the viewer's
        /// document and keeps ImageSetId if it still resolves there, copying it to the experiment
        /// when both share the document. It derives the bounds for the chosen hint, restores the
        /// channels, enables the edit rows only for Custom, and writes the settings back before
        /// refreshing the controls.
        /// </summary>
        private void UpdateSelectionSettings()
        {
            BrowserUI.RunUI(() =>
            {
                //If the operation is used deleting, we wont update anything
                if (m_operation == null || m_viewerContext == null || m_operation.Adapter.State == OperationState.Removed || m_operation.Adapter.State == OperationState.Disposed)
                    return;

                var stackViewModel = m_viewerContext.getStackViewModel();
                if (stackViewModel == null || stackViewModel.getDocument() == null || stackViewModel.getScope() == null)
                    return;

                SelectionOperationSettings settings = m_operation.Settings;
                settings.FilePath = stackViewModel.getDocument().getFilePath();

                // Falls back to the viewer's scope when there is no id or the id no longer
                // resolves in the viewer's document.
                if (settings.ImageSetId == null || stackViewModel.getDocument().ImageContainer.GetImage(settings.ImageSetId) == null)
                    settings.ImageSetId = stackViewModel.getScope().Id;

                if (m_experiment != null && m_experiment.SourceDocument == stackViewModel.getDocument())
                    m_experiment.SourceScopeId = settings.ImageSetId;

                int selMode = m_modeCombobox.SelectedIndex;
                // No selection (-1) is treated as Custom.
                settings.SelectionHint = selMode == -1 ? SelectionHint.Custom : s_hints[selMode];

                // Captured before the switch and restored after it, so whatever UpdateFromScope
                // and the bounds helpers do to Channels is undone.
                int[] channels = settings.Channels;

                switch (settings.SelectionHint)
                {
                    case SelectionHint.CurrentView:
                        settings.UpdateFromScope(stackViewModel.getScope());

                        UpdateSelectionFromViewport(stackViewModel, ref settings);
                        break;
                    case SelectionHint.CurrentPlane:
                        settings.UpdateFromScope(stackViewModel.getScope());

                        UpdateSelectionFromPlane(stackViewModel, ref settings);
                        break;
                    case SelectionHint.CurrentTimePoint:
                        settings.UpdateFromScope(stackViewModel.getScope());

                        UpdateSelectionFromFrame(stackViewModel, ref settings);
                        break;
                    case SelectionHint.CurrentImageSet:
                        settings.UpdateFromScope(stackViewModel.getScope());
                        break;
                    default:
                        // Custom keeps the current bounds and forces the rows open so they can be
                        // edited.
                        Expanded = true;
                        break;
                }
                settings.Channels = channels;
                var custom = settings.SelectionHint == SelectionHint.Custom;
                foreach (Control control in m_editControls)
                {
                    control.Enabled = custom;
                }
                m_zoomCombo.Enabled = true;

                // The flag keeps the text handlers from writing back the values that
                // UpdateEditControls puts into the controls.
                m_isUpdatingSettings = true;
                m_operation.Settings = settings;
                UpdateEditControls();
                m_isUpdatingSettings = false;
            });
        }

        /// <summary>
        /// When the picked indices equal the stored ones in the same order, only a change
        /// notification is raised; otherwise the new array is stored, so {1, 0} against {0, 1}
        /// counts as a change.
        /// </summary>
        private void OnChannelSelectionChanged(object sender, EventArgs e)
        {
            if (m_isUpdatingSettings)
                return;

            try
            {
                var channelsNew = GetSelectedChannels();
                if (m_operation.Channels.SequenceEqual(channelsNew))
                {
                    m_operation.NotifyPropertiesChanged();
                }
                else
                {
                    m_operation.Channels = channelsNew.ToArray();
                }
            }
            catch
            {
                // nop
            }
        }

        /// <summary>
        /// Active-operation, viewport, plane and frame changes all re-derive the settings. In
        /// Custom mode the bounds are kept and only the path, image set and hint are refreshed.
        /// </summary>
        private void OnActiveOperationChanged(object sender, EventArgs args)
        {
            UpdateSelectionSettings();
        }

        private void OnViewPortChanged(object sender, ViewPortChangedEventArgs e)
        {
            UpdateSelectionSettings();
        }

        private void OnFramePlaneChanged(object sender, FramePlaneEventArgs e)
        {
            UpdateSelectionSettings();
        }

        /// <summary>
        /// A null image is ignored. In Custom mode, or when the image already is the settings'
        /// image set, SwitchToScope is used; otherwise UpdateFromScope. The image-set combo is then
        /// re-selected under m_isUpdatingSettings, so OnScopeSelectedIndexChanged does not call
        /// SetScope again, before a full UpdateSelectionSettings.
        /// </summary>
        private void OnScopeChanged(object sender, ScopeEventArgs e)
        {
            if (e.Image == null)
                return;

            BrowserUI.RunUI(() =>
            {
                //If the operation is used deleting, we wont update anything
                if (m_operation == null || m_viewerContext == null || m_operation.Adapter.State == OperationState.Removed || m_operation.Adapter.State == OperationState.Disposed)
                    return;

                m_isUpdatingSettings = true;
                SelectionOperationSettings settings = m_operation.Settings;
                if (settings.SelectionHint == SelectionHint.Custom || settings.ImageSetId == e.Image.Id)
                {
                    settings.ImageSetId = e.Image.Id;
                    settings.SwitchToScope(e.Image);
                }
                else
                {
                    settings.ImageSetId = e.Image.Id;
                    settings.UpdateFromScope(e.Image);
                }

                m_operation.Settings = settings;

                // If no item has the new image's id, the previous index is kept.
                int index = m_scope.SelectedIndex;

                //Find a image set which has the same id
                for (int i = 0; i < m_scope.Items.Count; i++)
                {
                    if ((m_scope.Items[i] as ScopeDescriptor).ScopeId == e.Image.Id)
                    {
                        index = i;
                        break;
                    }
                }
                if (m_scope.SelectedIndex != index)
                {
                    m_scope.SelectedIndex = index;
                }
                m_isUpdatingSettings = false;

                UpdateSelectionSettings();
            });
        }

        /// <summary>
        /// For the viewer factory id compared below, takes the whole frame rectangle at the current
        /// plane and tick, with X and Y overridden by a six-element "4d_roi" array from the
        /// document's user data. Other viewers map the visible viewport into image coordinates and
        /// clip it to the scope. Any tick or plane out of range, or an invalid mapping, gives
        /// SetInvalidSelection.
        /// </summary>
        private void UpdateSelectionFromViewport(StackViewModel stackViewModel, ref SelectionOperationSettings settings)
        {
            int tick = (int)stackViewModel.getTick();
            int plane = (int)stackViewModel.getPlane();
            if (m_viewerContext.getViewerFactoryId() == "eveviewerplugin.viewer.eve")
            {
                if (stackViewModel.getScope().Bounds.MaxT >= tick)
                {
                    SelectionBounds selBounds = new SelectionBounds(
                        stackViewModel.getScope().GetFrameRectangle(tick),
                        plane,
                        plane,
                        tick, tick);

                    // the time frame has a different (4D) ROI set: use that!!
                    object roi;
                    if (((ViewModel) stackViewModel).getDocument().UserData.GetData("4d_roi", out roi))
                    {
                        // Elements 0 and 1 are the origin and 3 and 4 the sizes, with inclusive
                        // ends: {10, 20, 0, 100, 50, 1} gives X1 10, X2 109, Y1 20, Y2 69.
                        // Elements 2 and 5 are not read here.
                        var roi4D = roi as long[];
                        if (roi4D.Length == 6)
                        {
                            selBounds.X1 = (int)roi4D[0];
                            selBounds.X2 = (int)(roi4D[0]+roi4D[3]-1);
                            selBounds.Y1 = (int)roi4D[1];
                            selBounds.Y2 = (int)(roi4D[1]+roi4D[4]-1);
                            selBounds.Z1 = plane;
                            selBounds.Z2 = plane;

                        }
                    }

                    settings.Bounds = selBounds;
                }
                else
                {
                    SetInvalidSelection(stackViewModel, ref settings);
                }
            }
            else
            {
                if (stackViewModel.getScope().Bounds.MaxT >= stackViewModel.getTick() && stackViewModel.getScope().GetSizeZ(tick) > stackViewModel.getPlane())
                {
                    Rectangle viewportRect = ((ViewModel)stackViewModel).getViewBounds();
                    // Only the view's width and height are used; the rectangle starts at the
                    // viewer's own origin.
                    ImageStackLocation imageStackLocation = stackViewModel.TransformViewerRectangle(new Rectangle(0, 0, viewportRect.Width, viewportRect.Height));
                    if (imageStackLocation.IsValid)
                    {
                        Rectangle rect = Rectangle.Intersect(stackViewModel.getScope().Bounds.Bounds2D, imageStackLocation.Bounds);

                        settings.Bounds = new SelectionBounds(rect, plane, plane, tick, tick);
                    }
                    else
                    {
                        SetInvalidSelection(stackViewModel, ref settings);
                    }
                }
                else
                {
                    SetInvalidSelection(stackViewModel, ref settings);
                }
            }
        }

        /// <summary>
        /// One full plane at the current tick and plane; out-of-range positions give
        /// SetInvalidSelection.
        /// </summary>
        private void UpdateSelectionFromPlane(StackViewModel stackViewModel, ref SelectionOperationSettings settings)
        {
            int tick = (int)stackViewModel.getTick();
            int plane = (int)stackViewModel.getPlane();
            if (stackViewModel.getScope().Bounds.MaxT >= tick && stackViewModel.getScope().GetSizeZ(tick) > plane)
            {
                settings.Bounds = new SelectionBounds(
                    stackViewModel.getScope().GetPlaneRectangle(tick, plane),
                    plane,
                    plane,
                    tick, tick);
            }
            else
            {
                SetInvalidSelection(stackViewModel, ref settings);
            }
        }


        /// <summary>
        /// All planes at the current tick, e.g. 12 planes give 0 to 11.
        /// </summary>
        private void UpdateSelectionFromFrame(StackViewModel stackViewModel, ref SelectionOperationSettings settings)
        {
            int tick = (int)stackViewModel.getTick();
            if (stackViewModel.getScope().Bounds.MaxT >= tick)
            {
                settings.Bounds = new SelectionBounds(
                    stackViewModel.getScope().GetFrameRectangle(tick),
                    0,
                    stackViewModel.getScope().GetSizeZ(tick) - 1, tick, tick);
            }
            else
            {
                SetInvalidSelection(stackViewModel, ref settings);
            }
        }

        /// <summary>
        /// Unions the stored bounds of the selected objects from the document's object store,
        /// skipping ids it cannot find and objects without bounds. It returns false, leaving the
        /// ref values untouched, on an empty selection or when no bounds were found.
        /// </summary>
        private bool GetObjectBounds(StackViewModel stackViewModel, ref Rectangle bounds, ref int firstPlane, ref int lastPlane, ref int firstFrame, ref int lastFrame)
        {
            ViewSelection sel = stackViewModel.getViewSelection();
            if (sel.IsEmpty)
                return false;
            using (IObjectStoreCommands commands = DocumentObjectStore.GetStore(stackViewModel.getDocument(), false).CreateCommands())
            {
                ObjectBounds u = null;

                var objectIDs = sel.ToArray();
                foreach (long id in objectIDs)
                {
                    StorageObject so = commands.GetObject(id);
                    if (so == null)
                        continue;
                    ObjectBounds b = so.Bounds;
                    if (b == null)
                        continue;
                    if (u == null)
                    {
                        u = b;
                        continue;
                    }
                    u = ObjectBounds.Union(u, b);
                }
                if (u != null)
                {
                    // The X2 and Y2 ends are inclusive, so X1 10 and X2 19 give a width of 10.
                    bounds = new Rectangle(u.X1, u.Y1, u.X2 - u.X1 + 1, u.Y2 - u.Y1 + 1);
                    firstPlane = u.Z1;
                    lastPlane = u.Z2;
                    firstFrame = u.T1;
                    lastFrame = u.T2;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A SelectionBounds with default values except T1 and T2, which take the current tick, or
        /// 0 when the tick is beyond MaxT.
        /// </summary>
        private void SetInvalidSelection(StackViewModel stackViewModel, ref SelectionOperationSettings settings)
        {
            int tick = (int)stackViewModel.getTick();
            if (tick > stackViewModel.getScope().Bounds.MaxT)
                tick = 0;
            settings.Bounds = new SelectionBounds()
            {
                T1 = tick,
                T2 = tick,
            };
        }

        /// <summary>
        /// Writes the operation's values into every edit control, rebuilds the zoom and image-set
        /// lists and reselects the channels. All three callers wrap it in m_isUpdatingSettings so
        /// the resulting change events do not write back.
        /// </summary>
        private void UpdateEditControls()
        {
            Rectangle bounds = m_operation.Bounds2D;
            (int firstPlane, int lastPlane) = m_operation.Planes;
            (int firstFrame, int lastFrame) = m_operation.Frames;
            RectangleConverter converter = new RectangleConverter();

            m_bounds.Text = converter.ConvertToInvariantString(bounds);
            m_planes.Text = RangeConverter.ToString(firstPlane, lastPlane, false);
            m_frames.Text = RangeConverter.ToString(firstFrame, lastFrame, false);
            m_zoomCombo.Text = $"{m_operation.Scaling * 100:G5} %";

            m_includeZ.Checked = m_operation.ScalingIncludeZ;
            m_includeZ.Enabled = m_operation.Scaling < 1 && lastPlane > firstPlane;

            m_cropInputData.Checked = m_operation.CropToBounds;
            m_cropInputData.Enabled = m_operation.Scaling >= 1.0 && m_operation.SelectionHint != SelectionHint.CurrentImageSet;

            var scopeDescriptors = ScopeLabelProvider.GetAllScopeDescriptors(m_experiment.SourceDocument, true);

            // Stays -1, meaning no selection, when ImageSetId matches no descriptor.
            int index = -1;
            for (int i = 0; i < scopeDescriptors.Length; i++)
            {
                if (scopeDescriptors[i].ScopeId == m_operation.ImageSetId)
                {
                    index = i;
                    break;
                }
            }

            // Adds one entry per halving while the smaller side exceeds 64: a smaller side of 512
            // gives 100, 50 and 25 %. A side of 64 or less leaves the list empty, replacing the
            // designer's fixed entries.
            double zoom = 100;
            int size = Math.Min(bounds.Width, bounds.Height);
            m_zoomCombo.Items.Clear();
            while (size > 64)
            {
                m_zoomCombo.Items.Add($"{zoom:G5} %");
                size /= 2;
                zoom /= 2;
            }

            SetSelectedChannels(m_operation?.Channels);

            m_scope.BeginUpdate();
            m_scope.Items.Clear();
            m_scope.Items.AddRange(scopeDescriptors);
            // Raises OnScopeSelectedIndexChanged, which returns because the callers have
            // m_isUpdatingSettings set.
            m_scope.SelectedIndex = index;
            m_scope.EndUpdate();
        }

        //this is for the ToolStripMenuItem
        private ToolStripMenuItem m_remapChannels;

        /// <summary>
        /// Adds the shared remap item; OnContextMenuOpening enables it only when the settings are
        /// editable and the experiment has channels to remap.
        /// </summary>
        public void InitContextMenu(ToolStripItemCollection menuItems)
        {
            menuItems.Add(m_remapChannels);
        }
        public void OnContextMenuOpening(bool settingsEditable)
        {
            m_remapChannels.Enabled = settingsEditable && PipelineUpgradeHelper.HasChannelsToRemap(m_experiment);
        }

        /// <summary>
        /// Stores the crop check state on the operation; skipped when no operation is set.
        /// </summary>
        private void On_cropInputData_CheckedChanged(object sender, EventArgs e)
        {
            if (m_operation == null || m_isUpdatingSettings)
                return;

            m_isUpdatingSettings = true;
            m_operation.CropToBounds = m_cropInputData.Checked;
            m_isUpdatingSettings = false;
        }
    }

    internal partial class SelectionSettingsControl
    {
        /// <summary>
        /// Workaround to handle the keyboard navigation issue
        /// Pressing down or up, changes the selected item without displaying the dropdown. 
        /// Detailed description in StackOverflow: https://stackoverflow.com/questions/12305080/disable-keyboard-scolling-for-combobox-in-winforms 
        /// </summary>
        private void OnComboBoxHandleCreated(object sender, EventArgs e)
        {
            // wParam 1 turns the extended interface on; this message does not use lParam.
            SendMessageInt(((ComboBox)sender).Handle, CB_SETEXTENDEDUI, 1, 0);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the component container, which owns the tooltip, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out an eight-row, three-column table: labels in a 93-pixel column 0, inputs
        /// spanning columns 1 and 2, Include Z in column 2 of the scaling row, and the crop box
        /// across the last row. It also wires the handlers this class relies on: TextChanged for
        /// live edits, Leave or LostFocus for normalization, and DropDown and DrawItem for the
        /// presets.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_boundsLabel = new System.Windows.Forms.Label();
            this.m_planesLabel = new System.Windows.Forms.Label();
            this.m_framesLabel = new System.Windows.Forms.Label();
            this.m_channelsLabel = new System.Windows.Forms.Label();
            this.m_tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_cropInputData = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_scalingLabel = new System.Windows.Forms.Label();
            this.m_modeCombobox = new BrowserControls.ComboBoxLight();
            this.m_bounds = new BrowserControls.ComboBoxLight();
            this.m_planes = new BrowserControls.ComboBoxLight();
            this.m_frames = new BrowserControls.ComboBoxLight();
            this.m_scopeLabel = new System.Windows.Forms.Label();
            this.m_scope = new BrowserControls.ComboBoxLight();
            this.m_channels = new ChannelSelectionControl();
            this.m_zoomCombo = new BrowserControls.ComboBoxLight();
            this.m_includeZ = new System.Windows.Forms.CheckBox();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_tableLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_boundsLabel
            // 
            this.m_boundsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_boundsLabel.AutoSize = true;
            this.m_boundsLabel.Location = new System.Drawing.Point(8, 38);
            this.m_boundsLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.m_boundsLabel.Name = "m_boundsLabel";
            this.m_boundsLabel.Size = new System.Drawing.Size(50, 15);
            this.m_boundsLabel.TabIndex = 1;
            this.m_boundsLabel.Text = "Bounds:";
            this.m_toolTip.SetToolTip(this.m_boundsLabel, "Specify a rectangular region of a plane as follows: X and Y of the top left corner, width, height");
            // 
            // m_planesLabel
            // 
            this.m_planesLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_planesLabel.AutoSize = true;
            this.m_planesLabel.Location = new System.Drawing.Point(8, 72);
            this.m_planesLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.m_planesLabel.Name = "m_planesLabel";
            this.m_planesLabel.Size = new System.Drawing.Size(44, 15);
            this.m_planesLabel.TabIndex = 14;
            this.m_planesLabel.Text = "Planes:";
            this.m_toolTip.SetToolTip(this.m_planesLabel, "Specify the planes to use in the analysis. \r\nThis can be a single plane or a range \"10-20\". ");
            // 
            // m_framesLabel
            // 
            this.m_framesLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_framesLabel.AutoSize = true;
            this.m_framesLabel.Location = new System.Drawing.Point(8, 106);
            this.m_framesLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.m_framesLabel.Name = "m_framesLabel";
            this.m_framesLabel.Size = new System.Drawing.Size(72, 15);
            this.m_framesLabel.TabIndex = 15;
            this.m_framesLabel.Text = "Time points:";
            this.m_toolTip.SetToolTip(this.m_framesLabel, "Specify the time points to use in the analysis.\r\nThis can be a single time point or a range \"10-20\". \r\n");
            // 
            // m_channelsLabel
            // 
            this.m_channelsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_channelsLabel.AutoSize = true;
            this.m_channelsLabel.Location = new System.Drawing.Point(8, 173);
            this.m_channelsLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.m_channelsLabel.Name = "m_channelsLabel";
            this.m_channelsLabel.Size = new System.Drawing.Size(59, 15);
            this.m_channelsLabel.TabIndex = 18;
            this.m_channelsLabel.Text = "Channels:";
            this.m_toolTip.SetToolTip(this.m_channelsLabel, "Select the amount of channels to use in the analysis. ");
            // 
            // m_tableLayout
            // 
            this.m_tableLayout.AutoSize = true;
            this.m_tableLayout.ColumnCount = 3;
            this.m_tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 93F));
            this.m_tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayout.Controls.Add(this.m_cropInputData, 0, 7);
            this.m_tableLayout.Controls.Add(this.label2, 0, 0);
            this.m_tableLayout.Controls.Add(this.m_scalingLabel, 0, 6);
            this.m_tableLayout.Controls.Add(this.m_modeCombobox, 1, 0);
            this.m_tableLayout.Controls.Add(this.m_boundsLabel, 0, 1);
            this.m_tableLayout.Controls.Add(this.m_bounds, 1, 1);
            this.m_tableLayout.Controls.Add(this.m_planesLabel, 0, 2);
            this.m_tableLayout.Controls.Add(this.m_planes, 1, 2);
            this.m_tableLayout.Controls.Add(this.m_framesLabel, 0, 3);
            this.m_tableLayout.Controls.Add(this.m_frames, 1, 3);
            this.m_tableLayout.Controls.Add(this.m_scopeLabel, 0, 4);
            this.m_tableLayout.Controls.Add(this.m_scope, 1, 4);
            this.m_tableLayout.Controls.Add(this.m_channelsLabel, 0, 5);
            this.m_tableLayout.Controls.Add(this.m_channels, 1, 5);
            this.m_tableLayout.Controls.Add(this.m_zoomCombo, 1, 6);
            this.m_tableLayout.Controls.Add(this.m_includeZ, 2, 6);
            this.m_tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tableLayout.Location = new System.Drawing.Point(0, 0);
            this.m_tableLayout.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_tableLayout.Name = "m_tableLayout";
            this.m_tableLayout.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.m_tableLayout.RowCount = 8;
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_tableLayout.Size = new System.Drawing.Size(542, 260);
            this.m_tableLayout.TabIndex = 1;
            // 
            // m_cropInputData
            // 
            this.m_cropInputData.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_cropInputData.AutoSize = true;
            this.m_tableLayout.SetColumnSpan(this.m_cropInputData, 3);
            this.m_cropInputData.Location = new System.Drawing.Point(12, 236);
            this.m_cropInputData.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_cropInputData.Name = "m_cropInputData";
            this.m_cropInputData.Size = new System.Drawing.Size(109, 19);
            this.m_cropInputData.TabIndex = 24;
            this.m_cropInputData.Text = "Crop input data";
            this.m_toolTip.SetToolTip(this.m_cropInputData, "Restricts the data used for calculation to the cropped section.\r\nIf not selected, the entire image set is used for calculation.");
            this.m_cropInputData.UseVisualStyleBackColor = true;
            this.m_cropInputData.CheckedChanged += new System.EventHandler(this.On_cropInputData_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 7);
            this.label2.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 15);
            this.label2.TabIndex = 23;
            this.label2.Text = "ROI:";
            this.m_toolTip.SetToolTip(this.label2, "Select the region of interest to be analyzed. \"Current view\" uses the\r\nvisible 2D region of the currently selected plane as Input ROI.");
            // 
            // m_scalingLabel
            // 
            this.m_scalingLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_scalingLabel.AutoSize = true;
            this.m_scalingLabel.Location = new System.Drawing.Point(8, 207);
            this.m_scalingLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.m_scalingLabel.Name = "m_scalingLabel";
            this.m_scalingLabel.Size = new System.Drawing.Size(48, 15);
            this.m_scalingLabel.TabIndex = 20;
            this.m_scalingLabel.Text = "Scaling:";
            this.m_toolTip.SetToolTip(this.m_scalingLabel, "Choose whether the analysis uses the native data resolution, 100%, or a scaled down version. ");
            // 
            // m_modeCombobox
            // 
            this.m_modeCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayout.SetColumnSpan(this.m_modeCombobox, 2);
            this.m_modeCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_modeCombobox.FormattingEnabled = true;
            this.m_modeCombobox.Location = new System.Drawing.Point(105, 3);
            this.m_modeCombobox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_modeCombobox.Name = "m_modeCombobox";
            this.m_modeCombobox.Size = new System.Drawing.Size(425, 23);
            this.m_modeCombobox.TabIndex = 0;
            this.m_toolTip.SetToolTip(this.m_modeCombobox, "Select the region of interest to be analyzed. \"Current view\" uses the\r\nvisible 2D region of the currently selected plane as Input ROI.");
            this.m_modeCombobox.SelectedIndexChanged += new System.EventHandler(this.OnSelectionModeChanged);
            // 
            // m_bounds
            // 
            this.m_bounds.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayout.SetColumnSpan(this.m_bounds, 2);
            this.m_bounds.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_bounds.Location = new System.Drawing.Point(105, 34);
            this.m_bounds.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_bounds.Name = "m_bounds";
            this.m_bounds.Size = new System.Drawing.Size(425, 24);
            this.m_bounds.TabIndex = 5;
            this.m_toolTip.SetToolTip(this.m_bounds, "Specify a rectangular region of a plane as follows: X and Y of the top left corner, width, height");
            this.m_bounds.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawPresetItem);
            this.m_bounds.DropDown += new System.EventHandler(this.OnPresetDropDownOpen);
            this.m_bounds.TextChanged += new System.EventHandler(this.OnBoundsEdited);
            this.m_bounds.LostFocus += new System.EventHandler(this.OnBoundsExit);
            // 
            // m_planes
            // 
            this.m_planes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayout.SetColumnSpan(this.m_planes, 2);
            this.m_planes.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_planes.Location = new System.Drawing.Point(105, 68);
            this.m_planes.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_planes.Name = "m_planes";
            this.m_planes.Size = new System.Drawing.Size(425, 24);
            this.m_planes.TabIndex = 16;
            this.m_toolTip.SetToolTip(this.m_planes, "Specify the planes to use in the analysis.\r\nThis can be a single plane or a range \"10-20\". \r\n");
            this.m_planes.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawPresetItem);
            this.m_planes.DropDown += new System.EventHandler(this.OnPresetDropDownOpen);
            this.m_planes.Leave += new System.EventHandler(this.OnPlanesLeft);
            this.m_planes.TextChanged += new System.EventHandler(this.OnPlanesEdited);
            // 
            // m_frames
            // 
            this.m_frames.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayout.SetColumnSpan(this.m_frames, 2);
            this.m_frames.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_frames.Location = new System.Drawing.Point(105, 102);
            this.m_frames.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_frames.Name = "m_frames";
            this.m_frames.Size = new System.Drawing.Size(425, 24);
            this.m_frames.TabIndex = 17;
            this.m_toolTip.SetToolTip(this.m_frames, "Specify the time points to use in the analysis.\r\nThis can be a single time point or a range \"10-20\". ");
            this.m_frames.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawPresetItem);
            this.m_frames.DropDown += new System.EventHandler(this.OnPresetDropDownOpen);
            this.m_frames.Leave += new System.EventHandler(this.OnFramesLeft);
            this.m_frames.TextChanged += new System.EventHandler(this.OnFramesEdited);
            // 
            // m_scopeLabel
            // 
            this.m_scopeLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_scopeLabel.AutoSize = true;
            this.m_scopeLabel.Location = new System.Drawing.Point(8, 140);
            this.m_scopeLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.m_scopeLabel.Name = "m_scopeLabel";
            this.m_scopeLabel.Size = new System.Drawing.Size(61, 15);
            this.m_scopeLabel.TabIndex = 15;
            this.m_scopeLabel.Text = "Image set:";
            this.m_toolTip.SetToolTip(this.m_scopeLabel, "Select the image set to use in the analysis. ");
            // 
            // m_scope
            // 
            this.m_scope.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayout.SetColumnSpan(this.m_scope, 2);
            this.m_scope.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_scope.FormattingEnabled = true;
            this.m_scope.Location = new System.Drawing.Point(105, 136);
            this.m_scope.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_scope.Name = "m_scope";
            this.m_scope.Size = new System.Drawing.Size(425, 23);
            this.m_scope.TabIndex = 19;
            this.m_toolTip.SetToolTip(this.m_scope, "Select the image set to use in the analysis. ");
            this.m_scope.SelectedIndexChanged += new System.EventHandler(this.OnScopeSelectedIndexChanged);
            this.m_scope.LostFocus += new System.EventHandler(this.OnZoomExit);
            // 
            // m_channels
            // 
            this.m_channels.AllowMultiSelection = true;
            this.m_channels.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayout.SetColumnSpan(this.m_channels, 2);
            this.m_channels.CompactMode = false;
            this.m_channels.GradientImageSource = null;
            this.m_channels.Location = new System.Drawing.Point(105, 169);
            this.m_channels.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_channels.Name = "m_channels";
            this.m_channels.Remapping = ChannelSelectionControl.RemappingMode.None;
            this.m_channels.ShowSelectAll = false;
            this.m_channels.Size = new System.Drawing.Size(425, 24);
            this.m_channels.TabIndex = 19;
            this.m_channels.Text = "Select...";
            this.m_toolTip.SetToolTip(this.m_channels, "Select the amount of channels to use in the analysis. ");
            // 
            // m_zoomCombo
            // 
            this.m_zoomCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_zoomCombo.Items.AddRange(new object[] {
            "100 %",
            "50 %",
            "25 %",
            "10 %",
            "5 %"});
            this.m_zoomCombo.Location = new System.Drawing.Point(105, 203);
            this.m_zoomCombo.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_zoomCombo.Name = "m_zoomCombo";
            this.m_zoomCombo.Size = new System.Drawing.Size(342, 23);
            this.m_zoomCombo.TabIndex = 21;
            this.m_toolTip.SetToolTip(this.m_zoomCombo, "Choose whether the analysis uses the native data resolution, 100%, or a scaled down version. ");
            this.m_zoomCombo.TextChanged += new System.EventHandler(this.OnZoomEdited);
            // 
            // m_includeZ
            // 
            this.m_includeZ.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_includeZ.AutoSize = true;
            this.m_includeZ.Location = new System.Drawing.Point(455, 205);
            this.m_includeZ.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_includeZ.Name = "m_includeZ";
            this.m_includeZ.Size = new System.Drawing.Size(75, 19);
            this.m_includeZ.TabIndex = 22;
            this.m_includeZ.Text = "Include Z";
            this.m_toolTip.SetToolTip(this.m_includeZ, "Uncheck to apply the scaling only to the X and Y dimension, but not the Z dimension, of the image set. \r\n");
            this.m_includeZ.UseVisualStyleBackColor = true;
            this.m_includeZ.CheckedChanged += new System.EventHandler(this.OnRestrictZoomEdit);
            // 
            // SelectionSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_tableLayout);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "SelectionSettingsControl";
            this.Size = new System.Drawing.Size(542, 260);
            this.m_tableLayout.ResumeLayout(false);
            this.m_tableLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label m_boundsLabel;
        private System.Windows.Forms.Label m_planesLabel;
        private System.Windows.Forms.Label m_framesLabel;
        private System.Windows.Forms.Label m_channelsLabel;
        private System.Windows.Forms.TableLayoutPanel m_tableLayout;
        private System.Windows.Forms.Label m_scalingLabel;
        private BrowserControls.ComboBoxLight m_modeCombobox;
        /// <summary>
        /// Editable, owner-drawn combos that take typed text and list PresetItem presets.
        /// </summary>
        private BrowserControls.ComboBoxLight m_bounds;
        private BrowserControls.ComboBoxLight m_planes;
        private BrowserControls.ComboBoxLight m_frames;
        private System.Windows.Forms.Label m_scopeLabel;
        private BrowserControls.ComboBoxLight m_scope;
        private ChannelSelectionControl m_channels;
        private BrowserControls.ComboBoxLight m_zoomCombo;
        private System.Windows.Forms.CheckBox m_includeZ;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox m_cropInputData;
        private System.Windows.Forms.ToolTip m_toolTip;
    }
}
