/*
 * Runs an object-store edit as a command. The public Execute asks the shared context for a
 * factory, opens a disposable command set, and hands both its Store and the set itself to the
 * subclass's protected Execute. The set is disposed before success is reported, and any exception
 * from the subclass or the disposal is logged and turned into false.
 */
using calnera.objectstore;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;

namespace calnera.objecttrackeditor.commands
{
    public abstract class AbstractTrackEditorCommand : calnera.trackeditor.commands.ITrackEditorCommand
    {
        protected ObjectStoreCommandContext m_context;

        protected AbstractTrackEditorCommand(ObjectStoreCommandContext context)
        {
            m_context = context;
        }

        // Internal stub to run a command with a given store and command implementation
        protected abstract bool Execute(IObjectStore store, IObjectStoreCommands commands);

        public bool Execute()
        {
            var factory = m_context.GetFactory();
            
            if (factory == null)
            {
                // With no factory nothing can run, so this reports failure without logging.
                return false;
            }
            
            try
            {
                using (var commands = factory.CreateCommands())
                {
                    // The subclass's bool result is discarded, so true is returned whenever this
                    // call and the disposal finish without throwing.
                    Execute(commands.Store, commands);
                }

                return true;
            }
            catch (Exception e)
            {
                CommandHelper.Logger.Error("command failed.", e);

                return false;
            }
        }
    }
}
