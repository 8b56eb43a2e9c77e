/*
 * Declares a closable window view model with a title, a visibility flag, and one content slot
 * filled by PushContent. It also declares Show and a matching stream of show requests.
 */
using System;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface IWindowViewModel : IClosable
    {
        string WindowTitle { get; set; }
        bool IsVisible { get; set; }

        void PushContent(IWindowContentViewModel content);

        IWindowContentViewModel Content { get; }

        IObservable<IWindowViewModel> WhenShowRequested { get; }

        void Show();
    }
}
