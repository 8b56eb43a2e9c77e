using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using calnera.ImageAbstraction;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace calnera.deeplearning.sam
{
    /// <summary>
    /// Utility for SAM specific operations like preprocessing images
    /// </summary>
    public static class SamUtil
    {

        /// <summary>
        /// Mean pixel color for trained image (R, G, B)
        /// </summary>
        public static readonly float[] PixelMean = { 123.675f, 116.28f, 103.53f };

        /// <summary>
        /// Standard deviation of pixel color for trained image (R, G, B)
        /// </summary>
        public static readonly float[] PixelStdDev = { 58.395f, 57.12f, 57.375f };

        /// <summary>
        /// Current default image size (long side) accepted by the models
        /// </summary>
        public static int ImageSize = 1024;

        /// <summary>
        /// GPU memory requirement for running the large model
        /// </summary>
        public static long GpuLargeModelRequiredMemory = 8000000000;

        /// <summary>
        /// SAM model directory
        /// </summary>
        public static string ModelDirectory => Path.Combine(Browser.LocationService.StartupPath, "samples", "SAM");

        /// <summary>
        /// Resolves the default name and filepath of the SAM encoder model
        /// </summary>
        /// <param name="type"></param>
        /// <param name="modelDirectory"></param>
        /// <returns></returns>
        public static string ResolveEncoderModelPath(SamModelType type, string modelDirectory = null)
            => ResolveModelPath(type, "encoder", modelDirectory ?? ModelDirectory);

        /// <summary>
        /// Resolves the default name and filepath of the SAM decoder model
        /// </summary>
        /// <param name="type"></param>
        /// <param name="modelDirectory"></param>
        /// <returns></returns>
        public static string ResolveDecoderModelPath(SamModelType type, string modelDirectory = null)
            => ResolveModelPath(type, "decoder", modelDirectory ?? ModelDirectory);

        /// <summary>
        /// Preprocesses the image to the format required by the SAM encoder.
        /// 1) Scale color by subtracting the mean and dividing by the stddev
        /// 2) Write the channels planar into a tensor of shape [ 1, 3, ImageSize, ImageSize ]
        ///    with the source's first and third channel swapped
        /// </summary>
        /// <param name="image"></param>
        /// <param name="mean"></param>
        /// <param name="stddev"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Tensor<float> PreprocessImage(ManagedImageBuffer image, float[] mean, float[] stddev, CancellationToken cancellationToken)
        {
            // The tensor is always ImageSize square; source rows and columns beyond the image stay
            // zero, so the image must already be resized to at most ImageSize on each side or the
            // row slices will overrun.
            var tensor = new DenseTensor<float>(new[] { 1, 3, ImageSize, ImageSize });
            // Leaves two cores free for the rest of the application; on a machine with two or
            // fewer cores this falls back to one worker.
            ParallelOptions parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, System.Environment.ProcessorCount - 2), CancellationToken = cancellationToken };
            var imageChannelSize = image.ChannelSize;
            // Assumes planar byte data: three consecutive channel planes of ChannelSize bytes
            // each, rows of Width bytes with no padding.
            var outputData = image.Data as byte[];
            Parallel.For(0, image.Height, parallelOptions, y =>
            {
                // Each row writes only its own disjoint slice of every channel plane, so parallel
                // rows never touch the same elements.
                var positionR = tensor.Strides[2] * y;
                var positionG = tensor.Strides[1] + tensor.Strides[2] * y;
                var positionB = 2 * tensor.Strides[1] + tensor.Strides[2] * y;
                var inputDataR = tensor.Buffer.Slice(positionR, tensor.Strides[2]).Span;
                var inputDataG = tensor.Buffer.Slice(positionG, tensor.Strides[2]).Span;
                var inputDataB = tensor.Buffer.Slice(positionB, tensor.Strides[2]).Span;
                var outputDataR = new Span<byte>(outputData, image.Width * y, image.Width);
                var outputDataG = new Span<byte>(outputData, imageChannelSize + image.Width * y, image.Width);
                var outputDataB = new Span<byte>(outputData, 2 * imageChannelSize + image.Width * y, image.Width);
                for (var x = 0; x < image.Width; x++)
                {
                    // The third source plane goes into tensor channel 0 and the first into channel
                    // 2, so a BGR-ordered source becomes RGB input. Example: a byte of 200 in
                    // channel 0 becomes (200 - 123.675) / 58.395, about 1.31.
                    inputDataR[x] = (outputDataB[x] - mean[0]) / stddev[0];
                    inputDataG[x] = (outputDataG[x] - mean[1]) / stddev[1];
                    inputDataB[x] = (outputDataR[x] - mean[2]) / stddev[2];
                }
            });
            return tensor;
        }

        public static Tensor<float> PreprocessTensor(DenseTensor<byte> image, float[] mean, float[] stddev, CancellationToken cancellationToken)
        {
            var tensor = new DenseTensor<float>(new[] { 1, 3, ImageSize, ImageSize });
            ParallelOptions parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, System.Environment.ProcessorCount - 2), CancellationToken = cancellationToken };
            // Dimension 0 is the row count; a rank-3 image is treated as interleaved height x
            // width x channels, anything else as single-channel height x width.
            Parallel.For(0, image.Dimensions[0], parallelOptions, y =>
            {
                var positionR = tensor.Strides[2] * y;
                var positionG = tensor.Strides[1] + tensor.Strides[2] * y;
                var positionB = 2 * tensor.Strides[1] + tensor.Strides[2] * y;
                var inputDataR = tensor.Buffer.Slice(positionR, tensor.Strides[2]).Span;
                var inputDataG = tensor.Buffer.Slice(positionG, tensor.Strides[2]).Span;
                var inputDataB = tensor.Buffer.Slice(positionB, tensor.Strides[2]).Span;
                // One full source row: Strides[0] elements, which is width times channels for
                // interleaved data.
                var inData = image.Buffer.Slice(image.Strides[0] * y, image.Strides[0]).Span;

                if (image.Dimensions.Length == 3)
                {
                    for (var x = 0; x < image.Dimensions[1]; x++)
                    {
                        var pos = x * image.Strides[1];
                        // Interleaved pixels are read with the third byte feeding channel 0 and
                        // the first byte feeding channel 2, matching the planar path's channel
                        // swap.
                        inputDataR[x] = (inData[pos + 2] - mean[0]) / stddev[0];
                        inputDataG[x] = (inData[pos + 1] - mean[1]) / stddev[1];
                        inputDataB[x] = (inData[pos + 0] - mean[2]) / stddev[2];
                    }
                }
                else
                {
                    for (var x = 0; x < image.Dimensions[1]; x++)
                    {
                        // A grayscale value is copied into all three channels, each normalized
                        // with its own mean and stddev, so the channels differ slightly.
                        inputDataR[x] = (inData[x] - mean[0]) / stddev[0];
                        inputDataG[x] = (inData[x] - mean[1]) / stddev[1];
                        inputDataB[x] = (inData[x] - mean[2]) / stddev[2];
                    }
                }
            });
            return tensor;
        }

        private static string ResolveModelPath(SamModelType type, string suffix, string modelDirectory)
        {
            // File names follow the enum name, for example VIT_B_encoder.onnx, so renaming an enum
            // member also requires renaming the model files.
            string modelPath = Path.Combine(modelDirectory, $"{type}_{suffix}.onnx");
            // Fails early with the expected path in the exception so a missing download is
            // reported before any session is created.
            if (!File.Exists(modelPath))
                throw new FileNotFoundException("Unable to resolve model path", modelPath);
                
            return modelPath;
        }
    }
}
