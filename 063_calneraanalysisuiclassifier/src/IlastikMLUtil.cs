/*
 * Selects trained image classifier trainings from saved metadata, loads a stored classifier
 * configuration from a document, and formats pixel sizes for display. The two filter methods read
 * the list from MLMetaInfoHelper. They keep only ImageTrainingBasicInfo entries marked as trained.
 * When the operation's first input port is connected, they also require that the training's
 * features can be adapted to that input's pixel size. Both return their result in reverse order.
 * GetConfig parses an XML metadata entry and returns null if anything fails, and
 * GetPixelSizeAsText rounds two pixel sizes before passing them on for text output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.ImageAbstraction;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.core;
// using calnera.Utils;

using System.Xml;
using imagecore.metadata;
using calnera.browser;
using calnera.analysis.classifier.model;

public static class IlastikMLUtil
{
	/// <summary>
	/// If no input is connected, the pixel size check is skipped and every trained image training
	/// is returned.
	/// </summary>
	public static List<ImageTrainingBasicInfo> GetAllValidImageMLTrainings(MLMetaInfoHelper metaHelper, Operation operation)
	{
		List<calnera.analysis.classifier.classifier.design.ITrainingBasicInfo> trainings = metaHelper.GetMetaInfos();
		List<ImageTrainingBasicInfo> ret = new List<ImageTrainingBasicInfo>();
		// Only the first input port is used; its extent's pixel size is checked against the
		// training's stored X, Y and Z pixel size, together with the training's 3D flag and its
		// feature scale range.
		if (operation.InputPorts != null && operation.InputPorts[0].IsConnected)
		{
			foreach (calnera.analysis.classifier.classifier.design.ITrainingBasicInfo t in trainings)
			{
				if (t is ImageTrainingBasicInfo trainingObject)
				{
					if (trainingObject.IsTrained)
					{
						if(FeatureSet.FeatureSizeAdaptionPossibleEffectivePixelSize(operation.InputPorts[0].Extent.PixelSize, new PixelSize(trainingObject.PixelSize[0], trainingObject.PixelSize[1], trainingObject.PixelSize[2]),
								1.0, trainingObject.Use3DFeatures, trainingObject.FeatureMaxScale, trainingObject.FeatureMinScale))
						{
							ret.Add(trainingObject);
						}
					}
				}
			}
		}
		else
		{
			//we don't have an input -> just use image training imformation
			foreach (calnera.analysis.classifier.classifier.design.ITrainingBasicInfo t in trainings)
			{
				if (t is ImageTrainingBasicInfo trainingObject)
				{
					if (trainingObject.IsTrained)
					{
						ret.Add(trainingObject);
					}
				}
			}
		}
		// Reversing puts the last entry returned by GetMetaInfos first.
		ret.Reverse();
		return ret;
	}

	/// <summary>
	/// Uses the same selection as GetAllValidImageMLTrainings, but an entry must also have
	/// IsDeprecatedVigraTraining set to be kept.
	/// </summary>
	public static List<ImageTrainingBasicInfo> GetAllValidImageMLVigraTrainings(MLMetaInfoHelper metaHelper, Operation operation)
	{
		List<calnera.analysis.classifier.classifier.design.ITrainingBasicInfo> trainings = metaHelper.GetMetaInfos();
		List<ImageTrainingBasicInfo> ret = new List<ImageTrainingBasicInfo>();
		if (operation.InputPorts != null && operation.InputPorts[0].IsConnected)
		{
			foreach (calnera.analysis.classifier.classifier.design.ITrainingBasicInfo t in trainings)
			{
				if (t is ImageTrainingBasicInfo trainingObject)
				{
					if (trainingObject.IsDeprecatedVigraTraining)
					{
						if (trainingObject.IsTrained)
						{
							if(FeatureSet.FeatureSizeAdaptionPossibleEffectivePixelSize(operation.InputPorts[0].Extent.PixelSize, new PixelSize(trainingObject.PixelSize[0], trainingObject.PixelSize[1], trainingObject.PixelSize[2]),
								1.0, trainingObject.Use3DFeatures, trainingObject.FeatureMaxScale, trainingObject.FeatureMinScale))
							{
								ret.Add(trainingObject);
							}
						}
					}
				}
			}
		}
		else
		{
			//we don't have an input -> just use image training imformation
			foreach (calnera.analysis.classifier.classifier.design.ITrainingBasicInfo t in trainings)
			{
				if (t is ImageTrainingBasicInfo trainingObject)
				{
					if(trainingObject.IsDeprecatedVigraTraining)
					{
						if (trainingObject.IsTrained)
						{
							ret.Add(trainingObject);
						}
					}
				}
			}
		}
		ret.Reverse();
		return ret;
	}

	public static List<calnera.analysis.classifier.classifier.design.ITrainingBasicInfo> GetAllSavedTraining(MLMetaInfoHelper metaHelper)
	{
		return metaHelper.GetMetaInfos();
	}

	/// <summary>
	/// Reads the value of the metadata entry with the given id and parses it as XML into a
	/// VigraConfiguration; the store is disposed when the using block ends, on both the success
	/// path and the null path.
	/// </summary>
	public static VigraConfiguration GetConfig(Document document, long id)
	{
		using (IMetadataStore store = document.CreateMetadataStore())
        {
            MetadataEntry entry = store.GetMetadataById(id, MetadataEntryParts.Value);

            try
            {
                // try to serialize configs from doc as xml (new method)
                XmlDocument resultDoc = new XmlDocument();
                // An empty or non-XML string throws here and ends in the catch below, so the
                // caller gets null instead of an exception.
                resultDoc.LoadXml(entry.StringValue);
                string versionErrors;
                // Any version errors reported by the serializer are read into a local and not used
                // further.
                VigraConfiguration config = VigraConfigSerializer.LoadConfiguration(resultDoc.DocumentElement, out versionErrors, null);
				return config;
            }
            catch (Exception )
            {
                // do not throw an exception!
                // this is also the fallback if the metadatastore entry is empty!
			}
			return null;
		}
	}


	/// <summary>
	/// Returns true when at least one saved training exists; an empty list gives false.
	/// </summary>
	public static bool ShowShowAll(List<calnera.analysis.classifier.classifier.design.ITrainingBasicInfo> allTrainings)
	{
		if (allTrainings.Count > 0)
		{
			return true;
		}
		return false;
	}


	/// <summary>
	/// Produces two display strings: one for the pixel size the classifier's feature set was built
	/// with, and one for the current input pixel size. The current size is the larger of the
	/// primary input's X and Y sizes, and Z is included when the feature set has 3D features.
	/// </summary>
	public static void GetPixelSizeAsText(out string currentPixelSizeText, out string originalPixelSizeText, VigraConfiguration config, Operation operation)
	{
		double originalPixelSize = config.Classifier.FeatureSet.PixelSizeUsed;
		InputPort port = operation.GetPrimaryInputPort();
		double currentPixelSize = Math.Max(port.Extent.PixelSize.X, port.Extent.PixelSize.Y);
		// Example: an input pixel size of X 0.5, Y 0.8, Z 2.0 gives 0.8 without 3D features and
		// 2.0 with them.
		if (config != null && config.Classifier != null && config.Classifier.FeatureSet.Contains3DFeatures)
			currentPixelSize = Math.Max(currentPixelSize, port.Extent.PixelSize.Z);

		// Both values are rounded to five decimals before formatting, so 0.123456 becomes 0.12346.
		originalPixelSize = Math.Round(originalPixelSize, 5);
		currentPixelSize = Math.Round(currentPixelSize, 5);
		MachineLearningSerializer.GetPixelSizesAsText(out currentPixelSizeText, out originalPixelSizeText, currentPixelSize, originalPixelSize);
	}

}
