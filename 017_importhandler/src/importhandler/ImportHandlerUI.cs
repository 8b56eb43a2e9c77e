/*
 * Supplies the UI callbacks ImportHandlerCore needs: dialogs shown through the window manager, an
 * error handler that reports through dialogs, and no save when an import finishes.
 * CheckInitialized creates the single instance and passes it to ImportHandlerCore.Init on the
 * first call; later calls do nothing.
 */
using System.Windows.Forms;
using static calnera.BrowserUI;
using calnera.ImageAbstraction;

namespace importhandler
{
    class ImportHandlerUI : ImportHandlerCore.Instance
    {
        static ImportHandlerUI _instance = null;

        public static void CheckInitialized()
        {
            if (_instance == null)
            {
                _instance = new ImportHandlerUI();
                ImportHandlerCore.Init(_instance);
            }
        }

        public override DialogResult ShowDialog(Form dialog)
        {
            return WindowManager.showDialog(dialog);
        }

        public override bool HasTileSorter()
        {
            return ActionManager.getAction("tilesorter.showTileSorter") == null ? true : false;
        }

        public override bool SaveOnFinish()
        {
            return false;
        }

        public override IErrorHandler GetErrorHandler()
        {
            return new calnera.browser.DialogErrorHandler(true);
        }
    }
}
