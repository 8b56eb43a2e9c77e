namespace Zenlelio.Micro.Native.Interfaces
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>Structure containing information used to write a Topography.</summary>
  public class OpenGpsExportInfo
  {
    /// <summary>
    /// Float corresponds to 4-byte points and Double to 8-byte points in DataBuffer, which sets the
    /// row width that Stride must cover.
    /// </summary>
    public enum DataType
    {
      Float,
      Double,
    }

    /// <summary>Initializes a new instance of the <see cref="OpenGpsExportInfo" /> class.</summary>
    public OpenGpsExportInfo()
    {
      // A fresh record type 2 object is created so RecordType2 is never null after construction
      // unless set so later.
      this.recordType2Info = new OpenGpsRecordType2Info();

      // NaN offsets mean "not set"; every comparison with NaN is false, so a test for this must
      // use double.IsNaN.
      this.InvalidateOffsets();
    }

    /// <summary>Structure containing all the members associated with Record Type 2.</summary>
    public OpenGpsRecordType2Info RecordType2 { get => recordType2Info; set => recordType2Info = value; }

    /// <summary>Increment along X direction.</summary>
    public double XIncrement { get => xIncrement; set => xIncrement = value; }

    /// <summary>Increment along Y direction.</summary>
    public double YIncrement { get => yIncrement; set => yIncrement = value; }

    /// <summary>Offset along X direction.</summary>
    public double XOffset { get => xOffset; set => xOffset = value; }

    /// <summary>Offset along Y direction.</summary>
    public double YOffset { get => yOffset; set => yOffset = value; }

    /// <summary>Increment along Z direction.</summary>
    public double ZIncrement { get => zIncrement; set => zIncrement = value; }

    /// <summary>Offset along Z direction.</summary>
    public double ZOffset { get => zOffset; set => zOffset = value; }

    /// <summary>Width of the topography (number of points in X).</summary>
    public int Width { get => width; set => width = value; }

    /// <summary>Height of the topography (number of points in Y).</summary>
    public int Height { get => height; set => height = value; }

    /// <summary>Stride (memory offset from one line of points to the next). 4*Width generally.</summary>
    public int Stride { get => stride; set => stride = value; }

    /// <summary>Buffer containing the Height*Stride bytes. Points are from 0..(Height*Width)-1 along Height and 0..Width*TypeSize-1, where TypeSize = 4 for floating point or 8 for double.</summary>
    public SafeBuffer DataBuffer { get => dataBuffer; set => dataBuffer = value; }

    /// <summary>Type of data contained in the buffer.</summary>
    public DataType DataBufferDataType { get => dataType; set => dataType = value; }

    #region Private Methods

    /// <summary>Invalidates the offsets.</summary>
    private void InvalidateOffsets()
    {
      // The increments are left at 0 and only the offsets become NaN.
      this.xOffset = this.yOffset = this.zOffset = Double.NaN;
    }
    #endregion // Private Methods

    #region Private Fields

    private double xIncrement;
    private double yIncrement;
    private double zIncrement;
    private double xOffset;
    private double yOffset;
    private double zOffset;
    private OpenGpsRecordType2Info recordType2Info;
    private int width;
    private int height;
    private int stride;
    private DataType dataType;
    private SafeBuffer dataBuffer;
    #endregion // Private Fields
  }
}
