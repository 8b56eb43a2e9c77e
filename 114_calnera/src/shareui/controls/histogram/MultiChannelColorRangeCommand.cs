/*
 * Applies per-channel display ranges to one image as a command, keeping the prior ranges for undo.
 * execute records the current range of every channel listed in MinMaxValues and clamps the
 * requested values to the pixel type's limits with FitToRange. It then writes them through
 * SetValues, which widens any empty range and raises one colour-settings change for all channels.
 * The image is looked up by its id on each use rather than held.
 */
using System;
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;

namespace calnera.shareui.controls.histogram;

public class MultiChannelColorRangeCommand: UndoableCommand
{
  IEnumerable<ChannelColorRange> m_backupValues;
  string m_scopeId;

  public MultiChannelColorRangeCommand( Document document, IImage5D image)
  : base(document, ChangeType.NON_UNDOABLE)
  {
    m_scopeId = image.Id;
  }

  public IEnumerable<ChannelColorRange> MinMaxValues { get; set; }
  public bool IsRangeTrimmed { get; private set; }

  public override bool execute()
  {
    if (MinMaxValues == null)
    {
      return false;
    }

    // ToArray forces the lazy GetCurrentValues to run now. Left lazy, it would read the ranges
    // after SetValues had changed them, and undo would restore the new values.
    m_backupValues = GetCurrentValues().ToArray();
    // FitToRange is also lazy, so IsRangeTrimmed and the invalid-pixel-type exception only take
    // effect while SetValues enumerates it.
    SetValues(FitToRange(MinMaxValues, GetImage5D().PixelType));
    return true;
  }

  public override bool redo()
  {
    // Reapplies MinMaxValues as given, without passing them through FitToRange.
    SetValues(MinMaxValues);
    return true;
  }

  public override bool undo()
  {
    SetValues(m_backupValues);
    return true;
  }

  void SetValues( IEnumerable<ChannelColorRange> minMaxValues)
  {
    IImage5D image = GetImage5D();

    foreach ( ChannelColorRange range in minMaxValues)
    {
      double min = range.Min;
      double max = range.Max;
      // A range is skipped only when both of its ends are 0.0; any other pair is applied.
      if ( max != min || max != 0.0)
      {
        AvoidSameValue(image, ref min, ref max);

        ChannelSettings channel = image.GetChannelSettings(range.Channel);
        channel.SetRange(min, max);
        image.SetChannelSettings(range.Channel, channel);        
      }
    }
    ((Document)(object)ExecutionContext).fireColorSettingsChanged(image, ColorSettingsEventArgs.ALL_CHANNELS, ColorSettingsEventArgs.ChangedSettings.RANGES_CHANGED, false);
  }

  static void AvoidSameValue(IImage5D image, ref double min, ref double max)
  {
    // A reversed pair collapses to min and is then widened like an equal pair.
    if ( max < min)
    {
      max = min;
    }
    if ( min != max)// Just to be safe, just in case
    {
      return;
    }
    // Pixel types not listed below fall through and keep the equal pair.
    switch (image.PixelType)
    {
      case PixelType.UnsignedInteger8bit:
        // Widens the range by one grey level, moving downward at the top of the type. For example,
        // 255 gives 254..255 and 100 gives 100..101.
        if (max == 255.0)
        {
          min = 254.0;
        }
        else
        {
          max = min + 1.0;
        }
        break;
      case PixelType.UnsignedInteger16bit:
        if (max == ushort.MaxValue)
        {
          min = ushort.MaxValue - 1.0;
        }
        else
        {
          max = min + 1.0;
        }
        break;
      case PixelType.Float32bit:
        if (max == float.MaxValue)
        {
          min = max - max / 1000000.0;
        }
        else
        {
          // Widens the range by a millionth of the value plus float.Epsilon. For example, 2.0
          // gives 2.000002 plus epsilon, and 0.0 gives just epsilon.
          max = min + Math.Abs(max / 1000000.0) + float.Epsilon;
        }
        break;
    }
  }

  IImage5D GetImage5D()
  {
    return GetImage5D(m_scopeId);
  }

  IEnumerable<ChannelColorRange> GetCurrentValues()
  {
    IImage5D image = GetImage5D();
    foreach (ChannelColorRange colorRange in MinMaxValues)
    {
      int channel = colorRange.Channel;
      ChannelSettings channelSetting = image.GetChannelSettings(channel);
      yield return new ChannelColorRange(channel, channelSetting.RangeMin, channelSetting.RangeMax);
    }
  }

  IEnumerable<ChannelColorRange> FitToRange( IEnumerable<ChannelColorRange> minMaxValues, PixelType type)
  {
    double ptMin;
    double ptMax;
    switch ( type)
    {
      case PixelType.UnsignedInteger8bit:
        ptMin = byte.MinValue;
        ptMax = byte.MaxValue;
        break;
      case PixelType.UnsignedInteger16bit:
        ptMin = ushort.MinValue;
        ptMax = ushort.MaxValue;
        break;
      case PixelType.UnsignedInteger32bit:
        ptMin = ulong.MinValue;
        ptMax = ulong.MaxValue;
        break;
      case PixelType.Float32bit:
        ptMin = float.MinValue;
        ptMax = float.MaxValue;
        break;
      // Pixel types without a listed range throw here, at the first enumeration rather than at the
      // call.
      default:
        throw new Exception("Invalid pixel type");
    }

    foreach (ChannelColorRange minMaxValue in minMaxValues)
    {
      double max = minMaxValue.Max;
      if (minMaxValue.Max > ptMax)
      {
        // Only ever set to true, so once any enumeration made by this command clamps a channel, it
        // stays true.
        IsRangeTrimmed = true;
        max = ptMax;
      }
      double min = minMaxValue.Min;
      if (minMaxValue.Min < ptMin)
      {
        IsRangeTrimmed = true;
        min = ptMin;
      }

      yield return new ChannelColorRange(minMaxValue.Channel, min, max);
    }

  }

  public override string getDescription() => "Auto color range";
}

public class ChannelColorRange : IEquatable<ChannelColorRange>
{
  public ChannelColorRange(int channel, double min, double max)
  {
    Channel = channel;
    Min = min;
    Max = max;
  }

  public int Channel { get; }
  public double Min { get; }
  public double Max { get; }

  public override bool Equals(object obj)
  {
    return Equals(obj as ChannelColorRange);
  }

  public bool Equals(ChannelColorRange other)
  {
    // Compares channel and both bounds with double ==, so a range with a NaN bound never equals
    // another range.
    return other != null &&
           Channel == other.Channel &&
           Min == other.Min &&
           Max == other.Max;
  }

  public override int GetHashCode()
  {
    int hashCode = -1511429172;
    hashCode = hashCode * -1521134295 + Channel.GetHashCode();
    hashCode = hashCode * -1521134295 + Min.GetHashCode();
    hashCode = hashCode * -1521134295 + Max.GetHashCode();
    return hashCode;
  }

  public static bool operator ==(ChannelColorRange range1, ChannelColorRange range2)
  {
    // EqualityComparer handles null on either side, so comparing two nulls gives true and
    // comparing null with a range gives false.
    return EqualityComparer<ChannelColorRange>.Default.Equals(range1, range2);
  }

  public static bool operator !=(ChannelColorRange range1, ChannelColorRange range2)
  {
    return !(range1 == range2);
  }
}
