/*
 * Turns tag collections read from image files into entries of an ImageMetadataStore and into
 * per-subblock metadata. SetImageMetadataFromZviTags walks the document-level tags, drops the ids
 * SkipMainTag lists, sends the rest through MapTagToMetadata and keeps unmapped tags as custom
 * attributes. SetSubBlockAndImageMetadataFromZviTags first copies stage, focus and time values
 * into the ImageSubBlockMetadata, maps a small set of channel tags into a per-channel node, and
 * then calls UpdateDisplaySettingAndDimensionChannelsFromTags to build that channel's dimension
 * and display entries. TryToGetSubBlockMetadataFromRootTags fills subblock gaps from the root
 * tags. Writes go to shared instrument and appliance entries opened by fixed ids, so values from
 * many calls merge into the same objective, microscope, tube lens, detector and appliance entries,
 * while the caller-owned channelIndicesUsed list makes each channel index get set up only once.
 */
using System;
using System.Text;
using System.Windows.Media;
using System.Collections.Generic;
using System.Reflection;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Imaging.Metadata;
using Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind;

namespace Zenlelio.Micro.Metadata
{
  /// <summary>
  /// Holds no mutable state: every method works only on the arguments it gets, so one
  /// ImageMetadataStore can be fed tags from many calls and entries build up in it across those
  /// calls.
  /// </summary>
  public static class TagsToMetadataConverter
  {
    /// <summary>
    /// Fixed ids of the instrument entries written by this class; the Open calls that use them
    /// create the entry on first use and return it afterwards, so objective values from different
    /// tags and different subblocks all land on one objective, one tube lens, one microscope and
    /// one SIM device.
    /// </summary>
    const string INSTRUMENTOBJECTIVEID = "Objective:1";
    const string INSTRUMENTOPTOVARID = "Tubelens:1";
    const string INSTRUMENTMICROSCOPEID = "Microscope:1";
    const string INSTRUMENTSIMDEVICEID = "SIMDevice:1";

    /// <summary>
    /// Set the ImageMetaData from the main tags
    /// </summary>
    /// <param name="zviTags">tags</param>
    /// <param name="imageMetadata">ImageMetadata</param>
    public static void SetImageMetadataFromZviTags(ZviTagCollection zviTags, ImageMetadataStore imageMetadata)
    {
      // Set the attributes from the main tags to the image metadata changed.
      if (zviTags == null) return;

      // The helper is built from the whole store here, whereas the subblock path builds it from a
      // per-channel node and a channel index; MapTagToMetadata writes document, user, institution
      // and storage values through it.
      HardwareDataHelper hardwareDataHelper = new HardwareDataHelper(imageMetadata);
      
      foreach (var zviTag in zviTags)
      {
        // Tags whose Value is null or whose text form is empty are dropped before any other check,
        // so an empty text tag never reaches a setter and never becomes a custom attribute.
        object tagValue = GetTagValue(zviTag);
        if (tagValue == null)
        {
          continue;
        }
        // Skipped ids produce neither a mapped value nor a custom attribute; several of them, such
        // as the display mapping, focus and stage values, are read elsewhere in this class
        // instead.
        var shouldSkip = SkipMainTag((ZviTagIds)zviTag.Id);
        if (shouldSkip) continue;

        // MapTagToMetadata returns true for every id it has a case for, even when that case writes
        // nothing or is held back by a guard, so such tags also stay out of the custom attributes.
        var found = MapTagToMetadata(zviTag, zviTags, hardwareDataHelper, imageMetadata);
        if (found) continue;

        // add it to custom attribute
        string key = zviTag.Key;
        // Keys not starting with a letter get a T_ prefix, e.g. key "3DView" becomes "T_3DView"; a
        // later tag with the same key replaces the earlier value because the indexer assigns.
        if (!char.IsLetter(key[0]))
          key = string.Format("T_{0}", key);
        imageMetadata.CustomAttributes[key] = tagValue.ToString();
      }
    }

    /// <summary>
    /// Get the focus position from tags collection.
    /// </summary>
    /// <param name="zviTags">the tags</param>
    /// <returns>the focus position or NaN</returns>
    public static double GetFocusPositionFromTags(ZviTagCollection zviTags)
    {
      // NaN comes back both when the tag is missing and when it holds NaN, so callers must test
      // with double.IsNaN rather than compare against a number.
      var zPosition = GetTagValue(zviTags, ZviTagIds.FocusPosition, double.NaN);
      return zPosition;
    }

    /// <summary>
    /// Create the SubBlock metadata from tags
    /// </summary>
    /// <param name="zviTags"> the tags</param>
    /// <param name="channelIndex">the channel index for this channel</param>
    /// <param name="subBlockMetadata">The subBlockMetadata to set</param>
    /// <param name="imageMetadata">The imageMetadata for the displaysettings</param>
    /// <param name="pixelType">The pixeltype of the subblock default takes bits/pixel</param>
    /// <param name="validBitsPerPixel">The number of valid bits per PEL default takes bits/Pixel</param>
    /// <param name="channelIndicesUsed"> list of channel inidices already used.</param>
    public static void SetSubBlockAndImageMetadataFromZviTags(ZviTagCollection zviTags,
      int channelIndex,
      ImageSubBlockMetadata subBlockMetadata,
      ImageMetadataStore imageMetadata,
      PixelType pixelType,
      int validBitsPerPixel,
      List<int> channelIndicesUsed)
    {
      // Forwards with no root tags and the JPEG flag off, so exposure, detector and reflector come
      // from the subblock tags only, binning and contrast are not set, and the display mapping
      // tags are applied.
      SetSubBlockAndImageMetadataFromZviTags(zviTags, null, channelIndex, subBlockMetadata, imageMetadata, pixelType, validBitsPerPixel, channelIndicesUsed, false);
    }

    /// <summary>
    ///     Create the SubBlock metadata from tags
    /// </summary>
    /// <param name="zviTags"> the tags</param>
    /// <param name="rootTags">tag collection reference from root entry</param>
    /// <param name="channelIndex">the channel index for this channel</param>
    /// <param name="subBlockMetadata">The subBlockMetadata to set</param>
    /// <param name="imageMetadata">The imageMetadata for the displaysettings</param>
    /// <param name="pixelType">The pixeltype of the subblock default takes bits/pixel</param>
    /// <param name="validBitsPerPixel">The number of valid bits per PEL default takes bits/Pixel</param>
    /// <param name="channelIndicesUsed"> list of channel inidices already used.</param>
    /// <param name="usesJpegCompression">If the using JPEG compression.</param>
    public static void SetSubBlockAndImageMetadataFromZviTags(ZviTagCollection zviTags,
      ZviTagCollection rootTags,
      int channelIndex,
      ImageSubBlockMetadata subBlockMetadata,
      ImageMetadataStore imageMetadata,
      PixelType pixelType,
      int validBitsPerPixel,
      List<int> channelIndicesUsed, bool usesJpegCompression)
    {
      // A null collection returns before the channel update, so no channel entry is created and
      // channelIndicesUsed is left unchanged.
      if (zviTags == null) return;
      // Becomes true once this channel's metadata node is found to exist already; from then on no
      // channel tag of this subblock is mapped for the rest of the loop.
      var isRepresentative = false;
      // Subset that selects only this channel (StartC = channelIndex); it is used both to look up
      // existing nodes and to open a new node for the channel.
      var detected = new SubsetBounds { StartC = channelIndex };
      // Created on the first channel tag only, so a subblock without channel tags never opens a
      // per-channel node.
      HardwareDataHelper hardwareDataHelper = null;
      foreach (var zviTag in zviTags)
      {
        object tagValue = GetTagValue(zviTag);
        if (tagValue == null)
        {
          continue;
        }
        // This switch writes the subblock metadata and does not end the pass: the same tag still
        // goes through the skip and channel checks below.
        switch ((ZviTagIds)zviTag.Id)
        {
          case ZviTagIds.CameraImageAcquisitionTime: // supported old 
            {
              subBlockMetadata.AcquisitionTime = zviTag.DateTimeValue;
              break;
            }
          case ZviTagIds.StageXPosition: // supported old 
            {
              subBlockMetadata.StageXPosition = zviTag.DoubleValue;
              break;
            }
          case ZviTagIds.StageYPosition: // supported old 
            {
              subBlockMetadata.StageYPosition = zviTag.DoubleValue;
              break;
            }
          case ZviTagIds.FocusPosition: // supported old 
            {
              subBlockMetadata.FocusPosition = zviTag.DoubleValue;
              break;
            }
          case ZviTagIds.SEMStageXPosition: // supported old 
            {
              // An SEM X position also marks a shuttle-and-find calibration as SEM, but only when
              // marker tags are present in the same collection; the Y position and working
              // distance do not do this.
              SetMicroscopeType("SEM", zviTags, imageMetadata);
              // SEM stage values are scaled by 10^6 before storage, e.g. 0.5 becomes 500000; the
              // same factor is used for Y, for the working distance and in the root-tag fallback.
              subBlockMetadata.StageXPosition = zviTag.DoubleValue * Math.Pow(10, 6);
              break;
            }
          case ZviTagIds.SEMStageYPosition: // supported old 
            {
              subBlockMetadata.StageYPosition = zviTag.DoubleValue * Math.Pow(10, 6);
              break;
            }
          case ZviTagIds.SEMWorkingDistance: // supported old 
            {
              subBlockMetadata.WorkingDistance = zviTag.DoubleValue * Math.Pow(10, 6);
              break;
            }
          case ZviTagIds.SEMDate: // supported old 
            {
              // SEMTime is taken from the same collection and may be missing; the empty default
              // then goes to the parser together with the date text.
              var semTimeString = GetTagValue(zviTags, ZviTagIds.SEMTime, String.Empty);
              SetAcquisitionTimeFromSEMDate(subBlockMetadata, zviTag.StringValue, semTimeString);
              break;
            }
        }

        if (zviTag.Id == 0x1004C) // is a hardcoded Tag for ZISRAW Exiv2 Tiff compatible metadata.
        {
          // This id goes straight to MapTagToMetadata without the skip and channel checks, and its
          // result never leads to a custom attribute.
          MapTagToMetadata(zviTag, zviTags, hardwareDataHelper, imageMetadata);
        }
        else
        {
          // SkipChannelTag drops everything SkipMainTag drops plus the document and user identity
          // tags, which are not written from subblock tags on this path.
          var shouldSkip = SkipChannelTag((ZviTagIds)zviTag.Id);
          if (shouldSkip) continue;

          ImageMetadataNode imageMetadataNode = null;
          // Only ids listed in IsChannelTag take the channel path; any other tag of a subblock has
          // no further effect after the switch above.
          var isChannelTag = !isRepresentative && IsChannelTag((ZviTagIds)zviTag.Id);
          if (isChannelTag && hardwareDataHelper == null)
          {
            // When the store already holds nodes for this channel, isRepresentative is set and
            // none of this subblock's channel tags are written, so the existing node keeps its
            // values.
            var dimensionNodes = imageMetadata.MetadataNodes.GetSubset(detected) as ImageMetadataNodeCollection;
            if (dimensionNodes != null && dimensionNodes.Count > 0)
            {
              isRepresentative = true;// seems to be a normal CZI not a representative
            }
            else
            {
              
              // Opening the node creates it; from here on the helper writes hardware data into
              // this channel's node for every later channel tag of the loop.
              imageMetadataNode = imageMetadata.MetadataNodes.Open(detected);
              hardwareDataHelper = new HardwareDataHelper(imageMetadataNode, channelIndex);
              
            }
          }

          if (isChannelTag && hardwareDataHelper != null)
          {
            // MapTagToMetadata has no case for several channel ids, such as CameraName, Reflector,
            // CondenserNA and CameraExposureTimeValue, so those come back as not found.
            var found = MapTagToMetadata(zviTag, zviTags, hardwareDataHelper, imageMetadata);
            // imageMetadataNode is declared inside the loop, so it is non-null only on the pass
            // that opened the node; only that tag can be stored as a custom attribute on the
            // channel node.
            if (!found && imageMetadataNode != null)
            {
              // add it to custom attribute
              string key = zviTag.Key;
              if (!char.IsLetter(key[0]))
                key = string.Format("T_{0}", key);
              imageMetadataNode.CustomAttributes[key] = tagValue.ToString();
            }
          }
        }
      }
      // Runs after the loop for every non-null collection, even when no tag matched; the
      // channel-index check inside turns repeat calls for one channel into no-ops.
      UpdateDisplaySettingAndDimensionChannelsFromTags(zviTags, rootTags, channelIndex, imageMetadata.DisplaySetting,
        imageMetadata, pixelType, validBitsPerPixel, channelIndicesUsed, usesJpegCompression);
    }

    /// <summary>
    /// Set missing data from root tags to subblockmetadata.
    /// </summary>
    /// <param name="zviRootTags">the root tags</param>
    /// <param name="zviSubBlockTags">the tags of the subblock</param>
    /// <param name="subBlockMetadata">the subblock metadata to set</param>
    public static void TryToGetSubBlockMetadataFromRootTags(ZviTagCollection zviRootTags,ZviTagCollection zviSubBlockTags, ImageSubBlockMetadata subBlockMetadata)
    {
      // Root tags only fill what the subblock did not provide; with no root tags nothing is
      // changed.
      if (zviRootTags == null)
        return;
      foreach (var zviTag in zviRootTags)
      {
        object tagValue = GetTagValue(zviTag);
        if (tagValue == null)
        {
          continue;
        }
        switch ((ZviTagIds)zviTag.Id)
        {
          // SEM pixel size is recognized but nothing is written for it here.
          case ZviTagIds.SEMPixelSize: 
          {
            break;
          }
          case ZviTagIds.SEMStageXPosition: // supported old
          { 
            // search for a subblock tag 
            if (zviSubBlockTags != null && zviSubBlockTags.Contains(ZviTagIds.SEMStageXPosition)) continue;
            // Reached only when the subblock collection has no X position of its own, since the
            // continue above moves on to the next root tag; scaled by 10^6 as in the subblock
            // path.
            subBlockMetadata.StageXPosition = zviTag.DoubleValue * Math.Pow(10, 6);
            break;
          }
          case ZviTagIds.SEMStageYPosition: // supported old
          {
            // search for a subblock tag 
            if (zviSubBlockTags != null && zviSubBlockTags.Contains(ZviTagIds.SEMStageYPosition)) continue;
            // Same rule as for X: a Y position in the subblock tags wins over the root value.
            subBlockMetadata.StageYPosition = zviTag.DoubleValue * Math.Pow(10, 6);
            break;
          }
          case ZviTagIds.SEMWorkingDistance: // supported old 
          {
            // value in Subblock Wins (if existing at all)
            if (!double.IsNaN(subBlockMetadata.WorkingDistance))continue;

            // The NaN test above treats NaN as no value yet, so this line runs only when the
            // subblock path left the working distance unset.
            subBlockMetadata.WorkingDistance = zviTag.DoubleValue * Math.Pow(10, 6);
            break;
          }
          case ZviTagIds.SEMDate:
          {
            // Unlike the position cases there is no subblock check here: a parsable root date and
            // time always replace AcquisitionTime.
            var semTimeString = GetTagValue(zviRootTags, ZviTagIds.SEMTime, String.Empty);
            SetAcquisitionTimeFromSEMDate(subBlockMetadata, zviTag.StringValue, semTimeString);
            break;
          }
        }
      }
    }
    
    /// <summary>
    /// Get the immersion string from int
    /// </summary>
    /// <param name="type">objective immersion int </param>
    /// <returns>the immersion name or an empty string</returns>
    public static string GetObjectiveImmersion(int type)
    {
      string immersion = null;
      // Codes 1 to 5 map to the names SetImmersionFromZVIImmersionString understands; 0, negative
      // values and anything above 5 give an empty string, which callers treat as unknown.
      switch (type)
      {
        case 1:
          immersion = "Air";
          break;
        case 2:
          immersion = "Oil";
          break;
        case 3:
          immersion = "Water";
          break;
        case 4:
          immersion = "Glycerine";
          break;
        case 5:
          immersion = "Multi";
          break;
        default:
          immersion = string.Empty;
          break;
      }
      return immersion;
    }

    /// <summary>
    /// Get the immersion string from the tag, either from its number or from its immersion name.
    /// </summary>
    /// <param name="zviTag">the immersion tag</param>
    /// <returns>the immersion name or an empty string</returns>
    public static string GetObjectiveImmersionFromTag(ZviTag zviTag)
    {
      // The number is tried first, e.g. Int32Value 2 gives "Oil"; only when that yields nothing is
      // the text checked against ObjectiveImmersionTypes ignoring case, and the text is then
      // returned exactly as stored.
      var immersion = GetObjectiveImmersion(zviTag.Int32Value);
      ObjectiveImmersionTypes immersionType;
      if (string.IsNullOrEmpty(immersion) && Enum.TryParse(zviTag.StringValue, true, out immersionType)) immersion = zviTag.StringValue;
      return immersion;
    }
    /// <summary>
    /// Get the immersion type from string
    /// </summary>
    /// <param name="immersion">string immersion</param>
    /// <returns>the immersion type, 0 if unknown</returns>
    public static int GetObjectiveImmersionType(string immersion)
    {
      if (string.IsNullOrEmpty(immersion))
        return 0;

      // Exact, case-sensitive comparisons that reverse GetObjectiveImmersion, so "Water" gives 3
      // while "water" or any unknown text gives 0.
      int type = 0;
      if (immersion == "Air")
        type =  1;
      else if (immersion == "Oil")
        type =  2;
      else if (immersion == "Oil")
        type =  2;
      else if (immersion == "Water")
        type =  3;
      else if (immersion == "Glycerine")
        type =  4;
      else if (immersion == "Multi")
        type =  5;

      return type;
      
    }

    /// <summary>
    /// Decides which ids the image-level pass ignores; true means the tag produces neither a mapped
    /// value nor a custom attribute.
    /// </summary>
    private static bool SkipMainTag(ZviTagIds id)
    {
      // some Id come from the RCImageContainer Ids but not all of them.
      var shouldSkip = false;
      switch (id)
      {
        case ZviTagIds.ImageDataMappingLow:
        case ZviTagIds.ImageDataMappingHigh:
        case ZviTagIds.ImageDataMappingAutoRange:
        case ZviTagIds.DocumentThumbnail:
        case ZviTagIds.ImageDataMappingGamma:
        case ZviTagIds.ImageRelativeTime1:
        case ZviTagIds.ImageRelativeTime2:
        case ZviTagIds.ImageRelativeTime3:
        case ZviTagIds.ImageRelativeTime4:
        case ZviTagIds.ImageRelativeTime:
        case ZviTagIds.ImageRelFocusPosition1:
        case ZviTagIds.ImageRelFocusPosition2:
        case ZviTagIds.ObjectType:
        case ZviTagIds.ImageWidth:
        case ZviTagIds.ImageHeight:
        case ZviTagIds.ImageCountRaw:
        case ZviTagIds.ImagePixelType:
        case ZviTagIds.Count:
        case ZviTagIds.Size:
        case ZviTagIds.CompressionFactorForSave:
        case ZviTagIds.DocumentSaveFlags:
        case ZviTagIds.DocumentSubType:
        case ZviTagIds.ImageMemoryUsage:
        case ZviTagIds.MultiChannelEnabled:
        case ZviTagIds.MultiChannelColor:
        case ZviTagIds.MultiChannelWeight:
        case ZviTagIds.MultiChannelName:
        case ZviTagIds.MultiChannelType:
        case ZviTagIds.DocumentPath:
        case ZviTagIds.FileLink:
        case ZviTagIds.DocumentType:
        case ZviTagIds.FileMedium:
        case ZviTagIds.FileID:
        case ZviTagIds.DocumentFileName:
        case ZviTagIds.FileDate:
        case ZviTagIds.FileSize:
        case ZviTagIds.Date:
        case ZviTagIds.UserCompanyLogo:
        case ZviTagIds.ImageRelFocusPosition:
        case ZviTagIds.FocusPosition:
        case ZviTagIds.StageXPosition:
        case ZviTagIds.StageYPosition:
        case ZviTagIds.StageCalibrated:
        case ZviTagIds.ImageIndexColumn:
        case ZviTagIds.ImageIndexRow:
        case ZviTagIds.ImageIndexZ:
        case ZviTagIds.ImageIndexC:
        case ZviTagIds.ImageIndexT:
        case ZviTagIds.ImageIndexP:
        case ZviTagIds.ImageIndexA:
        case ZviTagIds.ImageIndexS:
        case ZviTagIds.ImageIndexRaw:
        case ZviTagIds.ImageCountZ:
        case ZviTagIds.ImageCountC:
        case ZviTagIds.ImageCountT:
        case ZviTagIds.ImageCountU:
        case ZviTagIds.ImageCountV:
        case ZviTagIds.ImageOrgCoordinateU:
        case ZviTagIds.ImageOrgCoordinateV:
          {
            shouldSkip = true;
            break;
          }
       default:
        {
          var value = (int)id;
          // The raw ids 22222 to 22224 have no named case in the list above and are caught here by
          // range.
          if (value >= 22222 && value <= 22224)
          {
            // Measurement base time and positions.
            shouldSkip = true;
          }
          break;
        }
      }
      return shouldSkip;
    }
    /// <summary>
    /// Superset of SkipMainTag that the subblock pass uses; the extra ids are checked only when
    /// SkipMainTag has said no.
    /// </summary>
    private static bool SkipChannelTag(ZviTagIds id)
    {
      var shouldSkip = SkipMainTag(id);
      if (shouldSkip) return true;

      switch (id)
      {
        case ZviTagIds.DocumentTitle:
        case ZviTagIds.DocumentAuthor:
        case ZviTagIds.DocumentKeywords:
        case ZviTagIds.DocumentComments:
        case ZviTagIds.DocumentSubject:
        case ZviTagIds.DocumentName:
        case ZviTagIds.UserCompany:
        case ZviTagIds.UserName:
          {
            shouldSkip = true;
            break;
          }
      }
      return shouldSkip;
    }
    /// <summary>
    /// Only these ids make a subblock open a per-channel node; other mappable ids, such as
    /// objective or SEM tags, are never mapped from subblock tags by this path.
    /// </summary>
    private static bool IsChannelTag(ZviTagIds id)
    {
      var isChannelTag = false;
      switch (id)// ZISRAW specific
      {
        case ZviTagIds.ImageZStackSingleRepresentative://1111
        case ZviTagIds.CameraName:
        case ZviTagIds.Reflector:
        case ZviTagIds.CondenserNA:
        case ZviTagIds.CameraExposureTimeValue:
        case ZviTagIds.AuroxCamCutLeft:
        case ZviTagIds.AuroxCamCutTop:
        case ZviTagIds.AuroxCamCutRight:
        case ZviTagIds.AuroxCamCutBottom:
        case ZviTagIds.AuroxCamMean:
        case ZviTagIds.AuroxCamCFactor:
        case ZviTagIds.PSFImagePinholeSize:
          {
            isChannelTag = true;
            break;
          }
      }

      return isChannelTag;
    }
    /// <summary>
    /// Dispatch shared by both public entry points; it returns true for every id with a case,
    /// including cases that write nothing or are held back by a guard, and false only from the
    /// default branch, which callers use to store the tag as a custom attribute.
    /// </summary>
    private static bool MapTagToMetadata(ZviTag zviTag, ZviTagCollection zviTags, HardwareDataHelper hardwareDataHelper, ImageMetadataStore imageMetadata)
    {
      var found = true; // was a tag for mapped to metadata?
      switch (((ZviTagIds)zviTag.Id))
      {
        case ZviTagIds.DocumentName:
          {
            // Document, user, institution and acquisition-time values go through the helper's
            // ImageNode, so these cases need a non-null helper; the image-level pass always passes
            // one.
            hardwareDataHelper.ImageNode.Information.Document.Name = zviTag.StringValue;
            break;
          }
        case ZviTagIds.DocumentAuthor:
          {
            hardwareDataHelper.ImageNode.Information.Document.Author = zviTag.StringValue;
            break;
          }
        case ZviTagIds.DocumentLastSavedBy:
          {
            hardwareDataHelper.ImageNode.Information.Document.UserName = zviTag.StringValue;
            break;
          }
        case ZviTagIds.DocumentTitle:
          {
            hardwareDataHelper.ImageNode.Information.Document.Title = zviTag.StringValue;
            break;
          }
        case ZviTagIds.DocumentSubject:
          {
            hardwareDataHelper.ImageNode.Information.Document.Description = zviTag.StringValue;
            break;
          }
        case ZviTagIds.DocumentComments:
          {
            hardwareDataHelper.ImageNode.Information.Document.Comment = zviTag.StringValue;
            break;
          }
        case ZviTagIds.DocumentKeywords:
          {
            hardwareDataHelper.ImageNode.Information.Document.Keywords = zviTag.StringValue;
            break;
          }
        
        case ZviTagIds.UserId:
          {
            hardwareDataHelper.ImageNode.Information.User.UserName = zviTag.StringValue;
            break;
          }
        case ZviTagIds.UserName:
        case ZviTagIds.SEMUserId:
          {
            hardwareDataHelper.ImageNode.Information.User.DisplayName = zviTag.StringValue;
            break;
          }
            case ZviTagIds.UserCompany:
            {
                hardwareDataHelper.ImageNode.Information.Institution.Name = zviTag.StringValue;
                break;
            }
            case ZviTagIds.UserPhone:
            {
                hardwareDataHelper.ImageNode.Information.Institution.Phone = zviTag.StringValue;
                break;
            }
            case ZviTagIds.UserFax:
            {
                hardwareDataHelper.ImageNode.Information.Institution.Fax = zviTag.StringValue;
                break;
            }
            case ZviTagIds.UserAddress:
            {
                hardwareDataHelper.ImageNode.Information.Institution.Address = zviTag.StringValue;
                break;
            }
            case ZviTagIds.UserCity:
            {
                hardwareDataHelper.ImageNode.Information.Institution.City = zviTag.StringValue;
                break;
            }
            case ZviTagIds.UserState:
            {
                hardwareDataHelper.ImageNode.Information.Institution.Country = zviTag.StringValue;
                break;
            }
            case ZviTagIds.CameraImageAcquisitionTime:
            {
                hardwareDataHelper.ImageNode.Information.Image.AcquisitionDateAndTime = zviTag.DateTimeValue;
                break;
            }
        case ZviTagIds.MicroscopeName:
          {
            // Microscope name and type both write to the shared Microscope:1 entry and point the
            // image's MicroscopeRef at it.
            SetInstrumentMicroscopeName(INSTRUMENTMICROSCOPEID, imageMetadata, zviTag.StringValue);
            break;
          }
        case ZviTagIds.MicroscopeType:
          {
            var microscopeType = zviTag.Int32Value;
            // The inverted list is checked first; a code found in neither list leaves the
            // microscope type unset, yet the tag still counts as mapped.
            var isInverted = IsInvertedMicroscope(microscopeType);
            var isUpright = IsUprightMicroscope(microscopeType);
            if (isInverted)
            {
              SetInstrumentMicroscopeType(INSTRUMENTMICROSCOPEID, imageMetadata, "Inverted");
            }
            else if (isUpright)
            {
              SetInstrumentMicroscopeType(INSTRUMENTMICROSCOPEID, imageMetadata, "Upright");
            }
            break;
          }
        case ZviTagIds.PSFImageDesignImmersionIndex:
          {
             // This writes the objective's ImmersionRefractiveIndex, as immersion names other than
             // Air also do, so whichever of the two tags is processed last decides the stored
             // index.
             SetInstrumentObjectiveDesignImmersionIndex(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.DoubleValue);
            break;
          }
        case ZviTagIds.Objective:
          {
            // The objective text is parsed for immersion, phase ring, magnification and NA;
            // separate magnification or NA tags processed later overwrite the values parsed here.
            SetInstrumentObjectiveInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.StringValue);
            break;
          }
        case ZviTagIds.ObjectiveMagnification:
          {
            // Magnification is written twice: as a Magnification element in the helper's objective
            // storage with no check, and as NominalMagnification of Objective:1 only when positive
            // and not NaN.
            hardwareDataHelper.OpenObjectiveStorage().SetElementValue("Magnification", zviTag.DoubleValue);
            SetInstrumentObjectiveMagnificationInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.DoubleValue);
            break;
          }
        case ZviTagIds.ObjectiveNA:
          {
            SetInstrumentObjectiveNAInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.DoubleValue);
            break;
          }
        case ZviTagIds.ObjectiveImmersionType:
          {
            var immersion = GetObjectiveImmersionFromTag(zviTag);
            // An empty result, from an unknown code and unknown text, leaves the objective
            // untouched.
            if(string.IsNullOrEmpty(immersion)) break;
            SetInstrumentObjectiveImmersionInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, immersion);
            break;
          }
        case ZviTagIds.ObjectiveWorkingDistance:
          {
            SetInstrumentObjectiveWorkingDistanceInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata,zviTag.DoubleValue );
            break;
          }
        case ZviTagIds.CondenserContrast:
        case ZviTagIds.ObjectiveContrastMethod:
          {
            // evaluated in UpdateDisplaySettingAndDimensionChannelsFromTags
            break;
          }
        case ZviTagIds.FocusDepth:
          {
              // Stored as DepthOfField in the helper's eyepiece storage, without any NaN or sign
              // check.
              hardwareDataHelper.OpenEyePieceStorage().SetElementValue("DepthOfField", zviTag.DoubleValue);
            break;
          }
        case ZviTagIds.Optovar:
          {
            SetOptovarMagnificationInMetadata(INSTRUMENTOPTOVARID, imageMetadata, zviTag);
            break;
          }
        case ZviTagIds.ApotomeCamHardwareVersion:
          {
            // ApotomeCam values that belong to a channel are written to channel 0 here, which is
            // created when the image has no channels yet.
            var dimensionChannel = OpenFirstDimensionChannel(imageMetadata);
            SetApoTomeHardwareVersion(zviTag.Int32Value, dimensionChannel,imageMetadata);
            break;
          }
        case ZviTagIds.ApotomeCamPhaseAngles:
          {
            SetApoTomePhaseAngles(zviTag.StringValue, imageMetadata);
            break;
          }
        case ZviTagIds.ApotomeCamCombineMode:
          {
            var dimensionChannel = OpenFirstDimensionChannel(imageMetadata);
            // Combine mode 3 gives "Sectioned"; every other value, 0 included, gives "Widefield".
            dimensionChannel.DetectorSettings.CameraProcessingMode =(zviTag.Int32Value == 3) ? "Sectioned" : "Widefield";
            
            break;
          }
        case ZviTagIds.ApotomeCamEpsilon:
          {
            // Each SIM processing value opens the SIM:1 appliance, which creates its SIM data on
            // first use, so all these values build up in one settings object.
            var simSettings = OpenAppliancesSIMProcessingSettings(imageMetadata);
            simSettings.SABCEpsilon = zviTag.DoubleValue;
            break;
          }
        case ZviTagIds.ApotomeCamDecay:
          {
            var simSettings = OpenAppliancesSIMProcessingSettings(imageMetadata);
            simSettings.SABCDecay = zviTag.DoubleValue;
            break;
          }
        case ZviTagIds.ApotomeCamGratingPeriod:
          {
            var dimensionChannel = OpenFirstDimensionChannel(imageMetadata);
            SetApoTomeGratingPeriod(zviTag.DoubleValue, dimensionChannel);
            
            break;
          }
        case ZviTagIds.ApotomeCamNormalize:
          {
            var simSettings = OpenAppliancesSIMProcessingSettings(imageMetadata);
            // 0 gives "Clip"; any other value gives "Auto".
            simSettings.NormalizeMode = zviTag.Int32Value == 0 ? "Clip" : "Auto";
            break;
          }
        case ZviTagIds.ApotomeCamFilterName:
          {
            var simSettings = OpenAppliancesSIMProcessingSettings(imageMetadata);
            simSettings.FilterName = zviTag.StringValue;
            break;
          }
        case ZviTagIds.ApotomeCamFilterSize:
          {
            var simSettings = OpenAppliancesSIMProcessingSettings(imageMetadata);
            simSettings.FilterSize = zviTag.DoubleValue;
            break;
          }
        case ZviTagIds.ApotomeCamFilterHarmonics:
          {
            // The integer is cast to FourierFilterComponents and stored by its enum text; a value
            // with no matching member name is stored as its digits, which is what Enum.ToString
            // gives.
            var components = (FourierFilterComponents) zviTag.Int32Value;
            var simSettings = OpenAppliancesSIMProcessingSettings(imageMetadata);
            simSettings.FilterHarmonics = components.ToString();
            break;
          }
        case ZviTagIds.ApotomeCamGenericCameraName:
          {
            var dimensionChannel = OpenFirstDimensionChannel(imageMetadata);
            SetDetectorName(zviTag.StringValue, dimensionChannel, imageMetadata);
            break;
          }
        /*BaseTimes And Focus Positions are stored in the storage path Measurement/BaseValues.*/
        case ZviTagIds.ImageBaseFocusPosition1:
        case ZviTagIds.ImageBaseFocusPosition2:
        case ZviTagIds.ImageBaseTime1:
        case ZviTagIds.ImageBaseTime2:
        case ZviTagIds.ImageBaseTime3:
        case ZviTagIds.ImageBaseTime4:
          {
            // Base times and focus positions are stored under Measurement/BaseValues of the
            // helper's storage, keyed by the tag key and holding the raw tag value rather than its
            // text.
            var storage = hardwareDataHelper.ImageNode.Information.Storage.OpenPath("Measurement/BaseValues");
            storage.SetElementValue(zviTag.Key, zviTag.Value);
            break;
          }
        case ZviTagIds.TagCorrMicHolderPosition1:
        case ZviTagIds.TagCorrMicHolderPosition2:
        case ZviTagIds.TagCorrMicHolderPosition3:
          {
            // Each of these tags becomes a calibration marker only when its text has at least
            // three ';'-separated numbers; otherwise nothing is added.
            AddMarkerToShuttleAndFindCalibrationMetadata(zviTag, imageMetadata);
            break;
          }
        case ZviTagIds.TagCorrMicHolderInvertFactors:
          {
            SetShuttleAndFindStageOrientationMetadata(zviTag, imageMetadata);
            break;
          }
        case ZviTagIds.User1:
        case ZviTagIds.User2:
        case ZviTagIds.User3:
          {
            // User1 to User3 are read as markers only when no TagCorrMicHolder tag is in the same
            // collection, so the dedicated tags take precedence; either way these ids count as
            // mapped and never become custom attributes.
            if (!zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition1) && !zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition2)
                 && !zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition3) && !zviTags.Contains(ZviTagIds.TagCorrMicHolderInvertFactors))
            {
              AddMarkerToShuttleAndFindCalibrationMetadata(zviTag, imageMetadata);
            }
            break;
          }
        case ZviTagIds.User4:
          {
            if (!zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition1) && !zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition2)
                 && !zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition3) && !zviTags.Contains(ZviTagIds.TagCorrMicHolderInvertFactors))
            {
              // Same precedence rule as for the markers: User4 supplies the stage orientation only
              // when no TagCorrMicHolder tag is present.
              SetShuttleAndFindStageOrientationMetadata(zviTag, imageMetadata);
            }
            break;
          }
        case ZviTagIds.SEMDate:
          {
              // An SEM date marks a shuttle-and-find calibration, if present, as SEM and sets the
              // image acquisition date from the date and the SEMTime of the same collection.
              SetMicroscopeType("SEM", zviTags, imageMetadata);
              var semDateString = zviTag.StringValue;
              var semTimeString = GetTagValue(zviTags, ZviTagIds.SEMTime, String.Empty);
              MetadataUtility.SetImageAcquisitionDateAndTime(imageMetadata, semDateString, semTimeString);
              break;
          }
        case ZviTagIds.SEMDetector:
          {
            // Going through SetDetectorName means an SEM detector shares its detector entry with
            // any channel whose camera name has the same text.
            var dimensionChannel = OpenFirstDimensionChannel(imageMetadata);
            SetDetectorName(zviTag.StringValue, dimensionChannel, imageMetadata);
            break;
          }
        case ZviTagIds.SEMAcceleratingVoltage:
        case ZviTagIds.SEMMagnification:
        case ZviTagIds.SEMStageZPosition:
        case ZviTagIds.SEMStageTilt:
        case ZviTagIds.SEMStageRotation:
        case ZviTagIds.SEMBrightness:
        case ZviTagIds.SEMContrast:
        case ZviTagIds.SEMCollectorBias:
        case ZviTagIds.SEMSampleId:
        case ZviTagIds.SEMPhotoNumber:
        case ZviTagIds.SEMChamberPressure:
        case ZviTagIds.SEMSystemVacuum:
        case ZviTagIds.SEMSpecimenCurrent:
        case ZviTagIds.SEMScanSpeed:
        case ZviTagIds.SEMNoiseReductionMode:
        case ZviTagIds.SEMNoiseReduction:
        case ZviTagIds.SEMStigmationX:
        case ZviTagIds.SEMStigmationY:
        {
          // These ids become properties of the SEM parameters object by reflection;
          // SetSEMParameter derives the property name from the enum name.
          SetSEMParameter(zviTag, imageMetadata);
          break;
        }
        case ZviTagIds.SEMType:
        case ZviTagIds.SEMProbeCurrent:
        case ZviTagIds.SEMFilamentType:
        case ZviTagIds.SEMFilamentCurrent:
        case ZviTagIds.SEMOptiBeamMode:
        case ZviTagIds.SEMApertureSelection:
        case ZviTagIds.SEMVPAperture:
        case ZviTagIds.SEMAirWaterMode:
        case ZviTagIds.SEMStageTemperature:
        case ZviTagIds.SEMBeamCurrent:
        case ZviTagIds.SEMExtractorVoltage:
        case ZviTagIds.SEMExtractionCurrent:
        case ZviTagIds.SEMApertureNumber:
        case ZviTagIds.SEMHighCurrentMode:
        case ZviTagIds.SEMFIBVoltage:
        case ZviTagIds.SEMFIBMode:
        case ZviTagIds.SEMFIBProbeCurrent:
        case ZviTagIds.SEMFIBAperture:
        case ZviTagIds.SEMFIBGISChannel:
        {
          // Same reflection rule as above, but applied to the System sub-object of the SEM
          // parameters.
          SetSEMSystemParameter(zviTag, imageMetadata);
          break;
        }
        default:
          // Only ids without a case get here, and only these come back as not found.
          found = false;
          break;
      }
      return found;
    }

    /// <summary>
    /// Acts as a filter: the raw Value is returned, not its text, but only when Value is set and
    /// StringValue is non-empty; when either check fails the result is null.
    /// </summary>
    private static object GetTagValue(ZviTag zviTag)
    {
      object tagValue = zviTag.Value;
      if (tagValue == null)
      {
        return null;
      }
      var tagString = zviTag.StringValue;
      if (String.IsNullOrEmpty(tagString))
      {
        return null;
      }
      return tagValue;
    }

    /// <summary>
    /// Returns defaultValue when the id is absent or its double is NaN; e.g. a missing
    /// ImageDataMappingHigh yields the 1 the caller passes in.
    /// </summary>
    private static double GetTagValue(ZviTagCollection zviTags, ZviTagIds zviTagId, double defaultValue)
    {
      double result = defaultValue;
      if (zviTags.Contains(zviTagId))
      {
        double value = zviTags[zviTagId].DoubleValue;
        if (!double.IsNaN(value))
        {
          result = value;
        }
      }
      return result;
    }

    /// <summary>
    /// There is no validity check: a present tag always wins, so callers that pass -1 as the
    /// default still get whatever Int32Value gives for a present tag.
    /// </summary>
    private static int GetTagValue(ZviTagCollection zviTags, ZviTagIds zviTagId, int defaultValue)
    {
      int result = defaultValue;
      if (zviTags.Contains(zviTagId))
      {
        result = zviTags[zviTagId].Int32Value;
      }
      return result;
    }

    /// <summary>
    /// A present tag with empty text counts as absent, which lets callers chain fallbacks such as
    /// CameraName followed by SEMDetector.
    /// </summary>
    private static string GetTagValue(ZviTagCollection zviTags, ZviTagIds zviTagId, string defaultValue)
    {
      string result = defaultValue;
      if (zviTags.Contains(zviTagId))
      {
        var val = zviTags[zviTagId].StringValue;
        if (!string.IsNullOrEmpty(val))
        {
          result = val;
        }
      }
      return result;
    }

    private static bool IsUprightMicroscope(int type)
    {
      // The listed codes count as upright stands; MapTagToMetadata checks the inverted list first,
      // so a code should not appear in both lists.
      bool isUpright;
      switch (type)
      {
        case 1: // Axioplan
        case 3: // Axiotron
        case 4: // Axioskop
        case 6: // Axiovert25
        case 52: // AxioSKOP2Mot
        case 54: // AxioSKOP2
        case 56: // AxioplanII
        case 57: // AxioScopA1
        case 58: // AxioImager
        case 65: // AxioZoom25
        case 73: // Axio
        case 75: // AxioCam25
        case 78: // Smartzoom5
        case 80: // SmartproA5
          {
            isUpright = true;
            break;
          }
        default:
          {
            isUpright = false;
            break;
          }
      }
      return isUpright;
    }

    private static bool IsInvertedMicroscope(int type)
    {
      // Codes listed here give the "Inverted" microscope type; all other codes fall through to the
      // upright check.
      bool isInverted;
      switch (type)
      {
        case 2: // Axiovert
        case 5: // Axiotron2
        case 55: // Axiovert25
        case 51: // Axioves
        case 64: // CellObserver
          {
            isInverted = true;
            break;
          }
        default:
          {
            isInverted = false;
            break;
          }
      }
      return isInverted;
    }

    /// <summary>
    /// Get the value of the pupilgeometry to set in metadata
    /// </summary>
    /// <param name="phaseRingIndex"> Index of the phase ring (stored index in PupilGeometry)</param>
    /// <returns> P{x} if cenitic index is 0 or 1-n else Circular</returns>
    private static string GetPupilGeometryFromPhaseRing(string phaseRingIndex)
    {
      // Maps the index strings that GetPhaseRingFromObjectiveString produces: "0" gives
      // PhaseRing0, "3" PhaseRing1, "4" PhaseRing2, "5" PhaseRing3, and anything else, including
      // "1", null or empty, gives Circular.
      if (string.IsNullOrEmpty(phaseRingIndex))
        return "Circular";
      switch (phaseRingIndex)
      {
        case "3":
          return "PhaseRing1";
        case "4":
          return "PhaseRing2";
        case "5":
          return "PhaseRing3";
        case "0":
          return "PhaseRing0";
        default:
          return "Circular";
      }
    }

    /// <summary>
    /// Get index of the phase ring out of the objectvie string
    /// </summary>
    /// <param name="objectiveString">the objective string</param>
    /// <returns>the phase ring index, null for an empty or unparsable string</returns>
    private static string GetPhaseRingFromObjectiveString(string objectiveString)
    {
      // find phase in object name
      string result = null;
      // Parsing starts at the first digit, assumed to begin the magnification; an empty string or
      // one without any digit yields null.
      if (string.IsNullOrEmpty(objectiveString))
        return result;
      // Axioimage "PLAN APO  20x / 0.75 PH2  160/018  f=420 Oil"
      int position = objectiveString.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
      if (position < 0)
        return result;
      
      string objString = objectiveString.Substring(position);
      // Skips past the x, the next character and the first space; with "PLAN APO  20x / 0.75 PH2
      // 160/018  f=420 Oil" this leaves "0.75 PH2  160/018  F=420 OIL" after uppercasing.
      position = objString.IndexOfAny(new char[] { 'x', 'X' });
      if (position >= 0 && objString.Length > position + 2)
      {
        objString = objString.Substring(position + 2);
        position = objString.IndexOf(' ');
        if (position >= 0)
        {
          objString = objString.Substring(position + 1);
          objString = objString.ToUpperInvariant();
          // Text that itself starts with P is kept whole; otherwise the first "PH" after position
          // 0 starts the result, so the example becomes "PH2  160/018  F=420 OIL".
          if (objString.Length > 0 && objString[0] == 'P')
          {
            result = objString;
          }
          else
          {
            position = objString.IndexOf("PH");
            if (position > 0)
              result = objString.Substring(position);
          }
        }
      }
      // No phase marker gives "1", which the pupil geometry lookup turns into Circular; PH1, PH2,
      // PH3 and PH0, with or without a space, give "3", "4", "5" and "0", so the example yields
      // "4".
      if (string.IsNullOrEmpty(result))
        result = "1";
      else
      {
        if ((result.IndexOf("PH1") == 0) || (result.IndexOf("PH 1") == 0))
          result = "3";
        else if((result.IndexOf("PH2") == 0) || (result.IndexOf("PH 2") == 0))
          result = "4";
        else if((result.IndexOf("PH3") == 0) || (result.IndexOf("PH 3") == 0))
          result = "5";
        else if ((result.IndexOf("PH0") == 0) || (result.IndexOf("PH 0") == 0))
          result = "0";
        else
          result = "1";
      }
      return result;
    }

    /// <summary>
    /// Get the of the objective string if existing.
    /// </summary>
    /// <param name="objectiveString">the string to parse</param>
    /// <returns>normed immersion</returns>
    private static string GetObjectiveImmersionFromObjectiveString(string objectiveString)
    {
      // Reads only the token right after the NA: for "Plan 10x / 0.30 W" the text after the x and
      // first space is "0.30 W", the leading number is dropped and "W" becomes "Water".
      var immersionString = string.Empty;
      if (string.IsNullOrEmpty(objectiveString)) 
        return immersionString;
      // Axioimage "PLAN APO  20x / 0.75 PH2  160/018  f=420 Oil"
      int position = objectiveString.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
      if (position < 0)
        return immersionString;

      string objString = objectiveString.Substring(position);
      position = objString.IndexOfAny(new char[] { 'x', 'X' });
      if (position >= 0 && objString.Length > position + 2)
      {
        objString = objString.Substring(position + 2);
        position = objString.IndexOf(' ');
        if (position >= 0)
        {
          objString = objString.Substring(position + 1);
          // A token starting with an uppercase P, such as a phase marker, is not read as immersion
          // and leaves the result empty.
          if(objString.Length > 0 && objString[0] != 'P' )
          {
            immersionString = objString;
            position = objString.IndexOf(' ');
            // When the first token starts with a digit, as an NA does, the next token is used
            // instead, with leading spaces trimmed.
            if (position > 0 && char.IsDigit(objString[0]))
            {
              objString = objString.Substring(position + 1).TrimStart();
              immersionString = objString;
            }
          }
        }
      }

      // Only prefixes are compared, after uppercasing, so "W" and "water" both give Water; text
      // matching none of the prefixes becomes empty, which callers treat as no immersion.
      immersionString = immersionString.ToUpperInvariant();
      if (immersionString.StartsWith("OIL")) immersionString = "Oil";
      else if (immersionString.StartsWith("W")) immersionString = "Water";
      else if (immersionString.StartsWith("GLYC")) immersionString = "Glycerine";
      else if (immersionString.StartsWith("IMM")) immersionString = "Multi";
      else if (immersionString.StartsWith("KORR")) immersionString = "Korr"; //as it is set in SetImmersionFromZVIImmersionString
      else immersionString = string.Empty;

      return immersionString;
    }
    /// <summary>
    /// Get magnification and Aperture from string if existing (formatted different between ZVI and CZI Tags)
    /// </summary>
    /// <param name="objectiveString">the string to parse e.g. "PLAN APO  20x / 0.75 PH2  160/018  f=420 Oil"</param>
    /// <param name="magnification">the magnification value</param>
    /// <param name="aperture"> the aperture value</param>
    private static void GetMagnificationAndApertureFromObjectiveString(string objectiveString, out string magnification, out string aperture)
    {
      // Both outputs stay null unless found. For "Plan 20x/0.75 Ph2" magnification is "20" and
      // aperture "0.75"; two characters are skipped after the x, so with "20x / 0.75" the aperture
      // comes out as "/", which the caller's number parse then rejects.
      magnification = null;
      aperture = null;
      if (string.IsNullOrEmpty(objectiveString))
        return;
      // typical "Plan Neofluar x10/0.30"
      int position = objectiveString.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
      if (position == -1)
        return;
      string objString = objectiveString.Substring(position);
      position = objString.IndexOfAny(new char[] { 'x', 'X' });
      // Without an x after the first digit nothing is returned, even though digits were found.
      if (position >= 0)
      {
        magnification = objString.Substring(0, position);
        // get aperture, possibly following the "/" sign
        if (objString.Length > position + 2)
        {
          objString = objString.Substring(position + 2);
          position = objString.IndexOf(' ');
          if (position < 0)
          {
            aperture = objString;
          }
          else
          {
            aperture = objString.Substring(0, position);
          }
        }
      }
    }
  
    /// <summary>
    /// Set the properties in metadata from the objective
    /// expects the objective tag in this format:
    /// Axioimage "PLAN APO  20x / 0.75 PH2  160/018  f=420 Oil"
    /// </summary>
    /// <param name="objectiveID"> the objective ID in metadata</param>
    /// <param name="imageMetadata">the imageMetadata object</param>
    /// <param name="zviObjective">the objective tag string</param>
    private static void SetInstrumentObjectiveInMetadata(string objectiveID, ImageMetadataStore imageMetadata, string zviObjective)
    {
      // Opens the shared objective and fills it from the text; numbers are written only when they
      // parse with the invariant culture and are positive, and Name always receives the full text.
      var objective = imageMetadata.Information.Instrument.Objectives.Open(objectiveID); // create it if it does not exist.
      var immersionMedium = GetObjectiveImmersionFromObjectiveString(zviObjective);
      // An empty or unknown immersion leaves the objective's immersion and refractive index as
      // they were.
      SetImmersionFromZVIImmersionString(objective, immersionMedium);

      var phaseRing = GetPhaseRingFromObjectiveString(zviObjective);
      // PupilGeometry is always written here, falling back to Circular when the text has no phase
      // marker.
      objective.PupilGeometry = GetPupilGeometryFromPhaseRing(phaseRing);
      
      string objectiveMagnification;
      string objectiveAperture;
      GetMagnificationAndApertureFromObjectiveString(zviObjective, out objectiveMagnification, out objectiveAperture);
      double magnification;
      if (!string.IsNullOrEmpty(objectiveMagnification) && double.TryParse(objectiveMagnification, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out magnification))
      {
        if(magnification>0)
          objective.NominalMagnification = magnification;
      }
      double objectiveNA;
      if (!string.IsNullOrEmpty(objectiveAperture) && double.TryParse(objectiveAperture, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out objectiveNA))
      {
        if(objectiveNA >0)
          objective.LensNA = objectiveNA;
      }
      objective.Name = zviObjective;
      // set the reference.
      SetObjectiveReference(imageMetadata, objective.Id);
    }
    /// <summary>
    /// Points the image's objective settings at the given objective; every objective setter in this
    /// class calls it, so the image references Objective:1 as soon as anything is written to it.
    /// </summary>
    private static void SetObjectiveReference(ImageMetadataStore imageMetadata, string objectiveID)
    {
      var imageObjectiveSettingsMetadata = imageMetadata.Information.Image.ObjectiveSettings;
      imageObjectiveSettingsMetadata.ObjectiveRef.Id = objectiveID;
    }
    /// <summary>
    /// Set the property in metadata from the objective
    /// </summary>
    /// <param name="objectiveID"> the objective ID in metadata</param>
    /// <param name="imageMetadata">the imageMetadata object</param>
    /// <param name="objectiveNA">the NA value</param>
    private static void SetInstrumentObjectiveNAInMetadata(string objectiveID, ImageMetadataStore imageMetadata, double objectiveNA)
    {
      // NaN, zero and negative values are ignored, so an NA tag read as NaN because it is missing
      // changes nothing and sets no reference.
      if (!double.IsNaN(objectiveNA) && objectiveNA > 0)
      {
        var objective = imageMetadata.Information.Instrument.Objectives.Open(objectiveID); // create it if it does not exist.
        objective.LensNA = objectiveNA;
        // set the reference.
        SetObjectiveReference(imageMetadata, objective.Id);
      }
    }

    /// <summary>
    /// Set the magnification in metadata from the objective
    /// </summary>
    /// <param name="objectiveID"> the objective ID in metadata</param>
    /// <param name="imageMetadata">the imageMetadata object</param>
    /// <param name="magnification">the magnification value</param>
    private static void SetInstrumentObjectiveMagnificationInMetadata(string objectiveID, ImageMetadataStore imageMetadata, double magnification)
    {
      // Same guard as the NA setter; e.g. a magnification of 0 leaves NominalMagnification as it
      // was.
      if (!double.IsNaN(magnification) && magnification > 0)
      {
        var objective = imageMetadata.Information.Instrument.Objectives.Open(objectiveID); // create it if it does not exist.
        objective.NominalMagnification = magnification;
        // set the reference.
        SetObjectiveReference(imageMetadata, objective.Id);
      }
    }

    /// <summary>
    /// Set the immersion in metadata from the objective
    /// </summary>
    /// <param name="objectiveID"> the objective ID in metadata</param>
    /// <param name="imageMetadata">the imageMetadata object</param>
    /// <param name="immersion">the immersion value</param>
    private static void SetInstrumentObjectiveImmersionInMetadata(string objectiveID, ImageMetadataStore imageMetadata, string immersion)
    {
      // Whitespace-only text is ignored; an unknown name still opens the objective and sets the
      // reference, but SetImmersionFromZVIImmersionString writes nothing for it.
      if (!string.IsNullOrWhiteSpace(immersion))
      {
        var objective = imageMetadata.Information.Instrument.Objectives.Open(objectiveID); // create it if it does not exist.
        SetImmersionFromZVIImmersionString(objective, immersion);
        // set the reference.
        SetObjectiveReference(imageMetadata, objective.Id);
      }
    }

    /// <summary>
    /// Set the DesignRefractiveIndex (Tag = PSFImageDesignImmersionIndex)
    /// in metadata for the objective
    /// </summary>
    /// <param name="objectiveID"> the objective ID in metadata</param>
    /// <param name="imageMetadata">the imageMetadata object</param>
    /// <param name="refractiveIndex">the refractiveIndex value</param>
    private static void SetInstrumentObjectiveDesignImmersionIndex(string objectiveID, ImageMetadataStore imageMetadata, double refractiveIndex)
    {
      // NaN, zero and negative indices are ignored; a valid one is written directly, without a
      // matching immersion name.
      if (!double.IsNaN(refractiveIndex) && refractiveIndex > 0)
      {
        var objective = imageMetadata.Information.Instrument.Objectives.Open(objectiveID); // create it if it does not exist.
        objective.ImmersionRefractiveIndex = refractiveIndex;
        // set the reference.
        SetObjectiveReference(imageMetadata, objective.Id);
      }
    }

    /// <summary>
    /// Set the working distance
    /// </summary>
    /// <param name="objectiveID"> the objective ID in metadata</param>
    /// <param name="imageMetadata">the imageMetadata object</param>
    /// <param name="workingDistance">the working distance</param>
    private static void SetInstrumentObjectiveWorkingDistanceInMetadata(string objectiveID, ImageMetadataStore imageMetadata, double workingDistance)
    {
      // Same positive, non-NaN guard as the other numeric objective setters.
      if (!double.IsNaN(workingDistance) && workingDistance > 0)
      {
        var objective = imageMetadata.Information.Instrument.Objectives.Open(objectiveID); // create it if it does not exist.
        objective.WorkingDistance = workingDistance;
        // set the reference.
        SetObjectiveReference(imageMetadata, objective.Id);
      }
    }
    
    private static void SetInstrumentObjectivePupilGeometryInMetadata(string objectiveID, ImageMetadataStore imageMetadata, string phaseRing)
    {
      // Any non-empty phase ring string writes PupilGeometry, so "1", the no-marker result, writes
      // Circular; this setter links the reference before the value, the others after.
      if (!string.IsNullOrEmpty(phaseRing))
      {
        var objective = imageMetadata.Information.Instrument.Objectives.Open(objectiveID); // create it if it does not exist.
        // set the reference.
        SetObjectiveReference(imageMetadata, objective.Id);
        objective.PupilGeometry = GetPupilGeometryFromPhaseRing(phaseRing);
      }
    }

    /// <summary>
    /// Set information for the optovar
    /// </summary>
    /// <param name="optovarTubelensID"> the optovar/tubelens ID in metadata</param>
    /// <param name="imageMetadata">the imageMetadata object</param>
    /// <param name="zviTag">the magnification/optovar value</param>
    private static void SetOptovarMagnificationInMetadata(string optovarTubelensID, ImageMetadataStore imageMetadata, ZviTag zviTag)
    {
      // Type and Name are written on every call, Name from the raw tag value's text; Magnification
      // only for positive, non-NaN values.
      var optovarMagnification = zviTag.DoubleValue;
      var tubeLens = imageMetadata.Information.Instrument.TubeLenses.Open(optovarTubelensID); // create it if it does not exist.
      if (!double.IsNaN(optovarMagnification) && optovarMagnification > 0)
      {
        tubeLens.Magnification = optovarMagnification;
      }
      tubeLens.Type = "TubeLens";
      tubeLens.Name = zviTag.Value.ToString();

      var references = imageMetadata.Information.Image.TubeLensReferences;
      // A reference to the tube lens is added to the image on every call.
      references.AddReference(tubeLens.Id);
    }
    private static void SetInstrumentMicroscopeName(string microscopeID, ImageMetadataStore imageMetadata, string microscopeName)
    {
      // Whitespace-only names are ignored and do not create the microscope entry.
      if (!string.IsNullOrWhiteSpace(microscopeName))
      {
        var instrMicroscope = imageMetadata.Information.Instrument.Microscopes.Open(microscopeID); // create it if it does not exist.
        instrMicroscope.Name = microscopeName;
        imageMetadata.Information.Image.MicroscopeRef.Id = instrMicroscope.Id;
      }
    }

    private static void SetInstrumentMicroscopeType(string microscopeID, ImageMetadataStore imageMetadata, string type)
    {
      // Only the two values that MapTagToMetadata produces are accepted; any other text changes
      // nothing.
      if (type == "Upright" || type == "Inverted")
      {
        var instrMicroscope = imageMetadata.Information.Instrument.Microscopes.Open(microscopeID); // create it if it does not exist.
        instrMicroscope.Type = type;
        imageMetadata.Information.Image.MicroscopeRef.Id = instrMicroscope.Id;
      }
    }

    /// <summary>
    /// Set the Immersion name and refractive index
    /// </summary>
    /// <param name="objectiveMetadata">the objective to set</param>
    /// <param name="zviImmersionMedium">the normed immersion name</param>
    private static void SetImmersionFromZVIImmersionString(InstrumentObjectiveMetadata objectiveMetadata,
      string zviImmersionMedium)
    {
      // Sets the immersion name and a fixed refractive index: Oil 1.515, Water 1.334, Glycerine
      // stored as Glycerol with 1.45, Multi and Korr (stored as Other) 1.392; Air sets only the
      // name, and unknown names change nothing.
      if (!string.IsNullOrEmpty(zviImmersionMedium))
      {
        switch (zviImmersionMedium)
        {
          case "Oil": 
          {
            objectiveMetadata.Immersion = "Oil";
            objectiveMetadata.ImmersionRefractiveIndex = 1.515;
            break;
          }

          case "Water": 
          {
            objectiveMetadata.Immersion = "Water";
            objectiveMetadata.ImmersionRefractiveIndex = 1.334;
            break;
          }
          case "Glycerine":
          {
            objectiveMetadata.Immersion = "Glycerol";
            objectiveMetadata.ImmersionRefractiveIndex = 1.45;
            break;
          }
          case "Multi":
          {
            objectiveMetadata.Immersion = "Multi";
            objectiveMetadata.ImmersionRefractiveIndex = 1.392;
            break;
          }
          case "Korr":
          { // not part of ZVI but set during zisraw save
            objectiveMetadata.Immersion = "Other";
            objectiveMetadata.ImmersionRefractiveIndex = 1.392;
            break;
          }

          case "Air":
          {
            objectiveMetadata.Immersion = "Air";

            break;
          }
        }
      }
    }

    /// <summary>
    /// Builds one channel's dimension and display entries from one subblock's tags; root tags serve
    /// as a fallback for exposure, detector and reflector and are the only source for binning and
    /// contrast. The last parameter receives usesJpegCompression from the caller.
    /// </summary>
    private static void UpdateDisplaySettingAndDimensionChannelsFromTags(ZviTagCollection zviTags, ZviTagCollection rootTags, int channelIndex,
      DisplaySetting displaySetting, ImageMetadataStore imageMetadataStore,
      PixelType pixelType, int validBitsPerPixel, List<int> indicesUsed, bool doNotApplyDispaySettings)
    {
      // update channel setting if channel index has not been done yet
      ChannelSetting channelSetting = null;
      DimensionChannelMetadata dimensionChannel = null;

      InformationImageMetadata imageInformation = imageMetadataStore.Information.Image;
      DimensionChannelMetadataCollection dimensionChannels = imageInformation.Dimensions.Channels;

      // The first call per channel index wins: later subblocks of the same channel return here, so
      // their tags never update the channel entries.
      if (indicesUsed.Contains(channelIndex))
      {
        return;
      }
      indicesUsed.Add(channelIndex);

      // dimension channel
      if (channelIndex < dimensionChannels.Count)
      {
        dimensionChannel = dimensionChannels[channelIndex]; // item already there
      }
      else
      {
        // When the collection does not yet reach this index, a new entry is placed with SetAt at
        // the channel's own index rather than appended.
        dimensionChannel = new DimensionChannelMetadata(); // new item
        dimensionChannels.SetAt(channelIndex, dimensionChannel);
      }

      // display channel
      if (channelIndex < displaySetting.Channels.Count)
      {
        channelSetting = displaySetting.Channels[channelIndex]; // item already there
      }
      else
      {
        channelSetting = new ChannelSetting(); // new item
        displaySetting.Channels.SetAt(channelIndex, channelSetting);
      }

      // Both entries get their id from the same channel index, which ties dimension channel n to
      // display channel n.
      dimensionChannel.AssignIdForIndex(channelIndex);
      channelSetting.AssignIdForIndex(channelIndex);

      // Low, High, Gamma are always the same for zisraw ?? maybe someday they want to save 14 channel in zisraw then we need to change this.
      if (!doNotApplyDispaySettings)
      {
        // Defaults are Low 0, High 1 and Gamma 1 when a tag is missing or NaN; for JPEG-compressed
        // data the tags are ignored and these values are forced.
        channelSetting.Low = GetTagValue(zviTags, ZviTagIds.ImageDataMappingLow, 0d);
        channelSetting.High = GetTagValue(zviTags, ZviTagIds.ImageDataMappingHigh, 1d);
        channelSetting.Gamma = GetTagValue(zviTags, ZviTagIds.ImageDataMappingGamma, 1d);
      }
      else
      {
        channelSetting.Low = 0d;
        channelSetting.High = 1d;
        channelSetting.Gamma = 1;
      }

      

      // 0 means not given and is replaced by the bit count of the pixel type before the
      // per-component split.
      if (validBitsPerPixel == 0)
        validBitsPerPixel = PixelHelper.GetBitsPerPixel(pixelType);
      // retrieve the pixel component bits(the data type could be multi-component, for example RGB32: 24bits per pixel, has 3 components, each component is 8 bits)

      // save the original bits pre component
      var validBitsPreComponent = validBitsPerPixel / PixelHelper.GetComponentCount(pixelType);

      // the bits per pixel of the camera, can be overridden with data in file
      var cameraValidBits = GetTagValue(zviTags, ZviTagIds.CameraImageValidBitsPerPixel, validBitsPerPixel);

      // the bits of the camera therotical bits per component
      var cameraValidBitsPreComponent = cameraValidBits / PixelHelper.GetComponentCount(pixelType);

      // flag if the camera bits/Channel should override the file format bits pre channel.
      var doOverrideDataType = cameraValidBitsPreComponent > 0 &&
                               (cameraValidBitsPreComponent < validBitsPreComponent) &&
                               PixelHelper.GetIsInteger(pixelType);

      // Camera bits can only narrow the range: a 3-component integer type with 48 valid bits gives
      // 16 per component, a camera tag of 36 gives 12 and replaces it, while a tag of 60 (20 per
      // component), a tag of 0 or a float type keeps 16.
      if (doOverrideDataType)
      {
        // override the raw file valid bits with camera valid bits
        validBitsPreComponent = cameraValidBitsPreComponent;
      }


      {
        // update the display setting, use camera valid bits per pixel first
        channelSetting.InitializeRange(validBitsPreComponent, pixelType, "");
        // The channel name falls back to the 1-based index, e.g. channel 0 is named "1"; the name
        // also becomes the dye name and, when not blank, the dimension channel's Fluor.
        channelSetting.Name = GetTagValue(zviTags, ZviTagIds.MultiChannelName, (channelIndex + 1).ToString());
        channelSetting.DyeName = channelSetting.Name;
        if (!String.IsNullOrWhiteSpace(channelSetting.DyeName))
        {
          dimensionChannel.Fluor = channelSetting.DyeName;
        }

        double emissionWavelength = GetTagValue(zviTags, ZviTagIds.PSFImageDetectionWavelength, double.NaN);
        double excitationWavelength = GetTagValue(zviTags, ZviTagIds.PSFImageIlluminationWavelength, double.NaN);
        // Fluorescence is set only when both wavelengths are present; a single wavelength alone is
        // ignored.
        if (!double.IsNaN(emissionWavelength) && !double.IsNaN(excitationWavelength))
        {
          channelSetting.IlluminationType = IlluminationType.Fluorescence;
          channelSetting.DyeMaxEmission = emissionWavelength;
          channelSetting.DyeMaxExcitation = excitationWavelength;
          dimensionChannel.EmissionWavelength = emissionWavelength;
          dimensionChannel.ExcitationWavelength = excitationWavelength;
        }

        var condenserNA = GetTagValue( zviTags, ZviTagIds.CondenserNA, double.NaN);
        // A condenser NA marks the channel as transmitted light.
        if (!double.IsNaN(condenserNA))
        {
          dimensionChannel.NACondenser = condenserNA;
          dimensionChannel.IlluminationType = "Transmitted";
        }
        // TagID: "PSFImagePinholeSize" -> pinhole of the Axioscan
        var pinholeSize = GetTagValue(zviTags, ZviTagIds.PSFImagePinholeSize, double.NaN);
        if (!double.IsNaN(pinholeSize))
        {
          dimensionChannel.PinholeSizeAiry = pinholeSize;
          // actually we know AcquisitionMode from migration only if Camera Pinhole size != NaN.
          dimensionChannel.AcquisitionMode =
            DimensionChannelMetadata.AcquisitionModes.LaserScanningConfocalMicroscopy;
        }
        // Confocal mode from the pinhole wins; otherwise WideField is set only when no mode exists
        // yet, so a mode already on a reused channel entry is kept.
        if (!dimensionChannel.HasAcquisitionMode)
        {
          dimensionChannel.AcquisitionMode = DimensionChannelMetadata.AcquisitionModes.WideField;
        }

        dimensionChannel.PixelType = pixelType;
        dimensionChannel.ComponentBitCount = validBitsPreComponent;
        // Image-level bit count and pixel type follow the channel with the most component bits,
        // e.g. channels with 8 and 12 bits leave 12 and the pixel type of the 12-bit channel.
        if (imageInformation.ComponentBitCount < validBitsPreComponent)
        {
          imageInformation.ComponentBitCount = validBitsPreComponent;
          imageInformation.PixelType = pixelType;
        }
        // handling of not multi channel image
        var color = GetTagValue(zviTags, ZviTagIds.MultiChannelColor, 0x00FFFFFF);
        // The int is read as 0x00BBGGRR: low byte red, next green, third blue, so 0x000000FF gives
        // pure red; the default 0x00FFFFFF is white and means single-channel mode, and only a
        // non-default color is copied to the dimension channel and OriginalColor.
        channelSetting.Color = Color.FromRgb((byte)((color & 0x00ff)), (byte)((color & 0x00ff00) >> 8), (byte)((color & 0x00ff0000) >> 16));
        if (color != 0x00FFFFFF)
        {
          dimensionChannel.Color = channelSetting.Color;
          channelSetting.OriginalColor = channelSetting.Color;
        }
        channelSetting.ColorMode = (color == 0x00FFFFFF) ? ChannelColorModes.SingleChannel : ChannelColorModes.Multichannel;
        // Weight defaults to 1 when the tag is missing or NaN.
        channelSetting.Weight = GetTagValue(zviTags, ZviTagIds.MultiChannelWeight, 1.0);
      }
      //exposuretime is a tag from the ZEN 1 (ZVI) Library Render
      var exposureTime = GetTagValue(zviTags, ZviTagIds.CameraExposureTimeValue, double.NaN);
      // The subblock's exposure time is used first; the root value is read only when the subblock
      // has none or NaN.
      if (rootTags != null && double.IsNaN(exposureTime))
      {
        exposureTime = GetTagValue(rootTags, ZviTagIds.CameraExposureTimeValue, double.NaN);
      }
      if (!double.IsNaN(exposureTime))
      {
        // Scaled by 1,000,000 and stored as integer text, e.g. 2.5 becomes "2500000"; a negative
        // value such as -1 makes Convert.ToUInt64 throw an OverflowException.
        ulong exposureTime_ns = Convert.ToUInt64(exposureTime * 1000.0 * 1000.0 + 0.5);
        dimensionChannel.ExposureTimeString = exposureTime_ns.ToString();
      }

      // Set Detector info
      var cameraName = GetDetectorName(zviTags);
      // The detector name is CameraName, else SEMDetector, first from the subblock and then from
      // the root; an empty result leaves the detector reference untouched.
      if (rootTags != null && String.IsNullOrEmpty(cameraName))
      {
        cameraName = GetDetectorName(rootTags);
      }
      SetDetectorName(cameraName, dimensionChannel, imageMetadataStore);

      if (rootTags != null)
      {
          // Binning is read only from the root tags and written as the same value twice, e.g. 2
          // becomes "2,2"; -1 stands for no value.
          if (rootTags.Contains(ZviTagIds.CameraFrameBinning))
          {
              var binning = GetTagValue(rootTags, ZviTagIds.CameraFrameBinning, -1); // binning is always quadratic
              if (binning != -1)
              {
                  dimensionChannel.DetectorSettings.BinningString = binning + "," + binning;
              }
          }

          var contrastMethodFromObjective = GetTagValue(rootTags, ZviTagIds.ObjectiveContrastMethod, -1); // is an int
          var contrastMethodFromCondenser = GetTagValue(rootTags, ZviTagIds.CondenserContrast, -1); // is an int

          // Only the condenser value selects the contrast method; without it no ContrastMethod is
          // written here. Codes map to Brightfield, Darkfield, Phase or DIC, and everything else
          // to Other.
          if (contrastMethodFromCondenser != -1)
          {

              // first is the CondenserContrast then the ObjectiveContrastMethod
              switch (contrastMethodFromCondenser)
              {
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.Unknown:
                      dimensionChannel.ContrastMethod = "Other";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.None:
                      dimensionChannel.ContrastMethod = "Other";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.BrightField:
                      dimensionChannel.ContrastMethod = "Brightfield";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.DarkField:
                      dimensionChannel.ContrastMethod = "Darkfield";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.PhaseContrast:
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.PolarisationContrast:
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.ABSORPTIONCONTRAST:
                      dimensionChannel.ContrastMethod = "Phase";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.DIC:
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.DICI:
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.DICII:
                      dimensionChannel.ContrastMethod = "DIC";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.Fluorescence:
                      dimensionChannel.ContrastMethod = "Other";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.VarioPhaseI:
                      dimensionChannel.ContrastMethod = "Phase";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.VarioPhaseII:
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.VarioPhaseIII:
                      dimensionChannel.ContrastMethod = "Other"; // "Phase" not supported yet  
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.VarioDICI:
                      dimensionChannel.ContrastMethod = "DIC";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.VarioDICII:
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.VarioDICIII:
                      dimensionChannel.ContrastMethod = "DIC";
                      break;
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.FullPhase:
                  case (int) Zenlelio.Micro.Imaging.ContrastMethods.NIMSLIM:
                      dimensionChannel.ContrastMethod = "Other";
                      break;
                  default:
                      dimensionChannel.ContrastMethod = "Other";
                      break;
              }
          }
      }
      var reflector = GetTagValue(zviTags, ZviTagIds.Reflector, string.Empty);
      // Reflector comes from the subblock first, then from the root; it is always written, as an
      // empty string when neither has it.
      if (rootTags != null && string.IsNullOrEmpty(reflector))
      {
        reflector = GetTagValue(rootTags, ZviTagIds.Reflector, string.Empty);
      }
      dimensionChannel.Reflector = reflector;

      // Makes sure Objective:1 exists and is referenced, then fills only the properties it still
      // lacks, so values already set from the document tags are not replaced by subblock tags.
      var imageMetaDataObjective = imageMetadataStore.Information.Instrument.Objectives.Find(INSTRUMENTOBJECTIVEID);

      if (imageMetaDataObjective == null)
      {
        imageMetaDataObjective = imageMetadataStore.Information.Instrument.Objectives.Open(INSTRUMENTOBJECTIVEID); // create it if it does not exist.
        SetObjectiveReference(imageMetadataStore, imageMetaDataObjective.Id);
      }
       
      if (!imageMetaDataObjective.HasLensNA)
      {
        var objectiveNAFromTags = GetTagValue(zviTags, ZviTagIds.ObjectiveNA, double.NaN);
        SetInstrumentObjectiveNAInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, objectiveNAFromTags);
      }

      // Immersion is tried only while no refractive index is set, since a known immersion name
      // writes both values together.
      if(!imageMetaDataObjective.HasImmersionRefractiveIndex && zviTags.Contains(ZviTagIds.ObjectiveImmersionType))
      {
        var immersionFromTag = GetObjectiveImmersionFromTag(zviTags[ZviTagIds.ObjectiveImmersionType]);
        SetInstrumentObjectiveImmersionInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, immersionFromTag);
      }

      if (!imageMetaDataObjective.HasNominalMagnification)
      {
        var magnificationFromTags = GetTagValue(zviTags, ZviTagIds.ObjectiveMagnification, double.NaN);
        SetInstrumentObjectiveMagnificationInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, magnificationFromTags);
      }

      if (!imageMetaDataObjective.HasWorkingDistance)
      {
        var workingDistanceFromTags= GetTagValue(zviTags, ZviTagIds.ObjectiveWorkingDistance, double.NaN);
        SetInstrumentObjectiveWorkingDistanceInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, workingDistanceFromTags);
      }

      // Circular counts as no value here, so objective text with a phase marker can still set a
      // phase ring later.
      if (!imageMetaDataObjective.HasPupilGeometryEnum || imageMetaDataObjective.PupilGeometry == "Circular")
      {
        var objective = GetTagValue(zviTags, ZviTagIds.Objective, string.Empty);
        var phaseRing = GetPhaseRingFromObjectiveString(objective);
        SetInstrumentObjectivePupilGeometryInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, phaseRing);
      }

      // ApoTome Settings do we actually have tags like this in zisraw 
      if (zviTags.Contains(ZviTagIds.ApotomeCamHardwareVersion))
      {
        // Here ApotomeCam values go to this channel, whereas MapTagToMetadata always writes them
        // to channel 0.
        var hardwareVersion = GetTagValue(zviTags, ZviTagIds.ApotomeCamHardwareVersion, 0);
        SetApoTomeHardwareVersion(hardwareVersion, dimensionChannel, imageMetadataStore);
      }

      // Phase angles fill the H dimension only while it has no valid data, so the first subblock
      // that carries them decides the positions.
      if (!imageMetadataStore.Information.Image.Dimensions.H.HasValidData && zviTags.Contains(ZviTagIds.ApotomeCamPhaseAngles))
      {
        var phaseString = GetTagValue(zviTags, ZviTagIds.ApotomeCamPhaseAngles, string.Empty);
        SetApoTomePhaseAngles(phaseString, imageMetadataStore);
      }

      if (zviTags.Contains(ZviTagIds.ApotomeCamCombineMode))
      {
        var combineMode = GetTagValue(zviTags, ZviTagIds.ApotomeCamCombineMode, 0);
        dimensionChannel.DetectorSettings.CameraProcessingMode = (combineMode == 3) ? "Sectioned" : "Widefield";
      }

      if (zviTags.Contains(ZviTagIds.ApotomeCamGratingPeriod))
      {
        var gratingPeriod = GetTagValue(zviTags, ZviTagIds.ApotomeCamGratingPeriod, double.NaN);
        SetApoTomeGratingPeriod(gratingPeriod, dimensionChannel);
      }

      if (zviTags.Contains(ZviTagIds.ApotomeCamGenericCameraName))
      {
        var cameraname = GetTagValue(zviTags, ZviTagIds.ApotomeCamGenericCameraName, string.Empty);
        // The generic camera name runs after the regular detector name, so when present it
        // replaces this channel's detector reference.
        SetDetectorName(cameraname, dimensionChannel, imageMetadataStore);
      }
    }

    private static string GetDetectorName(ZviTagCollection zviTags)
    {
      // CameraName is preferred; SEMDetector is used only when the camera name is absent or empty.
      var cameraName = GetTagValue(zviTags, ZviTagIds.CameraName, String.Empty);
      if (string.IsNullOrEmpty(cameraName))
        cameraName = GetTagValue(zviTags, ZviTagIds.SEMDetector, String.Empty);

      return cameraName;
    }
    private static void SetReferenceInChannelToDetector(DimensionChannelMetadata channelMetadata, InstrumentDetectorMetadata detectorMetadata)
    {
      var detectorSettings = channelMetadata.DetectorSettings;
      detectorSettings.DetectorRef.Id = detectorMetadata.Id;
    }

    /// <summary>
    /// Exact, case-sensitive name match; the first detector with that name is returned, or null
    /// when none has it.
    /// </summary>
    private static InstrumentDetectorMetadata CheckForDetectorWithName(ImageMetadataStore imageMetadataStore, string cameraName)
    {
      var detectors = imageMetadataStore.Information.Instrument.Detectors;
      foreach (var detector in detectors)
      {
        if (detector.Name == cameraName)
        {
          return detector;
        }
      }

      return null;
    }

    /// <summary>
    /// Probes Detector:1, Detector:2 and so on and opens the first id not taken, e.g. with
    /// Detector:1 and Detector:2 present the new entry is Detector:3; the builder is cleared each
    /// round so the ids do not run together.
    /// </summary>
    private static InstrumentDetectorMetadata CreateNewInstrumentDetector(ImageMetadataStore imageMetadataStore)
    {
      var idString = new StringBuilder();
      var i = 1;
      while (true)
      {
        idString.AppendFormat("{0}{1}", "Detector:", i);
        var foundDetector = imageMetadataStore.Information.Instrument.Detectors.Find(idString.ToString());
        if (foundDetector == null)
        {
          return imageMetadataStore.Information.Instrument.Detectors.Open(idString.ToString());
        }
        idString.Clear();
        ++i;
      }
    }

    /// <summary>
    /// Empty names do nothing; a name seen before reuses its detector, so several channels can
    /// point at one detector entry.
    /// </summary>
    private static void SetDetectorName(string cameraName, DimensionChannelMetadata dimensionChannel, ImageMetadataStore imageMetadata)
    {
      if (!string.IsNullOrEmpty(cameraName))
      {
        var detector = CheckForDetectorWithName(imageMetadata, cameraName);
        if (detector == null)
        {
          detector = CreateNewInstrumentDetector(imageMetadata);
        }
        detector.Name = cameraName;
        SetReferenceInChannelToDetector(dimensionChannel, detector);
      }
    }

    /// <summary>
    /// Each of the three Open helpers returns the appliance for its fixed id and creates the data
    /// block on first use, so settings from separate tags build up in one place.
    /// </summary>
    private static SIMProcessingSettingsMetadata OpenAppliancesSIMProcessingSettings(ImageMetadataStore imageMetadata)
    {
      var appliance = imageMetadata.Appliances.Open("SIM:1");
      if (!appliance.Data.HasSIMData)
      {
        appliance.Data.SIMData = new AppliancesSIMMetadata();
      }
      return appliance.Data.SIMData.ProcessingSettings;
    }

    private static ShuttleAndFindCalibrationMetadata OpenAppliancesShuttleAndFindCalibration(ImageMetadataStore imageMetadata)
    {
      var appliance = imageMetadata.Appliances.Open("ShuttleAndFind:1");
      if (!appliance.Data.HasShuttleAndFindData)
      {
        appliance.Data.ShuttleAndFindData = new AppliancesShuttleAndFindMetadata();
      }
      return appliance.Data.ShuttleAndFindData.Calibration;
    }

    private static SEMParametersMetadata OpenAppliancesSEMParameters(ImageMetadataStore imageMetadata)
    {
      var appliance = imageMetadata.Appliances.Open("SEM:1");
      if (!appliance.Data.HasSEMData)
      {
        appliance.Data.SEMData = new AppliancesSEMMetadata();
      }
      return appliance.Data.SEMData.Parameters;
    }
    
    /// <summary>
    /// Value must be text with at least three ';'-separated invariant-culture numbers, e.g.
    /// "10.5;20.25;3" gives X 10.5, Y 20.25 and focus 3; extra fields are ignored, fewer give null,
    /// and a non-numeric field makes double.Parse throw.
    /// </summary>
    private static CalibrationMarkerMetadata CreateMarker(ZviTag zviTag)
    {
      CalibrationMarkerMetadata result = null;
      string markerValues = zviTag.Value as string;
      if (!string.IsNullOrEmpty(markerValues))
      {
        string[] values = markerValues.Split(';');
        if (values.Length >= 3)
        {
          result = new CalibrationMarkerMetadata();
          // The marker id takes the last character of the tag key, so a key ending in 2 gives
          // "Marker:2".
          result.Id = "Marker:" + zviTag.Key.Substring(zviTag.Key.Length - 1);
          result.StageXPosition = double.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture);
          result.StageYPosition = double.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture);
          result.FocusPosition = double.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture);
        }
      }
      return result;
    }

    private static void AddMarkerToShuttleAndFindCalibrationMetadata(ZviTag zviTag, ImageMetadataStore imageMetadata)
    {
      var newMarker = CreateMarker(zviTag);
      if (newMarker != null)
      {
        var calibration = OpenAppliancesShuttleAndFindCalibration(imageMetadata);
        calibration.Markers.Add(newMarker);
      }
    }

    /// <summary>
    /// Needs at least two ';'-separated integers, e.g. "1;-1" gives X 1 and Y -1; extra fields are
    /// ignored and a non-integer field makes int.Parse throw.
    /// </summary>
    private static CalibrationStageOrientationMetadata CreateStageOrientation(string stageOrientationString)
    {
      CalibrationStageOrientationMetadata result = null;
      if (!string.IsNullOrEmpty(stageOrientationString))
      {
        string[] orientationValues = stageOrientationString.Split(';');
        if (orientationValues.Length >= 2)
        {
          result = new CalibrationStageOrientationMetadata();
          result.X = int.Parse(orientationValues[0], System.Globalization.CultureInfo.InvariantCulture);
          result.Y = int.Parse(orientationValues[1], System.Globalization.CultureInfo.InvariantCulture);
        }
      }
      return result;
    }

    private static void SetShuttleAndFindStageOrientationMetadata(ZviTag zviTag, ImageMetadataStore imageMetadata)
    {
      var stageOrientation = CreateStageOrientation(zviTag.Value as string);
      if (stageOrientation != null)
      {
        var calibration = OpenAppliancesShuttleAndFindCalibration(imageMetadata);
        calibration.StageOrientation = stageOrientation;
      }
    }

    private static void SetSEMParameter(ZviTag zviTag, ImageMetadataStore imageMetadata)
    {
      // The property name is the enum name without its first three characters, e.g. SEMBrightness
      // becomes Brightness; the tag text is assigned by reflection, so the property has to accept
      // a string, and a name with no public property is ignored.
      string tagName = ((ZviTagIds)zviTag.Id).ToString().Substring(3);
      var parameters = OpenAppliancesSEMParameters(imageMetadata);
      PropertyInfo property = parameters.GetType().GetProperty(tagName);
      if (property != null)
      {
        property.SetValue(parameters, zviTag.StringValue, null);
      }
    }

    private static void SetMicroscopeType(string microscopeType, ZviTagCollection zviTags, ImageMetadataStore imageMetadata)
    {
      // Acts only when marker tags are in the same collection, and never replaces a microscope
      // type that is already stored.
      if (zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition1) || zviTags.Contains(ZviTagIds.User1))
      {
        var calibration = OpenAppliancesShuttleAndFindCalibration(imageMetadata);
        if (!calibration.HasMicroscopeType)// do not overwrite the holder type its safer to only set it if no value is stored yet. 
        {
          calibration.MicroscopeType = microscopeType;
        }
      }
    }
    
    private static void SetSEMSystemParameter(ZviTag zviTag, ImageMetadataStore imageMetadata)
    {
      // Same name rule as SetSEMParameter, applied to the System object of the SEM parameters.
      string tagName = ((ZviTagIds)zviTag.Id).ToString().Substring(3);
      var systemParameters = OpenAppliancesSEMParameters(imageMetadata).System;
      PropertyInfo property = systemParameters.GetType().GetProperty(tagName);
      if (property != null)
      {
        property.SetValue(systemParameters, zviTag.StringValue, null);
      }
    }

    private static void SetAcquisitionTimeFromSEMDate(ImageSubBlockMetadata subBlockMetadata, string semDate, string semTime)
    {
      var dateTime  = MetadataUtility.GetDateTimeByParsingStrings(semDate, semTime);
      // DateTime.MinValue is read as a failed parse and leaves the subblock's acquisition time
      // unchanged.
      if (dateTime != DateTime.MinValue)
      {
        subBlockMetadata.AcquisitionTime = dateTime;
      }
    }

    private static DimensionChannelMetadata OpenFirstDimensionChannel(ImageMetadataStore imageMetadata)
    {
      // Creates channel 0 only when the image has no channels, and returns channel 0 in either
      // case.
      if (!imageMetadata.Information.Image.Dimensions.HasChannels)
        imageMetadata.Information.Image.Dimensions.Channels.SetAt(0, new DimensionChannelMetadata());

      return imageMetadata.Information.Image.Dimensions.Channels[0];
    }
    
    private static void SetApoTomeGratingPeriod(double gratingPeriod, DimensionChannelMetadata dimensionChannel)
    {
      // NaN is ignored; otherwise the channel's acquisition mode becomes StructuredIllumination,
      // replacing any earlier mode such as WideField.
      if (!double.IsNaN(gratingPeriod))
      {
        dimensionChannel.SIMSettings.GratingPeriod = gratingPeriod;
        dimensionChannel.AcquisitionMode = DimensionChannelMetadata.AcquisitionModes.StructuredIllumination;
      }
    }

    private static void SetApoTomeHardwareVersion(int versionNumber, DimensionChannelMetadata dimensionChannel, ImageMetadataStore imageMetadata)
    {
      // 0 means no version; otherwise e.g. 2 gives "AT2" on the shared SIM device, and the
      // channel's SIM settings reference that device by its fixed id.
      if (versionNumber != 0)
      {
        var device = imageMetadata.Information.Instrument.SIMDevices.Open(INSTRUMENTSIMDEVICEID);
        device.HardwareVersion = "AT" + versionNumber.ToString();
        dimensionChannel.SIMSettings.SIMDeviceRef.Id = INSTRUMENTSIMDEVICEID;
      }
    }

    private static void SetApoTomePhaseAngles(string phaseString, ImageMetadataStore imageMetadata)
    {
      if (!string.IsNullOrEmpty(phaseString))
      {
        phaseString = phaseString.Trim();  // remove trailing whitespace, to avoid creation of zero entry
        // Split on single spaces, so two spaces in a row give an empty entry, which makes the
        // parse throw. Parsing uses the invariant culture.
        string[] stringValues = phaseString.Split(' ');
        int size = stringValues.Length;
        double[] values = new double[size];
        for (int i = 0; i < size; ++i)
        {
          values[i] = Double.Parse(stringValues[i], System.Globalization.CultureInfo.InvariantCulture);
        }
        // For example "0 120 240" gives the values 0, 120 and 240, which are handed to SetValues
        // on the H dimension positions.
        imageMetadata.Information.Image.Dimensions.H.Positions.List.SetValues(values);
      }
    }
    
  }
}
