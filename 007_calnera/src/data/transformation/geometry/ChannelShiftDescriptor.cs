/*
 * Describes the channel shift transformation to the framework and maps between its property array
 * and a ChannelShift. The array holds the boundary handling at index 0, followed by three integer
 * shifts (x, y, z) per channel in range order, so its length fixes the channel count. When the
 * channel selection changes, createProperties keeps or rebuilds the array and carries existing
 * shifts over by channel number through transferProperties. createTransformation reads the array
 * back in the same order.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.filter;
using Range = calnera.browser.filter.Range;
using calnera.data.transformation.control.interaction;
using calnera.data.transformation.geometry;

namespace calnera.data.transformation.geometry
{
  // -------------------------------------------------------------------------------------------------------------------
  /// <summary>Exposes the parameters for the channel shift transformation.</summary>
  // -------------------------------------------------------------------------------------------------------------------
  class ChannelShiftDescriptor : DataTransformationDescriptor
  {
    #region Property identifiers
    /// <summary>
    /// SHIFTBOUNDARYHANDLING and OFFSET are array indices, DIMENSIONS is the number of shifts per
    /// channel, and XAXIS, YAXIS and PLANES are offsets within a channel's group of three.
    /// </summary>
    public const int SHIFTBOUNDARYHANDLING = 0;
    public const int OFFSET = 1;           
    public const int DIMENSIONS = 3;
    public const int XAXIS = 0;
    public const int YAXIS = 1;
    public const int PLANES = 2;
    #endregion
    
    // *****************************************************************************************************************
    #region Property Helpers
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public static int GetPropertyIndex(int channel, int dimension)
    {
      // channel here is a position within the range, not a channel number; for example, position 2
      // with YAXIS gives 1 + 3*2 + 1 = 8.
      return OFFSET + DIMENSIONS * channel + dimension;
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public static int GetPropertyNumber(int channelNumber)
    {
      // Gives the total array length for that many channels; for example, 3 channels need 1 + 9 =
      // 10 properties.
      return OFFSET + DIMENSIONS * channelNumber;
    }
    #endregion

    public ChannelShiftDescriptor()
    {
      Id = "calnera.data.transformation.geometry.ChannelShift";
      Name = "Channel Shift";
      Description = "Allows a shift of the individual channels along all axes.";
      Category = CATEGORY_GEOMETRY;
      HelpId = 3006;
    }

    public override string GetSuffix()
    {
      return "channel shifted";
    }

    public override bool arePropertiesDependingOn(PropertyDependency dependency)
    {
      // The properties must be rebuilt when either the channel selection or the scope changes.
      if (dependency == PropertyDependency.Channels) return true;
      if (dependency == PropertyDependency.Scope) return true;
      return false;
    }

    // *****************************************************************************************************************
    #region Properties
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, Property[] oldProperties, PropertyDependencySet changedDependencies)
    {
      if (null == range)
        return new Property[0];
      
      // An old array already sized for the new channel count is returned as it is. If the channels
      // changed, its shifts are remapped in place, with the same array passed as both source and
      // target.
      int channels = range.Channels.Count;
      // reuse old, valid properties (single channel offsets apply to channels)
      if (null != oldProperties && oldProperties.Length == GetPropertyNumber(channels))
      {
        if (changedDependencies[PropertyDependency.Channels])
          transferProperties(range.Channels, null == oldRange ? null : oldRange.Channels, oldProperties, oldProperties); 
                       
        return oldProperties;
      }
      
      // Otherwise a fresh array of zero shifts is built and, when the previous range and
      // properties are known, the shifts of channels present in both ranges are copied over.
      Property[] properties = initializeProperties(range.Channels);
      
      if (null != oldRange && null != oldProperties)
        transferProperties(range.Channels, oldRange.Channels, properties, oldProperties);

      return properties;
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override void resetProperties(DataTransformationRange range, Property[] properties)
    {
      ((EnumProperty<ShiftBoundaryHandling>)properties[SHIFTBOUNDARYHANDLING]).EnumValue = ShiftBoundaryHandling.EXPAND;

      int startIndex = OFFSET;
      // The channel count comes from the array length as (length - 1) / 3, so the reset works for
      // any array laid out by initializeProperties.
      int numOfChannels = (properties.Length - startIndex) / DIMENSIONS;
      for (int c = 1; c <= numOfChannels; c++)
      {
          ((IntegerProperty)properties[startIndex++]).IntValue = 0;
          ((IntegerProperty)properties[startIndex++]).IntValue = 0;
          ((IntegerProperty)properties[startIndex++]).IntValue = 0;
      }
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    private Property[] initializeProperties(Range channels)
    {
      Property[] properties = new Property[GetPropertyNumber(channels.Count)];
      // Each property's id equals its index in the array.
      properties[SHIFTBOUNDARYHANDLING] = new EnumProperty<ShiftBoundaryHandling>(SHIFTBOUNDARYHANDLING, "Cropping", ShiftBoundaryHandling.EXPAND);
      properties[SHIFTBOUNDARYHANDLING].Category = "Boundary";
      properties[SHIFTBOUNDARYHANDLING].Description = "Define the cropping of the image stack regarding the individual shift of the channel data";
      
      int channelIndex = OFFSET; 
      foreach (int channel in channels)
      {
        // The labels use the channel number plus one, while array positions follow range order.
        int channelNr = channel + 1;
        properties[channelIndex] = new IntegerProperty(channelIndex, "X shift", 0);
        properties[channelIndex].Category = string.Format("Channel {0}", channelNr);
        properties[channelIndex++].Description = string.Format("Define the shift for channel {0} along the x-axis", channelNr);
        
        properties[channelIndex] = new IntegerProperty(channelIndex, "Y shift", 0);
        properties[channelIndex].Category = string.Format("Channel {0}", channelNr);
        properties[channelIndex++].Description = string.Format("Define the shift for channel {0} along the y-axis", channelNr);
        
        properties[channelIndex] = new IntegerProperty(channelIndex, "Z shift", 0);
        properties[channelIndex].Category = string.Format("Channel {0}", channelNr);
        properties[channelIndex++].Description = string.Format("Define the shift for channel {0} along the z-axis", channelNr);
      }
      return properties;
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    private void transferProperties(Range channels, Range oldChannels, Property[] properties, Property[] oldProperties)
    {
      // The table is indexed by channel number and sized to the largest channel in either range.
      // All old values are read into it before any is written, which is what lets properties and
      // oldProperties be the same array.
      int[,] values = new int[Math.Max(channels.Max(), null == oldChannels ? 0 : oldChannels.Max()) + 1, DIMENSIONS];
          
      int index = 0;
      // With no old channel list, the old array is read as laid out for the new channels, which
      // gives an identity copy.
      if (null == oldChannels)
      {
        foreach (int channel in channels)
        {
          int i = OFFSET + index * DIMENSIONS;
          values[channel, XAXIS] = ((IntegerProperty)oldProperties[i + XAXIS]).IntValue;
          values[channel, YAXIS] = ((IntegerProperty)oldProperties[i + YAXIS]).IntValue;
          values[channel, PLANES] = ((IntegerProperty)oldProperties[i + PLANES]).IntValue;
          ++index;
        }
      }
      else
      {
        // Old values are read by position in oldChannels, so oldProperties must be laid out for
        // that range.
        foreach (int channel in oldChannels)
        {
          int i = OFFSET + index * DIMENSIONS;
          values[channel, XAXIS] = ((IntegerProperty)oldProperties[i + XAXIS]).IntValue;
          values[channel, YAXIS] = ((IntegerProperty)oldProperties[i + YAXIS]).IntValue;
          values[channel, PLANES] = ((IntegerProperty)oldProperties[i + PLANES]).IntValue;
          ++index;
        }
      }

      index = 0;
      // Each new position gets the values stored for its channel number, and a channel absent from
      // the old range keeps zero. Old channels {0, 2} with shifts A and B, and new channels {1,
      // 2}, give zeros for channel 1 and B for channel 2.
      foreach (int channel in channels)
      {
        int i = OFFSET + index * DIMENSIONS;
        ((IntegerProperty)properties[i + XAXIS]).IntValue = values[channel, XAXIS];
        ((IntegerProperty)properties[i + YAXIS]).IntValue = values[channel, YAXIS];
        ((IntegerProperty)properties[i + PLANES]).IntValue = values[channel, PLANES];
        ++index;
      }
    }
    #endregion

    // *****************************************************************************************************************
    #region Configuration UI
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override bool hasCustomUI()
    {
      return true;
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override Control createConfigurationControl(DataTransformationConfigurationProperties properties)
    {
      return new ChannelShiftUI(properties);
    }
    #endregion
    #region Configuration Tool
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override bool hasCustomTool()
    {
      return true;
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override DataTransformationConfigurationTool createConfigurationTool()
    {
      return new ChannelShiftTool();
    }
    #endregion

    // *****************************************************************************************************************
    #region Transformation
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override DataTransformation createTransformation()
    {
      return new ChannelShift();
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override DataTransformation createTransformation(Property[] properties)
    {
      ChannelShift transformation = new ChannelShift();
      transformation.BoundaryHandling = ((EnumProperty<ShiftBoundaryHandling>)properties[SHIFTBOUNDARYHANDLING]).EnumValue;

      int startIndex = OFFSET;
      // The shifts array follows array order, so ChannelShifts[c] belongs to the c-th channel of
      // the range; a length of 10 gives (10 - 1) / 3 = 3 channels.
      int numOfChannels = (properties.Length - startIndex) / DIMENSIONS;
      transformation.ChannelShifts = new TripletInt[numOfChannels];
      for (int c = 0; c < numOfChannels; c++)
      {
        transformation.ChannelShifts[c] = new TripletInt(((IntegerProperty)properties[startIndex++]).IntValue,
                                                         ((IntegerProperty)properties[startIndex++]).IntValue,
                                                         ((IntegerProperty)properties[startIndex++]).IntValue);
      }
      return transformation;
    }
    #endregion
  }
  /// <summary>
  /// Enum converter for ShiftBoundaryHandling, used by ChannelShift to write the boundary handling
  /// into its audit trail entry.
  /// </summary>
  public class ShiftBoundaryHandlingEnumConverter : DescriptionEnumConverter
  {
    public ShiftBoundaryHandlingEnumConverter() : base(typeof(ShiftBoundaryHandling)) { }
  }
}
