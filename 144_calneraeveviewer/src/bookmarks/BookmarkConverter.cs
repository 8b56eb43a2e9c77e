/*
 * Upgrades a Bookmark_021204 into the current Bookmark. It copies frame, slices, channels, render
 * mode, clipping region and thumbnail, and forces MIP enhancement. Only Camera0301 is filled.
 * Default lighting and projection are supplied when the old bookmark has none.
 */
using calnera.eve;
using System;

namespace calnera.eveviewer.bookmarks
{
    internal class BookmarkConverter
    {
        public static Bookmark Convert(Bookmark_021204 oldBookmark)
        {
            var bookmark = new Bookmark();

            bookmark.Camera0301 = ConvertCamera(oldBookmark.Camera);

            bookmark.Timepoint = oldBookmark.Frame;
            // Slices and projection are copied with Copy(), while the Channels array and
            // ThumbnailData are assigned by reference.
            bookmark.Slice1 = oldBookmark.Slice1.Copy();
            bookmark.Slice2 = oldBookmark.Slice2.Copy();
            bookmark.Slice3 = oldBookmark.Slice3.Copy();
            bookmark.Channels = oldBookmark.Channels;
            bookmark.RenderMode = oldBookmark.RenderMode;
            bookmark.VolumetricEnhancementMode = VolumetricEnhancementMode.MIP;
            bookmark.ClippingRegion = oldBookmark.ClippingRegion;

            if (oldBookmark.Lighting != null)
            {
                bookmark.Lighting = ConvertLighting(oldBookmark.Lighting);
            }
            else
            {
                bookmark.Lighting = new LightingProperties();
            }

            if (oldBookmark.Projection != null)
            {
                bookmark.Projection = oldBookmark.Projection.Copy();
            }
            else
            {
                bookmark.Projection = new ProjectionProperties();
            }

            bookmark.ThumbnailData = oldBookmark.ThumbnailData;

            return bookmark;
        }

        private static CameraProperties0301 ConvertCamera(CameraProperties0300 oldCamera)
        {
            // Starts from CameraProperties.Default, so any field not set below keeps its default
            // value.
            var newCamera = CameraProperties.Default;
            newCamera.Front = oldCamera.Front;
            newCamera.ModelCenter = oldCamera.ModelCenter;
            // The old position is divided by 200. For example, a position of (400, 0, 200) becomes
            // (2, 0, 1).
            newCamera.Position = oldCamera.Position / 200.0f;
            newCamera.ProjectionFactor = oldCamera.ProjectionFactor;
            newCamera.Right = oldCamera.Right;
            newCamera.Up = oldCamera.Up;
            // The old quaternion rotation is turned into a rotation matrix, and the model scale is
            // fixed at 1.
            newCamera.ModelRotation = SharpDX.Matrix.RotationQuaternion(oldCamera.ModelRotation);
            newCamera.ModelScale = 1.0f;

            return new CameraProperties0301(newCamera);
        }

        private static LightingProperties ConvertLighting(Bookmark_021204.LightingProperties_021204 oldProperties)
        {
            LightingProperties newProperties = new LightingProperties();
            if (oldProperties != null)
            {
                newProperties.Color = oldProperties.Color;
                newProperties.Intensity = oldProperties.Intensity;
                newProperties.VolumeShininess = oldProperties.VolumeShininess;
                newProperties.Azimuth = oldProperties.Azimuth;
                newProperties.Elongation = oldProperties.Elongation;
                // The old on/off flag maps to Auto when enabled and Disabled otherwise.
                newProperties.Lightmode = oldProperties.Enabled
                    ? Lightmode.Auto
                    : Lightmode.Disabled;
            }

            return newProperties;
        }
    }
}
