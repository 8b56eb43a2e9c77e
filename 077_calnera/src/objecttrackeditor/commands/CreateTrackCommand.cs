/*
 * Creates a track through CommandHelper.CreateTrack and reports it as a track-editor Track built
 * from the stored id and the supplied TrackInfo.
 */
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
            // On the first run m_createdTrackId is still 0. A result of 0 means CreateTrack failed
            // and logged the error.
            m_createdTrackId = CommandHelper.CreateTrack(store, commands, m_context.ScopeId, m_createdTrackId, m_trackInfo);
            return m_createdTrackId != 0;
        }

        /// <summary>
        /// "New Track" is used when there is no info or no name. CenterType and CenterChannel are
        /// only read from m_trackInfo when it is set.
        /// </summary>
        public calnera.trackeditor.Track CreatedTrack
        {
            get
            {
                // For example, a null TrackInfo gives a track with the new id, the text "New
                // Track" and default centre settings. Colour and tags are not copied onto this
                // object.
                var track = new calnera.trackeditor.Track(m_createdTrackId) { 
                    Text = m_trackInfo != null && m_trackInfo.Name != null ? m_trackInfo.Name : "New Track"
                };
                if (m_trackInfo != null)
                {
                    track.CenterType = m_trackInfo.CenterType;
                    track.CenterChannel = m_trackInfo.CenterChannel;
                }
                return track;
            }
        }
    }
}
