using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.runtime;

namespace calneraPro
{
    /// <summary>
    /// Contributes File/Open: the chosen image file opens as a document in a new viewer.
    /// </summary>
    public class OpenFilePlugin : IPlugin, IActionProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public void registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new OpenFileAction());
        }
    }

    /// <summary>
    /// Opens an image file through the open-file command. The file is the user data when one is
    /// given, else the one chosen in the file dialog.
    /// </summary>
    public class OpenFileAction : UIContributionInfo
    {
        public const string ID = "calnera.file.open";

        public OpenFileAction()
        {
            id = ID;
            label = "Open...";
            menubarPath = "File";
            tooltip = "Opens an image file";
            ShortcutKeys = Keys.Control | Keys.O;
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            string filename = userData as string;
            if (filename == null)
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Title = "Open", Filter = "Image stacks (*.sis)|*.sis|All files (*.*)|*.*" })
                {
                    if (dialog.ShowDialog(BrowserUI.MainWindow) != DialogResult.OK)
                    {
                        return;
                    }
                    filename = dialog.FileName;
                }
            }
            Browser.ExecuteCommand(Browser.CommandFactory.getOpenFileCommand(filename, new ViewerContextReference()));
        }
    }
}
