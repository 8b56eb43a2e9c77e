using System;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.meshing;

namespace calnera.eveviewer.geometry.objects
{
    partial class ObjectProvider
    {
        /// <summary>
        /// Saves a mesh as a new surface object of the viewer's scope at its current time point, in the store
        /// the viewer shows objects of, as an undoable command. The bounds are the voxels the mesh's vertices
        /// (moved by its translation) cover.
        /// </summary>
        internal static void SaveAsSurfaceObject(StackViewModel model, string name, CachedGeometry mesh, System.Drawing.Color color, string tag = null)
        {
            Document document = model.getDocument();
            bool useAnalysis = model.ObjectSettings.UseAnalysis;
            var vertices = mesh.Geometry.GeometryReference._Vertices;
            var t = mesh.Geometry.Translation;
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            foreach (var v in vertices)
            {
                minX = Math.Min(minX, v.X + t.X); maxX = Math.Max(maxX, v.X + t.X);
                minY = Math.Min(minY, v.Y + t.Y); maxY = Math.Max(maxY, v.Y + t.Y);
                minZ = Math.Min(minZ, v.Z + t.Z); maxZ = Math.Max(maxZ, v.Z + t.Z);
            }
            int frame = (int)model.getTick();
            var bounds = vertices.Count == 0
                ? new ObjectBounds(0, 0, 0, 0, 0, 0, frame, frame)
                : new ObjectBounds((int)Math.Floor(minX), (int)Math.Ceiling(maxX), (int)Math.Floor(minY), (int)Math.Ceiling(maxY), (int)Math.Floor(minZ), (int)Math.Ceiling(maxZ), frame, frame);

            var command = new CreateSurfaceCommand(document, MeshSerialization.SerializeGeometry(mesh), bounds, frame)
            {
                Name = name,
                Tag = tag,
                Color = color.ToArgb(),
                UseAnalysisStore = useAnalysis,
                PutIntoHistory = true,
            };
            command.SetScope(document.GetObjectStoreFactory(useAnalysis).GetScopeID(model.getScope()));
            document.executeCommand(command);
        }
    }
}
