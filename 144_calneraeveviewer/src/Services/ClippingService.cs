using calnera.eve;
using calnera.eve.model;
using SharpDX;
using System;

namespace calnera.eveviewer.Services
{
    /// <summary>
    /// Service for the three clipping planes of the 4D viewer (XY, XZ, YZ on the engine's slices
    /// 1, 2, 3). Plane positions are relative: -1 and 1 are the volume's faces along the plane's
    /// normal, 0 is its centre.
    /// </summary>
    internal class ClippingService : ServiceBase
    {
        public ClippingService(EveViewerModel viewModel)
            : base(viewModel)
        {
        }

        private DataSlice GetSlice(ClippingPlaneDimension dimension)
        {
            var settings = EveModel?.RenderSettings;
            if (settings == null)
                return null;
            switch (dimension)
            {
                case ClippingPlaneDimension.XY: return settings.Slice1;
                case ClippingPlaneDimension.XZ: return settings.Slice2;
                default: return settings.Slice3;
            }
        }

        private static Vector3 GetNormal(DataSlice slice)
        {
            var rotation = Matrix.RotationYawPitchRoll(MathUtil.DegreesToRadians(slice.FirstRotationAngle), MathUtil.DegreesToRadians(slice.SecondRotationAngle), 0);
            return Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, rotation));
        }

        /// <summary>Half the volume's extent along the normal; 0 without data.</summary>
        private float GetHalfExtent(Vector3 normal)
        {
            var settings = EveModel?.RenderSettings;
            if (settings == null)
                return 0f;
            var extent = settings.GetVolumeDimension() * settings.GetVoxelScaling();
            return 0.5f * (Math.Abs(extent.X * normal.X) + Math.Abs(extent.Y * normal.Y) + Math.Abs(extent.Z * normal.Z));
        }

        /// <summary>Relative position of a slice; NaN without data.</summary>
        public float GetRelativeSlicePosition(DataSlice slice)
        {
            if (slice == null)
                return float.NaN;
            var normal = GetNormal(slice);
            float half = GetHalfExtent(normal);
            return half <= 0f ? float.NaN : Vector3.Dot(slice.Position, normal) / half;
        }

        public float GetRelativeSlicePosition(ClippingPlaneDimension dimension) => GetRelativeSlicePosition(GetSlice(dimension));

        public float ConvertToRelativePosition(ClippingPlaneDimension dimension, Vector3 position)
        {
            var slice = GetSlice(dimension);
            if (slice == null)
                return 0f;
            var normal = GetNormal(slice);
            float half = GetHalfExtent(normal);
            return half <= 0f ? 0f : Vector3.Dot(position, normal) / half;
        }

        public Vector3 CalculateAbsoluteSlicePosition(DataSlice slice, float relativePosition)
        {
            var normal = GetNormal(slice);
            return normal * (relativePosition * GetHalfExtent(normal));
        }

        public void SetClippingPlaneVisualization(ClippingPlaneDimension dimension, bool? enabled, bool? outlineVisible, calnera.eveviewer.SliceRenderMode? renderMode, Color3? color)
        {
            var slice = GetSlice(dimension);
            if (slice == null)
                return;
            if (enabled.HasValue) slice.Enabled = enabled.Value;
            if (outlineVisible.HasValue) slice.OutlineVisible = outlineVisible.Value;
            if (renderMode.HasValue) slice.RenderMode = (calnera.eve.SliceRenderMode)Enum.Parse(typeof(calnera.eve.SliceRenderMode), renderMode.Value.ToString());
            if (color.HasValue) slice.SliceColor = color.Value;
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        public void SetClippingPlaneClipping(ClippingPlaneDimension dimension, bool? frontClipped, bool? backClipped, bool? clippingData, bool? clippingObjects)
        {
            var slice = GetSlice(dimension);
            if (slice == null)
                return;
            if (frontClipped.HasValue) slice.ClipNormal = frontClipped.Value;
            if (backClipped.HasValue) slice.ClipCounterNormal = backClipped.Value;
            if (clippingData.HasValue) slice.ApplyClippingToVolumeRendering = clippingData.Value;
            if (clippingObjects.HasValue) slice.ApplyClippingToGeometryRendering = clippingObjects.Value;
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        /// <summary>Sets position (relative), yaw and pitch (degrees); a new angle keeps the plane's relative position.</summary>
        public void SetClippingPlaneTransformation(ClippingPlaneDimension dimension, float? position, float? yaw, float? pitch)
        {
            var slice = GetSlice(dimension);
            if (slice == null)
                return;
            float relative = position ?? GetRelativeSlicePosition(slice);
            if (yaw.HasValue) slice.FirstRotationAngle = yaw.Value;
            if (pitch.HasValue) slice.SecondRotationAngle = pitch.Value;
            if (!float.IsNaN(relative))
                slice.Position = CalculateAbsoluteSlicePosition(slice, relative);
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }
    }
}
