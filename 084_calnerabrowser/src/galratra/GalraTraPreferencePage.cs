/*
 * WinForms user control that hosts the WPF PreferencePageControl inside an ElementHost docked to
 * fill it, so the hub settings can appear in a WinForms preference dialog. Apply is forwarded to
 * the hosted control's SaveChanges. F1 on the host shows help topic 4015 and marks the event
 * handled.
 */
using BrowserControls;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace calnera.browser.galratra
{
    public class GalraTraPreferencePage : UserControl
    {
        #region fields
        private IContainer components;

        private ElementHost elementHost;

        private PreferencePageControl manageRepositoryControl;

        #endregion

        #region constructors
        public GalraTraPreferencePage()
        {
            this.InitializeComponent();
        }

        #endregion
        #region methods

        public void ApplyChanges()
        {
            // SaveChanges itself skips saving when no repository is selected.
            manageRepositoryControl.SaveChanges();
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            elementHost = new ElementHost();
            elementHost.HelpRequested += (s, e) =>
            {
                ContextHelpProvider.ShowHelp(4015);
                e.Handled = true;
            };

            manageRepositoryControl = new PreferencePageControl(new PreferencePageViewModel());
            this.SuspendLayout();

            // 
            // elementHost
            // 
            this.elementHost.Dock = DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Name = "GalraTraPreferences";
            this.elementHost.Size = new System.Drawing.Size(280, 345);
            this.elementHost.TabIndex = 0;
            this.elementHost.Text = "GalraTraPreferences";
            this.elementHost.Child = manageRepositoryControl;
            this.Controls.Add(this.elementHost);
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}
