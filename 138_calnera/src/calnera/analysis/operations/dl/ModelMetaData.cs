/*
 * Reads a deep-learning model's description from either a zip archive that holds a ".model" entry
 * or a plain ONNX file, and fills a ModelMetaData with input and output shapes, classes, tile
 * overlap, pixel size and value ranges. Load picks the route with IsZippedModel. The archive route
 * first reads a JSON or XML description, then extracts the ".model" entry to a temporary file and
 * hands the partly filled object to ExtractMetadataFromONNXModel, which fills any dimension still
 * at -1 from the ONNX session. The plain route calls the ONNX reader directly and collects each
 * output whose spatial shape matches the first usable one. Failures are reported through
 * ResultStatus, and Validate checks a loaded object and fills in missing pixel size and ranges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.processing.settings;
using Microsoft.Extensions.Logging;
using Microsoft.ML.OnnxRuntime;
using Newtonsoft.Json;

namespace calnera.analysis.operations.dl
{   
    /// <summary>
    /// Describes one model; a shape field of -1 means the dimension is not yet known, and
    /// ResultStatus carries any loading error.
    /// </summary>
    public class ModelMetaData
    {
        public string? ModelName { get; set; }
        /// <summary>
        /// True when the ONNX input has five dimensions; set only in ExtractMetadataFromONNXModel,
        /// and it decides which indexes GetModelIOShape reads.
        /// </summary>
        public bool Is3D;
        /// <summary>
        /// Selects the dimension order in GetModelIOShape: channels last when true, channels second
        /// when false.
        /// </summary>
        public bool IsTensorFlow;
        public string? Type { get; set; }
        public string? InputName { get; set; }
        /// <summary>
        /// Outputs the DL operations may use; in the plain ONNX route their ChannelCount values add
        /// up to OutputShape.C.
        /// </summary>
        public List<OutputInfo> ValidOutputs { get; set; }
        /// <summary>
        /// Half the stored overlap for JSON-described archives, the raw BorderSize for
        /// XML-described ones, otherwise a default derived from the input size.
        /// </summary>
        public Point? MinOverlap { get; set; }
        public ObjectClass[] Classes { get; set; }
        public ModelShape InputShape { get; set; }
        public ModelShape OutputShape { get; set; }
        /// <summary>
        /// Stays null until a source supplies it; Validate resets any size with a non-positive or
        /// non-finite axis to null.
        /// </summary>
        public PixelSize? PixelSize;
        /// <summary>
        /// Expected input range and prediction range; a null in any of the four makes Validate warn
        /// and default that value to 0 or 1.
        /// </summary>
        public float? ExpectedMinRange { get; set; }
        public float? ExpectedMaxRange { get; set; }
        public float? MinPrediction { get; set; }
        public float? MaxPrediction { get; set; }
        /// <summary>
        /// Starts as Ok; loaders set an Error and return early instead of throwing, so callers must
        /// check it before using the other fields.
        /// </summary>
        public OperationResult ResultStatus;

        /// <summary>
        /// Every shape field starts at -1 so GetUnknownDimensionsFromONNXModel can tell which
        /// values the archive description did not provide.
        /// </summary>
        public ModelMetaData()
        {
            this.ModelName = null;
            this.Type = null;
            this.InputName = null;
            this.ValidOutputs = new List<OutputInfo>();
            this.InputShape = new ModelShape() { X = -1, Y = -1, Z = -1, B = -1, C = -1 };
            this.OutputShape = new ModelShape() { X = -1, Y = -1, Z = -1, B = -1, C = -1 };
            this.IsTensorFlow = false;
            this.Classes = Array.Empty<ObjectClass>();
            this.PixelSize = null;
            this.ExpectedMinRange = null;
            this.ExpectedMaxRange = null;
            this.MinPrediction = null;
            this.MaxPrediction = null;
            this.ResultStatus = OperationResult.Ok();
        }

        /// <summary>
        /// Returns null only for a null or empty path; every other case returns an object, and any
        /// exception while reading is turned into an Error status.
        /// </summary>
        public static ModelMetaData? Load(string modelPath)
        {
            if (string.IsNullOrEmpty(modelPath))
                return null;

            ModelMetaData modelMetaData = new ModelMetaData();
            string modelExtension = Path.GetExtension(modelPath);

            if (IsZippedModel(modelPath))
            {
                try
                {
                    // The archive reader builds its own object; if it throws, the empty object
                    // created above is returned with the error, so partial archive data is
                    // dropped.
                    modelMetaData = ExtractCZMetaData(modelPath, modelExtension);
                }
                catch (Exception e)
                {
                    modelMetaData.ResultStatus = OperationResult.Error($"Couldn't load the model. \r\n{e.Message}");
                    return modelMetaData;
                }
            }
            else
            {
                try
                {
                    // A plain file starts from the empty object with isCZModel false, so all shape
                    // and output data comes from the ONNX session.
                    modelMetaData = ExtractMetadataFromONNXModel(modelMetaData, modelPath, false);
                }
                catch (Exception e)
                {
                    modelMetaData.ResultStatus = OperationResult.Error($"Couldn't load the model. \r\n{e.Message}");
                    return modelMetaData;
                }
            }

            return modelMetaData;
        }

        /// <summary>
        /// Changes the metadata it checks: invalid pixel sizes become null and missing ranges get
        /// defaults. Returns Error on a spatial mismatch, Warning listing each issue found, or Ok.
        /// </summary>
        public static OperationResult Validate(ModelMetaData modelMetadata)
        {
            List<string> statuses = new List<string>();

            // Only X, Y and Z are compared, so channel and batch counts may differ; for example
            // input 256x256 with 1 channel and output 256x256 with 4 channels passes, while output
            // 128x128 fails. The early return skips the range defaults below.
            if (modelMetadata.InputShape.X != modelMetadata.OutputShape.X || modelMetadata.InputShape.Y != modelMetadata.OutputShape.Y || modelMetadata.InputShape.Z != modelMetadata.OutputShape.Z)
            {
                return OperationResult.Error("Invalid model, model's input and output must have the same width and height.");
            }

            if (!IsPixelSizeValid(modelMetadata.PixelSize))
            {
                // Cleared so later code only ever sees null or a size whose three axes are
                // positive and finite.
                modelMetadata.PixelSize = null;
                statuses.Add("Model's metadata doesn't contain pixelsize info, results might not be what you expect.");
            }

            // Only the null values are replaced; for example ExpectedMaxRange 255 with
            // MinPrediction null keeps 255 and sets MinPrediction to 0, but the warning is still
            // added.
            if (modelMetadata.ExpectedMinRange == null || modelMetadata.ExpectedMaxRange == null || modelMetadata.MinPrediction == null || modelMetadata.MaxPrediction == null)
            {
                statuses.Add("Model's input/prediction range is unknown, by default the operation assumes [0, 1]. \r\nChange the range in advanced parameters to match the trained model if needed.");
                modelMetadata.ExpectedMinRange ??= 0f;
                modelMetadata.ExpectedMaxRange ??= 1f;
                modelMetadata.MinPrediction ??= 0f;
                modelMetadata.MaxPrediction ??= 1f;
            }

            // Several warnings are separated by a blank line in one message.
            return statuses.Count == 0 ? OperationResult.Ok() : OperationResult.Warning(string.Join("\r\n\r\n", statuses));
        }

        /// <summary>
        /// Maps a raw dimension array to named axes: TensorFlow order is BHWC or BDHWC, otherwise
        /// BCHW or BCDHW. For example [1, 3, 512, 256] with isTensorflow false and is3D false gives
        /// B=1, C=3, Y=512, X=256, Z=1. Values of -1 pass through unchanged, and the array needs at
        /// least four or five entries.
        /// </summary>
        public static ModelShape GetModelIOShape(int[] dimensions, bool isTensorflow, bool is3D)
        {
            if (isTensorflow)
            {
                if (!is3D)
                {
                    return new ModelShape { B = dimensions[0], Y = dimensions[1], X = dimensions[2], C = dimensions[3], Z = 1 };
                }
                else
                {
                    return new ModelShape { B = dimensions[0], Y = dimensions[2], X = dimensions[3], C = dimensions[4], Z = dimensions[1] };
                }
            }
            else
            {
                if (!is3D)
                {
                    return new ModelShape { B = dimensions[0], Y = dimensions[2], X = dimensions[3], C = dimensions[1], Z = 1 };
                }
                else
                {
                    return new ModelShape { B = dimensions[0], Y = dimensions[3], X = dimensions[4], C = dimensions[1], Z = dimensions[2] };
                }
            }
        }

        /// <summary>
        /// Any failure to open the path as a zip, such as a plain ONNX file or a missing file,
        /// yields false so Load takes the ONNX route; the ".model" suffix match is case-sensitive.
        /// </summary>
        public static bool IsZippedModel(string modelPath)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(modelPath))
                {
                    return archive.Entries.Any(entry => entry.FullName.EndsWith(".model"));
                }
            }
            catch
            {
                return false;
            }
        }

        private static bool HasValidModelDimensions(int length)
        {
            // Four dimensions means a 2D model with batch and channel axes, five means a 3D model.
            return length == 4 || length == 5;
        }

        /// <summary>
        /// Z is checked too, so every 2D pixel size must carry a positive Z; both the archive and
        /// custom metadata readers set Z to 1 for 2D.
        /// </summary>
        private static bool IsPixelSizeValid(PixelSize? pixelSize)
        {
            if (pixelSize == null) return false;
            if (!IsValueValid(pixelSize.Value.X) || !IsValueValid(pixelSize.Value.Y) || !IsValueValid(pixelSize.Value.Z)) return false;
            return true;
        }

        private static bool IsValueValid(double value)
        {
            return value > 0 && !Double.IsInfinity(value) && !Double.IsNaN(value);
        }

        /// <summary>
        /// Maps a channel pixel-type name to the largest value it can hold, used as
        /// ExpectedMaxRange; an unrecognised name gives null, which Validate later replaces with 1.
        /// </summary>
        private static float? GetZENLELIOPixelTypeMaxValue(string expectedPixelType)
        {
            return expectedPixelType switch
            {
                "Gray8" => 255f,
                "Bgr24" => 255f,
                "Bgra32" => 255f,
                "Gray16" => 65535f,
                "Bgr48" => 65535f,
                "Gray32Float" => 1f,
                "Bgr96Float" => 1f,
                _ => null
            };
        }


        /// <summary>
        /// The ".czann" extension selects the JSON description, any other archive is read as XML
        /// entries; both then extract the ".model" entry and merge its ONNX data. The extension
        /// test is case-sensitive.
        /// </summary>
        private static ModelMetaData ExtractCZMetaData(string modelPath, string fileExtension)
        {
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(modelPath);
            string directoryPath = Path.GetDirectoryName(modelPath);
            ModelMetaData modelMetadata = new ModelMetaData();

            using (FileStream file = File.OpenRead(modelPath))
            using (ZipArchive archive = new ZipArchive(file, ZipArchiveMode.Read))
            {
                if (fileExtension == ".czann")
                {
                    // C Sharp TensorFlow Models

                    // read and deserialize json
                    ZipArchiveEntry jsonEntry = archive.Entries.FirstOrDefault(entry => entry.FullName.EndsWith(".json"));
                    // Returning here skips the ONNX read, so the shapes stay at -1.
                    if (jsonEntry == null)
                    {
                        modelMetadata.ResultStatus = OperationResult.Error("Couldn't load the model, missing metadata file!");
                        return modelMetadata;
                    }

                    // The whole JSON entry is read into a string and deserialized with
                    // Newtonsoft.Json.
                    string jsonContent = new StreamReader(jsonEntry.Open()).ReadToEnd();
                    CZANNProperties czannProperties = JsonConvert.DeserializeObject<CZANNProperties>(jsonContent);

                    // We know this will only process for TF models. dotnet models will use onnx metadata.
                    // Z planes need to be batches
                    modelMetadata.IsTensorFlow = true;
                    // Type and ModelName are copied as given; ModelName set here is kept later
                    // because the ONNX graph name is only used when it is null.
                    modelMetadata.Type = czannProperties.Type;
                    modelMetadata.ModelName = czannProperties.ModelName;

                    // The JSON shapes leave out the batch axis: three entries are HWC for 2D and
                    // four are DHWC for 3D. Input and output must agree, so an input of three
                    // entries with an output of four is rejected.
                    bool isCZAnn2D = czannProperties.InputShape.Length == 3 && czannProperties.OutputShape.Length == 3;
                    bool isCZAnn3D = czannProperties.InputShape.Length == 4 && czannProperties.OutputShape.Length == 4;

                    if (!isCZAnn2D && !isCZAnn3D)
                    {
                        modelMetadata.ResultStatus = OperationResult.Error("Invalid model.\r\nOnly 2D (4 dimension) or 3D (5 dimension) models are supported. (Order: BCDHW or BDHWC)");
                        return modelMetadata;
                    }

                    // first 2 dimensions from czann json are N (n batches), C (n channels) - N is unknown if not specified, so we set it to -1
                    // 2D TF model array order BHWC ([batches, height, width, channels])
                    // 3D TF model array order BDHWC ([batches, depth, height, width, channels])
                    modelMetadata.InputShape = new ModelShape
                    {
                        X = isCZAnn2D ? czannProperties.InputShape[1] : czannProperties.InputShape[2],
                        Y = isCZAnn2D ? czannProperties.InputShape[0] : czannProperties.InputShape[1],
                        Z = isCZAnn2D ? 1 : czannProperties.InputShape[0],
                        C = isCZAnn2D ? czannProperties.InputShape[2] : czannProperties.InputShape[3],
                        B = -1 // unknown batch size
                    };

                    // For example OutputShape [256, 128, 2] gives Y=256, X=128, C=2, Z=1; B stays
                    // -1 and is filled from the ONNX output later.
                    modelMetadata.OutputShape = new ModelShape
                    {
                        X = isCZAnn2D ? czannProperties.OutputShape[1] : czannProperties.OutputShape[2],
                        Y = isCZAnn2D ? czannProperties.OutputShape[0] : czannProperties.OutputShape[1],
                        Z = isCZAnn2D ? 1 : czannProperties.InputShape[0],
                        C = isCZAnn2D ? czannProperties.OutputShape[2] : czannProperties.OutputShape[3],
                        B = -1 // unknown batch size
                    };

                    // Without a Classes array the empty array from the constructor is kept; color
                    // indexes start at 1.
                    if (czannProperties.Classes != null)
                    {
                        modelMetadata.Classes = new ObjectClass[czannProperties.Classes.Length];

                        // Class colors cannot be extracted from a CZAnn, so default colors are assigned.
                        for (int i = 0; i < modelMetadata.Classes.Length; i++)
                        {
                            modelMetadata.Classes[i] = new ObjectClass(czannProperties.Classes[i], ObjectColor.GetColor(i + 1));
                        }
                    }

                    // The stored overlap is halved. For example, MinOverlap [64, 64] gives X=32,
                    // Y=32. A 3D model needs at least 3 entries. A missing array leaves the
                    // overlap unset, so the default is computed from the ONNX model below.
                    if (czannProperties.MinOverlap != null)
                    {
                        // Integer division drops an odd remainder, so 65 gives 32.
                        modelMetadata.MinOverlap = new Point
                        {
                            X = czannProperties.MinOverlap[0] / 2,
                            Y = czannProperties.MinOverlap[1] / 2,
                            Z = isCZAnn3D ? czannProperties.MinOverlap[2] / 2 : 0
                        };
                    }

                    // JSON-described models always get [0, 1] ranges here, so Validate does not
                    // warn about them.
                    modelMetadata.ExpectedMinRange = 0f;
                    modelMetadata.ExpectedMaxRange = 1f;
                    modelMetadata.MinPrediction = 0f;
                    modelMetadata.MaxPrediction = 1f;
                    // Scaling values are multiplied by 1e6, so a scaling of [2e-7, 2e-7] gives
                    // X=0.2 and Y=0.2, with Z fixed at 1 for 2D.
                    modelMetadata.PixelSize = czannProperties.Scaling == null || czannProperties.Scaling.Length < 2
                        ? null // null will be handled as metadata validation fail later. Finding the scaling is way harder for onnx models
                        : new PixelSize(czannProperties.Scaling[0] * 1e6, czannProperties.Scaling[1] * 1e6, isCZAnn3D ? czannProperties.Scaling[2] * 1e6 : 1);

                    // normalization info is missing from czann so it will need to set manually in a modify/preprocess op
                    // Z planes need to be batches
                }
                else
                {
                    // ZEN TensorFlow Models
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Every XML entry is processed in turn, so a later entry overwrites the
                        // fields an earlier one set.
                        if (entry.Name.EndsWith(".xml"))
                        {
                            XDocument xmlDoc = XDocument.Load(entry.Open());

                            // extract base model metadata
                            XElement modelRoot = xmlDoc.Root;

                            // The Status element text must be exactly "Trained" or loading stops
                            // with an error.
                            if (modelRoot.Elements("Status").FirstOrDefault().Value != "Trained")
                            {
                                modelMetadata.ResultStatus = OperationResult.Error($"Invalid model. Model must be trained.");
                                return modelMetadata;
                            }

                            IEnumerable<XElement> trainingChannelItems = modelRoot.Elements("Channels").Elements("Item");
                            List<string> channelPixelTypes = new List<string>();
                            foreach (XElement ch in trainingChannelItems)
                            {
                                // The string cast yields null when the PixelType attribute is
                                // absent.
                                channelPixelTypes.Add((string)ch.Attribute("PixelType"));
                            }

                            // All channels must share one pixel type; for example Gray8 with
                            // Gray16 is rejected. With no channel items the list is empty and the
                            // index below throws, which Load turns into an error status.
                            if (channelPixelTypes.Any(pt => pt != channelPixelTypes[0]))
                            {
                                modelMetadata.ResultStatus = OperationResult.Error($"Invalid model. Model expects channels with different pixel types.");
                                return modelMetadata;
                            }

                            modelMetadata.ExpectedMinRange = 0f;
                            // For example Gray16 gives ExpectedMaxRange 65535, so the model
                            // expects raw 16-bit input values.
                            modelMetadata.ExpectedMaxRange = GetZENLELIOPixelTypeMaxValue(channelPixelTypes[0]);
                            modelMetadata.MinPrediction = 0f;
                            modelMetadata.MaxPrediction = 1f;

                            IEnumerable<XElement> trainingClasses = modelRoot.Elements("TrainingClasses").Elements("Item");
                            // Elements never returns null, so the count is what decides; it
                            // enumerates the items again each time it is called.
                            if (trainingClasses != null && trainingClasses.Count() > 0)
                            {
                                // In ZEN, the classes and channels are kind of the same thing. You generate imageprobability only for a single channel, one class for inner cells and another class for everything.
                                // then you have multiple channels. If I gave, a multichannel, and google fluorescent-instance model as an analog I have these classes for instance: cell nuclei, cell cytoplasma, cell surface, background
                                // I could select channel 0 to predict cell nuclei, channel 1 for cytoplasma, etc... but all in myones.
                                modelMetadata.Classes = new ObjectClass[trainingClasses.Count()];
                                // Position in the XML list, used both as the array slot and to
                                // pick the default color and name.
                                int i = 0;
                                foreach (XElement trainingClass in trainingClasses)
                                {
                                    // A class without a Name attribute is named by its 1-based
                                    // position, for example "Output #1".
                                    string name = trainingClass.Attribute("Name") == null ? $"Output #{i + 1}" : (string)trainingClass.Attribute("Name");
                                    int color = ObjectColor.GetColor(i + 1);

                                    if (trainingClass.Attribute("colR") != null && trainingClass.Attribute("colG") != null && trainingClass.Attribute("colB") != null)
                                    {
                                        // An explicit color is used only when all three attributes
                                        // exist; FromArgb gives full opacity and throws when a
                                        // component is outside 0 to 255.
                                        color = System.Drawing.Color.FromArgb((int)trainingClass.Attribute("colR"), (int)trainingClass.Attribute("colG"), (int)trainingClass.Attribute("colB")).ToArgb();
                                    }

                                    modelMetadata.Classes[i] = new ObjectClass(name, color);
                                    i++;
                                }
                            }

                            // Unlike the JSON branch the border size is used as given for both X
                            // and Y, so "16" gives X=16, Y=16, Z=0.
                            string minOverlap = modelRoot.Elements("BorderSize").FirstOrDefault().Value;
                            if (!string.IsNullOrEmpty(minOverlap))
                            {
                                modelMetadata.MinOverlap = new Point { X = Convert.ToInt32(minOverlap), Y = Convert.ToInt32(minOverlap), Z = 0 };
                            }
                        }
                    }
                }

                // The ONNX data is read in both branches, after the description, so description
                // values take priority in GetUnknownDimensionsFromONNXModel.
                ZipArchiveEntry modelEntry = archive.Entries.FirstOrDefault(entry => entry.FullName.EndsWith(".model"));
                if (modelEntry != null)
                {
                    // GetTempFileName creates an empty file, which is why the extraction must
                    // overwrite it.
                    string tempModelPath = Path.GetTempFileName();

                    try
                    {
                        modelEntry.ExtractToFile(tempModelPath, overwrite: true);
                        modelMetadata = ExtractMetadataFromONNXModel(modelMetadata, tempModelPath, true);
                    }
                    finally
                    {
                        // The temporary file is removed even when the ONNX read throws.
                        File.Delete(tempModelPath);
                    }
                }
            }

            return modelMetadata;
        }

        /// <summary>
        /// Opens an ONNX Runtime session on the file and fills name, input name, shapes, outputs,
        /// overlap and custom metadata into the given object. isCZModel true means the object
        /// already holds archive values and only -1 fields are filled; otherwise every usable
        /// output is gathered. A missing MinOverlap defaults to a tenth of the input size with at
        /// least 8 in X and Y, so X=512 gives 51 and X=64 gives 8; Z gets at least 1 for 3D and 0
        /// for 2D.
        /// </summary>
        private static ModelMetaData ExtractMetadataFromONNXModel(ModelMetaData modelMetadata, string model, bool isCZModel)
        {
            using (var session = new InferenceSession(model))
            {
                ModelMetadata modelInfo = session.ModelMetadata;
                modelMetadata.ModelName ??= modelInfo.GraphName;

                // An error is returned only when both lists are empty; with outputs but no inputs
                // the First call below throws and Load reports it.
                if (!session.InputMetadata.Any() && !session.OutputMetadata.Any())
                {
                    modelMetadata.ResultStatus = OperationResult.Error("Invalid model.\r\nThe model has no specified input or output.");
                    return modelMetadata;
                }

                var firstInputKeyPair = session.InputMetadata.First();
                var inputName = firstInputKeyPair.Key;
                var inputInfo = session.InputMetadata.First().Value;

                if (inputName == null || inputInfo == null)
                {
                    modelMetadata.ResultStatus = OperationResult.Error("Invalid model.\r\nThe model's input has no entry.");
                    return modelMetadata;
                }

                // Only the first input is used; further inputs are ignored.
                modelMetadata.InputName = inputName;

                int[] inputDimensions = session.InputMetadata[inputName].Dimensions;
                if (!HasValidModelDimensions(inputDimensions.Length))
                {
                    modelMetadata.ResultStatus = OperationResult.Error("Invalid model.\r\nOnly 2D (4 dimension) or 3D (5 dimension) models are supported. (Order: BCDHW or BDHWC)");
                    return modelMetadata;
                }

                // Must be set before the two calls below, which index the dimension array
                // according to it.
                modelMetadata.Is3D = inputDimensions.Length == 5;

                SetIsTensorFlowProperty(modelMetadata, modelInfo, inputDimensions, isCZModel);
                ModelShape inputShapeFromONNX = GetModelIOShape(inputDimensions, modelMetadata.IsTensorFlow, modelMetadata.Is3D);

                // This statement will only be true if we are analysing a czann/.model model from ZEN since CZANN extraction is handled elsewhere
                if (isCZModel)
                {
                    var firstOutputKeyPair = session.OutputMetadata.First();
                    ModelShape outputShapeFromONNX = GetModelIOShape(firstOutputKeyPair.Value.Dimensions, modelMetadata.IsTensorFlow, modelMetadata.Is3D);

                    // Archive values win; for example a JSON batch of -1 is replaced by the ONNX
                    // batch, while a JSON width of 256 stays 256 whatever ONNX reports.
                    modelMetadata.InputShape = GetUnknownDimensionsFromONNXModel(modelMetadata.InputShape, inputShapeFromONNX);
                    modelMetadata.OutputShape = GetUnknownDimensionsFromONNXModel(modelMetadata.OutputShape, outputShapeFromONNX);

                    if (firstOutputKeyPair.Key == null)
                    {
                        modelMetadata.ResultStatus = OperationResult.Error("Invalid model.\r\nModel output name cannot be null.");
                        return modelMetadata;
                    }

                    // For models with a single output we will always assume the output name and index is what we expect
                    modelMetadata.ValidOutputs.Add(new OutputInfo(firstOutputKeyPair.Key, 0, modelMetadata.OutputShape.C));
                }
                else
                {
                    // Plain models must give concrete X, Y, Z and C; the batch axis may still be
                    // -1.
                    if (HasUnknownDimensions(inputShapeFromONNX))
                    {
                        modelMetadata.ResultStatus = OperationResult.Error("Invalid model.\r\nModel's input dimensions must have known values for height, width and channels. \r\nConvert the model to czann and define the dimensions in the metadata.");
                        return modelMetadata;
                    }

                    ModelShape validOutputShape = null;
                    // Counts every output, skipped ones included, so Index is the output's
                    // position in session.OutputMetadata.
                    int outputIndex = -1;
                    foreach (var outputPair in session.OutputMetadata)
                    {
                        outputIndex++;

                        // Outputs without a name, metadata or four or five dimensions are skipped.
                        if (outputPair.Key == null || outputPair.Value == null || !HasValidModelDimensions(outputPair.Value.Dimensions.Length)) continue;

                        ModelShape currentOutputShapeFromONNX = GetModelIOShape(outputPair.Value.Dimensions, modelMetadata.IsTensorFlow, modelMetadata.Is3D);

                        if (HasUnknownDimensions(currentOutputShapeFromONNX)) continue;

                        var (outputName, outputInfo) = outputPair;

                        // The first usable output becomes the reference; later outputs are kept
                        // only when X, Y, Z and B match it, while their channel counts may differ.
                        if (validOutputShape == null)
                        {
                            validOutputShape = currentOutputShapeFromONNX;
                            modelMetadata.ValidOutputs.Add(new OutputInfo(outputName, outputIndex, currentOutputShapeFromONNX.C));
                        }
                        else if (IsCurrentOutputValid(validOutputShape, currentOutputShapeFromONNX))
                        {
                            modelMetadata.ValidOutputs.Add(new OutputInfo(outputName, outputIndex, currentOutputShapeFromONNX.C));
                        }
                    }

                    if (!modelMetadata.ValidOutputs.Any())
                    {
                        modelMetadata.ResultStatus = OperationResult.Error("Invalid model.\r\nModel has no valid outputs.");
                        return modelMetadata;
                    }

                    // Skipped outputs are only logged and do not stop loading.
                    if (modelMetadata.ValidOutputs.Count() != session.OutputMetadata.Keys.Count())
                    {
                        AnalysisCore.LoggerFactory.CreateLogger<IDLOperation>().LogInformation($"Only {modelMetadata.ValidOutputs.Count()} out of {session.OutputMetadata.Keys.Count()} outputs are valid to be used by DL operations.");
                    }

                    modelMetadata.InputShape = inputShapeFromONNX;
                    // Outputs are treated as concatenated along channels; for example two 256x256
                    // outputs with 1 and 3 channels give C=4.
                    modelMetadata.OutputShape = new ModelShape
                    {
                        B = validOutputShape.B,
                        Y = validOutputShape.Y,
                        X = validOutputShape.X,
                        C = modelMetadata.ValidOutputs.Sum(c => c.ChannelCount), // concat outputs
                        Z = validOutputShape.Z
                    };
                }

                // Set a default min overlap if czann does not contains one.
                // Important because the czann might not be created by calnera, but the source model might still contain relevant information.
                modelMetadata.MinOverlap ??= new Point
                {
                    X = Math.Max(8, (int)(0.1 * modelMetadata.InputShape.X)),
                    Y = Math.Max(8, (int)(0.1 * modelMetadata.InputShape.Y)),
                    Z = modelMetadata.Is3D ? Math.Max(1, (int)(0.1 * modelMetadata.InputShape.Z)) : 0 // keep depth overlap as 0 for 2D images
                };

                // Runs last, so custom metadata overrides pixel size, classes and ranges set
                // earlier; it reads OutputShape.C and so must follow the shape setup.
                ExtractCustomCalneraMetadata(modelMetadata, modelInfo);
            }

            return modelMetadata;
        }

        /// <summary>
        /// Reads the "CalneraMetadata" JSON entry from the ONNX custom metadata map. When the
        /// entry is present and not empty, the ranges are always reset to [0, 1], even if the
        /// package set an integer pixel range.
        /// </summary>
        private static void ExtractCustomCalneraMetadata(ModelMetaData modelMetadata, ModelMetadata modelInfo)
        {
            if (modelInfo.CustomMetadataMap != null && modelInfo.CustomMetadataMap.TryGetValue("CalneraMetadata", out string calneraMetadataStr)
                && !string.IsNullOrEmpty(calneraMetadataStr))
            {
                // The JSON is deserialized with Newtonsoft.Json; malformed text throws and Load
                // turns it into an error status.
                var calneraMetadata = JsonConvert.DeserializeObject<CalneraCustomMetadata>(calneraMetadataStr);

                // Can be 2D or 3D pixel size. Fill missing with 1.
                if (calneraMetadata.PixelSize != null && calneraMetadata.PixelSize.Length >= 2)
                {
                    // For example [0.5, 0.5] gives Z=1 and [0.5, 0.5, 2] gives Z=2; any other
                    // length of two or more also gives Z=1.
                    double z = calneraMetadata.PixelSize.Length == 3 ? calneraMetadata.PixelSize[2] : 1;
                    modelMetadata.PixelSize = new PixelSize(calneraMetadata.PixelSize[0], calneraMetadata.PixelSize[1], z);
                }

                // Override is the classes exist and match the number of ouputs
                if (calneraMetadata.ClassNames != null && calneraMetadata.ClassNames.Length == modelMetadata.OutputShape.C)
                {
                    // For example a model with OutputShape.C of 3 needs exactly three names for
                    // them to be used.
                    modelMetadata.Classes = new ObjectClass[calneraMetadata.ClassNames.Length];

                    if (calneraMetadata.ClassColors != null && calneraMetadata.ClassColors.Length == calneraMetadata.ClassNames.Length)
                    {
                        for (int i = 0; i < calneraMetadata.ClassNames.Length; i++)
                        {
                            modelMetadata.Classes[i] = new ObjectClass(calneraMetadata.ClassNames[i], calneraMetadata.ClassColors[i]);
                        }
                    }
                }

                // Override default expected ranges if custom metadata exists
                modelMetadata.ExpectedMinRange = 0f;
                modelMetadata.ExpectedMaxRange = 1f;
                modelMetadata.MinPrediction = 0f;
                modelMetadata.MaxPrediction = 1f;
            }
        }

        /// <summary>
        /// C is left out on purpose of the comparison so outputs with different channel counts can
        /// be concatenated.
        /// </summary>
        private static bool IsCurrentOutputValid(ModelShape referenceValidOutputShape, ModelShape currentOutputShape)
        {
            return referenceValidOutputShape.X == currentOutputShape.X && referenceValidOutputShape.Y == currentOutputShape.Y &&
                referenceValidOutputShape.Z == currentOutputShape.Z && referenceValidOutputShape.B == currentOutputShape.B;
        }

        private static bool HasUnknownDimensions(ModelShape shape)
        {
            // B is not checked, so a dynamic batch axis is accepted.
            return shape.X == -1 || shape.Y == -1 || shape.Z == -1 || shape.C == -1;
        }

        private static void SetIsTensorFlowProperty(ModelMetaData modelMetadata, ModelMetadata modelInfo, int[] inputDimensions, bool isCZModel)
        {
            // Channel dimension > X and Z dimensions. Channel always change. X and Z only change if it's not a square image or volume.
            // If its a square image or volume, we assume it is a dotnet model (including ZEN TF models).
            // But its possible that the model is really a TF model with a square input image and the Z/X dimension will be assumed as Channel dimension.
            // It's better to transform this into a czann or use the TF op to load the model and open it with the dotnet operation.
            bool valueCheck = (!modelMetadata.Is3D && inputDimensions[1] > 0 && inputDimensions[3] > 0 && inputDimensions[1] > inputDimensions[3]) ||
                (modelMetadata.Is3D && inputDimensions[2] > 0 && inputDimensions[4] > 0 && inputDimensions[2] > inputDimensions[4]);

            // Archive models are always treated as TensorFlow, as are models whose producer is
            // tf2onnx.
            modelMetadata.IsTensorFlow = (isCZModel || modelInfo.ProducerName == "tf2onnx") || valueCheck;
        }

        /// <summary>
        /// Takes each dimension from the metadata unless it is -1, in which case the ONNX value is
        /// used, even if that is also -1.
        /// </summary>
        private static ModelShape GetUnknownDimensionsFromONNXModel(ModelShape shapeFromMetadata, ModelShape modelShapeFromOnxx)
        {
            return new ModelShape
            {
                X = shapeFromMetadata.X == -1 ? modelShapeFromOnxx.X : shapeFromMetadata.X,
                Y = shapeFromMetadata.Y == -1 ? modelShapeFromOnxx.Y : shapeFromMetadata.Y,
                Z = shapeFromMetadata.Z == -1 ? modelShapeFromOnxx.Z : shapeFromMetadata.Z,
                C = shapeFromMetadata.C == -1 ? modelShapeFromOnxx.C : shapeFromMetadata.C,
                B = shapeFromMetadata.B == -1 ? modelShapeFromOnxx.B : shapeFromMetadata.B
            };
        }
    }

    /// <summary>
    /// Matches the JSON in a ".czann" archive; Newtonsoft.Json maps property names without regard
    /// to case. Shapes omit the batch axis.
    /// </summary>
    public class CZANNProperties
    {
        public string? Id { get; set; }
        public string? ModelName { get; set; }
        public string? Type { get; set; }
        public int[] MinOverlap { get; set; }
        public string[]? Classes { get; set; }
        public int[] InputShape { get; set; }
        public int[] OutputShape { get; set; }
        public double[] Scaling { get; set; }
    }

    /// <summary>
    /// Matches the JSON stored under the "CalneraMetadata" key of the ONNX custom metadata map.
    /// </summary>
    class CalneraCustomMetadata
    {
        public double[] PixelSize { get; set; }
        public string[] ClassNames { get; set; }
        public int[] ClassColors { get; set; }
    }

    /// <summary>
    /// Index is the output's position in the session's output list and ChannelCount is its C
    /// dimension.
    /// </summary>
    public record OutputInfo(string Name, int Index, int ChannelCount);

    /// <summary>
    /// Named axes of a model tensor: X width, Y height, Z depth, B batch, C channels; -1 marks an
    /// unknown value.
    /// </summary>
    public class ModelShape
    {
        public int X;
        public int Y;
        public int Z;
        public int B;
        public int C;
    }
}
