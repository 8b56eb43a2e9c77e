/*
 * Shows XML in a form filled by an XmlEditorContainer. The container's Editor, not the container
 * itself, is added to Controls, and ShowXml replaces that editor's text directly.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.browser.EditorContainerFragment
{
    public partial class XmlEditorDialog : Form
    {
        XmlEditorContainer m_container;

        public XmlEditorDialog()
        {
            InitializeComponent();

            m_container = new XmlEditorContainer();
            m_container.Dock = DockStyle.Fill;

            this.Controls.Add(m_container.Editor);
        }

        public void ShowXml(string xml)
        {
            m_container.Editor.Text = xml;
        }
    }
}
