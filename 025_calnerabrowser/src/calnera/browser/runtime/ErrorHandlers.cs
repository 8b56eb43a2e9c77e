using System;
using System.Reflection;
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

        /// <summary>Whether this platform lacks WPF (Mono has no PresentationFramework).</summary>
        private static readonly bool WpfMissing = Type.GetType("System.Windows.FrameworkElement, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null;

        /// <summary>
        /// Reports an exception of what a user started (a menu entry, a palette) through
        /// Browser.ErrorHandler (only logged while none is set), so the program goes on.
        /// </summary>
        public static void ReportFailure(string what, Exception ex)
        {
            (Browser.ErrorHandler ?? new LogErrorHandler(LogManager.GetLogger(typeof(MessageBoxErrorHandler)))).HandleError(DescribeFailure(what, ex));
        }

        /// <summary>
        /// A licence refusal is told by its own message; a window that needs WPF as one that can't
        /// be shown here; anything else as what failed, with the error's type and message.
        /// </summary>
        public static ErrorDescription DescribeFailure(string what, Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            if (ex is imagecore.license.LicenseException)
                return new ErrorDescription(ex.Message, ex);
            string name = string.IsNullOrEmpty(what) ? "The action" : "\"" + what + "\"";
            string error = ex.GetType().Name + ": " + ex.Message;
            // Where WPF is missing, a type or assembly that can't be loaded is a WPF window or control.
            bool loadFailure = ex is TypeLoadException || ex is BadImageFormatException
                || ex is System.IO.IOException && ex.Message.StartsWith("Could not load file or assembly");
            if (WpfMissing && loadFailure)
                return new ErrorDescription(name + " needs WPF, which can't be shown here (" + error + ").", ex);
            return new ErrorDescription(name + " failed: " + error, ex);
        }
    }
}
