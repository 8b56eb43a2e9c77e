/*
 * Wraps two ONNX Runtime sessions for SAM: an encoder that turns a preprocessed image into an
 * embedding tensor, and a decoder that turns an embedding plus a point or box prompt into masks.
 * The constructor builds both sessions, on GPU when enabled, and prebuilds the fixed decoder
 * inputs reused by every prediction. Encode validates and normalizes an image, then runs the
 * encoder with cancellation wired into ONNX Runtime. PredictMask and PredictRegionMask share
 * Predict, which runs the decoder and hands its outputs to a callback that picks the mask with the
 * highest predicted IoU and either copies it or converts it to scanline runs.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Microsoft.Extensions.Logging;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using calnera.cudaManagement;

namespace calnera.deeplearning.sam
{
    class SamPredictor : ISamPredictor, IDisposable
    {
        OnnxSessionWrapper m_encoder;
        OnnxSessionWrapper m_decoder;

        /// <summary>
        /// Fed as orig_im_size so the decoder returns masks at ImageSize by ImageSize, the shape
        /// GetMostImportantMaskFromPrediction copies into.
        /// </summary>
        private static readonly float[] OriginalImageSize = { SamUtil.ImageSize, SamUtil.ImageSize };

        /// <summary>
        /// Decoder inputs built once in the constructor and reused by every Predict call;
        /// mask_input and has_mask_input stay zero-filled, so no previous mask is supplied.
        /// </summary>
        private NamedOnnxValue maskInputValue;
        private NamedOnnxValue hasMaskInputValue;
        private NamedOnnxValue origImSizeValue;

        /// <summary>
        /// Gets a value indicating whether inference using the GPU is used.
        /// </summary>
        public bool UsesGPU { get; internal set; }

        public SamModelType UsesModel { get; internal set; }

        internal SamPredictor(SamModelType type, SamGpuSupport gpuSupport, CancellationToken cancellationToken)
            : this(type, gpuSupport, cancellationToken, null)
        {
        }

        /// <summary>
        /// Any failure or cancellation while creating sessions disposes what was built and
        /// rethrows, so a partly built predictor is not returned. CPU options are always made, GPU
        /// options only when GPU support is enabled, and both go to the session factory.
        /// </summary>
        internal SamPredictor(SamModelType type, SamGpuSupport gpuSupport, CancellationToken cancellationToken, string modelDirectory)
        {
            try
            {
                string encoderPath = SamUtil.ResolveEncoderModelPath(type, modelDirectory);
                string decoderPath = SamUtil.ResolveDecoderModelPath(type, modelDirectory);
                cancellationToken.ThrowIfCancellationRequested();

                UsesModel = type;
                Trace.WriteLine($"SAM using model {type}");

                SessionOptions sessionOptionsGPU = gpuSupport.Enabled ? CreateSessionOptions(true, gpuSupport.DeviceUuid) : null;
                SessionOptions sessionOptionsCPU = CreateSessionOptions();

                OnnxSessionWrapperOptions encoderSessionOptions = new OnnxSessionWrapperOptions(encoderPath, gpuSupport.DeviceId, sessionOptionsGPU, sessionOptionsCPU);

                m_encoder = cudaManagement.CudaManagement.InferenceSessionFactory.CreateInferenceSessionWrapper(encoderSessionOptions);

                if (m_encoder?.Session == null)
                {
                    throw new Exception("Could not create an Inference Session for encoder.");
                }
                // The encoder's first declared input name is kept for EncodeCore so the run does
                // not hard-code it.
                EncoderInputName = m_encoder.Session.InputMetadata.Keys.First();

                cancellationToken.ThrowIfCancellationRequested();

                // UsesGPU reflects the encoder session only; the decoder's session kind is not
                // checked.
                if (m_encoder.IsGPUSession)
                {
                    Trace.WriteLine("SAM is using GPU inference session");
                    UsesGPU = true;
                }

                OnnxSessionWrapperOptions decoderSessionOptions = new OnnxSessionWrapperOptions(decoderPath, gpuSupport.DeviceId, sessionOptionsGPU, sessionOptionsCPU);  

                m_decoder = cudaManagement.CudaManagement.InferenceSessionFactory.CreateInferenceSessionWrapper(decoderSessionOptions);

                if (m_decoder?.Session == null)
                {
                    throw new Exception("Could not create an Inference Session for decoder.");
                }

                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }

            // Shapes come from the decoder's own metadata, so the zero tensors match whatever
            // sizes the loaded model declares.
            IReadOnlyDictionary<string, NodeMetadata> inputMetadata = m_decoder.Session.InputMetadata;

            maskInputValue = NamedOnnxValue.CreateFromTensor("mask_input", new DenseTensor<float>(inputMetadata["mask_input"].Dimensions, false));
            hasMaskInputValue = NamedOnnxValue.CreateFromTensor("has_mask_input", new DenseTensor<float>(inputMetadata["has_mask_input"].Dimensions, false));
            origImSizeValue = NamedOnnxValue.CreateFromTensor("orig_im_size", new DenseTensor<float>(OriginalImageSize, inputMetadata["orig_im_size"].Dimensions, false));

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Runs operators in parallel with full graph optimization; with useGPU it adds the CUDA
        /// provider on the device resolved from the UUID and required compute capabilities.
        /// </summary>
        private SessionOptions CreateSessionOptions(bool useGPU = false, Guid? cudaDeviceUuid = null, ILogger logger = null)
        {
            var sessionOptions = new SessionOptions()
            {
                ExecutionMode = ExecutionMode.ORT_PARALLEL,
                GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL,
                // inter_op also add (logical_cores - 2) threads
                InterOpNumThreads = Environment.ProcessorCount - 2
            };

            if (useGPU)
            {
                int deviceId = cudaManagement.CudaSupport.GetFirstOrDefaultCudaDeviceId(cudaDeviceUuid, cudaManagement.CudaSupport.RequiredONNXComputeCapabilities, logger).Value;
                sessionOptions.AppendExecutionProvider_CUDA(deviceId);
            }

            return sessionOptions;
        }

        private string EncoderInputName { get; }

        /// <summary>
        /// Accepts only a single-plane BGRA buffer whose longer side equals ImageSize, normalizes
        /// it with the pixel mean and standard deviation, checks cancellation, then encodes.
        /// </summary>
        public Tensor<float> Encode(ManagedImageBuffer image, CancellationToken cancellationToken)
        {
            if (image is null) { throw new ArgumentNullException(nameof(image)); }
            if (Math.Max(image.Width, image.Height) != SamUtil.ImageSize) { throw new ArgumentException($"Maximum image dimension must match {SamUtil.ImageSize}."); }
            if (image.Planes != 1) { throw new ArgumentException("Number of planes must match 1."); }
            if (image.Channels != 4 || image.PixelType != PixelType.BGRA) { throw new ArgumentException("Invalid pixel format. Image must be a BGRA image."); }

            Tensor<float> encoderInputTensor = PreprocessImage(image, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            return EncodeCore(encoderInputTensor, cancellationToken);
        }
        /// <summary>
        /// Treats the first two dimensions as the image size, with the longer one equal to
        /// ImageSize; a third dimension, if present, must hold 3 or 4 channels. Non-dense tensors
        /// are converted before preprocessing.
        /// </summary>
        public Tensor<float> Encode(Tensor<byte> image, CancellationToken cancellationToken)
        {
            if (image is null) { throw new ArgumentNullException(nameof(image)); }
            if (Math.Max(image.Dimensions[0], image.Dimensions[1]) != SamUtil.ImageSize) { throw new ArgumentException($"Maximum image dimension must match {SamUtil.ImageSize}."); }
            if (image.Dimensions.Length == 3 && image.Dimensions[2] != 3 && image.Dimensions[2] != 4) { throw new ArgumentException("Invalid image format. Image must be a WHC image with 3 or 4 channels."); }

            Tensor<float> encoderInputTensor = PreprocessImage(image, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            return EncodeCore(encoderInputTensor, cancellationToken);
        }

        /// <summary>
        /// Builds the six decoder inputs from the embeddings, the prompt arrays shaped [1, n, 2]
        /// and [1, n], and the prebuilt fixed inputs. The decoder run takes no run options, so
        /// cancellation is only noticed after it returns. The callback runs inside the using block
        /// that disposes the outputs, so it must copy or convert anything it keeps.
        /// </summary>
        T Predict<T>(Tensor<float> embeddings, ISamPrompt prompt, Func<IReadOnlyList<NamedOnnxValue>, CancellationToken, T> processPrediction, CancellationToken cancellationToken)
        {
            int numberOfPoints = prompt.GetData(out float[] pointCoordsData, out float[] pointLabelsData);

            var pointCoordsDataValue = NamedOnnxValue.CreateFromTensor("point_coords", new DenseTensor<float>(pointCoordsData, new int[] { 1, numberOfPoints, 2 }, false));
            var pointLabelsDataValue = NamedOnnxValue.CreateFromTensor("point_labels", new DenseTensor<float>(pointLabelsData, new int[] { 1, numberOfPoints }, false));

            var inputs = new List<NamedOnnxValue> {
                NamedOnnxValue.CreateFromTensor("image_embeddings", embeddings),
                pointCoordsDataValue,
                pointLabelsDataValue,
                maskInputValue,
	            hasMaskInputValue,
                origImSizeValue
            };

            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> predictions = m_decoder.Session.Run(inputs))
            {
                cancellationToken.ThrowIfCancellationRequested();

                return processPrediction(predictions.ToList(), cancellationToken);
            }
        }

        internal Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float> PredictMask(Tensor<float> embeddings, ISamPrompt prompt, CancellationToken cancellationToken)
        {
            return Predict<DenseTensor<float>>(embeddings, prompt, GetMostImportantMaskFromPrediction, cancellationToken);
        }

        public RegionMask PredictRegionMask(Tensor<float> embeddings, ISamPrompt prompt, CancellationToken cancellationToken)
        {
            return Predict<RegionMask>(embeddings, prompt, GetMostImportantRegionMaskFromPrediction, cancellationToken);
        }

        private Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float> GetMostImportantMaskFromPrediction(IReadOnlyList<NamedOnnxValue> prediction, CancellationToken cancellationToken)
        {
            DenseTensor<float> maskTensor = GetMostImportantMaskFromPredictionCore(prediction, cancellationToken);
            DenseTensor<float> mask = new DenseTensor<float>(new int[] { SamUtil.ImageSize, SamUtil.ImageSize }, false);

            // The core slice refers into the decoder output, which Predict's using block disposes
            // after the callback returns, so the mask is copied into a tensor the caller owns.
            maskTensor.Buffer.CopyTo(mask.Buffer);

            return mask;
        }

        /// <summary>
        /// Relies on output order: index 0 holds the masks and index 1 their IoU scores. Picks the
        /// highest score, keeping the first on ties; with scores [0.7, 0.9, 0.8] index 1 wins, and
        /// its mask is the H*W block starting at 1 * Strides[1] in the [1, k, H, W] mask tensor.
        /// </summary>
        private DenseTensor<float> GetMostImportantMaskFromPredictionCore(IReadOnlyList<NamedOnnxValue> prediction, CancellationToken cancellationToken)
        {
            var iouPredictionsTensor = prediction[1].Value as DenseTensor<float>;
            var maskTensor = prediction[0].Value as DenseTensor<float>;

            // Calculate most important. The one with the highest score/iou.
            var spanIoU = iouPredictionsTensor.Buffer.Span;
            int maxIoUIndex = 0;
            for (int i = 1; i < spanIoU.Length; i++)
            {
                if (spanIoU[i] > spanIoU[maxIoUIndex])
                {
                    maxIoUIndex = i;
                }
            }

            var mask = maskTensor.Buffer.Slice(maxIoUIndex * maskTensor.Strides[1], maskTensor.Strides[1]);
            return new DenseTensor<float>(mask, new int[] { maskTensor.Dimensions[2], maskTensor.Dimensions[3] }, false);
        }

        /// <summary>
        /// Turns each row into runs of pixels with value above 0, with X2 inclusive. Row [-1, 2, 3,
        /// -1, 5] gives runs 1..2 and 4..4; a run still open at the row's end is closed after the
        /// inner loop.
        /// </summary>
        private RegionMask GetMostImportantRegionMaskFromPrediction(IReadOnlyList<NamedOnnxValue> prediction, CancellationToken cancellationToken)
        {
            DenseTensor<float> mask = GetMostImportantMaskFromPredictionCore(prediction, cancellationToken);
            var builder = new SimpleRegionMaskBuilder();

            for (int i = 0; i < mask.Dimensions[0]; i++)
            {
                var memory = mask.Buffer.Slice(i * mask.Strides[0], mask.Strides[0]);
                var span = memory.Span;

                int x = 0, state = 0;
                for (int j = 0; j < span.Length; j++)
                {
                    bool set = span[j] > 0;
                    if (set != (state > 0))
                    {
                        if (state == 1)
                        {
                            builder.AddScanlineItem(i, new ScanlineItem { X1 = x, X2 = j - 1 });
                        }
                        x = j;
                    }
                    state = set ? 1 : 0;
                }
                if (state == 1)
                {
                    builder.AddScanlineItem(i, new ScanlineItem { X1 = x, X2 = span.Length - 1 });
                }
            }

            return builder.GetRegionMask();
        }

        /// <summary>
        /// Null-conditional calls let the constructor's failure path call this before both sessions
        /// exist.
        /// </summary>
        public void Dispose()
        {
            m_encoder?.Dispose();
            m_decoder?.Dispose();
        }

        private Tensor<float> EncodeCore(Tensor<float> input, CancellationToken cancellationToken)
        {
            // Registering the token sets Terminate, so a cancel aborts the running native session;
            // the Terminate flag then tells the catch whether to log a cancel or a failure before
            // rethrowing. Only the first output is returned, as a dense float tensor.
            using (var runOptions = new RunOptions())
            using (var reg = cancellationToken.Register(() => runOptions.Terminate = true))
            {
                try
                {
                    var inputs = new List<NamedOnnxValue> { NamedOnnxValue.CreateFromTensor(EncoderInputName, input) };
                    var outputs = m_encoder.Session.OutputMetadata.Keys.ToArray();

                    using (var output = m_encoder.Session.Run(inputs, outputs, runOptions))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        var tensor = output.First().AsTensor<float>().ToDenseTensor();
                        return tensor;
                    }
                }
                catch (Exception ex)
                {
                    if (runOptions.Terminate)
                    {
                        Trace.WriteLine("SAM encoding canceled.");
                    }
                    else
                    {
                        Trace.WriteLine($"SAM encoding failed: {ex}");
                    }

                    throw;
                }
            }
        }

        private Tensor<float> PreprocessImage(ManagedImageBuffer image, CancellationToken cancellationToken)
        {
            return SamUtil.PreprocessImage(image, SamUtil.PixelMean, SamUtil.PixelStdDev, cancellationToken);
        }

        /// <summary>
        /// Uses the tensor directly when it is already dense, otherwise converts it, before
        /// normalizing with the SAM pixel mean and standard deviation.
        /// </summary>
        private Tensor<float> PreprocessImage(Tensor<byte> image, CancellationToken cancellationToken)
        {
            var imageBuffer = image as DenseTensor<byte>;

            return SamUtil.PreprocessTensor(imageBuffer != null ? imageBuffer : image.ToDenseTensor(), SamUtil.PixelMean, SamUtil.PixelStdDev, cancellationToken);
        }
    }
}
