/*
 * Converts an image range to another pixel type, one 2D region at a time. The descriptor's
 * createTransformation fills it through setTargetPixelType and setValueTransfers, and
 * validateParameters checks those values. tiling first sets each target channel's display range to
 * the target minimum and maximum, then hands over to the base tiling. copyRegion, an override of
 * the tiled base, gets a region, plane, frame and channel. It reads that source channel into a
 * native buffer, converts it into a target-type buffer with a ColorTransfer closed over the source
 * and target pixel structs, and writes the result to the output.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Interpolator; (not in this code base; nothing of it is used here)
// using calnera.Units; (not in this code base; nothing of it is used here)
using imagecore.interop;
// using obstore; (not in this code base; nothing of it is used here)
using System;
using System.Drawing;
using System.Text;

namespace calnera.data.transformation.general
{
  class ColorTransferTransformation : TiledDataTransformation
  {
    /// <summary>
    /// Pixel type of the output; transformRange also gives it to the result scope.
    /// </summary>
    PixelType m_targetPixelType;

    double m_pixelTypeMinimum;

    double m_pixelTypeMaximum;

    /// <summary>
    /// Maximum minus minimum, kept by setTargetPixelType and passed to every TransferArray call as
    /// the target width.
    /// </summary>
    double m_pixelTypeDifference;

    /// <summary>
    /// One row per selected channel, in property order. Column 0 is the lower source intensity,
    /// column 1 the upper and column 2 their difference, for example 100, 1100, 1000.
    /// </summary>
    double[,] m_valueTransfers;

    public ColorTransferTransformation()
    {
      Description = "Changing Pixel Type";
    }

    /// <summary>
    /// Two transformations are equal only if the target type, the target range and each channel's
    /// lower and upper bound all match. The difference column is not compared, and a missing value
    /// table on either side makes them unequal.
    /// </summary>
    public override bool equalsTransformation( DataTransformation transformation )
    {
      if (transformation is null)
        return false;

      if (transformation is not ColorTransferTransformation trans)
        return false;

      if (m_targetPixelType != trans.m_targetPixelType)
        return false;

      if (m_pixelTypeMinimum != trans.m_pixelTypeMinimum)
        return false;

      if (m_pixelTypeMaximum != trans.m_pixelTypeMaximum)
        return false;

      if (m_valueTransfers is null || trans.m_valueTransfers is null)
        return false;

      // Length counts every cell, so two tables with the same number of rows and columns pass
      // here; the loop then walks the channel rows.
      if (m_valueTransfers.Length != trans.m_valueTransfers.Length)
        return false;

      for (int c = 0; c < m_valueTransfers.GetLength(0); c++)
      {
        if (m_valueTransfers[c, 0] != trans.m_valueTransfers[c, 0])
          return false;

        if (m_valueTransfers[c, 1] != trans.m_valueTransfers[c, 1])
          return false;

      }

      return true;
    }

    public void setTargetPixelType( PixelType targetPixelType, double minimum, double maximum )
    {
      m_targetPixelType = targetPixelType;
      m_pixelTypeMinimum = minimum;
      m_pixelTypeMaximum = maximum;
      // validateParameters rejects the transformation when this difference is zero or negative.
      m_pixelTypeDifference = m_pixelTypeMaximum - m_pixelTypeMinimum;
    }

    public void setValueTransfers( double[,] valueTransfers )
    {
      m_valueTransfers = valueTransfers;
    }

    public override void fillAuditTrailEntry( AuditTrailEntry entry )
    {
      // Records the pixel type change, then one row per channel that sets its source range against
      // the shared target range, for example "100 - 1100" against "0 - 255".
      entry.ChangedValues.Add(new ChangedValueEntry("Pixel type", PixelTypeConverter.ToString(m_sourceRange.Image.PixelType), PixelTypeConverter.ToString(m_targetPixelType)));
      string toRow = String.Format("{0} - {1}", m_pixelTypeMinimum, m_pixelTypeMaximum);
      for (int c = 0; c < m_sourceRange.Channels.Count; c++)
      {
        entry.ChangedValues.Add(new ChangedValueEntry(String.Format("Channel {0} Intensity Range", c + 1), String.Format("{0} - {1}", m_valueTransfers[c, 0], m_valueTransfers[c, 1]), toRow));
      }
    }

    public override calnera.ImageAbstraction.ScopeDescription transformRange()
    {
      // Only the pixel type is replaced; all other settings stay as the base returns them.
      ScopeDescription sourceSettings = base.transformRange();
      sourceSettings.PixelType = m_targetPixelType;
      return sourceSettings;
    }

    public override bool validateParameters( StringBuilder error )
    {
      // Every check runs and appends its own message, so the caller gets all problems at once
      // rather than only the first.
      bool isValid = true;
      if (m_targetPixelType == PixelType.Unknown)
      {
        error.AppendLine("A pixel type has to be set.");
        isValid = false;
      }
      if (m_targetPixelType.Info().IsCompound)
      {
        error.AppendLine("Only simple pixel types are allowed.");
        isValid = false;
      }
      if (m_pixelTypeMaximum - m_pixelTypeMinimum <= 0)
      {
        error.AppendLine("Min value has to be smaller than max value.");
        isValid = false;
      }
      if(m_valueTransfers is not null)
      {
        for (int c = 0; c < m_valueTransfers.GetLength(0); c++)
        {
          // Column 2 is upper minus lower as the descriptor fills it, so an equal or inverted
          // channel range is rejected here.
          if (m_valueTransfers[c, 2] <= 0)
          {
            error.AppendLine(String.Format("Channel {0}: Min value has to be smaller than max value.", c + 1)); 
            isValid = false;
          }        
        }
      }
      return isValid;
    }

    protected override void tiling( IProgressMonitor monitor )
    {
      // Each target channel's display range is set to the target minimum and maximum before any
      // pixels are copied. PutIntoHistory false keeps these commands out of the history, and a
      // command that cannot execute is skipped.
      for (int targetChannel = 0; targetChannel < m_targetScope.Bounds.SizeC; targetChannel++)
      {
        ColorCommand colorCommand = new ColorCommand(m_targetDocument, m_targetScope, targetChannel);
        colorCommand.RangeMin = m_pixelTypeMinimum;
        colorCommand.RangeMax = m_pixelTypeMaximum;
        colorCommand.PutIntoHistory = false;
        if (colorCommand.canExecute())
          colorCommand.execute();
      }

      base.tiling(monitor);
    }

    protected override void copyRegion( IProgressMonitor monitor, Rectangle bounds, int targetFrame, int targetPlane, int targetChannel )
    {
      // The target indices are positions within the input's plane, frame and channel ranges. The
      // read uses the looked-up source indices, while the write uses the target positions.
      int plane = m_input.Planes[targetPlane];
      int frame = m_input.Frames[targetFrame];
      int channel = m_input.Channels[targetChannel];

      // Both buffers hold one plane of one channel for the region, and the using blocks release
      // them after the write.
      using (NativeImageBuffer inputBuffer = new NativeImageBuffer(m_sourceRange.Image.PixelType, bounds.Width, bounds.Height, 1, 1))
      {
        inputBuffer.Allocate();
        m_input.readChannelData(bounds, inputBuffer.DataPtr, inputBuffer.BufferSize, plane, frame, channel);
        using (NativeImageBuffer transferBuffer = new NativeImageBuffer(m_targetPixelType, bounds.Width, bounds.Height, 1, 1))
        {
          transferBuffer.Allocate();
          var sourcePixelTypeInformation = m_sourceRange.Image.PixelType.Info();
          var targetPixelTypeInformation = m_targetPixelType.Info();
          // The generic ColorTransfer is closed at run time over the native pixel structs of
          // source and target, so a single call path serves every pair of pixel types.
          IColorTransfer colortransferer = (IColorTransfer)Activator.CreateInstance(typeof(ColorTransfer<,>).MakeGenericType(new[] { sourcePixelTypeInformation.NativePixelStructType, targetPixelTypeInformation.NativePixelStructType }));
          // The row at targetChannel supplies this channel's source range; rows follow the channel
          // positions set in createTransformation.
          double min = m_valueTransfers[targetChannel,0];
          double max = m_valueTransfers[targetChannel,1];
          double diff = m_valueTransfers[targetChannel,2];
          colortransferer.TransferArray(inputBuffer.DataPtr, transferBuffer.DataPtr, inputBuffer.SampleCount, min, max, diff, m_pixelTypeMinimum, m_pixelTypeDifference);
          m_output.writeChannelData(transferBuffer.DataPtr, transferBuffer.BufferSize, bounds, targetPlane, targetFrame, targetChannel);
        }
      }


    }

    protected override long getMaxSize( Rectangle rect )
    {
      // Memory needed for the two buffers copyRegion allocates. A 512 by 512 region going from
      // 2-byte to 1-byte pixels needs 262144 times 3, or 786432 bytes.
      return rect.Width * rect.Height * (m_sourceRange.Image.PixelType.Info().SizeInBytes + m_targetScope.PixelType.Info().SizeInBytes);
    }

  }


  partial class ColorTransfer<TInputPixelType, TOutputPixelType> : IColorTransfer where TInputPixelType : unmanaged, IPixel<TInputPixelType> where TOutputPixelType : unmanaged, IPixel<TOutputPixelType>
  {

  }

}
