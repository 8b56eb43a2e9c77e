/*
 * Classifies pixels in three stages. First, features are computed per image channel into a
 * FeatureMultiBuffer that covers the result region plus a smoothing border. Next, an ONNX
 * inference session turns each pixel's feature vector into class probabilities stored in a planar
 * float buffer. Finally, ThresholdRunner smooths these and either thresholds one class or picks
 * the maximum-responding active class into result. GetProbabilityBuffer drives the first two
 * stages for both Classify and CalculateProbabilities, and CanRun tells whether a configuration
 * has a trained classifier. Prediction processes pixel chunks in parallel, reuses full-size input
 * arrays through a locked stack, and takes one of two paths depending on whether the model's
 * output is a ZipMap.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.classifier.classifier.runner;
using calnera.analysis.classifier.features;
using calnera.analysis.classifier.operation;
using calnera.analysis.classifier.operation.scikit;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.machinelearning.core;
using calnera.processing.settings;

using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using PixelType = calnera.ImageAbstraction.PixelType;

namespace calnera.analysis.classifier.runner;

internal class MachineLearningRunner
{
	/// <summary>
	/// Bytes per pixel for the widest float output, either one float per class or 3 (2D) or 6 (3D)
	/// feature buffers. For example, 2 classes with 3D features give max(2, 6) * 4 = 24.
	/// </summary>
	public static int GetMaximumPixelSize(IMLPixelConfig configuration)
	{
		var numberOfFeatureBuffers = configuration.Classifier.Uses3DFeatures ? 6 : 3;
		return Math.Max(configuration.Classifier.Classes.Length, numberOfFeatureBuffers) * sizeof(float);
	}

	/// <summary>
	/// One float per sample per channel, with at least 10 bytes. For example, 5 samples times 3
	/// channels times 4 bytes is 60.
	/// </summary>
	public static int GetRequiredMemoryPerPixel(IMLPixelConfig configuration)
	{
		return Math.Max(10,
			configuration.Classifier.FeatureSet.SampleCount *
			configuration.Classifier.FeatureSet.ChannelCount *
			sizeof(float));
	}

	public static bool CanRun(IMLPixelConfig configuration)
	{
		if (configuration == null)
		{
			return false;
		}

		if (configuration.Classifier == null)
		{
			return false;
		}

		if (!configuration.Classifier.IsTrained)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Thresholds only the probability channel classToThreshold. If cancellation happens during
	/// feature computation or prediction, result is left untouched.
	/// </summary>
	public static void CalculateProbabilities(IMLPixelConfig configuration, int classToThreshold, ImageBuffer image,
		ImageBuffer result, Point offset, int maxDegreeOfParallelism, IMLComputationDevices devices, IProgressMonitor monitor)
	{
		using var probabilityBuffer = GetProbabilityBuffer(configuration, image, result, offset, maxDegreeOfParallelism,
			devices, monitor);
		if (monitor.IsCanceled)
		{
			return;
		}

		// The probability buffer carries a smoothing border around result's region, and offsetBorder
		// tells the thresholder where result's region starts inside it.
		var border = ThresholdRunner.GetSmoothingBorderSize((float)configuration.SmoothingSigma);
		// This is where result's region starts inside the probability buffer. With border 6 and
		// offset.X 4, the buffer starts at image X 0, so the region starts 4 pixels in, not 6. Z
		// is 0 because the buffer starts at offset.Z.
		var offsetBorder = new Point { X = Math.Min(offset.X, border), Y = Math.Min(offset.Y, border), Z = 0 };
		ThresholdRunner.ThresholdProbabilityMap(probabilityBuffer, result, (float)configuration.SmoothingSigma,
			(float)configuration.SegmentationThreshold, offsetBorder, classToThreshold, devices.IplDevice);
	}

	public static void Classify(IMLPixelConfig configuration, ImageBuffer image, ImageBuffer result, Point offset,
		int degreeOfParallelism, IMLComputationDevices devices, IProgressMonitor monitor)
	{
		using var probabilityBuffer =
			GetProbabilityBuffer(configuration, image, result, offset, degreeOfParallelism, devices, monitor);
		if (monitor.IsCanceled)
		{
			return;
		}

		// Active flags are taken in class order, which matches the channel order of the
		// probability buffer.
		var classActivation = configuration.Classifier.Classes.Select(c => c.IsActive).ToList();
		var border = ThresholdRunner.GetSmoothingBorderSize((float)configuration.SmoothingSigma);
		var offsetBorder = new Point { X = Math.Min(offset.X, border), Y = Math.Min(offset.Y, border), Z = 0 };
		ThresholdRunner.MaximumResponse(probabilityBuffer, result, (float)configuration.SmoothingSigma,
			(float)configuration.SegmentationThreshold, offsetBorder, classActivation, devices.IplDevice);
	}

	/// <summary>
	/// The caller owns and disposes the returned buffer, while the feature buffer is disposed here.
	/// On cancellation the buffer is returned without predictions, and callers check IsCanceled
	/// before using it.
	/// </summary>
	private static ImageBuffer GetProbabilityBuffer(IMLPixelConfig configuration, ImageBuffer image, ImageBuffer result,
		Point offset, int degreeOfParallelism, IMLComputationDevices devices, IProgressMonitor monitor)
	{
		// The 22 units are 1 for allocation, 10 for features, 10 for prediction and 1 at the end.
		monitor.BeginTask(22);
		var requestedOffset = new Point();
		var computationOffset = new Point();

		var border = ThresholdRunner.GetSmoothingBorderSize((float)configuration.SmoothingSigma);
		// The border is clipped at the image's start. For example, with offset.X 4 and border 6
		// (sigma 2), requestedOffset.X becomes 0.
		requestedOffset.X = Math.Max(offset.X - border, 0);
		requestedOffset.Y = Math.Max(offset.Y - border, 0);
		requestedOffset.Z = offset.Z;

		// The size covers the available left border, the result, and the right border, clipped to
		// the image's end. For example, with image width 100, offset 4, requested 0, result 90 and
		// border 6, the width is min(100, 100) = 100.
		var (widthBorder, heightBorder) = (Math.Min(offset.X - requestedOffset.X + result.Width + border, image.Width - requestedOffset.X),
			Math.Min(offset.Y - requestedOffset.Y + result.Height + border, image.Height - requestedOffset.Y));

		computationOffset.X = offset.X - requestedOffset.X;
		computationOffset.Y = offset.Y - requestedOffset.Y;
		computationOffset.Z = 0;

		List<int> featureIndexes = configuration.Classifier.FeatureSet.GetSampleList();
		// Depth is result.Planes with no Z border, and features start at plane offset.Z.
		using var featureBuffer = new FeatureMultiBuffer(widthBorder, heightBorder, result.Planes,
			featureIndexes, image.Channels);
		var probabilityBuffer = ImageBuffer.CreateNative(PixelType.Float32, widthBorder, heightBorder,
			featureBuffer.Depth, configuration.Classifier.Classes.Length);
		probabilityBuffer.Allocate();
		lock (monitor)
		{
			monitor.Worked();
		}

		GetFeatureBuffer(configuration, image, featureBuffer, requestedOffset, degreeOfParallelism, devices.IplDevice,
			new SubProgressMonitor(monitor, 10));
		if (monitor.IsCanceled)
		{
			return probabilityBuffer;
		}

		var predictProbabilityInput = new PredictProbabilityInput()
		{
			FeatureBuffer = featureBuffer,
			DegreeOfParallelism = degreeOfParallelism,
			ComputationDevices = devices
		};

		PredictProbabilities(probabilityBuffer, predictProbabilityInput, new SubProgressMonitor(monitor, 10));
		lock (monitor)
		{
			monitor.Worked();
		}

		return probabilityBuffer;
	}

	/// <summary>
	/// Each image channel is passed as its own view through the same feature set into its channel
	/// slot of the shared buffer. Each channel takes one unit of progress.
	/// </summary>
	private static void GetFeatureBuffer(IMLPixelConfig configuration, ImageBuffer image, FeatureMultiBuffer features,
		Point offset, int maximalDegreeOfParallelism,
		Device iplDevice, IProgressMonitor monitor)
	{
		monitor.BeginTask(image.Channels);
		for (var channel = 0; channel < image.Channels; channel++)
		{
			if (monitor.IsCanceled)
			{
				break;
			}

			var channelImage = ImageBufferUtil.GetChannelView(image, channel);

			FeatureSetComputation.ComputeFeaturesWithoutBorder(
				configuration.Classifier.FeatureSet,
				channelImage,
				new FeatureMultiBufferChannelView(features, channel),
				offset,
				maximalDegreeOfParallelism,
				iplDevice,
				new SubProgressMonitor(monitor, 1));
		}
	}

	/// <summary>
	/// ZipMap models return one dictionary per pixel, and the others return a float tensor, so each
	/// needs its own reader.
	/// </summary>
	internal static void PredictProbabilities(ImageBuffer probabilityBuffer, PredictProbabilityInput input, IProgressMonitor monitor)
	{
		if (input?.ComputationDevices?.InferenceSession is null)
		{
			throw new ArgumentException("No Inference session provided.");
		}

		if (!input.ComputationDevices.HasZipMap)
			PredictWithoutZipMap(probabilityBuffer, input, monitor);
		else
			PredictWithZipMap(probabilityBuffer, input, monitor);
	}

	/// <summary>
	/// The feature border is widened in X and Y by the smoothing border, and Z keeps the feature
	/// border only.
	/// </summary>
	public static FeatureCalculationBorder GetBorderSize(IMLPixelConfig configuration)
	{
		var featureSetBorder = FeatureSetComputation.GetFeatureBorder(configuration.Classifier.FeatureSet);
		var smoothingSigma = ThresholdRunner.GetSmoothingBorderSize((float)configuration.SmoothingSigma);
		featureSetBorder.X += smoothingSigma;
		featureSetBorder.Y += smoothingSigma;
		return featureSetBorder;
	}

	private unsafe static void PredictWithZipMap(ImageBuffer probabilityBuffer, PredictProbabilityInput input, IProgressMonitor monitor)
	{
		// -1 means one thread per processor, and any other value below 1 becomes 1.
		var maxDegreeOfParallelism =
			input.DegreeOfParallelism == -1
				? Environment.ProcessorCount
				: Math.Max(input.DegreeOfParallelism, 1);
		var session = input.ComputationDevices.InferenceSession;

		// "float_input" is only used to read the feature count. The tensor is bound to the first
		// input key.
		session.InputMetadata.TryGetValue("float_input", out var inputMeta);
		if (inputMeta == null)
		{
			throw new ArgumentException("Input metadata not found in ONNX model.");
		}

		var featureCount = inputMeta.Dimensions[1];
		if (featureCount != input?.FeatureBuffer?.SampleCount)
		{
			throw new ArgumentException("Dimension of feature buffer does not match.");
		}

		// For example, 250,000 pixels over 8 threads gives 31,250, capped to 10,000, which makes
		// 25 chunks. With 5 pixels the quotient is 0, raised to 1, which makes 5 chunks.
		var maxChunkSize = (int)Math.Max(1L, Math.Min(10000L, input.FeatureBuffer.PixelCount / maxDegreeOfParallelism));
		var chunks = (long)Math.Ceiling(input.FeatureBuffer.PixelCount / (float)maxChunkSize);

		monitor.BeginTask("Predicting probabilities", chunks);

		var parallelOptions =
			new ParallelOptions
			{
				MaxDegreeOfParallelism = maxDegreeOfParallelism
			};

		// Only full-size arrays are pooled, since they all share one length; the shorter last
		// chunk gets its own array. Stack is not thread-safe, so every access is locked.
		var arrayStack = new Stack<float[]>();

		var criticalSection = new object();
		
		Parallel.For(0L, chunks, parallelOptions, chunk =>
		{
			if (monitor.IsCanceled)
			{
				return;
			}

			var pixelOffset = (int)chunk * maxChunkSize;
			var chunkSize = (int)Math.Min((chunk + 1) * maxChunkSize, input.FeatureBuffer.PixelCount) -
			                pixelOffset;

			float[] data = null;
			if (chunkSize == maxChunkSize)
			{
				lock (criticalSection)
				{
					if (arrayStack.TryPop(out var arr))
					{
						data = arr;
					}
					else
					{
						data = new float[chunkSize * featureCount];
					}
				}
			}
			else
			{
				data = new float[chunkSize * featureCount];
			}

			// Fills chunkSize rows of featureCount values, matching the [chunkSize, featureCount]
			// tensor shape.
			input.FeatureBuffer.CopyFeatureBufferChunk(data, pixelOffset, chunkSize);

			var memory = data.AsMemory();
			var inputDimensions = new ReadOnlySpan<int>([chunkSize, featureCount]);

			List<NamedOnnxValue> inputs =
			[
				NamedOnnxValue.CreateFromTensor(Enumerable.First(session.InputMetadata.Keys),
					new DenseTensor<float>(memory, inputDimensions))
			];

			using var results = session.Run(inputs);

			var probabilityBufferPtr = probabilityBuffer.DataPtr;
			var probabilityBufferPtrAccess = (float*)probabilityBufferPtr;
			// The second output holds the ZipMap sequence, one dictionary per pixel keyed by class
			// label.
			var resultList = results.ElementAt(1).Value as IEnumerable<DisposableNamedOnnxValue>;
			if (resultList == null)
			{
				throw new Exception("No result found.");
			}

			for (int i = pixelOffset; i < pixelOffset + chunkSize; i++)
			{
				var result = resultList.ElementAt(i - pixelOffset).Value as
					Dictionary<long, float>;

				if (result?.Count != probabilityBuffer.Channels)
				{
					throw new Exception("Result dimensions do not match expected dimensions.");
				}

				for (int channel = 0; channel < probabilityBuffer.Channels; channel++)
				{
					// Labels are taken as 1-based, so channel 0 reads key 1. With 3 channels, keys
					// 1, 2 and 3 must all exist or this throws.
					if (!result.TryGetValue((long)channel + 1, out var res))
					{
						throw new Exception("Could not access result data.");
					}

					// The layout is planar: pixel i of channel c sits at i + c * PixelCount. For
					// example, with PixelCount 1000, pixel 7 of channel 2 lands at 2007.
					probabilityBufferPtrAccess[i + channel * input.FeatureBuffer.PixelCount] = res;
				}

				// A cancel here leaves the rest of the chunk unwritten, but the array is still
				// pooled and progress reported.
				if (monitor.IsCanceled)
				{
					break;
				}
			}

			lock (criticalSection)
			{
				if (chunkSize == maxChunkSize)
				{
					arrayStack.Push(data);
				}
				monitor.Worked();
			}
		});
		monitor.Done();
	}

	private unsafe static void PredictWithoutZipMap(ImageBuffer probabilityBuffer, PredictProbabilityInput input, IProgressMonitor monitor)
	{
		var maxDegreeOfParallelism =
			input.DegreeOfParallelism == -1
				? Environment.ProcessorCount
				: Math.Max(input.DegreeOfParallelism, 1);
		var session = input.ComputationDevices.InferenceSession;

		session.InputMetadata.TryGetValue("float_input", out var inputMeta);
		if (inputMeta == null)
		{
			throw new ArgumentException("Input metadata not found in ONNX model.");
		}

		var featureCount = inputMeta.Dimensions[1];
		if (featureCount != input?.FeatureBuffer?.SampleCount)
		{
			throw new ArgumentException("Dimension of feature buffer does not match.");
		}

		var maxChunkSize = (int)Math.Max(1L, Math.Min(10000L, input.FeatureBuffer.PixelCount / maxDegreeOfParallelism));
		var chunks = (long)Math.Ceiling(input.FeatureBuffer.PixelCount / (float)maxChunkSize);

		monitor.BeginTask("Predicting probabilities", chunks);

		var parallelOptions =
			new ParallelOptions
			{
				MaxDegreeOfParallelism = maxDegreeOfParallelism
			};

		var arrayStack = new Stack<float[]>();

		var criticalSection = new object();
		// This takes the first float tensor output, read as rows of per-class probabilities, one
		// row per pixel.
		var inputNames = new[] {Enumerable.First(session.InputMetadata.Keys)};
		var outputNames = new[] { session.OutputMetadata.First(kv => kv.Value.OnnxValueType == OnnxValueType.ONNX_TYPE_TENSOR && kv.Value.ElementType == typeof(float)).Key };

		using var runOptions = new RunOptions();
		
		Parallel.For(0L, chunks, parallelOptions, chunk =>
		{
			if (monitor.IsCanceled)
			{
				return;
			}

			var pixelOffset = (int)chunk * maxChunkSize;
			var chunkSize = (int)Math.Min((chunk + 1) * maxChunkSize, input.FeatureBuffer.PixelCount) - pixelOffset;

			float[] data = null;
			if (chunkSize == maxChunkSize)
			{
				lock (criticalSection)
				{
					if (arrayStack.TryPop(out var arr))
					{
						data = arr;
					}
					else
					{
						data = new float[chunkSize * featureCount];
					}
				}
			}
			else
			{
				data = new float[chunkSize * featureCount];
			}

			input.FeatureBuffer.CopyFeatureBufferChunk(data, pixelOffset, chunkSize);

			var inputDimensions = new[] { (long)chunkSize, featureCount };

			// The Memory slice is limited to chunkSize * featureCount values, matching
			// inputDimensions.
			using var ortValue = OrtValue.CreateTensorValueFromMemory(
				OrtMemoryInfo.DefaultInstance, 
				new Memory<float>(data, 0, chunkSize * featureCount),
				inputDimensions);
			using var results = session.Run(runOptions, inputNames, [ortValue], outputNames);

			var probabilityBufferPtr = probabilityBuffer.DataPtr;
			var probabilityBufferPtrAccess = (float*)probabilityBufferPtr;

			var data0 = results[0].GetTensorDataAsSpan<float>();
			// Each row has outputDim2 values, and columns past the channel count are ignored. For
			// example, a chunk of 10,000 pixels with 3 classes gives 30,000 values, so outputDim2
			// is 3.
			var outputDim2 = data0.Length / chunkSize;
			if (data0.Length != chunkSize * outputDim2 || outputDim2 < probabilityBuffer.Channels)
			{
				throw new Exception("Result dimensions do not match expected dimensions.");
			}

			for (int i = 0; i < chunkSize; i++)
			{
				for (int channel = 0; channel < probabilityBuffer.Channels; channel++)
				{
					// Row-major tensor data is scattered into the planar buffer: column channel of
					// row i goes to that channel's plane at pixel pixelOffset + i.
					probabilityBufferPtrAccess[pixelOffset + i + channel * input.FeatureBuffer.PixelCount] = data0[i * outputDim2 + channel];
				}
			}

			lock (criticalSection)
			{
				if (chunkSize == maxChunkSize)
				{
					arrayStack.Push(data);
				}
				monitor.Worked();
			}
		});
		monitor.Done();
	}
}
