/*
 * Describes one tile of a histogram read and reads that tile's pixels into a native buffer. The
 * tile is identified by frame, plane and channel, plus the scope rectangle at the current zoom and
 * the tile rectangle. The caller can pass the same buffer for many packages, since it is resized
 * only when it holds fewer samples than the tile needs.
 */
using System.Drawing;

using calnera.ImageAbstraction;
using System.Diagnostics.CodeAnalysis;

namespace calnera.shareui.controls.histogram;

public class DataPackage
{
    public DataPackage(int frame, int plane, int channel, Rectangle zoomedScopeBounds, Rectangle tileBounds)
    {
        Frame = frame;
        Plane = plane;
        Channel = channel;
        ZoomedScopeBounds = zoomedScopeBounds;
        TileBounds = tileBounds;
    }

    /// <summary>
    /// Sample count of one tile and one channel; for example, a 64×32 tile gives 2048.
    /// </summary>
    public int PixelCount => TileBounds.Width * TileBounds.Height;
    public int Channel { get; private set; }
    public int Frame { get; private set; }
    public int Plane { get; private set; }
    public Rectangle TileBounds { get; private set; }
    public Rectangle ZoomedScopeBounds { get; private set; }

    public bool ReadData([DisallowNull] NativeImageBuffer buffer, IImage5D image)
    {
        if (buffer == null || !buffer.IsAllocated || buffer.SampleCount < PixelCount)
        {
            buffer.Resize(TileBounds.Width, TileBounds.Height, 1, 1);
            buffer.Allocate();
        }

        // Indices beyond the image leave the buffer unread and return false. The plane is checked
        // against the Z size of this frame, not a global Z size.
        if (Frame >= image.Bounds.SizeT
            || Channel >= image.Bounds.SizeC
            || Plane >= image.GetSizeZ(Frame))
        {
            return false;
        }

        return PixelAccessor
            .Get2D(image)
            .ReadImage(ZoomedScopeBounds, TileBounds, buffer, Frame, Plane, Channel);
    }
}
