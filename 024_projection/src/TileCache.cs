/*
 * Holds two Z planes in native buffers, at indexes floor(z) and floor(z) + 1, for the scope,
 * frame, channel and scale given to Init. Prepare frees both buffers and records the integer XY
 * box that covers four points. Each UpdateCachedPlanes variant handles one pixel type and keeps
 * the pair matching a requested z, reusing the upper plane when z moves up by one.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.math;
using System;
using System.Drawing;

namespace projection;

internal partial class TileCache
{
    /// <summary>
    /// Owns one native buffer and the index of the plane it holds; -1 with a null buffer means
    /// empty.
    /// </summary>
    private class CachedPlane : IDisposable
    {
        public int Plane;

        public unsafe void* Buffer;

        public unsafe CachedPlane()
        {
            Plane = -1;
            Buffer = null;
        }

        ~CachedPlane()
        {
            Dispose(bDisposing: false);
        }

        /// <summary>
        /// Both branches free the buffer the same way, and the finalizer reaches here with
        /// bDisposing false; unlike Free, this leaves Buffer and Plane as they are.
        /// </summary>
        protected virtual unsafe void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                Utilities.NativeMemory_delete(Buffer);
                GC.KeepAlive(this);
                return;
            }
            Utilities.NativeMemory_delete(Buffer);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Releases the buffer and resets to the empty state, so the Plane checks in
        /// UpdateCachedPlanes treat this object as holding nothing.
        /// </summary>
        public unsafe void Free()
        {
            Utilities.NativeMemory_delete(Buffer);
            Buffer = null;
            Plane = -1;
        }

        public void Dispose()
        {
            Dispose(bDisposing: true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    private CachedPlane m_lowerPlane;

    private CachedPlane m_upperPlane;

    private Rectangle m_xyBounds;

    private IImage5D m_scope;

    private int m_frame;

    private int m_channel;

    private double m_scale;

    public TileCache()
    {
        m_lowerPlane = new CachedPlane();
        m_upperPlane = new CachedPlane();
        m_scope = null;
        m_frame = -1;
        m_channel = -1;
        m_scale = 1.0;
    }

    public void Init(IImage5D scope, int frame, int channel, double scale)
    {
        m_scope = scope;
        m_frame = frame;
        m_channel = channel;
        m_scale = scale;
    }

    /// <summary>
    /// Frees both cached planes, then stores in m_xyBounds the integer box around the four points'
    /// X and Y. Left and top are floored minima; right and bottom are ceiled maxima plus one.
    /// Because FromLTRB's right edge is exclusive, X values 2.3, 5.7, 4.0 and 3.1 give left 2,
    /// right 7, width 5, covering columns 2 to 6.
    /// </summary>
    public void Prepare(Point3D p1, Point3D p2, Point3D p3, Point3D p4)
    {
        Free();
        float num = (float)p4.X;
        float num2 = (float)p3.X;
        float num3 = (float)p2.X;
        float num4 = (float)p1.X;
        float num5 = num4;
        if (num4 > num3)
        {
            num5 = num3;
        }
        if (num5 > num2)
        {
            num5 = num2;
        }
        if (num5 > num)
        {
            num5 = num;
        }
        float num6 = num4;
        if (num4 < num3)
        {
            num6 = num3;
        }
        if (num6 < num2)
        {
            num6 = num2;
        }
        if (num6 < num)
        {
            num6 = num;
        }
        float num7 = (float)p4.Y;
        float num8 = (float)p3.Y;
        float num9 = (float)p2.Y;
        float num10 = (float)p1.Y;
        float num11 = num10;
        if (num10 > num9)
        {
            num11 = num9;
        }
        if (num11 > num8)
        {
            num11 = num8;
        }
        if (num11 > num7)
        {
            num11 = num7;
        }
        float num12 = num10;
        if (num10 < num9)
        {
            num12 = num9;
        }
        if (num12 < num8)
        {
            num12 = num8;
        }
        if (num12 < num7)
        {
            num12 = num7;
        }
        int num13 = (int)Math.Floor(num5);
        int num14 = (int)Math.Ceiling(num6) + 1;
        int num15 = (int)Math.Floor(num11);
        int num16 = (int)Math.Ceiling(num12) + 1;
        Rectangle xyBounds = Rectangle.FromLTRB(num13, num15, num14, num16);
        m_xyBounds = xyBounds;
        GC.KeepAlive(this);
    }

    public void Free()
    {
        m_lowerPlane.Free();
        m_upperPlane.Free();
        GC.KeepAlive(this);
    }

    /// <summary>
    /// Same min/max of four values that Prepare computes inline, written through the two pointers,
    /// which must point to writable floats.
    /// </summary>
    private unsafe void GetMinMax(float a, float b, float c, float d, float* minValue, float* maxValue)
    {
        *minValue = a;
        if (a > b)
        {
            *minValue = b;
        }
        if (*minValue > c)
        {
            *minValue = c;
        }
        if (*minValue > d)
        {
            *minValue = d;
        }
        *maxValue = a;
        if (a < b)
        {
            *maxValue = b;
        }
        if (*maxValue < c)
        {
            *maxValue = c;
        }
        if (*maxValue < d)
        {
            *maxValue = d;
        }
    }

    /// <summary>
    /// The lower plane is floor(z) and the upper floor(z) + 1. If the lower index changed and the
    /// upper already holds it, the old lower buffer is freed, the upper object becomes the lower,
    /// and a new empty upper is made; otherwise the lower is reloaded. Example: z = 4.3 loads
    /// planes 4 and 5; a later z = 5.6 promotes 5 and loads only 6.
    /// </summary>
    private void UpdateCachedPlanesUInt8(float z)
    {
        int num = (int)Math.Floor(z);
        int num2 = num + 1;
        CachedPlane cachedPlane = m_lowerPlane;
        if (cachedPlane.Plane != num)
        {
            if (m_upperPlane.Plane == num)
            {
                cachedPlane.Free();
                m_lowerPlane = m_upperPlane;
                m_upperPlane = new CachedPlane();
            }
            else
            {
                LoadPlaneUInt8(cachedPlane, num);
            }
        }
        CachedPlane cachedPlane2 = m_upperPlane;
        if (cachedPlane2.Plane != num2)
        {
            LoadPlaneUInt8(cachedPlane2, num2);
        }
    }

    /// <summary>
    /// Same update as UpdateCachedPlanesUInt8, loading through LoadPlaneUInt16.
    /// </summary>
    private void UpdateCachedPlanesUInt16(float z)
    {
        int num = (int)Math.Floor(z);
        int num2 = num + 1;
        CachedPlane cachedPlane = m_lowerPlane;
        if (cachedPlane.Plane != num)
        {
            if (m_upperPlane.Plane == num)
            {
                cachedPlane.Free();
                m_lowerPlane = m_upperPlane;
                m_upperPlane = new CachedPlane();
            }
            else
            {
                LoadPlaneUInt16(cachedPlane, num);
            }
        }
        CachedPlane cachedPlane2 = m_upperPlane;
        if (cachedPlane2.Plane != num2)
        {
            LoadPlaneUInt16(cachedPlane2, num2);
        }
    }

    /// <summary>
    /// Same update as UpdateCachedPlanesUInt8, loading through LoadPlaneUInt32.
    /// </summary>
    private void UpdateCachedPlanesUInt32(float z)
    {
        int num = (int)Math.Floor(z);
        int num2 = num + 1;
        CachedPlane cachedPlane = m_lowerPlane;
        if (cachedPlane.Plane != num)
        {
            if (m_upperPlane.Plane == num)
            {
                cachedPlane.Free();
                m_lowerPlane = m_upperPlane;
                m_upperPlane = new CachedPlane();
            }
            else
            {
                LoadPlaneUInt32(cachedPlane, num);
            }
        }
        CachedPlane cachedPlane2 = m_upperPlane;
        if (cachedPlane2.Plane != num2)
        {
            LoadPlaneUInt32(cachedPlane2, num2);
        }
    }

    /// <summary>
    /// Same update as UpdateCachedPlanesUInt8, loading through LoadPlaneFloat.
    /// </summary>
    private void UpdateCachedPlanesFloat(float z)
    {
        int num = (int)Math.Floor(z);
        int num2 = num + 1;
        CachedPlane cachedPlane = m_lowerPlane;
        if (cachedPlane.Plane != num)
        {
            if (m_upperPlane.Plane == num)
            {
                cachedPlane.Free();
                m_lowerPlane = m_upperPlane;
                m_upperPlane = new CachedPlane();
            }
            else
            {
                LoadPlaneFloat(cachedPlane, num);
            }
        }
        CachedPlane cachedPlane2 = m_upperPlane;
        if (cachedPlane2.Plane != num2)
        {
            LoadPlaneFloat(cachedPlane2, num2);
        }
    }
}
