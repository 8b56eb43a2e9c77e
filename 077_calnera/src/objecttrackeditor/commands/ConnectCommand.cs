/*
 * Adds or removes a single connection between two sections of one track, depending on a flag fixed
 * when the command is built. The constructor copies the track and section ids. Execute puts one
 * entry into either the add list or the remove list and hands both lists to
 * CommandHelper.UpdateConnections, which loads, edits and rewrites the layout.
 */
using System.Collections.Generic;

using calnera.objectstore;

using Microsoft.Extensions.Logging;

namespace calnera.objecttrackeditor.commands
{
    [System.Diagnostics.DebuggerDisplay("Connect(T={m_trackId},S1={m_fronSectionId},S2={m_tailSectionId})")]
    public class ConnectCommand : AbstractTrackEditorCommand
    {
        bool m_connect;
        long m_trackId;
        int m_fronSectionId;
        int m_tailSectionId;

        public ConnectCommand(ObjectStoreCommandContext context, calnera.trackeditor.Track track, calnera.trackeditor.Section frontSection, calnera.trackeditor.Section tailSection, bool connect)
            : base(context)
        {
            m_connect = connect;
            m_trackId = track.Id;
            // Section ids are narrowed to int, matching the ids that ConnectionEntry holds.
            m_fronSectionId = (int)frontSection.Id;
            m_tailSectionId = (int)tailSection.Id;
        }

        /// <summary>
        /// Always returns true. UpdateConnections only logs its failures, so they are not reflected
        /// in this result.
        /// </summary>
        protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
        {
            List<ConnectionEntry> addConnection = new List<ConnectionEntry>();
            List<ConnectionEntry> removeConnection = new List<ConnectionEntry>();

            if (m_connect)
            {
                CommandHelper.AddConnectionToList(addConnection, m_fronSectionId, m_tailSectionId);
            }
            else
            {
                CommandHelper.AddConnectionToList(removeConnection, m_fronSectionId, m_tailSectionId);
            }

            CommandHelper.UpdateConnections(store, commands, m_trackId, addConnection, removeConnection);

            return true;
        }
    }
}
