/*
 * Defines the Hessian of Gaussian Eigenvalues texture feature, which gives two samples per pixel
 * in 2D and three in 3D. ComputeFeature hands whole ImageBuffers to the Vigra interop routine.
 * ComputeFeatureIpl writes one channel per sample on an Ipl device and copies each channel's
 * region at the given offset into the matching channel of the feature buffer.
 */
using System;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.processing.settings;
using vigraInterop;
using static calnera.analysis.classifier.operation.ImageBufferUtil;
using PixelSize = calnera.ipl.PixelSize;
namespace calnera.analysis.classifier
{
    /// <summary>
    /// The two counts after the display name, 2 and 3, equal the 2D and 3D results of SampleCount.
    /// </summary>
    [ClassifierFeatureAttribute("calnera.analysis.classifier.HessianOfGaussianEigenvalues", "Hessian of Gaussian Eigenvalues", 2, 3, ClassifierFeatureGroup.Texture)]
    class HessianOfGaussianEigenvaluesFeature : ClassifierFeature
    {
        public HessianOfGaussianEigenvaluesFeature(ClassifierFeatureDescriptor descriptor, double scale, bool in3D) : base(descriptor, scale, in3D) { }

        public override int SampleCount
        {
            get
            {
                // Is3DFeature alone decides the count, so featureBuf must be sized for 3 channels
                // whenever it is set.
                if (Is3DFeature)
                    return 3;
                else
                    return 2;
            }
        }

        public override int ScaleInPixels
        {
            // For example, Scale 1.5 gives Ceiling(6) + 1 = 7 pixels.
            get { return (int)(Math.Ceiling(4 * Scale) + 1); }
        }

        protected unsafe override void ComputeFeature(ImageBuffer imageBuf, ImageBuffer featureBuf)
        {
            VigraStepSize stepSize = new VigraStepSize(getStepSizeX(), getStepSizeY(), getStepSizeZ());
            // The ilastik variant passes Scale with a single sigma, while the other passes
            // per-axis sigmas; both share the per-axis step sizes.
            if (IsIlastikFeature)
            {
                VigraSigma sigma = new VigraSigma(getSigmaIlastik());
                VigraFeatureCalculation.HessianOfGaussianEigenvaluesIlastik(imageBuf, featureBuf, Scale, sigma, stepSize);
            }
            else
            {
				VigraSigma sigma = new VigraSigma(getSigmaX(), getSigmaY(), getSigmaZ());
				VigraFeatureCalculation.HessianOfGaussianEigenvalues(imageBuf, featureBuf, sigma, stepSize);
			}
		}


        protected unsafe override void ComputeFeatureIpl(Image image, ImageBuffer featureBuf, Point offset, bool forcePlaneWise, Device device)
        {
            // The output image has one float channel per sample, so the copy loop below can read
            // channels 0 to SampleCount - 1.
            using (var outImage = new Image(device, calnera.ipl.PixelType.Float, image.Width, image.Height, image.Depth, this.SampleCount, false))
            {
                // Runs in 2D for single-plane images or when plane-wise work is forced.
                bool is2DOnly = forcePlaneWise || image.Depth == 1;
                device.HessianOfGaussianEigenvalues(image, 0, outImage, Scale, new PixelSize(getStepSizeX(), getStepSizeY(), getStepSizeZ()), is2DOnly);

                for (int i = 0; i < SampleCount; ++i)
                {
                    var view = GetChannelView(featureBuf, i);
                    // Channel i of the Ipl result goes into channel i of featureBuf, limited to
                    // the featureBuf-sized region at offset.
                    outImage.ReadRaw(i, offset.X, offset.Y, offset.Z, featureBuf.Width, featureBuf.Height, featureBuf.Planes, view.DataPtr);
                }
            }
        }
    }
}
