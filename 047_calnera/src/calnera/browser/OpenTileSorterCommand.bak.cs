/*
 * Finds a viewer context and runs the action with id "tilesorter.showTileSorter" in it. The
 * execution context can be a viewer context itself. Otherwise the command takes the context's
 * document and uses the viewer context of the first viewer lock on that document. It returns false
 * when there is no context, no document or no viewer lock.
 */
using System.Collections.Generic;
using calnera.browser;
using calnera.browser.commands;

namespace calnera.browser
{
    class OpenTileSorterCommand : Command
    {
        public OpenTileSorterCommand(IContext context)
        {
            ExecutionContext = context;
        }
        
        public override bool execute()
        {
            if (ExecutionContext == null)
                return false;
            
            var viewerContext = ExecutionContext as ViewerContext;
            if (viewerContext == null)
            {
                var document = ExecutionContext.getDocument();
                if (document == null)
                {
                    return false;
                }
            
                ICollection<DocumentLock> locks = calnera.Browser.DocumentHandler.getDocumentLocks(document);
                // Document locks of other kinds are skipped; only the first viewer lock is used.
                foreach (DocumentLock documentLock in locks)
                {
                    ViewerDocumentLock viewerDocumentLock = documentLock as ViewerDocumentLock;
                    if (viewerDocumentLock != null)
                    {
                        viewerContext = viewerDocumentLock.ViewerContext;
                        break;
                    }
                }

                if (viewerContext == null)
                    return false;
            }

            var actionId = "tilesorter.showTileSorter";
            calnera.BrowserUI.ActionManager.runAction(actionId, viewerContext);
            return true;
        }

        public override string getDescription()
        {
            return "Open Tile Sorter";
        }
        
        public static readonly string ID = "tilesorter.commands.opentilesorter";
    }
}
