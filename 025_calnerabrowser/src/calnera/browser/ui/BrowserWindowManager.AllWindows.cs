using System.Collections.Generic;

namespace calnera.browser.ui
{
    public partial class BrowserWindowManager
    {
        /// <summary>Every browser window of the program: the main window.</summary>
        public IEnumerable<IBrowserWindow> GetAllBrowserWindows()
        {
            if (BrowserUI.MainWindow is IBrowserWindow window)
                yield return window;
        }
    }
}
