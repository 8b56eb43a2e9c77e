/*
 * A scrolling list of import scenarios in two groups, common and advanced, with headings shown
 * only once both groups hold an item. Every child is docked to the top, so the highest Controls
 * index docks first and sits topmost on screen. AddScenario places each item by choosing its index
 * relative to three fixed controls that RemoveAll re-adds. An item becomes selected through its
 * IsSelected setter, which calls setSelectedItem here to deselect the previous item. Item clicks
 * come back through PerformSelectItem and PerformItemDoubleClick, which raise ItemSelect and
 * ItemDoubleClick.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace importhandler.controls
{
    [DesignerCategory("Generic")]
    class ImportScenarioListview : System.Windows.Forms.Panel
    {
        /// <summary>
        /// Set by AddScenario and cleared only by RemoveAll, so once both are true the headings
        /// stay visible until the list is emptied.
        /// </summary>
        bool hasCommonItems = false, hasAdancedItemds = false;
        private Label m_commonScenarios;
        private Label m_advacedScenarios;
        private Control m_separator;
        private ImportScenarioListviewItem m_selectedItem;

        public ImportScenarioListview()
        {
            m_commonScenarios = new Label();
            m_commonScenarios.AutoSize = true;
            m_commonScenarios.Text = "common scenarios";
            m_commonScenarios.Dock = DockStyle.Top;
            m_commonScenarios.ForeColor = SystemColors.GrayText;
            m_commonScenarios.Padding = new Padding(4);

            m_advacedScenarios = new Label();
            m_advacedScenarios.AutoSize = true;
            m_advacedScenarios.Text = "advanced scenarios";
            m_advacedScenarios.Dock = DockStyle.Top;
            m_advacedScenarios.ForeColor = SystemColors.GrayText;
            m_advacedScenarios.Padding = new Padding(4);

            // A Label used only as a 2-pixel strip, whose line paintSeparator draws on its lower
            // row (Height - 1 = 1).
            m_separator = new Label();
            m_separator.Height = 2;
            m_separator.Dock = DockStyle.Top;
            m_separator.Paint += new PaintEventHandler(paintSeparator);

            AutoScroll = true;
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;

            RemoveAll();
        }

        public void RemoveAll()
        {
            // Re-adding in this order gives the advanced heading index 0, the separator 1 and the
            // common heading 2. On screen the common heading is therefore on top, then the
            // separator, then the advanced heading.
            Controls.Clear();
            Controls.Add(m_advacedScenarios);
            Controls.Add(m_separator);
            Controls.Add(m_commonScenarios);

            hasCommonItems = false;
            hasAdancedItemds = false;
            m_selectedItem = null;
            setGroupsVisible(false);
        }

        public void AddScenario(importexportcore.ImportScenario scenario)
        {
            if (scenario == null) { return; }

            // Add appends the item at the highest index, and SetChildIndex below then moves it
            // into its group.
            ImportScenarioListviewItem item = new ImportScenarioListviewItem(this);
            item.Scenario = scenario;
            Controls.Add(item);
           
            if (scenario.IsCommon)
            {
                // Increment the iterator to put the common scenarios
                int iterator = this.Controls.IndexOf(m_separator);
                // Inserting right after the separator pushes earlier common items toward the
                // heading. With common items A then B, the indices run separator, B, A, heading,
                // so the screen shows heading, A, B: items keep their insertion order.
                this.Controls.SetChildIndex(item, iterator + 1);
                hasCommonItems = true;
            }
            else
            {
                // Index 0 docks last, so each new advanced item lands below every other control,
                // under the advanced heading.
                this.Controls.SetChildIndex(item, 0);
                hasAdancedItemds = true;
            }

            // Display the groups title when they both have one item at least
            if (hasAdancedItemds && hasCommonItems)
            {
                // The control one index below the common heading is the first common item added,
                // which is the topmost item on screen. Its AutoScrollOffset is set to the
                // heading's height, which ScrollControlIntoView uses for that item.
                setGroupsVisible(true);
                // Autoscroll offest
                Controls[this.Controls.IndexOf(m_commonScenarios) - 1].AutoScrollOffset = new Point(0, m_commonScenarios.Height);
            }
        }

        public importexportcore.ImportScenario SelectedItem
        {
            get
            {
                if (m_selectedItem == null)
                {
                    return null;
                }
                return m_selectedItem.Scenario;
            }
        }

        public void SelectFirst()
        {
            // Walks from the highest index down because that is the topmost control on screen. The
            // as-cast skips the three fixed controls, so this picks the first common item, or the
            // first advanced item when there are none, and does nothing on an empty list.
            for (int i = this.Controls.Count - 1; i >= 0; i--)
            {
                ImportScenarioListviewItem item = this.Controls[i] as ImportScenarioListviewItem;
                if (item != null)
                {
                    // Focus already selects the item through its OnGotFocus. Setting IsSelected as
                    // well covers a Focus call that fails because the control cannot take focus.
                    item.Focus();
                    item.IsSelected = true;
                    PerformSelectItem();
                    break;
                }
            }
        }

        public event EventHandler ItemDoubleClick;

        public event EventHandler ItemSelect;

        public void PerformItemDoubleClick()
        {
            if (ItemDoubleClick != null)
            {
                ItemDoubleClick(this, EventArgs.Empty);
            }
        }

        public void PerformSelectItem()
        {
            if (ItemSelect != null)
            {
                ItemSelect(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called from an item's IsSelected setter when it turns true. Example: with A selected,
        /// B.IsSelected = true calls this with B. A.IsSelected = false then only clears A, and
        /// B.IsSelected = true finds B already selected and returns. Passing null clears the
        /// selection.
        /// </summary>
        internal void setSelectedItem(ImportScenarioListviewItem selectedItem)
        {
            if (m_selectedItem != null)
            {
                m_selectedItem.IsSelected = false;
            }
            m_selectedItem = selectedItem;
            if (m_selectedItem != null)
            {
                m_selectedItem.IsSelected = true;
                ScrollControlIntoView(m_selectedItem);
            }
        }

        private void setGroupsVisible(bool visible)
        {
            m_advacedScenarios.Visible = visible;
            m_separator.Visible = visible;
            m_commonScenarios.Visible = visible;
        }

        private void paintSeparator(object sender, PaintEventArgs e)
        {
            int middle = m_separator.Height - 1;
            e.Graphics.DrawLine(SystemPens.ControlLight, 0, middle, m_separator.Width, middle);
        }
    }
}
