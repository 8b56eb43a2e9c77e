/*
 * Header control for an operation that passes mouse gestures on its label to the
 * OperationViewModel in its DataContext.
 */
using System.Windows.Controls;
using System.Windows.Input;
using calnera.analysis.core;

namespace calnera.analysisui.wpf;

public partial class OperationHeader : UserControl
{
    public OperationHeader()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A left double-click runs the rename command, but only if the command can execute at that
    /// moment.
    /// </summary>
    private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left)
        {
            return;
        }

        if (DataContext is OperationViewModel operationViewModel)
        {
            if (operationViewModel.RenameCmd.CanExecute(null))
            {
                operationViewModel.RenameCmd.Execute(null);
            }
        }
    }

    /// <summary>
    /// The first click of a double-click also arrives with ClickCount 1, so it can show results
    /// too. Results are shown only for finished or cancelled operations that allow it.
    /// </summary>
    private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount != 1)
        {
            return;
        }

        if (DataContext is OperationViewModel operationViewModel)
        {
            if (operationViewModel.State == OperationState.Finished || operationViewModel.State == OperationState.Cancelled)
            {
                if (operationViewModel.CanShowResult)
                {
                    operationViewModel.ShowResult = true;
                }
            }
        }
    }
}
