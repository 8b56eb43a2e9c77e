/*
 * Plugs the AI model settings into the browser's preference dialog. On first request the page
 * creates its view model and a WPF control hosted in a Windows Forms ElementHost. It saves through
 * the model on apply and disposes both on close. Before saving, apply asks for confirmation when
 * AI model support is initialized and has running containers or an active download. The WPF
 * control opens hyperlinks from its markup through the shell.
 */
using calnera.analysis;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.analysisui.Properties;
using BrowserControls;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Navigation;
using Vision.Wpf.Controls;
using Control = System.Windows.Forms.Control;
using MessageBox = System.Windows.MessageBox;

namespace calnera.analysisui.preferences
{
    internal class AiModelPreferencePage : browser.PreferencePage
    {
        public const string Path = "calnera Cloud";

        private Control m_control;

        private AiModelPreferenceModel m_model = null;

        public virtual string getPreferencePagePath()
        {
            return Path;
        }

        public virtual Control getPreferencePageControl()
        {
            // Model and control are created together on first request and reused afterwards. After
            // onPreferencePageClose both are null, so reopening builds a new model that loads the
            // stored settings again.
            if (m_control == null)
            {
                m_model = new AiModelPreferenceModel();

                m_control = new System.Windows.Forms.Integration.ElementHost
                {
                    Child = new AiModelPreferencesControl
                    {
                        DataContext = m_model,
                    }
                };

                m_control.HelpRequested += (s, e) =>
                {
                    ContextHelpProvider.ShowHelp(4003);
                    e.Handled = true;
                };
            }

            return m_control;
        }

        public virtual void onPreferencePageClose()
        {
            m_control?.Dispose();
            m_control = null;

            m_model?.Dispose();
            m_model = null;
        }

        public virtual void onPreferencePageApply()
        {
            // Without a model the page was never shown, so there are no edits to save.
            if (m_model == null)
                return;

            try
            {
                var aiModelSupport = AiModelSupportProvider.AiModelSupport;

                // Confirmation is asked only when support is initialized and something is running
                // or downloading; cancelling returns without saving.
                if (aiModelSupport.IsInitialized)
                {
                    if (aiModelSupport.HasRunningContainers || aiModelSupport.ActiveDownload != null)
                    {
                        // Ask the user if it is ok to restart the kernels, etc...
                        string question = "Changing the configuration may cancel any running/queued AI model downloads and analysis operations. Do you want to apply the changes?";
                        string title = "Changing Configuration";
                        var result = MessageBox.Show(question, title, MessageBoxButton.OKCancel);
                        if (result == MessageBoxResult.Cancel)
                            return;
					}
                }
                
                // Runs the save on a thread-pool thread and blocks on its result, so apply returns
                // only after SaveSettingsAsync has finished. Any exception it throws is caught and
                // logged below.
                _ = Task.Run(() => m_model?.SaveSettingsAsync()).Result;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(AiModelPreferencePage)).Error("Error saving preferences", ex);
            }
        }

    }

    public partial class AiModelPreferencesControl : System.Windows.Controls.UserControl
    {
        public AiModelPreferencesControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute hands the URI to the system's default handler; any failure to
                // launch is ignored.
                var psi = new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true };
                System.Diagnostics.Process.Start(psi);
            }
            catch { }
        }
    }
}
