/*
 * Static shortcuts that build the save or remove tile-descriptor command for a document and run it
 * through document.executeCommand, returning that call's result so callers need not construct the
 * commands themselves.
 */
using calnera.browser.commands;
using calnera.ImageAbstraction;

namespace calnera.browser
{
  class TileSorterCommands
  {
    public static bool SaveTileDescriptors(Document document, IImage5D scope, TileSortHandler sortHandler, bool updateExisting)
    {
      var command = new SaveTileDescriptorsCommand(document, scope, sortHandler, updateExisting);
      return document.executeCommand(command);
    }

    public static bool RemoveTileDescriptors(Document document, IImage5D scope, bool tileSorterOwnedOnly)
    {
      var command = new RemoveTileDescriptorsCommand(document, scope, tileSorterOwnedOnly);
      return document.executeCommand(command);
    }
  }
}
