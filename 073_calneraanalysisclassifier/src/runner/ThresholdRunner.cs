using System;
using System.Collections.Generic;

using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.processing.settings;

using Trace = System.Diagnostics.Trace;

namespace calnera.analysis.classifier.runner;

public static class ThresholdRunner
{
	/// <summary>
	/// Three sigmas, rounded up. Example: sigma 1.2 gives ceil(3.6) = 4, and sigma 0 gives 0.
	/// </summary>
	public static int GetSmoothingBorderSize(float sigma)
	{
		return (int)Math.Ceiling(3 * sigma);
	}

	//probabilityBuffer needs to be enlarged by a border and needs to be offsetted to have available information for smoothing.
	//resultbuffer has to be the desired size and is produced without the border.
	public static void ComputeUncertainties(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, float sigma,
		Point offset, Device iplDevice)
	{
		// The output size comes from resultBuffer, and offset places that region inside the
		// enlarged probability buffer.
		using var iplBuffer = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer);
		using var imageUncertaintyBuffer = iplDevice.MLComputeUncertainties(iplBuffer,
			new IplMLSmoothingOptions(sigma,
				resultBuffer.Width,
				resultBuffer.Height,
				offset.X,
				offset.Y));
		IplUtil.IplImageToImageBuffer(imageUncertaintyBuffer, resultBuffer);
	}

	//probabilityBuffer needs to be enlarged by a border and needs to be offsetted to have available information for smoothing.
	//resultbuffer has to be the desired size and is produced without the border.
	public static void ThresholdProbabilityMap(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, float sigma,
		float threshold, Point offset, int classToThreshold, Device iplDevice)
	{
		// Elapsed milliseconds, written to the trace output.
		var start = Environment.TickCount;
		using var iplBuffer = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer);
		using var imageThresholdBuffer = iplDevice.MLThresholdProbability(iplBuffer,
			new IplMLSmoothingOptions(sigma, resultBuffer.Width, resultBuffer.Height, offset.X, offset.Y),
			threshold, classToThreshold);
		IplUtil.IplImageToImageBuffer(imageThresholdBuffer, resultBuffer);
		Trace.WriteLine($"\tThreshold probabilities: {Environment.TickCount - start} ms");
	}

	//probabilityBuffer needs to be enlarged by a border and needs to be offsetted to have available information for smoothing.
	//resultbuffer has to be the desired size and is produced without the border.
	public static void MaximumResponse(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, float sigma,
		float threshold, Point offset, Device iplDevice)
	{
		// Every probability channel counts as an active class.
		var classActivation = new List<bool>();
		for (int i = 0; i < probabilityBuffer.Channels; i++)
		{
			classActivation.Add(true);
		}

		MaximumResponse(probabilityBuffer, resultBuffer, sigma, threshold, offset, classActivation, iplDevice);
	}

	//probabilityBuffer needs to be enlarged by a border and needs to be offsetted to have available information for smoothing.
	//resultbuffer has to be the desired size and is produced without the border.
	public static void MaximumResponse(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, float sigma,
		float threshold, Point offset, List<bool> classActivation, Device iplDevice)
	{
		// classActivation needs one entry per probability channel, in channel order.
		using var iplBuffer = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer);
		using var imageBuffer = iplDevice.MLComputeMaximumResponse(iplBuffer, threshold,
			new IplMLSmoothingOptions(sigma, resultBuffer.Width, resultBuffer.Height, offset.X, offset.Y), classActivation);
		IplUtil.IplImageToImageBuffer(imageBuffer, resultBuffer);
	}
}
