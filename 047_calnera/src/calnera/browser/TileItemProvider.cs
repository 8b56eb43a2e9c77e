/*
 * Exposes the tiles of a tile source adapter as gallery item groups, one TileItemGroup per frame
 * and plane pair, with only the group at the current frame and plane visible. Assigning TileSource
 * subscribes to the adapter's events and builds the groups. A structure change rebuilds them, and
 * item changes are forwarded as gallery change events. Changing CurrentFrame or CurrentPlane
 * clamps the value, drops the cached current group and updates visibility.
 */
namespace calnera.browser;

using System;
using System.Collections.Generic;
using calnera.browser.gallery;

public class TileItemProvider : GalleryItemProvider, TileItemFactory
{
    private TileItemFactory m_tileItemFactory;
    private TileSourceAdapter m_tileSourceAdapter = null;
    private uint m_currentFrame = 0;
    private uint m_currentPlane = 0;
    private TileItemGroup m_currentPlaneGroup = null;
    private TileItemGroup[,] m_tileItemGroups = null;

    public TileItemProvider(
        TileSourceAdapter tileSourceAdapter,
        TileItemFactory tileItemFactory)
        : base()
    {
        // The factory is set before TileSource because the TileSource setter builds the groups,
        // and setupTileItemGroups does nothing while the factory is null.
        TileItemFactory = tileItemFactory;
        TileSource = tileSourceAdapter;
    }

    public TileItemProvider(
        TileSourceAdapter tileSourceAdapter)
        : base()
    {
        TileItemFactory = this;  // Use ourselves as factory
        TileSource = tileSourceAdapter;
    }

    public TileSourceAdapter TileSource
    {
        get { return m_tileSourceAdapter; }
        set
        {
            if (m_tileSourceAdapter != null)
            {
                m_tileSourceAdapter.StructureChangedEvent -= handleTileSourceStructureChanged;
                m_tileSourceAdapter.TileItemChangedEvent -= handleTileSourceItemChanged;
                m_tileSourceAdapter.TileItemsChangedEvent -= handleTileSourceItemsChanged;
            }

            m_tileSourceAdapter = value;
            if (value == null)
                throw new ArgumentNullException();

            m_tileSourceAdapter.StructureChangedEvent += handleTileSourceStructureChanged;
            m_tileSourceAdapter.TileItemChangedEvent += handleTileSourceItemChanged;
            m_tileSourceAdapter.TileItemsChangedEvent += handleTileSourceItemsChanged;

            setupTileItemGroups();
        }
    }

    public TileItemFactory TileItemFactory
    {
        get { return m_tileItemFactory; }
        set { m_tileItemFactory = value; }
    }

    public uint CurrentFrame
    {
        get { return m_currentFrame; }
        set
        {
            if (value != m_currentFrame)
            {
                m_currentFrame = value;

                // Clamps to the last frame, e.g. with 3 frames a request for 7 becomes 2. The
                // equality test runs before clamping, so such a request still refreshes visibility
                // even if the result equals the old frame.
                if (m_currentFrame >= m_tileSourceAdapter.Frames)
                    m_currentFrame = m_tileSourceAdapter.Frames - 1;
                // Clears the cache so CurrentPlaneTiles and CurrentPlaneTileCount look up the
                // group for the new position.
                m_currentPlaneGroup = null;

                showTileItemGroup(CurrentFrame, CurrentPlane);
            }
        }
    }

    public uint CurrentPlane
    {
        get { return m_currentPlane; }
        set
        {
            if (value != m_currentPlane)
            {
                m_currentPlane = value;

                if (m_currentPlane >= m_tileSourceAdapter.Planes)
                    m_currentPlane = m_tileSourceAdapter.Planes - 1;
                m_currentPlaneGroup = null;

                showTileItemGroup(CurrentFrame, CurrentPlane);
            }
        }
    }

    public uint CurrentPlaneTileCount
    {
        get
        {
            // Fills the cache lazily. It stays null, and the count is 0, when the groups are not
            // built yet or the current position is outside the adapter's range.
            if (m_currentPlaneGroup == null)
                m_currentPlaneGroup = getTileItemGroup(m_currentFrame, m_currentPlane);
            TileItemGroup group = m_currentPlaneGroup;
            if (group != null)
            {
                int rv = group.ItemCount;
                GC.KeepAlive(this);
                return (uint)rv;
            }
            GC.KeepAlive(this);
            return 0;
        }
    }

    public GalleryItemCollection CurrentPlaneTiles
    {
        get
        {
            if (m_currentPlaneGroup == null)
                m_currentPlaneGroup = getTileItemGroup(m_currentFrame, m_currentPlane);
            return m_currentPlaneGroup;
        }
    }

    public GalleryItemCollection getPlaneTiles(uint frame, uint plane)
    {
        // The current position goes through the cached group instead of indexing the array.
        if (frame == m_currentFrame && plane == m_currentPlane)
            return CurrentPlaneTiles;
        return getTileItemGroup(frame, plane);
    }

    /// <summary>
    /// Returns null before the groups are built or for a frame or plane outside the adapter's
    /// counts. A null slot, or a stored group whose Frame or Plane differs from its slot, raises
    /// InvalidProgramException.
    /// </summary>
    public TileItemGroup getTileItemGroup(uint frame, uint plane)
    {
        if (m_tileItemGroups == null)
            return null;
        if (frame >= m_tileSourceAdapter.Frames)
        {
            GC.KeepAlive(this);
            return null;
        }
        if (plane >= m_tileSourceAdapter.Planes)
        {
            GC.KeepAlive(this);
            return null;
        }
        TileItemGroup rv = m_tileItemGroups[frame, plane];
        if (rv != null && rv.Frame == frame && rv.Plane == plane)
        {
            GC.KeepAlive(this);
            return rv;
        }
        throw new System.InvalidProgramException();
    }

    /// <summary>
    /// Item creation used when the provider is its own factory; a subclass can override it to
    /// return other TileItem types.
    /// </summary>
    public virtual TileItem createTileItem(GalleryItemReference iref)
    {
        return new TileItem(iref);
    }

    protected void setupTileItemGroups()
    {
        if (this.TileItemFactory != null)
        {
            m_currentPlaneGroup = null;
            // The new array and list are filled completely before being assigned, so the groups
            // are replaced in one step. For 2 frames and 3 planes this makes 6 groups, listed
            // frame by frame: (0,0), (0,1), (0,2), (1,0) and so on.
            TileItemGroup[,] tileItemGroups
                = new TileItemGroup[m_tileSourceAdapter.Frames, m_tileSourceAdapter.Planes];
            LinkedList<GalleryItemGroup> itemGroups = new LinkedList<GalleryItemGroup>();

            for (uint frame = 0; frame < m_tileSourceAdapter.Frames; ++frame)
            {
                for (uint plane = 0; plane < m_tileSourceAdapter.Planes; ++plane)
                {
                    TileItemGroup itemGroup
                        = new TileItemGroup(m_tileSourceAdapter, TileItemFactory, frame, plane, m_tileSourceAdapter.TilesPerPlane);

                    // Visibility follows the current indices without clamping them. If the new
                    // structure has fewer frames or planes than those indices, no group is
                    // visible.
                    itemGroup.Visible = plane == m_currentPlane && frame == m_currentFrame;

                    tileItemGroups[frame, plane] = itemGroup;
                    itemGroups.AddLast(itemGroup);
                }
            }

            m_tileItemGroups = tileItemGroups;
            ItemGroups = itemGroups;
        }
    }

    protected void showTileItemGroup(uint frame, uint plane)
    {
        if (frame > m_tileSourceAdapter.Frames)
        {
            GC.KeepAlive(this);
            return;
        }
        if (plane > m_tileSourceAdapter.Planes)
        {
            GC.KeepAlive(this);
            return;
        }

        // Only TileItemGroup entries are touched: the matching one becomes visible and all others
        // are hidden.
        foreach (GalleryItemGroup itemGroup in this.ItemGroups)
        {
            TileItemGroup tileGroup = itemGroup as TileItemGroup;
            if (tileGroup != null)
            {
                tileGroup.Visible = tileGroup.Frame == frame && tileGroup.Plane == plane;
            }
        }
        GC.KeepAlive(this);
    }

    protected void handleTileSourceStructureChanged(TileSourceAdapter sender)
    {
        setupTileItemGroups();
    }

    protected void handleTileSourceItemChanged(TileSourceAdapter sender, GalleryItemReference iref)
    {
        fireItemChangedEvent(iref);
    }

    protected void handleTileSourceItemsChanged(TileSourceAdapter sender)
    {
       fireItemsChangedEvent();
    }
}
