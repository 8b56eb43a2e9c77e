/*
 * Holds the viewer's clipping state: three plane models keyed by dimension, the plane currently
 * selected, and a clipping region box built from the dataset. Update brackets and resets are
 * passed on from this model to each plane model. The region is rebuilt from DataService whenever
 * the ROI is reset, and every assignment raises a change notification.
 */
using calnera.eveviewer.core;
using calnera.eveviewer.Model;
using calnera.eveviewer.Services;
using calnera.eveviewer.viewer;
using System;
using System.Collections.Generic;

namespace calnera.eveviewer
{
    class ClippingSettingsModel : ModelBase
    {
        private ClippingRegion m_clippingRegion;

        public ClippingSettingsModel(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            // The dictionary is filled once here with one model per dimension, and PlaneXY,
            // PlaneXZ and PlaneYZ simply index into it.
            ClippingPlanes = new Dictionary<ClippingPlaneDimension, ClippingPlaneModel>
            {
                { ClippingPlaneDimension.XY, new (serviceProvider, ClippingPlaneDimension.XY) },
                { ClippingPlaneDimension.XZ, new (serviceProvider, ClippingPlaneDimension.XZ) },
                { ClippingPlaneDimension.YZ, new (serviceProvider, ClippingPlaneDimension.YZ) },
            };
        }

        public Dictionary<ClippingPlaneDimension, ClippingPlaneModel> ClippingPlanes { get; }

        public ClippingPlaneModel PlaneXY => ClippingPlanes[ClippingPlaneDimension.XY];
        public ClippingPlaneModel PlaneXZ => ClippingPlanes[ClippingPlaneDimension.XZ];
        public ClippingPlaneModel PlaneYZ => ClippingPlanes[ClippingPlaneDimension.YZ];

        public ClippingPlaneModel SelectedPlane { get; private set; }

        public ClippingRegion ClippingRegion
        {
            get => m_clippingRegion;
            // The notification fires on every assignment, even when the same region is assigned
            // again.
            set
            {
                m_clippingRegion = value;
                NotifyPropertyChanged("ClippingRegion");
            }
        }

        /// <summary>
        /// The base update opens first, then the planes open in XY, XZ, YZ order; EndUpdate closes
        /// them in the same order.
        /// </summary>
        public override void BeginUpdate()
        {
            base.BeginUpdate();

            PlaneXY.BeginUpdate();
            PlaneXZ.BeginUpdate();
            PlaneYZ.BeginUpdate();
        }
        public override void EndUpdate()
        {
            base.EndUpdate();

            PlaneXY.EndUpdate();
            PlaneXZ.EndUpdate();
            PlaneYZ.EndUpdate();
        }

        public override void Reset()
        {
            ResetRoi();
            foreach (var cp in ClippingPlanes.Values)
                  cp.Reset();
        }

        /// <summary>
        /// The region covers the whole dataset, with its origin at the dataset offset and its size
        /// equal to the dataset dimensions. For offset (10, 0, 5) and dimensions (100, 200, 50),
        /// this gives X=10, SizeX=100, Z=5 and SizeZ=50.
        /// </summary>
        public void ResetRoi()
        {
            DataService service = GetService<DataService>();
            var offset = service.GetDatasetOffset();
            var dims = service.GetDatasetDimensions();

            var region = new ClippingRegion
            {
                SizeX = dims.X,
                SizeY = dims.Y,
                SizeZ = dims.Z,
                X = offset.X,
                Y = offset.Y,
                Z = offset.Z
            };

            ClippingRegion = region;
        }

        public void SelectClippingPlane(ClippingPlaneDimension? clippingPlane)
        {
            // Null clears the selection. Any other value must have an entry in ClippingPlanes, or
            // the indexer throws KeyNotFoundException.
            if (clippingPlane != null)
            {
                SelectedPlane = ClippingPlanes[(ClippingPlaneDimension)clippingPlane];
                return;
            }

            SelectedPlane = null;
            return;
        }
    }
}
