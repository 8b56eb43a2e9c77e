/*
 * Supplies seeds from objects already stored in the document instead of computing them. Run
 * selects region-mask objects of the current time point from the input object storage, and narrows
 * the selection in x, y and z when a preview is calculated. ScaleToOutput then maps each mask from
 * the object storage's grid onto the voxel storage's grid. The scaled masks become Results, and
 * FilteredResults is set empty because no filter is applied here. Run overrides the base method,
 * so the strategy, merger and publisher set up by SeedingBase are not executed by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.regiongrowing;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.mergers.strategies;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;

namespace calnera.analysis.seededsegmentation.seeding
{
    /// <summary>
    /// Seeding using an external object set.
    /// <para>The object set needs to be passed as the <see cref="SeedingBase.Results">results</see> of this instance.
    /// The objects are scaled if necessary and filtered.</para>
    /// </summary>
    public class ExternalSeeding : SeedingBase
    {
        /// <summary>
        /// Id of the method.
        /// </summary>
        public const string ID = "calnera.analysis.segmentation.seeding.externalseeding";

        /// <summary>
        /// Create new instance.
        /// </summary>
        public ExternalSeeding(InputPort input) : base(input)
        {
            // This Run never calls the labeler, but inherited members such as PreviewLayers and
            // GetOverlapInZ still query it.
            Labeler = new DummyLabeler();
            Id = ID;
        }
        
        ///<inheritdoc />
        public override OperationResult Run(RegionGrowingInput input, IProgressMonitor monitor)
        {
            ObjectStorage seedStorage = input.InputObjectStorage;

            // The store is disposed when the using block ends, after the masks have been loaded
            // and scaled.
            using (IObjectStore os = AnalysisCore.Site.GetObjectStoreFactory(input.InputObjectStorage.Document, true).CreateStore())
            {
                Selection selection = input.InputObjectStorage.Extent.ToSelection();
                selection.SetParts(ObjectParts.Info | ObjectParts.RegionMask);
                selection.ObjectTypes = new int[] {30, 10};
                
                selection.SetScope(seedStorage.ScopeID);
                selection.SetTags(input.InputObjectTags);
                // Maps the working time point into the object storage's time axis by its offset
                // from the voxel storage start. For example, working T1 5, voxel T1 2 and object
                // T1 0 give 3. Only this single time point is selected.
                int tCoordinate = input.WorkingExtent.CroppedBounds.T1 - input.InputVoxelStorage.Extent.CroppedBounds.T1 + input.InputObjectStorage.Extent.CroppedBounds.T1;
                selection.Bounds.T1 = tCoordinate;
                selection.Bounds.T2 = tCoordinate;
                
                // Outside preview the x, y and z bounds are left as produced by ToSelection.
                if (input.CalculatePreview)
                {
                    // in case of Preview we also need bounds for xy
                    double sizeXRatio = (double)input.InputObjectStorage.Extent.CompleteBounds.SizeX / input.InputVoxelStorage.Extent.CompleteBounds.SizeX;
                    // Each ratio is object grid size over voxel grid size. An object storage 512
                    // wide over a voxel storage 1024 wide gives 0.5, used to convert voxel
                    // coordinates into object coordinates.
                    double sizeYRatio = (double)input.InputObjectStorage.Extent.CompleteBounds.SizeY / input.InputVoxelStorage.Extent.CompleteBounds.SizeY;
                    double sizeZRatio = (double) input.InputObjectStorage.Extent.CompleteBounds.SizeZ / input.InputVoxelStorage.Extent.CompleteBounds.SizeZ;
                    
                    //add reasonable overlap to be safe
                    selection.Bounds.X1 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.X1, input.InputVoxelStorage.Extent.CompleteBounds.X1, input.InputObjectStorage.Extent.CompleteBounds.X1, sizeXRatio, true);
                    selection.Bounds.X2 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.X2, input.InputVoxelStorage.Extent.CompleteBounds.X1, input.InputObjectStorage.Extent.CompleteBounds.X1, sizeXRatio, false);
                    selection.Bounds.Y1 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.Y1, input.InputVoxelStorage.Extent.CompleteBounds.Y1, input.InputObjectStorage.Extent.CompleteBounds.Y1, sizeYRatio, true);
                    selection.Bounds.Y2 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.Y2, input.InputVoxelStorage.Extent.CompleteBounds.Y1, input.InputObjectStorage.Extent.CompleteBounds.Y1, sizeYRatio, false);
                    // Z is widened by one plane on each side before conversion, while x and y are
                    // converted without widening.
                    selection.Bounds.Z1 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.Z1 - 1, input.InputVoxelStorage.Extent.CompleteBounds.Z1, input.InputObjectStorage.Extent.CompleteBounds.Z1, sizeZRatio, true);
                    selection.Bounds.Z2 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.Z2 + 1, input.InputVoxelStorage.Extent.CompleteBounds.Z1, input.InputObjectStorage.Extent.CompleteBounds.Z1, sizeZRatio, false);
                }

                RegionMask3D[] scaledMasks = os.LoadObjects(selection).Select(obj => obj.GetRegionMask()).ToArray();
                // The out argument reuses the same variable, so scaledMasks now holds masks in
                // voxel storage coordinates. The OperationResult returned here is not used.
                ScaleToOutput(input.InputObjectStorage.Extent, input.InputVoxelStorage.Extent, scaledMasks, out scaledMasks, monitor);

                Results = scaledMasks;
                FilteredResults = new List<RegionMask3D>();
            }

            return MonitorUtils.Result(monitor);
        }
        
        /// <inheritdoc />
        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            // A fixed amount independent of the extent, below the 0.2 of SeedingBase, since only
            // loading and scaling take place.
            return 0.05;
        }
        
        /// <summary>
        /// If necessary scale the given masks to fit in the input extent of the operation.
        /// </summary>
        /// <param name="inputExtent">Extent of the original object storage this mask routinely belongs to.</param>
        /// <param name="outputExtent">Intended output extent of the operation</param>
        /// <param name="inputMasks">Input masks.</param>
        /// <param name="outputMasks">Output masks. Equal to the input masks if no conversion was necessary.</param>
        /// <param name="monitor">Monitor.</param>
        /// <returns>Canceled <see cref="OperationResult"/> if the operation was aborted, Ok otherwise.</returns>
        protected OperationResult ScaleToOutput(Extent inputExtent, Extent outputExtent, RegionMask3D[] inputMasks, out RegionMask3D[] outputMasks, IProgressMonitor monitor)
        {
            // Stays null unless every mask is scaled, so a canceled call hands back null.
            outputMasks = null;

            monitor.BeginTask("Scaling objects", 1.0);
            
            // Offsets come from the cropped bounds while scale factors come from the complete
            // bounds. Coordinates are therefore shifted by the crop origin and stretched by the
            // full-image size ratio.
            Point3DF inputOffSet = new Point3DF(inputExtent.CroppedBounds.X1, inputExtent.CroppedBounds.Y1, inputExtent.CroppedBounds.Z1);
            Point3DF outputOffSet = new Point3DF(outputExtent.CroppedBounds.X1, outputExtent.CroppedBounds.Y1, outputExtent.CroppedBounds.Z1);
            
            Point3DF scalingFactor = new Point3DF((double)outputExtent.CompleteBounds.SizeX / inputExtent.CompleteBounds.SizeX,
                                                  (double)outputExtent.CompleteBounds.SizeY / inputExtent.CompleteBounds.SizeY,
                                                  (double)outputExtent.CompleteBounds.SizeZ / inputExtent.CompleteBounds.SizeZ);

            // iterate all objects
            RegionMask3D[] resultingMasks = new RegionMask3D[inputMasks.Length];
            for (int index = 0; index < inputMasks.Length; index++)
            {
                RegionMask3D mask = inputMasks[index];
                RegionMask3D scaledMask = new RegionMask3D();
                // Keeping the tag preserves each seed's identity across scaling.
                scaledMask.Tag = mask.Tag;
                // and all its z-planes
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    RegionMask plane = mask.GetRegionMask(z);
                    // Empty planes are skipped and produce no target planes.
                    if (plane.Count == 0)
                        continue;

                    // Each source plane covers target planes from start to last minus one. With
                    // factor 2 and both z offsets 0, plane 3 gives start 6 and last 8, so it fills
                    // planes 6 and 7. With factor 0.5, planes 2 and 3 both give start 1 and,
                    // through Math.Max, last 2, so both land on plane 1.
                    int start = (int)(outputOffSet.Z + (int)(scalingFactor.Z * (z - inputOffSet.Z)));
                    int last = Math.Max(start + 1, (int)(outputOffSet.Z + (int)(scalingFactor.Z * (z - inputOffSet.Z + 1))));

                    // The x/y zoom is done once per source plane, and the same result is written
                    // to each target plane it spans.
                    RegionMask scaled = RegionMaskOperations.Zoom(plane,
                                                          (int)inputOffSet.X, (int)inputOffSet.Y,
                                                          (int)outputOffSet.X, (int)outputOffSet.Y,
                                                          scalingFactor.X, scalingFactor.Y);
                    for (int s = start; s < last; s++)
                    {
                        scaledMask.Set(scaled, s, false);
                    }

                    // Cancellation is checked after every plane and every mask. Once it is set,
                    // the partial array is discarded.
                    if (monitor.IsCanceled) break;
                }

                resultingMasks[index] = scaledMask;

                if (monitor.IsCanceled) break;
            }

            if (monitor.IsCanceled)
                return OperationResult.Canceled();
               
            outputMasks = resultingMasks;

            monitor.Done();

            return OperationResult.Ok();
        }
    }
}
