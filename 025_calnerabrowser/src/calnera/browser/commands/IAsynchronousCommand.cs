namespace calnera.browser.commands
{
    /// <summary>
    /// A command whose work ends after execute returns. The command stack records it only when
    /// it reports the end through ICommandStack.commandFinished; until then the stack is locked if
    /// it executed the command.
    /// </summary>
    public interface IAsynchronousCommand
    {
    }
}
