/*
 * Adds an Object Name item for object source operations that support a name pattern, and lets the
 * user edit that pattern in a dialog. OnMenuOpening ties the item's enabled state to whether
 * settings are editable.
 */
using System;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui.dialogs;

namespace calnera.analysisui.controls
{
    internal class ObjectSourceAdapter : IOperationActionAdapter
    {
        private readonly IOperationActionOwner m_owner;
        private ToolStripMenuItem m_setObjectNamePatternMenuItem;

        public ObjectSourceAdapter(IOperationActionOwner owner)
        {
            this.m_owner = owner;
        }

        public void Init(ToolStripItemCollection toolStripItemCollection)
        {
            var op = this.m_owner.OperationAdapter.Operation as ObjectSourceOperation;
            if (op != null && op.SupportsObjectNamePattern())
            {
                this.m_setObjectNamePatternMenuItem = new ToolStripMenuItem("Object Name...");
                this.m_setObjectNamePatternMenuItem.Click += this.OnSetObjectName_Click;
                toolStripItemCollection.Add(this.m_setObjectNamePatternMenuItem);
            }
        }

        public void OnMenuOpening(bool settingsEditable)
        {
            if (this.m_owner.OperationAdapter.Operation is ObjectSourceOperation && this.m_setObjectNamePatternMenuItem != null)
            {
                this.m_setObjectNamePatternMenuItem.Enabled = settingsEditable;
            }
        }

        private void OnSetObjectName_Click(object sender, EventArgs e)
        {
            var osop = this.m_owner.OperationAdapter.Operation as ObjectSourceOperation;
            // The operation is read again at click time; if it is not an ObjectSourceOperation the
            // click does nothing.
            if (osop == null)
                return;

            using (var dlg = new ObjectNameDialog())
            {
                // The dialog starts from the current pattern, and the pattern is written back only
                // when the dialog returns OK; cancelling leaves it unchanged.
                dlg.Pattern = osop.ObjectNamePattern;

                if (dlg.ShowDialog(this.m_owner.ViewPart.SettingsControl) == DialogResult.OK)
                {
                    osop.ObjectNamePattern = dlg.Pattern;
                }
            }
        }
    }
}
