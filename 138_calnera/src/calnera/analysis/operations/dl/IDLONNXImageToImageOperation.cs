/*
 * Extends the ONNX operation contract with prediction bounds, an optional custom output range and
 * a tile-blending switch for image-to-image models.
 */
using calnera.analysis.core;

namespace calnera.analysis.operations.dl
{
    public interface IDLONNXImageToImageOperation : IDLONNXOperation
    {
        double MinPrediction { get; set; }
        double MaxPrediction { get; set; }
        bool CustomizeOutputRange { get; set; }

        bool ApplyTileBlending { get; set; }

        double OutputMinValue { get; set; }
        double OutputMaxValue { get; set; }

    }
}
