/*
 * Runs a fixed list of actions in order with the same parameter, as one command that is always
 * executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    /// <inheritdoc />
    /// <summary>
    ///     Represented a command composed of multiple commands.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        public CompositeCommand(IEnumerable<Action<object>> commands)
        {
            // ToList copies the sequence once, so later changes to it are not seen; a null
            // sequence throws here, while null entries are skipped by Execute.
            _commands = commands.ToList();
        }


        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            foreach (Action<object> command in _commands)
            {
                command?.Invoke(parameter);
            }
        }

        public event EventHandler CanExecuteChanged;


        private readonly IList<Action<object>> _commands;
    }
}
