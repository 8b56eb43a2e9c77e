using System;
using Calnera.CoreServices;
using calnera.eve.model;
using calnera.eveviewer.core;
using calnera.ImageAbstraction;
using SharpDX;

namespace calnera.eveviewer.geometry.Objects.Jobs
{
    /// <summary>
    /// Settings snapshot for one object loading job, taken from the model and view at construction
    /// time.
    /// </summary>
    internal class ObjectLoadingProperties
    {
        #region Constructor

        /// <summary>
        /// With no volume sources the constructor returns early, leaving every property at its
        /// default: zero vectors, null Scope, ROI and ObjectIds, and CurrentT of 0.
        /// </summary>
        public ObjectLoadingProperties(EveModel eveModel, IImage5D image,
            ClippingRegion roi, int timepoint, ITraceMemoryConsumer traceMemoryConsumer)
        {
            // if the model contains no datasources, there is nothing to do
            if (eveModel.VolumeSources.Count == 0)
                return;
            // make sure we have the latest from renderSettings
            VolumeDimension = eveModel.RenderSettings.GetVolumeDimension();
            VoxelScaling = eveModel.RenderSettings.GetVoxelScaling();
            // Get up to date geometry values from first dataset for proper scaling
            // also get first timept
            VolumeProperties props = eveModel.VolumeSources[0].VolumeProperties;
            // Each axis is divided by the largest axis, so the longest axis is 1. For example, 512
            // x 256 x 64 gives (1, 0.5, 0.125).
            ScopeVolumeDimension = new Vector3()
            {
                X = (float)props.SizeX / (float)props.SizeMax,
                Y = (float)props.SizeY / (float)props.SizeMax,
                Z = (float)props.SizeZ / (float)props.SizeMax
            };
            Scope = image;
            ROI = roi;
            // An empty array, not null, stands for "all objects in scope". The second
            // FromViewModel overload replaces it with specific ids.
            ObjectIds = Array.Empty<long>(); // by default, query is over all objects in view's scope
            DatasetDimensions = new Vector3((float)props.SizeX, (float)props.SizeY, (float)props.SizeZ);
            VoxelOverflowFactor = eveModel.RenderSettings.GetVoxelOverflowFactor();

            CurrentT = timepoint;
            // ScopeBounds is get-only, so it can only be set here. It stays default when no image
            // is given.
            if (Scope != null)
            {
                ScopeBounds = Scope.Bounds;
            }

            TraceMemoryConsumer = traceMemoryConsumer;
        }

        public static ObjectLoadingProperties FromViewModel(EveViewerModel viewmodel)
        {
            // The tick is cast to int, so any fractional part is dropped.
            return new ObjectLoadingProperties(viewmodel.InternalModel, viewmodel.getScope(),
                viewmodel.ClippingRegion, (int)viewmodel.getTick(), viewmodel.ObjectHandler);
        }

        public static ObjectLoadingProperties FromViewModel(EveViewerModel viewmodel, long[] objects)
        {
            var props = FromViewModel(viewmodel);
            props.ObjectIds = objects;

            return props;
        }

        #endregion

        #region Properties

        public int CurrentT { get; private set; }

        public PixelBounds ScopeBounds { get; }

        /// <summary>
        /// geometry and scale setting of underlying model: volume scaling of volume rendering based on dataset
        /// </summary>
        public Vector3 VoxelScaling { get; private set; }

        /// <summary>
        /// geometry and scale setting of underlying model: loaded volume attribute in this set is re-calculated after each appearance change
        /// </summary>
        public Vector3 VolumeDimension { get; private set; }

        /// <summary>
        /// portion of dataset (0..1) that is viewed in x, y, z
        /// </summary>
        public Vector3 ScopeVolumeDimension { get; private set; }

        /// <summary>
        /// timepoint, geometry, and acqsettings for this job
        /// </summary>
        public IImage5D Scope { get; private set; }
        public long[] ObjectIds { get; private set; }
        public ClippingRegion ROI { get; private set; }

        public Vector3 DatasetDimensions { get; private set; }

        public Vector3 VoxelOverflowFactor { get; private set; }

        public ITraceMemoryConsumer TraceMemoryConsumer { get; private set; }

        #endregion
    }
}
