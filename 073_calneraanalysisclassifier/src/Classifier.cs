/*
 * Stores preview defaults, reads and writes pixel-classifier configurations as XML that wraps a
 * JSON payload, and converts ONNX operation configurations to and from a JSON settings object.
 * Saving builds ConfigurationRoot, then OnnxConfiguration, then a JSON element holding the
 * settings JSON in a CDATA section. Loading first looks for that JSON, then for an older JSON
 * attribute, and last falls back to the vigra-based legacy serializer; it returns null when the
 * data was written by a newer version or nothing can be read. MLPixelOperationConfigSettings reads
 * its JSON from ONNX custom metadata under a fixed key and rebuilds an operation config whose
 * classifier points at a given model file. Small helpers build and split "training - class" tags
 * and format pixel sizes as text.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml;
// using calnera.analysis.classifier.exceptions;
using calnera.analysis.classifier.model;
using calnera.analysis.classifier.operation;
// using calnera.analysis.classifier.serialization.settings;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.classifier.serialization;
using calnera.ImageAbstraction;
// using calnera.ipl.Classifier;
// using calnera.ipl.Data;
// using calnera.ipl.Processing;
// using calnera.machinelearning.classifier;
using calnera.machinelearning.core;
// using calnera.machinelearning.core.serialization;
// using calnera.primitives;
using calnera.processing.settings;
using calnera.units;
using calnera.units.text;
using Microsoft.Extensions.Logging;
using Microsoft.ML.OnnxRuntime;
using ipl = calnera.ipl;

namespace calnera.analysis.classifier
{
    public class PreviewDetails
    {
        public PreviewDetails()
        {
            // Both zooms start at 1.0, meaning no scaling, and the tile and read bounds start as a
            // 256 by 256 square at the origin.
            PreviewZoom = 1.0;
            FeatureZoom = 1.0;
            IlastikImport = false;
            ClassToThreshold = 0;
            Use3DFeatures = false;
            ZoomedPreview = false;
            TileBounds = new Rectangle(0, 0, 256, 256);
            MaxReadBounds = new Rectangle(0, 0, 256, 256);
        }

        public int ClassToThreshold { get; set; }
        public bool Use3DFeatures { get; set; }
        public bool ZoomedPreview { get; set; }
        public bool IlastikImport { get; set; }
        public double PreviewZoom { get; set; }
        public double FeatureZoom { get; set; }
        public Rectangle TileBounds { get; set; }
        public Rectangle MaxReadBounds { get; set; }
    }

    public class MachineLearningSerializer : ISerializer
    {
        public const string METADATA_CLASSIFIER_TAG = "MachineLearningConfiguration";
        public const string METADATA_ACTIVECLASSIFIER_TAG = "ActiveMachineLearningConfiguration";
        public const long INVALID_ID = -1;
        public const string ConfigurationRootElement = "ConfigurationRoot";
        private const string OnnxConfiguration = "OnnxConfiguration";
        private const string JsonConfigElement = "JSON";

        public string ClassifierTag
        {
            get { return METADATA_CLASSIFIER_TAG; }
        }

        public string ActiveClassifierTag
        {
            get { return METADATA_ACTIVECLASSIFIER_TAG; }
        }

        /// <summary>
        /// An empty document gives null; otherwise the document element is searched, so a root that
        /// is itself ConfigurationRoot still finds its OnnxConfiguration descendant.
        /// </summary>
        public IConfiguration GetConfiguration(XmlDocument document)
        {
            if (document.DocumentElement == null)
                return null;

            return LoadConfiguration(document.DocumentElement);
        }

        /// <summary>
        /// Appends OnnxConfiguration with a JSON child under rootElement; the CDATA section keeps
        /// characters such as &lt; and &amp; unescaped. Calling this twice on one root appends a
        /// second block, but loading reads only the first one in document order.
        /// </summary>
        public static void SaveConfiguration(MLPixelTrainerConfigSettings settings, XmlElement rootElement)
        {
            var onnxConfigRoot = rootElement.OwnerDocument.CreateElement(OnnxConfiguration);
            rootElement.AppendChild(onnxConfigRoot);
            var xmlElement = rootElement.OwnerDocument.CreateElement(JsonConfigElement);
            onnxConfigRoot.AppendChild(xmlElement);

            xmlElement.AppendChild(rootElement.OwnerDocument.CreateCDataSection(settings.ToJson()));
        }

        /// <summary>
        /// Creates a fresh document with ConfigurationRoot as its document element, the shape that
        /// LoadConfiguration(XmlDocument, ...) looks for.
        /// </summary>
        public static XmlDocument SaveConfiguration(MLPixelTrainerConfig configuration)
        {
            var document = new XmlDocument();

            XmlElement rootElement = document.CreateElement(ConfigurationRootElement);
            document.AppendChild(rootElement);
            SaveConfiguration(MLPixelTrainerConfigSettings.FromConfig(configuration), rootElement);
            return document;
        }

        /// <summary>
        /// Tries three forms in order: JSON element text, JSON attribute, then legacy vigra XML;
        /// fallBackValues are used only by the legacy path.
        /// </summary>
        public static MLPixelTrainerConfig LoadConfiguration(XmlElement element,
            VigraConfigSerializer.MLConfigFallBackValues fallBackValues = null)
        {
            string jsonSettings = null;
            
            var onnxConfigRoot = GetFirstChildElement(element, OnnxConfiguration);
            // InnerText of the JSON element returns the CDATA content as plain JSON text; a
            // missing element or OnnxConfiguration yields null here.
            jsonSettings =
                ((onnxConfigRoot?.GetElementsByTagName(JsonConfigElement)?.Item(0)) as XmlElement)
                ?.InnerText;
            // GetAttribute returns an empty string when the attribute is absent, so jsonSettings
            // stays empty and the legacy branch below is taken.
            if (string.IsNullOrEmpty(jsonSettings))
            {
                // try deserializing using the now deprecated attribute...
                jsonSettings = onnxConfigRoot?.GetAttribute(JsonConfigElement);
            }

            // Any exception from the legacy check or load is swallowed, and the method returns
            // null in that case.
            if (string.IsNullOrEmpty(jsonSettings))
            {
                // no json -> maybe created with vigra config...
                try
                {
                    if (VigraConfigSerializer.IsUpgradeNecessary(element))
                    {
                        // cannot deserialize version we are outdated of...
                        return null;
                    }

                    var legacyConfig = VigraConfigSerializer.LoadConfiguration(element, out string _, fallBackValues);
                    return legacyConfig?.ToPixelTrainerConfig();
                }
                catch
                {
                    
                }

                return null;
            }
            
            // A WriteVersion newer than this reader supports makes the method return null instead
            // of a partial config.
            var settings = MLPixelTrainerConfigSettings.FromJson(jsonSettings);
            
            if (settings != null && MLPixelTrainerConfigSettings.IsNewerThanCurrentReadVersion(settings.WriteVersion))
            {
                // pipeline from a newer version
                return null;
            }

            // The JSON is parsed again here; a null parse result turns into a null config through
            // the null-conditional call.
            return  MLPixelTrainerConfigSettings.FromJson(jsonSettings)?.ToConfig();
        }

        /// <summary>
        /// GetElementsByTagName searches every depth below parent, so this returns the first
        /// matching descendant in document order, not only a direct child, or null when none
        /// exists.
        /// </summary>
        private static XmlElement GetFirstChildElement(XmlElement parent, string name)
        {
            var nodes = parent.GetElementsByTagName(name);
            if (nodes.Count < 1)
                return null;

            return nodes.Item(0) as XmlElement;
        }

        /// <summary>
        /// Same as the three-argument overload, with the vigra flag thrown away.
        /// </summary>
        public static MLPixelTrainerConfig LoadConfiguration(XmlDocument doc,  out string error)
        {
            bool _;
            return LoadConfiguration(doc, out error, out _);
        }
        /// <summary>
        /// Without a ConfigurationRoot anywhere in the document, the whole document is read as a
        /// legacy vigra config; wasVigraConfig turns true only after that load returns. If anything
        /// in that path throws, the exception is swallowed and an ArgumentException is thrown
        /// instead.
        /// </summary>
        public static MLPixelTrainerConfig LoadConfiguration(XmlDocument doc, out string error, out bool wasVigraConfig)
        {
            wasVigraConfig = false;
            XmlNodeList nodes = doc.GetElementsByTagName(ConfigurationRootElement);
            if (nodes.Count < 1)
            {
                // no configuration root, try vigra config
                try
                {
                    var config = VigraConfigSerializer.LoadConfiguration(doc, out error);
                    wasVigraConfig = true;
                    return config.ToPixelTrainerConfig();
                }
                catch
                {
                    
                }
                
                throw new ArgumentException("Could not find configuration root element in the provided XML document.");
            }

            // When ConfigurationRoot exists, error is always empty, even if the load below returns
            // null.
            error = string.Empty;
            var element = nodes.Item(0) as XmlElement;
            if (element == null)
                return null;

            return LoadConfiguration(element);
        }

        /// <summary>
        /// Example: CreateTag("Nuclei", "Run1") returns "Run1 - Nuclei".
        /// </summary>
        public static string CreateTag(string className, string trainingName)
        {
            return trainingName + GetNameSeperator() + className;
        }

        public static string GetNameSeperator()
        {
            return " - ";
        }

        /// <summary>
        /// Skips trainingName plus the three characters of the separator, so GetClassname("Run1 -
        /// Nuclei", "Run1") returns "Nuclei". A tag shorter than trainingName.Length + 3 makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GetClassname(string tag, string trainingName)
        {
            return tag.Substring(trainingName.Length + 3);
        }

        /// <summary>
        /// Both sizes are divided by 1,000,000 before findBestUnitItem picks a unit, and the
        /// printed number is size / (Factor * 1,000,000). Example: a chosen unit with Factor 0.001
        /// turns a size of 2500 into "2.5" followed by that unit's symbol; the number is not
        /// rounded and uses the current culture.
        /// </summary>
        public static void GetPixelSizesAsText(out string currentPixelSizeText, out string originalPixelSizeText,
            double currentPixelSize, double originalPixelSize)
        {
            var measureInfo = KnownMeasureInfos.Length;

            // Copies the length measure's units and base and default indices under its own display
            // name.
            var croppedMeasureInfo = new MeasureInfo(
                "Cropped Pixel Size",
                measureInfo.Items,
                measureInfo.BaseUnitIndex,
                measureInfo.DefaultUnitIndex,
                measureInfo.Dimensions);

            UnitItem newInfo1;
            UnitItem newInfo2;

            newInfo1 = UnitConverter.findBestUnitItem(currentPixelSize / 1000000.0, croppedMeasureInfo);
            newInfo2 = UnitConverter.findBestUnitItem(originalPixelSize / 1000000.0, croppedMeasureInfo);

            currentPixelSizeText = (currentPixelSize / (newInfo1.Factor * 1000000.0)).ToString() + newInfo1.Symbol;
            originalPixelSizeText = (originalPixelSize / (newInfo2.Factor * 1000000.0)).ToString() + newInfo2.Symbol;
        }
    }

    /// <summary>
    /// JSON form of an MLPixelOperationConfig, stored in ONNX model metadata under OnnxMetadataKey
    /// and turned back into a config by ToConfig.
    /// </summary>
    public class MLPixelOperationConfigSettings
    {
        public const string OnnxMetadataKey = "calnera_ml_config";
        
        public required Guid Guid { get; init; }
        public required string Name { get; init; }
        public required int[] Channels { get; init; }
        public required string[] ChannelNames { get; init; }
        public required int ImageSetChannels { get; init; }
        public required string Filename { get; init; }
        public required double FeatureZoom { get; init; }
        public required double[] PixelSizes { get; init; }
        [Newtonsoft.Json.JsonConverter(typeof(PixelTypeJsonConverter))]
        public required PixelType PixelType { get; init; }
        public required string SelectedFeatureSetId { get; init; }
        public required MLTrainingClass[] ClassifierClasses { get; init; }
        public required MLSciKitModel ClassifierModel { get; init; }
        public required FeatureSetJsonSettings ClassifierFeatureSet { get; init; }
        public float SmoothingSigma { get; init; }
        public float SegmentationThreshold { get; init; }

        /// <summary>
        /// The private parameterless constructor lets Json.NET create instances; other code can
        /// only build one through an object initializer that sets every required member.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        private MLPixelOperationConfigSettings()
        {
        }

        /// <summary>
        /// An explicit classifierFeatureSet overrides the classifier's own set; if both are null,
        /// ClassifierFeatureSet is null. Without a classifier, each call generates a new Guid, so
        /// two calls on the same config give different ids.
        /// </summary>
        public static MLPixelOperationConfigSettings CreateFromConfig(
            MLPixelOperationConfig config,
            MLTrainingClass[] classifierClasses,
            FeatureSet classifierFeatureSet = null)
        {
            
            var fSet = classifierFeatureSet;
            if (classifierFeatureSet == null)
            {
                fSet = config.Classifier?.FeatureSet;
            }
            
            return new MLPixelOperationConfigSettings
            {
                Guid = config.Classifier?.ClassifierID ?? Guid.NewGuid(),
                Name = config.Name,
                Channels = config.ChannelInfos.Select(info => info.Index).ToArray(),
                ChannelNames = config.ChannelInfos.Select(info => info.Name).ToArray(),
                ImageSetChannels = config.ImageSetChannels,
                Filename = config.Filename,
                FeatureZoom = config.FeatureZoom,
                PixelSizes = config.PixelSizes,
                PixelType = config.PixelType,
                SelectedFeatureSetId = config.SelectedFeatureSetId,
                ClassifierModel = config.ClassifierModel,
                ClassifierFeatureSet = fSet != null ? FeatureSetJsonSettings.FromFeatureSet(fSet) : null,
                ClassifierClasses = classifierClasses,
                SmoothingSigma = config.SmoothingSigma,
                SegmentationThreshold = config.SegmentationThreshold
            };
        }

        public static MLPixelOperationConfigSettings CreateFromOnnxSession(InferenceSession session)
        {
            // TryGetValue leaves data null when the key is missing, and the method then returns
            // null rather than throwing.
            session.ModelMetadata.CustomMetadataMap.TryGetValue(OnnxMetadataKey, out var data);
            if (data == null)
            {
                return null;
            }

            return FromJson(data);
        }

        public MLPixelOperationConfig ToConfig(string filePath)
        {
            // The classifier is sized by the channel count, and filePath becomes its OnnxModel, so
            // the path passed in decides which model file is used.
            var classifier = new MLOnnxFileClassifier(Channels.Length)
            {
                OnnxModel = filePath,
                Classes = ClassifierClasses,
                FeatureSet = ClassifierFeatureSet?.ToFeatureSet(),
                ClassifierID = Guid
            };
            
            var config = new MLPixelOperationConfig
            {
                Name = Name,
                ChannelInfos = Channels.Select((channelIndex, index) =>
                    new MLChannelInfo(channelIndex,
                        index < ChannelNames.Length ? ChannelNames[index] : string.Empty)).ToArray(),
                ImageSetChannels = ImageSetChannels,
                Filename = Filename,
                FeatureZoom = FeatureZoom,
                PixelSizes = PixelSizes,
                PixelType = PixelType,
                SelectedFeatureSetId = SelectedFeatureSetId,
                ClassifierModel = ClassifierModel,
                Classifier = classifier,
                SmoothingSigma = SmoothingSigma,
                SegmentationThreshold = SegmentationThreshold
            };

            return config;
        }

        public string ToJson()
        {
            // Uses default Json.NET settings; PixelType goes through PixelTypeJsonConverter
            // because of the attribute on that property.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public static MLPixelOperationConfigSettings FromJson(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<MLPixelOperationConfigSettings>(json);
        }
    }
}
