/*
 * Base for segmentation operations that read a voxel image and emit segment objects, plus helpers
 * that classify connectivity modes. The constructor wires the default ports. Derived classes
 * supply the connectivity, hole and plane-wise settings and can raise the two change events.
 * ExecutesIn3D decides from those settings and the image extent whether the work runs per plane or
 * on the whole volume.
 */
using System;
using calnera.analysis.core;

namespace calnera.analysis.segmentation
{
   
    /// <summary>
    /// IsFullInXY covers FullXY, Full and PlaneFull, IsFullInZ is true only for Full, and
    /// IsPlaneOnly covers PlaneFace and PlaneFull.
    /// </summary>
    public static class ConnectivityTypeExtensions
    {
        public static bool IsFullInXY(this ConnectivityType connectivity) =>
            connectivity == ConnectivityType.FullXY || connectivity == ConnectivityType.Full
                                                     || connectivity == ConnectivityType.PlaneFull;

        public static bool IsFullInZ(this ConnectivityType connectivity) => connectivity == ConnectivityType.Full;

        public static bool IsPlaneOnly(this ConnectivityType connectivity) => connectivity == ConnectivityType.PlaneFace || connectivity == ConnectivityType.PlaneFull;
    }

    public abstract class SegmentationOperationBase : ObjectSourceOperationBase, IPlaneWiseOperation
    {
        public event EventHandler PlaneWiseSettingsChanged;

        public event EventHandler GeneralSegmentationSettingsChanged;
        
        public abstract ConnectivityType Connectivity { get; set; }
        
        public abstract bool AllowHoles { get; set; }

        public abstract bool PerformPlaneWise { get; set; }

        public SegmentationOperationBase(OperationDescriptor descriptor)
            : base(descriptor)
        {
            // This is a virtual call from the constructor, so an override runs before the derived
            // constructor body.
            InitializePorts();
        }

        protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;

        public virtual bool CanPerformIn2D => true;

        public virtual bool CanPerformIn3D => true;

        /// <summary>
        /// Returns true only when the operation is not plane-wise, allows 3D, has an extent and the
        /// relevant bounds span more than one plane. The selection's CropToBounds picks cropped or
        /// complete bounds, so a stack cropped down to one plane runs in 2D.
        /// </summary>
        public bool ExecutesIn3D(Extent? extent)
        {
            if (PerformPlaneWise) return false;
            if (!CanPerformIn3D) return false;
            if (extent == null) return false;
            var selection = Compatibility.GetSelectionOperation(Pipeline);
            if (selection.CropToBounds)
                return extent.CroppedBounds.SizeZ > 1;
            return extent.CompleteBounds.SizeZ > 1;
        }

        public override void CreateOutputStorages()
        {
            // Port 0 is the image input created by the default InitializePorts.
            if (Pipeline == null || !InputPorts[0].IsConnected)
                throw new InvalidOperationException();

            base.CreateOutputStorages();
        }

        protected virtual void InitializePorts()
        {
            CreateInputPort("Image", StorageType.Voxel);
            CreateOutputPort("Segments", StorageType.Object);
        }

        protected void RaisePlaneWiseSettingsChanged()
        {
            PlaneWiseSettingsChanged?.Invoke(this, EventArgs.Empty);
        }
        
        protected void RaiseGeneralSegmentationSettingsChanged()
        {
            GeneralSegmentationSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override int[] GetOutputObjectTypes(int index = 0)
        {
            return new[] { 30 };
        }
    }
}
