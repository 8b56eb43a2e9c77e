using BrowserControls;

using System.Windows;

namespace calnera.browser.GenericExporter
{
    public partial class ExporterWindow
    {
        public ExporterWindow()
        {
            InitializeComponent();
        }

        public int ContextHelpId
        {
            get;
            set;
        }

        private void Help_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            ContextHelpProvider.ShowHelp(ContextHelpId);
        }

        /// <summary>
        /// Flipping SizeToContent to Manual and back makes WPF measure the window again, and
        /// MinHeight is then pinned to the new height so the content is not cut off.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {   
            // This little kludge is to handle a WPF bug I can't get to the bottom of: if a window's size is
            // set to automatic (to its content), the window would often appear to small, cutting off most of
            // the content. Because there was constantly a scroll bar showing.
            // See e.g. https://stackoverflow.com/questions/13769316/windowsize-to-content-does-not-work-after-resizing
            if (e.HeightChanged)
            {
                // Cleared first so the old minimum cannot keep the window taller than its content
                // while it is resized.
                MinHeight = 0;
                this.SizeToContent = SizeToContent.Manual; // Force window to revert back to width = height = 0 
                this.SizeToContent = SizeToContent.Height; // And auto-size the window
                MinHeight = ActualHeight;
            }
        }
    }
}
