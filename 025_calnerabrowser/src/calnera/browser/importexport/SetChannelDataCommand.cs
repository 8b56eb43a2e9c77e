using System;
using System.Drawing;

namespace calnera.browser.commands
{
    /// <summary>
    /// Writes a region of pixel data (of the scope's pixel type, rows packed) into one channel of
    /// a plane of a scope. The data is written as it is; the command keeps no copy to undo it.
    /// </summary>
    public class SetChannelDataCommand : Command
    {
        private readonly Document m_document;
        private readonly ScopeBasePtr m_scope;
        private readonly IntPtr m_data;
        private readonly Rectangle m_region;
        private readonly int m_channel;
        private readonly int m_plane;
        private readonly int m_frame;

        /// <param name="undoable">Whether the caller asks for undo; the written pixels can't be undone either way.</param>
        public SetChannelDataCommand(Document document, ScopeBasePtr scope, IntPtr data, Rectangle region, int channel, int plane, int frame, bool undoable)
        {
            m_document = document;
            m_scope = scope;
            m_data = data;
            m_region = region;
            m_channel = channel;
            m_plane = plane;
            m_frame = frame;
        }

        public override bool IsModifying => true;

        public override bool canExecute()
        {
            return m_document != null && !m_document.IsClosed && m_scope.NotNull && m_data != IntPtr.Zero;
        }

        public override bool execute()
        {
            return canExecute() && m_scope.writeChannelData(m_data, m_region, m_frame, m_plane, m_channel);
        }
    }
}
