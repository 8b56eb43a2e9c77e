using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Zenlelio.Micro.Copilot.ViewModels;

/// <summary>
/// A button in the copilot window, with an Identifier and an Action.
/// </summary>
public class CopilotButtonViewModel : ObservableObject
{
    private readonly Action<object?> buttonAction;


    public CopilotButtonViewModel(Action<object?> buttonAction)
    {
        // No CanExecute is given, so the command is always executable and passes its argument on
        // unchanged.
        this.ActionCommand = new RelayCommand<object?>(this.ExecuteAction);
        this.buttonAction = buttonAction;
    }

    public RelayCommand<object?> ActionCommand { get; }

    private void ExecuteAction(object? obj) => this.buttonAction.Invoke(obj);
}
