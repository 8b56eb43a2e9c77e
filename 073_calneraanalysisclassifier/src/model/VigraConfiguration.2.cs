/*
 * Holds a saved VIGRA pixel classifier configuration as public fields plus a classifier and a
 * thresholder, and converts it to an MLPixelTrainerConfig. AdaptPixelSize keeps the stored pixel
 * sizes in step with the original pixel size of the classifier's feature set and of the custom
 * feature set. IsTrained and Classes read through to the classifier and give false or null when
 * none is set.
 */
using calnera.analysis.classifier.classifier.model;
using calnera.machinelearning.core;
using System.Linq;

namespace calnera.analysis.classifier.model
{
    public class VigraConfiguration : IConfiguration
    {
        #region Properties

        //IConfiguration
        public string Name;

        /// <summary>
        /// Channels and ChannelNames are paired by index in ToPixelTrainerConfig, so ChannelNames
        /// needs at least as many entries as Channels.
        /// </summary>
        public int[] Channels;

        public string[] ChannelNames;

        public int ImageSetChannels;

        public string Filename;       

        #endregion Properties

        #region Fields

        public double PreviewOpacity;

        public int activatedPreview;

        public bool Use3DFeatures;

        public double[] PixelSizes;

        public string PixelType;

        public bool IlastikImport;

        public string SelectedFeatureSetId; // This is set to the id of the internal feature set which was selected when the configuration is saved. 
        public double FeatureZoom = 1.0;

        public FeatureSet CustomFeatureSet = null;
        public FeatureSet AutoFeatureSet = null;
        public MLComputationMethod FeatureComputationMethod;

        #endregion Fields

        /// <summary>
        /// Stores x, y, z as the new pixel sizes, then pushes the same values as the original pixel
        /// size into the classifier's feature set and into CustomFeatureSet, skipping whichever is
        /// null. AutoFeatureSet is not touched.
        /// </summary>
        public void AdaptPixelSize(double x, double y, double z)
        {
            PixelSizes = new double[] { x,y,z };

            if (Classifier != null)
            {
                Classifier.FeatureSet.SetOriginalPixelSize(x,y,z);
            }

            if (CustomFeatureSet != null)
            {
                CustomFeatureSet.SetOriginalPixelSize(x,y,z);
            }
        }

        public VigraClassifier Classifier { get; set; }

        public VigraThresholder Thresholder { get; set; }

        #region IConfiguration

        public bool IsTrained
        {
            get
            {
                return Classifier != null && Classifier.IsTrained;
            }
        }

        public IObjectClass[] Classes
        {
            get
            {
                return Classifier == null ? null : Classifier.Classes;
            }
        }

        /// <summary>
        /// The explicit interface member returns the public Name field.
        /// </summary>
        string IConfiguration.Name => Name;

        /// <summary>
        /// Thresholder and Classifier are dereferenced without checks, so both must be set before
        /// calling. The classifier is carried over as an MLOnnxInMemoryClassifier built with the
        /// channel count, and it takes over the feature set and classes.
        /// </summary>
        public MLPixelTrainerConfig ToPixelTrainerConfig()
        {
            return new MLPixelTrainerConfig()
            {
                Name = Name,
                ChannelInfos = Channels.Select((c, i) => new MLChannelInfo(c, ChannelNames[i])).ToArray(),
                ImageSetChannels = ImageSetChannels,
                Filename = Filename,
                FeatureZoom = FeatureZoom,
                PixelSizes = PixelSizes,
                PixelType = DeprecatedStringToPixelType(PixelType),
                SelectedFeatureSetId = SelectedFeatureSetId,
                CustomFeatureSet = CustomFeatureSet,
                AutoFeatureSet = AutoFeatureSet,
                SmoothingSigma = (float) Thresholder.SmoothingSigma,
                SegmentationThreshold = (float)Thresholder.SegmentationThreshold,
                Classifier = new MLOnnxInMemoryClassifier(Channels.Length)
                {
                    FeatureSet = Classifier.FeatureSet,
                    Classes = Classifier.Classes,
                }
            };
        }

        #endregion

        #region Compatibility 

        /// <summary>
        /// Maps the stored pixel type name to the enum. Any other string, including null, yields -1
        /// cast to PixelType instead of an exception; for example, "Int16" gives -1.
        /// </summary>
        private static ImageAbstraction.PixelType DeprecatedStringToPixelType(string pixelType)
        {
            return pixelType switch
            {
                "Float32" => ImageAbstraction.PixelType.Float32,
                "UInt32" => ImageAbstraction.PixelType.UInt32,
                "UInt16" => ImageAbstraction.PixelType.UInt16,
                "UInt8" => ImageAbstraction.PixelType.UInt8,
                _ => (ImageAbstraction.PixelType)(-1),
            };
        }

        #endregion
    }
}
