/*
 * Hint button whose hyperlink closes the popup and then asynchronously runs the object-style
 * editing action on the viewer context that was active at the click.
 */
using System.Windows;
using calnera.browser;
using Vision.Wpf.Controls;

namespace calnera.eveviewer.viewer
{
    public partial class SettingsBarHintButton : HintButton
    {
        public SettingsBarHintButton()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            IsPopupOpen = false;
            // The active viewer context is read now, at the click, and passed in; only the action
            // itself runs later.
            BrowserUI.RunAsync<string, ViewerContext>((id, context) => BrowserUI.ActionManager.runAction(id, context), "calnera.objectstoreui.wpf.actions.EditObjectStyle", BrowserUI.ViewerManager.getActiveViewerContext());
        }
    }
}
