using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// A command whose failing action is handed to the exception handler instead of reaching the
    /// UI.
    /// </summary>
    internal class RelayCommandNoThrow : RelayCommand
    {
        public RelayCommandNoThrow(Action<object> execute, Action<Exception> handleException)
            : base(parameter =>
            {
                try
                {
                    execute(parameter);
                }
                catch (Exception ex)
                {
                    handleException(ex);
                }
            })
        {
        }
    }
}
