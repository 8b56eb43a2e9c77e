namespace Zenlelio.Micro.Native.Interfaces
{
  using System;

  /// <summary>Information about reading a LibTiffReader image.</summary>
  public struct LibTiffReadImageInfo
  {
    /// <summary>Gets or sets the buffer to put data into.</summary>
    public IntPtr PtrBuffer { get; set; }
    /// <summary>Gets or sets the size (in bytes) of the buffer.</summary>
    public int SizeBuffer { get; set; }
    /// <summary>Gets or sets the width in pixels of the image.</summary>
    public int Width { get; set; }
    /// <summary>Gets or sets the height in pixels of the image.</summary>
    public int Height { get; set; }
    /// <summary>Gets or sets the number of bytes in each line of the image.</summary>
    public int LineStride { get; set; }
    /// <summary>Gets or sets the type of the pixel (<see cref="PixelType"/>).</summary>
    public PixelType PixelType { get; set; }
  }
}
