/*
 * Defines the Hessian of Gaussian orientation feature, which gives three samples per pixel in 2D
 * and six in 3D. ComputeFeature hands whole ImageBuffers to the Vigra interop routine.
 * ComputeFeatureIpl fills a multi-channel Ipl image and copies each channel's region at the given
 * offset into the feature buffer.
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
    /// The two counts after the display name, 3 and 6, equal the 2D and 3D results of SampleCount.
    /// </summary>
    [ClassifierFeatureAttribute("calnera.analysis.classifier.HessianOfGaussian", "Hessian of Gaussian", 3, 6, ClassifierFeatureGroup.Orientation)]
    class HessianOfGaussianFeature : ClassifierFeature
    {
        public HessianOfGaussianFeature(ClassifierFeatureDescriptor descriptor, double scale, bool in3D) : base(descriptor, scale, in3D) { }

        public override int SampleCount
        {
            get
            {
                // Is3DFeature alone chooses between 6 and 3 samples, and featureBuf must have that
                // many channels.
                if (Is3DFeature)
                    return 6;
                else
                    return 3;
            }
        }

        public override int ScaleInPixels
        {
            // For example, Scale 0.7 gives Ceiling(2.8) + 1 = 4 pixels.
            get { return (int)(Math.Ceiling(4 * Scale) + 1); }
        }

        protected override void ComputeFeature(ImageBuffer imageBuf, ImageBuffer featureBuf)
        {
            VigraStepSize stepSize = new VigraStepSize(getStepSizeX(), getStepSizeY(), getStepSizeZ());

            // The ilastik variant passes Scale with a single sigma, while the other passes
            // per-axis sigmas; both share the per-axis step sizes.
            if (IsIlastikFeature)
            {
                VigraSigma sigma = new VigraSigma(getSigmaIlastik());
                VigraFeatureCalculation.HessianOfGaussianIlastik(imageBuf, featureBuf, Scale, sigma, stepSize);
            }
            else
            {
				VigraSigma sigma = new VigraSigma(getSigmaX(), getSigmaY(), getSigmaZ());
				VigraFeatureCalculation.HessianOfGaussian(imageBuf, featureBuf, sigma, stepSize);
			}
		}

        protected unsafe override void ComputeFeatureIpl(Image image, ImageBuffer featureBuf, Point offset, bool forcePlaneWise, Device device)
        {
            // The output image gets one float channel per sample, matching the loop below.
            using (var outImage = new Image(device, calnera.ipl.PixelType.Float, image.Width, image.Height, image.Depth, this.SampleCount, false))
            {
                // Runs in 2D for single-plane images or when plane-wise work is forced.
                bool is2DOnly = forcePlaneWise || image.Depth == 1;

                device.HessianOfGaussian(image, 0, outImage, Scale, new PixelSize(getStepSizeX(), getStepSizeY(), getStepSizeZ()), is2DOnly);

                for (int i = 0; i < SampleCount; ++i)
                {
                    var view = GetChannelView(featureBuf, i);
                    // Copies channel i, limited to the featureBuf-sized region starting at offset,
                    // into channel i of featureBuf.
                    outImage.ReadRaw(i, offset.X, offset.Y, offset.Z, featureBuf.Width, featureBuf.Height, featureBuf.Planes, view.DataPtr);
                }
            }
        }
    }
}
