using System.Windows.Forms;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace calnera.browser.runtime
{
    /// <summary>
    /// Shows warnings and errors in a message box over the main window (on the UI thread). An
    /// error with solutions asks the user for one: the first solution is "OK"/"Yes", the second
    /// "No", and cancelling gives the default solution.
    /// </summary>
    public class MessageBoxErrorHandler : LogErrorHandler, IErrorHandler
    {
        public MessageBoxErrorHandler()
            : base(LogManager.GetLogger(typeof(MessageBoxErrorHandler)))
        {
        }

        void IErrorHandler.HandleWarning(string warning)
        {
            HandleWarning(warning);
            BrowserUI.RunUI(() => MessageBox.Show(BrowserUI.MainWindow, warning, Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning));
        }

        ErrorSolution IErrorHandler.HandleError(ErrorDescription error)
        {
            HandleError(error);
            string text = string.IsNullOrEmpty(error.MainInstruction) ? error.Message : error.MainInstruction + "\n\n" + error.Message;
            ErrorSolution[] solutions = error.Solutions ?? new ErrorSolution[0];
            if (solutions.Length < 2)
            {
                BrowserUI.RunUI(() => MessageBox.Show(BrowserUI.MainWindow, text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error));
                return solutions.Length == 1 ? solutions[0] : error.DefaultSolution;
            }
            text += "\n\n" + "Yes: " + solutions[0].Label + "\nNo: " + solutions[1].Label;
            DialogResult result = BrowserUI.RunUI(() => MessageBox.Show(BrowserUI.MainWindow, text, Caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error));
            if (result == DialogResult.Yes)
                return solutions[0];
            if (result == DialogResult.No)
                return solutions[1];
            return error.DefaultSolution;
        }

        private static string Caption => Browser.Product?.GetApplicationName() ?? "calnera";
    }
}
