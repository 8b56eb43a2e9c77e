/*
 * A WPF wait window that refuses to close until its background work finishes. With initOnly it
 * waits for the AI model support service to start. Otherwise it creates an Experiment with AI
 * model support from PipelineDescriptor and exposes it via Experiment. The work starts on Loaded,
 * the window closes itself when done, and OnClosing cancels every close attempt before then.
 */
using System.Windows;
using System.ComponentModel;

using calnera.analysis;
using calnera.analysis.ui;
using calnera.analysisui.documents;

namespace calnera.analysisui.viewpanel
{
    public partial class InitAiModelStoreDilaog : Window
    {
        public InitAiModelStoreDilaog( bool initOnly )
        {
            InitializeComponent( );
            if ( initOnly )
            {
                Loaded += LoadingDLOP_Loaded;
            }
            else
            {
                Loaded += LoadingPipelineDialog_Loaded;
            }
        }

        private bool m_canClose = false;

        /// <summary>
        /// Must be set before the window loads, because the non-init path reads it in its Loaded
        /// handler.
        /// </summary>
        public PipelineDescriptor PipelineDescriptor { get; set; }

        public Experiment Experiment { get; private set; }

        private async void LoadingPipelineDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Experiment = await Experiment.CreateWithAiModelSupportAsync(PipelineDescriptor, new calnera.browser.runtime.MessageBoxErrorHandler());

            m_canClose = true;
            Close();
        }

        private async void LoadingDLOP_Loaded(object sender, RoutedEventArgs e)
        {
            // this window stays open until the model store service is running
            await AiModelSupportProvider.AiModelSupport.StartAsync();
                
            m_canClose = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!m_canClose)
            {
                e.Cancel = true;
                return;
            }
            base.OnClosing(e);
        }
    }
}
