using calnera.browser.runtime;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// The error handler of dialogs and the jobs they start: errors in a message box over the main
    /// window (see MessageBoxErrorHandler); warnings too, unless showWarnings is false, then they
    /// are only logged.
    /// </summary>
    public class DialogErrorHandler : MessageBoxErrorHandler, IErrorHandler
    {
        private readonly bool m_showWarnings;

        public DialogErrorHandler()
            : this(true)
        {
        }

        public DialogErrorHandler(bool showWarnings)
        {
            m_showWarnings = showWarnings;
        }

        void IErrorHandler.HandleWarning(string warning)
        {
            if (m_showWarnings)
                ((IErrorHandler)new MessageBoxErrorHandler()).HandleWarning(warning);
            else
                HandleWarning(warning);
        }
    }
}
