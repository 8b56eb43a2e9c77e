/*
 * Defines the Laplacian of Gaussian edge feature, which gives one sample per pixel. ComputeFeature
 * hands whole ImageBuffers to the Vigra interop routine. ComputeFeatureIpl filters the full input
 * on an Ipl device and copies only the region at the given offset into the feature buffer.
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
    [ClassifierFeatureAttribute("calnera.analysis.classifier.LaplacianOfGaussian", "Laplacian of Gaussian", 1, 1, ClassifierFeatureGroup.Edge)]
    class LaplacianOfGaussianFeature : ClassifierFeature
    {
        public LaplacianOfGaussianFeature(ClassifierFeatureDescriptor descriptor, double scale, bool in3D) : base(descriptor, scale, in3D) { }

        public override int SampleCount
        {
            get { return 1; }
        }

        public override int ScaleInPixels
        {
            // For example, Scale 1.2 gives Ceiling(4.8) + 1 = 6 pixels.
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
                VigraFeatureCalculation.LaplacianOfGaussianIlastik(imageBuf, featureBuf, Scale , sigma, stepSize);
            }
            else
            {
				VigraSigma sigma = new VigraSigma(getSigmaX(), getSigmaY(), getSigmaZ());
				VigraFeatureCalculation.LaplacianOfGaussian(imageBuf, featureBuf, sigma, stepSize);
			}
		}


        protected unsafe override void ComputeFeatureIpl(Image image, ImageBuffer featureBuf, Point offset, bool forcePlaneWise, Device device)
        {
            using (var outImage = new Image(device, calnera.ipl.PixelType.Float, image.Width, image.Height, image.Depth, 1, false))
            {
                // Runs in 2D for single-plane images or when plane-wise work is forced.
                bool is2DOnly = forcePlaneWise || image.Depth == 1;

                // Writes one float channel covering the full input image.
                device.LaplacianOfGaussian(image, 0, outImage, Scale, new PixelSize(getStepSizeX(), getStepSizeY(), getStepSizeZ()), is2DOnly );

                // write data
                for (int i = 0; i < SampleCount; ++i)
                {
                    // Each channel view is disposed as soon as its copy finishes.
                    using (var view = GetChannelView(featureBuf, i))
                    {
                        // Keeps only the featureBuf-sized region starting at offset.
                        outImage.ReadRaw(i, offset.X, offset.Y, offset.Z, featureBuf.Width, featureBuf.Height, featureBuf.Planes, view.DataPtr );
                    }
                }
            }
        }
    }

}
