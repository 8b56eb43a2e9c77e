/*
 * Copies image metadata into a ZVI tag collection supplied by the caller, and every write goes
 * through SetTagValue, which updates or adds a tag. SetTagsFromImageMetadata first makes sure the
 * sub block's metadata is loaded. It then writes the time and focus tags and passes either the
 * whole metadata store or the first node for the sub block's channel to MapMetadataToTags, which
 * fills hardware, optical and instrument tags. SetImageCountTags reads the document bounds, and
 * SetTagsFromDisplaySetting reads one channel's display and dimension settings. Values that are
 * missing (NaN, DateTime.MinValue, empty strings, an index out of range) are mostly skipped, so a
 * tag written earlier keeps its value, while a later write to the same tag ID replaces it.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Converts image metadata as copy back to Zvi image tags.
/// </summary>
public static class MetadataToTagsConverter
{
    /// <summary>
	/// Sets image tags from image sub block metadata.
	/// </summary>
	/// <param name="zviTags">ZVI tag collection.</param>
	/// <param name="subBlock">Image sub block.</param>
	/// <param name="metadata">TOMM metadata collection.</param>
	/// <param name="full">Boolean indicating if to set all image tags.</param>
	public static void SetTagsFromImageMetadata(ZviTagCollection zviTags, ImageSubBlock subBlock, ImageMetadataStore metadata, bool full)
    {
        // Metadata access is started only when the sub block reports that its metadata is not
        // loaded, so the reads of subBlock.Metadata below happen after loading has been requested.
        if (!subBlock.IsMetadataLoaded)
        {
            subBlock.BeginImageMetadataAccess();
        }

        // DateTime.MinValue marks an unset acquisition time, and no date tag is written for it. A
        // set time is converted to local time before it is stored.
        if (subBlock.Metadata.AcquisitionTime != DateTime.MinValue)
        {
            SetTagValue(zviTags, ZviTagIds.AcquisitionDateAndTime, subBlock.Metadata.AcquisitionTime.ToLocalTime());
        }

        var focusPosition = subBlock.Metadata.FocusPosition;
        // NaN marks a missing focus position, and the tag is written only for a real number, so an
        // existing FocusPosition tag otherwise keeps its old value.
        if (!double.IsNaN(focusPosition))
        {
            SetTagValue(zviTags, ZviTagIds.FocusPosition, subBlock.Metadata.FocusPosition);
        }

        // In full mode the whole store is mapped, including document and user tags. Otherwise only
        // the first node for the sub block's channel is mapped, and document and user tags are
        // left out.
        if (full)
        {
            MapMetadataToTags(metadata, zviTags, true);
        }
        else
        {
            // Extract metadata for specific channel instead of general metadata
            SubsetBounds cRange = new SubsetBounds();
            // Only the channel start is set on the subset bounds, so the subset is chosen by the
            // sub block's channel. The other bound fields keep their default values.
            cRange.StartC = subBlock.Bounds.StartC;
            var subset = metadata.MetadataNodes.GetSubset(cRange);

            // An empty subset means no node matched this channel, and then no hardware, optical or
            // instrument tags are written at all.
            if (subset.Count > 0)
            {
                // Only extract Hardware Data to prevent wrong instrument report
                MapMetadataToTags(subset[0], zviTags, false);
            }
        }
    }

    /// <summary>
    /// Sets the image count tags.
    /// </summary>
    /// <param name="zviTags">The ZVI tags.</param>
    /// <param name="imgDoc">The image document.</param>
    public static void SetImageCountTags(ZviTagCollection zviTags, ImageDocument imgDoc)
    {
        // Each count is written only for a dimension that the document bounds mark as valid, so
        // tags for absent dimensions are neither created nor changed.
        if (imgDoc.Bounds.ValidZ)
        {
            SetTagValue(zviTags, ZviTagIds.ImageCountZ, imgDoc.Bounds.SizeZ);
        }

        if (imgDoc.Bounds.ValidC)
        {
            SetTagValue(zviTags, ZviTagIds.ImageCountC, imgDoc.Bounds.SizeC);
        }

        if (imgDoc.Bounds.ValidT)
        {
            SetTagValue(zviTags, ZviTagIds.ImageCountT, imgDoc.Bounds.SizeT);
        }

        if (imgDoc.Bounds.ValidM)
        {
            // The size of the M dimension is stored under the ImageCountP tag.
            SetTagValue(zviTags, ZviTagIds.ImageCountP, imgDoc.Bounds.SizeM);
        }
    }

    /// <summary>
    /// Sets image data tags from image data display settings.
    /// </summary>
    /// <param name="zviTags">ZVI tag collection.</param>
    /// <param name="channelIndex">Index of channel.</param>
    /// <param name="imageMetadata">TOMM Metadata.</param>
    public static void SetTagsFromDisplaySetting(ZviTagCollection zviTags, int channelIndex, ImageMetadataStore imageMetadata)
    {
        //ZVI LUT data
		var channels = imageMetadata.DisplaySetting.Channels;
        // An index outside the display channel list is skipped without error and leaves the
        // display tags as they were. The dimension block below checks its own list separately.
        if ((channelIndex >= 0) && (channelIndex < channels.Count))
        {
            Zenlelio.Micro.Imaging.View.ChannelSetting channel = channels[channelIndex];
            SetTagValue(zviTags, ZviTagIds.ImageDataMappingLow, channel.Low);
            SetTagValue(zviTags, ZviTagIds.ImageDataMappingHigh, channel.High);
            SetTagValue(zviTags, ZviTagIds.ImageDataMappingGamma, channel.Gamma);
            SetTagValue(zviTags, ZviTagIds.MultiChannelName, channel.Name);

            // Packs the color into one integer, with red in bits 0–7, green in bits 8–15 and blue
            // in bits 16–23. For example, R=255, G=128, B=0 gives 255 + 128·256 = 33023.
            var rgbColor = (channel.Color.R) | (channel.Color.G << 8) | (channel.Color.B << 16);
            SetTagValue(zviTags, ZviTagIds.MultiChannelColor, rgbColor);
            SetTagValue(zviTags, ZviTagIds.MultiChannelWeight, channel.Weight);

            // Wavelength tags are written only for fluorescence channels. The dye's emission
            // maximum goes to the detection wavelength and its excitation maximum to the
            // illumination wavelength.
            if (channel.IlluminationType == IlluminationType.Fluorescence)
            {
                SetTagValue(zviTags, ZviTagIds.PSFImageDetectionWavelength, channel.DyeMaxEmission);
                SetTagValue(zviTags, ZviTagIds.PSFImageIlluminationWavelength, channel.DyeMaxExcitation);
            }
        }

        //ZVI image dimension
        DimensionChannelMetadataCollection dimensionChannels = imageMetadata.Information.Image.Dimensions.Channels;
        if ((channelIndex >= 0) && (channelIndex < dimensionChannels.Count))
        {
            DimensionChannelMetadata dimensionChannel = dimensionChannels[channelIndex];
            PixelType pixelType = dimensionChannel.PixelType;
            // Valid bits are written only for the two pixel types listed, and only when a
            // component bit count is present.
            if (dimensionChannel.HasComponentBitCount &&
                ((pixelType == PixelType.Gray16) || (pixelType == PixelType.Bgr48)))
            {
                // The total is the bits per component times the component count of the pixel type.
                // For example, 12 bits with a component count of 3 gives 36.
                var valideBitCount = dimensionChannel.ComponentBitCount * Zenlelio.Micro.Imaging.PixelHelper.GetComponentCount(pixelType);
                SetTagValue(zviTags, ZviTagIds.CameraImageValidBitsPerPixel, valideBitCount);
            }

            //Illumination contrast method
            if (string.IsNullOrEmpty(dimensionChannel.ContrastMethod))
            {
                // A missing contrast method still writes the tag with the value 0, so a value left
                // from an earlier call is overwritten.
                SetTagValue(zviTags, ZviTagIds.CondenserContrast, 0);
            }
            else
            {
                int imageContrast = 0;
                // The match is on exact, case-sensitive text. Fluorescence, Other, PolarizedLight
                // and any unlisted name all give 0, the same as an empty method, so the tag cannot
                // tell these cases apart.
                switch (dimensionChannel.ContrastMethod)
                {
                    case "Fluorescence": imageContrast = 0; break;
                    case "Other": imageContrast = 0; break;
                    case "Phase": imageContrast = 10; break;
                    case "DIC": imageContrast = 13; break;
                    case "Brightfield": imageContrast = 1; break;
                    case "Darkfield": imageContrast = 2; break;
                    case "PolarizedLight": imageContrast = 0; break;
                    default: imageContrast = 0; break;
                }

                SetTagValue(zviTags, ZviTagIds.CondenserContrast, imageContrast);
            }
        }
    }

    /// <summary>
    /// Sets the ZVI tag value for specified tag ID.
    /// </summary>
    /// <param name="zviTags">ZVI tag collection.</param>
    /// <param name="zviTagId">ZVI tag id to set value for.</param>
    /// <param name="value">Value to set for ZVI tag id.</param>
    public static void SetTagValue(ZviTagCollection zviTags, ZviTagIds zviTagId, object value)
    {
        // When the ID is present, the existing tag is updated in place; otherwise a new tag is
        // appended. These calls therefore never add a second tag for an ID that is already there,
        // and a later call replaces the earlier value. The value is stored as the object it was
        // given, so its type follows the caller's argument, such as int, double or string.
        if (zviTags.Contains(zviTagId))
        {
            zviTags[zviTagId].Value = value;
        }
        else
        {
            zviTags.Add(new ZviTag(zviTagId, value));
        }
    }

    static void MapMetadataToTags(ImageMetadataNodeStore node, ZviTagCollection zviTags, bool isfull)
    {
        // A null node writes no tags and leaves the collection unchanged.
        if (node == null)
        {
            return;
        }

        // Document and user tags are written only in full mode. They are copied without any empty
        // or null check, so they always replace earlier values for these IDs.
        if (isfull)
        {
            //Sets document tags
            SetTagValue(zviTags, ZviTagIds.DocumentAuthor, node.Information.Document.Author);
            SetTagValue(zviTags, ZviTagIds.DocumentName, node.Information.Document.Name);
            SetTagValue(zviTags, ZviTagIds.DocumentLastSavedBy, node.Information.Document.UserName);
            SetTagValue(zviTags, ZviTagIds.DocumentTitle, node.Information.Document.Title);
            SetTagValue(zviTags, ZviTagIds.DocumentSubject, node.Information.Document.Description);
            SetTagValue(zviTags, ZviTagIds.DocumentComments, node.Information.Document.Comment);
            SetTagValue(zviTags, ZviTagIds.DocumentKeywords, node.Information.Document.Keywords);

            //Sets user tags
            SetTagValue(zviTags, ZviTagIds.UserId, node.Information.User.Id);
            SetTagValue(zviTags, ZviTagIds.UserName, node.Information.User.LastName);
            SetTagValue(zviTags, ZviTagIds.UserCompany, node.Information.Institution.Name);
            SetTagValue(zviTags, ZviTagIds.UserPhone, node.Information.Institution.Phone);
            SetTagValue(zviTags, ZviTagIds.UserAddress, node.Information.Institution.Address);
            SetTagValue(zviTags, ZviTagIds.UserCity, node.Information.Institution.City);
            SetTagValue(zviTags, ZviTagIds.UserState, node.Information.Institution.Country);
        }

        var hwHelper = new HardwareDataHelper(node);

        //Sets camera image frame eHardwareData
        var acqData = hwHelper.ImageNode.Information.Storage.FindPath("Measurement/BaseValues");
        // Each element found under this storage path is written under the tag ID that ZviTagKeys
        // maps its name to. The element's value is stored unchanged, and no element is filtered
        // out here.
        if (acqData != null)
        {
            var cameraProps = acqData.GetElements(null);
            if (cameraProps != null)
            {
                foreach (var cameraProp in cameraProps)
                {
                    SetTagValue(zviTags, (Zenlelio.Micro.ZviTagIds)ZviTagKeys.Instance.IdFromKey(cameraProp.Name), cameraProp.Value);
                }
            }
        }

        //Sets optical setting tags
        InformationImageMetadata imageInfo = node.Information.Image;
        var hasImageDimensions = imageInfo.HasDimensions;
        // Optical settings come only from the first dimension channel, however many channels the
        // node holds.
        if (hasImageDimensions && imageInfo.Dimensions.HasChannels)
        {
            DimensionChannelMetadata imageDimChannel = imageInfo.Dimensions.Channels[0];

            var exposureTimeStr =
                Zenlelio.Micro.Data.ImageMetadataAccessor.GetFormattedExposureTimeString(imageDimChannel.ExposureTimeString);
            if (!string.IsNullOrEmpty(exposureTimeStr))
            {
                // The formatted time is cut at its first space, keeping only the text before it;
                // for example, "20 ms" becomes "20". The result is stored as a string and is not
                // parsed into a number.
                var unitPos = exposureTimeStr.IndexOf(" ");
                if (unitPos >= 0)
                {
                    exposureTimeStr = exposureTimeStr.Substring(0, unitPos);
                }

                // Cutting leaves an empty string when the text starts with a space, so it is
                // checked again before the write.
                if (!string.IsNullOrEmpty(exposureTimeStr))
                {
                    SetTagValue(zviTags, ZviTagIds.CameraExposureTimeValue, exposureTimeStr);
                }
            }

            // NaN stands for an unset value here and in the checks that follow, and an unset value
            // leaves its tag untouched.
            if (!double.IsNaN(imageDimChannel.DepthOfFocus))
            {
                SetTagValue(zviTags, ZviTagIds.FocusDepth, imageDimChannel.DepthOfFocus);
            }

            if (!double.IsNaN(imageDimChannel.NACondenser))
            {
                SetTagValue(zviTags, ZviTagIds.CondenserNA, imageDimChannel.NACondenser);
            }

            if (!string.IsNullOrEmpty(imageDimChannel.Reflector))
            {
				SetTagValue(zviTags, ZviTagIds.Reflector, imageDimChannel.Reflector);
            }

            if (imageDimChannel.HasDetectorSettings)
            {
                ChannelDetectorSettingsMetadata detectorSettings = imageDimChannel.DetectorSettings;
                if (!string.IsNullOrEmpty(detectorSettings.BinningString))
                {
                    // Only the first comma-separated value is used, so "2,2" gives 2. Text that
                    // does not parse as an integer leaves the binning tag untouched.
                    string[] binnings = detectorSettings.BinningString.Split(',');
                    if (binnings.Length > 0)
                    {
                        //Binning such as "1,1"
                        int frameBinning = 1;
                        bool parseSucceed = int.TryParse(binnings[0], out frameBinning);
                        if (parseSucceed)
                        {
                            SetTagValue(zviTags, ZviTagIds.CameraFrameBinning, frameBinning);
                        }
                    }
                }
            }
        }

        //Sets instrument tags
        InstrumentMetadata instrument = node.Information.Instrument;

        //Camera
        if (instrument.HasDetectors && hasImageDimensions &&
            imageInfo.Dimensions.HasChannels && imageInfo.Dimensions.Channels[0].HasDetectorSettings &&
            imageInfo.Dimensions.Channels[0].DetectorSettings.HasDetectorRef)
        {
            // The camera is found by matching the first channel's detector reference ID against
            // the instrument's detectors. The first match wins, its empty name falls back to the
            // manufacturer model, and no tag is written if nothing matches.
            string cameraId = node.Information.Image.Dimensions.Channels[0].DetectorSettings.DetectorRef.Id;
            foreach (InstrumentDetectorMetadata camera in instrument.Detectors)
            {
                if (camera.Id.Equals(cameraId))
                {
                    string cameraName = camera.Name;
                    if (string.IsNullOrEmpty(cameraName))
                    {
                        cameraName = camera.Manufacturer.Model;
                    }
					SetTagValue(zviTags, ZviTagIds.CameraName, cameraName);
                    break;
                }
            }
        }

        //Microscope
        if (instrument.HasMicroscopes && imageInfo.HasMicroscopeRef)
        {
            // The microscope is found the same way, by the image's microscope reference ID, and
            // only the first match is used.
            foreach (InstrumentMicroscopeMetadata microscope in instrument.Microscopes)
            {
                if (microscope.Id.Equals(imageInfo.MicroscopeRef.Id))
                {
                    string microscopeName = microscope.Name;
                    if (string.IsNullOrEmpty(microscopeName))
                    {
                        microscopeName = microscope.Manufacturer.Model;
                    }
                    SetTagValue(zviTags, ZviTagIds.MicroscopeName, microscopeName);
                    break;
                }
            }
        }

        //Objective
		if (instrument.HasObjectives && imageInfo.HasObjectiveSettings)
		{
			// The lookup is kept apart from the writes so that every objective tag is written only
			// when the referenced ID is found among the instrument's objectives.
			InstrumentObjectiveMetadata objective = null;
            foreach (InstrumentObjectiveMetadata objMeta in instrument.Objectives)
            {
                if (objMeta.Id.Equals(imageInfo.ObjectiveSettings.ObjectiveRef.Id))
                {
                    objective = objMeta;
                    break;
                }
            }
			if (objective != null)
			{
				string objectiveName = objective.Name;
				if (string.IsNullOrEmpty(objectiveName))
				{
					objectiveName = objective.Manufacturer.Model;
				}
				SetTagValue(zviTags, ZviTagIds.Objective, objectiveName);

				if (!double.IsNaN(objective.NominalMagnification))
				{
					SetTagValue(zviTags, ZviTagIds.ObjectiveMagnification, objective.NominalMagnification);
				}

				if (!double.IsNaN(objective.LensNA))
				{
					SetTagValue(zviTags, ZviTagIds.ObjectiveNA, objective.LensNA);
				}

                // The refractive index from the image's objective settings takes precedence. The
                // objective's own immersion index is used only when the settings value is NaN and
                // the objective has one.
                if (imageInfo.HasObjectiveSettings && !double.IsNaN(imageInfo.ObjectiveSettings.RefractiveIndex))
                {
                    SetTagValue(zviTags, ZviTagIds.PSFImageDesignImmersionIndex, imageInfo.ObjectiveSettings.RefractiveIndex);
                }
                else if (objective.HasImmersionRefractiveIndex)
                {
                    SetTagValue(zviTags, ZviTagIds.PSFImageDesignImmersionIndex, objective.ImmersionRefractiveIndex);
                }

				// The immersion type is converted through TagsToMetadataConverter and written only
				// when it is positive, so a result of zero or less leaves the tag alone.
				var immerType = TagsToMetadataConverter.GetObjectiveImmersionType(objective.Immersion);
				if (immerType > 0)
				{
					SetTagValue(zviTags, ZviTagIds.ObjectiveImmersionType, immerType);
				}

				if (!double.IsNaN(objective.WorkingDistance))
				{
					SetTagValue(zviTags, ZviTagIds.ObjectiveWorkingDistance, objective.WorkingDistance);
				}
			}
        }

        //Tube Lens
        if (imageInfo.HasTubeLensReferences)
        {
            // Tube lens references are tried in order, and unset or unresolved ones are skipped.
            // The first lens found in the instrument sets the Optovar tag and ends the loop.
            foreach (InformationImageTubeLensMetadata tubeLensInfo in imageInfo.TubeLensReferences)
            {
                if (tubeLensInfo.HasTubeLensRef)
                {
                    InstrumentTubeLensMetadata tubeLens = instrument.TubeLenses.Find(tubeLensInfo.TubeLensRef.Id);
                    if (tubeLens != null)
                    {
                        string tubeLensName = tubeLens.Name;
                        if (string.IsNullOrEmpty(tubeLensName))
                        {
                            tubeLensName = tubeLens.Manufacturer.Model;
                        }
                        SetTagValue(zviTags, ZviTagIds.Optovar, tubeLensName);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the ZVI tag double value.
    /// </summary>
    /// <param name="zviTags">The ZVI tags.</param>
    /// <param name="zviTagId">The ZVI tag identifier.</param>
    /// <param name="st">The eHardwareData storage.</param>
    /// <param name="elementName">Name of the element.</param>
    static void SetTagDoubleValue(ZviTagCollection zviTags, ZviTagIds zviTagId, Zenlelio.Micro.IXStorage st, string elementName)
    {
        // A value is written only when the storage exists and contains the element. The 0.0 passed
        // in is the default for the read.
        if (st != null && st.HasElement(elementName))
        {
            var dValue = st.GetElementValue(elementName, 0.0);
            SetTagValue(zviTags, zviTagId, dValue);
        }
    }
}
