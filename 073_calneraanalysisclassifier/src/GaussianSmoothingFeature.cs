/*
 * Defines the Gaussian Smoothing classifier feature, which gives one sample per pixel and is
 * grouped under Color. ComputeFeature hands whole ImageBuffers to the Vigra interop routine.
 * ComputeFeatureIpl smooths the full input on an Ipl device and copies the region at the given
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
    /// The two counts after the display name equal SampleCount in 2D and in 3D, both 1.
    /// </summary>
    [ClassifierFeatureAttribute("calnera.analysis.classifier.GaussianSmoothing", "Gaussian Smoothing", 1, 1, ClassifierFeatureGroup.Color)]
    class GaussianSmoothingFeature : ClassifierFeature
    {
        public GaussianSmoothingFeature(ClassifierFeatureDescriptor descriptor, double scale, bool in3D) : base(descriptor, scale, in3D) { }

        public override int SampleCount
        {
            get { return 1; }
        }

        public override int ScaleInPixels
        {
            // For example, Scale 1 gives Ceiling(3) + 1 = 4 pixels.
            get { return (int)(Math.Ceiling(3 * Scale) + 1); }
        }

        protected override void ComputeFeature(ImageBuffer imageBuf, ImageBuffer featureBuf)
        {
            VigraStepSize stepSize = new VigraStepSize(getStepSizeX(), getStepSizeY(), getStepSizeZ());
            // The ilastik variant passes Scale with a single sigma, while the other passes
            // per-axis sigmas; both share the per-axis step sizes.
            if (IsIlastikFeature)
            {
                VigraSigma sigma = new VigraSigma(getSigmaIlastik());
                VigraFeatureCalculation.GaussianSmoothingIlastik(imageBuf, featureBuf, Scale, sigma, stepSize);
            }
            else
            {
				VigraSigma sigma = new VigraSigma(getSigmaX(), getSigmaY(), getSigmaZ());
				VigraFeatureCalculation.GaussianSmoothing(imageBuf, featureBuf, sigma, stepSize);

			}
		}

        protected unsafe override void ComputeFeatureIpl(Image image, ImageBuffer featureBuf, Point offset, bool forcePlaneWise, Device device)
        {
			using (var outImage = new Image(device, calnera.ipl.PixelType.Float, image.Width, image.Height, image.Depth, 1, false))
            {
                // Runs in 2D for single-plane images or when plane-wise work is forced.
                bool is2DOnly = forcePlaneWise || image.Depth == 1;
                // Writes the smoothed result into a one-channel float image the size of the full
                // input.
                device.Gaussian(image, 0, outImage, Scale, new PixelSize(getStepSizeX(), getStepSizeY(), getStepSizeZ()), is2DOnly);

                for (int i = 0; i < SampleCount; ++i)
                {
                    var view = GetChannelView(featureBuf, i);
                    // Copies the featureBuf-sized block starting at offset, so only the requested
                    // region lands in featureBuf.
                    outImage.ReadRaw(i, offset.X, offset.Y, offset.Z, featureBuf.Width, featureBuf.Height, featureBuf.Planes, view.DataPtr);
                }
            }
        }
    }
}
