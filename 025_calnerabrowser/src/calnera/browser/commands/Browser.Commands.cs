using calnera.browser;
using calnera.browser.commands;

namespace calnera
{
    public static partial class Browser
    {
        /// <summary>
        /// Executes the command; a command on a document goes through the document's command
        /// stack, so it can be undone.
        /// </summary>
        public static bool ExecuteCommand(Command command)
        {
            Document document = command.ExecutionContext?.getDocument();
            if (document != null)
            {
                return CommandStack.Of(document).execute(command);
            }
            return command.canExecute() && command.execute();
        }
    }
}
