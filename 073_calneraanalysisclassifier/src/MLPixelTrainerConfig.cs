/*
 * Holds the trainer-side settings of a pixel classifier: naming, channel layout, pixel sizes,
 * feature sets, post-processing values and the ONNX classifier being trained. AdaptPixelSize
 * updates the config's own pixel sizes and pushes the same values into the classifier's feature
 * set and the custom feature set, so callers change sizes through it rather than through
 * PixelSizes. Equals compares name, filename, classifier presence and train state, class lists,
 * channel infos, smoothing, threshold and feature-set layout; PixelSizes, PixelType, FeatureZoom,
 * ModelVersion and the custom and auto feature sets are not compared.
 */
using calnera.analysis.classifier.classifier.model;
using calnera.machinelearning.core;
using System;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.analysis.classifier.operation;

namespace calnera.analysis.classifier
{
    public class MLPixelTrainerConfig : IMLPixelConfig, IConfiguration, IEquatable<MLPixelTrainerConfig>
    {
        #region Public properties

        public string Name;

        public int ImageSetChannels;

        public string Filename;

        public double[] PixelSizes;

        public PixelType PixelType;

        public string SelectedFeatureSetId;

        public FeatureSet CustomFeatureSet;

        public FeatureSet AutoFeatureSet;

        public MLSciKitModel ClassifierModel;

        /// <summary>Version of the model format the training was made with; null for trainings converted from older forms.</summary>
        public string? ModelVersion;

        public MLChannelInfo[] ChannelInfos { get; set; }

        public MLOnnxBaseClassifier Classifier { get; set; }

        public float SmoothingSigma { get; set; }

        public float SegmentationThreshold { get; set; }

        /// <summary>
        /// False whenever no classifier is attached, whatever its train state would be.
        /// </summary>
        public bool IsTrained => Classifier != null && Classifier.IsTrained;

        /// <summary>
        /// The as cast yields null when the classifier's Classes is not an IObjectClass[] array,
        /// not only when there is no classifier.
        /// </summary>
        public IObjectClass[] Classes => Classifier != null ? Classifier.Classes as IObjectClass[] : null;

        string IConfiguration.Name => Name;

        /// <summary>
        /// Zoom applied to the feature image before the classifier predicts.
        /// </summary>
        public double FeatureZoom = 1.0;

        #endregion

        #region Misc methods

        /// <summary>
        /// Sets new physical pixel sizes and keeps the pixel sizes of the
        /// classifier's feature set and the custom feature set in sync.
        /// </summary>
        public void AdaptPixelSize(double x, double y, double z)
        {
            // Replaces the array instead of writing into it, so the old array's values stay
            // unchanged; the order is always x, y, z.
            this.PixelSizes = new double[] { x, y, z };

            if (this.Classifier != null)
            {
                this.Classifier.FeatureSet.SetOriginalPixelSize(x, y, z);
            }

            if (this.CustomFeatureSet != null)
            {
                this.CustomFeatureSet.SetOriginalPixelSize(x, y, z);
            }
        }

        public bool Equals(MLPixelTrainerConfig? other)
        {
            if (other == null)
                return false;

            if (Name != other.Name)
                return false;

            if (Filename != other.Filename)
                return false;

            // Fails when exactly one side has a classifier; past this line both are null or both
            // are set, which the checks below rely on when they read this.Classifier.
            if ((other.Classifier != null || this.Classifier != null) && (other.Classifier == null || this.Classifier == null))
                return false;

            if (other.Classifier != null && other.Classifier.IsTrained != this.Classifier.IsTrained)
                return false;

            // Classes are matched by position, so the same classes in a different order make the
            // configs unequal.
            if (other.Classifier?.Classes != null)
            {
                if (this.Classifier.Classes == null || this.Classifier.Classes.Count() != other.Classifier.Classes.Count())
                    return false;

                for (int i = 0; i < other.Classifier.Classes.Count(); i++)
                {
                    if (other.Classifier.Classes[i].Color != this.Classifier.Classes[i].Color)
                        return false;

                    if (other.Classifier.Classes[i].Name != this.Classifier.Classes[i].Name)
                        return false;

                    if (other.Classifier.Classes[i].IsBackgroundClass != this.Classifier.Classes[i].IsBackgroundClass)
                        return false;
                }
            }

            // Null-safe count check: two configs without classes compare as null equals null and
            // the loop below runs zero times.
            if (this.Classes?.Count() != other.Classes?.Count())
                return false;

            for (int i = 0; i < (other.Classes?.Count() ?? 0); i++)
            {
                if (other.Classes[i].Color != this.Classes[i].Color)
                    return false;

                if (other.Classes[i].Name != this.Classes[i].Name)
                    return false;
            }

            // Channel infos are compared only when both sides have them; one null and one set list
            // does not make the configs unequal.
            if (ChannelInfos != null && other.ChannelInfos != null)
            {
                if (this.ChannelInfos.Count() != other.ChannelInfos.Count())
                    return false;

                for (int i = 0; i < other.ChannelInfos.Count(); i++)
                {
                    if (other.ChannelInfos[i].Name != this.ChannelInfos[i].Name)
                        return false;

                    if (other.ChannelInfos[i].Index != this.ChannelInfos[i].Index)
                        return false;
                }
            }

            // Exact float comparison, so 0.5f and 0.50001f count as different settings.
            if (other.SmoothingSigma != SmoothingSigma)
                return false;

            if (other.SegmentationThreshold != SegmentationThreshold)
                return false;

            // With no classifier or no feature set on either side, both sides lift to null and
            // this check passes.
            if ((other.Classifier?.FeatureSet?.SampleCount   != this.Classifier?.FeatureSet?.SampleCount) || (other.Classifier?.FeatureSet?.Count != this.Classifier?.FeatureSet?.Count))
                return false;
            // Features are matched by index on 3D flag, scale and descriptor identifier; other
            // feature settings are not compared.
            for (int i = 0; i < (other.Classifier?.FeatureSet?.Count ?? 0); i++)
            {
                if (other.Classifier.FeatureSet[i].Is3DFeature != this.Classifier.FeatureSet[i].Is3DFeature)
                    return false;

                if (other.Classifier.FeatureSet[i].Scale != this.Classifier.FeatureSet[i].Scale)
                    return false;

                if (other.Classifier.FeatureSet[i].Descriptor.Identifier != this.Classifier.FeatureSet[i].Descriptor.Identifier)
                    return false;

            }

            return true;
        }



        #endregion

    }
}
