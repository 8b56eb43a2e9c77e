/*
 * Flat JSON form of a pixel-trainer configuration, converted to and from the runtime config object
 * with Newtonsoft.Json. FromConfig copies the config, splits channel infos into parallel index and
 * name arrays, turns feature sets into their JSON settings, and reduces the classifier to its
 * feature set, classes, inference bytes and id. ToConfig rebuilds all of these and always creates
 * an in-memory ONNX classifier. Version strings are written with each save so that a newer write
 * version can be detected with IsNewerThanCurrentReadVersion.
 */
using calnera.analysis.classifier.classifier.model;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace calnera.analysis.classifier.classifier.serialization
{
    public class MLPixelTrainerConfigSettings
    {
        // Constructor for deserialization.
        [JsonConstructor]
        private MLPixelTrainerConfigSettings()
        {
        }

        /// <summary>
        /// A null classifier is accepted and gives null classes, a null inference file and an empty
        /// id. Any classifier that is not the in-memory kind is rejected.
        /// </summary>
        public static MLPixelTrainerConfigSettings FromConfig(MLPixelTrainerConfig config)
        {
            MLOnnxInMemoryClassifier? inMemoryClassifier = config.Classifier as MLOnnxInMemoryClassifier;
            if (config.Classifier != null && inMemoryClassifier == null)
                throw new ArgumentException("The " + nameof(MLPixelTrainerConfig) + " does not have a valid " + nameof(MLOnnxInMemoryClassifier) + ".");

            return new MLPixelTrainerConfigSettings()
            {
                Name = config.Name,
                Channels = config.ChannelInfos.Select(info => info.Index).ToArray(),
                ChannelNames = config.ChannelInfos.Select(info => info.Name).ToArray(),
                ImageSetChannels = config.ImageSetChannels,
                Filename = config.Filename,
                FeatureZoom = config.FeatureZoom,
                PixelSizes = config.PixelSizes,
                PixelType = config.PixelType,
                SelectedFeatureSetId = config.SelectedFeatureSetId,
                CustomFeatureSet = (config.CustomFeatureSet != null) ? FeatureSetJsonSettings.FromFeatureSet(config.CustomFeatureSet) : null,
                AutoFeatureSet = (config.AutoFeatureSet != null) ? FeatureSetJsonSettings.FromFeatureSet(config.AutoFeatureSet) : null,
                ClassifierModel = config.ClassifierModel,
                SmoothingSigma = config.SmoothingSigma,
                SegmentationThreshold = config.SegmentationThreshold,
                ClassifierFeatureSet = (config.Classifier?.FeatureSet != null) ? FeatureSetJsonSettings.FromFeatureSet(config.Classifier.FeatureSet) : null,
                Classes = config.Classifier?.Classes,
                InferenceFile = inMemoryClassifier?.InferenceFile,
                ReadVersion = CurrentReadVersion.ToString(),
                WriteVersion = CurrentWriteVersion.ToString(),
                ClassifierID = inMemoryClassifier?.ClassifierID ?? Guid.Empty
            };
        }

        /// <summary>
        /// A classifier is always created, even when none was saved, with its channel count equal
        /// to the number of channels. A missing channel name becomes an empty string, so channels
        /// [0, 2] with names ["DAPI"] give "DAPI" and "". A missing ClassifierModel becomes the
        /// default value of its type, and the sigma and threshold are narrowed to float.
        /// </summary>
        public MLPixelTrainerConfig ToConfig()
        {
            return new MLPixelTrainerConfig()
            {
                Name = Name,
                ChannelInfos = Channels.Select((channelIndex, index) => new MLChannelInfo(channelIndex, index < ChannelNames.Length ? ChannelNames[index] : string.Empty)).ToArray(),
                ImageSetChannels = ImageSetChannels,
                Filename = Filename,
                FeatureZoom = FeatureZoom,
                PixelSizes = PixelSizes,
                PixelType = PixelType,
                SelectedFeatureSetId = SelectedFeatureSetId,
                CustomFeatureSet = CustomFeatureSet?.ToFeatureSet(),
                AutoFeatureSet = AutoFeatureSet?.ToFeatureSet(),
                ClassifierModel = ClassifierModel ?? default,
                SmoothingSigma = (float)SmoothingSigma,
                SegmentationThreshold = (float)SegmentationThreshold,
                Classifier = new MLOnnxInMemoryClassifier(Channels.Length)
                {
                    FeatureSet = ClassifierFeatureSet?.ToFeatureSet(),
                    Classes = Classes,
                    InferenceFile = InferenceFile,
                    ClassifierID = ClassifierID
                }
            };
        }

        /// <summary>
        /// FromConfig writes both versions. IsNewerThanCurrentReadVersion compares a stored write
        /// version against the read version.
        /// </summary>
        public static readonly Version CurrentReadVersion = new("4.6");
        public static readonly Version CurrentWriteVersion = new("4.6");

        /// <summary>
        /// Kept as strings and filled from the current version constants when FromConfig builds the
        /// settings.
        /// </summary>
        public required string ReadVersion { get; set; }

        public required string WriteVersion { get; set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// Gets the selected channels.
        /// </summary>
        public required int[] Channels { get; init; }

        /// <summary>
        /// Gets the names of the selected channels.
        /// </summary>
        public required string[] ChannelNames { get; init; }

        public int ImageSetChannels { get; init; }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        public required string Filename { get; init; }

        /// <summary>
        /// Gets the zoom factor that is used when running the pixel classification.
        /// </summary>
        public double FeatureZoom { get; init; }

        /// <summary>
        /// Gets the pixel sizes.
        /// </summary>
        public required double[] PixelSizes { get; init; }

        /// <summary>
        /// Gets the pixel type.
        /// </summary>
        [JsonConverter(typeof(PixelTypeJsonConverter))]
        public required PixelType PixelType { get; init; }

        /// <summary>
        /// Gets the id of the selected feature set.
        /// </summary>
        public required string SelectedFeatureSetId { get; init; }

        /// <summary>
        /// Null when the config has no custom feature set; ToConfig keeps it null.
        /// </summary>
        public FeatureSetJsonSettings? CustomFeatureSet { get; init; }

        /// <summary>
        /// Gets the automatic feature set that is determined by evaluating the feature
        /// importances.
        /// </summary>
        public FeatureSetJsonSettings? AutoFeatureSet { get; init; }

        /// <summary>
        /// May be null here. ToConfig replaces a null value with the default of the config's model
        /// type.
        /// </summary>
        public MLSciKitModel? ClassifierModel { get; init; }

        /// <summary>
        /// Gets the sigma for the gaussian smoothing.
        /// </summary>
        public double SmoothingSigma { get; init; }

        /// <summary>
        /// Stored as a double, but ToConfig narrows it to float, as it does for SmoothingSigma.
        /// </summary>
        public double SegmentationThreshold { get; init; }

        /// <summary>
        /// Guid.Empty when the source config had no classifier.
        /// </summary>
        public Guid ClassifierID { get; init; }

        public FeatureSetJsonSettings? ClassifierFeatureSet { get; init; }

        public required MLTrainingClass[] Classes { get; init; }

        /// <summary>
        /// As a byte array, Newtonsoft.Json writes this as a Base64 string.
        /// </summary>
        public byte[]? InferenceFile { get; init; }

        /// <summary>
        /// Uses the default serializer settings. PixelType is written as a name string because of
        /// its converter attribute.
        /// </summary>
        public string ToJson()
        {
            var result = JsonConvert.SerializeObject(this);
            return result;
        }

        /// <summary>
        /// JsonConvert returns null when the input is the JSON literal null.
        /// </summary>
        public static MLPixelTrainerConfigSettings FromJson(string json)
        {
            var result = JsonConvert.DeserializeObject<MLPixelTrainerConfigSettings>(json);
            return result;
        }

        /// <summary>
        /// A version that does not parse counts as not newer. Components are compared as numbers,
        /// so "4.10" is newer than "4.6". "4.6.0" is also newer, because a build number that is
        /// present ranks above one that is missing.
        /// </summary>
        public static bool IsNewerThanCurrentReadVersion(string writeVersion)
        {
            bool success = Version.TryParse(writeVersion, out Version? version);
            if (!success)
                return false;
            return version.CompareTo(MLPixelTrainerConfigSettings.CurrentReadVersion) > 0;
        }
    }
}
