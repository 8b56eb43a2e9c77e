namespace Zenlelio.Micro.Native.Interfaces
{
  using System;

  /// <summary>Information used to read an image for LsmImporter.</summary>
  public struct LSMReadImageInfo
  {
    /// <summary>Initializes a new instance of the <see cref="LSMReadImageInfo"/> struct.</summary>
    /// <param name="ptrBuffer">The pointer to the buffer.</param>
    /// <param name="sizeBuffer">The size of the buffer.</param>
    public LSMReadImageInfo(IntPtr ptrBuffer, long sizeBuffer)
    {
      // Width, height and pitch start at 0 and must be filled in before the struct describes a
      // real image.
      this.Width = this.Height = 0;
      this.LinePitch = 0;
      // -1 marks every coordinate as unspecified, so each IsXValid returns false until a value of
      // 0 or more is set.
      this.T = this.Z = this.C = this.M = this.R = this.H = this.I = this.S = -1;

      this.PtrBuffer = ptrBuffer;
      this.SizeBuffer = sizeBuffer;
      // This is only the starting pixel type; the field doc says it describes the data written to
      // the buffer.
      this.PixelType = PixelType.Bgr192ComplexFloat;
    }

    /// <summary>Returns true if the Z position coordinate is valid, rather than unknown or unspecified.</summary>
    public bool IsZValid() => this.Z >= 0;

    /// <summary>Returns true if the T position coordinate is valid, rather than unknown or unspecified.</summary>
    public bool IsTValid() => this.T >= 0;

    /// <summary>Returns true if the C position coordinate is valid, rather than unknown or unspecified.</summary>
    public bool IsCValid() => this.C >= 0;

    /// <summary>Returns true if the M position coordinate is valid, rather than unknown or unspecified.</summary>
    public bool IsMValid() => this.M >= 0;

    /// <summary>Returns true if the R position coordinate is valid, rather than unknown or unspecified.</summary>
    public bool IsRValid() => this.R >= 0;

    /// <summary>Returns true if the I position coordinate is valid, rather than unknown or unspecified.</summary>
    public bool IsIValid() => this.I >= 0;

    /// <summary>Returns true if the H position coordinate is valid, rather than unknown or unspecified.</summary>
    public bool IsHValid() => this.H >= 0;

    /// <summary>Returns true if the S position coordinate is valid, rather than unknown or unspecified.</summary>
    public bool IsSValid() => this.S >= 0;

    /// <summary>The pointer to the buffer.</summary>
    public IntPtr PtrBuffer;

    /// <summary>The size of the buffer in bytes.</summary>
    public long SizeBuffer;

    /// <summary>The width of the image in pixels (this structure doesn't support subwindows).</summary>
    public int Width;

    /// <summary>The height of the image in pixels (this structure doesn't support subwindows).</summary>
    public int Height;

    /// <summary>The number of bytes in each pixel line. This library assumes there is padding above and beyond the contents.</summary>
    public int LinePitch;

    /// <summary>The pixel format of the resultant data written to the buffer.</summary>
    public PixelType PixelType;

    /// <summary>The time (T) coordinate of the image being read.</summary>
    public int T;

    /// <summary>The depth (Z) coordinate of the image being read.</summary>
    public int Z;

    /// <summary>The channel (C) coordinate of the image being read.</summary>
    public int C;

    /// <summary>The slice (S) coordinate of the image being read.</summary>
    public int S;

    /// <summary>The rotation (R) coordinate of the image being read.</summary>
    public int R;

    /// <summary>The illumination view (I) coordinate of the image being read.</summary>
    public int I;

    /// <summary>The phase (H) coordinate of the image being read.</summary>
    public int H;

    /// <summary>The mosaic (M) coordinate of the image being read.</summary>
    public int M;
  }
}
