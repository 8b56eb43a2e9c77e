/*
 * Extension methods on ImageAccessor that read lattice SIM and SMLM settings from image metadata
 * and turn them into display strings. Nearly every value goes through ResolveLatticeSimItem. It
 * finds the image's dimension channel and asks the track that contains that channel. If there is
 * no such track, it reads the channel's own lattice SIM settings, and otherwise it returns a
 * default. Numbers are formatted with the current culture, and a missing value becomes an empty
 * string. TryGetDimensions walks the metadata down to the dimensions node again on every call, so
 * nothing is cached between getters.
 */
using System;
using System.Globalization;
using System.Runtime.ExceptionServices;

using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Metadata;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data {
  /// <summary>
  /// Manges access to ImageMetadataExtensions for the LatticeSim UI widgets.
  /// </summary>
  public static class ImageLatticeSimMetadataAccessor {
    public const string ChannelLatticeSimSettingsBaseNode = "ChannelLatticeSIMSettings";
    public const string ChannelLatticeSimSettingsGrating = "ChannelLatticeSIMSettings.Grating";
    private const string ChannelLatticeSimSettingsFrameTime = "ChannelLatticeSIMSettings.FrameTime";

    public static string ResolveLatticeSimId(this ImageAccessor imageAccessor, string id) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));

      // Only the frame time and grating ids are resolved here. Any other id, including the base
      // node id, yields null. The two getters instead give an empty string when nothing is found.
      string result = id switch {
        ChannelLatticeSimSettingsFrameTime => imageAccessor.GetLatticeSimFrameTime(),
        ChannelLatticeSimSettingsGrating => imageAccessor.GetLatticeSimGrating(),
        _ => null,
      };
      return result;
    }

    public static string GetLatticeSimPhaseCount(this ImageAccessor imageAccessor) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));
      // The lambda captures imageAccessor and re-reads the dimensions when it is invoked, because
      // the track-level getter takes the whole dimensions node as well as the track.
      Func<DimensionTrackMetadata, int?> trackResolve = d => d.GetLatticeSimPhaseCount(imageAccessor.TryGetDimensions());
      Func<ChannelLatticeSimSettingsMetadata, int?> channelResolve = c => c.PhaseCount;
      int? intValue = ResolveLatticeSimItem<int?>(trackResolve, channelResolve, imageAccessor);
      // Null means neither a track nor channel settings supplied a count. Otherwise the count is
      // formatted with the current culture, so a count of 5 gives "5".
      return intValue is null ? string.Empty : intValue.Value.ToString(CultureInfo.CurrentCulture);
    }

    public static DimensionChannelMetadata.AcquisitionModes GetChannelAcquisitionMode(this ImageAccessor imageAccessor) {
      DimensionChannelMetadata mdChannel = ImageMetadataAccessor.GetDimensionChannelForImageAccessor(imageAccessor);
      // Gives None when no dimension channel is found for the image.
      return mdChannel?.AcquisitionMode ?? DimensionChannelMetadata.AcquisitionModes.None;
    }

    public static string GetLatticeSimTrackType(this ImageAccessor imageAccessor) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));

      return ResolveLatticeSimItem<string>(
        (DimensionTrackMetadata d) => d.GetLatticeSimTrackType(imageAccessor.TryGetDimensions()),
        (ChannelLatticeSimSettingsMetadata c) => c.TrackType,
        imageAccessor);
    }
    
    public static string GetLatticeSimMultiTrackMode(this ImageAccessor imageAccessor) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));

      // The null-conditional makes missing dimensions or a missing track list produce null. Null >
      // 1 is false, so those cases, like a single track, return an empty string. The mode is only
      // resolved for two or more tracks.
      int? sequenceSize = imageAccessor.TryGetDimensions().TryGetTracks()?.Count;
      if (sequenceSize > 1) {
        return ResolveLatticeSimItem<string>(
          (DimensionTrackMetadata d) => d.GetLatticeSimMultiTrackMode(imageAccessor.TryGetDimensions()),
          (ChannelLatticeSimSettingsMetadata c) => c.MultiTrackMode,
          imageAccessor);
      }
      return string.Empty;
    }

    public static string ResolveLatticeSimSmlmCycleNumber(this ImageAccessor imageAccessor) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));

      int? value = imageAccessor.GetLatticeSimSmlmCycleNumber();
      return value is null ? string.Empty : value.Value.ToString(CultureInfo.CurrentCulture);
    }

    public static string ResolveLatticeSimSmlmSequenceSize(this ImageAccessor imageAccessor) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));

      int? value = imageAccessor.GetLatticeSimSmlmSequenceSize();
      return value is null ? string.Empty : value.Value.ToString(CultureInfo.CurrentCulture);
    }

    public static string ResolveLatticeSimSmlmTotalTrackTimeSeries(this ImageAccessor imageAccessor) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));

      // The two values are resolved separately, each by its own pass through
      // ResolveLatticeSimItem.
      int? value = imageAccessor.GetLatticeSimSmlmSequenceSize();
      int? value2 = imageAccessor.GetLatticeSimSmlmCycleNumber();

      // Both parts are required, so a missing cycle number or sequence size gives an empty string
      // rather than a partial result.
      if (value is null || value2 is null) {
        return string.Empty;
      }
      // The total is sequence size times cycle number, for example 10 × 3 = 30, which becomes
      // "30". Both factors are int, so the product is not widened.
      return (value * value2)!.Value.ToString(CultureInfo.CurrentCulture);
    }

    public static string ResolveLatticeSimSmlmTirfIlluminationMode(this ImageAccessor imageAccessor) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));

      return ResolveLatticeSimItem<string>(
        (DimensionTrackMetadata d) => d.GetLatticeSimSmlmTirfIlluminationMode(imageAccessor.TryGetDimensions()),
        (ChannelLatticeSimSettingsMetadata c) => c.TirfIlluminationMode,
        imageAccessor);
    }

    public static string ResolveLatticeSimSmlmTirfIlluminationAngle(this ImageAccessor imageAccessor) {
      ArgumentNullException.ThrowIfNull(imageAccessor, nameof(imageAccessor));

      Func<DimensionTrackMetadata, double?> trackResolve = d => d.GetLatticeSimSmlmTirfIlluminationAngle(imageAccessor.TryGetDimensions());
      Func<ChannelLatticeSimSettingsMetadata, double?> channelResolve = c => c.TirfIlluminationAngle;
      double? doubleValue = ResolveLatticeSimItem<double?>(trackResolve, channelResolve, imageAccessor);
      // N2 gives two decimals in the current culture and then appends a degree sign, so 63.456
      // becomes "63.46°" under an English culture.
      return doubleValue is null ? string.Empty : $"{doubleValue:N2}°"; // degree unicode char
    }
    
    /// <summary>
    /// A track that contains the channel always wins. Its delegate's result is returned even if
    /// that result is null, and the channel settings are then not consulted. The channel settings
    /// are read only when no containing track exists. defaultValue is returned when there is no
    /// dimension channel at all, or when the channel has neither a track nor lattice SIM settings.
    /// </summary>
    private static T ResolveLatticeSimItem<T>(Func<DimensionTrackMetadata, T> trackResolve,
                                              Func<ChannelLatticeSimSettingsMetadata, T> channelResolve,
                                              ImageAccessor imageAccessor, 
                                              T defaultValue = default(T)) {
      DimensionChannelMetadata dimensionChannel = ImageMetadataAccessor.GetDimensionChannelForImageAccessor(imageAccessor);
      if (dimensionChannel is not null) {
        // Are we in multi track mode?
        DimensionsMetadata dimensions = imageAccessor.TryGetDimensions();
        // Looks up the track that holds this channel within the dimensions.
        DimensionTrackMetadata dimensionTrack = MetadataUtility.GetContainerTrack(dimensions, dimensionChannel);
        if (dimensionTrack is not null) {
          return trackResolve(dimensionTrack);
        }

        // Else fall back to the settings stored on the channel.
        if (dimensionChannel.TryGetChannelLatticeSimSettingsMetadata(out var channelMetadata)) {
          return channelResolve(channelMetadata);
        }
      }
      return defaultValue;
    }

    /// <summary>
    /// Null when neither the track nor the channel settings give a sequence size. The total track
    /// time series needs both this value and the cycle number.
    /// </summary>
    private static int? GetLatticeSimSmlmSequenceSize(this ImageAccessor imageAccessor) {
      Func<DimensionTrackMetadata, int?> trackResolve = d => d.GetLatticeSimSmlmSequenceSize(imageAccessor.TryGetDimensions());
      Func<ChannelLatticeSimSettingsMetadata, int?> channelResolve = c => c.SequenceSize;
      int? value = ResolveLatticeSimItem<int?>(trackResolve, channelResolve, imageAccessor);
      return value;
    }

    private static int? GetLatticeSimSmlmCycleNumber(this ImageAccessor imageAccessor) {
      Func<DimensionTrackMetadata, int?> trackResolve = d => d.GetLatticeSimSmlmCycleNumber(imageAccessor.TryGetDimensions());
      Func<ChannelLatticeSimSettingsMetadata, int?> channelResolve = c => c.CycleNumber;
      int? value = ResolveLatticeSimItem<int?>(trackResolve, channelResolve, imageAccessor);
      return value;
    }

    private static string GetLatticeSimFrameTime(this ImageAccessor imageAccessor) {
      Func<DimensionTrackMetadata, double?> trackResolve = d => d.GetLatticeSimFrameTime(imageAccessor.TryGetDimensions());
      Func<ChannelLatticeSimSettingsMetadata, double?> channelResolve = c => c.FrameTime;
      double? value = ResolveLatticeSimItem<double?>(trackResolve, channelResolve, imageAccessor);
      // The value is treated as milliseconds and rendered by TimeStringFormatter. A missing value
      // gives an empty string.
      return value is null? String.Empty : TimeStringFormatter.MillisecondsToString(value.Value);
    }

    private static string GetLatticeSimGrating(this ImageAccessor imageAccessor) {
      // string.Empty is passed as the default, so an image without a dimension channel yields an
      // empty string instead of null. A null from the track or channel delegate is still returned
      // unchanged.
      return ResolveLatticeSimItem<string>(
        (DimensionTrackMetadata d) => d.GetLatticeSimGrating(imageAccessor.TryGetDimensions())
        , (ChannelLatticeSimSettingsMetadata c) => c.Grating, imageAccessor, string.Empty);
    }

    private static DimensionsMetadata TryGetDimensions(this ImageAccessor imageAccessor) {
      return imageAccessor.Metadata.TryGetInformation().TryGetImage().TryGetDimensions();
    }
  }
}
