/*
 * Sets new bounds on a region object, refreshes its ancestors' bounds and remembers the region's
 * previous bounds for undo. execute and redo store the current bounds in m_oldBounds before
 * applying m_newBounds. undo applies m_oldBounds and writes the displaced bounds into a throwaway
 * local, so the stored old bounds are not overwritten.
 */
using calnera.browser.commands;

namespace calnera.objectstore.commands
{
    public class EditRegionCommand : AbstractEditObjectCommand
    {
        private long m_regionId;
        private ObjectBounds m_newBounds;
        private ObjectBounds m_oldBounds;

        public EditRegionCommand(calnera.browser.Document document, long regionId, ObjectBounds bounds) : base(document, regionId)
        {
            this.m_regionId = regionId;
            this.m_newBounds = bounds;
        }

        public override bool execute()
        {
            return this.ApplyBounds(this.m_newBounds, ref this.m_oldBounds);
        }

        public override bool undo()
        {
            ObjectBounds oldBounds = null;
            return this.ApplyBounds(this.m_oldBounds, ref oldBounds);
        }

        public override bool redo()
        {
            return this.ApplyBounds(this.m_newBounds, ref this.m_oldBounds);
        }

        public override string getDescription()
        {
            return "Edit region";
        }

        private bool ApplyBounds(ObjectBounds newBounds, ref ObjectBounds oldBounds)
        {
            using (var cmds = this.GetObjectStoreCommands())
            {
                // If the id is not a RegionObject, nothing is changed and false is returned.
                if (!(cmds.GetObject(this.m_regionId) is RegionObject region))
                {
                    return false;
                }
                oldBounds = region.Bounds;
                cmds.SetBounds(this.m_regionId, newBounds);
                // The ids of the updated ancestors are not used. Only the region itself is
                // reported as changed.
                cmds.UpdateAncestorBounds(this.m_regionId);
            }
            RaiseObjectChanged(this.m_regionId);
            
            return true;
        }
    }
}
