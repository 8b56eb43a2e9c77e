/*
 * Holds the settings that describe how tiles are laid out over frames and planes: their counts,
 * iteration order flags, which frame and plane are current, and a tile source mode with a
 * projection range and its on/off flag. It is a plain property bag, and every setter stores its
 * value as given, with no range check against Frames or Planes.
 */
using System.Runtime.InteropServices;

using calnera.browser;

class TileItemProviderMetadata
{
    private uint m_frames;
    private uint m_planes;
    private bool m_iterateFramesFirst;
    private bool m_invertPlaneOrder;
    private bool m_planeInterleavedTiles;
    private uint m_currentFrame;
    private uint m_currentPlane;
    private TileSourceMode m_tileSource;
    /// <summary>
    /// Stored independently of m_tileSourceProjectionActive; setting one never changes the other.
    /// </summary>
    private PlaneRange m_tileSourceProjectionRange;
    private bool m_tileSourceProjectionActive;

    public uint Frames
    {
        get { return m_frames; }
        set { m_frames = value; }
    }

    public uint Planes
    {
        get { return m_planes; }
        set { m_planes = value; }
    }

    public bool IterateFramesFirst
    {
        // The U1 marshalling attributes on this and the other three bool properties make the value
        // cross an interop boundary as a single byte instead of the default four-byte BOOL.
        [return: MarshalAs(UnmanagedType.U1)]
        get { return m_iterateFramesFirst; }
        [param: MarshalAs(UnmanagedType.U1)]
        set { m_iterateFramesFirst = value; }
    }

    public bool InvertPlaneOrder
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return m_invertPlaneOrder; }
        [param: MarshalAs(UnmanagedType.U1)]
        set { m_invertPlaneOrder = value; }
    }

    public bool PlaneInterleavedTiles
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return m_planeInterleavedTiles; }
        [param: MarshalAs(UnmanagedType.U1)]
        set { m_planeInterleavedTiles = value; }
    }

    public uint CurrentFrame
    {
        get { return m_currentFrame; }
        set { m_currentFrame = value; }
    }

    public uint CurrentPlane
    {
        get { return m_currentPlane; }
        set { m_currentPlane = value; }
    }

    public TileSourceMode TileSource
    {
        get { return m_tileSource; }
        set { m_tileSource = value; }
    }

    public PlaneRange TileSourceProjectionRange
    {
        get { return m_tileSourceProjectionRange; }
        set { m_tileSourceProjectionRange = value; }
    }

    public bool TileSourceProjectionActive
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return m_tileSourceProjectionActive; }
        [param: MarshalAs(UnmanagedType.U1)]
        set { m_tileSourceProjectionActive = value; }
    }
}
