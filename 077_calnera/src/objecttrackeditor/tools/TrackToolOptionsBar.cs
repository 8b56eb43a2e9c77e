/*
 * A tool options bar that keeps its controls in step with a TrackToolModel and passes user input
 * back to it. Assigning Model subscribes to the model's PropertyChanged, so every model change
 * runs RefreshUI, which copies mode, spot count, navigation flags, auto-advance and track name
 * into the controls. Mode buttons, the spot-type switch, the checkbox and the track-name box write
 * straight into the model. The Finish, Cancel, Previous and Next buttons raise ActionTriggered
 * with an Action value for the host to handle. The handlers use m_model without a null check, so
 * Model must be set before the user can interact.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.SegmentedControl;

using calnera.trackeditor;
using TeltaTec.Resources;

namespace calnera.objecttrackeditor.tools
{
    /// <summary>
    /// Component displayed at the top of the document window
    /// </summary>
    internal class TrackToolOptionsBar : UserControl
    {
        /// <summary>
        /// Actions raised through ActionTriggered: Finish sends StartOver, Cancel sends Discard,
        /// and the spot navigation buttons send Next and Previous.
        /// </summary>
        public enum Action
        {
            StartOver,
            Discard,
            Next,
            Previous,
        }

        #region Constructor / Destructor
        public TrackToolOptionsBar()
        {
            InitializeComponent();
            // load icons by accessing Resources directly
            m_finishButton.Image = TeltaTec.Resources.Images.confirm_icon_16;
            m_cancelButton.Image = TeltaTec.Resources.Images.cancel_icon_16;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip created in InitializeComponent, so disposing it also
            // releases the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion  // Constructor / Destructor

        //---------------------------------------------------------------------

        #region Properties
        /// <summary>
        /// Provider for the eye candy information
        /// </summary>
        public TrackToolModel Model
        {
            get { return m_model; }
            set
            {
                // Detach from the old model so its later changes stop refreshing this bar. If the
                // new value is null, RefreshUI is skipped and the controls keep their last state.
                if (m_model != null)
                {
                    m_model.PropertyChanged -= OnModelPropertyChanged;
                }

                m_model = value;

                if (m_model != null)
                {
                    m_model.PropertyChanged += OnModelPropertyChanged;
                    RefreshUI();
                }
            }
        }
        #endregion  // Properties

        protected override void OnHelpRequested(HelpEventArgs hevent)
        { 
            ContextHelpProvider.ShowHelp(10006);
            // Marking the event handled stops the help request from passing up to the parent
            // controls.
            hevent.Handled = true;
        }

        //---------------------------------------------------------------------

        #region Event Handlers
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshUI();
        }
        #endregion // Event Handlers

        //---------------------------------------------------------------------    

        public event ActionTriggerEventHandler? ActionTriggered;

        /// <summary>
        /// Convenience overload that raises the action with a null argument.
        /// </summary>
        protected void OnActionTriggered(Action action)
        {
            OnActionTriggered(action, null);
        }

        protected void OnActionTriggered(Action action, object? argument)
        {
            // With no subscribers, the action is dropped.
            if (ActionTriggered != null)
            {
                ActionTriggered(this, action, argument);
            }
        }

        //---------------------------------------------------------------------

        #region Methods
        //---------------------------------------------------------------------

        private void RefreshUI()
        {
            // spot/locator creation
            var editingSpot = m_model.ToolMode == ToolMode.Create;
            // If ToolMode is neither Create nor Select, both buttons end up unchecked.
            m_createTrackButton.Checked = m_model.ToolMode == ToolMode.Create;
            m_selectButton.Checked = m_model.ToolMode == ToolMode.Select;

            // The enum value is used directly as the segment index, so SpotMode values must follow
            // the segment order Sphere, Marker, Magic Wand, which is 0, 1, 2. OnSpotTypeChanged
            // casts the index back the same way.
            m_spotTypeSwitch.SelectedIndex = (int)m_model.SpotMode;
            m_spotTypeSwitch.Enabled = editingSpot;

            // add track / spot name
            int numSpots = m_model.Spots.Count();
            bool spotCreated = numSpots > 0;
            m_editLabel.Enabled = spotCreated;
            // The label follows the spot count: 0 gives "New", 1 gives "New Spot", and 2 or more
            // gives "New Track".
            m_editLabel.Text = numSpots == 0 ? "New" : numSpots < 2 ? "New Spot" : "New Track";

            // Finish needs a selected track, while Cancel only needs at least one placed spot.
            m_finishButton.Enabled = m_model.SelectedTrack != null;
            m_cancelButton.Enabled = spotCreated;

            // track options
            m_advanceNextCheckBox.Checked = m_model.AutoAdvance;

            // spot navigation
            m_nextFrameButton.Enabled = m_model.NextSpotAvailable;
            m_previousFrameButton.Enabled = m_model.PreviousSpotAvailable;

            // track name
            m_trackTextBox.Text = m_model.TrackName;
            // The box is editable while a track is selected, also after the user cleared its name.
            m_trackTextBox.Enabled = m_model.SelectedTrack != null;
            // Place the caret after the last character with nothing selected, so refreshed text is
            // not left highlighted.
            m_trackTextBox.SelectionStart = m_trackTextBox.Text.Length;
            m_trackTextBox.SelectionLength = 0;
        }

        #endregion // Methods

        private void m_previousFrameButton_Click(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Previous);
        }

        private void m_nextFrameButton_Click(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Next);
        }

        private void m_advanceNextCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checked is also set in RefreshUI. When that changes the value, this handler runs and
            // writes the same value back to the model.
            m_model.AutoAdvance = m_advanceNextCheckBox.Checked;
        }

        private void OnCreateClick(object sender, EventArgs e)
        {
            m_model.ToolMode = ToolMode.Create;
        }

        private void OnSelectClick(object sender, EventArgs e)
        {
            m_model.ToolMode = ToolMode.Select;
        }

        private void OnFinishButtonClick(object sender, EventArgs e)
        {
            OnActionTriggered(Action.StartOver);
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Discard);
        }

        private void FilterEnterKey(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Moving focus to the commit strip fires the text box's Leave event, and that
                // commits the name through OnTrackTextChanged. Suppressing the key press stops
                // Enter from being handled any further.
                m_commitToolStrip.Focus();
            }
        }

        private void OnTrackTextChanged(object sender, EventArgs e)
        {
            // This handler is wired to Leave, not TextChanged, so the name reaches the model only
            // when focus leaves the box.
            m_model.TrackName = m_trackTextBox.Text;
        }

        private void OnSpotTypeChanged(SegmentedControl sender, SelectionChangedEventArgs args)
        {
            m_model.SpotMode = (SpotMode)sender.SelectedIndex;
        }
        //---------------------------------------------------------------------
        #region Private Methods
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripSeparator commitToolStripSeparator;
            BrowserControls.SegmentedControl.Segment segment = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment3 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
            m_toolstrip = new BrowserControls.BrowserToolStrip();
            m_selectButton = new System.Windows.Forms.ToolStripButton();
            m_createTrackButton = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            spotTypeLabel = new System.Windows.Forms.ToolStripLabel();
            layout = new System.Windows.Forms.TableLayoutPanel();
            m_spotTypeSwitch = new BrowserControls.SegmentedControl.SegmentedControl();
            m_commitToolStrip = new BrowserControls.BrowserToolStrip();
            m_editLabel = new System.Windows.Forms.ToolStripLabel();
            m_finishButton = new System.Windows.Forms.ToolStripButton();
            m_cancelButton = new System.Windows.Forms.ToolStripButton();
            m_trackTextBox = new System.Windows.Forms.ToolStripTextBox();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            m_optionsPanel = new System.Windows.Forms.FlowLayoutPanel();
            m_advanceNextCheckBox = new System.Windows.Forms.CheckBox();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            m_spotNavToolStrip = new System.Windows.Forms.ToolStrip();
            toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            m_previousFrameButton = new System.Windows.Forms.ToolStripButton();
            m_nextFrameButton = new System.Windows.Forms.ToolStripButton();
            commitToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            m_toolstrip.SuspendLayout();
            layout.SuspendLayout();
            m_commitToolStrip.SuspendLayout();
            m_optionsPanel.SuspendLayout();
            m_spotNavToolStrip.SuspendLayout();
            SuspendLayout();
            // 
            // commitToolStripSeparator
            // 
            commitToolStripSeparator.Name = "commitToolStripSeparator";
            commitToolStripSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // m_toolstrip
            // 
            m_toolstrip.BackColor = SystemColors.Control;
            m_toolstrip.Dock = System.Windows.Forms.DockStyle.Fill;
            m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { m_selectButton, m_createTrackButton, toolStripSeparator2, spotTypeLabel });
            m_toolstrip.Location = new System.Drawing.Point(2, 0);
            m_toolstrip.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
            m_toolstrip.Name = "m_toolstrip";
            m_toolstrip.Size = new System.Drawing.Size(117, 25);
            m_toolstrip.TabIndex = 0;
            // 
            // m_selectButton
            // 
            m_selectButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            m_selectButton.Image = Properties.Resources.select_object_icon_16;
            m_selectButton.ImageTransparentColor = Color.Magenta;
            m_selectButton.Name = "m_selectButton";
            m_selectButton.Size = new System.Drawing.Size(23, 22);
            m_selectButton.Text = "Select";
            m_selectButton.ToolTipText = "Select a spot";
            m_selectButton.Click += OnSelectClick;
            // 
            // m_createTrackButton
            // 
            m_createTrackButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            m_createTrackButton.Image = Properties.Resources.new_track_icon_16;
            m_createTrackButton.ImageTransparentColor = Color.Magenta;
            m_createTrackButton.Name = "m_createTrackButton";
            m_createTrackButton.Size = new System.Drawing.Size(23, 22);
            m_createTrackButton.Text = "Create Track";
            m_createTrackButton.ToolTipText = "Create a new track manually";
            m_createTrackButton.Click += OnCreateClick;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // spotTypeLabel
            // 
            spotTypeLabel.Name = "spotTypeLabel";
            spotTypeLabel.Size = new System.Drawing.Size(62, 22);
            spotTypeLabel.Text = "Spot Type:";
            spotTypeLabel.ToolTipText = "Type of the spots to set for the new track";
            // 
            // layout
            // 
            layout.AutoSize = true;
            layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            layout.ColumnCount = 6;
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            layout.Controls.Add(m_toolstrip, 0, 0);
            layout.Controls.Add(m_spotTypeSwitch, 1, 0);
            layout.Controls.Add(m_commitToolStrip, 2, 0);
            layout.Controls.Add(m_spotNavToolStrip, 3, 0);
            layout.Controls.Add(m_optionsPanel, 4, 0);
            layout.Dock = System.Windows.Forms.DockStyle.Fill;
            layout.Location = new System.Drawing.Point(0, 0);
            layout.Name = "layout";
            layout.RowCount = 1;
            layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layout.Size = new System.Drawing.Size(908, 25);
            layout.TabIndex = 1;
            // 
            // m_spotTypeSwitch
            // 
            m_spotTypeSwitch.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            m_spotTypeSwitch.Location = new System.Drawing.Point(121, 0);
            m_spotTypeSwitch.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
            m_spotTypeSwitch.Name = "m_spotTypeSwitch";
            segment.Image = Properties.Resources.spot_sphere_16;
            segment.Label = "Sphere";
            segment.ToolTip = "Create spheres as new spots.";
            segment.Width = 65;
            segment3.Image = Properties.Resources.spot_marker_16;
            segment3.Label = "Marker";
            segment3.ToolTip = "Create marker as new spots.";
            segment3.Width = 65;
            segment2.Image = Properties.Resources.magic_wand_icon_16;
            segment2.Label = "Magic Wand";
            segment2.Width = 90;
            m_spotTypeSwitch.Segments.Add(segment);
            m_spotTypeSwitch.Segments.Add(segment3);
            m_spotTypeSwitch.Segments.Add(segment2);
            m_spotTypeSwitch.SelectedIndex = 0;
            m_spotTypeSwitch.Size = new System.Drawing.Size(228, 25);
            m_spotTypeSwitch.TabIndex = 0;
            m_spotTypeSwitch.Text = "segmentedControl1";
            m_spotTypeSwitch.SelectionChanged += OnSpotTypeChanged;
            // 
            // m_commitToolStrip
            // 
            m_commitToolStrip.BackColor = SystemColors.Control;
            m_commitToolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            m_commitToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            m_commitToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { commitToolStripSeparator, m_editLabel, m_finishButton, m_cancelButton, m_trackTextBox, toolStripSeparator1 });
            m_commitToolStrip.Location = new System.Drawing.Point(349, 0);
            m_commitToolStrip.Name = "m_commitToolStrip";
            m_commitToolStrip.Size = new System.Drawing.Size(245, 25);
            m_commitToolStrip.TabIndex = 1;
            m_commitToolStrip.Text = "toolStrip1";
            // 
            // m_editLabel
            // 
            m_editLabel.Name = "m_editLabel";
            m_editLabel.Size = new System.Drawing.Size(62, 22);
            m_editLabel.Text = "New Track";
            // 
            // m_finishButton
            // 
            m_finishButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            m_finishButton.Name = "m_finishButton";
            m_finishButton.Size = new System.Drawing.Size(23, 22);
            m_finishButton.Text = "Finish";
            m_finishButton.ToolTipText = "Apply changes";
            m_finishButton.Click += OnFinishButtonClick;
            // 
            // m_cancelButton
            // 
            m_cancelButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            m_cancelButton.Name = "m_cancelButton";
            m_cancelButton.Size = new System.Drawing.Size(23, 22);
            m_cancelButton.Text = "Cancel";
            m_cancelButton.ToolTipText = "Cancel and discard changes";
            m_cancelButton.Click += OnCancelButtonClick;
            // 
            // m_trackTextBox
            // 
            m_trackTextBox.Name = "m_trackTextBox";
            m_trackTextBox.Size = new System.Drawing.Size(120, 25);
            m_trackTextBox.Text = "Manual Track #001";
            m_trackTextBox.Leave += OnTrackTextChanged;
            m_trackTextBox.KeyDown += FilterEnterKey;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_optionsPanel
            // 
            m_optionsPanel.AutoSize = true;
            m_optionsPanel.Controls.Add(m_advanceNextCheckBox);
            m_optionsPanel.Location = new System.Drawing.Point(682, 0);
            m_optionsPanel.Margin = new System.Windows.Forms.Padding(0);
            m_optionsPanel.Name = "m_optionsPanel";
            m_optionsPanel.Size = new System.Drawing.Size(176, 24);
            m_optionsPanel.TabIndex = 2;
            // 
            // m_advanceNextCheckBox
            // 
            m_advanceNextCheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            m_advanceNextCheckBox.AutoSize = true;
            m_advanceNextCheckBox.Checked = true;
            m_advanceNextCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            m_advanceNextCheckBox.Location = new System.Drawing.Point(3, 4);
            m_advanceNextCheckBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 3);
            m_advanceNextCheckBox.Name = "m_advanceNextCheckBox";
            m_advanceNextCheckBox.Size = new System.Drawing.Size(170, 17);
            m_advanceNextCheckBox.TabIndex = 1;
            m_advanceNextCheckBox.Text = "Advance to the next time point";
            toolTip1.SetToolTip(m_advanceNextCheckBox, "Auto advance to the next time point after placing a spot");
            m_advanceNextCheckBox.UseVisualStyleBackColor = true;
            m_advanceNextCheckBox.CheckedChanged += m_advanceNextCheckBox_CheckedChanged;
            // 
            // m_spotNavToolStrip
            // 
            m_spotNavToolStrip.BackColor = System.Drawing.SystemColors.Control;
            m_spotNavToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            m_spotNavToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripLabel1, m_previousFrameButton, m_nextFrameButton });
            m_spotNavToolStrip.Location = new System.Drawing.Point(594, 0);
            m_spotNavToolStrip.Name = "m_spotNavToolStrip";
            m_spotNavToolStrip.Size = new System.Drawing.Size(88, 25);
            m_spotNavToolStrip.TabIndex = 3;
            m_spotNavToolStrip.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            toolStripLabel1.Name = "toolStripLabel1";
            toolStripLabel1.Size = new System.Drawing.Size(39, 22);
            toolStripLabel1.Text = "Spots:";
            // 
            // m_previousFrameButton
            // 
            m_previousFrameButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            m_previousFrameButton.Image = Properties.Resources.previous_icon_16;
            m_previousFrameButton.ImageTransparentColor = Color.Magenta;
            m_previousFrameButton.Name = "m_previousFrameButton";
            m_previousFrameButton.Size = new System.Drawing.Size(23, 22);
            m_previousFrameButton.Text = "Previous Spot";
            m_previousFrameButton.ToolTipText = "Goto previous spot";
            m_previousFrameButton.Click += m_previousFrameButton_Click;
            // 
            // m_nextFrameButton
            // 
            m_nextFrameButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            m_nextFrameButton.Image = Properties.Resources.next_icon_16;
            m_nextFrameButton.ImageTransparentColor = Color.Magenta;
            m_nextFrameButton.Name = "m_nextFrameButton";
            m_nextFrameButton.Size = new System.Drawing.Size(23, 22);
            m_nextFrameButton.Text = "Next Spot";
            m_nextFrameButton.ToolTipText = "Goto next spot";
            m_nextFrameButton.Click += m_nextFrameButton_Click;
            // 
            // TrackToolOptionsBar
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            Controls.Add(layout);
            Name = "TrackToolOptionsBar";
            Size = new System.Drawing.Size(908, 25);
            m_toolstrip.ResumeLayout(false);
            m_toolstrip.PerformLayout();
            layout.ResumeLayout(false);
            layout.PerformLayout();
            m_commitToolStrip.ResumeLayout(false);
            m_commitToolStrip.PerformLayout();
            m_optionsPanel.ResumeLayout(false);
            m_optionsPanel.PerformLayout();
            m_spotNavToolStrip.ResumeLayout(false);
            m_spotNavToolStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion // Private Methods


        //---------------------------------------------------------------------

        #region Delegates

        public delegate void ActionTriggerEventHandler(object? sender, Action action, object? argument);

        #endregion // Delegates

        /// <summary>
        /// Null until Model is assigned.
        /// </summary>
        private TrackToolModel m_model;
        private System.ComponentModel.IContainer? components;
        private BrowserToolStrip m_toolstrip;
        private System.Windows.Forms.TableLayoutPanel layout;
        private BrowserToolStrip m_commitToolStrip;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripLabel spotTypeLabel;
        private System.Windows.Forms.FlowLayoutPanel m_optionsPanel;
        private System.Windows.Forms.CheckBox m_advanceNextCheckBox;
        private System.Windows.Forms.ToolStripTextBox m_trackTextBox;
        private System.Windows.Forms.ToolStripButton m_finishButton;
        private System.Windows.Forms.ToolStripButton m_cancelButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel m_editLabel;
        private System.Windows.Forms.ToolStripButton m_createTrackButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Segment positions correspond to SpotMode values.
        /// </summary>
        private BrowserControls.SegmentedControl.SegmentedControl m_spotTypeSwitch;
        private System.Windows.Forms.ToolStripButton m_selectButton;
        private System.Windows.Forms.ToolStrip m_spotNavToolStrip;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripButton m_previousFrameButton;
        private System.Windows.Forms.ToolStripButton m_nextFrameButton;
    }
}
