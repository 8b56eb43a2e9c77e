/*
 * One row of the scenario list: a two-by-two table with the scenario's icon spanning both rows on
 * the left, and its name above its description on the right. The item keeps its own selected and
 * focused flags and paints its highlight from them in OnPaintBackground. Clicks on any child label
 * are forwarded to the item's own OnClick and OnDoubleClick, which take focus, mark the item
 * selected and then have the parent list raise ItemSelect or ItemDoubleClick. Selecting through
 * IsSelected notifies the parent, which deselects the previously selected item.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace importhandler.controls
{
    [DesignerCategory("Generic")]
    class ImportScenarioListviewItem : TableLayoutPanel
    {
        private importexportcore.ImportScenario m_scenario;
        private bool m_selected;
        private Label m_title, m_descr, m_icon;
        /// <summary>
        /// The owning list, which is told about selection and clicks; the item does not add itself
        /// to its Controls, AddScenario does.
        /// </summary>
        private ImportScenarioListview m_parent;
        private bool m_focused;

        public ImportScenarioListviewItem(ImportScenarioListview parent)
        {
            // Makes the panel selectable so that Focus in the click handlers can succeed and
            // OnGotFocus runs.
            SetStyle(ControlStyles.Selectable, true);
            m_parent = parent;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Dock = DockStyle.Top;
            this.Padding = new Padding(14, 5, 4, 5);

            // define table layout
            this.ColumnCount = 2;
            // Column 0 sizes to the 32x32 icon, and column 1 takes the remaining width for the two
            // text labels.
            this.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.RowCount = 2;
            this.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.RowStyles.Add(new System.Windows.Forms.RowStyle());

            m_title = new Label();
            m_title.AutoSize = true;
            m_title.BackColor = Color.Transparent;

            m_descr = new Label();
            m_descr.AutoSize = true;
            m_descr.ForeColor = SystemColors.GrayText;

            m_descr.BackColor = Color.Transparent;
            m_descr.BackColor = Color.Transparent;

            m_icon = new Label();
            m_icon.Size = new Size(32, 32);
            m_icon.BackColor = Color.Transparent;

            this.Controls.Add(m_icon, 0, 0);
            this.SetRowSpan(m_icon, 2);
            this.Controls.Add(m_title, 1, 0);
            this.Controls.Add(m_descr, 1, 1);

            // The labels cover most of the item, so their clicks are forwarded; otherwise clicking
            // the text or icon would not select the item.
            m_title.Click += new EventHandler(handleClick);
            m_descr.Click += new EventHandler(handleClick);
            m_icon.Click += new EventHandler(handleClick);
            m_title.DoubleClick += new EventHandler(handleDoubleClick);
            m_descr.DoubleClick += new EventHandler(handleDoubleClick);
            m_icon.DoubleClick += new EventHandler(handleDoubleClick);
        }

        public importexportcore.ImportScenario Scenario
        {
            get
            {
                return m_scenario;
            }
            set
            {
                m_scenario = value;
                // A null scenario blanks the title, the description and the icon.
                if (m_scenario == null)
                {
                    m_title.Text = String.Empty;
                    m_descr.Text = String.Empty;
                    m_icon.Image = null;
                }
                else
                {
                    m_title.Text = m_scenario.Name;
                    m_descr.Text = m_scenario.Description;
                    m_icon.Image = m_scenario.Image;
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_selected;
            }
            set
            {
                // The guard keeps repeated assignments from notifying the parent again. When
                // setSelectedItem sets this item back to true, the call returns here without
                // looping.
                if (m_selected != value)
                {
                    m_selected = value;
                    // Only the selected item is a tab stop, so tabbing into the list lands on it.
                    TabStop = value;
                    Invalidate();

                    if (m_selected)
                    {
                        // Only a change to true notifies the parent; a change to false comes from
                        // the parent itself when another item is chosen.
                        m_parent.setSelectedItem(this);
                    }
                }
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Focusing first lets OnGotFocus do the selection, and the explicit IsSelected covers
            // a failed Focus. The parent's ItemSelect is raised after the item's own Click
            // handlers have run.
            this.Focus();
            IsSelected = true;
            base.OnClick(e);
            m_parent.PerformSelectItem();
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            Focus();
            IsSelected = true;
            base.OnDoubleClick(e);
            m_parent.PerformItemDoubleClick();
        }

        /// <summary>
        /// Gaining focus selects an unselected item, so tabbing onto it selects it too. An item
        /// that is already selected only repaints, to switch to the focused colour pair.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            m_focused = true;
            if (m_selected)
            {
                Invalidate();
            }
            else
            {
                IsSelected = true;
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // Repaints so that a selected item drops back to the unfocused colour pair.
            m_focused = false;
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaint(e);
            using(SolidBrush b = new SolidBrush(this.BackColor))
    	    {
                e.Graphics.FillRectangle(b, ClientRectangle);
            }

            // A selected item gets a fill one pixel in from the edge and a border that leaves out
            // the four corner pixels. The focused state swaps in a different fill and border
            // colour pair.
            if (m_selected)
            {
                Color highlightColor = Color.FromArgb(0xFF, 0xEB, 0xF3, 0xFD);
                Color borderColor = Color.FromArgb(0xFF, 0xB8, 0xD6, 0xFB);
                if (m_focused)
                {
                    highlightColor = Color.FromArgb(0xFF, 0xCF, 0xE4, 0xFE);
                    borderColor = Color.FromArgb(0xFF, 0x84, 0xAC, 0xDD);
                }

                Rectangle rect = ClientRectangle;
                rect.X += 1;
                rect.Y += 1;
                rect.Width -= 2;
                rect.Height -= 2;
                using (SolidBrush b = new SolidBrush(highlightColor))
                {
                    e.Graphics.FillRectangle(b, rect);
                }
                // Example with a 200x40 client area: the fill covers (1,1) at size 198x38. After
                // this shrink, Right is 198 and Bottom is 38, the last filled column and row,
                // because DrawLine includes both end points. The top line then runs from x 2 to
                // 197 on y 1, leaving the corner pixel (1,1) unpainted.
                rect.Width -= 1;
                rect.Height -= 1;
                using (Pen p = new Pen(borderColor))
                {
                    e.Graphics.DrawLine(p, rect.Left + 1, rect.Top, rect.Right - 1, rect.Top);
                    e.Graphics.DrawLine(p, rect.Left + 1, rect.Bottom, rect.Right - 1, rect.Bottom);
                    e.Graphics.DrawLine(p, rect.Left, rect.Top + 1, rect.Left, rect.Bottom - 1);
                    e.Graphics.DrawLine(p, rect.Right, rect.Top + 1, rect.Right, rect.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// Forwards a child label's click to the item's own OnClick override, so a label click goes
        /// through the same path as clicking the item directly.
        /// </summary>
        void handleClick(object sender, EventArgs e)
        {
            OnClick(e);
        }

        void handleDoubleClick(object sender, EventArgs e)
        {
            OnDoubleClick(e);
        }
    }
}
