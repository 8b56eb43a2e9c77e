/*
 * Base for commands that insert one new spot object into the store. Execute asks the subclass for
 * a fresh object through CreateObject and sets its scope and frame. It also applies the optional
 * Geometries and the name, colour and tags from ObjectInfo, then inserts the object through an
 * ObjectStoreUpdater. The assigned id and the computed centre are kept so that CreatedSpot can
 * describe the result.
 */
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore;
using calnera.objectstore.geometry;

namespace calnera.objecttrackeditor.commands
{
    public abstract class CreateSpotCommand : AbstractTrackEditorCommand
    {
        ObjectInfo m_objectInfo;
        long m_createdObjectId;

        public CreateSpotCommand(ObjectStoreCommandContext context, ObjectInfo objectInfo)
            : base(context)
        {
            m_objectInfo = objectInfo;
            m_createdObjectId = 0;
        }

        /// <summary>
        /// Set only by Execute, from the bounds of the inserted object.
        /// </summary>
        public Point3DD SpotCenter { get; private set; }
        public int Frame { get; set; }

        protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
        {
            using (ObjectStoreUpdater updater = new ObjectStoreUpdater(store, commands))
            {
                StorageObject newObject = CreateObject();
                newObject.ScopeID = m_context.ScopeId;
                // When Geometries is null, the geometries that CreateObject put on the object are
                // kept.
                if (this.Geometries != null)
                {
                    newObject.Geometries = this.Geometries;
                }
                // These lines overwrite any time bounds the subclass set, so Frame decides them.
                newObject.Bounds.T1 = Frame;
                newObject.Bounds.T2 = Frame;
                if (m_objectInfo != null)
                {
                    newObject.Name = m_objectInfo.Name;
                    newObject.Color = m_objectInfo.Color;
                    if (m_objectInfo.Tags != null)
                    {
                        // Null and empty tag names are dropped, and each remaining tag is given
                        // the object's scope.
                        newObject.Tags = m_objectInfo.Tags.Where(tag => !string.IsNullOrEmpty(tag)).Select(tag => new ObjectTag() { Name = tag, ScopeID = newObject.ScopeID }).ToList();
                    }
                }
                updater.InsertObject(newObject);
                m_createdObjectId = newObject.Id;

                ObjectBounds bounds = newObject.Bounds;
                // The centre on each axis is the lower bound plus half the size.
                SpotCenter = new Point3DD(bounds.X1 + bounds.SizeX / 2, bounds.Y1 + bounds.SizeY / 2, bounds.Z1 + bounds.SizeZ / 2);
            }

            // Success means the store assigned a nonzero id to the object.
            return m_createdObjectId != 0;
        }

        protected abstract StorageObject CreateObject();

        protected ICollection<Geometry> Geometries { get; set; }

        /// <summary>
        /// Before a successful Execute this describes a spot with id 0.
        /// </summary>
        public calnera.trackeditor.Spot CreatedSpot
        {
            get { return new calnera.trackeditor.Spot(m_createdObjectId, Frame, string.Empty, SpotCenter); }
        }
    }
}
