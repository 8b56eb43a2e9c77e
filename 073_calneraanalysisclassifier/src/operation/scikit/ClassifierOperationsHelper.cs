// using calnera.ImageAbstraction.Tiling;
using calnera.analysis.classifier.classifier.runner;
using calnera.analysis.classifier.runner;
using calnera.analysis.core;
// using calnera.analysis.imageProcessing.tiling;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.browser.util;
using calnera.processing.execution;
using Math = System.Math;
using calnera.ImageAbstraction;
// using calnera.Common.Tiling;

namespace calnera.analysis.classifier.operation.scikit
{
	/// <summary>
	/// Static helpers that size tiles and build region splitters from a pixel-classifier
	/// configuration and optional GPU device memory.
	/// </summary>
	public static class ClassifierOperationsHelper
	{
		public static RegionSplitter GetSplitter(ImageRegion region, MLPixelOperationConfig config, ipl.Device iplDevice, bool iplUsesGPU)
		{
			// Border, maximum pixel size and memory per pixel all come from the configuration.
			FeatureCalculationBorder borderSize = MachineLearningRunner.GetBorderSize(config);
			ProcessingProperties props = new ProcessingProperties(borderSize.X, borderSize.Y, borderSize.Z, MachineLearningRunner.GetMaximumPixelSize(config), MachineLearningRunner.GetRequiredMemoryPerPixel(config));

			// GPU limits are added only when a device is given and is reported as in use.
			if (iplDevice != null && iplUsesGPU)
			{
				AddNecessaryGPUInfoToProps(config, props, iplDevice);
			}

			return GetSplitter(region, props, 2);
		}

		public static RegionSplitter GetSplitter(ImageRegion region, ProcessingProperties props, int minimumProcessorCount)
		{
			// Offers the splitter at most two processors, however many the machine has.
			int numberOfAvailableProcessors = Math.Min(2, Memory.AvailableProcessors());
			return new RegionSplitter(region, props, numberOfAvailableProcessors, false, int.MaxValue, minimumProcessorCount);
		}

		public static void AddNecessaryGPUInfoToProps(IMLPixelConfig config, ProcessingProperties props, ipl.Device device)
		{
			// Leaves props unchanged when the feature set does not allow non-VIGRA calculation.
			if (config.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation == false)
			{
				return;
			}
			if (device != null && !device.IsDisposed)
			{
				props.GPUisUsed = true;
				// Two thirds of the device memory, for example 3 GB gives 2 GB.
				props.GPUMemoryAvailable = (ulong)(device.AvailableMemory / 1.5);
				props.GPUMaximumVoxelSizeDuringProcessing = 28;
				// 28 times 2, so 56.
				props.GPUOverallVoxelSizeDuringProcessing = props.GPUMaximumVoxelSizeDuringProcessing * 2;
			}
		}

		public static int GetTileSize(int scaleInZ, double featureZoom, int channelCount, int sampleCount, ipl.Device iplDevice, bool iplUsesGPU)
		{
			ulong tileSizePerCore = 4096;
			var memory = MemoryInfo.Get();
			// Half of the smaller of physical memory and available virtual memory; it is also the
			// GPU budget when no usable GPU is given.
			ulong usableMemory = (ulong)(Math.Min(memory.TotalPhysicalMemory, memory.AvailableVirtualMemory) * 0.5);
			ulong gpuMemory = usableMemory;
			if (iplDevice != null && !iplDevice.IsDisposed && iplUsesGPU)
			{
				gpuMemory = (ulong)(iplDevice.AvailableMemory / 1.5);
			}

			// Halves the side from 4096 until side² × (2·scaleInZ+1) × 48 bytes fits; with zoom 1
			// and scaleInZ 1, 4096 needs about 2.4 GB, so a 2 GB budget drops it to 2048, which
			// needs about 0.6 GB.
			while ((ulong)((long)((ulong)(tileSizePerCore * featureZoom) * (ulong)(tileSizePerCore * featureZoom)) * (scaleInZ * 2 + 1) * 6 * 8) > gpuMemory)
			{
				tileSizePerCore /= 2;
			}

			// Continues from the size the GPU loop left and only shrinks it further, now with
			// channels × samples × 8 bytes per pixel.
			while ((ulong)((long)((ulong)(tileSizePerCore * featureZoom) * (ulong)(tileSizePerCore * featureZoom)) * channelCount * sampleCount * 8) > usableMemory)
			{
				tileSizePerCore /= 2;
			}

			return (int)tileSizePerCore;
		}

		public static BlockCount EstimateSplitCount(Extent workingExtent, ProcessingProperties props, int mergeOverlap)
		{
			ProcessingProperties overlapProps = new ProcessingProperties(props);
			overlapProps.Kernel = new KernelSize(mergeOverlap * 2);
			int numberOfAvailableProcessors = Math.Min(2,Memory.AvailableProcessors());
			// Estimates on the cropped bounds, with 1 as the minimum processor count.
			return RegionSplitter.EstimateBlockCount(workingExtent.CroppedBounds.SizeX, workingExtent.CroppedBounds.SizeY, workingExtent.CroppedBounds.SizeZ, overlapProps, numberOfAvailableProcessors, 1);
		}
	}
}
