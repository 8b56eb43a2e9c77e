/*
 * Turns four rows of range controls (horizontal, vertical, projection and fixed) into projection
 * settings for the image axes X, Y, Z and T, and starts a ProjectionCalculatorJob from them.
 * Slider edits, the min/max choice, the direction menu and rectangles selected on the canvas all
 * lead to DoAutoUpdate. DoAutoUpdate runs an update only when the auto-update box is checked and
 * m_suspendAutoUpdate is false. Handlers that change several values set that flag around their
 * changes, so range events raised along the way do not each start a job. Which row shows which
 * axis is held in m_controlGroupX to m_controlGroupT, aliases of the four row groups that the
 * direction menu reassigns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using static calnera.Browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using BrowserControls;
using projection.viewer;

namespace projection
{
    internal partial class ProjectionSettingsControl : UserControl
    {
        /// <summary>
        /// Wires the four row groups to their label, slider and text boxes, and starts with the X-Y
        /// over Z mapping. Every group's RangeChanged goes to one handler that only requests an
        /// auto update.
        /// </summary>
        public ProjectionSettingsControl()
        {
            // Cleared first, so range events raised while the groups are being built are not
            // blocked by this flag.
            m_suspendAutoUpdate = false;

            InitializeComponent();

            // Small icons for the direction menu items; the direction button itself gets the
            // larger variants in handleDirectionSelected.
            m_XYoverZ.Image = Resources.SmallXYoverZ;
            m_XZoverY.Image = Resources.SmallXZoverY;
            m_YZoverX.Image = Resources.SmallYZoverX;
            m_XYoverT.Image = Resources.SmallXYoverT;
            m_XZoverT.Image = Resources.SmallXZoverT;
            m_YZoverT.Image = Resources.SmallYZoverT;

            Image resetImage = Resources.ResetSlider;
            m_resetHorizontalButton.Image = resetImage;
            m_resetProjectionButton.Image = resetImage;
            m_resetVerticalButton.Image = resetImage;

            m_canvasInteractor = new CanvasInteractor();
            m_canvasInteractor.SelectionChanged += handleInteractiveRegionChanged;
            m_controlGroupHorizontal = new RangeControlGroup(m_horizontal, m_horizontalSlider, m_horizontalLeftValue, m_horizontalRightValue);
            m_controlGroupVertical = new RangeControlGroup(m_vertical, m_verticalSlider, m_verticalLeftValue, m_verticalRightValue);
            m_controlGroupProjection = new RangeControlGroup(m_projection, m_projectionSlider, m_projectionLeftValue, m_projectionRightValue);
            // The fixed row gets a single value box instead of a left and right pair, because it
            // holds one position.
            m_controlGroupFixed = new RangeControlGroup(m_fixed, m_fixedSlider, m_fixedValue);

            EventHandler eventHandler = handleRangeChanged;
            m_controlGroupHorizontal.RangeChanged += eventHandler;
            m_controlGroupVertical.RangeChanged += eventHandler;
            m_controlGroupProjection.RangeChanged += eventHandler;
            m_controlGroupFixed.RangeChanged += eventHandler;

            // Default mapping, matching XY over Z: X horizontal, Y vertical, Z projected, T fixed.
            m_controlGroupX = m_controlGroupHorizontal;
            m_controlGroupY = m_controlGroupVertical;
            m_controlGroupZ = m_controlGroupProjection;
            m_controlGroupT = m_controlGroupFixed;

            // If this click reaches handleDirectionSelected, that handler skips its body because
            // m_model and m_canvas are still null, so the mapping set above is what holds.
            m_XYoverZ.PerformClick();

            // Index 0 is "Maximum"; index 1 ("Minimum") is what switches UseMinimumProjection on
            // in the handlers below.
            m_minMaxComboBox.SelectedIndex = 0;

            m_lastScope = null;
            // With no model yet this only leaves the panel as it is; the Model setter runs the
            // same path once a model arrives.
            handleFrameChangedCore();
        }

        /// <summary>
        /// Scope and Frame changes rebuild the slider limits through handleFrameChangedCore, which
        /// ends in an auto update itself. Every other change only requests an auto update. Both are
        /// handed to calnera.BrowserUI.RunUI rather than run directly.
        /// </summary>
        internal void handleProjectionModelChanged(ProjectionModelChanges changes)
        {
            switch (changes)
            {
                case ProjectionModelChanges.Scope:
                case ProjectionModelChanges.Frame:
                    calnera.BrowserUI.RunUI(handleFrameChangedCore);
                    break;
                default:
                    calnera.BrowserUI.RunUI(DoAutoUpdate);
                    break;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Drops any leftover canvas selection before recomputing, so an old rectangle is not
        /// applied to the fresh preview.
        /// </summary>
        internal void Activated()
        {
            m_canvasInteractor?.Clear();
            DoAutoUpdate();
        }

        internal Canvas Canvas
        {
            get { return m_canvas; }
            set
            {
                m_canvas = value;
                // The interactor gets the same canvas, so the selections it reports are measured
                // on the surface this control clears and reads ScaledBounds from.
                m_canvasInteractor.Canvas = value;
                GC.KeepAlive(this);
            }
        }

        internal ProjectionViewerModel Model
        {
            get { return m_model; }
            set
            {
                m_model = value;

                // Forgetting the last scope makes handleFrameChangedCore treat the scope as new,
                // even if it is the same object. It then resets X, Y and Z to their full ranges
                // and recomputes the 4D visibility.
                m_lastScope = null;
                handleProjectionModelChanged(ProjectionModelChanges.Scope);
            }
        }

        /// <summary>
        /// True when the projection slider is in single mode, that is one position along the
        /// projected axis instead of a range.
        /// </summary>
        internal bool OrthoSliceMode
        {
            get
            {
                var orthoMode = m_controlGroupProjection.Slider.Type == SliderControl.SliderType.Single;
                GC.KeepAlive(this);
                return orthoMode;
            }
            set
            {
                // Acts only on a real change. In single mode there is no right value to edit, no
                // range to reset and nothing to pick a maximum or minimum from.
                if (OrthoSliceMode != value)
                {
                    m_controlGroupProjection.SingleMode = value;

                    m_projectionRightValue.Enabled = (value == false);
                    m_resetProjectionButton.Enabled = (value == false);
                    m_minMaxComboBox.Visible = !value;
                    GC.KeepAlive(this);
                }
            }
        }

        private void disposeComponents()
        {
            components?.Dispose();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Only runs with both a canvas and a document. Builds a reduced-resolution info from the
        /// current sliders, cancels jobs already queued for the same target storage, and schedules
        /// a new one.
        /// </summary>
        private void handleUpdateClicked(System.Object sender, EventArgs e)
        {
            if ((m_canvas != null) && (m_model?.getDocument() != null))
            {
                ProjectionInfo info = CreateInfo();
                info.FullResolution = false;

                JobManager.cancelFamily(info.TargetStorage);
                // Remembers the ranges this preview covers; handleInteractiveRegionChanged maps
                // canvas pixels back to image coordinates through these values.
                m_lastRangeH = m_controlGroupHorizontal.RangeValue;
                m_lastRangeV = m_controlGroupVertical.RangeValue;

                // With auto update off, the canvas and selection are cleared before the new job.
                // With auto update on, they are left as they are.
                if (m_autoUpdate.Checked == false)
                {
                    m_canvas.Clear();
                    m_canvasInteractor?.Clear();
                }

                ProjectionCalculatorJob job = new(info);
                calnera.Browser.JobManager.schedule(job, JobSchedulingFlags.None);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Suspends auto update while the model info is touched, then requests a single update.
        /// CreateInfo reads the combo box again, so the job always uses the current selection.
        /// </summary>
        private void handleMinMaxProjectionModeChanged(System.Object sender, EventArgs e)
        {
            ProjectionViewerModel viewerModel = m_model;
            if (viewerModel != null)
            {
                m_suspendAutoUpdate = true;
                ProjectionInfo info = viewerModel.Info;
                info.UseMinimumProjection = (m_minMaxComboBox.SelectedIndex == 1);
                m_suspendAutoUpdate = false;

                DoAutoUpdate();
            }
        }
        private void handleRangeChanged(System.Object sender, EventArgs e)
        {
            DoAutoUpdate();
        }
        /// <summary>
        /// Any sender other than the horizontal or vertical reset button resets the projection row.
        /// </summary>
        private void handleResetButtonClick(System.Object sender, EventArgs e)
        {
            if(sender ==  m_resetHorizontalButton )
            {
                m_controlGroupHorizontal.SetMaxRange();
            }
            else if(sender ==  m_resetVerticalButton)
            {
                m_controlGroupVertical.SetMaxRange();
            }
            else
            {
                m_controlGroupProjection.SetMaxRange();
            }
            GC.KeepAlive(this);
        }
        private void handleDirectionButtonClick(System.Object sender, EventArgs e)
        {
            Button button = m_directionButton;
            // Opens the direction menu directly below the button, offset by the button's height.
            m_directionContextmenu.Show(button, 0, m_directionButton.Height);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Moves each axis's values to the row that now shows it. The values are read by axis
        /// before the aliases are reassigned and written back by axis afterwards. Example: from XY
        /// over Z to YZ over X, the X range leaves the horizontal row and lands on the projection
        /// row.
        /// </summary>
        private void handleDirectionSelected(System.Object sender, EventArgs e)
        {
            ProjectionViewerModel viewerModel = m_model;
            if ((viewerModel != null) && (m_canvas != null))
            {
                m_suspendAutoUpdate = true;

                ProjectionInfo info = viewerModel.Info;

                // Must be taken before the branches below change what m_controlGroupX to
                // m_controlGroupT point to.
                RangeControlGroupValues groupX = m_controlGroupX.Values;
                RangeControlGroupValues groupY = m_controlGroupY.Values;
                RangeControlGroupValues groupZ = m_controlGroupZ.Values;
                RangeControlGroupValues groupT = m_controlGroupT.Values;

                if (sender == m_YZoverX)
                {
                    m_directionButton.Image = Resources.YZoverX;
                    info.ProjectionAxis = ProjectionAxis.YZoverX;

                    m_controlGroupX = m_controlGroupProjection;
                    m_controlGroupY = m_controlGroupHorizontal;
                    m_controlGroupZ = m_controlGroupVertical;
                    m_controlGroupT = m_controlGroupFixed;
                }
                if (sender == m_XZoverY)
                {
                    m_directionButton.Image = Resources.XZoverY;
                    info.ProjectionAxis = ProjectionAxis.XZoverY;

                    m_controlGroupX = m_controlGroupHorizontal;
                    m_controlGroupY = m_controlGroupProjection;
                    m_controlGroupZ = m_controlGroupVertical;
                    m_controlGroupT = m_controlGroupFixed;
                }
                if (sender == m_XYoverZ)
                {
                    m_directionButton.Image = Resources.XYoverZ;
                    info.ProjectionAxis = ProjectionAxis.XYoverZ;

                    m_controlGroupX = m_controlGroupHorizontal;
                    m_controlGroupY = m_controlGroupVertical;
                    m_controlGroupZ = m_controlGroupProjection;
                    m_controlGroupT = m_controlGroupFixed;
                }
                // In the T projections, the projection row holds T and the Z or other remaining
                // axis moves to the single-value fixed row.
                if (sender == m_XYoverT)
                {
                    m_directionButton.Image = Resources.XYoverT;
                    info.ProjectionAxis = ProjectionAxis.XYoverT;

                    m_controlGroupX = m_controlGroupHorizontal;
                    m_controlGroupY = m_controlGroupVertical;
                    m_controlGroupT = m_controlGroupProjection;
                    m_controlGroupZ = m_controlGroupFixed;
                }
                if (sender == m_XZoverT)
                {
                    m_directionButton.Image = Resources.XZoverT;
                    info.ProjectionAxis = ProjectionAxis.XZoverT;

                    m_controlGroupX = m_controlGroupHorizontal;
                    m_controlGroupZ = m_controlGroupVertical;
                    m_controlGroupT = m_controlGroupProjection;
                    m_controlGroupY = m_controlGroupFixed;
                }
                if (sender == m_YZoverT)
                {
                    m_directionButton.Image = Resources.YZoverT;
                    info.ProjectionAxis = ProjectionAxis.YZoverT;

                    m_controlGroupY = m_controlGroupHorizontal;
                    m_controlGroupZ = m_controlGroupVertical;
                    m_controlGroupT = m_controlGroupProjection;
                    m_controlGroupX = m_controlGroupFixed;
                }

                // Relabels the rows so each shows the axis it now holds.
                m_controlGroupX.Label.Text = "X";
                m_controlGroupY.Label.Text = "Y";
                m_controlGroupZ.Label.Text = "Z";
                m_controlGroupT.Label.Text = "T";

                m_controlGroupX.Values = groupX;
                m_controlGroupY.Values = groupY;
                m_controlGroupZ.Values = groupZ;
                m_controlGroupT.Values = groupT;

                m_model.Info = info;

                // The previous image and selection belong to the old direction, so both are
                // dropped before the update.
                m_canvas.Clear();
                m_canvasInteractor?.Clear();

                m_suspendAutoUpdate = false;
                DoAutoUpdate();
            }
        }
        /// <summary>
        /// Sets each axis's slider limits from the current scope. X and Y become inclusive pixel
        /// bounds, for example Left 0 and width 512 give 0 to 511. Z and T count from 1, so SizeZ
        /// 30 gives 1 to 30. The panel is disabled when there is no document or scope.
        /// </summary>
        private void handleFrameChangedCore()
        {
            ProjectionViewerModel viewerModel = m_model;
            if (viewerModel != null)
            {
                IImage5D scope = viewerModel.getScope();

                if ((m_model.getDocument() != null) && (scope != null))
                {
                    m_settingsPanel.Enabled = true;
                    m_suspendAutoUpdate = true;

                    var info = m_model.Info;

                    Rectangle bounds = scope.Bounds.Bounds2D;
                    int minX = bounds.Left;
                    int maxX = bounds.Right - 1;
                    m_controlGroupX.setMinMax(minX, maxX);

                    int minY = bounds.Top;
                    int maxY = bounds.Bottom - 1;
                    m_controlGroupY.setMinMax(minY, maxY);

                    int minZ = 1;
                    int maxZ = scope.Bounds.SizeZ;
                    m_controlGroupZ.setMinMax(minZ, maxZ);

                    int minT = 1;
                    int maxT = scope.Bounds.SizeT;
                    m_controlGroupT.setMinMax(minT, maxT);

                    // If the T slider is set as the fixed axis, it takes the T position of the projection info.
                    if (m_controlGroupFixed == m_controlGroupT)
                    {
                        Range rangeT = info.RangeT;
                        m_controlGroupT.SetValue(rangeT.Start);
                    }

                    // A reference comparison, so only a different scope object resets the X, Y and
                    // Z ranges; T keeps its value. The 4D menu items and fixed row appear only
                    // when SizeT is above 1.
                    if (scope != m_lastScope)
                    {
                        m_controlGroupX.SetMaxRange();
                        m_controlGroupY.SetMaxRange();
                        m_controlGroupZ.SetMaxRange();
                        bool has4D = scope.Bounds.SizeT > 1;
                        m_category4D.Visible = has4D;
                        m_XYoverT.Visible = has4D;
                        m_XZoverT.Visible = has4D;
                        m_YZoverT.Visible = has4D;
                        m_fixedLabel.Visible = has4D;
                        m_fixed.Visible = has4D;
                        m_fixedValue.Visible = has4D;
                        m_fixedSlider.Visible = has4D;
                        m_lastScope = scope;
                    }

                    m_suspendAutoUpdate = false;
                    DoAutoUpdate();
                }
                else
                {
                    m_settingsPanel.Enabled = false;
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Converts a rectangle selected on the canvas into new horizontal and vertical ranges,
        /// scaled by the ranges of the last preview. Example: last horizontal range 100 to 300 with
        /// ScaledBounds left 10 and width 400 gives scale 0.5. A selection from 110 to 310 then
        /// yields 150 to 250.
        /// </summary>
        private void handleInteractiveRegionChanged(System.Object sender, EventArgs e)
        {
            Canvas canvas = m_canvas;
            if (canvas != null)
            {
                Rectangle bounds = canvas.ScaledBounds;
                Rectangle selectedRegion = m_canvasInteractor.Selection;

                // A selection with zero width or height is ignored, which also keeps a bare click
                // from collapsing the ranges.
                if (selectedRegion.Width != 0 && selectedRegion.Height != 0)
                {
                    // Both ranges are set under suspension so their RangeChanged events lead to
                    // one update at the end, not two.
                    m_suspendAutoUpdate = true;
                    int oldRangeHWidth = m_lastRangeH.End - m_lastRangeH.Start;
                    double scaleH = (double)oldRangeHWidth / bounds.Width;

                    Range rangeX;
                    int xStart = (int)Math.Round((selectedRegion.Left - bounds.Left) * scaleH);
                    rangeX.Start = m_lastRangeH.Start + xStart;
                    int xEnd = (int)Math.Round((selectedRegion.Right - bounds.Left) * scaleH);
                    rangeX.End = m_lastRangeH.Start + xEnd;
                    // Writes to the physical horizontal row, whichever axis the current direction
                    // has placed there.
                    m_controlGroupHorizontal.RangeValue = rangeX;

                    int oldRangeVHeight = m_lastRangeV.End - m_lastRangeV.Start;
                    double scaleV = (double)oldRangeVHeight / bounds.Height;

                    Range rangeY;
                    int yStart = (int)Math.Round((selectedRegion.Top - bounds.Top) * scaleV);
                    rangeY.Start = m_lastRangeV.Start + yStart;
                    int yEnd = (int)Math.Round((selectedRegion.Bottom - bounds.Top) * scaleV);
                    rangeY.End = m_lastRangeV.Start + yEnd;
                    m_controlGroupVertical.RangeValue = rangeY;
                    m_suspendAutoUpdate = false;

                    DoAutoUpdate();
                }
                else
                {
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Starts from the model's info and overwrites channels, preview size, the four ranges and
        /// the min/max choice, each range read through the axis aliases. Returns
        /// default(ProjectionInfo) when the model, canvas, document or scope is missing.
        /// </summary>
        private ProjectionInfo CreateInfo()
        {
            ProjectionViewerModel viewerModel = m_model;

            if ((viewerModel != null) && (m_canvas != null) && (viewerModel.getDocument() != null) && (m_model.getScope() != null))
            {
                ProjectionInfo info = m_model.Info;

                info.SourceChannels = m_model.getVisibleChannels();
                info.PreviewSize = m_canvas.ClientSize;
                info.RangeX = m_controlGroupX.RangeValue;
                info.RangeY = m_controlGroupY.RangeValue;
                info.RangeZ = m_controlGroupZ.RangeValue;
                info.RangeT = m_controlGroupT.RangeValue;
                info.UseMinimumProjection = (m_minMaxComboBox.SelectedIndex == 1);                
                GC.KeepAlive(this);
                return info;
            }
            GC.KeepAlive(this);
            return default(ProjectionInfo);
        }

        /// <summary>
        /// The single gate for automatic recomputation; every handler in this control goes through
        /// it instead of calling handleUpdateClicked directly.
        /// </summary>
        private void DoAutoUpdate()
        {
            if ((m_suspendAutoUpdate == false) && (m_autoUpdate.Checked))
            {
                handleUpdateClicked(null, null);
            }
        }

        /// <summary>
        /// Finds which row group owns a given control by asking the horizontal, vertical,
        /// projection and fixed groups in turn. Returns null if none contains it.
        /// </summary>
        private RangeControlGroup getRangeControlGroup(object control)
        {
            if (m_controlGroupHorizontal.Contains(control))
            {
                GC.KeepAlive(this);
                return m_controlGroupHorizontal;
            }
            if (m_controlGroupVertical.Contains(control))
            {
                GC.KeepAlive(this);
                return m_controlGroupVertical;
            }
            if (m_controlGroupProjection.Contains(control))
            {
                GC.KeepAlive(this);
                return m_controlGroupProjection;
            }
            if (m_controlGroupFixed.Contains(control))
            {
                GC.KeepAlive(this);
                return m_controlGroupFixed;
            }
            return null;
        }

        #region class ProjectionSettingsControl
        /// <summary>
        /// Set while several values change together, so DoAutoUpdate ignores the range events
        /// raised in between.
        /// </summary>
        private bool m_suspendAutoUpdate;
        private Canvas m_canvas;
        private CanvasInteractor m_canvasInteractor;
        private ProjectionViewerModel m_model;
        /// <summary>
        /// The scope last used to reset ranges and 4D visibility; compared by reference in
        /// handleFrameChangedCore.
        /// </summary>
        private IImage5D m_lastScope;
        /// <summary>
        /// Horizontal range covered by the last scheduled preview, the basis for mapping canvas
        /// selections.
        /// </summary>
        private Range m_lastRangeH;
        private SafeComboBox m_minMaxComboBox;
        private Button m_resetHorizontalButton;
        private Button m_resetVerticalButton;
        private Button m_resetProjectionButton;
        private Panel panel1;
        private Range m_lastRangeV;
        /// <summary>
        /// Axis aliases; each one points to one of the four physical row groups declared below and
        /// is reassigned by handleDirectionSelected.
        /// </summary>
        private RangeControlGroup m_controlGroupX;
        private RangeControlGroup m_controlGroupY;
        private RangeControlGroup m_controlGroupZ;
        private RangeControlGroup m_controlGroupT;
        /// <summary>
        /// The physical rows, fixed for the control's lifetime; the axis aliases above point to
        /// these.
        /// </summary>
        private RangeControlGroup m_controlGroupHorizontal;
        private RangeControlGroup m_controlGroupVertical;
        private RangeControlGroup m_controlGroupProjection;
        private RangeControlGroup m_controlGroupFixed;
        private Label m_horizontal;
        private TextBox m_horizontalLeftValue;
        private TextBox m_horizontalRightValue;
        private SliderControl m_horizontalSlider;
        private Label m_vertical;
        private TextBox m_verticalLeftValue;
        private TextBox m_verticalRightValue;
        private SliderControl m_verticalSlider;
        private Label m_projection;
        private TextBox m_projectionLeftValue;
        private TextBox m_projectionRightValue;
        private SliderControl m_projectionSlider;
        private Label m_fixedLabel;
        private Label m_fixed;
        private TextBox m_fixedValue;
        private SliderControl m_fixedSlider;
        private TableLayoutPanel m_settingsPanel;
        private CheckBox m_autoUpdate;
        private Button m_directionButton;
        private ContextMenuStrip m_directionContextmenu;
        private ToolStripMenuCategory m_category3D;
        private ToolStripMenuItem m_XYoverZ;
        private ToolStripMenuItem m_XZoverY;
        private ToolStripMenuItem m_YZoverX;
        private ToolStripMenuCategory m_category4D;
        private ToolStripMenuItem m_XYoverT;
        private ToolStripMenuItem m_XZoverT;
        private ToolStripMenuItem m_YZoverT;

        private IContainer components;
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the layout: a 10-column table with a direction panel (button plus min/max combo),
        /// one row each for horizontal, vertical, projection and fixed, reset buttons in column 7,
        /// and a right column holding Update, Auto update and Save as. It also connects the click
        /// and selection handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectionSettingsControl));
            Button updateButton;
            this.m_autoUpdate = new CheckBox();
            Button saveAsButton;
            Label rangeValueLabel;
            FlowLayoutPanel rightPanel;
            Label spacerRight;
            Label spacerLeft;
            this.m_fixedLabel = new Label();
            this.m_horizontal = new Label();
            Label horizontalLabel;
            this.m_vertical = new Label();
            Label verticalLabel;
            this.m_projection = new Label();
            Label projectionLabel;
            this.m_directionButton = new Button();
            this.m_settingsPanel = new TableLayoutPanel();
            this.m_fixedSlider = new SliderControl();
            this.m_fixedValue = new TextBox();
            this.m_horizontalLeftValue = new TextBox();
            this.m_horizontalSlider = new SliderControl();
            this.m_horizontalRightValue = new TextBox();
            this.m_verticalLeftValue = new TextBox();
            this.m_verticalSlider = new SliderControl();
            this.m_verticalRightValue = new TextBox();
            this.m_projectionLeftValue = new TextBox();
            this.m_projectionSlider = new SliderControl();
            this.m_projectionRightValue = new TextBox();
            this.m_fixed = new Label();
            Label targetLabel;
            Label sourceLabel;
            this.m_resetHorizontalButton = new Button();
            this.m_resetVerticalButton = new Button();
            this.m_resetProjectionButton = new Button();
            this.panel1 = new Panel();
            this.m_minMaxComboBox = new SafeComboBox();
            SliderControl.SimpleValueToLabelConverter projectionCaptionConverter;
            SliderControl.SimpleValueToLabelConverter fixedCaptionConverter;
            SliderControl.SimpleValueToLabelConverter valueCaptionConverter;
            this.m_directionContextmenu = new ContextMenuStrip(this.components);
            this.m_category3D = new ToolStripMenuCategory();
            this.m_XYoverZ = new ToolStripMenuItem();
            this.m_XZoverY = new ToolStripMenuItem();
            this.m_YZoverX = new ToolStripMenuItem();
            this.m_category4D = new ToolStripMenuCategory();
            this.m_XYoverT = new ToolStripMenuItem();
            this.m_XZoverT = new ToolStripMenuItem();
            this.m_YZoverT = new ToolStripMenuItem();
            updateButton = new Button();
            spacerRight = new Label();
            spacerLeft = new Label();
            saveAsButton = new Button();
            rangeValueLabel = new Label();
            horizontalLabel = new Label();
            verticalLabel = new Label();
            projectionLabel = new Label();
            targetLabel = new Label();
            rightPanel = new FlowLayoutPanel();
            sourceLabel = new Label();
            rightPanel.SuspendLayout();
            this.m_settingsPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.m_directionContextmenu.SuspendLayout();
            SuspendLayout();
            // 
            // updateButton
            // 
            updateButton.Anchor = AnchorStyles.Left;
            updateButton.AutoSize = true;
            updateButton.Location = new Point(3, 3);
            updateButton.Name = "updateButton";
            updateButton.Size = new Size(81, 23);
            updateButton.TabIndex = 0;
            updateButton.Text = "Update";
            updateButton.UseVisualStyleBackColor = true;
            updateButton.Click += handleUpdateClicked;
            // 
            // spacerRight
            // 
            spacerRight.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            spacerRight.BorderStyle = BorderStyle.Fixed3D;
            spacerRight.Location = new Point(503, 3);
            spacerRight.Name = "spacerRight";
            this.m_settingsPanel.SetRowSpan(spacerRight, 5);
            spacerRight.Size = new Size(2, 104);
            spacerRight.TabIndex = 1;
            // 
            // spacerLeft
            // 
            spacerLeft.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            spacerLeft.BorderStyle = BorderStyle.Fixed3D;
            spacerLeft.Location = new Point(98, 3);
            spacerLeft.Name = "spacerLeft";
            this.m_settingsPanel.SetRowSpan(spacerLeft, 5);
            spacerLeft.Size = new Size(2, 104);
            spacerLeft.TabIndex = 8;
            // 
            // saveAsButton
            // 
            saveAsButton.Anchor = AnchorStyles.Left;
            saveAsButton.AutoSize = true;
            saveAsButton.Location = new Point(3, 55);
            saveAsButton.Name = "saveAsButton";
            saveAsButton.Size = new Size(81, 23);
            saveAsButton.TabIndex = 0;
            saveAsButton.Text = "Save as...";
            saveAsButton.UseVisualStyleBackColor = true;
            saveAsButton.Click += handleSaveAsClick;
            // 
            // rangeValueLabel
            // 
            rangeValueLabel.Anchor = AnchorStyles.Bottom;
            rangeValueLabel.AutoSize = true;
            rangeValueLabel.ForeColor = SystemColors.ControlDark;
            rangeValueLabel.Location = new Point(301, 94);
            rangeValueLabel.Name = "rangeValueLabel";
            rangeValueLabel.Size = new Size(71, 13);
            rangeValueLabel.TabIndex = 9;
            rangeValueLabel.Text = "range / value";
            // 
            // horizontalLabel
            // 
            horizontalLabel.Anchor = AnchorStyles.Right;
            horizontalLabel.AutoSize = true;
            horizontalLabel.Location = new Point(111, 7);
            horizontalLabel.Margin = new Padding(3, 0, 0, 0);
            horizontalLabel.Name = "horizontalLabel";
            horizontalLabel.Size = new Size(57, 13);
            horizontalLabel.TabIndex = 1;
            horizontalLabel.Text = "Horizontal:";
            // 
            // verticalLabel
            // 
            verticalLabel.Anchor = AnchorStyles.Right;
            verticalLabel.AutoSize = true;
            verticalLabel.Location = new Point(123, 29);
            verticalLabel.Margin = new Padding(3, 0, 0, 0);
            verticalLabel.Name = "verticalLabel";
            verticalLabel.Size = new Size(45, 13);
            verticalLabel.TabIndex = 1;
            verticalLabel.Text = "Vertical:";
            // 
            // projectionLabel
            // 
            projectionLabel.Anchor = AnchorStyles.Right;
            projectionLabel.AutoSize = true;
            projectionLabel.Location = new Point(111, 51);
            projectionLabel.Margin = new Padding(3, 0, 0, 0);
            projectionLabel.Name = "projectionLabel";
            projectionLabel.Size = new Size(57, 13);
            projectionLabel.TabIndex = 1;
            projectionLabel.Text = "Projection:";
            // 
            // targetLabel
            // 
            targetLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            targetLabel.AutoSize = true;
            targetLabel.ForeColor = SystemColors.ControlDark;
            targetLabel.Location = new Point(131, 94);
            targetLabel.Margin = new Padding(3, 0, 0, 0);
            targetLabel.Name = "targetLabel";
            targetLabel.Size = new Size(37, 13);
            targetLabel.TabIndex = 9;
            targetLabel.Text = "target:";
            // 
            // rightPanel
            // 
            rightPanel.AutoSize = true;
            rightPanel.Controls.Add(updateButton);
            rightPanel.Controls.Add(this.m_autoUpdate);
            rightPanel.Controls.Add(saveAsButton);
            rightPanel.FlowDirection = FlowDirection.TopDown;
            rightPanel.Location = new Point(516, 6);
            rightPanel.Name = "rightPanel";
            this.m_settingsPanel.SetRowSpan(rightPanel, 5);
            rightPanel.Size = new Size(90, 81);
            rightPanel.TabIndex = 0;
            // 
            // m_autoUpdate
            // 
            this.m_autoUpdate.Anchor = AnchorStyles.Top;
            this.m_autoUpdate.AutoSize = true;
            this.m_autoUpdate.Location = new Point(3, 32);
            this.m_autoUpdate.Name = "m_autoUpdate";
            this.m_autoUpdate.Size = new Size(84, 17);
            this.m_autoUpdate.TabIndex = 1;
            this.m_autoUpdate.Text = "Auto update";
            this.m_autoUpdate.UseVisualStyleBackColor = true;
            // 
            // sourceLabel
            // 
            sourceLabel.Anchor = AnchorStyles.Bottom;
            sourceLabel.AutoSize = true;
            sourceLabel.ForeColor = SystemColors.ControlDark;
            sourceLabel.Location = new Point(168, 94);
            sourceLabel.Margin = new Padding(0);
            sourceLabel.Name = "sourceLabel";
            sourceLabel.Size = new Size(39, 13);
            sourceLabel.TabIndex = 9;
            sourceLabel.Text = "source";
            // 
            // m_fixedLabel
            // 
            this.m_fixedLabel.Anchor = AnchorStyles.Right;
            this.m_fixedLabel.AutoSize = true;
            this.m_fixedLabel.Location = new Point(133, 73);
            this.m_fixedLabel.Margin = new Padding(3, 0, 0, 0);
            this.m_fixedLabel.Name = "m_fixedLabel";
            this.m_fixedLabel.Size = new Size(35, 13);
            this.m_fixedLabel.TabIndex = 1;
            this.m_fixedLabel.Text = "Fixed:";
            // 
            // m_horizontal
            // 
            this.m_horizontal.Anchor = AnchorStyles.None;
            this.m_horizontal.AutoSize = true;
            this.m_horizontal.Location = new Point(180, 7);
            this.m_horizontal.Name = "m_horizontal";
            this.m_horizontal.Size = new Size(14, 13);
            this.m_horizontal.TabIndex = 1;
            this.m_horizontal.Text = "X";
            // 
            // m_vertical
            // 
            this.m_vertical.Anchor = AnchorStyles.None;
            this.m_vertical.AutoSize = true;
            this.m_vertical.Location = new Point(180, 29);
            this.m_vertical.Name = "m_vertical";
            this.m_vertical.Size = new Size(14, 13);
            this.m_vertical.TabIndex = 1;
            this.m_vertical.Text = "Y";
            // 
            // m_projection
            // 
            this.m_projection.Anchor = AnchorStyles.None;
            this.m_projection.AutoSize = true;
            this.m_projection.Location = new Point(180, 51);
            this.m_projection.Name = "m_projection";
            this.m_projection.Size = new Size(14, 13);
            this.m_projection.TabIndex = 1;
            this.m_projection.Text = "Z";
            // 
            // m_directionButton
            // 
            this.m_directionButton.Image = (Image)resources.GetObject("m_directionButton.Image");
            this.m_directionButton.Location = new Point(3, 2);
            this.m_directionButton.Name = "m_directionButton";
            this.m_directionButton.Size = new Size(70, 63);
            this.m_directionButton.TabIndex = 2;
            this.m_directionButton.Text = "projection\r\nscenario";
            this.m_directionButton.TextImageRelation = TextImageRelation.ImageAboveText;
            this.m_directionButton.UseVisualStyleBackColor = true;
            this.m_directionButton.Click += handleDirectionButtonClick;
            // 
            // m_settingsPanel
            // 
            this.m_settingsPanel.AutoSize = true;
            this.m_settingsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_settingsPanel.ColumnCount = 10;
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 18F));
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28F));
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 18F));
            this.m_settingsPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_settingsPanel.Controls.Add(this.m_fixedSlider, 5, 3);
            this.m_settingsPanel.Controls.Add(rightPanel, 9, 0);
            this.m_settingsPanel.Controls.Add(this.m_fixedValue, 4, 3);
            this.m_settingsPanel.Controls.Add(spacerLeft, 1, 0);
            this.m_settingsPanel.Controls.Add(this.m_horizontal, 3, 0);
            this.m_settingsPanel.Controls.Add(this.m_horizontalLeftValue, 4, 0);
            this.m_settingsPanel.Controls.Add(this.m_horizontalSlider, 5, 0);
            this.m_settingsPanel.Controls.Add(this.m_horizontalRightValue, 6, 0);
            this.m_settingsPanel.Controls.Add(this.m_vertical, 3, 1);
            this.m_settingsPanel.Controls.Add(this.m_verticalLeftValue, 4, 1);
            this.m_settingsPanel.Controls.Add(this.m_verticalSlider, 5, 1);
            this.m_settingsPanel.Controls.Add(this.m_verticalRightValue, 6, 1);
            this.m_settingsPanel.Controls.Add(this.m_projection, 3, 2);
            this.m_settingsPanel.Controls.Add(this.m_projectionLeftValue, 4, 2);
            this.m_settingsPanel.Controls.Add(this.m_projectionSlider, 5, 2);
            this.m_settingsPanel.Controls.Add(this.m_projectionRightValue, 6, 2);
            this.m_settingsPanel.Controls.Add(horizontalLabel, 2, 0);
            this.m_settingsPanel.Controls.Add(verticalLabel, 2, 1);
            this.m_settingsPanel.Controls.Add(projectionLabel, 2, 2);
            this.m_settingsPanel.Controls.Add(this.m_fixedLabel, 2, 3);
            this.m_settingsPanel.Controls.Add(this.m_fixed, 3, 3);
            this.m_settingsPanel.Controls.Add(targetLabel, 2, 4);
            this.m_settingsPanel.Controls.Add(rangeValueLabel, 5, 4);
            this.m_settingsPanel.Controls.Add(spacerRight, 8, 0);
            this.m_settingsPanel.Controls.Add(sourceLabel, 3, 4);
            this.m_settingsPanel.Controls.Add(this.m_resetHorizontalButton, 7, 0);
            this.m_settingsPanel.Controls.Add(this.m_resetVerticalButton, 7, 1);
            this.m_settingsPanel.Controls.Add(this.m_resetProjectionButton, 7, 2);
            this.m_settingsPanel.Controls.Add(this.panel1, 0, 0);
            this.m_settingsPanel.Dock = DockStyle.Fill;
            this.m_settingsPanel.Location = new Point(0, 0);
            this.m_settingsPanel.Name = "m_settingsPanel";
            this.m_settingsPanel.Padding = new Padding(8, 3, 8, 3);
            this.m_settingsPanel.RowCount = 5;
            this.m_settingsPanel.RowStyles.Add(new RowStyle());
            this.m_settingsPanel.RowStyles.Add(new RowStyle());
            this.m_settingsPanel.RowStyles.Add(new RowStyle());
            this.m_settingsPanel.RowStyles.Add(new RowStyle());
            this.m_settingsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 16F));
            this.m_settingsPanel.Size = new Size(617, 110);
            this.m_settingsPanel.TabIndex = 6;
            // 
            // m_fixedSlider
            // 
            this.m_fixedSlider.Alignment = SliderControl.TrackAlignment.BottomRight;
            this.m_fixedSlider.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.m_fixedSlider.Font = new Font("Tahoma", 8.25F);
            this.m_fixedSlider.LeftValue = 0;
            this.m_fixedSlider.Location = new Point(276, 71);
            this.m_fixedSlider.Margin = new Padding(3, 1, 3, 1);
            this.m_fixedSlider.Name = "m_fixedSlider";
            this.m_fixedSlider.RangeColor = Color.Silver;
            this.m_fixedSlider.RangeGradientEnabled = false;
            this.m_fixedSlider.RangeStyle = SliderControl.RangeSliderStyle.Overlay;
            this.m_fixedSlider.RightValue = 10;
            this.m_fixedSlider.Size = new Size(122, 18);
            this.m_fixedSlider.TabIndex = 4;
            this.m_fixedSlider.TabStop = false;
            this.m_fixedSlider.TickStyle = TickStyle.None;
            this.m_fixedSlider.ValueStyle = SliderControl.ValueSliderStyle.Marker;
            fixedCaptionConverter = new SliderControl.SimpleValueToLabelConverter();
            this.m_fixedSlider.ValueToLabelConversion = fixedCaptionConverter;
            // 
            // m_fixedValue
            // 
            this.m_fixedValue.Anchor = AnchorStyles.Left;
            this.m_fixedValue.Location = new Point(210, 70);
            this.m_fixedValue.Margin = new Padding(3, 1, 3, 1);
            this.m_fixedValue.Name = "m_fixedValue";
            this.m_fixedValue.Size = new Size(60, 20);
            this.m_fixedValue.TabIndex = 3;
            this.m_fixedValue.TextAlign = HorizontalAlignment.Right;
            // 
            // m_horizontalLeftValue
            // 
            this.m_horizontalLeftValue.Anchor = AnchorStyles.Left;
            this.m_horizontalLeftValue.Location = new Point(210, 4);
            this.m_horizontalLeftValue.Margin = new Padding(3, 1, 3, 1);
            this.m_horizontalLeftValue.Name = "m_horizontalLeftValue";
            this.m_horizontalLeftValue.Size = new Size(60, 20);
            this.m_horizontalLeftValue.TabIndex = 3;
            this.m_horizontalLeftValue.TextAlign = HorizontalAlignment.Right;
            // 
            // m_horizontalSlider
            // 
            this.m_horizontalSlider.Alignment = SliderControl.TrackAlignment.BottomRight;
            this.m_horizontalSlider.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.m_horizontalSlider.Font = new Font("Tahoma", 8.25F);
            this.m_horizontalSlider.LeftValue = 0;
            this.m_horizontalSlider.Location = new Point(276, 5);
            this.m_horizontalSlider.Margin = new Padding(3, 1, 3, 1);
            this.m_horizontalSlider.Name = "m_horizontalSlider";
            this.m_horizontalSlider.RangeColor = Color.Silver;
            this.m_horizontalSlider.RangeGradientEnabled = false;
            this.m_horizontalSlider.RangeStyle = SliderControl.RangeSliderStyle.Overlay;
            this.m_horizontalSlider.RightValue = 10;
            this.m_horizontalSlider.Size = new Size(122, 18);
            this.m_horizontalSlider.TabIndex = 4;
            this.m_horizontalSlider.TabStop = false;
            this.m_horizontalSlider.TickStyle = TickStyle.None;
            this.m_horizontalSlider.Type = SliderControl.SliderType.Range;
            valueCaptionConverter = new SliderControl.SimpleValueToLabelConverter();
            this.m_horizontalSlider.ValueToLabelConversion = valueCaptionConverter;
            // 
            // m_horizontalRightValue
            // 
            this.m_horizontalRightValue.Anchor = AnchorStyles.Left;
            this.m_horizontalRightValue.Location = new Point(404, 4);
            this.m_horizontalRightValue.Margin = new Padding(3, 1, 3, 1);
            this.m_horizontalRightValue.Name = "m_horizontalRightValue";
            this.m_horizontalRightValue.Size = new Size(60, 20);
            this.m_horizontalRightValue.TabIndex = 5;
            this.m_horizontalRightValue.TextAlign = HorizontalAlignment.Right;
            // 
            // m_verticalLeftValue
            // 
            this.m_verticalLeftValue.Anchor = AnchorStyles.Left;
            this.m_verticalLeftValue.Location = new Point(210, 26);
            this.m_verticalLeftValue.Margin = new Padding(3, 1, 3, 1);
            this.m_verticalLeftValue.Name = "m_verticalLeftValue";
            this.m_verticalLeftValue.Size = new Size(60, 20);
            this.m_verticalLeftValue.TabIndex = 3;
            this.m_verticalLeftValue.TextAlign = HorizontalAlignment.Right;
            // 
            // m_verticalSlider
            // 
            this.m_verticalSlider.Alignment = SliderControl.TrackAlignment.BottomRight;
            this.m_verticalSlider.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.m_verticalSlider.Font = new Font("Tahoma", 8.25F);
            this.m_verticalSlider.LeftValue = 0;
            this.m_verticalSlider.Location = new Point(276, 27);
            this.m_verticalSlider.Margin = new Padding(3, 1, 3, 1);
            this.m_verticalSlider.Name = "m_verticalSlider";
            this.m_verticalSlider.RangeColor = Color.Silver;
            this.m_verticalSlider.RangeGradientEnabled = false;
            this.m_verticalSlider.RangeStyle = SliderControl.RangeSliderStyle.Overlay;
            this.m_verticalSlider.RightValue = 10;
            this.m_verticalSlider.Size = new Size(122, 18);
            this.m_verticalSlider.TabIndex = 4;
            this.m_verticalSlider.TabStop = false;
            this.m_verticalSlider.TickStyle = TickStyle.None;
            this.m_verticalSlider.Type = SliderControl.SliderType.Range;
            valueCaptionConverter = new SliderControl.SimpleValueToLabelConverter();
            this.m_verticalSlider.ValueToLabelConversion = valueCaptionConverter;
            // 
            // m_verticalRightValue
            // 
            this.m_verticalRightValue.Anchor = AnchorStyles.Left;
            this.m_verticalRightValue.Location = new Point(404, 26);
            this.m_verticalRightValue.Margin = new Padding(3, 1, 3, 1);
            this.m_verticalRightValue.Name = "m_verticalRightValue";
            this.m_verticalRightValue.Size = new Size(60, 20);
            this.m_verticalRightValue.TabIndex = 5;
            this.m_verticalRightValue.TextAlign = HorizontalAlignment.Right;
            // 
            // m_projectionLeftValue
            // 
            this.m_projectionLeftValue.Anchor = AnchorStyles.Left;
            this.m_projectionLeftValue.Location = new Point(210, 48);
            this.m_projectionLeftValue.Margin = new Padding(3, 1, 3, 1);
            this.m_projectionLeftValue.Name = "m_projectionLeftValue";
            this.m_projectionLeftValue.Size = new Size(60, 20);
            this.m_projectionLeftValue.TabIndex = 3;
            this.m_projectionLeftValue.TextAlign = HorizontalAlignment.Right;
            // 
            // m_projectionSlider
            // 
            this.m_projectionSlider.Alignment = SliderControl.TrackAlignment.BottomRight;
            this.m_projectionSlider.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.m_projectionSlider.Font = new Font("Tahoma", 8.25F);
            this.m_projectionSlider.LeftValue = 0;
            this.m_projectionSlider.Location = new Point(276, 49);
            this.m_projectionSlider.Margin = new Padding(3, 1, 3, 1);
            this.m_projectionSlider.Name = "m_projectionSlider";
            this.m_projectionSlider.RangeColor = Color.Silver;
            this.m_projectionSlider.RangeGradientEnabled = false;
            this.m_projectionSlider.RangeStyle = SliderControl.RangeSliderStyle.Overlay;
            this.m_projectionSlider.RightValue = 10;
            this.m_projectionSlider.Size = new Size(122, 18);
            this.m_projectionSlider.TabIndex = 4;
            this.m_projectionSlider.TabStop = false;
            this.m_projectionSlider.TickStyle = TickStyle.None;
            this.m_projectionSlider.Type = SliderControl.SliderType.Range;
            this.m_projectionSlider.ValueStyle = SliderControl.ValueSliderStyle.Marker;
            projectionCaptionConverter = new SliderControl.SimpleValueToLabelConverter();
            this.m_projectionSlider.ValueToLabelConversion = projectionCaptionConverter;
            // 
            // m_projectionRightValue
            // 
            this.m_projectionRightValue.Anchor = AnchorStyles.Left;
            this.m_projectionRightValue.Location = new Point(404, 48);
            this.m_projectionRightValue.Margin = new Padding(3, 1, 3, 1);
            this.m_projectionRightValue.Name = "m_projectionRightValue";
            this.m_projectionRightValue.Size = new Size(60, 20);
            this.m_projectionRightValue.TabIndex = 5;
            this.m_projectionRightValue.TextAlign = HorizontalAlignment.Right;
            // 
            // m_fixed
            // 
            this.m_fixed.Anchor = AnchorStyles.None;
            this.m_fixed.AutoSize = true;
            this.m_fixed.Location = new Point(180, 73);
            this.m_fixed.Name = "m_fixed";
            this.m_fixed.Size = new Size(14, 13);
            this.m_fixed.TabIndex = 1;
            this.m_fixed.Text = "T";
            // 
            // m_resetHorizontalButton
            // 
            this.m_resetHorizontalButton.Location = new Point(470, 3);
            this.m_resetHorizontalButton.Margin = new Padding(3, 0, 0, 0);
            this.m_resetHorizontalButton.MaximumSize = new Size(22, 22);
            this.m_resetHorizontalButton.Name = "m_resetHorizontalButton";
            this.m_resetHorizontalButton.Size = new Size(22, 22);
            this.m_resetHorizontalButton.TabIndex = 11;
            this.m_resetHorizontalButton.UseVisualStyleBackColor = true;
            this.m_resetHorizontalButton.Click += handleResetButtonClick;
            // 
            // m_resetVerticalButton
            // 
            this.m_resetVerticalButton.Location = new Point(470, 25);
            this.m_resetVerticalButton.Margin = new Padding(3, 0, 0, 0);
            this.m_resetVerticalButton.MaximumSize = new Size(22, 22);
            this.m_resetVerticalButton.Name = "m_resetVerticalButton";
            this.m_resetVerticalButton.Size = new Size(22, 22);
            this.m_resetVerticalButton.TabIndex = 12;
            this.m_resetVerticalButton.UseVisualStyleBackColor = true;
            this.m_resetVerticalButton.Click += handleResetButtonClick;
            // 
            // m_resetProjectionButton
            // 
            this.m_resetProjectionButton.Location = new Point(470, 47);
            this.m_resetProjectionButton.Margin = new Padding(3, 0, 0, 0);
            this.m_resetProjectionButton.MaximumSize = new Size(22, 22);
            this.m_resetProjectionButton.Name = "m_resetProjectionButton";
            this.m_resetProjectionButton.Size = new Size(22, 22);
            this.m_resetProjectionButton.TabIndex = 13;
            this.m_resetProjectionButton.UseVisualStyleBackColor = true;
            this.m_resetProjectionButton.Click += handleResetButtonClick;
            // 
            // panel1
            // 
            panel1.AutoSize = true;
            panel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel1.Controls.Add(this.m_directionButton);
            panel1.Controls.Add(this.m_minMaxComboBox);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(11, 6);
            panel1.Name = "panel1";
            this.m_settingsPanel.SetRowSpan(panel1, 5);
            panel1.Size = new Size(76, 98);
            panel1.TabIndex = 14;
            // 
            // m_minMaxComboBox
            // 
            this.m_minMaxComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_minMaxComboBox.FormattingEnabled = true;
            this.m_minMaxComboBox.Items.AddRange(new object[] { "Maximum", "Minimum" });
            this.m_minMaxComboBox.Location = new Point(4, 71);
            this.m_minMaxComboBox.Name = "m_minMaxComboBox";
            this.m_minMaxComboBox.Size = new Size(68, 21);
            this.m_minMaxComboBox.TabIndex = 10;
            this.m_minMaxComboBox.SelectedIndexChanged += handleMinMaxProjectionModeChanged;
            // 
            // m_directionContextmenu
            // 
            this.m_directionContextmenu.ImageScalingSize = new Size(24, 24);
            this.m_directionContextmenu.Items.AddRange(new ToolStripItem[] { this.m_category3D, this.m_XYoverZ, this.m_XZoverY, this.m_YZoverX, this.m_category4D, this.m_XYoverT, this.m_XZoverT, this.m_YZoverT });
            this.m_directionContextmenu.Name = "m_directionContextmenu";
            this.m_directionContextmenu.Size = new Size(190, 176);
            // 
            // m_category3D
            // 
            this.m_category3D.Name = "m_category3D";
            this.m_category3D.Size = new Size(189, 20);
            this.m_category3D.Text = "3D to 2D projections";
            // 
            // m_XYoverZ
            // 
            this.m_XYoverZ.Name = "m_XYoverZ";
            this.m_XYoverZ.Size = new Size(189, 22);
            this.m_XYoverZ.Text = "X-Y projection over Z";
            this.m_XYoverZ.Click += handleDirectionSelected;
            // 
            // m_XZoverY
            // 
            this.m_XZoverY.Name = "m_XZoverY";
            this.m_XZoverY.Size = new Size(189, 22);
            this.m_XZoverY.Text = "X-Z projection over Y";
            this.m_XZoverY.Click += handleDirectionSelected;
            // 
            // m_YZoverX
            // 
            this.m_YZoverX.Name = "m_YZoverX";
            this.m_YZoverX.Size = new Size(189, 22);
            this.m_YZoverX.Text = "Y-Z projection over X";
            this.m_YZoverX.Click += handleDirectionSelected;
            // 
            // m_category4D
            // 
            this.m_category4D.Name = "m_category4D";
            this.m_category4D.Size = new Size(189, 20);
            this.m_category4D.Text = "4D to 2D projections";
            // 
            // m_XYoverT
            // 
            this.m_XYoverT.Name = "m_XYoverT";
            this.m_XYoverT.Size = new Size(189, 22);
            this.m_XYoverT.Text = "X-Y projection over T";
            this.m_XYoverT.Click += handleDirectionSelected;
            // 
            // m_XZoverT
            // 
            this.m_XZoverT.Name = "m_XZoverT";
            this.m_XZoverT.Size = new Size(189, 22);
            this.m_XZoverT.Text = "X-Z projection over T";
            this.m_XZoverT.Click += handleDirectionSelected;
            // 
            // m_YZoverT
            // 
            this.m_YZoverT.Name = "m_YZoverT";
            this.m_YZoverT.Size = new Size(189, 22);
            this.m_YZoverT.Text = "Y-Z projection over T";
            this.m_YZoverT.Click += handleDirectionSelected;
            // 
            // ProjectionSettingsControl
            // 
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = SystemColors.Control;
            Controls.Add(this.m_settingsPanel);
            Name = "ProjectionSettingsControl";
            Size = new Size(617, 110);
            rightPanel.ResumeLayout(false);
            rightPanel.PerformLayout();
            this.m_settingsPanel.ResumeLayout(false);
            this.m_settingsPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.m_directionContextmenu.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
        /// <summary>
        /// On disposal, the owned components are released inside try so base.Dispose still runs if
        /// releasing them throws. Finalizer calls go straight to base.Dispose(false).
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    disposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
