namespace Zenlelio.Micro.Native.Interfaces
{
  /// <summary>Class encapsulating the information read from a Topography file.</summary>
  public class OpenGpsImportInformation
  {
    /// <summary>Gets or sets the width in pixels of the the topography represented (X).</summary>
    public int Width { get; set; }

    /// <summary>Gets or sets the height in pixels of the the topography represented (Y) .</summary>
    public int Height { get; set; }

    /// <summary>Gets or sets the elevation data stored in the topography (original buffer can be released as soon as this function returns).</summary>
    public float[] TopoData  { get; set; }

    /// <summary>Gets or sets the IOS5436p2 information (info of record type 2).</summary>
    public OpenGpsRecordType2Info RecordType2 { get; set; }

    /// <summary>Gets or sets the x spacing.</summary>
    public double SpacingX { get; set; }

    /// <summary>Gets or sets the y spacing.</summary>
    public double SpacingY { get; set; }
  }
}
