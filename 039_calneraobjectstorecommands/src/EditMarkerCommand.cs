/*
 * Moves a marker object to a point, optionally with a sub-point and a new time point, and keeps
 * both the old and new bounds and geometries so undo and redo can switch between them. execute
 * normalizes the location, reads the current MarkerObject, builds point-sized bounds and zero or
 * one PointFGeometry, then writes them through UpdateMarker. redo and undo only replay the stored
 * state through the same helper. For that reason execute has to succeed before either of them is
 * called.
 */
using System;
using System.Collections.Generic;
using calnera.objectstore.geometry;

namespace calnera.objectstore.commands
{
    public class EditMarkerCommand : AbstractEditObjectCommand
    {
        private ObjectBounds m_oldBounds = null;
        private ObjectBounds m_newBounds = null;
        private List<Geometry> m_oldGeometries = null;
        private List<Geometry> m_newGeometries = null;

        public EditMarkerCommand(calnera.browser.Document document, Int64 objectId, Point3D location) : 
            base(document, objectId)
        {
            Location = location;
        }

        public Point3D Location { get; set; }
        public Int32? TimePoint { get; set; }
        public Point3DF? SubLocation { get; set; }

        public override bool execute()
        {
            Point3D location = Location;
            Point3DF? subLocation = SubLocation;
            // Both values are passed by ref, so the normalized copies, not Location and
            // SubLocation, are used from here on.
            PointFGeometry.NormalizeMarkerLocation(ref location, ref subLocation);
            using (var cmds = GetFactory().CreateCommands())
            {
                // If the id is missing or is not a marker, the command stops before recording any
                // state.
                if (!(cmds.GetObject(m_objectId) is MarkerObject obj))
                {
                    return false;
                }
                m_oldBounds = obj.Bounds;
                m_oldGeometries = [.. cmds.GetGeometry(m_objectId)];
                // The box has zero extent: location (5, 7, 2) gives X1 = X2 = 5, Y1 = Y2 = 7 and
                // Z1 = Z2 = 2.
                m_newBounds = new ObjectBounds
                {
                    X1 = location.X,
                    X2 = location.X,
                    Y1 = location.Y,
                    Y2 = location.Y,
                    Z1 = location.Z,
                    Z2 = location.Z
                };
                if (TimePoint.HasValue)
                {
                    m_newBounds.T1 = m_newBounds.T2 = TimePoint.Value;
                }
                else
                {
                    // Without a TimePoint the marker keeps its previous time range.
                    m_newBounds.T1 = m_oldBounds.T1;
                    m_newBounds.T2 = m_oldBounds.T2;
                }
                m_newGeometries = new List<Geometry>();
                // Without a sub-location the new geometry list stays empty, and the marker is
                // described by its bounds alone.
                if (subLocation != null)
                {
                    m_newGeometries.Add(new PointFGeometry(location, subLocation.Value));
                }
                // Existing geometry is cleared only when the object had some. undo passes
                // m_newGeometries.Count instead, because at that point the stored geometry is the
                // new one.
                UpdateMarker(cmds, m_newBounds, m_newGeometries, m_oldGeometries.Count > 0);
                return true;
            }
        }

        public override string getDescription()
        {
            return "Edit marker";
        }

        public override bool redo()
        {
            using (var cmds = GetFactory().CreateCommands())
            {
                UpdateMarker(cmds, m_newBounds, m_newGeometries, m_oldGeometries.Count > 0);
                return true;
            }
        }

        public override bool undo()
        {
            using (var cmds = GetFactory().CreateCommands())
            {
                UpdateMarker(cmds, m_oldBounds, m_oldGeometries, m_newGeometries.Count > 0);
                return true;
            }
        }

        /// <summary>
        /// Writes one marker state in this order: clear geometry if asked, insert the new
        /// geometries, set bounds, recompute ancestor bounds, then report the marker and every
        /// changed ancestor.
        /// </summary>
        private void UpdateMarker(IObjectStoreCommands commands, ObjectBounds newBounds, List<Geometry> newGeometries, bool removeOldGeometries)
        {
            if (removeOldGeometries)
            {
                commands.RemoveGeometries(m_objectId);
            }
            // A null or empty list inserts nothing. Undoing to a marker that had no geometry
            // therefore leaves it without geometry.
            if (newGeometries != null && newGeometries.Count > 0)
            {
#pragma warning disable CS0618 // bool-Parameter existiert nur aus Kompatibilitätsgründen.
                commands.BulkInsertGeometry(m_objectId, newGeometries, false);
#pragma warning restore CS0618 
            }
            commands.SetBounds(m_objectId, newBounds);
            // The ids returned for the recomputed ancestors are reported together with the marker
            // itself.
            ISet<Int64> result = commands.UpdateAncestorBounds(m_objectId);
            result.Add(m_objectId);
            RaiseObjectsChanged([.. result]);
        }
    }
}
