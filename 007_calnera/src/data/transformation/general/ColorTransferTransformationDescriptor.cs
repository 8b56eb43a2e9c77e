/*
 * Describes the pixel type change to the transformation framework: it builds and keeps the
 * editable property list and turns it into a ColorTransferTransformation. The property array has a
 * fixed layout. Index 0 is the target pixel type and 1 and 2 are the target minimum and maximum,
 * followed by a minimum and maximum pair for each selected channel, so n channels give 3 + 2n
 * entries. createProperties builds or reuses this array, and resetProperties and
 * transferProperties refresh it when the scope or the channel selection changes. PropertyChanged
 * resets the target range when a pixel type is picked, and createTransformation reads the same
 * layout back, clamping the target range to the chosen type.
 */
using calnera.browser;
using calnera.data.transformation.control;
using calnera.data.transformation.control.interaction;
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.data.transformation.general
{
  class ColorTransferTransformationDescriptor : DataTransformationDescriptor
  {
    /// <summary>
    /// Indices into the property array: pixel type, target minimum, target maximum and the first
    /// per-channel entry.
    /// </summary>
    public const int PIXELTYPE = 0, NORMMINIMUM = 1, NORMMAXIMUM = 2, OFFSET = 3;

    /// <summary>
    /// Within a channel's pair, the minimum sits at offset 0 and the maximum at offset 1; VALUES is
    /// the pair size.
    /// </summary>
    public const int VALUES = 2, MINIMUM = 0, MAXIMUM = 1;

    public const float MinFloatValue = 0f;

    public const float MaxFloatValue = 1f;

    /// <summary>
    /// PropertyChanged uses these as the default maximum when a 10, 12 or 14 bit type is picked;
    /// createTransformation stores all three as Unsigned16.
    /// </summary>
    public const ushort Max10BitValue = 1024;

    public const ushort Max12BitValue = 4096;

    public const ushort Max14BitValue = 16384;

    public ColorTransferTransformationDescriptor()
    {
      Id = typeof(ColorTransferTransformation).FullName;
      Name = "Change Pixel Type";
      Description = "Allows a change of the data from one pixel type to another as well as a scaling of intensity values.";
      Category = CATEGORY_COLOR;
      HelpId = 3002;
    }

    public override string GetSuffix()
    {
      return "pixel type changed";
    }

    /// <summary>
    /// Scope and channel changes are the two cases createProperties tells apart through
    /// changedDependencies.
    /// </summary>
    public override bool arePropertiesDependingOn( PropertyDependency dependency )
    {
      if (dependency == PropertyDependency.Scope)
        return true;

      if (dependency == PropertyDependency.Channels)
        return true;

      return false;
    }

    public override bool arePropertiesInfluencing( PropertyInfluence influence )
    {
      if (influence == PropertyInfluence.Range)
        return true;

      return false;
    }

    public override Property[] createProperties( DataTransformationRange range, DataTransformationRange oldRange, Property[] oldProperties, PropertyDependencySet changedDependencies )
    {
      if (range is null || range.Image is null)
        return new Property[] { };

      int channelCount = range.Channels.Count;
      // An old array whose length fits the current channel count is updated in place and returned.
      // A new scope resets every value, a new channel selection carries values across by channel
      // index, and any other change keeps them as they are.
      if (oldRange is not null && oldProperties is not null && oldProperties.Length == (3 + 2 * channelCount))
      {
        if (changedDependencies[PropertyDependency.Scope])
          resetProperties(range, oldProperties);
        else if (changedDependencies[PropertyDependency.Channels])
          transferProperties(range, oldRange, oldProperties);
        return oldProperties;
      }

      Property[] properties = new Property[(3 + 2 * channelCount)];

      int pos = 3;

      // Defaults follow the source type: Unsigned8 gives 0 to 255, Unsigned16 0 to 65535,
      // Unsigned32 0 to 4294967295 and Float32 0 to 1. Any other source type shows UInt8 with 0 to
      // 1.
      PixelTypeWrapper pixelType = getPixelType(range.Image.PixelType);
      double min = 0;
      double max = 1;
      switch (range.Image.PixelType)
      {
        case PixelType.Unsigned8:
          max = 255;
          break;
        case PixelType.Unsigned16:
          max = 65535;
          break;
        case PixelType.Unsigned32:
          max = 4294967295;
          break;
        case PixelType.Float32:
          min = 0;
          max = 1;
          break;
      }

      // Indexed by image channel and seeded with each channel's display range, so channels without
      // earlier values start from their settings.
      double[,] values = new double[range.Image.Bounds.SizeC, 2];
      for (int c = 0; c < range.Image.Bounds.SizeC; c++)
      {
        ChannelSettings channelSettings = range.Image.GetChannelSettings(c);
        values[c, 0] = channelSettings.RangeMin;
        values[c, 1] = channelSettings.RangeMax;
      }
      // Earlier values are read back in old selection order, pairs from index 3 on, so a channel
      // that stays selected keeps its edited range.
      if (oldRange is not null && oldProperties is not null && !changedDependencies[PropertyDependency.Scope])
      {
        pos = 3;
        foreach (int c in oldRange.Channels)
        {
          values[c, 0] = ((DoubleProperty)oldProperties[pos++]).DoubleValue;
          values[c, 1] = ((DoubleProperty)oldProperties[pos++]).DoubleValue;
        }
      }

      properties[0] = new EnumProperty<PixelTypeWrapper>(PropertyType.UNKNOWN, "Pixel Type", pixelType);
      properties[0].Category = CATEGORY_COLOR;
      properties[0].Description = "Define the pixel type for the new image stack";

      properties[1] = new DoubleProperty(PropertyType.UNKNOWN, "Minimum value", min);
      properties[1].Category = "Intensity Range";
      properties[1].Description = "Define the minimum intensity value for normalizing the data.";

      properties[2] = new DoubleProperty(PropertyType.UNKNOWN, "Maximum value", max);
      properties[2].Category = "Intensity Range";
      properties[2].Description = "Define the maximum intensity value for normalizing the data.";

      pos = 3;
      // Pairs are written in selection order. The first selected channel always lands at 3 and 4
      // and the second at 5 and 6, whatever its image channel number.
      foreach (int c in range.Channels)
      {
        int cc = c + 1;
        properties[pos] = new DoubleProperty(PropertyType.UNKNOWN, "Minimum value", values[c, 0]);
        properties[pos].Category = String.Format("Channel {0}", cc);
        properties[pos++].Description = String.Format("Define the minimum value for cropping and normalizing the intensity values of channel {0}", cc);
        properties[pos] = new DoubleProperty(PropertyType.UNKNOWN, "Maximum value", values[c, 1]);
        properties[pos].Category = String.Format("Channel {0}", cc);
        properties[pos++].Description = String.Format("Define the maximum value for cropping and normalizing the intensity values of channel {0}", cc);
      }

      return properties;
    }

    /// <summary>
    /// Writes the defaults createProperties would choose back into an existing array; the array
    /// must have the layout and channel count of the current range.
    /// </summary>
    public override void resetProperties( DataTransformationRange range, Property[] properties )
    {
      if (range is null || range.Image is null)
        return;
      PixelTypeWrapper pixelType = getPixelType(range.Image.PixelType);
      (properties[0] as EnumProperty<PixelTypeWrapper>).EnumValue = pixelType;

      double min = 0;
      double max = 1;
      switch (range.Image.PixelType)
      {
        case PixelType.Unsigned8:
          max = 255;
          break;
        case PixelType.Unsigned16:
          max = 65535;
          break;
        case PixelType.Unsigned32:
          max = 4294967295;
          break;
        case PixelType.Float32:
          min = 0;
          max = 1;
          break;
      }
      (properties[1] as DoubleProperty).DoubleValue = min;
      (properties[2] as DoubleProperty).DoubleValue = max;

      int pos = 3;
      // Each selected channel's pair goes back to its display range from the channel settings.
      foreach (int c in range.Channels)
      {
        ChannelSettings channelSettings = range.Image.GetChannelSettings(c);
        (properties[pos++] as DoubleProperty).DoubleValue = channelSettings.RangeMin;
        (properties[pos++] as DoubleProperty).DoubleValue = channelSettings.RangeMax;
      }
    }

    /// <summary>
    /// Source types with no wrapper counterpart map to UInt8.
    /// </summary>
    private PixelTypeWrapper getPixelType( PixelType type )
    {
      switch (type)
      {
        case PixelType.Unsigned16: return PixelTypeWrapper.UInt16;
        case PixelType.Unsigned32: return PixelTypeWrapper.UInt32;
        case PixelType.Float32: return PixelTypeWrapper.Float32;
        default: return PixelTypeWrapper.UInt8;
      }
    }

    /// <summary>
    /// Moves edited channel ranges across a change of channel selection, keyed by image channel
    /// index. For example, with old channels 0 and 2 and new channels 1 and 2, entries 3 and 4 held
    /// channel 0 and 5 and 6 held channel 2. Afterwards 3 and 4 hold channel 1's display range, and
    /// 5 and 6 keep channel 2's edited values.
    /// </summary>
    private void transferProperties( DataTransformationRange range, DataTransformationRange oldRange, Property[] properties )
    {
      double[,] values = new double[range.Image.Bounds.SizeC, 2];
      for (int c = 0; c < range.Image.Bounds.SizeC; c++)
      {
        ChannelSettings channelSettings = range.Image.GetChannelSettings(c);
        values[c, 0] = channelSettings.RangeMin;
        values[c, 1] = channelSettings.RangeMax;
      }
      int pos = 0;
      foreach (int c in oldRange.Channels)
      {
        int cpos = 3 + pos * 2;
        values[c, 0] = ((DoubleProperty)properties[cpos]).DoubleValue;
        values[c, 1] = ((DoubleProperty)properties[cpos + 1]).DoubleValue;
        pos++;
      }
      pos = 0;
      foreach (int c in range.Channels)
      {
        int cpos = 3 + pos * 2;
        ((DoubleProperty)properties[cpos]).DoubleValue = values[c, 0];
        ((DoubleProperty)properties[cpos + 1]).DoubleValue = values[c, 1];
        pos++;
      }
    }

    /// <summary>
    /// Picking a pixel type overwrites the target minimum and maximum with that type's range; edits
    /// to other properties change nothing here. A wrapper value without a case leaves both at 0.
    /// </summary>
    public override void PropertyChanged( DataTransformationRange range, Property[] properties, Property property )
    {
      if (property is EnumProperty<PixelTypeWrapper>)
      {
        PixelTypeWrapper type = (property as EnumProperty<PixelTypeWrapper>).EnumValue;
        double min = 0;
        double max = 0;
        switch (type)
        {
          case PixelTypeWrapper.UInt8:
            max = 255;
            break;
          case PixelTypeWrapper.UInt10:
            max = Max10BitValue;
            break;
          case PixelTypeWrapper.UInt12:
            max = Max12BitValue;
            break;
          case PixelTypeWrapper.UInt14:
            max = Max14BitValue;
            break;
          case PixelTypeWrapper.UInt16:
            max = 65535;
            break;
          case PixelTypeWrapper.UInt32:
            max = 4294967295;
            break;
          case PixelTypeWrapper.Float32:
            min = 0;
            max = 1;
            break;
        }
        (properties[1] as DoubleProperty).DoubleValue = min;
        (properties[2] as DoubleProperty).DoubleValue = max;
      }
    }

    public override bool hasCustomUI()
    {
      return true;
    }

    /// <summary>
    /// The configuration control is a ColorTransferTransformationUI built over the given
    /// properties.
    /// </summary>
    public override Control createConfigurationControl( calnera.data.transformation.control.interaction.DataTransformationConfigurationProperties properties )
    {
      return new ColorTransferTransformationUI(properties);
    }


    /// <summary>
    /// Returns an unconfigured transformation; setTargetPixelType and setValueTransfers must run
    /// before it has values to use.
    /// </summary>
    public override DataTransformation createTransformation()
    {
      return new ColorTransferTransformation();
    }

    public override DataTransformation createTransformation( Property[] properties )
    {
      ColorTransferTransformation result = new ColorTransferTransformation();
      double min = ((DoubleProperty)properties[1]).DoubleValue;
      double max = ((DoubleProperty)properties[2]).DoubleValue;
      PixelTypeWrapper type = ((EnumProperty<PixelTypeWrapper>)properties[0]).EnumValue;
      // The 10, 12 and 14 bit choices share Unsigned16 storage, so their range is clamped to 16
      // bits like UInt16. A wrapper value without a case leaves setTargetPixelType uncalled.
      switch (type)
      {
        case PixelTypeWrapper.UInt8:
          result.setTargetPixelType(PixelType.Unsigned8, ClampByte(min), ClampByte(max));
          break;
        case PixelTypeWrapper.UInt10:
        case PixelTypeWrapper.UInt12:
        case PixelTypeWrapper.UInt14:
        case PixelTypeWrapper.UInt16:
          result.setTargetPixelType(PixelType.Unsigned16, ClampShort(min), ClampShort(max));
          break;
        case PixelTypeWrapper.UInt32:
          result.setTargetPixelType(PixelType.Unsigned32, ClampUInt(min), ClampUInt(max));
          break;
        case PixelTypeWrapper.Float32:
          result.setTargetPixelType(PixelType.Float32, ClampFloat(min), ClampFloat(max));
          break;
      }

      int pos = 3;
      // The channel count follows from the layout: 7 properties give (7 - 3) / 2 = 2 channels,
      // read as pairs from index 3.
      int channelCount = (properties.Length - 3) / 2;
      double[,] valueTransfers = new double[channelCount,3];
      for (int c = 0; c < channelCount; c++)
      {
        valueTransfers[c, 0] = ((DoubleProperty)properties[pos++]).DoubleValue;
        valueTransfers[c, 1] = ((DoubleProperty)properties[pos++]).DoubleValue;
        // The difference column is derived here, for example 1100 - 100 = 1000; validateParameters
        // rejects rows where it is zero or negative.
        valueTransfers[c, 2] = valueTransfers[c, 1] - valueTransfers[c, 0];
      }
      result.setValueTransfers(valueTransfers);
      return result;
    }

    /// <summary>
    /// Clamps to the byte range, then the cast drops any fraction: 300.7 gives 255, 12.9 gives 12
    /// and -4 gives 0.
    /// </summary>
    private double ClampByte( double value )
    {
      if (value < Byte.MinValue)
        return Byte.MinValue;
      if (value > Byte.MaxValue)
        return Byte.MaxValue;
      return (byte)value;
    }

    /// <summary>
    /// Same pattern for 16 bits: 70000 gives 65535 and 1000.5 gives 1000.
    /// </summary>
    private double ClampShort( double value )
    {
      if (value < UInt16.MinValue)
        return UInt16.MinValue;
      if (value > UInt16.MaxValue)
        return UInt16.MaxValue;
      return (UInt16)value;
    }

    /// <summary>
    /// Same pattern for 32 bits, bounded by 0 and 4294967295.
    /// </summary>
    private double ClampUInt( double value )
    {
      if (value < UInt32.MinValue)
        return UInt32.MinValue;
      if (value > UInt32.MaxValue)
        return UInt32.MaxValue;
      return (UInt32)value;
    }

    /// <summary>
    /// Bounds the value to plus or minus 1e10, then the float cast rounds it to single precision,
    /// so the stored double is one a float can hold.
    /// </summary>
    private double ClampFloat( double value )
    {
      if (value < -1e10)
        return -1e10;
      if (value > 1e10)
        return 1e10;
      return (float)value;
    }

  }

  /// <summary>
  /// Enum converter tied to PixelTypeWrapper through the base constructor.
  /// </summary>
  public class PixelTypeWrapperEnumConverter : calnera.browser.DescriptionEnumConverter
  {
    public PixelTypeWrapperEnumConverter()
      : base(typeof(PixelTypeWrapper))
    {
    }
  }

}
