using System;
using System.Drawing;
using System.Windows.Forms;
using importexportcore.util;

namespace importhandler.controls
{
    /// <summary>
    /// Edits one target image set of an import: its name, which the import gives the image set it
    /// writes. Changes go straight into the <see cref="ScopeInfo"/>.
    /// </summary>
    internal class ScopeEditorControl : UserControl
    {
        private readonly Label m_label = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 3) };
        private readonly TextBox m_name = new TextBox { Anchor = AnchorStyles.Left | AnchorStyles.Right };
        private TargetScopeInfo m_scopeInfo;

        public ScopeEditorControl()
        {
            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, RowCount = 1, Dock = DockStyle.Fill };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.Controls.Add(m_label, 0, 0);
            layout.Controls.Add(m_name, 1, 0);
            Controls.Add(layout);
            Size = new Size(400, 30);
            m_name.TextChanged += (s, e) =>
            {
                if (m_scopeInfo != null)
                    m_scopeInfo.Name = m_name.Text;
            };
        }

        public TargetScopeInfo ScopeInfo
        {
            get { return m_scopeInfo; }
            set
            {
                m_scopeInfo = null;
                m_label.Text = value == null ? string.Empty : "Image set " + (value.Index + 1) + ":";
                m_name.Text = value?.Name ?? string.Empty;
                m_scopeInfo = value;
            }
        }
    }
}
