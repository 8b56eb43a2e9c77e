/*
 * Defines the request that carries label input to an object creator and receives its masks. It
 * also defines the abstract creator with three stages: Process fills request.Objects, CloseHoles
 * maps one mask list to another, and Finalize turns masks into storage objects for a frame.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace calnera.analysis.segmentation.creators
{
    public class ObjectCreatorRequest
    {
        public ImageRegion Region;
        public ImageRegion RegionWithoutBorder;

        // input
        public uint[] Labels;
        public int LabelCount;
        /// <summary>
        /// Creator-specific extra input; MultiClassObjectCreator expects a
        /// MultiClassLabelInformation here.
        /// </summary>
        public object AdditionalLabelInformation;

        // output
        public List<RegionMask3D> Objects;
    }

    public abstract class ObjectCreator : BaseProcessingStep
    {
        /// <summary>
        /// The default comes from the analysis preferences when the creator is constructed.
        /// </summary>
        public virtual bool AllowHoles { get; set; } = AnalysisPreferences.Get().AllowHoles;

        public abstract OperationResult Process(ObjectCreatorRequest creatorRequest, IProgressMonitor monitor);

        public abstract OperationResult CloseHoles(List<RegionMask3D> inputMasks, out List<RegionMask3D> outputMasks, IProgressMonitor monitor);

        public abstract OperationResult Finalize(SegmentationInput request, int frame, List<RegionMask3D> masks, out List<StorageObject> objects, IProgressMonitor monitor);
    }
}
