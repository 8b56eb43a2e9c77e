/*
 * Holds a classifier's settings as public fields, together with a classifier and a thresholder,
 * and converts them into an MLPixelTrainerConfig. AdaptPixelSize keeps PixelSizes and the feature
 * sets' original pixel size in step. ToPixelTrainerConfig pairs each channel with its name by
 * index and maps the pixel type string to the enum. It also wraps the classifier's feature set and
 * classes in an ONNX in-memory classifier sized by the channel count. It reads Thresholder and
 * Classifier without null checks, so both must be set before it is called.
 */
using System.Linq;

using calnera.analysis.classifier.classifier.model;
using calnera.ImageAbstraction;
using calnera.machinelearning.core;

namespace calnera.analysis.classifier.model;

public class VigraConfiguration : IConfiguration
{
	public string Name;
	/// <summary>
	/// Channels and ChannelNames are paired by index in ToPixelTrainerConfig, so ChannelNames needs
	/// at least as many entries as Channels.
	/// </summary>
	public int [] Channels;
	public string [] ChannelNames;
	public int ImageSetChannels;
	public string Filename;
	public double PreviewOpacity;
	public int activatedPreview;
	public double FeatureZoom = 1;
	public bool Use3DFeatures;
	public double [] PixelSizes;
	public string PixelType;
	public bool IlastikImport;
	public string SelectedFeatureSetId;
	public FeatureSet CustomFeatureSet;
	public FeatureSet AutoFeatureSet;
	public MLComputationMethod FeatureComputationMethod;

	/// <summary>
	/// Only the classifier's feature set and CustomFeatureSet receive the new original pixel size,
	/// and each is skipped when null. AutoFeatureSet is not touched here.
	/// </summary>
	public void AdaptPixelSize(double x, double y, double z)
	{
		PixelSizes = [x, y, z];
		if (Classifier != null)
			Classifier.FeatureSet.SetOriginalPixelSize(x, y, z);
		if (CustomFeatureSet != null)
			CustomFeatureSet.SetOriginalPixelSize(x, y, z);
	}

	public VigraClassifier Classifier { get; set; }
	public VigraThresholder Thresholder { get; set; }

	/// <summary>
	/// The property pattern yields false when Classifier is null, so a missing classifier counts as
	/// untrained.
	/// </summary>
	public bool IsTrained => Classifier is { IsTrained: true };

	public IObjectClass [] Classes => Classifier?.Classes;

	string IConfiguration.Name => Name;

	public MLPixelTrainerConfig ToPixelTrainerConfig()
	{
		return new MLPixelTrainerConfig
		{
			ModelVersion = null,
			Name = Name,
			ChannelInfos = Channels.Select((c, i) => new MLChannelInfo(c, ChannelNames[i])).ToArray(),
			ImageSetChannels = ImageSetChannels,
			Filename = Filename,
			FeatureZoom = FeatureZoom,
			PixelSizes = PixelSizes,
			PixelType = DeprecatedStringToPixelType(PixelType),
			SelectedFeatureSetId = SelectedFeatureSetId,
			CustomFeatureSet = CustomFeatureSet,
			AutoFeatureSet = AutoFeatureSet,
			SmoothingSigma = (float)Thresholder.SmoothingSigma,
			SegmentationThreshold = (float)Thresholder.SegmentationThreshold,
			Classifier = new MLOnnxInMemoryClassifier(Channels.Length)
			{
				FeatureSet = Classifier.FeatureSet,
				Classes = Classifier.Classes
			},
		};
	}

	/// <summary>
	/// Any string not listed, including null, yields (PixelType)(-1) instead of throwing.
	/// </summary>
	private static PixelType DeprecatedStringToPixelType(string pixelType)
	{
		return pixelType switch
		{
			"Float32" => calnera.ImageAbstraction.PixelType.Float32,
			"UInt32" => calnera.ImageAbstraction.PixelType.UInt32,
			"UInt16" => calnera.ImageAbstraction.PixelType.UInt16,
			"UInt8" => calnera.ImageAbstraction.PixelType.UInt8,
			_ => (PixelType)(-1)
		};
	}
}
