namespace calnera.browser.commands
{
    /// <summary>
    /// Makes commands by id; answers null for ids it does not know.
    /// </summary>
    public interface ICommandFactory
    {
        Command getCommand(string commandId, IContext context);
    }
}
