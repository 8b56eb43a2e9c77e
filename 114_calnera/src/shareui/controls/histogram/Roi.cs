/*
 * Describes a block of an image to histogram: a 2D rectangle, plus a frame range and a plane range
 * given as a first index and a count.
 */
using calnera.ImageAbstraction;
using System.Drawing;

namespace calnera.shareui.controls.histogram
{
  public class Roi
  {
    public Roi() { }
    /// <summary>
    /// Covers the full 2D bounds and every frame and plane of the image.
    /// </summary>
    public Roi(IImage5D image) : this(image, image.Bounds.Bounds2D, 0, image.Bounds.SizeT, 0, image.Bounds.SizeZ) { }
    /// <summary>
    /// Covers a single frame and a single plane over the full 2D bounds.
    /// </summary>
    public Roi(IImage5D image, int frame, int plane) : this(image, image.Bounds.Bounds2D, frame, 1, plane, 1) { }
    public Roi(IImage5D image, Rectangle bounds, int firstFrame, int frameCount, int firstPlane, int planeCount)
    {
      Image = image;
      Bounds = bounds;
      FirstFrame = firstFrame;
      FrameCount = frameCount;
      FirstPlane = firstPlane;
      PlaneCount = planeCount;
    }

    public int FirstFrame { get; set; }
    public int FrameCount { get; set; }
    /// <summary>
    /// Inclusive end of the frame range. FirstFrame 2 with FrameCount 3 gives 4, and a count of 0
    /// gives a last frame before the first, which is an empty range.
    /// </summary>
    public int LastFrame { get { return FirstFrame + FrameCount - 1; } }

    public int FirstPlane { get; set; }
    public int PlaneCount { get; set; }
    public int LastPlane { get { return FirstPlane + PlaneCount - 1; } }

    public Rectangle Bounds { get; set; }

    IImage5D m_image;
    public IImage5D Image { get { return m_image; } set { m_image = value; } }
  }
}
