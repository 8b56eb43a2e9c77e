/*
 * Wraps actions in commands that also carry a display Name, exposed through the single
 * INamedCommand interface. Create without a canExecute delegate builds on RelayCommandCanExecute,
 * and Create with one builds on RelayCommandWithManager, each in a plain form and a
 * typed-parameter form. Noop yields a command that is permanently disabled. The factory methods
 * never pass an exception handler, so each wrapped base receives null for it. Name is a required
 * init property, so every command gets it in the object initializer at creation and it cannot
 * change afterwards.
 */
using calnera.browser.commands;
namespace calnera.analysis.ui.wpf
{
    public static class NamedCommands
    {
        public static INamedCommand Noop(string name)
        {
            return new NoopCommand { Name = name };
        }

        public static INamedCommand Create(string name, Action execute)
        {
            return new NamedCommand(execute) { Name = name };
        }

        public static INamedCommand Create<T>(string name, Action<T> execute)
        {
            return new NamedCommand<T>(execute) { Name = name };
        }

        public static INamedCommand Create(string name, Action execute, Func<bool> canExecute)
        {
            return new NamedCommandWithManager(execute, canExecute) { Name = name };
        }

        public static INamedCommand Create<T>(string name, Action<T> execute, Predicate<T> canExecute)
        {
            return new NamedCommandWithManager<T>(execute, canExecute) { Name = name };
        }

        private class NoopCommand : INamedCommand
        {
            public required string Name { get; init; }

            /// <summary>
            /// CanExecute never changes for this command, so the accessors discard handlers instead
            /// of storing them; subscribers are never called and no reference to them is kept.
            /// </summary>
            public event EventHandler? CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object? parameter)
            {
                return false;
            }

            public void Execute(object? parameter)
            {
            }
        }

        /// <summary>
        /// Adds only the Name to the base command; execution and enablement come entirely from the
        /// base.
        /// </summary>
        private class NamedCommand : Vision.Wpf.Controls.RelayCommandCanExecute, INamedCommand
        {
            public NamedCommand(Action execute, Action<Exception>? exceptionHandler = null) : base(execute, exceptionHandler)
            {
            }

            public required string Name { get; init; }
        }

        private class NamedCommand<T> : Vision.Wpf.Controls.RelayCommandCanExecute<T>, INamedCommand
        {
            public NamedCommand(Action<T> execute, Action<Exception>? exceptionHandler = null) : base(execute, exceptionHandler)
            {
            }

            public required string Name { get; init; }
        }

        private class NamedCommandWithManager : Vision.Wpf.Controls.RelayCommandWithManager, INamedCommand
        {
            public NamedCommandWithManager(Action execute, Func<bool> canExecute, Action<Exception>? exceptionHandler = null) : base(execute, canExecute, exceptionHandler)
            {
            }

            public required string Name { get; init; }
        }

        private class NamedCommandWithManager<T> : Vision.Wpf.Controls.RelayCommandWithManager<T>, INamedCommand
        {
            public NamedCommandWithManager(Action<T> execute, Predicate<T> canExecute, Action<Exception>? exceptionHandler = null) : base(execute, canExecute, exceptionHandler)
            {
            }

            public required string Name { get; init; }
        }
    }
}
