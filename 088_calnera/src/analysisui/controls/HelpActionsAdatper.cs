/*
 * Adds a context-menu item that opens context help for the operation, but only when its descriptor
 * carries a valid help id. The click handler passes that same help id to ContextHelpProvider;
 * OnMenuOpening has nothing to refresh.
 */
using System;
using System.Windows.Forms;
using BrowserControls;
using TeltaTec.Resources;
using calnera.analysis;

namespace calnera.analysisui.controls
{
    internal class HelpActionsAdatper : IOperationActionAdapter
    {
        private readonly IOperationActionOwner m_owner;

        public HelpActionsAdatper(IOperationActionOwner owner)
        {
            this.m_owner = owner;
        }

        public void Init(ToolStripItemCollection toolStripItemCollection)
        {
            var descriptor = this.m_owner.OperationAdapter.OperationDescriptor;
            if (HelpIds.IsValid(descriptor.HelpId))
            {
                // A separator goes in first only if the menu already has items and the last one is
                // not a separator, so separators are never doubled and never lead the menu.
                if (toolStripItemCollection.Count > 0 && !(toolStripItemCollection[toolStripItemCollection.Count - 1] is ToolStripSeparator))
                {
                    toolStripItemCollection.Add(new ToolStripSeparator() { Name = "help" });
                }

                var helpOperationToolStripMenuItem = new ToolStripMenuItem(string.Format("Help about {0}", descriptor.Name));
                helpOperationToolStripMenuItem.Image = Images16.Help;
                helpOperationToolStripMenuItem.Click += this.handleHelpClick;
                toolStripItemCollection.Add(helpOperationToolStripMenuItem);
            }
        }

        public void OnMenuOpening(bool settingsEditable)
        {

        }

        private void handleHelpClick(object sender, EventArgs args)
        {
            ContextHelpProvider.ShowHelp(this.m_owner.OperationAdapter.OperationDescriptor.HelpId);
        }
    }
}
