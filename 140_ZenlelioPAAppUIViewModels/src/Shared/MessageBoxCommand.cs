/*
 * Describes one message box button: its caption, the command it runs, and flags marking it primary
 * or destructive, each raising change notification when set.
 */
using System.Windows.Input;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public class MessageBoxCommand : ViewModelBase
    {
        /// <summary>
        /// Each setter goes through SetValue, so assigning an equal value raises no change event.
        /// </summary>
        public bool Destructive
        {
            get => _destructive;
            set => SetValue(ref _destructive, value, nameof(Destructive));
        }

        public bool Primary
        {
            get => _primary;
            set => SetValue(ref _primary, value, nameof(Primary));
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

        private bool _destructive;
        private bool _primary;
        private ICommand _command;
        private string _text;
    }
}
