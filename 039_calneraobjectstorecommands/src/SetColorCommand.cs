/*
 * Undoable command that sets the color of several objects at once. Execute reads the current
 * colors into m_undoInfo before changing anything, then shares InternalRedo with redo. Undo writes
 * the saved array back. A Color of 0 is taken as a request for each object's default color, not as
 * a literal value.
 */
using calnera.browser;

namespace calnera.objectstore.commands
{
    public class SetColorCommand : AbstractMultiObjectCommand
    {
        public SetColorCommand(Document document)
            : base(document)
        {
        }

        /// <summary>
        /// Colors read before execute, aligned by index with m_instanceIds. Undo depends on execute
        /// having run first.
        /// </summary>
        int[] m_undoInfo;
        public int Color { get; set; }

        public override bool execute()
        {
            using (var store = GetObjectStore())
            {
                using (var cmd = store.CreateCommands())
                {
                    m_undoInfo = cmd.GetColors(m_instanceIds);
                    InternalRedo(cmd);
                    RaiseObjectsChanged(ObjectModification.Color);
                }
            }
            return true;
        }

        public override bool redo()
        {
            using (var store = GetObjectStore())
            {
                using (var cmd = store.CreateCommands())
                {
                    InternalRedo(cmd);
                    RaiseObjectsChanged(ObjectModification.Color);
                }
            }
            return true;
        }

        void InternalRedo(IObjectStoreCommands cmd)
        {
            // Zero selects per-object defaults. ObjectColor.GetColor is asked once per id, so ids
            // 5 and 9 may receive different colors. That is why they are written with SetColors
            // rather than a single SetColor.
            if (Color == 0)
            {
                // set each id to its default color
                int[] colors = new int[m_instanceIds.Length];
                for (int i = 0; i < m_instanceIds.Length; i++)
                {
                    colors[i] = ObjectColor.GetColor(m_instanceIds[i]);
                }
                cmd.SetColors(m_instanceIds, colors);
            }
            else
            {
                cmd.SetColor(m_instanceIds, Color);
            }
        }

        public override bool undo()
        {
            using (var store = GetObjectStore())
            {
                using (var cmd = store.CreateCommands())
                {
                    cmd.SetColors(m_instanceIds, m_undoInfo);
                    RaiseObjectsChanged(ObjectModification.Color);
                }
            }
            return true;
        }

        public override string getDescription()
        {
            return "Set object color";
        }
    }
}
