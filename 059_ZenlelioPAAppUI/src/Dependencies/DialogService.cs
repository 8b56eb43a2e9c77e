/*
 * Shows modal dialogs: a system message box for errors, and a ThemedMessageBox for information,
 * warnings and custom choices. Every method first awaits UIHelper.Thread before creating any
 * window. Each themed variant pairs its box with a TaskCompletionSource. Either a button or the
 * window's Closed event completes it, whichever comes first, and the method returns that task
 * after the modal ShowDialog call.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using Zenlelio.PA.App.UI.Resources;
using Zenlelio.PA.App.UI.ViewModels.Resources;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Helpers;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.App.UI.Views;

namespace Zenlelio.PA.App.UI.Dependencies
{
    public class DialogService : IDialogService
    {
        private static readonly ILogger Log = LogManager.GetLogger("DialogService");

        public async Task DisplayErrorAsync(string message)
        {
            await UIHelper.Thread;
            // Exceptions from showing the box are logged and swallowed, so the returned task still
            // completes successfully.
            try
            {
                MessageBox.Show(message, Translations.MessageBoxTitleNoticeMessageTitle, MessageBoxButton.OK);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
        
        /// <summary>
        /// Returns the zero-based index of the pressed command. It returns -1 when the box closes
        /// without a button press, for example through the title bar.
        /// </summary>
        public async Task<int> DisplayCustomAsync(string title, string message, TrayIconState state, params MessageBoxCommand[] commands)
        {
            await UIHelper.Thread;

            TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();
            ThemedMessageBox themedMessageBox = new ThemedMessageBox();
            // This also fires after a button has closed the box. TrySetResult then returns false,
            // so the button index set earlier is kept.
            themedMessageBox.Closed += (sender, args) =>
            {
                tcs.TrySetResult(-1);
            };

            themedMessageBox.Message = message;
            themedMessageBox.Title = title;
            themedMessageBox.IconState = state;

            int i = 0;
            foreach (MessageBoxCommand command in commands)
            {
                // Copies the counter on each iteration so every closure keeps its own index; with
                // three commands they get 0, 1 and 2.
                int thisIndex = i++;
                var original = command.Command;
                // Replaces the caller's command in place with a composite that holds the original
                // command first and the completion step second. If the same MessageBoxCommand is
                // passed again, the earlier composite is wrapped too.
                command.Command = new CompositeCommand(new Action<object>[]
                {
                    new Action<object>(d =>
                    {
                        original?.Execute(d);
                    }),
                    new Action<object>(d =>
                    {
                        // Only the first completion closes the box; any later attempt finds the
                        // task already set.
                        if (tcs.TrySetResult(thisIndex))
                        {
                            themedMessageBox.Close();
                        }
                    })
                });
                themedMessageBox.ButtonCommands.Add(command);
            }

            // ShowDialog blocks until the box closes. By then the task already holds a result, so
            // the await returns at once.
            themedMessageBox.ShowDialog();
            return await tcs.Task;
        }
        
        public async Task DisplayInformationAsync(string title, string message)
        {
            await UIHelper.Thread;
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            ThemedMessageBox themedMessageBox = new ThemedMessageBox();
            themedMessageBox.Closed += (sender, args) =>
            {
                tcs.TrySetResult(null);
            };

            themedMessageBox.Message = message;
            themedMessageBox.Title = title;
            themedMessageBox.IconState = TrayIconState.Information;

            // The OK button only closes the box; the Closed handler above completes the task.
            themedMessageBox.ButtonCommands.Add(new MessageBoxCommand()
            {
                Text = "OK",
                Primary = true,
                Command = new TaskCommand(_ =>
                {
                    themedMessageBox.Close();
                    return Task.CompletedTask;
                })
            });

            themedMessageBox.ShowDialog();
            await tcs.Task;
        }

        public async Task DisplayWarningAsync(string title, string message)
        {
            await UIHelper.Thread;
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            ThemedMessageBox themedMessageBox = new ThemedMessageBox();
            themedMessageBox.Closed += (sender, args) =>
            {
                tcs.TrySetResult(null);
            };

            themedMessageBox.Message = message;
            themedMessageBox.Title = title;
            themedMessageBox.IconState = TrayIconState.Warning;

            themedMessageBox.ButtonCommands.Add(new MessageBoxCommand()
            {
                Text = "OK",
                Primary = true,
                Command = new TaskCommand(_ =>
                {
                    themedMessageBox.Close();
                    return Task.CompletedTask;
                })
            });

            themedMessageBox.ShowDialog();
            await tcs.Task;
        }

    }
}
