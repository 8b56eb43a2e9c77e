/*
 * Replaces every geometry of one object with a single 3D line built from the given points, and can
 * swap the previous geometry back. Each redo first copies the object's current geometry into
 * m_oldLine and then writes m_newLine, so undo restores the state that existed before the latest
 * redo. execute just delegates to redo.
 */
using System;
using System.Collections.Generic;
using calnera.objectstore.geometry;

namespace calnera.objectstore.commands
{
    public class EditLine3DCommand : AbstractEditObjectCommand
    {
        private ICollection<Geometry> m_oldLine;
        private ICollection<Geometry> m_newLine;

        public string Description { get; set; } = "Edit polyline";

        public EditLine3DCommand(calnera.browser.Document document, Int64 objectId, List<Point3D> newPoints) 
            : base(document, objectId)
        {
            // The list holds exactly one Line3DGeometry and is reused on every redo.
            m_newLine = new List<Geometry>() { new Line3DGeometry(newPoints) };
        }

        public override bool execute()
        {
            return redo();
        }

        public override string getDescription()
        {
            return Description;
        }

        public override bool redo()
        {
            return ChangeLineTo(m_newLine, out m_oldLine);
        }

        public override bool undo()
        {
            return ChangeLineTo(m_oldLine, out _);
        }

        private bool ChangeLineTo(ICollection<Geometry> newLine, out ICollection<Geometry> oldLines)
        {
            using (var cmds = GetObjectStoreUpdater())
            {
                // The copy is taken before ReplaceGeometries runs, so it holds the geometry that
                // is about to be replaced.
                oldLines = [.. cmds.Commands.GetGeometry(m_objectId)];
                var alteredObjects = cmds.ReplaceGeometries(m_objectId, newLine);
                // Every object id returned by ReplaceGeometries is reported, not only m_objectId.
                RaiseObjectsChanged([.. alteredObjects]);
                return true;
            }
        }
    }
}
