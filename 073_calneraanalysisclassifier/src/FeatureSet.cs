using calnera.ImageAbstraction;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// Represens a feature set consisting of multiple classifier features
    /// </summary>
    public class FeatureSet : IEnumerable<ClassifierFeature>
    {
        readonly List<ClassifierFeature> m_features;
        private double m_featureZoom;
        private double m_pixelSizeX;
        private double m_pixelSizeY;
        private double m_pixelSizeZ;
        private double m_originalPixelSizeX;
        private double m_originalPixelSizeY;
        private double m_originalPixelSizeZ;
        /// <summary>
        /// Creates a new feature set instance
        /// </summary>
        /// <param name="channelCount">Number of channels</param>
        public FeatureSet(int channelCount = 1)
        {
            m_features = new List<ClassifierFeature>();

            ChannelCount = channelCount;

            m_pixelSizeX = 1;
            m_pixelSizeY = 1;
            m_pixelSizeZ = 1;
            m_originalPixelSizeX = 1;
            m_originalPixelSizeY = 1;
            m_originalPixelSizeZ = 1;
            m_featureZoom = 1;
        }
        /// <summary>
        /// Gets whether the feature set contains at least one 3D feautre.
        /// </summary>
        public bool Contains3DFeatures
        {
            get
            {
                for (int i = 0; i < m_features.Count; i++)
                {
                    if (m_features[i].Is3DFeature)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Gets the number of channels
        /// </summary>
        public int ChannelCount { get; set; }
        /// <summary>
        /// Gets the number of samples per channel for the entire set of features
        /// </summary>
        public int SampleCount
        {
            get
            {
                int numSampleCount = 0;
                foreach (var feature in m_features)
                {

                    if (feature.Is3DFeature)
                    {
                        numSampleCount += feature.Descriptor.SampleCount3D;
                    }
                    else
                    {
                        numSampleCount += feature.Descriptor.SampleCount2D;
                    }
                }

                return numSampleCount;
            }
        }
        /// <summary>
        /// Gets the maximum scale parameter in pixels
        /// </summary>
        public int MaxScaleInPixels
        {
            get
            {
                int numScaleInPixels = 0;
                foreach (var feature in m_features)
                {
                    numScaleInPixels = Math.Max(feature.ScaleInPixels, numScaleInPixels);
                }
                return numScaleInPixels;
            }
        }
        /// <summary>
        /// Maximum Scale in fysical values from all features
        /// </summary>
        public double MaxScale
        {
            get
            {
                double numScale = 0;
                foreach (var feature in m_features)
                {
                    numScale = Math.Max(feature.Scale, numScale);
                }
                return numScale;
            }
        }

        /// <summary>
        /// Minimal Scale from all features in current set
        /// </summary>
        public double MinScale
        {
            get
            {
                // Seeds with the first scale so the minimum is not stuck at 0; an empty set gives
                // 0.
                double numScale = m_features != null && m_features.Count > 0 ? m_features[0].Scale : 0;

                foreach (var feature in m_features)
                {
                    numScale = Math.Min(feature.Scale, numScale);
                }

                return numScale;
            }
        }
        /// <summary>
        /// Gets the maximum scale parameter in z direction in pixels
        /// </summary>
        public int MaxScaleInPixelsZDirection
        {
            get
            {
                int numScaleInPixels = 0;
                foreach (var feature in m_features)
                {
                    //calculate differnce between voxels in x,y and z
                    //convert max scale based on this
                    if (feature.Is3DFeature)
                        numScaleInPixels = Math.Max(feature.ScaleInPixels, numScaleInPixels);
                }
                // The ratio of the larger lateral original pixel size to the z size, e.g. 0.5/2 =
                // 0.25; with a max of 8 pixels this gives ceil(8*0.25) = 2.
                float diff = (float) Math.Max(m_originalPixelSizeX,m_originalPixelSizeY) / (float) m_originalPixelSizeZ;
                // Only coarser z spacing shrinks the z extent; finer z leaves the pixel maximum
                // unchanged.
                if(diff < 1)
                    numScaleInPixels =(int) Math.Ceiling(numScaleInPixels * diff);


                return numScaleInPixels;
            }
        }

        public bool AllowedToUseNonVIGRACalculation
        {
            get
            {
                // An empty set reports false even though the setter would have had nothing to
                // change.
                if (m_features == null || m_features.Count == 0)
                    return false;
                return m_features.Any(feat => feat.AllowIPLCalculations);
            }
            set
            {
                foreach (var feat in m_features)
                {
                    feat.AllowIPLCalculations = value;
                }
            }
        }

        public bool IsIlastikFeatureSet
        {
            get
            {
                if (m_features == null || m_features.Count == 0)
                    return false;
                return m_features.Any(feat => feat.IsIlastikFeature);
            }
            set
            {
                foreach (var feat in m_features)
                {
                    feat.IsIlastikFeature = value;
                }
            }
        }

        /// <summary>
        /// Number of classifires features
        /// </summary>
        public int Count => m_features.Count;

        public double FeatureZoom
        {
            get => m_featureZoom;
            set
            {
                m_featureZoom = value;
            }
        }

        /// <summary>
        /// Feature size used In pixel
        /// </summary>
        public double PixelSizeX => m_pixelSizeX;

        /// <summary>
        /// Feature size used In pixel
        /// </summary>
        public double PixelSizeY => m_pixelSizeY;

        /// <summary>
        /// Feature size used In pixel
        /// </summary>
        public double PixelSizeZ => m_pixelSizeZ;
        internal double OriginalPixelSizeX => m_originalPixelSizeX;
        internal double OriginalPixelSizeY => m_originalPixelSizeY;
        internal double OriginalPixelSizeZ => m_originalPixelSizeZ;
        /// <summary>
        /// The smallest pixel size on the axes in use; z only counts when a 3D feature is present.
        /// </summary>
        public double PixelSizeUsed
        {
            get
            {
                if (Contains3DFeatures)
                    return Math.Min(Math.Min(m_pixelSizeX, m_pixelSizeY), m_pixelSizeZ);
                else
                    return Math.Min(m_pixelSizeX, m_pixelSizeY);
            }
        }

        public double GetMaxScale
        {
            get
            {
                double parameter = 0;
                foreach (var feat in this.m_features)
                {
                    parameter = Math.Max(parameter, feat.Scale);

                }
                return parameter;
            }
        }

        public List<int> GetSampleList()
        {
            return m_features.Select(x => x.SampleCount).ToList();
        }

        /// <summary>
        /// Assigns a given feature set to this instance
        /// </summary>
        /// <param name="featureSet"></param>
        /// <exception cref="ArgumentNullException">featureSet is null</exception>
        public void Assign(FeatureSet featureSet)
        {
            if (featureSet == null)
                throw new ArgumentNullException(nameof(featureSet));

            // Clears first, so assigning a set to itself empties it before the loop reads it.
            Clear();

            foreach (var feature in featureSet)
            {
                // Features are recreated from their descriptors rather than shared; scale, 3D flag,
                // IPL and Ilastik flags carry over.
                var f = feature.Descriptor.CreateInstance(feature.Scale, feature.Is3DFeature);
                f.AllowIPLCalculations = feature.AllowIPLCalculations;
                f.IsIlastikFeature = feature.IsIlastikFeature;
                Add(f);
            }

            // The zoom must be set before the pixel size, because SetPixelSize multiplies by it.
            FeatureZoom = featureSet.FeatureZoom;
            // The pixel size exposed by the source is already divided by its zoom, so this
            // restores the original size.
            SetPixelSize(new PixelSize(featureSet.PixelSizeX, featureSet.PixelSizeY, featureSet.PixelSizeZ));
        }
        /// <summary>
        /// Gets a classifier feature at a specified index
        /// </summary>
        /// <param name="index">Index</param>
        public ClassifierFeature this[int index] { get => m_features[index]; set => m_features[index] = value; }

        #region IEnumerable<ClassifierFeature> Members

        public IEnumerator<ClassifierFeature> GetEnumerator()
        {
            return m_features.GetEnumerator();
        }

        #endregion

        #region IEnumerable Le

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_features.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Adds a feature to the set
        /// </summary>
        /// <param name="feature">Classifier feature</param>
        /// <exception cref="ArgumentNullException">feature is null</exception>
        public void Add(ClassifierFeature feature)
        {
            if (feature == null)
                throw new ArgumentNullException(nameof(feature));

            m_features.Add(feature);
        }
        /// <summary>
        /// Adds a feature to the set by its identifier
        /// </summary>
        /// <param name="identifier">Identifier</param>
        /// <param name="scale">Scale parameter</param>
        /// <param name="is3d">True if this is a 3D feature; false otherwise</param>
        /// <param name="allowIPLCalculation"></param>
        /// <exception cref="ArgumentException">No such classifier feature</exception>
        public void Add(string identifier, double scale, bool is3d, bool allowIPLCalculation)
        {
            var descriptor = ClassifierRegistry.Instance.GetClassifierFeatureDescriptor(identifier);
            if (descriptor == null)
                throw new ArgumentException("No such classifier feature: " + identifier);

            var f = descriptor.CreateInstance(scale, is3d);
            f.AllowIPLCalculations = allowIPLCalculation;
            m_features.Add(f);
        }
        /// <summary>
        /// Adds only if not already contains feature to the set
        /// </summary>
        /// <param name="identifier">Identifier</param>
        /// <param name="scale">Scale parameter</param>
        /// <param name="is3d">True if this is a 3D feature; false otherwise</param>
        /// <exception cref="ArgumentException">No such classifier feature</exception>
        public void AddUnique(string identifier, double scale, bool is3d)
        {
            if (!Contains(identifier, scale, is3d))
            {
                var descriptor = ClassifierRegistry.Instance.GetClassifierFeatureDescriptor(identifier);
                if (descriptor == null)
                    throw new ArgumentException("No such classifier feature: " + identifier);

                var f = descriptor.CreateInstance(scale, is3d);
                m_features.Add(f);
            }
        }

        /// <summary>
        /// Adds all features of a specified group to the set
        /// </summary>
        /// <param name="group">Feature group</param>
        /// <param name="scale"></param>
        /// <param name="is3d"></param>
        public void Add(ClassifierFeatureGroup group, double scale, bool is3d)
        {
            foreach (var descriptor in ClassifierRegistry.Instance.GetClassifierFeaturesByGroup(group))
            {
                if (!Contains(descriptor.Identifier, scale, is3d))
                {
                    var f = descriptor.CreateInstance(scale, is3d);
                    m_features.Add(f);
                }
            }
        }

        /// <summary>
        /// Removes all features from the set
        /// </summary>
        public void Clear()
        {
            m_features.Clear();
        }
        /// <summary>
        /// Determines whether the set contains a specified feature
        /// </summary>
        /// <param name="feature">The feature to check for</param>
        /// <returns>False, if feature is <c>null</c>.</returns>
        public bool Contains(ClassifierFeature feature)
        {
            return (feature != null) && Contains(feature.Descriptor.Identifier, feature.Scale, feature.Is3DFeature);
        }
        /// <summary>
        /// Determinse whether the set contains a specified feature
        /// </summary>
        /// <param name="identifier">Identifier of the feauture</param>
        /// <param name="scale">Scale of the feature to check for</param>
        /// <param name="is3d">Is3D of the feature to check for</param>
        /// <returns>True if the set contains the feature; False otherwise</returns>
        public bool Contains(string identifier, double scale, bool is3d)
        {
            foreach (var feature in m_features)
            {
                if (feature.Descriptor.Identifier == identifier && feature.Scale == scale && feature.Is3DFeature == is3d)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Removes a feature from the set
        /// </summary>
        /// <param name="identifier">Identifier of the feature to remove</param>
        /// <param name="scale">Scale of the feature to remove</param>
        /// <param name="is3d">Is3D of the feature to check for</param>
        public void Remove(string identifier, double scale, bool is3d)
        {
            int index = 0;
            foreach (var feature in m_features)
            {
                if (feature.Descriptor.Identifier == identifier && feature.Scale == scale && feature.Is3DFeature == is3d)
                {
                    // Returns at once after removing, so changing the list during the foreach is
                    // not hit; only the first match is removed.
                    m_features.RemoveAt(index);
                    return;
                }
                index++;
            }
        }


        public void SetOriginalPixelSize(PixelSize pixelSize)
        {
            SetOriginalPixelSize(pixelSize.X, pixelSize.Y, pixelSize.Z);
        }

        /// <summary>
        /// Stored sizes are the original ones divided by zoom, e.g. 0.4 at zoom 2 gives 0.2; every
        /// feature scale is reset to its original value.
        /// </summary>
        public void SetOriginalPixelSize(double pixelSizeX, double pixelSizeY, double pixelSizeZ)
        {
            m_pixelSizeX = pixelSizeX / FeatureZoom;
            m_pixelSizeY = pixelSizeY / FeatureZoom;
            m_pixelSizeZ = pixelSizeZ / FeatureZoom;
            m_originalPixelSizeX = pixelSizeX;
            m_originalPixelSizeY = pixelSizeY;
            m_originalPixelSizeZ = pixelSizeZ;

            foreach (var f in m_features)
            {
                f.Scale = f.OriginalScale;
            }
            for (int i = 0; i < m_features.Count; i++)
            {
                m_features[i].SetPixelSize(m_pixelSizeX, m_pixelSizeY, m_pixelSizeZ);
            }
        }

        /// <summary>
        /// Expects an effective (already zoomed) size and turns it back into an original one, e.g.
        /// 0.2 at zoom 2 stores 0.4.
        /// </summary>
        public void SetPixelSize(PixelSize pixelSize)
        {
            SetOriginalPixelSize(pixelSize.X * FeatureZoom, pixelSize.Y * FeatureZoom, pixelSize.Z * FeatureZoom);
        }

        /// <summary>
        /// sets new scale value, based on last pixel size vs new one
        /// </summary>
        /// <param name="pixelSize"></param>
        public void AdaptToPixelSize(PixelSize pixelSize)
        {
            AdaptToPixelSize(pixelSize.X, pixelSize.Y, pixelSize.Z);
        }

        /// <summary>
        /// Changes scales relative to the original pixel size, not the last one, so repeated calls
        /// do not compound; the original sizes stay the same.
        /// </summary>
        public void AdaptToPixelSize(double pixelSizeX, double pixelSizeY, double pixelSizeZ)
        {
            double scaleChange = GetEffectiveScaleChange(pixelSizeX, pixelSizeY, pixelSizeZ);
            m_pixelSizeX = pixelSizeX;
            m_pixelSizeY = pixelSizeY;
            m_pixelSizeZ = pixelSizeZ;
            foreach (var f in m_features)
            {
                f.Scale = f.OriginalScale * scaleChange;
                f.SetPixelSize(m_pixelSizeX, m_pixelSizeY, m_pixelSizeZ);
            }
        }

        public bool PixelSizeDifferenceIsOk(PixelSize pixelSize, double allowedDiferenceinPercentage)
        {
            return PixelSizeDifferenceIsOk(pixelSize.X, pixelSize.Y, pixelSize.Z, allowedDiferenceinPercentage);
        }

        /// <summary>
        /// The percentage is a fraction: 0.1 accepts a change ratio from 0.9 to 1.1.
        /// </summary>
        public bool PixelSizeDifferenceIsOk(double pixelSizeX, double pixelSizeY, double pixelSizeZ, double allowedDiferenceinPercentage)
        {
            double scaleChange = GetScaleChange(pixelSizeX, pixelSizeY, pixelSizeZ);
            if ((scaleChange > 1 + allowedDiferenceinPercentage) || (scaleChange < 1 - allowedDiferenceinPercentage))
                return false;
            else
                return true;
        }

        public bool FeatureSizeAdaptionPossible(PixelSize pixelSize)
        {
            // Defaults allow scales from 0.2 to 10, with 1% slack on each bound.
            return FeatureSizeAdaptionPossible(pixelSize.X, pixelSize.Y, pixelSize.Z, 10, 0.2d);
        }

        public bool FeatureSizeAdaptionPossible(double pixelSizeX, double pixelSizeY, double pixelSizeZ, double maxScaleAllowed, double minScaleAllowed)
        {
            double scaleChange = GetEffectiveScaleChange(pixelSizeX, pixelSizeY, pixelSizeZ);
            foreach (var f in m_features)
            {
                double featScale = f.OriginalScale * scaleChange;
                // The 1% margins keep floating-point rounding from rejecting scales that land
                // exactly on a bound.
                if ((featScale > maxScaleAllowed *1.01) || (featScale < minScaleAllowed * 0.99))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores FeatureZoom; e.g. an original of 0.4 with a current size of 0.2 gives 2.
        /// </summary>
        public double GetScaleChange(double pixelSizeX, double pixelSizeY, double pixelSizeZ)
        {
            double smallerCurrentPixelSize = Math.Min(pixelSizeX, pixelSizeY);
            if (Contains3DFeatures)
            {
                smallerCurrentPixelSize = Math.Min(smallerCurrentPixelSize, pixelSizeZ);
            }
            double smallerPixelSizeOriginal = Math.Min(m_originalPixelSizeX, m_originalPixelSizeY);
            if (Contains3DFeatures)
            {
                smallerPixelSizeOriginal = Math.Min(smallerPixelSizeOriginal, m_originalPixelSizeZ);
            }
            return smallerPixelSizeOriginal / smallerCurrentPixelSize;
        }

        /// <summary>
        /// Like GetScaleChange but measured against the zoomed size, e.g. an original of 0.4 at
        /// zoom 2 with a current size of 0.1 gives 2.
        /// </summary>
        public double GetEffectiveScaleChange(double pixelSizeX, double pixelSizeY, double pixelSizeZ)
        {
            double smallerCurrentPixelSize = Math.Min(pixelSizeX, pixelSizeY);
            if (Contains3DFeatures)
            {
                smallerCurrentPixelSize = Math.Min(smallerCurrentPixelSize, pixelSizeZ);
            }
            double smallerPixelSizeOriginal = Math.Min(m_originalPixelSizeX/FeatureZoom, m_originalPixelSizeY / FeatureZoom);
            if (Contains3DFeatures)
            {
                smallerPixelSizeOriginal = Math.Min(smallerPixelSizeOriginal, m_originalPixelSizeZ / FeatureZoom);
            }
            return smallerPixelSizeOriginal / smallerCurrentPixelSize;
        }

        //returns Scale changes when this FeatureSet without own loaded pixelsize is used for different Pixelsize i.e. without PixelSizeChanged()
        public static double GetScaleChangeEffectivePixelSize(PixelSize currentPixelSize, PixelSize featSetPixelSize, double featureZoom, bool contains3Dfeatures)
        {
            double smallerCurrentPixelSize = Math.Min(currentPixelSize.X, currentPixelSize.Y);
            if (contains3Dfeatures)
            {
                smallerCurrentPixelSize = Math.Min(smallerCurrentPixelSize, currentPixelSize.Z);
            }
            double smallerPixelSizeOriginal = Math.Min(featSetPixelSize.X * (1.0/featureZoom), featSetPixelSize.Y * (1.0 / featureZoom));
            if (contains3Dfeatures)
            {
                smallerPixelSizeOriginal = Math.Min(smallerPixelSizeOriginal, featSetPixelSize.Z * (1.0 / featureZoom));
            }
            return smallerPixelSizeOriginal / smallerCurrentPixelSize;
        }

        public static bool FeatureSizeAdaptionPossibleEffectivePixelSize(PixelSize currentPixelSize, PixelSize featSetPixelSize, double featureZoom, bool contains3Dfeatures,
            double featMaxScale, double featMinScale)
        {
            double maxScaleAllowed = 10.0;
            // The lower bound of 0 only rejects negative scales, unlike the 0.2 used by the
            // instance overload.
            double minScaleAllowed = 0.0;
            double scaleChange = GetScaleChangeEffectivePixelSize(currentPixelSize, featSetPixelSize, featureZoom, contains3Dfeatures);
            double scale = featMaxScale * scaleChange;
            if ((scale > maxScaleAllowed * 1.01) || (scale < minScaleAllowed * 0.99))
                return false;
            scale = featMinScale * scaleChange;
            if ((scale > maxScaleAllowed * 1.01) || (scale < minScaleAllowed * 0.99))
                return false;

            return true;
       }
    }
}
