using System;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.eveviewer.tools
{
    /// <summary>
    /// The tool window of the object split tool: lists the objects the drawn split line cuts, lets
    /// one be dropped from the split, and applies or clears the split.
    /// </summary>
    class SplitDialog : Form
    {
        private readonly ObjectSplitInteractor m_interactor;
        private readonly ListBox m_splitList = new ListBox { Dock = DockStyle.Fill };
        private readonly Label m_warning = new Label { Dock = DockStyle.Top, ForeColor = Color.DarkRed, Visible = false, Text = "A split is still running." };
        private readonly Button m_apply = new Button { Text = "Split", Enabled = false };
        private readonly Button m_remove = new Button { Text = "Remove", Enabled = false };
        private readonly Button m_clear = new Button { Text = "Clear", Enabled = false };

        public SplitDialog(ObjectSplitInteractor interactor)
        {
            m_interactor = interactor;
            Text = "Split Objects";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { m_apply, m_remove, m_clear });
            Controls.Add(m_splitList);
            Controls.Add(m_warning);
            Controls.Add(buttons);
            m_splitList.DisplayMember = nameof(ObjectIntersection.ObjectName);
            m_splitList.SelectedIndexChanged += (s, e) =>
            {
                m_remove.Enabled = m_splitList.SelectedItem != null;
                if (m_splitList.SelectedItem is ObjectIntersection selected)
                    m_interactor.SelectItem(selected.ObjectId);
            };
            m_apply.Click += (s, e) => m_interactor.ApplySplit();
            m_clear.Click += (s, e) => m_interactor.ClearSplit();
            m_remove.Click += (s, e) =>
            {
                if (m_splitList.SelectedItem is ObjectIntersection selected)
                    m_interactor.RemoveAnnotationFromSplit(selected.ObjectId);
            };
        }

        /// <summary>Tells that a split cannot start while another one runs.</summary>
        public void ShowSplitRunningWarning()
        {
            m_warning.Visible = true;
        }

        /// <summary>Shows the objects of the split; null: no split drawn.</summary>
        internal void SetObjectSplitProperties(ObjectSplittingProperties properties)
        {
            m_warning.Visible = false;
            m_splitList.Items.Clear();
            if (properties != null)
            {
                foreach (ObjectIntersection split in properties.SortedSplits)
                    m_splitList.Items.Add(split);
            }
            m_apply.Enabled = m_clear.Enabled = m_splitList.Items.Count > 0;
            m_remove.Enabled = false;
        }
    }
}
