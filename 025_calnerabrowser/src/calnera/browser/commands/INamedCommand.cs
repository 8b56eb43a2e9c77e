using System.Windows.Input;

namespace calnera.browser.commands
{
    /// <summary>
    /// A UI command with the name shown for it (a menu item, for instance).
    /// </summary>
    public interface INamedCommand : ICommand
    {
        string Name { get; }
    }
}
