using System;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using Newtonsoft.Json;

namespace calnera.eveviewer
{
    // The helpers of Utilities that copy a surface object of a 4D viewer to the clipboard and paste it back.
    internal static partial class Utilities
    {
        private const string SurfaceClipboardFormat = "calnera.eveviewer.Surface";

        private class ClipboardSurface
        {
            public string Name { get; set; }
            public int Color { get; set; }
            public ObjectBounds Bounds { get; set; }
            public Mesh Mesh { get; set; }
        }

        /// <summary>
        /// Puts the surface object (its name, colour, bounds and mesh) on the clipboard as JSON text under the
        /// viewer's own format; objects that are no surfaces are not copied.
        /// </summary>
        public static void CopySurfaceToClipboard(EveViewerModel viewModel, long surfaceId)
        {
            bool useAnalysis = viewModel.ObjectSettings.UseAnalysis;
            ClipboardSurface surface;
            using (var commands = viewModel.getDocument().GetObjectStoreFactory(useAnalysis).CreateCommands())
            {
                if (commands.GetObjectType(surfaceId) != ObjectTypes.Surface)
                    return;
                StorageObject obj = commands.GetObject(surfaceId);
                Mesh mesh = commands.GetSurfaceMesh(surfaceId);
                if (obj == null || mesh == null)
                    return;
                surface = new ClipboardSurface { Name = obj.Name, Color = obj.Color, Bounds = obj.Bounds, Mesh = mesh };
            }
            var data = new System.Windows.Forms.DataObject();
            data.SetData(SurfaceClipboardFormat, JsonConvert.SerializeObject(surface));
            System.Windows.Forms.Clipboard.SetDataObject(data, true);
        }

        /// <summary>
        /// Adds the surface on the clipboard (see <see cref="CopySurfaceToClipboard"/>) to the viewer's scope as a
        /// new surface object at the current time point; false when the clipboard holds none.
        /// </summary>
        public static bool LoadSurfaceFromClipboard(EveViewerModel viewModel)
        {
            if (!System.Windows.Forms.Clipboard.ContainsData(SurfaceClipboardFormat))
                return false;
            ClipboardSurface surface;
            try
            {
                surface = JsonConvert.DeserializeObject<ClipboardSurface>(System.Windows.Forms.Clipboard.GetData(SurfaceClipboardFormat) as string ?? string.Empty);
            }
            catch (JsonException)
            {
                return false;
            }
            if (surface?.Mesh == null || surface.Bounds == null)
                return false;

            bool useAnalysis = viewModel.ObjectSettings.UseAnalysis;
            var document = viewModel.getDocument();
            surface.Mesh.Id = 0;
            var command = new CreateSurfaceCommand(document, surface.Mesh, surface.Bounds, (int)viewModel.getTick())
            {
                Name = surface.Name,
                Color = surface.Color,
                UseAnalysisStore = useAnalysis,
                PutIntoHistory = true,
            };
            command.SetScope(document.GetObjectStoreFactory(useAnalysis).GetScopeID(viewModel.getScope()));
            return document.executeCommand(command);
        }
    }
}
