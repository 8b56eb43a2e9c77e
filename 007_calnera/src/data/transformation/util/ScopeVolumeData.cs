/*
 * Presents a box of a 5D image (its x and y bounds, planes, frames and channels) as VolumeData,
 * and forwards channel reads and writes to the image's 2D pixel accessors. Geometry comes from
 * m_volume. When an explicit plane range is given, it takes precedence for Z, Depth and the plane
 * getters. updateScalingInformation switches the object into zoomed mode: reads then pass the
 * zoomed rectangle, and callers see zoomed plane numbers. transformPlane maps those back to image
 * planes, clamped to the frame's depth, before every read, write and region notification. Before
 * that call, plane numbers pass through unchanged.
 */
using calnera.browser;
// using calnera.browser.command; (not in this code base; nothing of it is used here)
using calnera.browser.filter;
// using calnera.core.util; (not in this code base; nothing of it is used here)
using calnera.data.transformation;
using calnera.data.transformation.geometry;
using calnera.data.transformation.util;
using calnera.geometry.transformation;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Interpolator; (not in this code base; nothing of it is used here)
// using calnera.ProjectionModule; (not in this code base; nothing of it is used here)
// using calnera.ProjectionModule.Iso3DProjectionAlgorithm; (not in this code base; nothing of it is used here)
// using calnera.ProjectionModule.Iso3DProjectionAlgorithm.position; (not in this code base; nothing of it is used here)
// using calnera.Units; (not in this code base; nothing of it is used here)
// using LandmarkRegistration; (not in this code base; nothing of it is used here)
using System;
using System.Drawing;
using System.Linq;
using Range = calnera.browser.filter.Range;

namespace calnera.data.transformation.util
{
  public partial class ScopeVolumeData : VolumeData
  {
    /// <summary>
    /// Document that fireRegionModified notifies.
    /// </summary>
    private Document m_document;

    private IImage5D m_image;

    /// <summary>
    /// Box in image pixels. Lower gives X and Y, and its Z extent is used when no plane range is
    /// set.
    /// </summary>
    private BoxInt m_volume;

    /// <summary>
    /// Optional explicit plane selection, set only by the second constructor; when it is null, the
    /// plane getters fall back to m_volume or the base class.
    /// </summary>
    private Range m_planes;

    private Range m_frames;

    private Range m_channels;


    #region ZoomImageData
    /// <summary>
    /// Zoom state, filled by updateScalingInformation. Until then the rectangle is the image's full
    /// 2D bounds, the scaling is 1, and transformPlane passes planes through unchanged.
    /// </summary>
    private bool m_isZoomed = false;
    private Rectangle m_zoomedScopeRectangle;
    private TripletDouble m_pixelSize;
    private int m_zOffset;
    private double m_zScaling;
    /// <summary>
    /// Plane range in zoomed numbering, derived from m_planes and read only while m_isZoomed is
    /// true.
    /// </summary>
    private Range m_zoomedPlanes;
    #endregion

    /// <summary>
    /// Covers the whole image: planes 0 to SizeZ, every frame and every channel, with no explicit
    /// plane range.
    /// </summary>
    public ScopeVolumeData( Document document, IImage5D scope ) : base()
    {
      m_document = document;
      m_image = scope;
      m_volume = new BoxInt(
        scope.Bounds.Bounds2D.Left, scope.Bounds.Bounds2D.Top, 0,
        scope.Bounds.Bounds2D.Right, scope.Bounds.Bounds2D.Bottom, scope.Bounds.SizeZ );
      m_frames = new Range( 0, scope.Bounds.SizeT - 1 );
      m_channels = new Range( 0, scope.Bounds.SizeC - 1 );

      m_zoomedScopeRectangle = m_image.Bounds.Bounds2D;
      m_pixelSize = new TripletDouble(m_image.PixelSize.X, m_image.PixelSize.Y, m_image.PixelSize.Z);
      m_zScaling = 1;
      // Z reads m_planes and m_volume, so this line must follow their assignment. m_isZoomed is
      // still false here, so Z does not touch m_zoomedPlanes.
      m_zOffset = Z;
      m_isZoomed = false;
    }

    public ScopeVolumeData( Document document, IImage5D image, Rectangle bounds, Range planes, Range frames, Range channels ) : base()
    {
      int first = 0;
      int last = 1;
      // An empty plane range gives a one-plane box from 0 to 1. Planes 3 to 7 give a Z extent of 3
      // to 8, with the upper bound exclusive.
      if (planes.Count > 0)
      {
        first = planes.Min();
        last = planes.Max() + 1;
      }
      m_document = document;
      m_image = image;
      m_volume = new BoxInt( bounds.X, bounds.Y, first, bounds.Right, bounds.Bottom, last );
      m_planes = planes;
      m_frames = frames;
      m_channels = channels;

      m_zoomedScopeRectangle = m_image.Bounds.Bounds2D;
      m_pixelSize = new TripletDouble(m_image.PixelSize.X, m_image.PixelSize.Y, m_image.PixelSize.Z);
      m_zScaling = 1;
      m_zOffset = Z;
      m_isZoomed = false;
    }

    /// <summary>
    /// Takes the box as given; with no plane range, Z and Depth come from the box.
    /// </summary>
    public ScopeVolumeData( Document document, IImage5D image, BoxInt volume, Range frames, Range channels ) : base()
    {
      m_document = document;
      m_image = image;
      m_volume = volume;
      m_frames = frames;
      m_channels = channels;

      m_zoomedScopeRectangle = m_image.Bounds.Bounds2D;
      m_pixelSize = new TripletDouble(m_image.PixelSize.X, m_image.PixelSize.Y, m_image.PixelSize.Z);
      m_zScaling = 1;
      m_zOffset = Z;
      m_isZoomed = false;
    }

    /// <summary>
    /// Rebuilds the zoomed plane range entry by entry by mapping each entry's first and last plane,
    /// so gaps between entries survive. With m_planes null it stays unset, and the plane getters
    /// keep using m_volume.
    /// </summary>
    public void updateScalingInformation(Rectangle zoomRect, double zScaling, int zOffset)
    {
      m_zoomedScopeRectangle = zoomRect;
      m_zScaling = zScaling;
      m_zOffset = zOffset;
      m_isZoomed = true;

      if (m_planes is not null) m_zoomedPlanes = new Range(m_planes.Entries.Select(entry => new RangeEntry(ConvertPlaneOriginalToZoomed(entry.First), ConvertPlaneOriginalToZoomed(entry.Last))).ToArray());
    }



    #region zoomedImageData
    /// <summary>
    /// Subtracts the z offset, divides by the scaling and adds the first selected plane. With first
    /// plane 10, offset 10 and scaling 2, plane 20 maps to 15. Math.Round rounds midpoints to even,
    /// so 2.5 becomes 2.
    /// </summary>
    private int ConvertPlaneOriginalToZoomed( int plane )
    {
      int zPlaneOffset = m_planes is not null ? m_planes.First : Z;
      return (int)Math.Round(((double)plane - m_zOffset) / m_zScaling + zPlaneOffset);
    }

    /// <summary>
    /// Inverse mapping: zoomed plane 15 goes back to (15 - 10) * 2 + 10 = 20.
    /// </summary>
    private int ConvertPlaneZoomedToOriginal( int plane )
    {
      int zPlaneOffset = m_planes is not null ? m_planes.First : Z;
      return (int)Math.Round(((double)plane - zPlaneOffset) * m_zScaling + m_zOffset);
    }
    #endregion


    public BoxInt Volume
    {
      get
      {
        return m_volume;
      }
    }

    public TripletDouble PixelSize
    {
      get
      {
        return m_pixelSize;
      }
    }

    public IImage5D Scope
    {
      get
      {
        return m_image;
      }
    }

    public Rectangle ScopeBounds
    {
      get
      {
        return m_image.Bounds.Bounds2D;
      }
    }

    public Rectangle ZoomedScopeBounds
    {
      get
      {
        return m_zoomedScopeRectangle;
      }
    }

    public override int X
    {
      get
      {
        return m_volume.Lower.X;
      }
    }

    public override int Y
    {
      get
      {
        return m_volume.Lower.Y;
      }
    }

    /// <summary>
    /// Zoomed mode changes Z only when a plane range exists; otherwise Z is the box's lower Z.
    /// </summary>
    public override int Z
    {
      get
      {
        if (m_planes is not null)
        {
          return m_isZoomed ? m_zoomedPlanes.First : m_planes.First;
        }
        return m_volume.Lower.Z;
      }
    }

    public override int Width
    {
      get
      {
        return m_volume.Width;
      }
    }

    public override int Height
    {
      get
      {
        return m_volume.Height;
      }
    }

    public override int Depth
    {
      get
      {
        // Depth, PlaneCount and Planes choose their source the same way Z does.
        if (m_planes is not null)
        {
          return m_isZoomed ? m_zoomedPlanes.Count : m_planes.Count;
        }
        return m_volume.Depth;
      }
    }

    public override int PlaneCount
    {
      get
      {
        if (m_planes is not null)
        {
          return m_isZoomed ? m_zoomedPlanes.Count : m_planes.Count;
        }
        return base.PlaneCount;
      }
    }

    public override Range Planes
    {
      get
      {
        if (m_planes is not null)
        {
          return m_isZoomed ? m_zoomedPlanes : m_planes;
        }
        return base.Planes;
      }
    }

    public override int FrameCount
    {
      get
      {
        return m_frames.Count();
      }
    }

    public override Range Frames
    {
      get
      {
        return m_frames;
      }
    }

    /// <summary>
    /// Replaces the frame range after construction; FrameCount and Frames follow it.
    /// </summary>
    internal void setFrames(Range frames)
    {
      m_frames = frames;
    }

    public override int ChannelCount
    {
      get
      {
        return m_channels.Count();
      }
    }

    public override Range Channels
    {
      get
      {
        return m_channels;
      }
    }

    public override PixelType PixelType
    {
      get
      {
        return m_image.PixelType;
      }
    }

    public override double PixelX
    {
      get
      {
        return m_pixelSize.X;
      }
    }

    public override double PixelY
    {
      get
      {
        return m_pixelSize.Y;
      }
    }

    public override double PixelZ
    {
      get
      {
        return m_pixelSize.Z;
      }
    }

    /// <summary>
    /// Reads pass the zoomed rectangle (the image's full 2D bounds until zoomed) together with the
    /// requested bounds, sampling nearest-neighbour unless an interpolation is given.
    /// </summary>
    public override bool ReadChannelData( Rectangle bounds, Array buffer, int plane, int frame, int channel )
    {
      return m_image.Get2D().ReadArray(m_zoomedScopeRectangle, bounds, buffer, frame, transformPlane(plane, frame), channel, Interpolation.Nearest);
    }

    /// <summary>
    /// Lets the caller supply the zoomed rectangle per call instead of the stored one.
    /// </summary>
    public bool ReadChannelData( Rectangle zoomedBounds, Rectangle bounds, Array buffer, int plane, int frame, int channel, Interpolation interpolation )
    {
      return m_image.Get2D().ReadArray(zoomedBounds, bounds, buffer, frame, transformPlane(plane, frame), channel, interpolation);
    }

    public override bool ReadChannelData( Rectangle bounds, Array buffer, int plane, int frame, int channel, Interpolation interpolation )
    {
      return m_image.Get2D().ReadArray(m_zoomedScopeRectangle, bounds, buffer, frame, transformPlane(plane, frame), channel, interpolation);
    }

    /// <summary>
    /// Same as the array reads, but into native memory of the given buffer size.
    /// </summary>
    public override bool readChannelData( Rectangle bounds, IntPtr buffer, long bufferSize, int plane, int frame, int channel )
    {
      return PixelAccessor.Get2D(m_image, null).Read64(m_zoomedScopeRectangle, bounds, buffer, bufferSize, frame, transformPlane(plane, frame), channel, Interpolation.Nearest);
    }

    public override bool readChannelData( Rectangle bounds, IntPtr buffer, long bufferSize, int plane, int frame, int channel, Interpolation interpolation )
    {
      return PixelAccessor.Get2D(m_image, null).Read64(m_zoomedScopeRectangle, bounds, buffer, bufferSize, frame, transformPlane(plane, frame), channel, interpolation);
    }

    /// <summary>
    /// Writes go to the given bounds without the zoomed rectangle; only the plane number is mapped.
    /// </summary>
    public override bool WriteChannelData( Array buffer, Rectangle bounds, int plane, int frame, int channel )
    {
      return m_image.GetWriter2D().WriteArray(bounds, buffer, 0, frame, transformPlane(plane, frame), channel);
    }

    public override bool writeChannelData( IntPtr buffer, long bufferSize, Rectangle bounds, int plane, int frame, int channel )
    {
      return PixelAccessor.GetWriter2D(m_image, null).Write64(bounds, buffer, bufferSize, frame, transformPlane(plane, frame), channel);
    }

    public override void fireRegionModified( Rectangle bounds, int plane, int frame )
    {
      // The document is told about the image plane, not the zoomed plane number.
      m_document.fireRegionModified(m_image, frame, transformPlane(plane, frame), bounds);
    }

    /// <summary>
    /// Example in zoomed mode with first plane 10, offset 10 and scaling 2: zoomed plane 15 becomes
    /// image plane 20, or 17 if that frame has only 18 planes.
    /// </summary>
    private int transformPlane(int plane, int frame)
    {
      if (!m_isZoomed)
      {
        return plane;
      }
      // Clamps the mapped plane into 0..GetSizeZ(frame) - 1 for that frame.
      return Math.Max(0, Math.Min(m_image.GetSizeZ(frame) - 1, ConvertPlaneZoomedToOriginal(plane)));
    }

  }

}
