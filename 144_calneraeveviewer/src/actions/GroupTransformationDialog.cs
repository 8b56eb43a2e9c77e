using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.meshing;
using SharpDX;

namespace calnera.eveviewer.actions
{
    /// <summary>
    /// Moves, turns and scales every surface of the selected group alike: the dialog's values (starting at no
    /// change) are added to each surface's translation and rotation, and multiply its scaling.
    /// </summary>
    internal static class GroupTransformationDialog
    {
        public static void ShowInstance(StackViewModel model)
        {
            long id = model.getViewSelection().GetSingle();
            if (id < 0)
                return;
            bool useAnalysis = model.ObjectSettings.UseAnalysis;
            Document document = model.getDocument();
            var surfaces = new List<(long Id, Mesh Mesh, ObjectBounds Bounds)>();
            using (var commands = document.GetObjectStoreFactory(useAnalysis).CreateCommands())
            {
                if (commands.GetObjectType(id) != ObjectTypes.Group)
                    return;
                foreach (long child in commands.GetChildrenIds(id).Where(c => commands.GetObjectType(c) == ObjectTypes.Surface))
                {
                    Mesh mesh = commands.GetSurfaceMesh(child);
                    ObjectBounds bounds = commands.GetObject(child)?.Bounds;
                    if (mesh != null && bounds != null)
                        surfaces.Add((child, mesh, bounds));
                }
            }
            if (surfaces.Count == 0)
                return;

            using (var dialog = new SurfaceTransformationDialog(Transformation.Identity, "Transform Group"))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                Transformation change = dialog.Transformation;
                foreach (var surface in surfaces)
                {
                    Transformation old = TriangleMeshIO.DeserializeTransformFromBytes(surface.Mesh.Transformation);
                    var changed = new Transformation
                    {
                        Translate = old.Translate + change.Translate,
                        EulerAngles = old.EulerAngles + change.EulerAngles,
                        Scale = new Vector3(old.Scale.X * change.Scale.X, old.Scale.Y * change.Scale.Y, old.Scale.Z * change.Scale.Z),
                    };
                    SurfaceTransformationDialog.Update(document, useAnalysis, surface.Id, surface.Mesh, surface.Bounds, changed);
                }
            }
        }
    }
}
