/*
 * Edits a GridDescriptor through a panel of up-down boxes, sliders, segmented switches and check
 * boxes, and keeps the panel and the descriptor in step. Control flows two ways. Each widget
 * handler writes its value into one descriptor property, and the descriptor's
 * GridParameterChangedEvent calls updateUI, which rewrites every widget from the descriptor. The
 * m_updatingUI flag is raised only inside updateUI, so the value changes that updateUI causes are
 * not written back. The constructor must build the widgets before it subscribes and refreshes, and
 * Dispose removes the subscription again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using calnera.tilesorter;

namespace calnera.browser
{
    public class GridSetupControl : UserControl
    {

        /// <summary>
        /// The model this control edits and listens to. The constructor dereferences it, so a null
        /// argument throws during construction.
        /// </summary>
        private GridDescriptor m_gridDescriptor = null;

        /// <summary>
        /// True only while updateUI copies descriptor values into the widgets. Setting a widget
        /// value raises its change event, and every handler returns early while this is set, so
        /// those values are not sent back to the descriptor.
        /// </summary>
        private bool m_updatingUI;
        /// <summary>
        /// Lock object taken by updateUI. It must exist before the first updateUI call, because
        /// locking on a null reference throws.
        /// </summary>
        private Object m_updatingMutex;
        private NumericUpDown m_columnsUpDown;
        private NumericUpDown m_rowsUpDown;
        private Button m_swapButton;
        /// <summary>
        /// Index 0 is straight order and index 1 is meander, both in updateUI and in
        /// m_sortSwitch_SelectionChanged.
        /// </summary>
        private BrowserControls.SegmentedControl.SegmentedControl m_sortSwitch;
        /// <summary>
        /// Index 0 stands for IterateColumnsFirst true and index 1 for false, in both directions of
        /// the binding.
        /// </summary>
        private BrowserControls.SegmentedControl.SegmentedControl m_directionSwitch;

        private NumericUpDown m_overlapXUpDown;
        private NumericUpDown m_overlapYUpDown;
        private BrowserControls.SliderControl m_overlapXSlider;
        private BrowserControls.SliderControl m_overlapYSlider;
        private CheckBox m_overlapXYCheckBox;
        /// <summary>
        /// The selected index is cast straight to StartPosition, so the segment order must match
        /// that enum's values.
        /// </summary>
        private BrowserControls.SegmentedControl.SegmentedControl m_startSwitch;
        /// <summary>
        /// Shows the descriptor's Symbol image, centered in the panel.
        /// </summary>
        private System.Windows.Forms.Panel m_symbolPanel;
        private BrowserControls.SliderControl m_displacementRowSlider;
        private CheckBox m_displacementRCCheckBox;
        private NumericUpDown m_displacementRowUpDown;
        private BrowserControls.SliderControl m_displacementColumnSlider;
        private NumericUpDown m_displacementColumnUpDown;
        private BrowserControls.SliderControl m_rotationSlider;
        private NumericUpDown m_rotationUpDown;
        private CheckBox m_firstTileCenteredCheckBox;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// If widget creation, the subscription or the first refresh throws, the half-built control
        /// is disposed through the base class and the exception is rethrown. A null descriptor ends
        /// here with a NullReferenceException from the subscription.
        /// </summary>
        public GridSetupControl(GridDescriptor gridDescriptor)
        {
            m_gridDescriptor = gridDescriptor;
            m_updatingUI = false;

            try
            {
                m_updatingMutex = new System.Object();
                // Must run before the subscription and updateUI, because updateUI writes to every
                // widget field created here.
                InitializeComponent();
                m_gridDescriptor.GridParameterChangedEvent += new GridParameterChangedEventHandler(m_gridDescriptor_ParameterChanged);
                updateUI();
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Removes the handler by passing a new delegate. Removal matches on target and method, so
        /// this detaches the handler added in the constructor, and the descriptor no longer calls
        /// updateUI on this control.
        /// </summary>
        private void releaseResources()
        {
            if (m_gridDescriptor != null)
            {
                m_gridDescriptor.GridParameterChangedEvent -= new GridParameterChangedEventHandler(m_gridDescriptor_ParameterChanged);
            }
            if (components != null)
            {
                components.Dispose();
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// For each up-down box the range is set before the value, because NumericUpDown throws
        /// ArgumentOutOfRangeException for a Value outside Minimum..Maximum. Example: with
        /// ItemCount 12 and Columns 4, the column box first gets the range 1..12 and then the value
        /// 4. Nothing happens when no descriptor is set.
        /// </summary>
        protected void updateUI()
        {
            int zero = 0, one = 1;
            if (m_gridDescriptor != null)
            {
                lock (m_updatingMutex)
                {
                    m_updatingUI = true;
                    m_columnsUpDown.Minimum = one;
                    m_columnsUpDown.Maximum = (decimal)m_gridDescriptor.ItemCount;
                    m_columnsUpDown.Value = (decimal)m_gridDescriptor.Columns;
                    m_rowsUpDown.Minimum = one;
                    m_rowsUpDown.Maximum = (decimal)m_gridDescriptor.ItemCount;
                    m_rowsUpDown.Value = (decimal)m_gridDescriptor.Rows;
                    m_overlapXSlider.Minimum = 0;
                    m_overlapXSlider.Maximum = m_gridDescriptor.OverlapMax;
                    m_overlapXSlider.Value = m_gridDescriptor.OverlapX;
                    m_overlapXUpDown.Minimum = (decimal)zero;
                    m_overlapXUpDown.Maximum = (decimal)m_gridDescriptor.OverlapMax;
                    m_overlapXUpDown.Value = (decimal)m_gridDescriptor.OverlapX;
                    m_overlapYSlider.Minimum = 0;
                    m_overlapYSlider.Maximum = m_gridDescriptor.OverlapMax;
                    m_overlapYSlider.Value = m_gridDescriptor.OverlapY;
                    m_overlapYUpDown.Minimum = (decimal)zero;
                    m_overlapYUpDown.Maximum = (decimal)m_gridDescriptor.OverlapMax;
                    m_overlapYUpDown.Value = (decimal)m_gridDescriptor.OverlapY;
                    m_startSwitch.SelectedIndex = (int)m_gridDescriptor.StartFrom;
                    int direction = m_gridDescriptor.IterateColumnsFirst ? 0 : 1;
                    m_directionSwitch.SelectedIndex = direction;
                    int sort = m_gridDescriptor.UseMeanderScan ? 1 : 0;
                    m_sortSwitch.SelectedIndex = sort;
                    m_firstTileCenteredCheckBox.Checked = m_gridDescriptor.FirstTileCentered;
                    m_overlapXYCheckBox.Checked = m_gridDescriptor.OverlapsEqually;
                    // While overlaps are equal, the y controls are disabled and x remains the one
                    // editable overlap.
                    m_overlapYSlider.Enabled = !m_gridDescriptor.OverlapsEqually;
                    m_overlapYUpDown.Enabled = !m_gridDescriptor.OverlapsEqually;
                    m_symbolPanel.BackgroundImage = m_gridDescriptor.Symbol;
                    // Displacement ranges are symmetric around zero. With DisplacementMax 50, both
                    // sliders span -50..50 with ticks every 50, which marks -50, 0 and 50.
                    m_displacementColumnSlider.TickFrequency = m_gridDescriptor.DisplacementMax;
                    m_displacementColumnSlider.TickLargeFrequency = m_gridDescriptor.DisplacementMax;
                    int localDisplacementMin = -m_gridDescriptor.DisplacementMax;
                    m_displacementColumnSlider.Minimum = localDisplacementMin;
                    m_displacementColumnSlider.Maximum = m_gridDescriptor.DisplacementMax;
                    m_displacementColumnSlider.Value = m_gridDescriptor.ColumnDisplacement;
                    m_displacementColumnUpDown.Minimum = (decimal)(-m_gridDescriptor.DisplacementMax);
                    m_displacementColumnUpDown.Maximum = (decimal)m_gridDescriptor.DisplacementMax;
                    m_displacementColumnUpDown.Value = (decimal)m_gridDescriptor.ColumnDisplacement;
                    m_displacementRowSlider.TickFrequency = m_gridDescriptor.DisplacementMax;
                    m_displacementRowSlider.TickLargeFrequency = m_gridDescriptor.DisplacementMax;
                    int displacementMin = -m_gridDescriptor.DisplacementMax;
                    m_displacementRowSlider.Minimum = displacementMin;
                    m_displacementRowSlider.Maximum = m_gridDescriptor.DisplacementMax;
                    m_displacementRowSlider.Value = m_gridDescriptor.RowDisplacement;
                    m_displacementRowUpDown.Minimum = (decimal)(-m_gridDescriptor.DisplacementMax);
                    m_displacementRowUpDown.Maximum = (decimal)m_gridDescriptor.DisplacementMax;
                    m_displacementRowUpDown.Value = (decimal)m_gridDescriptor.RowDisplacement;
                    m_displacementRCCheckBox.Checked = m_gridDescriptor.DisplacementsEqually;
                    // While displacements are equal, the column controls are disabled and the row
                    // controls stay editable.
                    m_displacementColumnSlider.Enabled = !m_gridDescriptor.DisplacementsEqually;
                    m_displacementColumnUpDown.Enabled = !m_gridDescriptor.DisplacementsEqually;
                    // The rotation values are set without touching the ranges, so TileRotation
                    // must lie within the -180..180 set in InitializeComponent, or the up-down box
                    // throws.
                    m_rotationSlider.Value = m_gridDescriptor.TileRotation;
                    m_rotationUpDown.Value = (decimal)m_gridDescriptor.TileRotation;
                    m_updatingUI = false;
                }
            }
        }

        /// <summary>
        /// Creates, places and connects every widget and wires each change event to its handler.
        /// Descriptor values arrive later through updateUI. BeginInit/EndInit bracket the up-down
        /// boxes so that their ranges and values are applied together once configuration ends. The
        /// rotation slider and box are created hidden and disabled, each with range -180..180; the
        /// decimal array with the sign bit set gives the box its minimum of -180.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GridSetupControl));
            Label columnLabel;
            Label rowLabel;
            Label overlapLabel;
            Label sortLabel;
            Label startLabel;
            BrowserControls.SegmentedControl.Segment segmentLeftLower;
            BrowserControls.SegmentedControl.Segment segmentLeftUpper;
            BrowserControls.SegmentedControl.Segment segmentRightLower;
            BrowserControls.SegmentedControl.Segment segmentRightUpper;
            BrowserControls.SegmentedControl.Segment segmentStraight;
            BrowserControls.SegmentedControl.Segment segmentMeander;
            BrowserControls.SegmentedControl.Segment segmentRows;
            BrowserControls.SegmentedControl.Segment segmentColumns;
            segmentLeftLower = new BrowserControls.SegmentedControl.Segment();
            segmentLeftUpper = new BrowserControls.SegmentedControl.Segment();
            segmentRightLower = new BrowserControls.SegmentedControl.Segment();
            segmentRightUpper = new BrowserControls.SegmentedControl.Segment();
            segmentStraight = new BrowserControls.SegmentedControl.Segment();
            segmentMeander = new BrowserControls.SegmentedControl.Segment();
            segmentRows = new BrowserControls.SegmentedControl.Segment();
            segmentColumns = new BrowserControls.SegmentedControl.Segment();
            m_columnsUpDown = new NumericUpDown();
            m_rowsUpDown = new NumericUpDown();
            m_swapButton = new Button();
            m_overlapXSlider = new BrowserControls.SliderControl();
            m_overlapXUpDown = new NumericUpDown();
            m_sortSwitch = new BrowserControls.SegmentedControl.SegmentedControl();
            m_directionSwitch = new BrowserControls.SegmentedControl.SegmentedControl();
            m_overlapYUpDown = new NumericUpDown();
            m_overlapYSlider = new BrowserControls.SliderControl();
            m_startSwitch = new BrowserControls.SegmentedControl.SegmentedControl();
            m_overlapXYCheckBox = new CheckBox();
            m_symbolPanel = new System.Windows.Forms.Panel();
            m_displacementRowSlider = new BrowserControls.SliderControl();
            m_displacementRCCheckBox = new CheckBox();
            m_displacementRowUpDown = new NumericUpDown();
            m_displacementColumnSlider = new BrowserControls.SliderControl();
            m_displacementColumnUpDown = new NumericUpDown();
            m_rotationSlider = new BrowserControls.SliderControl();
            m_rotationUpDown = new NumericUpDown();
            m_firstTileCenteredCheckBox = new CheckBox();
            Label displacementColumnLabel;
            Label displacementRowLabel;
            Label displacementLabel;
            Label rotationLabel;
            columnLabel = new Label();
            rowLabel = new Label();
            overlapLabel = new Label();
            sortLabel = new Label();
            startLabel = new Label();
            Label xLabel;
            xLabel = new Label();
            Label yLabel;
            yLabel = new Label();
            displacementColumnLabel = new Label();
            displacementRowLabel = new Label();
            displacementLabel = new Label();
            rotationLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)(m_columnsUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_rowsUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_overlapXUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_overlapYUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_displacementRowUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_displacementColumnUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_rotationUpDown)).BeginInit();
            SuspendLayout();
            // 
            // columnLabel
            // 
            columnLabel.AutoSize = true;
            columnLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            columnLabel.Location = new System.Drawing.Point(6, 6);
            columnLabel.Name = "columnLabel";
            columnLabel.Size = new System.Drawing.Size(54, 13);
            columnLabel.TabIndex = 4;
            columnLabel.Text = "Columns";
            // 
            // rowLabel
            // 
            rowLabel.AutoSize = true;
            rowLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            rowLabel.Location = new System.Drawing.Point(111, 6);
            rowLabel.Name = "rowLabel";
            rowLabel.Size = new System.Drawing.Size(38, 13);
            rowLabel.TabIndex = 5;
            rowLabel.Text = "Rows";
            // 
            // overlapLabel
            // 
            overlapLabel.AutoSize = true;
            overlapLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            overlapLabel.Location = new System.Drawing.Point(6, 66);
            overlapLabel.Name = "overlapLabel";
            overlapLabel.Size = new System.Drawing.Size(90, 13);
            overlapLabel.TabIndex = 6;
            overlapLabel.Text = "Overlap (Pixel)";
            // 
            // sortLabel
            // 
            sortLabel.AutoSize = true;
            sortLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            sortLabel.Location = new System.Drawing.Point(503, 6);
            sortLabel.Name = "sortLabel";
            sortLabel.Size = new System.Drawing.Size(38, 13);
            sortLabel.TabIndex = 12;
            sortLabel.Text = "Order";
            // 
            // startLabel
            // 
            startLabel.AutoSize = true;
            startLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            startLabel.Location = new System.Drawing.Point(503, 80);
            startLabel.Name = "startLabel";
            startLabel.Size = new System.Drawing.Size(66, 13);
            startLabel.TabIndex = 13;
            startLabel.Text = "Starting at";
            // 
            // xLabel
            // 
            xLabel.AutoSize = true;
            xLabel.Location = new System.Drawing.Point(9, 87);
            xLabel.Name = "xLabel";
            xLabel.Size = new System.Drawing.Size(12, 13);
            xLabel.TabIndex = 17;
            xLabel.Text = "x";
            // 
            // yLabel
            // 
            yLabel.AutoSize = true;
            yLabel.Location = new System.Drawing.Point(9, 116);
            yLabel.Name = "yLabel";
            yLabel.Size = new System.Drawing.Size(12, 13);
            yLabel.TabIndex = 18;
            yLabel.Text = "y";
            // 
            // displacementColumnLabel
            // 
            displacementColumnLabel.AutoSize = true;
            displacementColumnLabel.Location = new System.Drawing.Point(233, 116);
            displacementColumnLabel.Name = "displacementColumnLabel";
            displacementColumnLabel.Size = new System.Drawing.Size(41, 13);
            displacementColumnLabel.TabIndex = 27;
            displacementColumnLabel.Text = "column";
            displacementColumnLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // displacementRowLabel
            // 
            displacementRowLabel.AutoSize = true;
            displacementRowLabel.Location = new System.Drawing.Point(249, 89);
            displacementRowLabel.Name = "displacementRowLabel";
            displacementRowLabel.Size = new System.Drawing.Size(24, 13);
            displacementRowLabel.TabIndex = 26;
            displacementRowLabel.Text = "row";
            displacementRowLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // displacementLabel
            // 
            displacementLabel.AutoSize = true;
            displacementLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            displacementLabel.Location = new System.Drawing.Point(233, 66);
            displacementLabel.Name = "displacementLabel";
            displacementLabel.Size = new System.Drawing.Size(122, 13);
            displacementLabel.TabIndex = 21;
            displacementLabel.Text = "Displacement (Pixel)";
            // 
            // rotationLabel
            // 
            rotationLabel.AutoSize = true;
            rotationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            rotationLabel.Location = new System.Drawing.Point(233, 6);
            rotationLabel.Name = "rotationLabel";
            rotationLabel.Size = new System.Drawing.Size(55, 13);
            rotationLabel.TabIndex = 31;
            rotationLabel.Text = "Rotation";
            rotationLabel.Visible = false;
            // 
            // m_columnsUpDown
            // 
            m_columnsUpDown.Location = new System.Drawing.Point(9, 23);
            m_columnsUpDown.Name = "m_columnsUpDown";
            m_columnsUpDown.Size = new System.Drawing.Size(70, 20);
            m_columnsUpDown.TabIndex = 1;
            m_columnsUpDown.ValueChanged += new System.EventHandler(m_columnsUpDown_ValueChanged);
            // 
            // m_rowsUpDown
            // 
            m_rowsUpDown.Location = new System.Drawing.Point(114, 23);
            m_rowsUpDown.Name = "m_rowsUpDown";
            m_rowsUpDown.Size = new System.Drawing.Size(70, 20);
            m_rowsUpDown.TabIndex = 2;
            m_rowsUpDown.ValueChanged += new System.EventHandler(m_rowsUpDown_ValueChanged);
            // 
            // m_swapButton
            // 
            m_swapButton.FlatAppearance.BorderSize = 0;
            m_swapButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            m_swapButton.Image = ((System.Drawing.Image)(resources.GetObject("m_swapButton.Image")));
            m_swapButton.Location = new System.Drawing.Point(85, 20);
            m_swapButton.Name = "m_swapButton";
            m_swapButton.Size = new System.Drawing.Size(23, 23);
            m_swapButton.TabIndex = 3;
            m_swapButton.UseVisualStyleBackColor = true;
            m_swapButton.Click += new System.EventHandler(m_swapButton_Click);
            // 
            // m_overlapXSlider
            // 
            m_overlapXSlider.Font = new System.Drawing.Font("Tahoma", 8.25F);
            m_overlapXSlider.LeftValue = 0;
            m_overlapXSlider.Location = new System.Drawing.Point(18, 84);
            m_overlapXSlider.Maximum = 100;
            m_overlapXSlider.Name = "m_overlapXSlider";
            m_overlapXSlider.RightValue = 100;
            m_overlapXSlider.Size = new System.Drawing.Size(130, 23);
            m_overlapXSlider.SmallChange = 10;
            m_overlapXSlider.TabIndex = 7;
            m_overlapXSlider.TickFrequency = 10;
            m_overlapXSlider.TickLargeFrequency = 50;
            m_overlapXSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            m_overlapXSlider.ValueStyle = BrowserControls.SliderControl.ValueSliderStyle.Pin;
            m_overlapXSlider.ValueToLabelConversion = null;
            m_overlapXSlider.ValueChanging += new System.EventHandler(m_overlapXSlider_ValueChanging);
            // 
            // m_overlapXUpDown
            // 
            m_overlapXUpDown.Location = new System.Drawing.Point(149, 87);
            m_overlapXUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            m_overlapXUpDown.Name = "m_overlapXUpDown";
            m_overlapXUpDown.Size = new System.Drawing.Size(50, 20);
            m_overlapXUpDown.TabIndex = 8;
            m_overlapXUpDown.ValueChanged += new System.EventHandler(m_overlapXUpDown_ValueChanged);
            // 
            // m_sortSwitch
            // 
            m_sortSwitch.Location = new System.Drawing.Point(487, 19);
            m_sortSwitch.Name = "m_sortSwitch";
            segmentStraight.Label = "Straight";
            segmentStraight.Width = 70;
            segmentMeander.Label = "Meander";
            segmentMeander.Width = 70;
            m_sortSwitch.Segments.Add(segmentStraight);
            m_sortSwitch.Segments.Add(segmentMeander);
            m_sortSwitch.SelectedIndex = 0;
            m_sortSwitch.Size = new System.Drawing.Size(161, 30);
            m_sortSwitch.TabIndex = 10;
            m_sortSwitch.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(m_sortSwitch_SelectionChanged);
            // 
            // m_directionSwitch
            // 
            m_directionSwitch.Location = new System.Drawing.Point(487, 46);
            m_directionSwitch.Name = "m_directionSwitch";
            segmentRows.Label = "Rows";
            segmentRows.ToolTip = "The tiles are ordered as consecutive items in a  row first.";
            segmentRows.Width = 70;
            segmentColumns.Label = "Columns";
            segmentColumns.ToolTip = "The tiles are ordered as consecutive items in a column first.";
            segmentColumns.Width = 70;
            m_directionSwitch.Segments.Add(segmentRows);
            m_directionSwitch.Segments.Add(segmentColumns);
            m_directionSwitch.SelectedIndex = 0;
            m_directionSwitch.Size = new System.Drawing.Size(161, 30);
            m_directionSwitch.TabIndex = 10;
            m_directionSwitch.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(m_directionSwitch_SelectionChanged);
            // 
            // m_overlapYUpDown
            // 
            m_overlapYUpDown.Location = new System.Drawing.Point(149, 116);
            m_overlapYUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            m_overlapYUpDown.Name = "m_overlapYUpDown";
            m_overlapYUpDown.Size = new System.Drawing.Size(50, 20);
            m_overlapYUpDown.TabIndex = 15;
            m_overlapYUpDown.ValueChanged += new System.EventHandler(m_overlapYUpDown_ValueChanged);
            // 
            // m_overlapYSlider
            // 
            m_overlapYSlider.Font = new System.Drawing.Font("Tahoma", 8.25F);
            m_overlapYSlider.LeftValue = 0;
            m_overlapYSlider.Location = new System.Drawing.Point(18, 113);
            m_overlapYSlider.Maximum = 100;
            m_overlapYSlider.Name = "m_overlapYSlider";
            m_overlapYSlider.RightValue = 100;
            m_overlapYSlider.Size = new System.Drawing.Size(130, 23);
            m_overlapYSlider.SmallChange = 10;
            m_overlapYSlider.TabIndex = 14;
            m_overlapYSlider.TickFrequency = 10;
            m_overlapYSlider.TickLargeFrequency = 50;
            m_overlapYSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            m_overlapYSlider.ValueStyle = BrowserControls.SliderControl.ValueSliderStyle.Pin;
            m_overlapYSlider.ValueToLabelConversion = null;
            m_overlapYSlider.ValueChanging += new System.EventHandler(m_overlapYSlider_ValueChanging);
            // 
            // m_startSwitch
            // 
            m_startSwitch.Location = new System.Drawing.Point(487, 92);
            m_startSwitch.Name = "m_startSwitch";
            segmentLeftLower.Label = "TopLeft";
            segmentLeftLower.Width = 75;
            segmentLeftUpper.Label = "TopRight";
            segmentLeftUpper.Width = 75;
            segmentRightLower.Label = "BottomLeft";
            segmentRightLower.Width = 75;
            segmentRightUpper.Label = "BottomRight";
            segmentRightUpper.Width = 75;
            m_startSwitch.Segments.Add(segmentLeftLower);
            m_startSwitch.Segments.Add(segmentLeftUpper);
            m_startSwitch.Segments.Add(segmentRightLower);
            m_startSwitch.Segments.Add(segmentRightUpper);
            m_startSwitch.SelectedIndex = 0;
            m_startSwitch.Size = new System.Drawing.Size(322, 30);
            m_startSwitch.TabIndex = 16;
            m_startSwitch.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(m_startSwitch_SelectionChanged);
            // 
            // m_overlapXYCheckBox
            // 
            m_overlapXYCheckBox.AutoSize = true;
            m_overlapXYCheckBox.Location = new System.Drawing.Point(102, 65);
            m_overlapXYCheckBox.Name = "m_overlapXYCheckBox";
            m_overlapXYCheckBox.Size = new System.Drawing.Size(42, 17);
            m_overlapXYCheckBox.TabIndex = 19;
            m_overlapXYCheckBox.Text = "x=y";
            m_overlapXYCheckBox.UseVisualStyleBackColor = true;
            m_overlapXYCheckBox.CheckedChanged += new System.EventHandler(m_overlapXYCheckBox_CheckedChanged);
            // 
            // m_symbolPanel
            // 
            m_symbolPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            m_symbolPanel.Location = new System.Drawing.Point(654, 23);
            m_symbolPanel.Name = "m_symbolPanel";
            m_symbolPanel.Size = new System.Drawing.Size(32, 32);
            m_symbolPanel.TabIndex = 20;
            // 
            // m_displacementRowSlider
            // 
            m_displacementRowSlider.Font = new System.Drawing.Font("Tahoma", 8.25F);
            m_displacementRowSlider.LeftValue = -50;
            m_displacementRowSlider.Location = new System.Drawing.Point(271, 84);
            m_displacementRowSlider.Maximum = 50;
            m_displacementRowSlider.Minimum = -50;
            m_displacementRowSlider.Name = "m_displacementRowSlider";
            m_displacementRowSlider.RightValue = 50;
            m_displacementRowSlider.Size = new System.Drawing.Size(130, 23);
            m_displacementRowSlider.SmallChange = 10;
            m_displacementRowSlider.TabIndex = 22;
            m_displacementRowSlider.TickFrequency = 50;
            m_displacementRowSlider.TickLargeFrequency = 50;
            m_displacementRowSlider.TrackGradientStartColor = System.Drawing.Color.DarkGray;
            m_displacementRowSlider.TrackGradientStopColor = System.Drawing.SystemColors.Control;
            m_displacementRowSlider.Value = 0;
            m_displacementRowSlider.ValueStyle = BrowserControls.SliderControl.ValueSliderStyle.Pin;
            m_displacementRowSlider.ValueToLabelConversion = null;
            m_displacementRowSlider.ValueChanging += new System.EventHandler(m_displacementRowSlider_ValueChanging);
            // 
            // m_displacementRCCheckBox
            // 
            m_displacementRCCheckBox.AutoSize = true;
            m_displacementRCCheckBox.Location = new System.Drawing.Point(361, 64);
            m_displacementRCCheckBox.Name = "m_displacementRCCheckBox";
            m_displacementRCCheckBox.Size = new System.Drawing.Size(83, 17);
            m_displacementRCCheckBox.TabIndex = 28;
            m_displacementRCCheckBox.Text = "row=column";
            m_displacementRCCheckBox.UseVisualStyleBackColor = true;
            m_displacementRCCheckBox.CheckedChanged += new System.EventHandler(m_displacementRCCheckBox_CheckedChanged);
            // 
            // m_displacementRowUpDown
            // 
            m_displacementRowUpDown.Location = new System.Drawing.Point(402, 87);
            m_displacementRowUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            m_displacementRowUpDown.Name = "m_displacementRowUpDown";
            m_displacementRowUpDown.Size = new System.Drawing.Size(50, 20);
            m_displacementRowUpDown.TabIndex = 23;
            m_displacementRowUpDown.ValueChanged += new System.EventHandler(m_displacementRowUpDown_ValueChanged);
            // 
            // m_displacementColumnSlider
            // 
            m_displacementColumnSlider.Font = new System.Drawing.Font("Tahoma", 8.25F);
            m_displacementColumnSlider.LeftValue = -50;
            m_displacementColumnSlider.Location = new System.Drawing.Point(271, 113);
            m_displacementColumnSlider.Maximum = 50;
            m_displacementColumnSlider.Minimum = -50;
            m_displacementColumnSlider.Name = "m_displacementColumnSlider";
            m_displacementColumnSlider.RightValue = 50;
            m_displacementColumnSlider.Size = new System.Drawing.Size(130, 23);
            m_displacementColumnSlider.SmallChange = 10;
            m_displacementColumnSlider.TabIndex = 24;
            m_displacementColumnSlider.TickFrequency = 50;
            m_displacementColumnSlider.TickLargeFrequency = 50;
            m_displacementColumnSlider.TrackGradientStartColor = System.Drawing.Color.DarkGray;
            m_displacementColumnSlider.TrackGradientStopColor = System.Drawing.SystemColors.Control;
            m_displacementColumnSlider.Value = 0;
            m_displacementColumnSlider.ValueStyle = BrowserControls.SliderControl.ValueSliderStyle.Pin;
            m_displacementColumnSlider.ValueToLabelConversion = null;
            m_displacementColumnSlider.ValueChanging += new System.EventHandler(m_displacementColumnSlider_ValueChanging);
            // 
            // m_displacementColumnUpDown
            // 
            m_displacementColumnUpDown.Location = new System.Drawing.Point(402, 116);
            m_displacementColumnUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            m_displacementColumnUpDown.Name = "m_displacementColumnUpDown";
            m_displacementColumnUpDown.Size = new System.Drawing.Size(50, 20);
            m_displacementColumnUpDown.TabIndex = 25;
            m_displacementColumnUpDown.ValueChanged += new System.EventHandler(m_displacementColumnUpDown_ValueChanged);
            // 
            // m_rotationSlider
            // 
            m_rotationSlider.Enabled = false;
            m_rotationSlider.Font = new System.Drawing.Font("Tahoma", 8.25F);
            m_rotationSlider.LeftValue = -180;
            m_rotationSlider.Location = new System.Drawing.Point(271, 20);
            m_rotationSlider.Maximum = 180;
            m_rotationSlider.Minimum = -180;
            m_rotationSlider.Name = "m_rotationSlider";
            m_rotationSlider.RightValue = 180;
            m_rotationSlider.Size = new System.Drawing.Size(130, 23);
            m_rotationSlider.SmallChange = 10;
            m_rotationSlider.TabIndex = 29;
            m_rotationSlider.TickFrequency = 10;
            m_rotationSlider.TickLargeFrequency = 50;
            m_rotationSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            m_rotationSlider.ValueStyle = BrowserControls.SliderControl.ValueSliderStyle.Pin;
            m_rotationSlider.ValueToLabelConversion = null;
            m_rotationSlider.Visible = false;
            m_rotationSlider.ValueChanging += new System.EventHandler(m_rotationSlider_ValueChanging);
            // 
            // m_rotationUpDown
            // 
            m_rotationUpDown.Enabled = false;
            m_rotationUpDown.Location = new System.Drawing.Point(402, 23);
            m_rotationUpDown.Maximum = new decimal(new int[] {
            180,
            0,
            0,
            0});
            m_rotationUpDown.Minimum = new decimal(new int[] {
            180,
            0,
            0,
            -2147483648});
            m_rotationUpDown.Name = "m_rotationUpDown";
            m_rotationUpDown.Size = new System.Drawing.Size(50, 20);
            m_rotationUpDown.TabIndex = 30;
            m_rotationUpDown.Visible = false;
            m_rotationUpDown.ValueChanged += new System.EventHandler(m_rotationUpDown_ValueChanged);
            // 
            // m_firstTileCenteredCheckBox
            // 
            m_firstTileCenteredCheckBox.AutoSize = true;
            m_firstTileCenteredCheckBox.Location = new System.Drawing.Point(506, 123);
            m_firstTileCenteredCheckBox.Name = "m_firstTileCenteredCheckBox";
            m_firstTileCenteredCheckBox.Size = new System.Drawing.Size(119, 17);
            m_firstTileCenteredCheckBox.TabIndex = 32;
            m_firstTileCenteredCheckBox.Text = "First tile is centered ";
            m_firstTileCenteredCheckBox.UseVisualStyleBackColor = true;
            m_firstTileCenteredCheckBox.CheckedChanged += new System.EventHandler(m_firstTileCenteredCheckBox_CheckedChanged);
            // 
            // GridSetupControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(m_firstTileCenteredCheckBox);
            this.Controls.Add(rotationLabel);
            this.Controls.Add(m_rotationSlider);
            this.Controls.Add(m_rotationUpDown);
            this.Controls.Add(m_displacementRowSlider);
            this.Controls.Add(m_displacementRCCheckBox);
            this.Controls.Add(displacementColumnLabel);
            this.Controls.Add(displacementRowLabel);
            this.Controls.Add(m_displacementRowUpDown);
            this.Controls.Add(m_displacementColumnSlider);
            this.Controls.Add(displacementLabel);
            this.Controls.Add(m_displacementColumnUpDown);
            this.Controls.Add(columnLabel);
            this.Controls.Add(m_overlapXSlider);
            this.Controls.Add(m_overlapXYCheckBox);
            this.Controls.Add(m_sortSwitch);
            this.Controls.Add(m_columnsUpDown);
            this.Controls.Add(sortLabel);
            this.Controls.Add(yLabel);
            this.Controls.Add(m_directionSwitch);
            this.Controls.Add(m_rowsUpDown);
            this.Controls.Add(startLabel);
            this.Controls.Add(xLabel);
            this.Controls.Add(m_overlapXUpDown);
            this.Controls.Add(m_swapButton);
            this.Controls.Add(m_overlapYSlider);
            this.Controls.Add(m_startSwitch);
            this.Controls.Add(overlapLabel);
            this.Controls.Add(rowLabel);
            this.Controls.Add(m_overlapYUpDown);
            this.Controls.Add(m_symbolPanel);
            this.Name = "GridSetupControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(817, 146);
            ((System.ComponentModel.ISupportInitialize)(m_columnsUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_rowsUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_overlapXUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_overlapYUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_displacementRowUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_displacementColumnUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_rotationUpDown)).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        /// <summary>
        /// Refreshes the whole panel, not only the changed value, whenever the descriptor raises
        /// its change event.
        /// </summary>
        private void m_gridDescriptor_ParameterChanged(GridDescriptor sender)
        {
            updateUI();
        }

        /// <summary>
        /// decimal.ToInt32 truncates toward zero. The box's range is set in updateUI from
        /// ItemCount, so the value written here stays between 1 and ItemCount.
        /// </summary>
        private void m_columnsUpDown_ValueChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var newColumns = decimal.ToInt32(m_columnsUpDown.Value);
                m_gridDescriptor.Columns = newColumns;
                GC.KeepAlive(this);
            }
        }

        private void m_rowsUpDown_ValueChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var newRows = decimal.ToInt32(m_rowsUpDown.Value);
                m_gridDescriptor.Rows = newRows;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Needs no m_updatingUI check, since updateUI never clicks the button. The swap itself is
        /// done by the descriptor.
        /// </summary>
        private void m_swapButton_Click(object? sender, EventArgs e)
        {
            m_gridDescriptor.swapRowColumns();
            GC.KeepAlive(this);
        }

        private void m_sortSwitch_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            if (!m_updatingUI)
            {
                // Any index above 0 selects the meander scan.
                bool useMeanderScan = m_sortSwitch.SelectedIndex > 0;
                m_gridDescriptor.UseMeanderScan = useMeanderScan;
                GC.KeepAlive(this);
            }
        }

        private void m_directionSwitch_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            if (!m_updatingUI)
            {
                // Index 0 maps to IterateColumnsFirst true, the reverse of the sort switch, where
                // index 0 maps to false.
                bool iterateColumnsFirst = m_directionSwitch.SelectedIndex == 0;
                m_gridDescriptor.IterateColumnsFirst = iterateColumnsFirst;
                GC.KeepAlive(this);
            }
        }

        private void m_startSwitch_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            if (!m_updatingUI)
            {
                // Cast without a range check. The four segments give StartPosition values 0
                // through 3.
                m_gridDescriptor.StartFrom = (StartPosition)m_startSwitch.SelectedIndex;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The slider and the up-down box for the same overlap both write OverlapY. Neither handler
        /// updates the other widget; it catches up only when updateUI runs.
        /// </summary>
        private void m_overlapYSlider_ValueChanging(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var overlapY = decimal.ToInt32((decimal)m_overlapYSlider.Value);
                m_gridDescriptor.OverlapY = overlapY;
                GC.KeepAlive(this);
            }
        }

        private void m_overlapXSlider_ValueChanging(object? sender, EventArgs e)
        {

            if (!m_updatingUI)
            {
                var overlapX = decimal.ToInt32((decimal)m_overlapXSlider.Value);
                m_gridDescriptor.OverlapX = overlapX;
                GC.KeepAlive(this);
            }
        }

        private void m_overlapXUpDown_ValueChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var overlapX = decimal.ToInt32(m_overlapXUpDown.Value);
                m_gridDescriptor.OverlapX = overlapX;
                GC.KeepAlive(this);
            }
        }

        private void m_overlapYUpDown_ValueChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var overlapY = decimal.ToInt32(m_overlapYUpDown.Value);
                m_gridDescriptor.OverlapY = overlapY;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Only the flag is written here. The y controls are enabled or disabled in updateUI.
        /// </summary>
        private void m_overlapXYCheckBox_CheckedChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                m_gridDescriptor.OverlapsEqually = m_overlapXYCheckBox.Checked;
                GC.KeepAlive(this);
            }
        }

        private void m_displacementRCCheckBox_CheckedChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                // Only the flag is written here. The column controls are enabled or disabled in
                // updateUI.
                m_gridDescriptor.DisplacementsEqually = m_displacementRCCheckBox.Checked;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Negative slider values pass through unchanged, so a row displacement of -20 reaches the
        /// descriptor as -20.
        /// </summary>
        private void m_displacementRowSlider_ValueChanging(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var displacementY = decimal.ToInt32((decimal)m_displacementRowSlider.Value);
                m_gridDescriptor.RowDisplacement = displacementY;
                GC.KeepAlive(this);
            }
        }

        private void m_displacementColumnSlider_ValueChanging(object? sender, EventArgs e)
        {

            if (!m_updatingUI)
            {
                var displacementX = decimal.ToInt32((decimal)m_displacementColumnSlider.Value);
                m_gridDescriptor.ColumnDisplacement = displacementX;
                GC.KeepAlive(this);
            }
        }

        private void m_displacementRowUpDown_ValueChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var displacementY = decimal.ToInt32(m_displacementRowUpDown.Value);
                m_gridDescriptor.RowDisplacement = displacementY;
                GC.KeepAlive(this);
            }

        }

        private void m_displacementColumnUpDown_ValueChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var displacementX = decimal.ToInt32(m_displacementColumnUpDown.Value);
                m_gridDescriptor.ColumnDisplacement = displacementX;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The rotation controls start hidden and disabled, so this handler and the next cannot be
        /// fired by user input while they stay that way.
        /// </summary>
        private void m_rotationSlider_ValueChanging(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var tileRotation = decimal.ToInt32((decimal)m_rotationSlider.Value);
                m_gridDescriptor.TileRotation = tileRotation;
                GC.KeepAlive(this);
            }
        }

        private void m_rotationUpDown_ValueChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                var tileRotation = decimal.ToInt32(m_rotationUpDown.Value);
                m_gridDescriptor.TileRotation = tileRotation;
                GC.KeepAlive(this);
            }
        }

        private void m_firstTileCenteredCheckBox_CheckedChanged(object? sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                m_gridDescriptor.FirstTileCentered = m_firstTileCenteredCheckBox.Checked;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// On the finalizer path (disposing false), only the base class is called, because the
        /// descriptor and components are managed objects that may already be finalized. On explicit
        /// disposal, the base call sits in finally, so it still runs if releaseResources throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    releaseResources();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
