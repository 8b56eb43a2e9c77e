/*
 * Declares asynchronous message boxes for errors, information and warnings. It also declares a
 * custom box that takes a TrayIconState and any number of commands and answers with an int.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface IDialogService
    {
        Task DisplayErrorAsync(string message);

        Task<int> DisplayCustomAsync(string title, string message, TrayIconState state, params MessageBoxCommand[] commands);

        Task DisplayInformationAsync(string title, string message);

        Task DisplayWarningAsync(string title, string message);
    }
}
