/*
 * Extends a source block, keeping its region, frame, plane-wise flag and result, with Cellpose
 * data: an input tensor, bordered regions, a probability image and a segmentation block.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.segmentation.strategies;
using calnera.ipl;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace AnalysisOperations.DL.Cellpose;

public class CellposeBlock : Block
{
    public DenseTensor<float> InputImage { get; set; }
    public ImageRegion RegionWithBorder;
    public ImageRegion ScaledRegionWithBorder;
    public Image ProbabilityImage { get; set; }
    public SegmentationBlock SegmentationBlock;


    /// <summary>
    /// Apart from the new SegmentationBlock, the Cellpose members stay null after construction.
    /// </summary>
    public CellposeBlock(Block block) : base(block.Region, block.Frame, block.PerformPlaneWise)
    {
        Result = block.Result;
        SegmentationBlock = new SegmentationBlock();
    }
}
