using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.View;

/// <summary>
/// This is an ordered set of per-channel display settings, where position corresponds to channel
/// index. It is persisted as a sequence of Channel elements.
/// </summary>
public class ChannelSettingCollection : FreezableBindableObjectCollection<ChannelSetting>, IXPersistable {

    #region Properties

    /// <summary>
    /// This returns the first channel whose name matches, or null if none does.
    /// </summary>
    public ChannelSetting? this[string channelName] {
        get {
            foreach (ChannelSetting channel in this) {
                if (channel.Name == channelName)
                    return channel;
            }
            return null;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// This returns -1 when no channel has the name. Otherwise it returns the position of the first
    /// match.
    /// </summary>
    public int IndexOf(string channelName) {
        ChannelSetting? channelSetting = this[channelName];
        if (channelSetting == null)
            return -1;
        return IndexOf(channelSetting);
    }

    /// <summary>
    /// This returns the existing channel with the id or appends a new one, so a call never returns
    /// null and may grow the collection.
    /// </summary>
    public ChannelSetting OpenById(string id) {
        foreach (ChannelSetting channel in this) {
            if (channel.Id == id) {
                return channel;
            }
        }
        ChannelSetting channelSetting = new ChannelSetting();
        channelSetting.Id = id;
        Add(channelSetting);
        return channelSetting;
    }

    public ChannelSetting? FindById(string id) {
        foreach (ChannelSetting channel in this) {
            if (channel.Id == id) {
                return channel;
            }
        }
        return null;
    }

    public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds? bounds) {
        if (imageContainer == null)
            throw new ArgumentNullException(nameof(imageContainer));

        if (bounds == null)
            bounds = imageContainer.Bounds;

        // Settings cover every channel from 0 to the end of the subset, not just the subset, so
        // list positions match absolute channel indices. For example, StartC 2 and SizeC 3 give 5
        // entries.
        int channelCount = bounds.SizeC + bounds.StartC;

        for (int c = 0; c < channelCount; c++) {
            ChannelSetting? channelSetting;
            // Only missing trailing entries are created. Existing entries keep their settings and
            // only have empty ids, names and dye names filled in.
            if (c >= Count) {
                channelSetting = CreateChannelSetting(imageContainer, bounds, c);
                Add(channelSetting);
            } else {
                channelSetting = this[c];
            }

            if (string.IsNullOrEmpty(channelSetting.Id)) {
                channelSetting.AssignIdForIndex(c);
            }

            if (string.IsNullOrEmpty(channelSetting.Name)) {
                channelSetting.AssignDefaultNameForIndex(c);
            }

            if (string.IsNullOrEmpty(channelSetting.DyeName)) {
                channelSetting.DyeName = "Dye" + (c + 1).ToString();
            }
        }

        // These channels got their range from the metadata, so the pixel-type pass below skips
        // them and does not overwrite that range.
        List<ChannelSetting> synchronizedFromMetadata = new List<ChannelSetting>();
        InformationImageMetadata imageMetadata = imageContainer.Metadata.Information.Image;
        if (imageMetadata.HasDimensions && imageMetadata.Dimensions.HasChannels) {
            DimensionChannelMetadataCollection channelsMetadata = imageMetadata.Dimensions.Channels;

            foreach (ChannelSetting channelSetting in this) {
                DimensionChannelMetadata? dimensionChannelMetadata = channelsMetadata.Find(channelSetting.Id);

                channelSetting.DimensionChannel = dimensionChannelMetadata;

                // If we can't find a dimension for the given setting we don't need to synchronize it from the metadata.
                if (dimensionChannelMetadata == null)
                    continue;

                bool detectorFound = false;

                if (dimensionChannelMetadata.HasDetectorSettings &&
                    imageContainer.Metadata.Information.HasInstrument) {
                    InstrumentDetectorMetadata? detector = dimensionChannelMetadata.DetectorSettings
                        .GetDetector(imageContainer.Metadata.Information.Instrument);

                    if (detector != null) {
                        channelSetting.DetectorGammaDefault = detector.GammaDefault;

                        // Used in the next block regarding the color settings.
                        detectorFound = true;
                    }
                }

                bool dimensionNameUsed = false;
                // The metadata name replaces only an empty or default name, so a name the user
                // chose survives. Colour and gamma are reset only together with the name.
                if (string.IsNullOrEmpty(channelSetting.Name) || channelSetting.HasDefaultName) {
                    if (!string.IsNullOrEmpty(dimensionChannelMetadata.Name)) {
                        dimensionNameUsed = true;
                        channelSetting.Name = dimensionChannelMetadata.Name;

                        channelSetting.Color = dimensionChannelMetadata.Color;
                        channelSetting.OriginalColor = dimensionChannelMetadata.Color;

                        channelSetting.Gamma = detectorFound
                            ? channelSetting.DetectorGammaDefault
                            : DataMapping.GetDefaultGamma(dimensionChannelMetadata.PixelType);
                    }
                }

                if (dimensionChannelMetadata.HasComponentBitCount) {
                    int componentBitCount = dimensionChannelMetadata.ComponentBitCount;

                    // This is compared before the HDR adjustment, so it reflects the bit count
                    // stored in the metadata.
                    bool differentComponentBitCount = componentBitCount != channelSetting.BitCountRange;

                    // HDR detectors map 14 bits to 12 and 16 bits to 14. Other counts pass through
                    // unchanged.
                    if (dimensionChannelMetadata.HasComponentBitCount &&
                        dimensionChannelMetadata.HasDetectorSettings &&
                        dimensionChannelMetadata.DetectorSettings.IsHdrEnabled) {
                        // in case of HDR-enabled detectors, the componentBitCount might be either 12 or 14
                        // CZI files from AIVIA 10.0 have 14 bits, CZI files after that 12...
                        // (after receiving the size info below, AIVIA sets the CompCount again to 14 bits for those files)
                        // but however, if there is a composed HDR image in the metadata, we display that one and need to adjust the BitCount here accordingly.
                        // this is the case for files originating from Draco/Cirrus.
                        componentBitCount = this.AdjustComponentBitCountForHdr(componentBitCount);
                    }

                    // The Low and High only reflect the bit count,
                    // so in case _anything_ regarding the range changed, we gotta update it.
                    if (dimensionNameUsed || differentComponentBitCount) {
                        channelSetting.AdjustLowAndHigh(componentBitCount, dimensionChannelMetadata.PixelType);
                    }

                    channelSetting.InitializeRange(componentBitCount, dimensionChannelMetadata.PixelType,
                        imageContainer.ToString()!);
                    synchronizedFromMetadata.Add(channelSetting);
                }

                if (!double.IsNaN(dimensionChannelMetadata.EmissionWavelength))
                    channelSetting.DyeMaxEmission = dimensionChannelMetadata.EmissionWavelength;
                if (!double.IsNaN(dimensionChannelMetadata.ExcitationWavelength))
                    channelSetting.DyeMaxExcitation = dimensionChannelMetadata.ExcitationWavelength;

                if (!string.IsNullOrEmpty(dimensionChannelMetadata.DyeId))
                    channelSetting.DyeId = dimensionChannelMetadata.DyeId;
                if (!string.IsNullOrEmpty(dimensionChannelMetadata.DyeDatabaseId)) {
                    // Guid.Parse throws a FormatException when the metadata holds a non-empty id
                    // that is not a valid GUID.
                    Guid parsedDyeDatabaseId = Guid.Parse(dimensionChannelMetadata.DyeDatabaseId);
                    channelSetting.DyeDatabaseId = parsedDyeDatabaseId;
                }
                if (!string.IsNullOrEmpty(dimensionChannelMetadata.Fluor))
                    channelSetting.DyeName = dimensionChannelMetadata.Fluor;
            }
        }

        // The snapshot is indexed by position, so i is also the channel index passed to
        // GetPixelType.
        ChannelSetting[] channels = this.ToArray();
        for (int i = 0; i < channels.Length; i++) {
            ChannelSetting channelSetting = channels[i];
            if (synchronizedFromMetadata.Contains(channelSetting))
                continue;

            // The pixel type falls back from the subset, to the channel alone, to the whole image.
            PixelType pixelType = imageContainer.GetPixelType(bounds, i) ?? imageContainer.GetPixelType(i) ??
                                  imageContainer.PixelType;

            int componentBitCount = pixelType.GetComponentBitCount();

            // Use the file pixel type and component bit count from the metadata in CZI to avoid the wrong story
            // end s up showing the non-deconvolved channels when saving a deconvolved float data image
            // back to CZI in Aivia.
            if (pixelType == imageContainer.PixelType) {
                int? imageComponentBitCount = imageContainer.Metadata.Information.TryGetImage()?.ComponentBitCount;
                // A null count compares as false, so the metadata is used only when it gives a
                // positive bit count.
                if (imageComponentBitCount > 0) {
                    componentBitCount = imageComponentBitCount.Value;
                    PixelType? imageMetadataPixelType = imageContainer.Metadata.Information.TryGetImage()?.PixelType;
                    if (imageMetadataPixelType != null) pixelType = imageMetadataPixelType.Value;
                }
            }

            // Low and high are reset here on every call, unlike the metadata path, which resets
            // them only when the name or bit count changed.
            channelSetting.AdjustLowAndHigh(componentBitCount, pixelType);

            channelSetting.InitializeRange(componentBitCount, pixelType, imageContainer.ToString()!);
        }
    }

    /// <summary>
    /// Added entries get ids for their index. Shrinking removes from the end, so the remaining
    /// entries keep their positions.
    /// </summary>
    public void SetSize(int size) {
        for (int i = Count; i < size; i++) {
            ChannelSetting channelSetting = new ChannelSetting();
            channelSetting.AssignIdForIndex(i);
            Add(channelSetting);
        }
        for (int i = Count - 1; i >= size; i--) {
            RemoveAt(i);
        }
    }

    /// <summary>
    /// An index past the end pads up to that index and then appends, so the setting lands exactly
    /// at index. For example, with Count 2 and index 5, entries 2 to 4 are padded and the setting
    /// goes to 5.
    /// </summary>
    public void SetAt(int index, ChannelSetting channelSetting) {
        if (index >= Count) {
            SetSize(index);
            Add(channelSetting);
        } else
            this[index] = channelSetting;
    }

    public ChannelSettingCollection Clone() {
        ChannelSettingCollection collection = new ChannelSettingCollection();
        foreach (ChannelSetting channel in this) {
            collection.Add(channel.Clone());
        }
        return collection;
    }

    public void Merge(ChannelSettingCollection other) {
        Merge(other, true);
    }

    /// <summary>
    /// This merges by position. Entries of other that lie beyond the original count are either
    /// added as clones or dropped.
    /// </summary>
    public void Merge(ChannelSettingCollection other, bool addExtraChannels) {
        // The count is taken before the loop, so channels added during the loop are not merged
        // into.
        int channelCount = Items.Count;
        foreach (ChannelSetting channel in other) {
            int index = other.IndexOf(channel);
            if (index < channelCount) {
                this[index].Merge(channel, true);
            } else if (addExtraChannels) {
                Add(channel.Clone());
            }
        }
    }

    /// <summary>
    /// Merge the channels using the string ID as comparison. In the case of intersect set, those channels that are not 
    /// present in the "other" (new) channel collection list are removed from the current channel collection.
    /// The new channels are added to the current channel collection. We could be more concrete and modify the current
    /// channel settings using the new one, but at the moment we do not have the strategy for doing this.
    /// </summary>
    /// <param name="other"></param>
    /// <param name="intersect"></param>
    public void MergeById(ChannelSettingCollection other, bool intersect) {
        // With duplicate ids, the last channel with that id wins in each dictionary.
        var thisChannelsById = new Dictionary<string, ChannelSetting>();
        var otherChannelsById = new Dictionary<string, ChannelSetting>();

        foreach (ChannelSetting otherChannel in other) {
            otherChannelsById[otherChannel.Id] = otherChannel;
        }

        foreach (ChannelSetting currChannel in this) {
            thisChannelsById[currChannel.Id] = currChannel;
        }

        // Loop through the new channels
        foreach (var otherChannelById in otherChannelsById) {
            if (thisChannelsById.ContainsKey(otherChannelById.Key)) {
                thisChannelsById[otherChannelById.Key].Merge(otherChannelById.Value, true, true);
            } else {
                // A clone is added, so the two collections never share a channel instance.
                Add(otherChannelById.Value.Clone());
            }
        }

        // If an intersect set, remove those channels that are present in the current channel collection list and not with the new channel
        if (intersect) {
            // This iterates the dictionary rather than the collection, so removing channels does
            // not disturb the enumeration.
            foreach (var currChannelById in thisChannelsById) {
                if (!otherChannelsById.ContainsKey(currChannelById.Key))
                    Remove(currChannelById.Value);
            }
        }
    }

    #endregion

    #region IPersistable Members

    public void LoadFromXml(IXStorage st) {
        // Clearing first makes the loaded channels replace the current set instead of appending to
        // it.
        Clear();
        foreach (IXStorage cst in st.GetElements("Channel")) {
            ChannelSetting channel = new ChannelSetting();
            cst.LoadElementData(channel);
            Add(channel);
        }
    }

    public void SaveToXml(IXStorage st) {
        // Existing nodes are removed so that repeated saves do not accumulate duplicate Channel
        // elements.
        st.RemoveNodes();
        foreach (ChannelSetting channel in this.ToArray()) {
            st.SaveAddElementData("Channel", channel);
        }
    }

    /// <summary>
    /// This returns the list's struct enumerator, so foreach over this collection does not box.
    /// </summary>
    public List<ChannelSetting>.Enumerator GetEnumerator() => ((List<ChannelSetting>)this.Items).GetEnumerator();

    #endregion

    /// <summary>
    /// A null bounds is passed on as is. When no pixel type is known, the range keeps the defaults
    /// of a new setting.
    /// </summary>
    private static ChannelSetting CreateChannelSetting([DisallowNull] IImage image, SubsetBounds? bounds, int c) {
        ChannelSetting channelSetting = new ChannelSetting();

        var pixelType = image.GetPixelType(bounds!, c) ?? image.GetPixelType(c);
        if (pixelType != null) {
            channelSetting.InitializeRange(pixelType.Value.GetComponentBitCount(), pixelType.Value, "");
        }

        return channelSetting;
    }

    /// <summary>
    /// in case of HDR-enabled detectors, the componentBitCount might be either 12 or 14
    /// </summary>
    /// <remarks>
    /// CZI files from AIVIA 10.0 have 14 bits, CZI files after that 12...
    /// (after receiving the size info below, AIVIA sets the CompCount again to 14 bits for those files)
    /// </remarks>
    private int AdjustComponentBitCountForHdr(int componentBitCount) {
        int CompCount;
        switch (componentBitCount) {
            case 14:
                CompCount = 12;
                break;
            case 16:
                CompCount = 14;
                break;
            default:
                CompCount = componentBitCount;
                break;
        }

        return CompCount;
    }
}
