/*
 * Defines the Difference of Gaussian classifier feature, which gives one sample per pixel, with
 * two ways to compute it. ComputeFeature hands whole ImageBuffers to the Vigra interop routine.
 * ComputeFeatureIpl runs the filter on an Ipl device over the full input image and then copies
 * only the region at the given offset into the feature buffer.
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
    /// The two counts after the display name equal the 2D and 3D values of SampleCount, both 1 for
    /// this feature.
    /// </summary>
    [ClassifierFeatureAttribute("calnera.analysis.classifier.DifferenceOfGaussians", "Difference of Gaussian", 1, 1, ClassifierFeatureGroup.Edge)]
    class DifferenceOfGaussianFeature : ClassifierFeature
    {
        public DifferenceOfGaussianFeature(ClassifierFeatureDescriptor descriptor, double scale, bool in3D) : base(descriptor, scale, in3D) { }

        public override int SampleCount
        {
            get { return 1; }
        }

        public override int ScaleInPixels
        {
            // Reach of the filter in pixels; for example, Scale 1.6 gives Ceiling(4.8) + 1 = 6.
            get { return (int)(Math.Ceiling(3 * Scale) + 1); }
        }

        protected override void ComputeFeature(ImageBuffer imageBuf, ImageBuffer featureBuf)
        {
            VigraStepSize stepSize = new VigraStepSize(getStepSizeX(), getStepSizeY(), getStepSizeZ());

            // The ilastik variant takes Scale plus a single sigma from getSigmaIlastik, while the
            // other takes separate X, Y and Z sigmas. Both use the same per-axis step sizes.
            if(IsIlastikFeature) 
            {
                VigraSigma sigma = new VigraSigma(getSigmaIlastik());
                VigraFeatureCalculation.DifferenceOfGaussiansIlastik(imageBuf, featureBuf, Scale, sigma, stepSize);
            }
            else 
            {
                VigraSigma sigma = new VigraSigma(getSigmaX(), getSigmaY(), getSigmaZ());
                VigraFeatureCalculation.DifferenceOfGaussians(imageBuf, featureBuf, sigma, stepSize);

            }

			
		}

        protected unsafe override void ComputeFeatureIpl(Image image, ImageBuffer featureBuf, Point offset, bool forcePlaneWise, Device device)
        {
            using (var outImage = new Image(device, calnera.ipl.PixelType.Float, image.Width, image.Height, image.Depth, 1, false))
            {
                // Runs in 2D when the image has a single plane or when the caller forces
                // plane-wise work.
                bool is2DOnly = forcePlaneWise || image.Depth == 1;

                // Passes Scale and 0.66 times Scale (for example, 2 and 1.32) and writes into a
                // one-channel float image the size of the whole input.
                device.DifferenceOfGaussian(image, 0, outImage, Scale, Scale * 0.66f, new PixelSize(getStepSizeX(), getStepSizeY(), getStepSizeZ()), is2DOnly);

                // write data
                for (int i = 0; i < SampleCount; ++i)
                {
                    var view = GetChannelView(featureBuf, i);
                    // Reads a featureBuf-sized block of channel i, starting at offset, into
                    // channel i of featureBuf, so offset selects which part of the filtered image
                    // is kept.
                    outImage.ReadRaw(i, offset.X, offset.Y, offset.Z, featureBuf.Width, featureBuf.Height, featureBuf.Planes, view.DataPtr);
                }
            }
            
        }
    }
}
