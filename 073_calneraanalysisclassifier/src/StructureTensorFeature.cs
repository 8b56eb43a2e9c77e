/*
 * Computes two structure-tensor pixel features for the classifier: eigenvalues (2 per pixel in 2D,
 * 3 in 3D) and the tensor's components (3 in 2D, 6 in 3D). Each feature has two compute paths.
 * ComputeFeature calls vigra interop with either a single ilastik-style sigma plus Scale, or
 * per-axis sigmas. ComputeFeatureIpl runs on a device into a temporary float image, then copies
 * each channel into the feature buffer starting at an offset.
 */
using calnera.analysis.classifier;
using calnera.analysis.classifier.operation;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.processing.settings;
using System;
using PixelSize = calnera.ipl.PixelSize;
using PixelType = calnera.ipl.PixelType;

namespace calnera.analysis.classifier {
    /// <summary>
    /// The attribute's two numbers equal the 2D and 3D SampleCount values.
    /// </summary>
    [ClassifierFeature("calnera.analysis.classifier.StructureTensorEigenvalues",
                  "Structure Tensor Eigenvalues", 2, 3, ClassifierFeatureGroup.Texture)]
    class StructureTensorEigenvaluesFeature : ClassifierFeature {

        public StructureTensorEigenvaluesFeature(ClassifierFeatureDescriptor descriptor, double scale, bool in3D)
            : base(descriptor, scale, in3D) {

        }

        /// <summary>
        /// A symmetric 2D tensor has two eigenvalues, and a 3D one has three.
        /// </summary>
        public override int SampleCount {
            get {
                if (Is3DFeature)
                    return 3;
                return 2;
            }
        }

        public override int ScaleInPixels {
            get {
                // This is ceil(4.75 * Scale) + 1. For example, Scale 1 gives ceil(4.75) + 1 = 6,
                // and Scale 1.5 gives ceil(7.125) + 1 = 9.
                return (int)(Math.Ceiling(3 * Scale + 1.75 * Scale) + 1);
            }
        }

        protected override void ComputeFeature(ImageBuffer imageBuf, ImageBuffer featureBuf) {
            vigraInterop.VigraStepSize step_size = new vigraInterop.VigraStepSize(getStepSizeX(), getStepSizeY(), getStepSizeZ());
            // The ilastik path passes Scale separately with one sigma. The other path uses
            // per-axis sigmas only.
            if (IsIlastikFeature) {
                vigraInterop.VigraSigma sigma_str = new vigraInterop.VigraSigma(getSigmaIlastik());
                vigraInterop.VigraFeatureCalculation.StructureTensorEigenvaluesIlastik(imageBuf, featureBuf, Scale, sigma_str, step_size);
            }
            else {
                vigraInterop.VigraSigma sigma_str = new vigraInterop.VigraSigma(getSigmaX(), getSigmaY(), getSigmaZ());
                vigraInterop.VigraFeatureCalculation.StructureTensorEigenvalues(imageBuf, featureBuf, sigma_str, step_size);
            }
        }

        protected override void ComputeFeatureIpl(Image image, ImageBuffer featureBuf, Point offset, bool forcePlaneWise, Device device) {
            // A temporary image with the input's size and one float channel per sample. It is
            // disposed in the finally block even if the device call throws.
            calnera.ipl.Image output = new calnera.ipl.Image(device, PixelType.Float, image.Width, image.Height, image.Depth, this.SampleCount, false);
            try {
                // The image is treated as 2D when plane-wise work is forced or when it has a
                // single plane.
                bool is2d = forcePlaneWise || image.Depth == 1;
                // The second scale passed is half of Scale; for example, Scale 2 passes 2 and 1.
                device.StructureTensorEigenvalues(image, 0, output, Scale, Scale * 0.5, new PixelSize(getStepSizeX(), getStepSizeY(), getStepSizeZ()), is2d);

                // Copies a featureBuf-sized window starting at offset out of each output channel,
                // so the computed image must cover offset plus the buffer's size.
                for (int c = 0; c < this.SampleCount; ++c) {
                    ImageBuffer dst = ImageBufferUtil.GetChannelView(featureBuf, c, 1);
                    output.ReadRaw(c, offset.X, offset.Y, offset.Z, featureBuf.Width, featureBuf.Height, featureBuf.Planes, dst.DataPtr);
                }
            }
            finally {
                output.Dispose();
            }
        }
    }

    /// <summary>
    /// Its two numbers equal the 2D and 3D SampleCount values: the unique components of a symmetric
    /// 2×2 or 3×3 tensor.
    /// </summary>
    [ClassifierFeature("calnera.analysis.classifier.StructureTensor", "Structure Tensor", 3, 6, ClassifierFeatureGroup.Orientation)]
    class StructureTensorFeature : ClassifierFeature {

        public StructureTensorFeature(ClassifierFeatureDescriptor descriptor, double scale, bool in3D)
            : base(descriptor, scale, in3D) {

        }
        public override int SampleCount {
            get {
                if (Is3DFeature)
                    return 6;
                return 3;
            }
        }

        public override int ScaleInPixels {
            get {
                // The same margin as the eigenvalues feature: ceil(4.75 * Scale) + 1.
                return (int)(Math.Ceiling(3 * Scale + 1.75 * Scale) + 1);
            }
        }
        protected override void ComputeFeature(ImageBuffer imageBuf, ImageBuffer featureBuf) {
            vigraInterop.VigraStepSize step_size = new vigraInterop.VigraStepSize(getStepSizeX(), getStepSizeY(), getStepSizeZ());
            // Like the eigenvalues feature, but it calls the tensor functions and so writes
            // components instead of eigenvalues.
            if (IsIlastikFeature) {
                vigraInterop.VigraSigma sigma_str = new vigraInterop.VigraSigma(getSigmaIlastik());
                vigraInterop.VigraFeatureCalculation.StructureTensorIlastik(imageBuf, featureBuf, Scale, sigma_str, step_size);
            }
            else {
                vigraInterop.VigraSigma sigma_str = new vigraInterop.VigraSigma(getSigmaX(), getSigmaY(), getSigmaZ());
                vigraInterop.VigraFeatureCalculation.StructureTensor(imageBuf, featureBuf, sigma_str, step_size);
            }
        }

        protected override void ComputeFeatureIpl(Image image, ImageBuffer featureBuf, Point offset, bool forcePlaneWise, Device device) {
            calnera.ipl.Image output = new calnera.ipl.Image(device, PixelType.Float, image.Width, image.Height, image.Depth, this.SampleCount, false);
            try {
                bool is2d = forcePlaneWise || image.Depth == 1;
                // As above, the image is 2D when forced or single-plane, and the second scale
                // passed is half of Scale.
                device.StructureTensor(image, 0, output, Scale, Scale * 0.5, new PixelSize(getStepSizeX(), getStepSizeY(), getStepSizeZ()), is2d);

                // Copies each of the 3 or 6 component channels from the offset window into its own
                // channel view of featureBuf.
                for (int c = 0; c < this.SampleCount; ++c) {
                    ImageBuffer dst = ImageBufferUtil.GetChannelView(featureBuf, c, 1);
                    output.ReadRaw(c, offset.X, offset.Y, offset.Z, featureBuf.Width, featureBuf.Height, featureBuf.Planes, dst.DataPtr);
                }
            }
            finally {
                output.Dispose();
            }
        }
    }
}
