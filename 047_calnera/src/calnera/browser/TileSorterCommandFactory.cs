/*
 * Maps a command id to a new OpenTileSorterCommand bound to the given context, and returns null
 * for any other id.
 */
using calnera.browser.commands;

namespace calnera.browser
{
  class TileSorterCommandFactory : ICommandFactory
  {
    public TileSorterCommandFactory()
    {
    }

    public Command getCommand(string commandId, IContext context)
    {
      if (commandId == OpenTileSorterCommand.ID)
        return new OpenTileSorterCommand(context);

      return null;
    }
  }
}
