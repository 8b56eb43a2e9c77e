using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace projection;

internal partial class TileCache
{
    /// <summary>
    /// The value at a point of the (zoomed) volume, interpolated linearly between the neighbouring
    /// pixels of the two planes around z. Points outside the image read as 0.
    /// </summary>
    public unsafe double GetValue(double x, double y, double z)
    {
        // Z is not zoomed in the source, so the plane position is scaled back.
        float planeZ = (float)(z / m_scale);
        switch (m_scope.PixelType)
        {
            case PixelType.UInt8: UpdateCachedPlanesUInt8(planeZ); break;
            case PixelType.UInt16: UpdateCachedPlanesUInt16(planeZ); break;
            case PixelType.UInt32: UpdateCachedPlanesUInt32(planeZ); break;
            default: UpdateCachedPlanesFloat(planeZ); break;
        }
        double fz = planeZ - Math.Floor(planeZ);
        double lower = GetPlaneValue(m_lowerPlane, x, y);
        double upper = GetPlaneValue(m_upperPlane, x, y);
        return lower + (upper - lower) * fz;
    }

    private unsafe double GetPlaneValue(CachedPlane plane, double x, double y)
    {
        if (plane.Buffer == null)
            return 0;
        double px = x - m_xyBounds.X, py = y - m_xyBounds.Y;
        int x0 = (int)Math.Floor(px), y0 = (int)Math.Floor(py);
        double fx = px - x0, fy = py - y0;
        double v00 = Sample(plane, x0, y0), v10 = Sample(plane, x0 + 1, y0);
        double v01 = Sample(plane, x0, y0 + 1), v11 = Sample(plane, x0 + 1, y0 + 1);
        double top = v00 + (v10 - v00) * fx;
        double bottom = v01 + (v11 - v01) * fx;
        return top + (bottom - top) * fy;
    }

    private unsafe double Sample(CachedPlane plane, int x, int y)
    {
        if (x < 0 || y < 0 || x >= m_xyBounds.Width || y >= m_xyBounds.Height)
            return 0;
        DataBuffer buffer = new DataBuffer { Data = (IntPtr)plane.Buffer, Width = m_xyBounds.Width, Height = m_xyBounds.Height, PixelType = m_scope.PixelType };
        return Util.GetSample(&buffer, (long)y * m_xyBounds.Width + x);
    }

    // The loaders for 8, 16 and 32 bit and float planes: the reading is the same for each type.
    private void LoadPlaneUInt8(CachedPlane cachedPlane, int plane) { LoadPlane(cachedPlane, plane); }

    private void LoadPlaneUInt16(CachedPlane cachedPlane, int plane) { LoadPlane(cachedPlane, plane); }

    private void LoadPlaneUInt32(CachedPlane cachedPlane, int plane) { LoadPlane(cachedPlane, plane); }

    private void LoadPlaneFloat(CachedPlane cachedPlane, int plane) { LoadPlane(cachedPlane, plane); }

    /// <summary>
    /// Reads the XY bounds of one plane of the cached channel and frame into the plane's native
    /// buffer; the part outside the image, and a plane the image doesn't have, stay 0.
    /// </summary>
    private unsafe void LoadPlane(CachedPlane cachedPlane, int plane)
    {
        cachedPlane.Free();
        int sampleSize = ImageBuffer.GetSampleSize(m_scope.PixelType);
        long size = (long)m_xyBounds.Width * m_xyBounds.Height * sampleSize;
        cachedPlane.Buffer = (void*)Marshal.AllocHGlobal(new IntPtr(Math.Max(1L, size)));
        new Span<byte>(cachedPlane.Buffer, (int)size).Clear();
        cachedPlane.Plane = plane;

        Rectangle zoomedScope = m_scope.Bounds.Bounds2D;
        RectUtil.Zoom(ref zoomedScope, m_scale);
        Rectangle region = Rectangle.Intersect(m_xyBounds, zoomedScope);
        if (plane < 0 || region.Width <= 0 || region.Height <= 0)
            return;
        DataBuffer* read = DataBuffer.Create(region.Width, region.Height, m_scope.PixelType);
        try
        {
            if (!Util.ReadChannelData(read, m_scope, zoomedScope, region, m_frame, plane, m_channel))
                return;
            int rowBytes = region.Width * sampleSize;
            for (int row = 0; row < region.Height; row++)
            {
                byte* source = (byte*)read->Data + (long)row * rowBytes;
                byte* target = (byte*)cachedPlane.Buffer + (((long)(region.Y - m_xyBounds.Y + row) * m_xyBounds.Width) + (region.X - m_xyBounds.X)) * sampleSize;
                Buffer.MemoryCopy(source, target, rowBytes, rowBytes);
            }
        }
        finally
        {
            DataBuffer.Free(read);
        }
    }
}

/// <summary>
/// Native memory of the cached planes.
/// </summary>
internal static class Utilities
{
    public static unsafe void NativeMemory_delete(void* buffer)
    {
        if (buffer != null)
            Marshal.FreeHGlobal((IntPtr)buffer);
    }
}
