/*
 * Gallery group for the tiles of one frame and plane that builds TileItems on demand through a
 * factory and forwards descriptor lookups to the shared tile source adapter.
 */
using System;
using calnera.browser.gallery;

namespace calnera.browser {
[System.Reflection.DefaultMember("Item")]
public class TileItemGroup : GalleryItemGroup {
	public TileItemGroup(TileSourceAdapter tileSourceAdapter, TileItemFactory tileItemFactory, uint frame, uint plane, uint tileCount) {
		m_tileSourceAdapter = tileSourceAdapter;
		m_tileItemFactory = tileItemFactory;

		m_frame = frame;
		m_plane = plane;
		m_tileCount = tileCount;
		// Frame 1, plane 2 gives "TileGroup-f1-p2", which TileItem uses as the first part of its
		// label.
		m_name = string.Format("TileGroup-f{0}-p{1}", m_frame, m_plane);
		System.GC.KeepAlive(this);
	}

	public override int getItemCount() {
		return (int)m_tileCount;
	}

	/// <summary>
	/// Each call asks the factory for a new item; nothing is cached here.
	/// </summary>
	public override GalleryItem getItem(int idx) {
		return createTileItem(idx);
	}

	public TileItem createTileItem(int idx) {
		// Indices at or beyond the tile count yield null instead of an item.
		if (idx < (int)m_tileCount) {
			TileItem ti = m_tileItemFactory.createTileItem(createReference(idx));
			System.GC.KeepAlive(this);
			return ti;
		}
		System.GC.KeepAlive(this);
		return null;
	}

	public TileSourceAdapter TileSource {
		get { return m_tileSourceAdapter; }
	}

	public TileSourceDescriptor sourceForTile(GalleryItemReference iref, TileSourceDescriptorPurpose purpose) {
		// Lookups are forwarded only for references that belong to this group, so a reference from
		// another group returns null.
		if (iref != null && m_tileSourceAdapter != null && iref.ItemGroup == this)
			return m_tileSourceAdapter.sourceForTile(iref, purpose);
		return null;
	}

	public uint Frame { get { return m_frame; } }
	public uint Plane { get { return m_plane; } }
	public string Name { get { return m_name; } }

	private string m_name;
	private TileSourceAdapter m_tileSourceAdapter;
	private TileItemFactory m_tileItemFactory;
	private uint m_frame;
	private uint m_plane;
	private uint m_tileCount;
}

}
