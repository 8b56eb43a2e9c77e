using calnera.objectstore;

using Microsoft.Extensions.Logging;

namespace calnera.objecttrackeditor.commands
{
    [System.Diagnostics.DebuggerDisplay("CreateTrack(T={m_createdTrackId})")]
    public class CreateTrackCommand : AbstractTrackEditorCommand, calnera.trackeditor.commands.ICreateTrackCommand
    {
        TrackInfo m_trackInfo;
        long m_createdTrackId;

        public CreateTrackCommand(ObjectStoreCommandContext context, TrackInfo trackInfo)
            : base(context)
        {
            m_trackInfo = trackInfo;
            m_createdTrackId = 0;
        }

        protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
        {
            // 0 is both the starting value and the failure result from CreateTrack.
            m_createdTrackId = CommandHelper.CreateTrack(store, commands, m_context.ScopeId, m_createdTrackId, m_trackInfo);
            return m_createdTrackId != 0;
        }

        /// <summary>
        /// "New Track" is used when there is no info or no name. CenterType and CenterChannel are
        /// still read from m_trackInfo without a null check.
        /// </summary>
        public calnera.trackeditor.Track CreatedTrack
        {
            get
            {
                return new calnera.trackeditor.Track(m_createdTrackId) { 
                    Text = m_trackInfo != null && m_trackInfo.Name != null ? m_trackInfo.Name : "New Track",
                    CenterType = m_trackInfo.CenterType,
                    CenterChannel = m_trackInfo.CenterChannel
                };
            }
        }
    }
}
