/*
 * Builds a menu that lists shapes grouped by plane. Clicking an entry jumps the draw tool to that
 * plane and shape inside an edit. Planes with stored geometries are listed from the first to the
 * last. The working plane is always listed, and its entries count the live plane figures rather
 * than stored geometries. A blue bullet marks the shape currently being edited.
 */
using TeltaTec;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.objectstore;
using calnera.shareui.tools.actions;
using BrowserControls;
// using static calnera.objectstore.geometry.GeometryObjectsExtensions; // a class this code base lacks; nothing of it is used

namespace calnera.objectstoreui.tools {
    internal class ShapeSelector : LazyCallbackAction {

        public ShapeSelector(DrawTool tool) : base(tool) {
        }

        public override string Label => "Shapes";

        public override string Tooltip => "Jump to a plane and select an existing shape.";

        public override Image Icon => Resources.shape_list_icon_16;

        public override ActionCategory Category => ActionCategories.Edit;

        public override int Priority => 10;

        /// <summary>
        /// Enabled only when stored geometries exist.
        /// </summary>
        public override bool Enabled => !this.GetModel().Geometries.IsEmpty;

        public override void UpdateItems(ToolStripItemCollection items) {
            items.Clear();
            var model = this.GetModel();
            var workingPlane = model.WorkingPlane;
            var planes = model.Geometries.GetPlanes();
            // Without any stored planes, only the working plane's shapes are listed, with no plane
            // heading.
            if (planes.Count() <= 0) {
                CreatePlaneEntries(items, workingPlane, model.PlaneFigures.Count);
                return;
            }

            var firstPlane = planes.FirstOrDefault();
            var lastPlane = planes.LastOrDefault();

            // A working plane before or after the stored range gets its own heading at that end of
            // the menu.
            if (workingPlane < firstPlane) {
                CreatePlaneCategory(items, workingPlane);
                CreatePlaneEntries(items, workingPlane, model.PlaneFigures.Count);
            }

            // Walks every plane number between the first and last stored planes. Planes that have
            // no geometries and are not the working plane produce no heading and no entries.
            for (int plane = firstPlane; plane <= lastPlane; plane++) {

                var objGeoms = model.Geometries.GetObjectGeometriesForPlane(plane).Select(e => e.Geometry);
                var hasAnyObjGeom = objGeoms.Any();

                if (hasAnyObjGeom || plane == workingPlane)
                    CreatePlaneCategory(items, plane);

                if (plane == workingPlane)
                    CreatePlaneEntries(items, workingPlane, model.PlaneFigures.Count);
                else if (hasAnyObjGeom)
                    CreatePlaneEntries(items, plane, objGeoms.Count());
            }

            if (workingPlane > lastPlane) {
                CreatePlaneCategory(items, workingPlane);
                CreatePlaneEntries(items, workingPlane, model.PlaneFigures.Count);
            }
        }

        private void CreatePlaneEntries(ToolStripItemCollection target, int plane, int count) {

            for (int i = 0; i < count; i++) 
                CreateShapeEntry(target, i, plane);
        }

        private void CreateShapeEntry(ToolStripItemCollection target,int shapeIdx, int plane) {
            var model = this.GetModel();
            // Labels are 1-based. For example, plane 4 with shape index 0 reads "Shape 5-1".
            var item = new ToolStripMenuItem($"Shape {plane + 1}-{shapeIdx + 1}");
            item.Click += (o, k) => RunAction(item, new JumpActionAgument { Plane = plane,  ShapeIdx = shapeIdx});
            Image editMark = null;
            // The mark is given only on the working plane, and only when the live figure at this
            // index is the current edit figure.
            if (plane == model.WorkingPlane && shapeIdx < model.PlaneFigures.Count && model.EditFigure != null && model.PlaneFigures.ElementAt(shapeIdx) == model.EditFigure)
                editMark = TeltaTec.Resources.Images.bullet_blue_16;
            if (editMark != null) {
                // A marked entry is displayed as its bullet image alone, without text.
                item.DisplayStyle = ToolStripItemDisplayStyle.Image;
                item.Image = editMark;
                item.ImageScaling = ToolStripItemImageScaling.None;
            } else {
                item.DisplayStyle = ToolStripItemDisplayStyle.Text;
            }
            target.Add(item);
        }

        private void CreatePlaneCategory(ToolStripItemCollection target, int plane) {
            target.Add(new ToolStripMenuCategory($"Plane {plane + 1}"));
        }

        public override bool RunAction(object sender, object args) {
            if (!(args is JumpActionAgument arg))
                return false;

            var tool = this.GetTool();
            // The jump is made inside an edit that is begun and then confirmed, using the token
            // returned by BeginEdit.
            var editToken = tool.BeginEdit(nameof(RunAction));
            tool.JumpTo(arg.Plane, arg.ShapeIdx);
            tool.ConfirmEdit(editToken);
            return true;
        }

        internal class JumpActionAgument {
            public int Plane;
            public int ShapeIdx;
        }
    }
}
