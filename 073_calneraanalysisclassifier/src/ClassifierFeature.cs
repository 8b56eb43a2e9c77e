using System;
using calnera.ImageAbstraction;
// using calnera.machinelearning.classifier;
using calnera.analysis.classifier.operation;
using calnera.ipl;
using calnera.processing.settings;
using PixelType = calnera.ImageAbstraction.PixelType;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// Base class for all features.
    /// </summary>
    public abstract class ClassifierFeature
    {
        /// <summary>
        /// Performs the actual feature computation.
        /// </summary>
        /// <param name="imageBuf">Image buffer.</param>
        /// <param name="featureBuf">Feature buffer.</param>
        protected abstract void ComputeFeature(ImageBuffer imageBuf, ImageBuffer featureBuf);

        /// <summary>
        /// Performs the actual 3D feature computation using IPLs.
        /// </summary>
        /// <param name="imageBuf">Image buffer.</param>
        /// <param name="featureBuf">Feature buffer.</param>
        /// <param name="offset">Point where image is cropped from</param>
        /// <param name="forcePlanewise">Calculates each plane individually</param>
        /// <param name="device">Device that calculates the iplBasedFeatures</param>
        protected abstract void ComputeFeatureIpl(calnera.ipl.Image imageBuf, ImageBuffer featureBuf, Point offset, bool forcePlanewise, calnera.ipl.Device device);

        #region -- Constructors --

        /// <summary>
        /// Creates a new instance of ClassifierFeature
        /// </summary>
        /// <param name="descriptor">Descriptor that created this feature.</param>
        /// <param name="scale">Scale of this feature.</param>
        /// <param name="in3d">Use 3D version of feature if possible.</param>
        public ClassifierFeature(ClassifierFeatureDescriptor descriptor, double scale, bool in3d)
        {
            // Scale must be positive because the sigma and step-size code divides by it.
            if (scale <= 0)
                throw new ArgumentException("Scale needs to be greater than zero!");



            m_stepSize = new[] { 1.0, 1.0, 1.0 };
            m_pixelSize = new[] { 1.0, 1.0, 1.0 };

            m_descriptor = descriptor;
            m_scale = scale;
            m_originalScale = scale;
            m_computeIn3D = in3d;
            // IPL computation is on by default. Marking the feature as ilastik later turns it off
            // through AllowIPLCalculations.
            m_iplComputation = true;
            m_isIlastik = false;
        }

        private ClassifierFeatureDescriptor m_descriptor;
        private double m_scale;
        private double m_originalScale;
        private bool m_computeIn3D;
        private bool m_iplComputation;
        private bool m_isIlastik;
        private double[] m_stepSize;
        private double[] m_pixelSize;
        #endregion

        #region -- Conversion methods --

        /// <summary>
        /// Converts a feature scale to the maximum used pixel.
        /// </summary>
        /// <param name="scale">Feature scale.</param>
        /// <returns>Maximum used pixel.</returns>
        public static int ScaleToMaxPixel(double scale)
        {
            // The kernel radius is 4.75 * scale, rounded up, plus one pixel. For example, scale
            // 2.0 gives ceil(9.5) + 1 = 11.
            return (int)(Math.Ceiling((3 * scale) + 1.75 * scale)) + 1;
        }

        /// <summary>
        /// Converts a maximum used pixel count to a feature scale.
        /// </summary>
        /// <param name="pixel">Maximum pixel count.</param>
        /// <returns>Feature scale.</returns>
        public static double MaxPixelToScale(int pixel)
        {
            return ((pixel - 1) / 4.75);
        }

        #endregion

        #region -- Properties --
        /// <summary>
        /// Gets the number of samples this feature calculates.
        /// </summary>
        public virtual int SampleCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the scale based maximum used pixel in one direction.
        /// </summary>
        public abstract int ScaleInPixels
        {
            get;
        }

        /// <summary>
        /// Gets the feature group used for sorting the features.
        /// </summary>
        public ClassifierFeatureGroup Group
        {
            get
            {
                return ClassifierFeatureGroup.Others;
            }
        }

        /// <summary>
        /// Gets a value containing the descriptor with information about this feature.
        /// </summary>
        public ClassifierFeatureDescriptor Descriptor
        {
            get
            {
                return m_descriptor;
            }
        }

        /// <summary>
        /// Gets or sets the scale of this feature, defining the global extend how much the image gets smoothed.
        /// </summary>
        public double Scale
        {
            get
            {
                return m_scale;
            }
            set
            {
                m_scale = value;
            }
        }

        public double OriginalScale
        {
            get
            {
                return m_originalScale;

            }
            set
            {
                m_originalScale = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this feature is using 3D features.
        /// </summary>
        public bool Is3DFeature
        {
            get
            {
                return m_computeIn3D;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the feature is bein calculated with IPLs.
        /// </summary>
        public bool AllowIPLCalculations
        {
            get
            {
                // Ilastik features never use IPL, whichever order the two properties are set in.
                return m_iplComputation && !m_isIlastik;
            }

            set
            {
                // Setting the ilastik flag afterwards does not clear the stored IPL flag, but the
                // getter still masks it out.
                m_iplComputation = (value && !m_isIlastik);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the feature is bein calculated with ilastik gaussian filter.
        /// </summary>
        public bool IsIlastikFeature
        {
            get
            {
                return m_isIlastik;
            }

            set
            {
                m_isIlastik = value;
            }
        }


        #endregion

        #region -- Compute --



        /// <summary>
        /// The lower limit on Scale * step, which keeps the smoothing sigma from getting too small.
        /// </summary>
        private static double MinimumSigma = 0.1;

        /// <summary>
        /// Sets the step size ( calculated via the min(width,height) / count, where count is the width in pixels of calculated features for the biggest scale) for the gaussian filter smoothing used during the computation of the features. Previously the srepsize was constant 1 for all features, but to compute the features more efficient, it is computed depending on the scale and the pixel size of the calculated feature in unit distance.
        /// </summary>
        /// <param name="x">Step size x.</param>
        /// <param name="y">Step size y.</param>
        /// <param name="z">Step size z.</param>
        public void SetStepSize(double x, double y, double z)
        {
            m_stepSize[0] = x;
            m_stepSize[1] = y;
            m_stepSize[2] = z;
        }

        /// <summary>
        /// Defines the method that computes the multiscale sigma for the gaussian filter smoothing.
        /// </summary>
        /// <param name="x">Physical pixel size in x.</param>
        /// <param name="y">Physical pixel size in y.</param>
        /// <param name="z">Physical pixel size in z.</param>
        public void SetPixelSize(double x, double y, double z)
        {
            m_pixelSize[0] = x;
            m_pixelSize[1] = y;
            m_pixelSize[2] = z;


            if (Is3DFeature)
            {
                var smallestDimension = Math.Min(Math.Min(x, y), z);
                m_stepSize[0] = smallestDimension / x;
                m_stepSize[1] = smallestDimension / y;
                m_stepSize[2] = smallestDimension / z;

            }
            else
            {
                double smallestD = Math.Min(x, y);
                m_stepSize[0] = smallestD / x;
                m_stepSize[1] = smallestD / y;

            }
        }

        /// <summary>
        /// All these gets return the pixelSize (physical size between voxels) for each dimension
        /// </summary>
        public double GetPixelSizeX()
        {
            return m_pixelSize[0];
        }

        public double GetPixelSizeY()
        {
            return m_pixelSize[1];
        }

        public double GetPixelSizeZ()
        {
            return m_pixelSize[2];
        }

        /// <summary>
        /// The stepSize needs a minimum value.
        /// </summary>
        /// <returns></returns>
        public double getStepSizeX()
        {
            // If Scale * step is below 0.1, the step is raised so the sigma equals exactly 0.1.
            // For example, scale 0.3 and step 0.25 give a step of 0.333.
            if (Scale * m_stepSize[0] < MinimumSigma)
            {
                return (MinimumSigma / Scale);
            }

            return m_stepSize[0];
        }

        public double getStepSizeY()
        {
            if (Scale * m_stepSize[1] < MinimumSigma)
            {
                return (MinimumSigma / Scale);
            }

            return m_stepSize[1];
        }

        public double getStepSizeZ()
        {
            if (Scale * m_stepSize[2] < MinimumSigma)
            {
                return (MinimumSigma / Scale);
            }

            return m_stepSize[2];
        }

        public double getSigmaX()
        {
            return (Scale * getStepSizeX());
        }

        public double getSigmaY()
        {

            return (Scale * getStepSizeY());
        }

        public double getSigmaZ()
        {

            return (Scale * getStepSizeZ());
        }

        /// <summary>
        /// Clamps the sigma to the range [0.2, 1.0]; any scale above 1 gives 1.0.
        /// </summary>
        public double getSigmaIlastik()
        {
            //right now for planarFeatures

            if (Scale <= 1)
                return Math.Max(0.2, (Scale));

            else
                return 1.0;
        }
        /// <summary>
        /// Computes the feature.
        /// </summary>
        /// <param name="image">Image buffer with only one channel (source data).</param>
        /// <param name="features">Image buffer with n channels (target data, with n &lt;= SampleCount).</param>
        public void Compute(ImageBuffer image, ImageBuffer features)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            if (features == null)
                throw new ArgumentNullException("features");

            if (Is3DFeature)
            {
                // The z size requirement is reduced by the xy-to-z pixel ratio, capped at 1. For
                // example, an xy size of 0.5 and z of 2 needs only a quarter of the planes.
                if (features.Width != image.Width || features.Height != image.Height || !features.Planes.Equals(image.Planes) || features.Channels != Descriptor.SampleCount3D || image.Channels != 1 || features.PixelType != PixelType.Float32)
                    throw new ArgumentException("Feature buffer is invalid!");

                float maximumPixelSize = Math.Max((float)m_pixelSize[0], (float)m_pixelSize[1]);
                float relativeSizeRatio = Math.Min(1, (float)maximumPixelSize / (float)m_pixelSize[2]);
                if (image.Width < ScaleInPixels * 2 || image.Height < ScaleInPixels * 2 || image.Planes < ScaleInPixels * 2 * relativeSizeRatio)
                    throw new ArgumentException("Image is too small for computing features!");

            }

            else
            {
                if (features.Width != image.Width || features.Height != image.Height || features.PixelType != PixelType.Float32 || features.Channels != Descriptor.SampleCount2D)
                    throw new ArgumentException("Feature buffer is invalid!");

                if (image.Width < ScaleInPixels * 2 || image.Height < ScaleInPixels * 2)
                    throw new ArgumentException("Image is too small!");

            }

            // A 2D feature on a stack is computed plane by plane.
            if (!Is3DFeature && image.Planes > 1)
            {

                for (int i = 0; i < image.Planes; i++)
                {
                    // Single-sample features write into a stack view of the output directly.
                    // Multi-sample features go through a temporary buffer, and each channel is
                    // then copied into the feature buffer plane for that plane and channel.
                    if (Descriptor.SampleCount2D == 1)
                    {
                        ImageBuffer subSrcBuf = ImageBufferUtil.GetStackSubView(image, i, 1);
                        ImageBuffer subFeatures = ImageBufferUtil.GetStackSubView(features, i, Descriptor.SampleCount2D);
                        ComputeFeature(subSrcBuf, subFeatures);
                    }
                    else
                    {
                        using (ImageBuffer tmp = ImageBuffer.CreateNative(features.PixelType, features.Width, features.Height, 1, Descriptor.SampleCount2D))
                        {
                            tmp.Allocate();

                            ImageBuffer subSrcBuf = ImageBufferUtil.GetStackSubView(image, i, 1);
                            ComputeFeature(subSrcBuf, tmp);

                            for (int j = 0; j < Descriptor.SampleCount2D; j++)
                            {
                                ImageBuffer subFeatures = ImageBufferUtil.GetSinglePlane(features, i, j);

                                ImageBuffer channel = ImageBufferUtil.GetChannelView(tmp, j, 1);
                                ImageBufferUtil.CopySubBuffer(channel, subFeatures, default(Point));
                            }
                        }
                    }
                }
            }
            else
            {

                ComputeFeature(image, features);
            }
        }

        public void Compute(ipl.Image image, ImageBuffer features, ipl.Device device, Point offset)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            if (features == null)
                throw new ArgumentNullException("features");

            if (Is3DFeature)
            {
                // The feature buffer plus the offset must fit inside the source image, because the
                // output is a crop of the image starting at the offset.
                if (image.Width < features.Width + offset.X || image.Height < features.Height + offset.Y || image.Depth < features.Planes + offset.Z || features.Channels != Descriptor.SampleCount3D || image.Channels != 1 || features.PixelType != PixelType.Float32)
                    throw new System.Exception("Cannot compute Feature: Buffer dimensions wrong");

                float maximumPixelSize = Math.Max((float)m_pixelSize[0], (float)m_pixelSize[1]);
                float relativeSizeRatio = Math.Min(1, (float)maximumPixelSize / (float)m_pixelSize[2]);
                if (image.Width < ScaleInPixels * 2 || image.Height < ScaleInPixels * 2 || image.Depth < ScaleInPixels * 2 * relativeSizeRatio)
                    throw new System.Exception("Cannot compute Feature: Imagebuffer too small");
            }

            else
            {
                if (image.Width < features.Width + offset.X || image.Height < features.Height + offset.Y || features.Channels != Descriptor.SampleCount2D || image.Channels != 1 || features.PixelType != PixelType.Float32)
                    throw new System.Exception("Cannot compute Feature: Buffer dimensions wrong");

                if (image.Width < ScaleInPixels * 2 || image.Height < ScaleInPixels * 2)
                    throw new System.Exception("Cannot compute Feature: Imagebuffer too small");

            }
            // 2D features are always forced to compute plane by plane.
            ComputeFeatureIpl(image, features, offset, !Is3DFeature, device);
        }
        #endregion
    }
}
