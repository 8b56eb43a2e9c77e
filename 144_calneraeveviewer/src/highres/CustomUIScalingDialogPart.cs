/*
 * Provides a dialog row holding a percentage number box for a custom UI scaling value. The
 * constructor builds a flow panel with the NumericUpDown and a "%" label. LayoutInfo and
 * FillTableLayout place that panel in the parent table, with or without the name label depending
 * on ShowLabel. Values go in through the two SetValue overloads and come back as an int from
 * GetValue.
 */
using System;
using System.Windows.Forms;
using BrowserControls.Dialogs;


namespace calnera.eveviewer.highres
{
    internal class CustomUIScalingDialogPart : LabelDialogPart
    {
        /// <summary>
        /// Constructor
        /// </summary> 
        public CustomUIScalingDialogPart()
        {
            m_panel = new FlowLayoutPanel();
            m_numericUpDown = new NumericUpDown();
            m_numericUpDown.Anchor = AnchorStyles.Left;

            // Suspending layout while both children are added lets the panel lay them out once, at
            // ResumeLayout.
            m_panel.SuspendLayout();
            m_panel.Controls.Add(m_numericUpDown);
            m_panel.Controls.Add(new Label() { Text = "%", Anchor = AnchorStyles.Left, AutoSize = true });
            m_panel.ResumeLayout();
            m_panel.Anchor = AnchorStyles.Right | AnchorStyles.Left;
            m_panel.Margin = new Padding(0);
            m_panel.AutoSize = true;

            ShowLabel = true;
        }

        /// <summary>
        /// LayoutInfo
        /// </summary>
        public override StatusDialogLayoutInfo LayoutInfo
        {
            get
            {
                StatusDialogLayoutInfo info = new StatusDialogLayoutInfo();
                info.Rows = 1;
                info.LeftColumns = ShowLabel ? 1 : 0;
                info.CenterColumns = 1;
                return info;
            }
        }

        /// <summary>
        /// FillTableLayout
        /// </summary>
        public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
        {
            if (ShowLabel)
            {
                m_label.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                base.FillTableLayout(parent, row, layoutInfo);
                this.AddFillControl(parent, m_panel, layoutInfo.StartCenter, row, layoutInfo.StartRight);
            }
            else
            {
                // Without a name label, the panel starts at the left column and -1 is passed as
                // the end column, while the status label is still added for this row.
                this.AddStatusLabel(parent, row);
                this.AddFillControl(parent, m_panel, layoutInfo.StartLeft, row, -1);
            }
        }

        protected override void OnEnabledChanged(bool value)
        {
            base.OnEnabledChanged(value);
            m_panel.Enabled = value;
        }


        public FlowLayoutPanel ContentPanel
        {
            get { return m_panel; }
        }

        public NumericUpDown NumericUpDown
        {
            get { return m_numericUpDown; }
        }

        /// <summary>
        /// SetValue 
        /// </summary>
        public void SetValue(int min, int max, int value)
        {
            // Minimum and Maximum are set before Value because NumericUpDown throws
            // ArgumentOutOfRangeException when Value lies outside the current range.
            m_numericUpDown.Minimum = min;
            m_numericUpDown.Maximum = max;
            m_numericUpDown.Value = value;
        }

        public void SetValue(int value)
        {
            // The range is widened, not replaced, so a value outside it still fits. With range
            // 50..1000, SetValue(1200) raises Maximum to 1200 and keeps Minimum at 50.
            m_numericUpDown.Minimum = Math.Min(m_numericUpDown.Minimum, value);
            m_numericUpDown.Maximum = Math.Max(m_numericUpDown.Maximum, value);
            m_numericUpDown.Value = value;
        }

        public int GetValue()
        {
            return (int)m_numericUpDown.Value;
        }

        /// <summary>
        /// The constructor sets this to true, and both LayoutInfo and FillTableLayout read it.
        /// </summary>
        public bool ShowLabel { get; set; }


        private NumericUpDown m_numericUpDown;
        private FlowLayoutPanel m_panel;
    }
}
