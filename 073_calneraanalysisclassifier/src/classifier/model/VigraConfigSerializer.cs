/*
 * Converts a VigraConfiguration to and from the attributes and child elements of an XML "training"
 * element, and can also build one from an Ilastik classifier file. Saving writes the version and
 * readVersion first. It then stores channels, channel names, pixel sizes and scalar settings as
 * attributes, and the feature sets, classifier and thresholder as child elements. Loading rejects
 * a readVersion newer than CurrentVersion, then fills a new configuration through a fixed sequence
 * of Load helpers. Channels must be read first, because the names, feature sets and classifier are
 * sized from the channel count. Missing or unparseable attributes fall back to defaults, while a
 * missing classifier or thresholder element raises ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Linq;

using calnera.units;
using calnera.units.text;
// using calnera.Common;
using calnera.ImageAbstraction;
using calnera.machinelearning.core;
using System.Text.Json;
using System.Drawing;
// using calnera.Framework;

// using calnera.analysis.classifier.classifier.strategy;
// using calnera.ImageCore.Interop;
// using calnera.analysis.classifier.classifier.vigra;
// using calnera.analysis.segmentations.core;
using calnera.analysis.classifier.model;
using static calnera.Browser;


namespace calnera.analysis.classifier.classifier.model
{
    public class VigraConfigSerializer : ISerializer
    {
        /// <summary>
        /// Holds the values LoadConfiguration uses when the imageSetChannels or pixelSizes
        /// attributes are missing or invalid. Callers can pass their own instance to supply values
        /// taken from the current image instead of these defaults.
        /// </summary>
        public class MLConfigFallBackValues
        {
            public MLConfigFallBackValues() 
            {
                // One image-set channel is the default when the attribute cannot be parsed.
                ImageSetChannels = 1;
                // A size of -1 on every axis marks the pixel size as unknown. LoadPixelSizes
                // copies these three values whenever it cannot read exactly three sizes.
                PixelSize = new calnera.ImageAbstraction.PixelSize(-1, -1, -1);
            }

            public int ImageSetChannels { get;set;}
            public calnera.ImageAbstraction.PixelSize PixelSize{get;set;}
        }

        const string Deprecated_SelectedFeatureSetNameAttribute = "selectedFeatureSetName";
        const string DefaultConfigName = "Machine Learning";
        const string ChannelNamesAttribute = "channelNames";
        const string PixelSizeAttribute = "pixelSizes";
        const string ConfigNameAttribute = "name";
        const string ImageSetChannelsAttribute = "imageSetChannels";
        const string PixelTypeAttribue = "pixelType";
        const string SelectedFeatureSetIdAttribute = "selectedFeatureSetId";
        const string FilenameAttribute = "filename";
        const string OpacityAttribute = "opacity";
        const string FeatureZoomAttribute = "featureZoom";
        const string PreviewTypeAttribute = "previewType";
        const string Use3DFeaturesAttribute = "use3DFeatures";
        const string IlastikImportAttribute = "ilastikImport";
        const string FeatureComputationAttribute = "featureComputationMethods";
        const string IdOfClassifierAttribute = "classifier-id";
        const string IdOfThresholderAttribute = "thresholder-id";
        const string ThresholderAttribute = "thresholder";
        const string AutoFeaturesetAttribute = "autoFeatures";
        const string CustomFeaturesetAttribute = "customFeatures";
        const string ChannelsAttribute = "channels";
        const string TrainingAttribute = "training";
        /// <summary>
        /// Joins channel names into a single attribute; a multi-character token is used so that
        /// ordinary names containing ';' survive the round trip.
        /// </summary>
        const string ChannelNameSeparator = ";***;";
        internal const string VersionAttribute = "version";
        internal const string ReadVersionAttribute = "readVersion";
        internal const string ClassifierAttribute = "classifier";
        public const string IlastikId = "calnera.machinelearning.classifier.Ilastik";
        public const string OnnxId = "calnera.machinelearning.classifier.Onnx";
        public const string CurrentVersion = "4.6";
        /// <summary>
        /// Equal to CurrentVersion, so a file saved now declares that a reader at version 4.6 or
        /// later is needed to open it.
        /// </summary>
        public const string CurrentReadVersion = CurrentVersion;
        public const string MaximumResponseId = "calnera.machinelearning.thresholder.MaximumResponse";

        public const string METADATA_CLASSIFIER_TAG = "MachineLearningConfiguration";
        /// <summary>
        /// Instance access to the constant tag, for callers that hold a serializer object rather
        /// than using the static members.
        /// </summary>
        public  string ClassifierTag => METADATA_CLASSIFIER_TAG;

        public const string METADATA_ACTIVECLASSIFIER_TAG = "ActiveMachineLearningConfiguration";
        public  string ActiveClassifierTag => METADATA_ACTIVECLASSIFIER_TAG;


        public const Int64 INVALID_ID = -1;


        /// <summary>
        /// The error text is dropped here, so a caller only sees null when the document's
        /// readVersion is newer than this code accepts.
        /// </summary>
        public IConfiguration GetConfiguration(XmlDocument document)
        {
            string error;
            VigraConfiguration cfg = VigraConfigSerializer.LoadConfiguration(document.DocumentElement, out error);
            return cfg;
        }

        /// <summary>
        /// Writes into an existing element, and the order of the calls decides the order of the
        /// attributes. The classifier and thresholder child elements are appended last. Numbers are
        /// formatted with the invariant culture so that the Load helpers, which parse with the same
        /// culture, read them back unchanged.
        /// </summary>
        public static void SaveConfiguration(VigraConfiguration configuration, XmlElement rootElement)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            // The version attributes go first so that IsUpgradeNecessary and CheckReadVersion can
            // be used on the saved element.
            rootElement.SetAttribute(VersionAttribute, CurrentVersion);
            rootElement.SetAttribute(ReadVersionAttribute, CurrentReadVersion);
            VigraConfigSerializer.SerializeChannel(configuration, rootElement);
            VigraConfigSerializer.SerializeChannelNames(configuration, rootElement);
            VigraConfigSerializer.SerializePixelSize(configuration, rootElement);
            // Attribute names are shared with the Load helpers, so renaming a constant makes older
            // files unreadable under the new name.
            rootElement.SetAttribute(PixelTypeAttribue, configuration.PixelType);
            rootElement.SetAttribute(ImageSetChannelsAttribute, configuration.ImageSetChannels.ToString(culture));
            rootElement.SetAttribute(ConfigNameAttribute, configuration.Name);
            rootElement.SetAttribute(SelectedFeatureSetIdAttribute, configuration.SelectedFeatureSetId);
            rootElement.SetAttribute(FilenameAttribute, configuration.Filename);
            rootElement.SetAttribute(OpacityAttribute, configuration.PreviewOpacity.ToString(culture));
            rootElement.SetAttribute(FeatureZoomAttribute, configuration.FeatureZoom.ToString(culture));
            // activatedPreview is an int here and is parsed back as an int by LoadPreviewType.
            rootElement.SetAttribute(PreviewTypeAttribute, configuration.activatedPreview.ToString(culture));
            // bool.ToString gives "True" or "False", which bool.TryParse in Load3DUsageFlag and
            // LoadIlastikImportFlag accepts.
            rootElement.SetAttribute(Use3DFeaturesAttribute, configuration.Use3DFeatures.ToString(culture));
            rootElement.SetAttribute(IlastikImportAttribute, configuration.IlastikImport.ToString(culture));
            // The computation method is written only when the feature set allows non-VIGRA
            // calculation. LoadFeatureComputationMethod treats a missing attribute as VIGRA with
            // that permission off, which keeps the round trip consistent.
            VigraConfigSerializer.SerializeFeatureComputationMethod(configuration, rootElement);
            VigraConfigSerializer.SerializeCustomFeatureSets(configuration, rootElement);
            VigraConfigSerializer.SerializeClassifier(configuration, rootElement);
            VigraConfigSerializer.SerializeThresholder(configuration, rootElement);
        }

        /// <summary>
        /// The root element is named "training", which is the tag that
        /// LoadConfiguration(XmlDocument) searches for.
        /// </summary>
        public static XmlDocument SaveConfiguration(VigraConfiguration configuration)
        {
            XmlDocument document = new XmlDocument();
            XmlElement rootElement = document.CreateElement(TrainingAttribute);
            document.AppendChild(rootElement);
            VigraConfigSerializer.SaveConfiguration(configuration, rootElement);
            return document;
        }

        /// <summary>
        /// Two cases need an upgrade. The first is a readVersion that parses as 3.2 or lower, for
        /// example "3.0" or "3.2". The second is a missing readVersion together with version "3.1".
        /// A missing readVersion with any other version fails to parse and returns false.
        /// </summary>
        public static bool IsUpgradeNecessary(XmlElement element)
        {

            string readVersion = element.GetAttribute(VigraConfigSerializer.ReadVersionAttribute);
            string version = element.GetAttribute(VigraConfigSerializer.VersionAttribute);
            bool autoChannelNeedsUpdate = 
                string.IsNullOrEmpty(readVersion) && version == "3.1";
            bool isVersionSmallerOrEqual32 = 
                VersionIsEqualOrSmaller(readVersion, "3.2");
            return isVersionSmallerOrEqual32 || autoChannelNeedsUpdate;
        }

        /// <summary>
        /// Returns null, with a message in error, when the readVersion is newer than
        /// CurrentVersion; otherwise it returns a configuration with error set to an empty string.
        /// An empty readVersion is let through, so older files without the attribute still load.
        /// The later steps depend on earlier ones: the channel count sizes the names, feature sets
        /// and classifier, and the classifier must exist before its feature set is adjusted.
        /// </summary>
        public static VigraConfiguration LoadConfiguration(
            XmlElement element, 
            out string error,
            MLConfigFallBackValues fallBackValues = null)
        {
            // Without caller-supplied values, missing pixel sizes become -1 on every axis and the
            // image-set channel count becomes 1.
            if (fallBackValues==null)
            {
                fallBackValues = new MLConfigFallBackValues();
            }

            string currentVersion = element.GetAttribute(VigraConfigSerializer.VersionAttribute);
            string currentReadVersion = element.GetAttribute(VigraConfigSerializer.ReadVersionAttribute);
            // sorry, but we also have to accept 3.2 files, since someone messed up and marked them with current version
            // the caller has to decide, based on version, if conversion is necessary
            if((!string.IsNullOrEmpty(currentReadVersion)) && (!IsVersionOkRead(currentReadVersion)))
            {
                // Product is read through a null-conditional call, so when it is null the
                // application name is simply left out of the message.
                error = "The Training you wanted to load was created with a newer version of " + Product?.GetApplicationName() + " and is not compatible.";
                return null;
            }
            // now that we have established, that version can be read by this version, we can read the file
            VigraConfiguration configuration = new VigraConfiguration();

            VigraConfigSerializer.LoadChannel(element, configuration);
            VigraConfigSerializer.LoadChannelNames(element, configuration);
            // The read version is passed on because files below 3.5 store pixel sizes that are
            // converted on load.
            VigraConfigSerializer.LoadPixelSizes(element, fallBackValues, currentReadVersion, configuration);
            VigraConfigSerializer.LoadConfigName(element, configuration);
            VigraConfigSerializer.LoadSelectedFeatureSetId(element, configuration);
            VigraConfigSerializer.LoadPixelType(element, configuration);
            VigraConfigSerializer.Load3DUsageFlag(element, configuration);
            VigraConfigSerializer.LoadIlastikImportFlag(element, configuration);
            VigraConfigSerializer.LoadFilename(element, configuration);
            VigraConfigSerializer.LoadPreviewOpacity(element, configuration);
            VigraConfigSerializer.LoadFeatureZoom(element, configuration);
            VigraConfigSerializer.LoadImageSetChannels(element, fallBackValues, configuration);
            VigraConfigSerializer.LoadCustomFeatureSet(element, configuration);
            VigraConfigSerializer.LoadAutoFeatureSet(element, configuration);
            VigraConfigSerializer.LoadPreviewType(element, configuration);
            // The read version decides the flag passed to the classifier's LoadSettings; see
            // LoadClassifierVigra.
            VigraConfigSerializer.LoadClassifier(element, currentReadVersion, configuration);
            VigraConfigSerializer.LoadThresholder(element, configuration);
            // LoadPixelSizes always leaves exactly three entries, so indexes 0 to 2 are valid
            // here. These calls must follow LoadClassifier and LoadFeatureZoom, because they write
            // into the classifier's feature set.
            configuration.Classifier.FeatureSet.SetOriginalPixelSize(configuration.PixelSizes[0], configuration.PixelSizes[1], configuration.PixelSizes[2]);
            configuration.Classifier.FeatureSet.FeatureZoom = configuration.FeatureZoom;
            // Runs after LoadClassifier because it sets a flag on the classifier's feature set.
            VigraConfigSerializer.LoadFeatureComputationMethod(element, configuration);
            error = string.Empty;
            return configuration;
        }

        /// <summary>
        /// Uses the same rule as LoadConfiguration: a missing readVersion is accepted, and a
        /// present one must parse and be no greater than CurrentVersion. A present but unparseable
        /// readVersion, such as "abc", returns false.
        /// </summary>
        public static bool CheckReadVersion(XmlElement element)
        {
            string currentReadVersion = element.GetAttribute(VigraConfigSerializer.ReadVersionAttribute);
            if ((!string.IsNullOrEmpty(currentReadVersion)) && (!IsVersionOkRead(currentReadVersion)))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a configuration only from the classifier file, with no XML. Channels are the
        /// identity mapping 0..n-1, where n is the classifier's channel count, and the pixel sizes
        /// and feature zoom are all 1. Problems while reading the file are reported to a
        /// NullErrorHandler rather than returned to the caller.
        /// </summary>
        public static VigraConfiguration LoadConfigurationFromIlastik(string file)
        {
            VigraConfiguration configuration = new VigraConfiguration();
            configuration.Name = DefaultConfigName;
            configuration.Filename = "";
            configuration.IlastikImport = true;
            VigraClassifier NewClassifier = new VigraClassifier(1);
            NullErrorHandler error = new NullErrorHandler();
            NewClassifier.InitializeFromFile(file, error);
            configuration.Classifier = NewClassifier;
            // A thresholder constructed with (0,0), the same way LoadThresholder constructs one
            // before reading its settings.
            configuration.Thresholder = new VigraThresholder(0,0);
            configuration.Channels = new int[NewClassifier.ChannelCount];
            for (int i = 0; i < NewClassifier.ChannelCount; ++i)
            {
                configuration.Channels[i] = i;
            }
            configuration.ChannelNames = new string[NewClassifier.ChannelCount];
            for (int i = 0; i < NewClassifier.ChannelCount; ++i)
            {
                // These names are 1-based, for example "Channel #1" for channel 0. Names generated
                // in LoadChannelNames use the channel value instead.
                configuration.ChannelNames[i] = "Channel #" + (i + 1);
            }
            // 3D features are turned on only when the classifier's largest Z scale spans more than
            // one pixel.
            configuration.Use3DFeatures = (configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection > 1);
            configuration.PixelSizes = new double[3] { 1, 1, 1 };
            configuration.FeatureZoom = 1.0;
            return configuration;
        }

        public static VigraConfiguration LoadConfiguration(XmlDocument doc, out string error)
        {
            // GetElementsByTagName searches all descendants, so the first "training" element in
            // document order is used, wherever it is nested.
            XmlNodeList nodes = doc.GetElementsByTagName(VigraConfigSerializer.TrainingAttribute);
            if (nodes.Count < 1)
            {
                throw new ArgumentException("Found no training in document");
            }
            XmlElement element = (XmlElement) nodes.Item(0);
            // No fallback values are passed, so the defaults of MLConfigFallBackValues apply.
            return VigraConfigSerializer.LoadConfiguration(element, out error);
        }

        /// <summary>
        /// Example: training "Cells" and class "Nucleus" give the tag "Cells - Nucleus".
        /// GetClassname reverses this.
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
        /// The tag is assumed to start with trainingName followed by the three-character separator;
        /// this is not checked. "Cells - Nucleus" with "Cells" gives "Nucleus". A tag shorter than
        /// trainingName plus 3 makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GetClassname(string tag, string trainingName)
        {
            // + 3 for the " - 
            return tag.Substring(trainingName.Length + 3);
        }

        /// <summary>
        /// The sizes are divided by 1,000,000 before choosing the best unit, and the text is the
        /// size divided by that unit's Factor times 1,000,000, followed by the unit symbol. For a
        /// unit with Factor 1e-3, a size of 2500 becomes 2500 / (1e-3 * 1e6) = 2.5 followed by the
        /// symbol. The number is concatenated with the current culture's formatting.
        /// </summary>
        public static void GetPixelSizesAsText(out string currentPixelSizeText, out string originalPixelSizeText, double currentPixelSize, double originalPixelSize)
        {
            MeasureInfo lengthInMicrons = KnownMeasureInfos.Length;
            // A copy of the length measure under a different display name, reusing the same unit
            // items and unit indexes.
            MeasureInfo pixelLengthInMicrons = new MeasureInfo("Cropped Pixel Size", 
                lengthInMicrons.Items, 
                lengthInMicrons.BaseUnitIndex, 
                lengthInMicrons.DefaultUnitIndex, 
                lengthInMicrons.Dimensions);
            UnitItem currentBestUnitItem = UnitConverter.findBestUnitItem(currentPixelSize / 1000000.0, pixelLengthInMicrons);
            UnitItem originalBestUnitItem = UnitConverter.findBestUnitItem(originalPixelSize / 1000000.0, pixelLengthInMicrons);
            currentPixelSizeText = (currentPixelSize / (currentBestUnitItem.Factor * 1000000)) + currentBestUnitItem.Symbol;
            originalPixelSizeText = (originalPixelSize / (originalBestUnitItem.Factor * 1000000)) + originalBestUnitItem.Symbol;
        }

        /// <summary>
        /// Despite its name, this returns the first matching descendant in document order, not only
        /// a direct child. A missing element raises ArgumentException naming the tag, which aborts
        /// LoadConfiguration.
        /// </summary>
        private static XmlElement GetFirstChildElement(XmlElement parent, string name)
        {
            XmlNodeList nodes = parent.GetElementsByTagName(name);
            if (nodes.Count < 1)
            {
                throw new ArgumentException("Could not load machine learning configuration. " + name + " is missing.");
            }
            return (XmlElement) nodes.Item(0);
        }

        // make sure leading zeros are ignored, mainly in case where minor version contains a zero ie 4.0 to work
        private static bool VersionIsEqualOrSmaller(string readVersion, string compareVersion)
        {
            // System.Version compares each component as a number, so "4.10" counts as greater than
            // "4.6" and "4.0" as smaller than "4.6".
            Version r;
            Version c;

            bool readParsed = Version.TryParse(readVersion, out r);
            bool compareParsed = Version.TryParse(compareVersion, out c);
            // Returns true only when both strings parse and readVersion <= compareVersion. An
            // empty or unparseable string always gives false.
            return (readParsed && compareParsed && (c >= r));
        }

        private static bool VersionIsEqualOrLarger(string currentReadVersion, string checkAgainst)
        {
            Version r;
            Version c;

            bool readParsed = Version.TryParse(currentReadVersion, out r);
            bool compareParsed = Version.TryParse(checkAgainst, out c);
            // The mirror of VersionIsEqualOrSmaller: true only when both parse and
            // currentReadVersion >= checkAgainst. For example, ("3.6", "3.5") is true and ("",
            // "3.5") is false.
            return (readParsed && compareParsed && (c <= r));
        }

        /// <summary>
        /// A read version is acceptable when it is at most CurrentVersion, for example "4.6" or
        /// "3.5" but not "4.7".
        /// </summary>
        private static bool IsVersionOkRead(string readVersion)
        {
            return VersionIsEqualOrSmaller(readVersion, CurrentVersion);
        }

        private static VigraClassifier LoadClassifierScikit(XmlElement classifierXML, int channelCount, string readByVersion)
        {
                VigraClassifier classifier = new VigraClassifier(channelCount);
                classifier.LoadSettings(classifierXML, true);
                return classifier;
        }

        private static VigraClassifier LoadClassifierVigra(
            XmlElement classifierXML, 
            int channelCount,
            string readByVersion)
        {
            VigraClassifier classifier = new VigraClassifier(channelCount);
            // The flag is true only when the file's read version parses and is at least 4.0. Files
            // without a readVersion and files below 4.0 get false.
            classifier.LoadSettings(classifierXML, VersionIsEqualOrLarger(readByVersion, "4.0"));
            return classifier;
        }

        private static void SerializeFeatureComputationMethod(VigraConfiguration configuration, XmlElement rootElement)
        {
            // The attribute is skipped when the flag is off. On load its absence becomes VIGRA
            // with the flag off again.
            if (configuration.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation)
            {
                rootElement.SetAttribute(VigraConfigSerializer.FeatureComputationAttribute, configuration.FeatureComputationMethod.ToString());
            }
        }

        private static void SerializeClassifier(VigraConfiguration configuration, XmlElement rootElement)
        {
            // The identifier written depends only on whether a classifier is set: IlastikId when
            // it is present, OnnxId when it is not.
            if (configuration.Classifier != null)
            {
                rootElement.SetAttribute(VigraConfigSerializer.IdOfClassifierAttribute, IlastikId);
            }
            else
            {
                rootElement.SetAttribute(VigraConfigSerializer.IdOfClassifierAttribute, VigraConfigSerializer.OnnxId);
            }
            // The classifier writes its own settings into a "classifier" child element, which
            // LoadClassifier later requires.
            XmlElement elementToThis = rootElement.OwnerDocument.CreateElement(VigraConfigSerializer.ClassifierAttribute);
            configuration.Classifier.SaveSettings(elementToThis);
            rootElement.AppendChild(elementToThis);
        }

        private static void SerializeThresholder(VigraConfiguration configuration, XmlElement rootElement)
        {
            // The thresholder element is always appended, even empty, because LoadThresholder
            // throws when no "thresholder" element exists.
            rootElement.SetAttribute(VigraConfigSerializer.IdOfThresholderAttribute, MaximumResponseId);
            XmlElement thresholderElement = rootElement.OwnerDocument.CreateElement(VigraConfigSerializer.ThresholderAttribute);
            if (configuration.Thresholder != null)
            {
                configuration.Thresholder.SaveSettings(thresholderElement);
            }
            rootElement.AppendChild(thresholderElement);
        }

        /// <summary>
        /// Each feature-set element is appended only when its set is not null. The loaders create
        /// an empty FeatureSet sized to the channel count when the element is absent.
        /// </summary>
        private static void SerializeCustomFeatureSets(VigraConfiguration configuration, XmlElement rootElement)
        {
            XmlElement customFeaturesElement = rootElement.OwnerDocument.CreateElement(VigraConfigSerializer.CustomFeaturesetAttribute);
            if (customFeaturesElement != null)
            {
                if (configuration.CustomFeatureSet != null)
                {
                    VigraFeatureSetSerializer.SerializeFeatureSet(configuration.CustomFeatureSet, customFeaturesElement);
                    rootElement.AppendChild(customFeaturesElement);
                }
            }
            XmlElement autoFeaturesElement = rootElement.OwnerDocument.CreateElement(VigraConfigSerializer.AutoFeaturesetAttribute);
            if (autoFeaturesElement != null)
            {
                if (configuration.AutoFeatureSet != null)
                {
                    VigraFeatureSetSerializer.SerializeFeatureSet(configuration.AutoFeatureSet, autoFeaturesElement);
                    rootElement.AppendChild(autoFeaturesElement);
                }
            }
        }

        private static void SerializePixelSize(VigraConfiguration configuration, XmlElement rootElement)
        {
            string pixelSizeValueString = "";
            // Three sizes are written as "x;y;z" in the invariant culture, for example
            // "0.5;0.5;2". Otherwise the value 1 is written for each axis.
            if (configuration.PixelSizes != null && configuration.PixelSizes.Length == 3)
            {
                pixelSizeValueString += configuration.PixelSizes[0].ToString(CultureInfo.InvariantCulture);
                for (int i = 1; i < 3; ++i)
                {
                    pixelSizeValueString += ";";
                    pixelSizeValueString += configuration.PixelSizes[i].ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                pixelSizeValueString += 1.0;
                for (int i = 1; i < 3; ++i)
                {
                    pixelSizeValueString += ";";
                    pixelSizeValueString += 1.0;
                }
            }
            rootElement.SetAttribute(VigraConfigSerializer.PixelSizeAttribute, pixelSizeValueString);
        }

        /// <summary>
        /// Names are joined with ChannelNameSeparator, for example "DAPI;***;GFP". LoadChannelNames
        /// splits on the same token.
        /// </summary>
        private static void SerializeChannelNames(VigraConfiguration configuration, XmlElement element)
        {
            string channelNameString = "";
            if (configuration.Channels.Length > 0)
            {
                channelNameString += configuration.ChannelNames[0];
                for (int index = 1; index < configuration.ChannelNames.Length; ++index)
                {
                    channelNameString += VigraConfigSerializer.ChannelNameSeparator;
                    channelNameString += configuration.ChannelNames[index];
                }
            }
            element.SetAttribute(VigraConfigSerializer.ChannelNamesAttribute, channelNameString);
        }

        /// <summary>
        /// Channel indexes are joined with ';', for example [0, 2] gives "0;2". An empty array
        /// writes an empty attribute, which LoadChannel turns into [0].
        /// </summary>
        private static void SerializeChannel(VigraConfiguration configuration, XmlElement element)
        {
            string channelString = "";
            if (configuration.Channels.Length > 0)
            {
                channelString += configuration.Channels[0].ToString(CultureInfo.InvariantCulture);
                for (int index = 1; index < configuration.Channels.Length; ++index)
                {
                    channelString += ";";
                    channelString += configuration.Channels[index].ToString(CultureInfo.InvariantCulture);
                }
            }
            element.SetAttribute(VigraConfigSerializer.ChannelsAttribute, channelString);
        }

        private static void LoadThresholder(XmlElement element, VigraConfiguration configuration)
        {
            VigraThresholder thresholder = new VigraThresholder(0,0);
            // Fails with ArgumentException when the element has no "thresholder" descendant.
            thresholder.LoadSettings(VigraConfigSerializer.GetFirstChildElement(element, VigraConfigSerializer.ThresholderAttribute));
            configuration.Thresholder = thresholder;
        }

        /// <summary>
        /// The channel count passed to the classifier comes from Channels, so LoadChannel must
        /// already have run.
        /// </summary>
        private static void LoadClassifier(XmlElement element, string readByVersion, VigraConfiguration configuration)
        {
            XmlElement classifierElement = VigraConfigSerializer.GetFirstChildElement(element, VigraConfigSerializer.ClassifierAttribute);
            configuration.Classifier = VigraConfigSerializer.LoadClassifierVigra(VigraConfigSerializer.GetFirstChildElement(element, VigraConfigSerializer.ClassifierAttribute), configuration.Channels.Length, readByVersion);
        }

        private static void LoadPreviewType(XmlElement element, VigraConfiguration configuration)
        {
            // GetAttribute returns an empty string for a missing attribute. That fails the parse,
            // and the preview is set to 0.
            string previewString = element.GetAttribute(VigraConfigSerializer.PreviewTypeAttribute);
            if (previewString != null)
            {
                int preview;
                if (int.TryParse(previewString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out preview))
                {
                    configuration.activatedPreview = preview;
                }
                else
                {
                    configuration.activatedPreview = 0; // PreviewTypeEnum.None: no preview
                }
            }
        }

        private static void LoadAutoFeatureSet(XmlElement element, VigraConfiguration configuration)
        {
            // A fresh set sized to the channel count is always assigned, so the property is never
            // null after loading, even without an "autoFeatures" element.
            configuration.AutoFeatureSet = new FeatureSet(configuration.Channels.Length);
            XmlNodeList customFeaturesList = element.GetElementsByTagName(VigraConfigSerializer.AutoFeaturesetAttribute);
            if (customFeaturesList != null && customFeaturesList.Count > 0)
            {
                VigraFeatureSetSerializer.DeserializeFeatureSet(configuration.AutoFeatureSet, (XmlElement)customFeaturesList[0]);
            }
        }

        private static void LoadCustomFeatureSet(XmlElement element, VigraConfiguration configuration)
        {
            // Like LoadAutoFeatureSet, it always assigns a set sized to the channel count and
            // fills it only when a "customFeatures" element exists.
            configuration.CustomFeatureSet = new FeatureSet(configuration.Channels.Length);
            XmlNodeList customFeaturesList = element.GetElementsByTagName(VigraConfigSerializer.CustomFeaturesetAttribute);
            if (customFeaturesList != null && customFeaturesList.Count > 0)
            {
                VigraFeatureSetSerializer.DeserializeFeatureSet(configuration.CustomFeatureSet, (XmlElement)customFeaturesList[0]);
            }
        }

        private static void LoadImageSetChannels(XmlElement element, MLConfigFallBackValues fallBackValue, VigraConfiguration configuration)
        {
            // A missing attribute reads as an empty string and falls through to the caller's
            // fallback value, which defaults to 1.
            string imageSetChannelsString = element.GetAttribute(VigraConfigSerializer.ImageSetChannelsAttribute);
            if (imageSetChannelsString != null)
            {
                int imageSetChannels;
                if (int.TryParse(imageSetChannelsString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out imageSetChannels))
                {
                    configuration.ImageSetChannels = imageSetChannels;
                }
                else
                {
                    configuration.ImageSetChannels = fallBackValue.ImageSetChannels;
                }
            }
        }

        private static void LoadFeatureZoom(XmlElement element, VigraConfiguration configuration)
        {
            // A missing or unparseable zoom becomes 1; LoadConfiguration then copies this value
            // into the classifier's feature set.
            string featureZoomString = element.GetAttribute(VigraConfigSerializer.FeatureZoomAttribute);
            if (featureZoomString != null)
            {
                double featureZoom;
                if (double.TryParse(featureZoomString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out featureZoom))
                {
                    configuration.FeatureZoom = featureZoom;
                }
                else
                {
                    configuration.FeatureZoom = 1;
                }
            }
        }

        private static void LoadPreviewOpacity(XmlElement element, VigraConfiguration configuration)
        {
            // A missing or unparseable opacity becomes 1.0.
            string opacityString = element.GetAttribute(VigraConfigSerializer.OpacityAttribute);
            if (opacityString != null)
            {
                double opacity;
                if (double.TryParse(opacityString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out opacity))
                {
                    configuration.PreviewOpacity = opacity;
                }
                else
                {
                    configuration.PreviewOpacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Only an exact, case-sensitive match with an enum name such as "CUDA" selects that method
        /// and turns the feature set's non-VIGRA permission on. Anything else, including a missing
        /// attribute, selects VIGRA and turns the permission off. Must run after LoadClassifier
        /// because it writes into the classifier's feature set.
        /// </summary>
        private static void LoadFeatureComputationMethod(XmlElement element, VigraConfiguration configuration)
        {
            bool allowedToUseVIGRA = true;
            string computationMethodString = element.GetAttribute(VigraConfigSerializer.FeatureComputationAttribute);
            if (computationMethodString == MLComputationMethod.CUDA.ToString())
            {
                configuration.FeatureComputationMethod = MLComputationMethod.CUDA;
            }
            else if (computationMethodString == MLComputationMethod.ISPC.ToString())
            {
                configuration.FeatureComputationMethod = MLComputationMethod.ISPC;
            }
            else if (computationMethodString == MLComputationMethod.VIGRA.ToString())
            {
                configuration.FeatureComputationMethod = MLComputationMethod.VIGRA;
            }
            else
            {
                allowedToUseVIGRA = false;
                configuration.FeatureComputationMethod = MLComputationMethod.VIGRA;
            }
            configuration.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation = allowedToUseVIGRA;
        }

        private static void LoadFilename(XmlElement element, VigraConfiguration configuration)
        {
            configuration.Filename = element.GetAttribute(VigraConfigSerializer.FilenameAttribute);
            // Keeps the filename as an empty string rather than leaving it unset when the
            // attribute is absent.
            if (string.IsNullOrEmpty(configuration.Filename))
            {
                configuration.Filename = "";
            }
        }

        private static void LoadIlastikImportFlag(XmlElement element, VigraConfiguration configuration)
        {
            bool inputIsBool;
            // bool.TryParse accepts "true" or "false" in any letter case, which covers the
            // "True"/"False" that saving writes; anything else, including a missing attribute,
            // gives false.
            if (bool.TryParse(element.GetAttribute(VigraConfigSerializer.IlastikImportAttribute), out inputIsBool))
            {
                configuration.IlastikImport = inputIsBool;
            }
            else
            {
                configuration.IlastikImport = false;
            }
        }

        private static void Load3DUsageFlag(XmlElement element, VigraConfiguration configuration)
        {
            bool inputIsBool;
            // Same parsing rule as LoadIlastikImportFlag; a missing or invalid value turns 3D
            // features off.
            if (bool.TryParse(element.GetAttribute(VigraConfigSerializer.Use3DFeaturesAttribute), out inputIsBool))
            {
                configuration.Use3DFeatures = inputIsBool;
            }
            else
            {
                configuration.Use3DFeatures = false;
            }
        }

        private static void LoadPixelType(XmlElement element, VigraConfiguration configuration)
        {
            // An absent attribute yields an empty pixel type.
            configuration.PixelType = element.GetAttribute(VigraConfigSerializer.PixelTypeAttribue);
            if (string.IsNullOrEmpty(configuration.Name))
            {
                configuration.PixelType = "";
            }
        }

        private static void LoadSelectedFeatureSetId(XmlElement element, VigraConfiguration configuration)
        {
            string selectedFeatureSetId = element.GetAttribute(VigraConfigSerializer.SelectedFeatureSetIdAttribute);
            // Older files store a feature-set name instead of an id. When the id attribute is
            // empty, the name from the deprecated attribute is mapped to an id.
            if (string.IsNullOrEmpty(selectedFeatureSetId))
            {
                selectedFeatureSetId = FeatureSetIds.IdFromName_Deprecated(element.GetAttribute(VigraConfigSerializer.Deprecated_SelectedFeatureSetNameAttribute));
            }
            configuration.SelectedFeatureSetId = selectedFeatureSetId;
        }

        private static void LoadConfigName(XmlElement element, VigraConfiguration configuration)
        {
            configuration.Name = element.GetAttribute(VigraConfigSerializer.ConfigNameAttribute);
            // An empty or missing name becomes "Machine Learning", the same default used for
            // Ilastik imports.
            if (string.IsNullOrEmpty(configuration.Name))
            {
                configuration.Name = VigraConfigSerializer.DefaultConfigName;
            }
        }

        /// <summary>
        /// Always leaves exactly three sizes. Unless exactly three values parse, the fallback X, Y
        /// and Z are used. Files read at 3.5 or later keep the values as stored. Older files,
        /// including those with no readVersion, use the smallest stored value on every axis:
        /// "0.5;0.4;2" becomes 0.4, 0.4, 0.4.
        /// </summary>
        private static void LoadPixelSizes(
            XmlElement element, 
            MLConfigFallBackValues fallBackValue, 
            string readByVersion, 
            VigraConfiguration configuration)
        {
            string pixelSizeString = element.GetAttribute(VigraConfigSerializer.PixelSizeAttribute);
            List<double> pixelSizes = new List<double>();
            if (pixelSizeString != null)
            {
                // Entries that do not parse as numbers are dropped, so "1;x;2" leaves two values
                // and triggers the fallback below.
                string[] pixelSizesString = pixelSizeString.Split(';');
                foreach (string p in pixelSizesString)
                {
                    double pixelSize;
                    if (double.TryParse(p, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out pixelSize))
                    {
                        pixelSizes.Add(pixelSize);
                    }
                }
            }
            if (pixelSizes.Count != 3)
            {
                configuration.PixelSizes = new double[3];
                configuration.PixelSizes[0] = fallBackValue.PixelSize.X;
                configuration.PixelSizes[1] = fallBackValue.PixelSize.Y;
                configuration.PixelSizes[2] = fallBackValue.PixelSize.Z;
            }
            else
            {
                configuration.PixelSizes = new double[pixelSizes.Count];
                // The fallback above and this branch both produce three entries, which
                // LoadConfiguration relies on when it indexes 0 to 2.
                if(VersionIsEqualOrLarger(readByVersion, "3.5"))
                {
                    for (int i = 0; i < pixelSizes.Count; ++i)
                    {
                        configuration.PixelSizes[i] = pixelSizes[i];
                    }
                }
                else
                {
                    double pixelSizeZ = -1;
                    if (pixelSizes.Count > 0)
                    {
                        pixelSizeZ = pixelSizes[0];
                    }
                    for (int i = 1; i < pixelSizes.Count; ++i)
                    {
                        if (pixelSizes[i] < pixelSizeZ)
                        {
                            pixelSizeZ = pixelSizes[i];
                        }
                    }
                    for (int i = 0; i < configuration.PixelSizes.Length; ++i)
                    {
                        configuration.PixelSizes[i] = pixelSizeZ;
                    }
                }
            }
        }

        private static void LoadChannelNames(XmlElement element, VigraConfiguration configuration)
        {
            string channelNameString = element.GetAttribute(VigraConfigSerializer.ChannelNamesAttribute);
            if (channelNameString != null)
            {
                // Empty entries are removed, so an empty name changes the count. When the count
                // differs from the number of channels, all names are regenerated from the channel
                // values: channels [0, 2] give "Channel #0" and "Channel #2".
                string[] channelNames = channelNameString.Split(new string[]{VigraConfigSerializer.ChannelNameSeparator}, StringSplitOptions.RemoveEmptyEntries);
                if (channelNames.Length != configuration.Channels.Length)
                {
                    channelNames = new string[configuration.Channels.Length];
                    for (int index = 0; index < channelNames.Length; ++index)
                    {
                        channelNames[index] = "Channel #" + configuration.Channels[index].ToString(CultureInfo.InvariantCulture);
                    }
                }
                configuration.ChannelNames = channelNames;
            }
        }

        private static void LoadChannel(XmlElement element, VigraConfiguration configuration)
        {
            string channelString = element.GetAttribute(VigraConfigSerializer.ChannelsAttribute);
            // Falls back to the legacy "channel" attribute when "channels" is empty or missing.
            if (string.IsNullOrEmpty(channelString))
            {
                channelString = element.GetAttribute("channel");
            }
            if (channelString != null)
            {
                // Entries that are not integers are skipped: "0;2;x" gives [0, 2]. When nothing
                // parses, including an empty string, the configuration gets the single channel 0,
                // so the channel count used by later steps is never zero.
                string[] channelStrings = channelString.Split(';');
                List<int> channels = new List<int>();
                foreach (string chs in channelStrings)
                {
                    int channel;
                    if (int.TryParse(chs, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out channel))
                    {
                        channels.Add(channel);
                    }
                }
                if (channels.Count == 0)
                {
                    configuration.Channels = new int[1];
                    configuration.Channels[0] = 0;
                }
                else
                {
                    configuration.Channels = new int[channels.Count];
                    for (int i = 0; i < channels.Count; ++i)
                    {
                        configuration.Channels[i] = channels[i];
                    }
                }
            }
        }
    }
}
