using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// Shows the registered preference pages in a tree of their paths. OK and Apply apply every
    /// page shown so far; closing the dialog closes them.
    /// </summary>
    public class PreferencesDialog : Form
    {
        private readonly TreeView m_tree = new TreeView();
        private readonly Panel m_pagePanel = new Panel();
        private readonly List<PreferencePage> m_shownPages = new List<PreferencePage>();

        public PreferencesDialog(IList<PreferencePage> pages, PreferencePage selected)
        {
            Text = "Preferences";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(760, 520);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            m_tree.Dock = DockStyle.Left;
            m_tree.Width = 200;
            m_tree.HideSelection = false;
            m_tree.AfterSelect += (s, e) => ShowPage(e.Node?.Tag as PreferencePage);
            m_pagePanel.Dock = DockStyle.Fill;
            m_pagePanel.Padding = new Padding(8);

            FlowLayoutPanel buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 40,
                Padding = new Padding(4),
            };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button apply = new Button { Text = "Apply" };
            Button ok = new Button { Text = "OK" };
            apply.Click += (s, e) => ApplyPages();
            // Applied before the result is set: setting it closes the dialog, which closes the pages.
            ok.Click += (s, e) =>
            {
                ApplyPages();
                DialogResult = DialogResult.OK;
            };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(apply);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(m_pagePanel);
            Controls.Add(m_tree);
            Controls.Add(buttons);

            TreeNode selectedNode = null;
            foreach (PreferencePage page in pages)
            {
                TreeNodeCollection level = m_tree.Nodes;
                TreeNode node = null;
                foreach (string part in page.getPreferencePagePath().Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    node = level.Cast<TreeNode>().FirstOrDefault(n => n.Text == part) ?? level.Add(part);
                    level = node.Nodes;
                }
                if (node == null)
                    continue;
                node.Tag = page;
                if (page == selected)
                    selectedNode = node;
            }
            m_tree.ExpandAll();
            m_tree.SelectedNode = selectedNode ?? FirstPageNode(m_tree.Nodes);
        }

        /// <summary>The page whose control is shown, or null.</summary>
        public PreferencePage CurrentPage { get; private set; }

        private static TreeNode FirstPageNode(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag is PreferencePage)
                    return node;
                TreeNode child = FirstPageNode(node.Nodes);
                if (child != null)
                    return child;
            }
            return null;
        }

        private void ShowPage(PreferencePage page)
        {
            m_pagePanel.Controls.Clear();
            CurrentPage = page;
            if (page == null)
                return;
            Control control;
            try
            {
                control = page.getPreferencePageControl();
            }
            catch (Exception ex)
            {
                // A page hosting WPF fails here where its WPF assemblies can't be loaded (Mono):
                // it says so, and the other pages stay usable.
                m_pagePanel.Controls.Add(new Label
                {
                    Dock = DockStyle.Fill,
                    Text = "This page can't be shown here.\n\n" + ex.Message,
                });
                return;
            }
            if (!m_shownPages.Contains(page))
                m_shownPages.Add(page);
            if (control == null)
                return;
            control.Dock = DockStyle.Fill;
            m_pagePanel.Controls.Add(control);
        }

        /// <summary>Applies every page shown since the dialog opened.</summary>
        public void ApplyPages()
        {
            foreach (PreferencePage page in m_shownPages)
                page.onPreferencePageApply();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_pagePanel.Controls.Clear();
            foreach (PreferencePage page in m_shownPages)
                page.onPreferencePageClose();
            m_shownPages.Clear();
            base.OnFormClosed(e);
        }
    }
}
