using SharpDX;

namespace calnera.eveviewer.Services
{
    /// <summary>
    /// Service for the dataset the 4D viewer shows: its offset and size in pixels (the bounds of
    /// the scope image the data reader reads) and the voxel size relative to the render space.
    /// </summary>
    internal class DataService : ServiceBase
    {
        public DataService(EveViewerModel viewModel)
            : base(viewModel)
        {
        }

        /// <summary>Origin of the dataset in pixels; zero without data.</summary>
        public Int3 GetDatasetOffset()
        {
            var image = m_viewerModel.DataReader?.Scope;
            if (image == null)
                return Int3.Zero;
            var bounds = image.Bounds;
            return new Int3(bounds.X, bounds.Y, bounds.Z);
        }

        /// <summary>Size of the dataset in pixels; zero without data.</summary>
        public Int3 GetDatasetDimensions()
        {
            var image = m_viewerModel.DataReader?.Scope;
            if (image == null)
                return Int3.Zero;
            var bounds = image.Bounds;
            return new Int3(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
        }

        /// <summary>Physical size of a pixel along x, as the data reader has it from the image; 1 without data.</summary>
        public float PixelSizeX => m_viewerModel.DataReader?.PixelSize.X ?? 1f;

        /// <summary>Voxel size in render space with the z scaling applied, as the engine renders it.</summary>
        public Vector3 GetRelativePixelsize()
        {
            var settings = EveModel?.RenderSettings;
            if (settings == null)
                return Vector3.One;
            return settings.GetVoxelScaling() * new Vector3(1, 1, settings.ZScaling);
        }
    }
}
