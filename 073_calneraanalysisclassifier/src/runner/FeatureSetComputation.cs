/*
 * Computes every feature of a feature set for one single-channel image on an IPL device, writing
 * each into the feature buffer at the same index, and reports how wide a border those features
 * need. ComputeFeaturesWithoutBorder first checks that the requested region, shifted by offset,
 * lies inside the image. It then uploads the whole image to the device once and runs the features
 * in set order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.classifier.classifier.runner;
using calnera.analysis.classifier.features;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.processing.settings;

namespace calnera.analysis.classifier.runner;

internal static class FeatureSetComputation
{
	public static void ComputeFeaturesWithoutBorder(FeatureSet featureSet, ImageBuffer image,
		FeatureMultiBufferChannelView features, Point offset, int degreeOfParallelism, Device iplDevice,
		IProgressMonitor monitor)
	{
		// Each axis must fit after shifting. For example, a 100-wide feature view at offset X 20
		// needs an image at least 120 wide, or this throws.
		if (features.Width + offset.X > image.Width || features.Height + offset.Y > image.Height ||
		    features.Depth + offset.Z > image.Planes)
		{
			throw new Exception("Cannot compute features, buffer has wrong dimensions.");
		}

		ComputeFeaturesWithoutBorderIPL(featureSet, image, features, offset, iplDevice, monitor);
		monitor.Done();
	}

	/// <summary>
	/// X and Y get the largest feature scale. Z gets a border only when the set has 3D features;
	/// otherwise it is 0.
	/// </summary>
	public static FeatureCalculationBorder GetFeatureBorder(FeatureSet featureset)
	{
		var maxXY = featureset.MaxScaleInPixels;
		var maxZ = featureset.Contains3DFeatures ? featureset.MaxScaleInPixelsZDirection : 0;
		return new FeatureCalculationBorder(maxXY, maxXY, maxZ);
	}

	private static void ComputeFeaturesWithoutBorderIPL(FeatureSet featureSet, ImageBuffer image,
		FeatureMultiBufferChannelView features, Point offset, Device iplDevice, IProgressMonitor monitor)
	{
		// The whole image is copied as one channel, not only the offset region, so features can
		// read pixels outside the region.
		using var iplImage = new Image(iplDevice, IplUtil.PixelTypeConversion(image.PixelType),
			image.Width, image.Height, image.Planes, 1);
		iplImage.WriteRaw(0, 0, 0, 0, image.Width, image.Height, image.Planes, image.DataPtr);

		monitor.BeginTask("Compute Features", featureSet.Count);
		var featureList = featureSet.ToList();
		// Cancellation is checked before each feature. When cancelled, the remaining feature
		// buffers stay unwritten, and Done is still reached.
		for (var feature = 0; feature < featureSet.Count; feature++)
		{
			if (monitor.IsCanceled)
			{
				break;
			}

			CalculateFeatureIPL(feature, offset, featureList, iplImage, features, iplDevice);
			monitor.Worked();
		}

		monitor.Done();
	}

	private static void CalculateFeatureIPL(int feature, Point offset, List<ClassifierFeature> featureList,
		Image iplImage, FeatureMultiBufferChannelView features, Device iplDevice)
	{
		ImageBuffer featureImage = features.GetFeatureBuffer(feature);
		featureList[feature].Compute(iplImage, featureImage, iplDevice, offset);
	}
}
