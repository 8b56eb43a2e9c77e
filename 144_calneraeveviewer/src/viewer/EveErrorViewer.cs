/*
 * Shows only a message, as a white, auto-sized label kept centred on a gray panel that fills this
 * panel. The inner panel serves as the display, keyboard and mouse control for the viewer. It
 * returns null for the layered pane and for the viewer settings.
 */
using System.Drawing;
using calnera.browser;
using calnera.browser.drawing;
using System.Windows.Forms;
using calnera.eveviewer.misc;

namespace calnera.eveviewer.viewer
{
    [System.ComponentModel.DesignerCategory("Generic")]
    class EveErrorViewer : Panel, ViewerControl
    {
        private Panel m_errorPanel;
        private Label m_errorLabel;

        public EveErrorViewer(string errorMessage)
        {
            m_errorPanel = new Panel();
            m_errorPanel.Dock = DockStyle.Fill;
            m_errorPanel.BackColor = Color.Gray;
            m_errorPanel.Resize += m_errorPanel_Resize;

            m_errorLabel = new Label();
            m_errorLabel.Text = errorMessage;
            m_errorLabel.TextAlign = ContentAlignment.MiddleCenter;
            m_errorLabel.ForeColor = Color.White;
            m_errorLabel.AutoSize = true;
            // Centres the label using the panel's size at construction time. Example: a 300-wide
            // panel with a 100-wide label gives x = 100.
            m_errorLabel.Location = new Point(m_errorPanel.Width / 2 - m_errorLabel.Width / 2, m_errorPanel.Height / 2 - m_errorLabel.Height / 2);
            m_errorPanel.Controls.Add(m_errorLabel);

            // ResumeLayout(false) restores layout without forcing an immediate layout pass.
            SuspendLayout();
            Controls.Add(m_errorPanel);
            ResumeLayout(false);
        }

        /// <summary>
        /// Docking to Fill changes the panel's size, so the label is recentred on every resize.
        /// </summary>
        private void m_errorPanel_Resize(object sender, System.EventArgs e)
        {
            m_errorLabel.Location = new Point(m_errorPanel.Width / 2 - m_errorLabel.Width / 2, m_errorPanel.Height / 2 - m_errorLabel.Height / 2);
        }

        public Control getControl()
        {
            return m_errorPanel;
        }

        public Control getKeyControl()
        {
            return m_errorPanel;
        }

        public LayeredPane getLayeredPane()
        {
            return null;
        }

        public Control getMouseControl()
        {
            return m_errorPanel;
        }

        object ViewerControl.GetViewerSettings()
        {
            return null;
        }
    }
}
