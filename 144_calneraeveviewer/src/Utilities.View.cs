using System;
using System.Drawing;
using calnera.objectstore;

namespace calnera.eveviewer
{
    // The helpers of Utilities that work on a 4D viewer's model: its view on the clipboard and the projected size of a box.
    internal static partial class Utilities
    {
        /// <summary>
        /// Puts the viewer's view (camera, clipping, channels, rendering: a bookmark) on the clipboard as JSON
        /// text, so another 4D viewer can take it over with <see cref="LoadViewFromClipboard"/>.
        /// </summary>
        public static void CopyViewToClipboard(EveViewerModel viewModel)
        {
            var bookmark = calnera.eveviewer.bookmarks.Bookmark.CreateBookmark(viewModel);
            string json = calnera.eveviewer.bookmarks.BookmarkSerializer.Instance.SaveBookmark(bookmark);
            if (!string.IsNullOrEmpty(json))
                System.Windows.Forms.Clipboard.SetText(json);
        }

        /// <summary>Applies a view copied with <see cref="CopyViewToClipboard"/>; false when the clipboard holds none.</summary>
        public static bool LoadViewFromClipboard(EveViewerModel viewModel)
        {
            if (!System.Windows.Forms.Clipboard.ContainsText())
                return false;
            calnera.eveviewer.bookmarks.Bookmark bookmark;
            try
            {
                bookmark = calnera.eveviewer.bookmarks.BookmarkSerializer.Instance.LoadBookmark(System.Windows.Forms.Clipboard.GetText());
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return false;
            }
            if (bookmark == null)
                return false;
            var changes = bookmark.ApplyTo(viewModel);
            viewModel.InternalModel.RaiseModelChanges(changes);
            return true;
        }

        /// <summary>
        /// The size the box (voxels, shifted by the offset) takes on the image plane, in parts of the view
        /// (1: the whole width or height). The box's corners are scaled to render space, centred on the volume,
        /// and projected with the viewer's camera.
        /// </summary>
        public static SharpDX.Vector2 CalculateProjectedBoundingBoxSize(EveViewerModel viewModel, ObjectBounds bounds, SharpDX.Vector3 offset)
        {
            var settings = viewModel.InternalModel.RenderSettings;
            SharpDX.Vector3 scaling = settings.GetVoxelScaling();
            scaling.Z *= settings.ZScaling == 0 ? 1 : settings.ZScaling;
            SharpDX.Vector3 centre = new SharpDX.Vector3(settings.GetVolumeDimension().X * scaling.X, settings.GetVolumeDimension().Y * scaling.Y, settings.GetVolumeDimension().Z * scaling.Z) * 0.5f;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (float x in new float[] { bounds.X1, bounds.X2 })
                foreach (float y in new float[] { bounds.Y1, bounds.Y2 })
                    foreach (float z in new float[] { bounds.Z1, bounds.Z2 })
                    {
                        var corner = new SharpDX.Vector3((x + offset.X) * scaling.X, (y + offset.Y) * scaling.Y, (z + offset.Z) * scaling.Z) - centre;
                        PointF p = viewModel.RenderCamera.ProjectToImageplane(corner, settings);
                        minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                        minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
                    }
            return new SharpDX.Vector2(maxX - minX, maxY - minY);
        }
    }
}
