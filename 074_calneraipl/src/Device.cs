using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;

namespace calnera.ipl
{
    /// <summary>
    /// Represents an IPL device (CPU or CUDA GPU).
    /// </summary>
    public class Device : NativeObject
    {
        /// <summary>
        /// Normalizes every channel of the input into a new Float image with the same size and
        /// channel count, one channel per native call, with no progress reporting and no way to
        /// cancel.
        /// </summary>
        public Image Normalize(Image image, double minValue, double maxValue)
        {
            // The output is Float whatever the input pixel type is, so integer input also produces
            // floating-point output. If the input has zero channels, the loop below never runs and
            // this image is returned unwritten.
            var image_normalized = new Image(
                this,
                PixelType.Float,
                image.Width,
                image.Height,
                image.Depth,
                image.Channels
                );

            for (int i = 0; i < image.Channels; i++)
            {
                // Passing null progress and CancellationToken.None gives a handler whose Report
                // call does nothing and which always returns true.
                NormalizeChannel(image, image_normalized, i, minValue, maxValue, null, CancellationToken.None);
            }

            return image_normalized;
        }

        /// <summary>
        /// Public overload for one channel. It writes into a destination image the caller allocated
        /// and supports progress and cancellation through a ProgressHandler built from the two
        /// arguments.
        /// </summary>
        public void NormalizeChannel(Image image, Image destination, int channel, double minValue, double maxValue, IProgress<double> progress, CancellationToken cancellationToken)
        {
            // The lambda captures progress and cancellationToken and ignores the userData pointer.
            // The private overload passes IntPtr.Zero for that pointer anyway.
            var progressHandler = new ProgressHandler((double progressValue, IntPtr userData) =>
            {
                progress?.Report(progressValue);
                // The bool returned here goes back to native code on each progress callback: true
                // while the token has not been cancelled, false after.
                return !cancellationToken.IsCancellationRequested;
            });

            NormalizeChannel(image, destination, channel, minValue, maxValue, progressHandler);
        }

        /// <summary>
        /// Private overload that does the interop call. It exists so that callers holding an
        /// IProgress/CancellationToken pair and callers holding a ready-made ProgressHandler end up
        /// at the same native entry point.
        /// </summary>
        void NormalizeChannel(Image image, Image destination, int channel, double minValue, double maxValue, ProgressHandler progress)
        {
            // The channel index, the min/max range and the handler are passed through unchanged.
            // No range check on channel is done on the managed side.
            Interop.HandleResult(Interop.iplNormalizeChannel(
                NativePtr, image.NativePtr, destination.NativePtr,
                channel, minValue, maxValue,
                progress,
                IntPtr.Zero));
        }


        /// <summary>
        /// Creates a CPU device.
        /// </summary>
        public Device() : this(DeviceType.Default, 0)
        { }


        /// <summary>
        /// Creates a CUDA device with the given ordinal.
        /// </summary>
        /// <param name="cudaDeviceOrdinal">The CUDA device ordinal (0, 1, 2, ...).</param>
        public Device(int cudaDeviceOrdinal) : this(DeviceType.Cuda, cudaDeviceOrdinal)
        { }


        /// <summary>
        /// Creates a device with the given type and ordinal.
        /// </summary>
        /// <param name="type">The device type (CPU or CUDA).</param>
        /// <param name="cudaDeviceOrdinal">The CUDA device ordinal (0, 1, 2, ...). Ignored for CPU device.</param>
        /// <param name="verbose">Set whether the logging backend of the device should be verbose.</param>
        public Device(DeviceType type, int cudaDeviceOrdinal = 0, bool verbose = false)
        {
            // The ordinal is always sent, even for a CPU device. The parameterless constructor
            // passes DeviceType.Default with ordinal 0.
            var createInfo = new Interop.IplDeviceCreateInfo
            {
                DeviceType = type,
                DeviceOrdinal = cudaDeviceOrdinal,
                Verbose = verbose,
            };

            // The native side creates the device and returns its handle through ptr. The handle's
            // status is passed to HandleResult before it is stored.
            Interop.HandleResult(Interop.iplDeviceCreate(ref createInfo, out IntPtr ptr));
            // Every other member of this class reads NativePtr, so this assignment must finish
            // before any operation is called on the device.
            NativePtr = ptr;
        }

        /// <summary>
        /// Gets the currently available memory on the device (in bytes).
        /// </summary>
        /// <value>
        /// The currently available memory on the device (in bytes).
        /// </value>
        public ulong AvailableMemory
        {
            get
            {
                // The native query runs on each read of the property. Nothing is cached, so two
                // reads can return different values as memory is allocated and released.
                Interop.HandleResult(Interop.iplDeviceGetAvailableMemory(NativePtr, out ulong availableMemory));
                return availableMemory;
            }
        }

        /// <summary>
        /// Computes cells from Cellpose flow map.
        /// </summary>
        /// <param name="cellpose">The cellpose.</param>
        /// <param name="iterations">The number of iterations.</param>
        /// <param name="probabilityThreshold">The probability threshold.</param>
        /// <param name="flowThreshold">The flow threshold.</param>
        /// <param name="planeWise">if set to <c>true</c> do a 2D pass along xy for 3D images.</param>
        /// <param name="minPixelCount">Minimum pixels count for a cellpose to be valid</param>
        /// <returns>masks</returns>
        public Image ComputeCellposeMasks(
            Image cellpose, int iterations = 200, double probabilityThreshold = 0, double flowThreshold = 0.4,
            bool planeWise = false, int minPixelCount = 100)
        {
            // Convenience overload using the defaults above. It discards the label count through
            // out _ and runs without progress reporting or cancellation.
            return ComputeCellposeMasks(cellpose, iterations, probabilityThreshold, flowThreshold,
                planeWise, minPixelCount, out _, null, CancellationToken.None);
        }

        /// <summary>
        /// Allocating overload. It creates a single-channel UInt mask image matching the flow map's
        /// width, height and depth, then fills it through the overload that takes a preallocated
        /// mask.
        /// </summary>
        public Image ComputeCellposeMasks(
            Image cellpose, int iterations, double probabilityThreshold, double flowThreshold,
            bool planeWise, int minPixelCount, out int labelCount, IProgress<double> progress, CancellationToken cancellationToken)
        {
            // memoryOnly is set when minPixelCount is positive. With the default of 100 it is
            // true, and a caller passing 0 gets an image created with memoryOnly false.
            var masks = new Image(
                this,
                PixelType.UInt,
                cellpose.Width,
                cellpose.Height,
                cellpose.Depth,
                channels: 1,
                memoryOnly: minPixelCount > 0
                );

            // labelCount flows straight out of the private overload, which receives it from the
            // native call.
            ComputeCellposeMasks(cellpose, iterations, probabilityThreshold, flowThreshold,
                masks, planeWise, minPixelCount, out labelCount, progress, cancellationToken);

            return masks;
        }

        /// <summary>
        /// Overload for a caller-supplied masks image. It converts progress and cancellation into a
        /// ProgressHandler before calling the private overload.
        /// </summary>
        public void ComputeCellposeMasks(
            Image cellpose, int iterations, double probabilityThreshold, double flowThreshold,
            Image masks,bool planeWise, int minPixelCount, out int labelCount, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var progressHandler = new ProgressHandler((double progressValue, IntPtr userData) =>
            {
                progress?.Report(progressValue);
                return !cancellationToken.IsCancellationRequested;
            });

            // The private overload takes masks as its second argument, so the argument order here
            // differs from this method's own parameter list.
            ComputeCellposeMasks(cellpose, masks, iterations, probabilityThreshold, flowThreshold, planeWise, minPixelCount, out labelCount, progressHandler);
        }


        /// <summary>
        /// Upscales the cellpose masks to the given size.
        /// </summary>
        /// <param name="cellpose">The cellpose flow map.</param>
        /// <param name="masks">The reduced size masks.</param>
        /// <param name="upscaledMasksSize">Size of the upscaled masks.</param>
        /// <param name="probabilityThreshold">The probability threshold.</param>
        /// <returns>upscaled masks</returns>
        public Image UpscaleCellposeMasks(
            Image cellpose, Image masks, Int3 upscaledMasksSize, double probabilityThreshold)
        {
            // The upscaled output is a single-channel UInt image with the requested size,
            // independent of the flow map's or the reduced masks' dimensions.
            var upscaledMasks = new Image(
                this,
                PixelType.UInt,
                upscaledMasksSize.X,
                upscaledMasksSize.Y,
                upscaledMasksSize.Z,
                channels: 1);

            // A zero offset places the upscaled result at the origin of the freshly allocated
            // image, which has exactly upscaledMasksSize.
            UpscaleCellposeMasks(cellpose, masks, upscaledMasksSize, upscaledMasks, new Int3(0, 0, 0), probabilityThreshold);
            return upscaledMasks;
        }


        /// <summary>
        /// Upscales the cellpose masks into a preallocated upscaled mask.
        /// </summary>
        /// <param name="cellpose">The cellpose flow map.</param>
        /// <param name="masks">The reduced size masks.</param>
        /// <param name="upscaledMasksSize">Size of the upscaled masks.</param>
        /// <param name="upscaledMask">The preallocated upscaled mask image.</param>
        /// <param name="upscaledMaskOffset">The upscaled mask offset.</param>
        /// <param name="probabilityThreshold">The probability threshold.</param>
        public void UpscaleCellposeMasks(
            Image cellpose, Image masks, Int3 upscaledMasksSize, Image upscaledMask, Int3 upscaledMaskOffset, double probabilityThreshold)
        {
            // Both Int3 values go to native code by reference. The offset lets the result be
            // written into a sub-region of a larger preallocated mask.
            Interop.HandleResult(Interop.iplUpscaleCellposeMasks(
                NativePtr,
                cellpose.NativePtr, masks.NativePtr,
                ref upscaledMasksSize,
                upscaledMask.NativePtr, ref upscaledMaskOffset,
                probabilityThreshold));
        }

        /// <summary>
        /// Validates the flow map layout and runs native mask computation. Progress callbacks reach
        /// the caller through the handler, and userData is always IntPtr.Zero.
        /// </summary>
        void ComputeCellposeMasks(
            Image cellpose, Image masks, int iterations, double probabilityThreshold, double flowThreshold,
            bool planeWise, int minPixelCount, out int labelCount, ProgressHandler progress)
        {
            // Only 3 channels (a 2D flow plus probability) or 4 channels (a 3D flow plus
            // probability) are accepted. For example, a 2- or 5-channel image throws before any
            // native call, but after the public overloads have already allocated masks.
            if (cellpose.Channels < 3 || cellpose.Channels > 4)
                throw new ArgumentException("Invalid number of cellpose image cannels (required: [flowy, flowx, prob] or [flowz, flowy, flowx, prob].");

            // iterations, both thresholds, planeWise and minPixelCount are forwarded without
            // managed-side validation. The native call writes the number of labels directly into
            // labelCount.
            Interop.HandleResult(Interop.iplComputeCellposeMasks(
                NativePtr,
                cellpose.NativePtr,
                iterations,
                probabilityThreshold,
                flowThreshold,
                masks.NativePtr,
                planeWise,
                minPixelCount,
                out labelCount,
                progress,
                IntPtr.Zero));
        }

        /// <summary>
        /// Single-sigma form. It builds three scales around sigma and always reads channel 0. For
        /// example, sigma 3 gives scales 1.98, 3 and 4.98.
        /// </summary>
        public Image Blobness(Image src, double sigma, double quarterIntensityRange, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Blobness output is a single Float channel with the source's dimensions.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            double[] sigmas = { sigma * 0.66, sigma, sigma * 1.66 };
            BlobnessMeasure(src, 0, dst, sigmas, quarterIntensityRange, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Explicit form. The caller chooses the source channel and the full list of scales, and
        /// the result is written to a new single-channel Float image.
        /// </summary>
        public Image Blobness(Image src, int channel, double[] sigmas, double quarterIntensityRange, PixelSize pixelSize = null, bool planeWise = false)
        {
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            BlobnessMeasure(src, channel, dst, sigmas, quarterIntensityRange, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Builds a blobness convolution request. The sigma array is passed by address, so it has
        /// to stay fixed in memory during the native call.
        /// </summary>
        public void BlobnessMeasure(Image src, int channel, Image dst, double[] sigmas, double quarterIntensityRange, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Pinning stops the garbage collector from moving the array while native code reads it
            // through the pointer stored in BlobSigmas.
            var sigmasPinned = GCHandle.Alloc(sigmas, GCHandleType.Pinned);
            try
            {
                // The quarterIntensityRange argument is stored unchanged in the HalfIntensityRange
                // field. Scales are passed as a pointer plus a count taken from the array length.
                var convolutionInfo = new Interop.IplConvolutionInfo
                {
                    Type = Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_BLOBNESS_MEASURE,
                    Flags = planeWise ? Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PLANE_WISE : Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_NONE,
                    HalfIntensityRange = quarterIntensityRange,
                    BlobSigmas = sigmasPinned.AddrOfPinnedObject(),
                    BlobSigmaCount = sigmas.Length,
                };

                // Pixel size is optional. When it is given, its three components are copied and
                // the pixel-size-aware flag is OR'd onto whatever plane-wise flag was already set.
                // When it is null, the size fields keep their defaults and the flag stays off.
                if (pixelSize != null)
                {
                    convolutionInfo.PixelSizeX = pixelSize.X;
                    convolutionInfo.PixelSizeY = pixelSize.Y;
                    convolutionInfo.PixelSizeZ = pixelSize.Z;
                    convolutionInfo.Flags |= Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PIXEL_SIZE_AWARE;
                }

                // The same iplConvolution entry point serves every convolution type in this class;
                // the Type field selects the operation.
                Interop.HandleResult(Interop.iplConvolution(NativePtr, ref convolutionInfo, src.NativePtr, channel, dst.NativePtr));
            }
            finally
            {
                // Freeing in finally releases the pin even if the native call or HandleResult
                // throws, so the array does not stay pinned.
                sigmasPinned.Free();
            }
        }

        /// <summary>
        /// In-place Gaussian smoothing of one channel. The second scale is passed as 0 because a
        /// single-scale filter has no use for it.
        /// </summary>
        public void Gaussian(Image src, int channel, Image dst, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_GAUSSIAN, src, channel, dst, sigma, 0, pixelSize, planeWise);
        }

        public Image Gaussian(Image src, int channel, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            // The smoothed result is a single Float channel, whatever the source pixel type is.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            Gaussian(src, channel, dst, sigma, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// In-place Gaussian gradient. The destination needs one channel per axis, as the
        /// allocating overload below sets up.
        /// </summary>
        public void GaussianGradient(Image src, int channel, Image dst, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_GAUSSIAN_GRADIENT, src, channel, dst, sigma, 0, pixelSize, planeWise);
        }

        public Image GaussianGradient(Image src, int channel, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            // One gradient component per processed axis: 2 channels when planeWise, otherwise 3.
            // The channel count follows planeWise alone; the source depth is not checked.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: planeWise ? 2 : 3);
            GaussianGradient(src, channel, dst, sigma, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// In-place gradient magnitude, which collapses the per-axis gradient into a single value
        /// per pixel.
        /// </summary>
        public void GaussianGradientMagnitude(Image src, int channel, Image dst, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_GAUSSIAN_GRADIENT_MAGNITUDE, src, channel, dst, sigma, 0, pixelSize, planeWise);
        }

        public Image GaussianGradientMagnitude(Image src, int channel, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            // The magnitude is scalar, so a single Float channel is enough.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            GaussianGradientMagnitude(src, channel, dst, sigma, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// In-place Laplacian of Gaussian with a single scale; 0 is passed as the second scale.
        /// </summary>
        public void LaplacianOfGaussian(Image src, int channel, Image dst, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_LAPLACIAN_OF_GAUSSIAN, src, channel, dst, sigma, 0, pixelSize, planeWise);
        }

        public Image LaplacianOfGaussian(Image src, int channel, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            // The Laplacian result is a single Float channel with the source's dimensions.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            LaplacianOfGaussian(src, channel, dst, sigma, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Allocating difference-of-Gaussians with one Float output channel. The two sigmas are
        /// forwarded in order.
        /// </summary>
        public Image DifferenceOfGaussian(Image src, int channel, double sigma1, double sigma2, PixelSize pixelSize = null, bool planeWise = false)
        {
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            DifferenceOfGaussian(src, channel, dst, sigma1, sigma2, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// sigma1 and sigma2 reach the native struct as InnerScale and OuterScale through Convolve.
        /// </summary>
        public void DifferenceOfGaussian(Image src, int channel, Image dst, double sigma1, double sigma2, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_DIFFERENCE_OF_GAUSSIAN, src, channel, dst, sigma1, sigma2, pixelSize, planeWise);
        }

        /// <summary>
        /// In-place Hessian of Gaussian. The destination needs one channel per distinct Hessian
        /// entry.
        /// </summary>
        public void HessianOfGaussian(Image src, int channel, Image dst, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_HESSIAN_OF_GAUSSIAN, src, channel, dst, sigma, 0, pixelSize, planeWise);
        }

        public Image HessianOfGaussian(Image src, int channel, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            // A symmetric 2x2 Hessian has 3 distinct entries and a 3x3 one has 6, hence 3 channels
            // when planeWise and 6 otherwise.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: planeWise ? 3 : 6);
            HessianOfGaussian(src, channel, dst, sigma, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// In-place Hessian eigenvalues with one channel per eigenvalue.
        /// </summary>
        public void HessianOfGaussianEigenvalues(Image src, int channel, Image dst, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_HESSIAN_OF_GAUSSIAN_EIGENVALUES, src, channel, dst, sigma, 0, pixelSize, planeWise);
        }
        public Image HessianOfGaussianEigenvalues(Image src, int channel, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Two eigenvalues for a 2x2 matrix in plane-wise mode, three for the full 3D Hessian.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: planeWise ? 2 : 3);
            HessianOfGaussianEigenvalues(src, channel, dst, sigma, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// In-place Hessian norm, which reduces the matrix to one value per pixel.
        /// </summary>
        public void HessianOfGaussianNorm(Image src, int channel, Image dst, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_HESSIAN_OF_GAUSSIAN_NORM, src, channel, dst, sigma, 0, pixelSize, planeWise);
        }

        public Image HessianOfGaussianNorm(Image src, int channel, double sigma, PixelSize pixelSize = null, bool planeWise = false)
        {
            // The norm is scalar, so the output has a single Float channel.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            HessianOfGaussianNorm(src, channel, dst, sigma, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// In-place structure tensor. innerScale and outerScale become the two scales of the
        /// convolution request.
        /// </summary>
        public void StructureTensor(Image src, int channel, Image dst, double innerScale, double outerScale, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_STRUCTURE_TENSOR, src, channel, dst, innerScale, outerScale, pixelSize, planeWise);
        }

        public Image StructureTensor(Image src, int channel, double innerScale, double outerScale, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Like the Hessian, the symmetric tensor is stored as 3 distinct entries in plane-wise
            // mode and 6 otherwise.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: planeWise ? 3 : 6);
            StructureTensor(src, channel, dst, innerScale, outerScale, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// In-place structure tensor eigenvalues, using the same inner/outer scale pair as
        /// StructureTensor.
        /// </summary>
        public void StructureTensorEigenvalues(Image src, int channel, Image dst, double innerScale, double outerScale, PixelSize pixelSize = null, bool planeWise = false)
        {
            Convolve(Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_STRUCTURE_TENSOR_EIGENVALUES, src, channel, dst, innerScale, outerScale, pixelSize, planeWise);
        }

        public Image StructureTensorEigenvalues(Image src, int channel, double innerScale, double outerScale, PixelSize pixelSize = null, bool planeWise = false)
        {
            // 2 eigenvalue channels in plane-wise mode and 3 otherwise.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: planeWise ? 2 : 3);
            StructureTensorEigenvalues(src, channel, dst, innerScale, outerScale, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Asks native code to estimate one gamma per sigma for the vesselness measure. The result
        /// can be passed to the Vesselness overloads that take a gammas array.
        /// </summary>
        public double[] ComputeVesselnessParameters(Image src, int channel, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            // The output array is sized from sigmas and filled in by the native call, so it has
            // exactly one entry per scale.
            var gammas = new double[sigmas.Length];
            // The pixel size is flattened to an X, Y, Z array, or left null when no pixel size was
            // given.
            double[] resolution = pixelSize != null ? new double[] { pixelSize.X, pixelSize.Y, pixelSize.Z } : null;
            // A single-plane image is always processed plane-wise, whatever the caller passed.
            if (src.Depth == 1)
                planeWise = true;
            // sigmas.Length is passed separately because the native side receives plain arrays
            // without length information.
            Interop.HandleResult(Interop.iplComputeVesselnessParameters(NativePtr, src.NativePtr, channel, gammas, sigmas, sigmas.Length, resolution, planeWise));
            return gammas;
        }

        /// <summary>
        /// Vesselness with explicit gammas. The arrays are checked before anything is pinned.
        /// </summary>
        public void Vesselness(Image src, int channel, Image dst, double alpha, double beta, double[] gammas, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            if (gammas is null)
                throw new ArgumentNullException(nameof(gammas));
            if (sigmas is null)
                throw new ArgumentNullException(nameof(sigmas));
            // Each scale needs its own gamma. For example, 3 gammas with 2 sigmas throws here
            // instead of letting native code read past the end of the sigma list.
            if (gammas.Length != sigmas.Length)
                throw new ArgumentException("Number of gammas and sigmas must be equal.");

            // false selects the measure-only convolution type, without direction channels.
            VesselnessMeasure(false, src, channel, dst, alpha, beta, gammas, sigmas, pixelSize, planeWise);
        }

        /// <summary>
        /// Overload that derives gammas from the constant c through
        /// VesselnessHelper.EstimateGammas, then goes straight to VesselnessMeasure without the
        /// null and length checks of the gammas overload.
        /// </summary>
        public void Vesselness(Image src, int channel, Image dst, double alpha, double beta, double c, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            var gammas = VesselnessHelper.EstimateGammas(c, sigmas, pixelSize, planeWise);
            VesselnessMeasure(false, src, channel, dst, alpha, beta, gammas, sigmas, pixelSize, planeWise);
        }

        /// <summary>
        /// Allocates a single-channel Float destination and delegates to the c-based in-place
        /// overload.
        /// </summary>
        public Image Vesselness(Image src, int channel, double alpha, double beta, double c, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            Vesselness(src, channel, dst, alpha, beta, c, sigmas, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Uses alpha and beta of 0.5 each and derives gammas from c.
        /// </summary>
        public Image Vesselness(Image src, int channel, double c, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            Vesselness(src, channel, dst, 0.5, 0.5, c, sigmas, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Uses alpha and beta of 0.5 each with caller-supplied gammas, so the null and length
        /// checks of the in-place overload apply.
        /// </summary>
        public Image Vesselness(Image src, int channel, double[] gammas, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            Vesselness(src, channel, dst, 0.5, 0.5, gammas, sigmas, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Vesselness plus vessel direction. It checks the arrays like Vesselness before requesting
        /// the combined convolution type.
        /// </summary>
        public void VesselnessAndDirection(Image src, int channel, Image dst, double alpha, double beta, double[] gammas, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            if (gammas is null)
                throw new ArgumentNullException(nameof(gammas));
            if (sigmas is null)
                throw new ArgumentNullException(nameof(sigmas));
            if (gammas.Length != sigmas.Length)
                throw new ArgumentException("Number of gammas and sigmas must be equal.");

            // true selects the convolution type that also writes direction channels.
            VesselnessMeasure(true, src, channel, dst, alpha, beta, gammas, sigmas, pixelSize, planeWise);
        }

        /// <summary>
        /// Unlike the matching Vesselness overload, this one routes the estimated gammas through
        /// the checked overload above.
        /// </summary>
        public void VesselnessAndDirection(Image src, int channel, Image dst, double alpha, double beta, double c, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            var gammas = VesselnessHelper.EstimateGammas(c, sigmas, pixelSize, planeWise);
            VesselnessAndDirection(src, channel, dst, alpha, beta, gammas, sigmas, pixelSize, planeWise);
        }

        /// <summary>
        /// Allocating overload. A single-plane image forces plane-wise mode before the channel
        /// count is chosen, and the forced value is passed on to the computation.
        /// </summary>
        public Image VesselnessAndDirection(Image src, int channel, double alpha, double beta, double c, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            if (src.Depth == 1)
                planeWise = true;
            // One vesselness channel plus direction components: 3 channels in plane-wise mode, 4
            // otherwise. For example, a 512x512x1 input gets 3 channels even if planeWise was
            // false.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: planeWise ? 3 : 4);
            VesselnessAndDirection(src, channel, dst, alpha, beta, c, sigmas, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Same as the overload above, with alpha and beta fixed at 0.5.
        /// </summary>
        public Image VesselnessAndDirection(Image src, int channel, double c, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            if (src.Depth == 1)
                planeWise = true;
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: planeWise ? 3 : 4);
            VesselnessAndDirection(src, channel, dst, 0.5, 0.5, c, sigmas, pixelSize, planeWise);
            return dst;
        }

        public Image VesselnessAndDirection(Image src, int channel, double[] gammas, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Same depth check as the other allocating overloads, so the channel count and the
            // mode stay consistent for 2D input.
            if (src.Depth == 1)
                planeWise = true;
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: planeWise ? 3 : 4);
            // Uses alpha and beta of 0.5 and caller-supplied gammas, so the array checks of the
            // in-place overload run.
            VesselnessAndDirection(src, channel, dst, 0.5, 0.5, gammas, sigmas, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Shared implementation for both vesselness forms. computeDirection picks the convolution
        /// type, and both arrays are handed to native code by address.
        /// </summary>
        void VesselnessMeasure(bool computeDirection, Image src, int channel, Image dst, double alpha, double beta, double[] gammas, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Both arrays are pinned so the Sigmas and Gammas pointers stay valid for the whole
            // native call.
            var sigmasPinned = GCHandle.Alloc(sigmas, GCHandleType.Pinned);
            var gammasPinned = GCHandle.Alloc(gammas, GCHandleType.Pinned);

            try
            {
                // The count sent to native code comes from sigmas only. The checked public
                // overloads make sure gammas has the same length.
                var convolutionInfo = new Interop.IplConvolutionInfo
                {
                    Type = computeDirection ? Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_VESSELNESS_MEASURE_AND_DIRECTION : Interop.IplConvolutionType.IPL_CONVOLUTION_TYPE_VESSELNESS_MEASURE,
                    Flags = planeWise ? Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PLANE_WISE : Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_NONE,
                    Alpha = alpha,
                    Beta = beta,
                    Gammas = gammasPinned.AddrOfPinnedObject(),
                    Sigmas = sigmasPinned.AddrOfPinnedObject(),
                    SigmaCount = sigmas.Length,
                };

                // Same optional pixel-size handling as the other convolution builders: copy X, Y
                // and Z and add the pixel-size-aware flag.
                if (pixelSize != null)
                {
                    convolutionInfo.PixelSizeX = pixelSize.X;
                    convolutionInfo.PixelSizeY = pixelSize.Y;
                    convolutionInfo.PixelSizeZ = pixelSize.Z;
                    convolutionInfo.Flags |= Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PIXEL_SIZE_AWARE;
                }

                // Runs through the same iplConvolution entry point as the filters, selected by
                // Type.
                Interop.HandleResult(Interop.iplConvolution(NativePtr, ref convolutionInfo, src.NativePtr, channel, dst.NativePtr));
            }
            finally
            {
                // Both pins are released in finally, even when the native call fails.
                sigmasPinned.Free();
                gammasPinned.Free();
            }
        }

        /// <summary>
        /// Shared builder for single- and two-scale filters. sigma1 becomes InnerScale and sigma2
        /// becomes OuterScale; single-scale callers pass 0 for the second.
        /// </summary>
        void Convolve(Interop.IplConvolutionType type, Image source, int channel, Image target, double sigma1, double sigma2, PixelSize pixelSize, bool planeWise)
        {
            var convolutionInfo = new Interop.IplConvolutionInfo
            {
                Type = type,
                Flags = planeWise ? Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PLANE_WISE : Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_NONE,
                InnerScale = sigma1,
                OuterScale = sigma2,
            };

            // Pixel size, when given, switches on pixel-size-aware processing with the given X, Y
            // and Z values.
            if (pixelSize != null)
            {
                convolutionInfo.PixelSizeX = pixelSize.X;
                convolutionInfo.PixelSizeY = pixelSize.Y;
                convolutionInfo.PixelSizeZ = pixelSize.Z;
                convolutionInfo.Flags |= Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PIXEL_SIZE_AWARE;
            }

            // The source channel selects which input channel is filtered. The target's channel
            // layout has to match what the chosen type writes.
            Interop.HandleResult(Interop.iplConvolution(NativePtr, ref convolutionInfo, source.NativePtr, channel, target.NativePtr));
        }

        /// <summary>
        /// Uniform scaling: the same factor is applied to all three axes.
        /// </summary>
        public Image Resize(Image image, double scale, ResizeMode mode = ResizeMode.Gaussian)
        {
            return Resize(image, new Vector3(scale), mode);
        }

        public Image Resize(Image image, Vector3 scale, ResizeMode mode = ResizeMode.Gaussian)
        {
            // Each output dimension is rounded up. For example, width 101 at scale 0.5 gives 50.5,
            // which becomes 51, and depth 1 at scale 0.5 gives 0.5, which becomes 1, so a single
            // plane stays one plane.
            int width = (int)Math.Ceiling(image.Width * scale.X);
            int height = (int)Math.Ceiling(image.Height * scale.Y);
            int depth = (int)Math.Ceiling(image.Depth * scale.Z);
            // The resized image keeps the source pixel type and channel count; only the dimensions
            // change.
            var resizedImage = new Image(this, image.PixelType, width, height, depth, image.Channels);
            Resize(image, resizedImage, mode);
            return resizedImage;
        }

        /// <summary>
        /// Resizes into a preallocated image whose size defines the target dimensions.
        /// </summary>
        public void Resize(Image image, Image resized, ResizeMode mode = ResizeMode.Gaussian)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            if (resized == null)
                throw new ArgumentNullException(nameof(resized));
            // Both images must belong to this Device instance. An image from another device throws
            // here rather than being passed to native code.
            if (image.Device != this || resized.Device != this)
                throw new ArgumentException("Image must be on the current device.");

            // The native resize receives only the two image handles and the mode, not the device
            // pointer.
            Interop.HandleResult(Interop.iplImageResize(image.NativePtr, resized.NativePtr, mode));
        }

        /// <summary>
        /// Produces a UChar per-pixel result from class probabilities. The width and height come
        /// from the smoothing options, not from the probability image; only the depth is taken from
        /// it.
        /// </summary>
        public Image MLComputeMaximumResponse(Image probabilities, float threshold, IplMLSmoothingOptions smoothingOptions, List<bool> classActivation)
        {
            var result = new Image(this, PixelType.UChar, smoothingOptions.Width, smoothingOptions.Height, probabilities.Depth, channels: 1);
            // The result starts with channel 0 set to zero before the native call writes into it.
            result.SetChannelToZero(0);

            // One activation flag is needed per probability channel. For example, a 4-channel
            // probability image needs exactly 4 entries. The check runs after the result image has
            // been allocated.
            if (classActivation.Count != probabilities.Channels)
                throw new ArgumentException("classActivation must have the same length as the number of channels in probabilities image.");

            // Each flag becomes a byte for native code. For example, [true, false, true] is sent
            // as {1, 0, 1}. The smoothing sigma, threshold and offsets are passed as separate
            // arguments.
            Interop.iplMLComputeMaximumResponse(NativePtr, probabilities.NativePtr, result.NativePtr, smoothingOptions.SmoothingSigma, threshold, smoothingOptions.OffsetX, smoothingOptions.OffsetY, classActivation.Select(b => (byte)(b ? 1 : 0)).ToArray());

            return result;
        }

        /// <summary>
        /// Thresholds the probability of a single class into a Float image sized by the smoothing
        /// options.
        /// </summary>
        public Image MLThresholdProbability(Image probabilities, IplMLSmoothingOptions smoothingOptions, float thresholdValue, int classToThreshold)
        {
            // Valid class indices run from 0 to Channels - 1. For example, with 3 channels only 0,
            // 1 and 2 pass.
            if (classToThreshold < 0 || classToThreshold >= probabilities.Channels)
                throw new ArgumentException("classToThreshold must be between 0 and the number of channels - 1 in the probabilities image.");

            // This result image is not zeroed before the native call, unlike the other two ML
            // outputs.
            var result = new Image(this, PixelType.Float, smoothingOptions.Width, smoothingOptions.Height, probabilities.Depth, channels: 1);

            Interop.iplMLThresholdProbability(NativePtr, probabilities.NativePtr, result.NativePtr, smoothingOptions.SmoothingSigma, smoothingOptions.OffsetX, smoothingOptions.OffsetY, thresholdValue, classToThreshold);

            return result;
        }

        /// <summary>
        /// Computes a single-channel Float uncertainty map at the size given by the smoothing
        /// options.
        /// </summary>
        public Image MLComputeUncertainties(Image probabilities, IplMLSmoothingOptions smoothingOptions)
        {
            // The output channel is set to zero before the native call fills it.
            var result = new Image(this, PixelType.Float, smoothingOptions.Width, smoothingOptions.Height, probabilities.Depth, channels: 1);
            result.SetChannelToZero(0);

            Interop.iplMLComputeUncertainties(NativePtr, probabilities.NativePtr, result.NativePtr, smoothingOptions.SmoothingSigma, smoothingOptions.OffsetX, smoothingOptions.OffsetY);

            return result;
        }

        /// <summary>
        /// In-place erosion with the given radius. The threshold is 0 and there is no progress
        /// handler.
        /// </summary>
        public void Erode(Image src, int channel, Image dst, int radius, PixelSize pixelSize = null, bool planeWise = false)
        {
            Morphology(Interop.IplMorphologyType.IPL_MORPHOLOGY_TYPE_EROSION, src, channel, dst, radius, 0, pixelSize, planeWise, null);
        }

        public Image Erode(Image src, int channel, int radius, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Morphology keeps the source pixel type, unlike the filters, which always produce
            // Float.
            var dst = new Image(this, src.PixelType, src.Width, src.Height, src.Depth, channels: 1);
            Erode(src, channel, dst, radius, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// In-place morphology with the DELATION type, sharing the same path as Erode.
        /// </summary>
        public void Delate(Image src, int channel, Image dst, int radius, PixelSize pixelSize = null, bool planeWise = false)
        {
            Morphology(Interop.IplMorphologyType.IPL_MORPHOLOGY_TYPE_DELATION, src, channel, dst, radius, 0, pixelSize, planeWise, null);
        }

        public Image Delate(Image src, int channel, int radius, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Single-channel output with the source pixel type, like Erode.
            var dst = new Image(this, src.PixelType, src.Width, src.Height, src.Depth, channels: 1);
            Delate(src, channel, dst, radius, pixelSize, planeWise);
            return dst;
        }

        /// <summary>
        /// Runs the GWDT_FULL morphology with progress and cancellation. The radius is 0, only the
        /// threshold is used, and no pixel size is passed.
        /// </summary>
        public void Gwdt(Image src, int channel, Image dst, double threshold, bool planeWise, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var progressHandler = new ProgressHandler((double progressValue, IntPtr userData) =>
            {
                progress?.Report(progressValue);
                return !cancellationToken.IsCancellationRequested;
            });

            // The handler is passed to Morphology, which is the only morphology path here that
            // gets a non-null one.
            Morphology(Interop.IplMorphologyType.IPL_MORPHOLOGY_TYPE_GWDT_FULL, src, channel, dst, 0, threshold, null, planeWise, progressHandler);
        }

        /// <summary>
        /// Without progress or cancellation. It delegates with a null progress and
        /// CancellationToken.None, so the handler always continues.
        /// </summary>
        public void Gwdt(Image src, int channel, Image dst, double threshold, bool planeWise = false)
        {
            Gwdt(src, channel, dst, threshold, planeWise, null, CancellationToken.None);
        }

        public Image Gwdt(Image src, int channel, double threshold, bool planeWise, IProgress<double> progress, CancellationToken cancellationToken)
        {
            // The GWDT output is a single Float channel with the source's dimensions.
            var dst = new Image(this, PixelType.Float, src.Width, src.Height, src.Depth, channels: 1);
            Gwdt(src, channel, dst, threshold, planeWise, progress, cancellationToken);
            return dst;
        }

        /// <summary>
        /// Simplest form: allocates the output and runs without progress reporting.
        /// </summary>
        public Image Gwdt(Image src, int channel, double threshold, bool planeWise = false)
        {
            return Gwdt(src, channel, threshold, planeWise, null, CancellationToken.None);
        }

        /// <summary>
        /// Shared morphology builder. Erode and Delate use radius and pass a null handler; Gwdt
        /// uses threshold and passes a handler.
        /// </summary>
        void Morphology(Interop.IplMorphologyType type, Image source, int channel, Image target, int radius, double threshold, PixelSize pixelSize, bool planeWise, ProgressHandler progressHandler)
        {
            var morphologyInfo = new Interop.IplMorphologyInfo
            {
                Type = type,
                Flags = planeWise ? Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PLANE_WISE : Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_NONE,
                Radius = radius,
                Threshold = threshold
            };

            // Optional pixel size, handled the same way as in the convolution builders.
            if (pixelSize != null)
            {
                morphologyInfo.PixelSizeX = pixelSize.X;
                morphologyInfo.PixelSizeY = pixelSize.Y;
                morphologyInfo.PixelSizeZ = pixelSize.Z;
                morphologyInfo.Flags |= Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PIXEL_SIZE_AWARE;
            }

            // userData is always IntPtr.Zero; the handler's captured variables carry any context.
            Interop.HandleResult(Interop.iplMorphology(NativePtr, ref morphologyInfo, source.NativePtr, channel, target.NativePtr, progressHandler, IntPtr.Zero));
        }

        /// <summary>
        /// Finds spots
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="threshold">The intensity threshold.</param>
        /// <param name="sigma">The spot sigma.</param>
        /// <param name="correlationThreshold">The minimum correlation for a spot to be considered valid.</param>
        /// <param name="planeWise">Process images in a plane wise manner.</param>
        /// <param name="pixelSize">Sets the resolution of the image for resolution independent processing.</param>
        /// <returns>The spots found.</returns>
        public Spot[] FindSpots(Image image, int channel, double threshold, double sigma, double correlationThreshold = 0, bool planeWise = false, PixelSize pixelSize = null)
        {
            // The search range runs from 0.66 to 1.33 times the spot sigma. For example, sigma 2
            // gives 1.32 to 2.66.
            double minSigma = sigma * 0.66;
            double maxSigma = sigma * 1.33;

            // Template count is 1.5 times the sigma range, truncated, with a minimum of 3. For
            // example, sigma 2 gives 2.01, truncated to 2 and raised to 3; sigma 10 gives 6.7 x
            // 1.5 = 10.05, truncated to 10.
            var numTemplates = Math.Max(3, (int)((maxSigma - minSigma) * 1.5));

            return FindSpots(image, channel, threshold, minSigma, maxSigma, numTemplates, correlationThreshold, planeWise, pixelSize);
        }

        /// <summary>
        /// Full spot search with an explicit sigma range and template count.
        /// </summary>
        public Spot[] FindSpots(Image image, int channel, double threshold, double minSigma, double maxSigma, int numTemplates, double correlationThreshold = 0, bool planeWise = false, PixelSize pixelSize = null)
        {
            // The lowercase field names of IplSpotFinderOptions are used as they stand.
            Interop.IplSpotFinderOptions findOptions = new Interop.IplSpotFinderOptions()
            {
                minSigma = minSigma,
                maxSigma = maxSigma,
                numTemplates = numTemplates,
                threshold = threshold,
                correlationThreshold = correlationThreshold,
                flags = planeWise ? Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PLANE_WISE : Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_NONE
            };

            // Optional pixel size sets the resolution fields and adds the pixel-size-aware flag.
            if (pixelSize != null)
            {
                findOptions.pixelSizeX = pixelSize.X;
                findOptions.pixelSizeY = pixelSize.Y;
                findOptions.pixelSizeZ = pixelSize.Z;
                findOptions.flags |= Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PIXEL_SIZE_AWARE;
            }

            // No progress handler is supplied. The result list comes back as a native pointer in
            // ptr.
            Interop.HandleResult(Interop.iplSpotFinder(this.NativePtr, image.NativePtr, channel, ref findOptions, null, IntPtr.Zero, out IntPtr ptr));

            // When native code returns no list, the method returns null rather than an empty
            // array, so callers have to check for null.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            // Read as buffer
            using (var buffer = new Buffer<Spot>(this, ptr))
            {
                // The array from Read is returned, and the using block disposes the native buffer
                // once it has been read.
                return buffer.Read();
            }
        }


        /// <summary>
        /// Find all maximas larger than threshold in the image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="sourceChannel">The source channel.</param>
        /// <param name="threshold">The threshold.</param>
        /// <param name="plane_wise">if set to <c>true</c> [plane wise].</param>
        /// <returns></returns>
        public Buffer<Int3> FindMaximas(Image image, int sourceChannel, double threshold, bool plane_wise = false)
        {
            // Single-plane images are always searched plane-wise.
            if (image.Depth == 1)
                plane_wise = true;

            // The native call returns a pointer to a list of maxima positions, or zero.
            Interop.HandleResult(Interop.iplLocalMaximas(NativePtr, image.NativePtr, sourceChannel, threshold, plane_wise, out IntPtr ptr));

            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            // Unlike FindSpots, the Buffer is returned without being disposed, so the caller owns
            // it and has to dispose it.
            return new Buffer<Int3>(this, ptr);
        }


        /// <summary>
        /// Gathers and sorts seeds from the vesselness plus vessel direction returned by a vesselness operation.
        /// </summary>
        /// <param name="vesselnessDirection">The vesselness plus vessel direction retured by a vesselness operation.</param>
        /// <param name="threshold">The threshold.</param>
        /// <param name="plane_wise">if set to <c>true</c> [plane wise].</param>
        /// <returns></returns>
        public Buffer<Seed> GatherSeeds(Image vesselnessDirection, double threshold, bool plane_wise = false)
        {
            // ensure that only one plane is providede to the function, otherwise the method
            // might fail...
            if (vesselnessDirection.Channels == 3)
                plane_wise = true;

            // A 3-channel input is what VesselnessAndDirection produces in plane-wise mode, so the
            // check above keeps the mode consistent with that layout.
            Interop.HandleResult(Interop.iplGatherSeeds(NativePtr, vesselnessDirection.NativePtr, threshold, out IntPtr ptr, plane_wise));

            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            // The caller owns and disposes the returned seed buffer; it may be null when native
            // code returned no list.
            return new Buffer<Seed>(this, ptr);
        }


        /// <summary>
        /// Filters vesselness seeds based on correlation with VGI image.
        /// </summary>
        /// <param name="seeds">The seeds.</param>
        /// <param name="image">The image.</param>
        /// <param name="imageChannel">The image channel.</param>
        /// <param name="correlationThreshold">The correlation threshold.</param>
        /// <param name="sigmas">The VGI sigmas.</param>
        /// <param name="pixelSize">The pixel size in physical units corresponding to &lt;see cref="Image"&gt;image&lt;/see&gt;.</param>
        /// <param name="plane_wise">if set to <c>true</c> [plane wise].</param>
        /// <returns></returns>
        public Buffer<Seed> FilterSeeds(Buffer<Seed> seeds, Image image, int imageChannel, double correlationThreshold, double[] sigmas, PixelSize pixelSize = null, bool plane_wise = false)
        {
            // Resolution stays null when no pixel size is given, which native code receives as a
            // null array.
            double[] resolution = null;

            if (pixelSize != null)
            {
                resolution = new double[3];
                resolution[0] = pixelSize.X;
                resolution[1] = pixelSize.Y;
                resolution[2] = pixelSize.Z;
            }

            // The sigmas array is passed directly with its length, and the input seed buffer is
            // passed by its native pointer. The filtered seeds come back as a separate list in
            // ptr.
            Interop.HandleResult(Interop.iplFilterSeeds(NativePtr, seeds.NativePtr, image.NativePtr, imageChannel, correlationThreshold, sigmas, sigmas.Length, resolution, out IntPtr ptr, plane_wise));

            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            // A new Buffer wraps the filtered list. The input seeds buffer is not disposed here.
            return new Buffer<Seed>(this, ptr);
        }


        /// <summary>
        /// Finds the seeds in the intensity image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="options">The find seed options.</param>
        /// <param name="sigmas">The scales to vesselness at which to search.</param>
        /// <param name="pixelSize">The optional pixel size to use for resolution independent image processing.</param>
        /// <param name="planeWise">if set to <c>true</c> [plane wise].</param>
        /// <returns></returns>
        public Buffer<Seed> FindSeeds(Image image, int channel, FindSeedOptions options, double[] sigmas, PixelSize pixelSize = null, bool planeWise = false)
        {
            // Pinned because the options struct keeps only the address and count of the sigma
            // array.
            var sigmaPinned = GCHandle.Alloc(sigmas, GCHandleType.Pinned);

            try
            {
                // options.Sigma is stored in VesselSmoothness, and the scale list goes into Sigmas
                // and SigmaCount.
                Interop.IplFindSeedOptions seedOptions = new Interop.IplFindSeedOptions()
                {
                    Alpha = options.Alpha,
                    Beta = options.Beta,
                    C = options.C,
                    VesselSmoothness = options.Sigma,
                    Threshold = options.Threshold,
                    CorrelationThreshold = options.CorrelationThreshold,
                    Sigmas = sigmaPinned.AddrOfPinnedObject(),
                    SigmaCount = sigmas.Length,
                    Flags = planeWise ? Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PLANE_WISE : Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_NONE
                };


                // Same optional pixel-size handling as elsewhere: copy X, Y and Z and enable the
                // pixel-size-aware flag.
                if (pixelSize != null)
                {
                    seedOptions.PixelSizeX = pixelSize.X;
                    seedOptions.PixelSizeY = pixelSize.Y;
                    seedOptions.PixelSizeZ = pixelSize.Z;
                    seedOptions.Flags |= Interop.IplProcessingFlags.IPL_PROCESSING_FLAG_PIXEL_SIZE_AWARE;
                }

                Interop.HandleResult(Interop.iplFindSeeds(NativePtr, image.NativePtr, channel, ref seedOptions, out IntPtr ptr));

                // Returning from inside try still runs the finally block, so the pin is released
                // after the Buffer is built.
                if (ptr != IntPtr.Zero)
                {
                    return new Buffer<Seed>(this, ptr);
                }

                // null marks that native code returned no seed list.
                return null;
            }
            finally
            {
                sigmaPinned.Free();
            }
        }


        /// <summary>
        /// Finds the somas.
        /// </summary>
        /// <param name="gwdt">The gwdt.</param>
        /// <param name="threshold">The threshold.</param>
        /// <param name="minRadius">The minimum radius.</param>
        /// <returns></returns>
        public Soma[] FindSomas(Image gwdt, double threshold, double minRadius)
        {
            // Detects somas in a GWDT image. The threshold and minimum radius are forwarded
            // unchanged.
            Interop.HandleResult(Interop.iplApp2FindSomas(NativePtr, gwdt.NativePtr, threshold, minRadius, out IntPtr ptr));

            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            using (var somaBuffer = new Buffer<Interop.IplSoma>(this, ptr))
            {
                // ToArray forces the lazy Select to run inside the using block, while the native
                // buffer still exists. Without it, the conversion would run after disposal.
                return somaBuffer.Read().Select(x => new Soma(x.Position, x.Radius)).ToArray();
            }
        }


        /// <summary>
        /// Runs APP2 vectorization. 
        /// </summary>
        /// <param name="intensity">The intensity.</param>
        /// <param name="gwdt">The gwdt.</param>
        /// <param name="options">The options.</param>
        /// <returns>List of application specific Traces</returns>
        public TraceModel[] App2(Image intensity, Image gwdt, App2Options options)
        {
            // No progress reporting, and the token can never be cancelled.
            return App2(intensity, gwdt, options, null, CancellationToken.None);
        }


        /// <summary>
        /// Runs CAAT voxel scooping on the specified label image.
        /// </summary>
        /// <param name="labelImage">The label image.</param>
        /// <param name="options">The options.</param>
        /// <param name="probabilityMap">The probability map.</param>
        /// <param name="distance">The distance.</param>
        /// <returns></returns>
        public TraceModel[] VoxelScoopingCaat(Image labelImage, VoxelScoopingOptions options, Image probabilityMap, int distance)
        {
            // Starting at zero lets the finally block tell whether native code produced a list
            // that has to be released.
            IntPtr voxelScopingTrace = IntPtr.Zero;

            // The managed options are converted into the native struct before the call.
            Interop.IplVoxelScoopingOptions ipl_options = options.ToNativeOptions();

            try
            {
                Interop.HandleResult(Interop.iplVoxelScoopingCaat(NativePtr, labelImage.NativePtr, ref ipl_options, probabilityMap.NativePtr, distance, out voxelScopingTrace));

                // The native trace list is converted to TraceModel objects before being released
                // in finally.
                return TraceModel.CreateFromNativeTraceList(voxelScopingTrace);
            }
            finally
            {
                // Released whether conversion succeeds or throws; skipped when native code
                // returned no list.
                if (voxelScopingTrace != IntPtr.Zero)
                    Interop.iplRelease(voxelScopingTrace);
            }
        }


        /// <summary>
        /// Voxel scoopings the specified label image.
        /// </summary>
        /// <param name="labelImage">The label image.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        public TraceModel[] VoxelScooping(Image labelImage, VoxelScoopingOptions options)
        {
            // Same ownership pattern as VoxelScoopingCaat: start at zero, convert, then release in
            // finally.
            IntPtr voxelScopingTrace = IntPtr.Zero;

            Interop.IplVoxelScoopingOptions ipl_options = options.ToNativeOptions();

            try
            {
                // Plain voxel scooping needs only the label image and options, with no probability
                // map or distance.
                Interop.HandleResult(Interop.iplVoxelScooping(NativePtr, labelImage.NativePtr, ref ipl_options, out voxelScopingTrace));

                return TraceModel.CreateFromNativeTraceList(voxelScopingTrace);
            }
            finally
            {
                // The native trace list is released once conversion has finished or failed.
                if (voxelScopingTrace != IntPtr.Zero)
                    Interop.iplRelease(voxelScopingTrace);
            }
        }


        /// <summary>
        /// Runs APP2 vectorization.
        /// </summary>
        /// <param name="intensity">The intensity.</param>
        /// <param name="gwdt">The gwdt.</param>
        /// <param name="options">The options.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancenllationToken">The cancenllation token.</param>
        /// <returns></returns>
        public TraceModel[] App2(Image intensity, Image gwdt, App2Options options, IProgress<double> progress, CancellationToken cancenllationToken)
        {
            // Adapts progress and cancellation into the handler form used by the native APP2 call.
            var progressHandler = new ProgressHandler((double progressValue, IntPtr userData) =>
            {
                progress?.Report(progressValue);
                return !cancenllationToken.IsCancellationRequested;
            });

            // Progress callbacks reach the caller through this delegate for the whole run.
            return App2(intensity, gwdt, options, progressHandler);
        }


        /// <summary>
        /// Runs APP2 vectorization.
        /// </summary>
        /// <param name="intensity">The intensity.</param>
        /// <param name="gwdt">The gwdt.</param>
        /// <param name="options">The options.</param>
        /// <param name="progressHandler">The progress handler.</param>
        /// <returns></returns>
        public TraceModel[] App2(Image intensity, Image gwdt, App2Options options, ProgressHandler progressHandler)
        {
            // Native option struct, filled field by field from the managed options below.
            Interop.IplApp2Options app2Options = new Interop.IplApp2Options();

            // An empty array when no somas are given, so pinning and a count of 0 still give
            // native code a valid pointer and length.
            var somas = new Interop.IplSoma[0];

            if (options.Somas != null)
            {
                // Each soma's position and radius are copied into the native soma layout.
                somas = options.Somas.Select(x => new Interop.IplSoma()
                {
                    Position = x.Position,
                    Radius = x.Radius
                }).ToArray();
            }

            // The soma array stays pinned until the finally block, covering the whole native APP2
            // run.
            var somas_buffer = GCHandle.Alloc(somas, GCHandleType.Pinned);

            // The struct carries only the address and count of the soma array.
            app2Options.Somas = somas_buffer.AddrOfPinnedObject();
            app2Options.SomaCount = somas.Length;

            app2Options.MinLength = options.MinLength;
            app2Options.Threshold = options.Threshold;
            app2Options.MaxCoverageRatio = options.MaxCoverageRatio;
            app2Options.SmoothStdDev = options.SmoothStdDev;
            app2Options.SRRatio = options.SRRatio;

            // Flags start at NONE, and each enabled option ORs its bit in. For example,
            // LeafNodePruning together with AcceptBreaks sets both bits.
            app2Options.Flags = Interop.IplApp2OptionFlags.IPL_APP2_OPTION_FLAG_NONE;

            if (options.LeafNodePruning)
            {
                app2Options.Flags |= Interop.IplApp2OptionFlags.IPL_APP2_OPTION_FLAG_LEAF_NODE_PRUNING;
            }

            if (options.InterNodePruning)
            {
                app2Options.Flags |= Interop.IplApp2OptionFlags.IPL_APP2_OPTION_FLAG_INTER_NODE_PRUNING;
            }

            if (options.AcceptBreaks)
            {
                app2Options.Flags |= Interop.IplApp2OptionFlags.IPL_APP2_OPTION_FLAG_ACCEPT_BREAKS;
            }

            // Zero until native code returns a list, so finally knows whether to release it.
            IntPtr traces = IntPtr.Zero;

            try
            {
                // The handler and IntPtr.Zero userData go to native code along with the two images
                // and the options.
                Interop.HandleResult(Interop.iplApp2(NativePtr, intensity.NativePtr, gwdt.NativePtr, ref app2Options, progressHandler, IntPtr.Zero, out traces));

                return TraceModel.CreateFromNativeTraceList(traces);
            }
            finally
            {
                // The soma pin is released first, then the trace list if one was produced, even on
                // failure.
                somas_buffer.Free();

                if (traces != IntPtr.Zero)
                    Interop.iplRelease(traces);
            }
        }

        /// <summary>
        /// Advantra without somas: passes null, which the core overload treats like an empty soma
        /// list.
        /// </summary>
        public TraceModel[] Advantra(Image intensity, Buffer<Seed> seeds, AdvantraOptions options, IProgress<double> progress, CancellationToken cancellationToken)
        {
            return Advantra(intensity, null, seeds, options, progress, cancellationToken);
        }

        public TraceModel[] Advantra(Image intensity, Soma[] somas, Buffer<Seed> seeds, AdvantraOptions options, IProgress<double> progress, CancellationToken cancellationToken)
        {
            // Same progress and cancellation adapter as the other long-running operations.
            var progressHandler = new ProgressHandler((double progressValue, IntPtr userData) =>
            {
                progress?.Report(progressValue);
                return !cancellationToken.IsCancellationRequested;
            });

            return Advantra(intensity, somas, seeds, options, progressHandler);
        }

        public TraceModel[] Advantra(Image intensity, Soma[] somas, Buffer<Seed> seeds, AdvantraOptions options, ProgressHandler progressHandler)
        {
            // Options are converted once, before either branch. Sigmas are sent separately as an
            // array with its length.
            var advantraOptions = options.ToNativeOptions();
            IntPtr tracesNative = IntPtr.Zero;

            try
            {
                // Null or empty soma lists send IntPtr.Zero in place of a soma buffer.
                if (somas == null || somas.Length == 0)
                {
                    Interop.HandleResult(Interop.iplAdvantra(NativePtr, intensity.NativePtr, IntPtr.Zero, seeds.NativePtr, ref advantraOptions, options.Sigmas, options.Sigmas.Length, progressHandler, IntPtr.Zero, out tracesNative));
                }
                else
                {
                    // Each soma becomes a seed with its position as P, its radius as Sigma and a
                    // correlation of 1.
                    var seedsNative = somas.Select(x => new Seed()
                    {
                        P = x.Position,
                        Sigma = x.Radius,
                        Correlation = 1
                    }).ToArray();

                    // The using declaration disposes this device buffer at the end of the else
                    // block, after the native Advantra call has returned.
                    using var somasNative = new Buffer<Seed>(this, somas.Length);

                    // Writes the soma seeds into the device buffer that is handed to native code.
                    somasNative.Write(seedsNative);

                    Interop.HandleResult(Interop.iplAdvantra(NativePtr, intensity.NativePtr, somasNative.NativePtr, seeds.NativePtr, ref advantraOptions, options.Sigmas, options.Sigmas.Length, progressHandler, IntPtr.Zero, out tracesNative));
                }

                // Both branches set tracesNative, which is converted here and then released in
                // finally.
                return TraceModel.CreateFromNativeTraceList(tracesNative);
            }
            finally
            {
                // The native trace list is released whether conversion succeeded or threw.
                if (tracesNative != IntPtr.Zero)
                    Interop.iplRelease(tracesNative);
            }
        }
    }
}
