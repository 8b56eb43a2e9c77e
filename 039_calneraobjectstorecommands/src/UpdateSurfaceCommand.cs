/*
 * Undoable command that switches an object's surface mesh and bounds between two states given at
 * construction. Execute and redo both apply the new mesh and bounds, and undo applies the original
 * ones. All three go through RunInternal, which writes the mesh, then the object's bounds, then
 * its ancestors' bounds, and finally raises a change event.
 */
using System;
using calnera.browser;
using Microsoft.Extensions.Logging;

namespace calnera.objectstore.commands
{
    public class UpdateSurfaceCommand : AbstractObjectCommand
    {

        long m_objectId;

        Mesh m_originalMesh;
        ObjectBounds m_originalBounds;

        Mesh m_newMesh;
        ObjectBounds m_newBounds;

        /// <summary>
        /// Public field returned by getDescription; callers may overwrite the default text.
        /// </summary>
        public String Description = "Update surface";

        public UpdateSurfaceCommand(Document document, long objectId, Mesh originalMesh, ObjectBounds originalBounds, Mesh newMesh, ObjectBounds newBounds)
            : base(document)
        {
            m_objectId = objectId;

            m_originalMesh = originalMesh;
            m_originalBounds = originalBounds;


            m_newMesh = newMesh;
            m_newBounds = newBounds;
        }

        #region command overrides

        /// <summary>
        /// returns a longer description of the command
        /// </summary>
        public override string getDescription()
        {
            return Description;
        }

        /// <summary>
        /// the first executing of the command
        /// </summary>
        public override bool execute()
        {
            return redo();
        }


        /// <summary>
        /// All five inputs must be present, with object id 0 treated as none. RunInternal uses the
        /// same check, so a command built with any null mesh or bounds also refuses execute and
        /// redo. In that case it returns false without touching the store.
        /// </summary>
        public override bool canUndo()
        {
            if (m_objectId == 0)
            {
                return false;
            }
            if (m_originalMesh == null)
            {
                return false;
            }
            if (m_originalBounds == null)
            {
                return false;
            }
            if (m_newMesh == null)
            {
                return false;
            }
            if (m_newBounds == null)
            {
                return false;
            }
            return true;
        }

        public override bool redo()
        {
            return RunInternal(m_newMesh, m_newBounds);
        }

        public override bool undo()
        {
            return RunInternal(m_originalMesh, m_originalBounds);
        }

        protected bool RunInternal(Mesh mesh, ObjectBounds bounds)
        {
            if (!canUndo())
            {
                return false;
            }
            using (var cmd = GetFactory().CreateCommands())
            {
                cmd.InsertOrReplaceSurfaceMesh(m_objectId, mesh);
                cmd.SetBounds(m_objectId, bounds);
                cmd.UpdateAncestorBounds(m_objectId);    
            }
            RaiseObjectChanged(m_objectId);
            return true;

        }
        #endregion
    }
}
