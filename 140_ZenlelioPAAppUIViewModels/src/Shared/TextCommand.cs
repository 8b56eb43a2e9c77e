/*
 * Pairs a caption with a command for display, building the command from an ICommand, a synchronous
 * action or a task-returning function.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenlelio.PA.App.UI.ViewModels.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public class TextCommand : ViewModelBase
    {
        /// <summary>
        /// Constructors assign the fields directly, so no change event is raised until the
        /// properties are set later.
        /// </summary>
        public TextCommand(ICommand command, string text)
        {
            _command = command;
            _text = text;
        }

        public TextCommand(Action action, string text)
        {
            // The action is wrapped in a TaskCommand that returns an already completed task, so it
            // runs synchronously.
            _command = new TaskCommand(_ =>
            {
                action.Invoke();
                return Task.CompletedTask;
            });
            _text = text;
        }

        public TextCommand(Func<Task> action, string text)
        {
            _command = new TaskCommand(_ =>
            {
                return action.Invoke();
            });
            _text = text;
        }

        public ICommand Command
        {
            get => _command;
            set => SetValue(ref _command, value, nameof(Command));
        }

        public string Text
        {
            get => _text;
            set => SetValue(ref _text, value, nameof(Text));
        }

        private ICommand _command;

        private string _text;
    }
}
