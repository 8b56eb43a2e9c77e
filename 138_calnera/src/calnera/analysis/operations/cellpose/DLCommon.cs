/*
 * Reads an ONNX Cellpose model's names, shapes and optional pixel size, checks them, and holds the
 * settings used to run the model. Load checks the path and then hands an empty metadata object to
 * ExtractMetadataFromModel, which opens an InferenceSession and fills the object in place. Most
 * failures are recorded in ResultStatus instead of being thrown, so callers must inspect that
 * status. BlendUtil computes smooth fade-in and fade-out weights along one axis.
 * CellposeInferenceInfo and ValidatedCellposeInferenceInfo carry the same five settings, and the
 * validated form requires each one at construction.
 */
using calnera.analysis.core;
using calnera.analysis.operations.dl;
using calnera.ImageAbstraction;
using Microsoft.ML.OnnxRuntime;
using Newtonsoft.Json;

namespace calnera.analysis.operations.cellpose;

internal static class BlendUtil
{
    /// <summary>
    /// Below edge0 the result is 0, at or above edge1 it is 1, and in between it follows 3t²−2t³ of
    /// the normalized t. For x=5, edge0=0, edge1=10, t=0.5 gives 0.5. Because the two clamps come
    /// first, edge0==edge1 never divides by zero.
    /// </summary>
    public static float SmoothStep(float x, float edge0, float edge1)
    {
        if (x < edge0) return 0f;
        if (x >= edge1) return 1f;
        x = (x - edge0) / (edge1 - edge0);
        return x * x * (3f - 2f * x);
    }

    /// <summary>
    /// Creates a 1D blend window of size w.
    /// bl pixels fade in from the start, br fade out from the end,
    /// and the rest is 1.0.
    /// </summary>
    public static float Window(int x, int w, int bl, int br)
    {
        // With w=10 and bl=br=4, x=0 gives 0 and x=2 gives 0.5. The fade-out starts at 6, so x=6
        // gives 1, x=8 gives 0.5 and x=9 gives 0.15625. When the two ranges overlap, the fade-in
        // branch wins.
        if (x < bl)
            return SmoothStep(x, 0, bl);
        if (x >= w - br)
            return 1f - SmoothStep(x, w - br, w);
        return 1f;
    }
}
public class CellposeInferenceInfo
{
    public ExtremaCacheHandler ExtremaCache { get; set; }
    public CellposeModelMetaData Metadata { get; set; }
    public int CustomNumOfBatch { get; set; }
    public int NumOfParallelBatches { get; set; }
    public bool Perform3D { get; set; }
}


/// <summary>
/// Because the properties are required, an object initializer that leaves any of them unset does
/// not compile.
/// </summary>
public class ValidatedCellposeInferenceInfo
{
    public required ExtremaCacheHandler ExtremaCache { get; set; }
    public required CellposeModelMetaData Metadata { get; set; }
    public required int CustomNumOfBatch { get; set; }
    public required int NumOfParallelBatches { get; set; }
    public required bool Perform3D { get; set; }
}
public class CellposeModelMetaData
{
    public string ModelName { get; set; }
    public string InputName { get; set; }
    public string OutputName { get; set; }

    public ObjectClass[] Classes { get; set; }
    public ModelShape InputShape { get; set; }
    public ModelShape OutputShape { get; set; }
    /// <summary>
    /// This stays null unless the model's custom metadata supplies at least two pixel-size values.
    /// </summary>
    public PixelSize? PixelSize = null;
    /// <summary>
    /// When this is an error, the other fields may still hold constructor defaults or only partly
    /// extracted values.
    /// </summary>
    public OperationResult ResultStatus;

    /// <summary>
    /// Each shape dimension starts at 1. InputName is left null with its warning suppressed until
    /// extraction sets it.
    /// </summary>
    public CellposeModelMetaData()
    {
        ModelName = "Not-Specified";
        InputName = null!;
        OutputName = "Output:0";
        InputShape = new ModelShape() { X = 1, Y = 1, Z = 1, C = 1, B = 1 };
        OutputShape = new ModelShape() { X = 1, Y = 1, Z = 1, C = 1, B = 1 };
        Classes = [];
        PixelSize = null;
        ResultStatus = OperationResult.Ok();
    }

    /// <summary>
    /// Null is returned only for a null or empty path. A missing file or a thrown exception returns
    /// an object whose ResultStatus is an error.
    /// </summary>
    public static CellposeModelMetaData? Load(string? modelPath)
    {
        if (string.IsNullOrEmpty(modelPath))
            return null;

        List<string> warnings = [];
        CellposeModelMetaData? modelMetadata = new CellposeModelMetaData();
        
        try
        {
            if (!Path.Exists((modelPath)))
            {
                modelMetadata.ResultStatus = OperationResult.Error("Couldn't load the model: model does not exist.");
                return modelMetadata;
            }

            // The same instance is filled and returned, so validation errors arrive through
            // ResultStatus and not as exceptions.
            modelMetadata = ExtractMetadataFromModel(modelMetadata, modelPath);
        }
        catch (Exception ex)
        {
            // This also catches session-creation and JSON-parsing failures raised inside
            // ExtractMetadataFromModel.
            modelMetadata.ResultStatus = OperationResult.Error("Couldn't load the model. \r\n" + ex.Message);
            return modelMetadata;
        }

        if (modelMetadata.ResultStatus.IsError)
        {
            return modelMetadata;
        }
        // A warning status is rebuilt as a Warning whose message joins the collected warnings and
        // its own message, separated by blank lines.
        if (warnings.Any() || modelMetadata.ResultStatus.HasWarning)
        {
            if (!string.IsNullOrEmpty(modelMetadata.ResultStatus.Message))
            {
                warnings.Add(modelMetadata.ResultStatus.Message);
            }
            modelMetadata.ResultStatus = OperationResult.Warning(string.Join("\r\n\r\n", warnings));
            return modelMetadata;
        }

        return modelMetadata;
    }

    private static CellposeModelMetaData ExtractMetadataFromModel(CellposeModelMetaData modelMetadata, string model)
    {
        // The session exists only to read metadata and is disposed when this method returns.
        using var session = new InferenceSession(model);

        // Only the first input and the first output are read. The same first keys supply the names
        // below.
        var modelInputDimensions = session.InputMetadata[session.InputMetadata.Keys.ToArray()[0]].Dimensions;
        var metadata = session.ModelMetadata;
        var modelOutputDimensions = session.OutputMetadata[session.OutputMetadata.Keys.ToArray()[0]].Dimensions;

        modelMetadata.ModelName = metadata.GraphName;
        modelMetadata.InputName = session.InputMetadata.Keys.First();
        modelMetadata.OutputName = session.OutputMetadata.Keys.First();

        // Both tensors must have rank 4, in BCHW order.
        if (modelInputDimensions.Length != 4 || modelInputDimensions.Length != modelOutputDimensions.Length)
        {
            modelMetadata.ResultStatus = OperationResult.Error("Invalid cellpose model.\r\nModel's input/output dimensions must have 4 elements with BCHW (batch, channel, height, width).");
            return modelMetadata;
        }
        // -1 marks a dynamic dimension. The batch dimension is not checked, so a dynamic batch is
        // copied into B as -1.
        if (modelInputDimensions[1] == -1 || modelInputDimensions[2] == -1 || modelInputDimensions[3] == -1 ||
            modelOutputDimensions[1] == -1 || modelOutputDimensions[2] == -1 || modelOutputDimensions[3] == -1)
        {
            modelMetadata.ResultStatus = OperationResult.Error("Invalid model.\r\nModel's input/output dimensions must have known values for channel, height and width.");
            return modelMetadata;
        }
        // In BCHW order, index 3 (width) maps to X and index 2 (height) maps to Y.
        modelMetadata.InputShape.X = modelInputDimensions[3];
        modelMetadata.InputShape.Y = modelInputDimensions[2];
        modelMetadata.InputShape.C = modelInputDimensions[1];
        modelMetadata.InputShape.B = modelInputDimensions[0];
        modelMetadata.OutputShape.X = modelOutputDimensions[3];
        modelMetadata.OutputShape.Y = modelOutputDimensions[2];
        modelMetadata.OutputShape.C = modelOutputDimensions[1];
        modelMetadata.OutputShape.B = modelOutputDimensions[0];

        // An input of [1,2,256,256] with an output of [1,3,256,256] passes. An output with 2
        // channels fails.
        if ((modelMetadata.InputShape.C != 2 && modelMetadata.InputShape.C != 3) || modelMetadata.OutputShape.C != 3)
        {
            modelMetadata.ResultStatus = OperationResult.Error("Not a valid cellpose model. \r\nNumber of input channels must be 3 for CPSAM and 2 for others, and number of output channels must be 3");
            return modelMetadata;
        }

        // Only equality is checked: the input must be square and the output must match it, so
        // 256×256 in and out passes.
        if (modelMetadata.InputShape.X != modelMetadata.InputShape.Y || modelMetadata.OutputShape.X != modelMetadata.InputShape.X || modelMetadata.OutputShape.Y != modelMetadata.InputShape.Y)
        {
            modelMetadata.ResultStatus = OperationResult.Error("Not a valid cellpose model. \r\nModel input and output width and heigth must be identical and eqaul to 242");
            return modelMetadata;
        }
        
        //Extract calnera custom model metadata
        if (metadata.CustomMetadataMap != null &&
            metadata.CustomMetadataMap.TryGetValue("CalneraMetadata", out var calneraCustomMetadataString) &&
            !string.IsNullOrEmpty(calneraCustomMetadataString))
        {
            var calneraCustomMetadata = JsonConvert.DeserializeObject<CalneraCustomMetadata>(calneraCustomMetadataString);
            
            // The first two entries become the first two constructor arguments, the third is fixed
            // at 1, and any further entries are ignored.
            if (calneraCustomMetadata.PixelSize != null && calneraCustomMetadata.PixelSize.Length >= 2)
                modelMetadata.PixelSize = new(calneraCustomMetadata.PixelSize[0], calneraCustomMetadata.PixelSize[1], 1);
        }

        return modelMetadata;
    }
}
