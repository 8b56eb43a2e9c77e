/*
 * Wraps one native scope of an image stack as a five-dimensional image with X, Y, Z planes, T
 * frames and C channels, and passes every metadata query and pixel transfer on to that scope. The
 * wrapper is also its own pixel reader, RGB reader and writer, so the accessor factory methods
 * return this same instance. Managed spans are pinned only for the single native call that uses
 * them. Equality and hashing follow the wrapped scope, so two wrappers over one scope compare
 * equal.
 */
using calnera.browser;
using imagecore.interop;
using System;
using System.Drawing;


namespace calnera.ImageAbstraction.Sis
{
  // ReSharper disable once ClassNeverInstantiated.Global
  public class SisImage5D : IImage5D, IEquatable<IImage5D>, IPixelAccessorFactory, IPixelReader2D, IPixelAccessor, IPixelReaderRGB, IPixelWriter2D
  {
    readonly SisImageContainer m_container;
    /// <summary>
    /// Native scope that every member delegates to; equality and hashing are also based on it.
    /// </summary>
    readonly ScopeBasePtr m_scope;


    internal SisImage5D(SisImageContainer container, ScopeBasePtr scope)
    {
      this.m_container = container;
      this.m_scope = scope;
    }


    #region IImage5D

    public string Id
    {
      get { return this.m_scope.Id; }
    }

    public long NumericId
    {
      get { return this.m_scope.NumericId; }
    }

    public string Name
    {
      get { return this.m_scope.Name; }
    }

    public IImageContainer Container
    {
      get { return this.m_container; }
    }

    public PixelBounds Bounds
    {
      get
      {
        // Combines the scope's 2D bounding rectangle with its plane, frame and channel counts; for
        // example, 10 planes, 5 frames and 2 channels give SizeZ 10, SizeT 5 and SizeC 2.
        Rectangle rectangle = this.m_scope.BoundingRectangle;

        PixelBounds result = new PixelBounds()
        {
          X = rectangle.X,
          Y = rectangle.Y,
          SizeX = rectangle.Width,
          SizeY = rectangle.Height,
          SizeZ = this.m_scope.PlaneCount,
          SizeT = this.m_scope.FrameCount,
          SizeC = this.m_scope.ChannelCount
        };

        return result;
      }
    }

    public PixelSize PixelSize
    {
      get { return this.m_scope.GetPixelSize(); }
    }

    public PixelType PixelType
    {
      get { return this.m_scope.PixelType; }
    }

    public ScopeBasePtr Scope
    { 
      get { return this.m_scope; }
    }

    public ChannelSettings GetChannelSettings(int c)
    {
      return m_scope.GetChannelSettings(c);
    }

    public int GetSizeZ(int t)
    {
      return m_scope.GetPlaneCount(t);
    }

    public DateTime GetStartTime()
    {
      return m_scope.GetFrameTime(0);
    }

    /// <summary>
    /// Times past the stored frames are extrapolated using the frame interval. With FrameCount 10
    /// the last index is 9, so t = 12 returns frame 9's relative time plus 3 intervals; for t up to
    /// 9 the stored relative time is returned directly.
    /// </summary>
    public TimeSpan GetTime(int t)
    {
      // correct for time beyond the initially specified number of frames
      int frameCount = this.m_scope.FrameCount - 1;

      if (t > frameCount)
      {
        TimeSpan lastFrameTime = this.m_scope.GetRelativeFrameTime(frameCount);
        double frameIntervals = t - frameCount;

        return lastFrameTime + TimeSpan.FromTicks((long)(frameIntervals * this.m_scope.FrameInterval.Ticks));
      }

      return this.m_scope.GetRelativeFrameTime(t);
    }

    public bool HasEquidistantTime
    {
      get
      {
        return this.m_scope.HasEquidistantFrames;
      }
    }

    public string DimensionMapping
    {
      // Builds a JSON object keyed IS that holds the numeric id, so NumericId 42 gives {"IS":42};
      // the container's FindMapping compares against this exact string.
      get { return $@"{{""IS"":{this.NumericId}}}"; }
    }

    public void SetChannelSettings(int c, ChannelSettings settings)
    {
      this.m_scope.SetChannelSettings(c, settings);
    }

    public void SetPixelSize(PixelSize pixelSize)
    {
      this.m_scope.SetPixelSize(pixelSize);
    }

    public void SetStartTime(DateTime dateTime)
    {
      // Lays the frames out equidistantly from the new start and keeps the current FrameInterval.
      this.m_scope.SetEquidistantFrameTime(dateTime, this.m_scope.FrameInterval);
    }

    public void SetTime(int t, TimeSpan timespan)
    {
      // The span is relative to frame 0's absolute time. Setting frame 0 itself therefore shifts
      // the base that later SetTime calls add to.
      this.m_scope.SetFrameTime(t, this.m_scope.GetFrameTime(0) + timespan);
    }

    /// <summary>
    /// Only another SisImage5D over an equal scope pointer matches; other IImage5D implementations
    /// never match.
    /// </summary>
    public bool Equals(IImage5D other)
    {
      return (other is SisImage5D oth && this.m_scope == oth.m_scope);
    }

    public override bool Equals(object obj)
    {
      return (obj is SisImage5D oth && this.m_scope == oth.m_scope);
    }

    public override int GetHashCode()
    {
      // Hashes the scope, so wrappers that are equal under Equals also hash alike.
      return this.m_scope.GetHashCode();
    }

    #endregion IImage5D

    #region IPixelAccessorFactory

    /// <summary>
    /// The wrapper implements the reader, writer and RGB reader itself, so each factory method
    /// returns this instance and allocates nothing.
    /// </summary>
    IPixelReader2D IPixelAccessorFactory.GetReader()
    {
      return this;
    }

    IPixelWriter2D IPixelAccessorFactory.GetWriter()
    {
      return this;
    }

    IPixelReaderRGB IPixelAccessorFactory.GetReaderRgb()
    {
      return this;
    }

    #endregion IPixelAccessorFactory

    #region IPixelAccessor

    public TimeSpan GetEquidistantTime()
    {
      return this.Scope.FrameInterval;
    }

    public void SetEquidistantTime(TimeSpan duration)
    {
      // Keeps frame 0's current time and re-spaces all frames at the given interval.
      this.m_scope.SetEquidistantFrameTime(this.m_scope.GetFrameTime(0), duration);
    }

    #endregion IPixelAccessor

    #region IPixelReaderRGB

    bool IPixelReaderRGB.ReadRGB<T>(Rectangle scaledBounds, Rectangle region, Span<T> interleavedPixels, int t, int z, RgbMode rgbMode, Interpolation interpolation, float opacity, int[] channels)
    {
      unsafe
      {
        // Pins the span so native code can write interleaved RGB output into it; the pointer is
        // valid only inside the fixed block.
        fixed (T* pData = interleavedPixels)
        {
          IntPtr destination = new(pData);

          return this.m_scope.readRegion(scaledBounds, region, destination, t, z, rgbMode, interpolation, opacity, channels);
        }
      }
    }

    #endregion IPixelReaderRGB

    #region IPixelReader2D

    bool IPixelReader2D.Read<T>(Rectangle scaledBounds, Rectangle region, Span<T> data, int t, int z, int c, Interpolation interpolation)
    {
      unsafe
      {
        // Pins the managed span and passes its address to the scope's channel read for the one
        // call.
        fixed (T* pData = data)
        {
          IntPtr destination = new IntPtr(pData);

          return this.m_scope.readChannelData(scaledBounds, region, destination, t, z, c);
        }
      }
    }

    bool IPixelReader2D.Read64(Rectangle scaledBounds, Rectangle region, nint data, long dataSize, int t, int z, int c, Interpolation interpolation)
    {
      // The buffer is already unmanaged, so it is passed straight through with the interpolation
      // mode. The native call receives no size, so data must already be large enough for the
      // region.
      return this.m_scope.readChannelData(scaledBounds, region, data, t, z, c, interpolation);
    }

    #endregion IPixelReader2D

    #region IPixelWriter2D

    bool IPixelWriter2D.Write<T>(Rectangle region, Span<T> data, int t, int z, int c)
    {
      unsafe
      {
        // Pins the source span only for the duration of the native write.
        fixed (T* pData = data)
        {
          IntPtr source = new IntPtr(pData);

          return this.m_scope.writeChannelData(source, region, t, z, c);
        }
      }
    }

    bool IPixelWriter2D.Write64(Rectangle region, nint data, long size, int t, int z, int c)
    {
      // The size is not passed on, so data must hold the full region.
      return this.m_scope.writeChannelData(data, region, t, z, c);
    }

    #endregion IPixelWriter2D

    #region Operators

    /// <summary>
    /// Two nulls compare equal and exactly one null compares unequal; otherwise the scope pointers
    /// decide.
    /// </summary>
    public static bool operator ==(SisImage5D l, SisImage5D r)
    {
      if (l is null || r is null)
      {
        return l is null & r is null;
      }

      return l.m_scope == r.m_scope;
    }

    public static bool operator !=(SisImage5D l, SisImage5D r)
    {
      if (l is null || r is null)
      {
        // This branch runs only when at least one side is null, so the result is true unless both
        // are null.
        return l is not null | r is not null;
      }

      return l.m_scope != r.m_scope;
    }

    #endregion Operators
  }
}
