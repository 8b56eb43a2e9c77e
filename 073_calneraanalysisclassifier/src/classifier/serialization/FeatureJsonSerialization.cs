/*
 * Converts classifier features and feature sets to and from flat settings objects for JSON.
 * FromFeature and FromFeatureSet copy values out of live objects. ToFeature and ToFeatureSet
 * rebuild them, looking each feature up by identifier in ClassifierRegistry. A feature set is
 * restored by first setting its own flags and original pixel size, then rebuilding its features in
 * stored order and adding them one by one.
 */
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace calnera.analysis.classifier.classifier.serialization
{
    public class FeatureJsonSettings
    {
        /// <summary>
        /// The private constructor carries both libraries' JsonConstructor attributes so that
        /// either System.Text.Json or Newtonsoft.Json can create the object before filling the init
        /// properties from the JSON.
        /// </summary>
        [System.Text.Json.Serialization.JsonConstructor]
        [Newtonsoft.Json.JsonConstructor]
        private FeatureJsonSettings()
        {
            // used for json deserialization only
        }

        public static FeatureJsonSettings FromFeature(ClassifierFeature feature)
        {
            return new FeatureJsonSettings
            {
                FeatureID = feature.Descriptor.Identifier,
                Scale = feature.Scale,
                OriginalScale = feature.OriginalScale,
                Is3D = feature.Is3DFeature,
                PixelSizeX = feature.GetPixelSizeX(),
                PixelSizeY = feature.GetPixelSizeY(),
                PixelSizeZ = feature.GetPixelSizeZ()
            };
        }

        public ClassifierFeature ToFeature()
        {
            // An identifier the registry does not know stops the restore with an ArgumentException
            // that names it, so no partial feature is returned.
            ClassifierFeatureDescriptor? descriptor = ClassifierRegistry.Instance.GetClassifierFeatureDescriptor(FeatureID);
            if (descriptor == null)
            {
                throw new System.ArgumentException("No such classifier feature: " + FeatureID);
            }

            // The instance is created from the stored scale and 3D flag. The original scale and
            // pixel size are applied afterwards, and IPL calculations are switched on for every
            // restored feature.
            var feature = descriptor.CreateInstance(Scale, Is3D);

            feature.OriginalScale = OriginalScale;
            feature.SetPixelSize(PixelSizeX, PixelSizeY, PixelSizeZ);
            feature.AllowIPLCalculations = true;

            return feature;
        }

        public required string FeatureID { get; init; }
        public required double Scale { get; init; }
        public bool Is3D { get; init; }
        public double PixelSizeX { get; init; }
        public double PixelSizeY { get; init; }
        public double PixelSizeZ { get; init; }
        public double OriginalScale { get; init; }
    }

    public class FeatureSetJsonSettings
    {
        [Newtonsoft.Json.JsonConstructor]
        private FeatureSetJsonSettings()
        {
            // used for json deserialization only
        }

        public static FeatureSetJsonSettings FromFeatureSet(FeatureSet featureSet)
        {
            return new FeatureSetJsonSettings
            {
                ChannelCount = featureSet.ChannelCount,
                Features = featureSet.Select(FeatureJsonSettings.FromFeature).ToArray(),
                OriginalPixelSizeX = featureSet.OriginalPixelSizeX,
                OriginalPixelSizeY = featureSet.OriginalPixelSizeY,
                OriginalPixelSizeZ = featureSet.OriginalPixelSizeZ,
                FeatureZoom = featureSet.FeatureZoom
            };
        }

        public FeatureSet ToFeatureSet()
        {
            // The set is built with constructor argument 1, then given the stored channel count
            // and zoom. Non-VIGRA calculation and the Ilastik flag are always switched off for a
            // restored set, whatever the saved set used.
            var featureSet = new FeatureSet(1)
                         {
                             ChannelCount = ChannelCount, 
                             FeatureZoom = FeatureZoom
                         };
            featureSet.AllowedToUseNonVIGRACalculation = false;
            featureSet.IsIlastikFeatureSet = false;
            // The set's original pixel size is set before any features are added, while each
            // feature gets its own pixel size from its settings in ToFeature.
            featureSet.SetOriginalPixelSize(OriginalPixelSizeX, OriginalPixelSizeY, OriginalPixelSizeZ);
            foreach (var featureJson in Features)
            {
                featureSet.Add(featureJson.ToFeature());
            }

            return featureSet;
        }

        public required FeatureJsonSettings[] Features { get; init; }
        public int ChannelCount { get; init; }
        public double FeatureZoom { get; init; }
        public double OriginalPixelSizeX { get; init; }
        public double OriginalPixelSizeY { get; init; }
        public double OriginalPixelSizeZ { get; init; }
    }
}
