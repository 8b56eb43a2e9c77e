/*
 * Provides the shared state and lookup logic for tile source adapters that lay an image's frames
 * and planes out as a grid of tiles. Subclasses say whether planes and frames may change and how a
 * (frame, plane, tile) triple maps to a TileSourceDescriptor, and the base class routes gallery
 * lookups to that mapping. The layout setters accept only changes the subclass allows, then call
 * the adjustment hooks, which by default raise the structure-changed event so listeners rebuild.
 * Per-tile plane shift corrections are stored here, and each subclass subtracts them from the
 * plane before it maps a tile.
 */
using System;
using calnera.ImageAbstraction;
using System.Collections.Generic;
using calnera.browser.gallery;

namespace calnera.browser {
public abstract class AdjustableTileSourceAdapter : TileSourceAdapter {
	/// <summary>
	/// Leaves document and scope null; the layout defaults to one frame and one plane with no tiles
	/// until a subclass fills in the counts.
	/// </summary>
	protected AdjustableTileSourceAdapter() {
		m_document = null;
		m_scope = null;

		m_frames = 1;
		m_planes = 1;

		m_iterateFramesFirst = false;
		m_planeInterleavedTiles = false;
		m_invertPlaneOrder = false;

		m_tileCount = 0;
		m_tilesPerPlane = 0;
		m_tilesLeft = 0;

		m_minPlaneShift = 0;
		m_maxPlaneShift = 0;
	}

	/// <summary>
	/// Starts from the same one-frame, one-plane layout; the tile counts stay zero here and each
	/// subclass constructor sets them from the image or document.
	/// </summary>
	public AdjustableTileSourceAdapter(Document doc, IImage5D scope) {
		m_document = doc;
		m_scope = scope;

		m_frames = 1;
		m_planes = 1;

		m_iterateFramesFirst = false;
		m_planeInterleavedTiles = false;
		m_invertPlaneOrder = false;

		m_tileCount = 0;
		m_tilesPerPlane = 0;
		m_tilesLeft = 0;

		m_minPlaneShift = 0;
		m_maxPlaneShift = 0;
	}


	public virtual uint Planes {
		get { return m_planes; }
		set {
			// Ignored when the subclass reports planes as fixed or the value is unchanged, so the
			// hook and the structure-changed event fire only on a real change.
			if (PlanesAdjustable && value != m_planes) {
				m_planes = value;
				onPlaneSetupAdjusted();
			}
		}
	}

	public virtual bool PlaneInterleavedTiles {
		get { return m_planeInterleavedTiles; }
		set {
			if (PlanesAdjustable && value != m_planeInterleavedTiles) {
				m_planeInterleavedTiles = value;
				onPlaneSetupAdjusted();
			}
		}
	}

	public virtual bool InvertPlaneOrder {
		get { return m_invertPlaneOrder; }
		set {
			// Unlike the other layout setters, inversion is not gated by PlanesAdjustable, so even
			// fixed-layout adapters can flip plane order.
			if (value != m_invertPlaneOrder) {
				m_invertPlaneOrder = value;
				onPlaneSetupAdjusted();
			}
		}
	}

	public virtual uint Frames {
		get { return m_frames; }
		set {
			// Frame changes go through onFrameSetupAdjusted rather than the plane hook, so
			// subclasses can recompute what depends on frames separately.
			if (FramesAdjustable && value != m_frames) {
				m_frames = value;
				onFrameSetupAdjusted();
			}
		}
	}

	public virtual bool IterateFramesFirst {
		get { return m_iterateFramesFirst; }
		set {
			if (FramesAdjustable && value != m_iterateFramesFirst) {
				m_iterateFramesFirst = value;
				onFrameSetupAdjusted();
			}
		}
	}


	public virtual uint TileCount { get { return m_tileCount; } }
	public virtual uint TilesPerPlane { get { return m_tilesPerPlane; } }
	public virtual uint TilesLeft { get { return m_tilesLeft; } }

	public virtual TileSourceDescriptor sourceForTiles(TileSourceDescriptorPurpose purpose) {
		// Scans tiles fastest, then planes, then frames, and returns the first position the
		// subclass can resolve; with 2 planes and 3 tiles per plane it tries (0,0,0), (0,0,1),
		// (0,0,2), (0,1,0) and so on. With TilesPerPlane of zero the loop never runs and the
		// result is null.
		for (uint frame = 0, plane = 0, tileIdx = 0; tileIdx < TilesPerPlane; ) {
			if (plane >= Planes || frame >= Frames)
				break;
			TileSourceDescriptor tds = sourceForTileDataAccess(frame , plane, tileIdx);
			if (tds != null)
				return tds;

			if (++tileIdx >= TilesPerPlane) {
				++plane;
				tileIdx = 0;
			}

			// Wrapping plane back to 0 moves on to the next frame; the range check at the top ends
			// the loop once frame reaches Frames.
			if (plane >= Planes) {
				++frame;
				plane = 0;
			}
		}

		return null;
	}

	public virtual TileSourceDescriptor sourceForTile(GalleryItemReference iref, TileSourceDescriptorPurpose purpose) {
		// A null reference means any tile will do, so the first resolvable one is returned.
		if (iref == null)
			return sourceForTiles(purpose);

		uint frame = 0, plane = 0, tileIdx = (uint)iref.Index;

		// Frame and plane come from the owning group; a reference whose group is not a
		// TileItemGroup is looked up as frame 0, plane 0.
		TileItemGroup tsg = iref.ItemGroup as TileItemGroup;
		if (tsg != null) {
			frame = tsg.Frame;
			plane = tsg.Plane;
		}

		return sourceForTileDataAccess(frame, plane, tileIdx);
	}

	/// <summary>
	/// Handler lists change under a lock on this instance, and each raise method copies the
	/// delegate to a local first, so a handler removed on another thread between the null check and
	/// the call cannot cause a null invocation.
	/// </summary>
	public virtual event TileSourceAdapter.StructureChangedEventHandler StructureChangedEvent
		{ add { lock (this) { m_structureChangedHandler += value; } } remove { lock(this) { m_structureChangedHandler -= value; } } }
	protected virtual void raise_StructureChangedEvent(TileSourceAdapter value0) { TileSourceAdapter.StructureChangedEventHandler handler = m_structureChangedHandler; if(handler != null) handler(value0); }

	public virtual event TileSourceAdapter.TileItemChangedEventHandler TileItemChangedEvent
		{ add { lock (this) { m_tileItemChangedHandler += value; } } remove { lock(this) { m_tileItemChangedHandler -= value; } } }
	protected virtual void raise_TileItemChangedEvent(TileSourceAdapter value0, GalleryItemReference value1) { TileSourceAdapter.TileItemChangedEventHandler handler = m_tileItemChangedHandler; if(handler != null) handler(value0, value1); }

	public virtual event TileSourceAdapter.TileItemsChangedEventHandler TileItemsChangedEvent
		{ add { lock (this) { m_tileItemsChangedHandler += value; } } remove { lock(this) { m_tileItemsChangedHandler -= value; } } }
	protected virtual void raise_TileItemsChangedEvent(TileSourceAdapter value0) { TileSourceAdapter.TileItemsChangedEventHandler handler = m_tileItemsChangedHandler; if(handler != null) handler(value0); }






	/// <summary>
	/// Minimum and maximum both start at 0 and only widen, so the range always includes 0;
	/// corrections of -2 and 3 give min -2, max 3 and a count of 5.
	/// </summary>
	public virtual uint PlaneShiftCorrectionCount { get { return (uint)(m_maxPlaneShift - m_minPlaneShift); } }
	public virtual uint MinPlaneShiftCorrection { get { return (uint)(m_minPlaneShift); } }
	public virtual uint MaxPlaneShiftCorrection { get { return (uint)(m_maxPlaneShift); } }

	/// <summary>
	/// Corrections are keyed by tile index alone; the frame argument does not select a separate
	/// entry.
	/// </summary>
	public virtual void setPlaneShiftCorrectionForTile(uint frame, uint tileIdx, int offset) {
		if (m_planeShiftCorrections == null) {
			m_planeShiftCorrections = new System.Collections.Generic.Dictionary<uint, int>();
		}

		int prev = 0;
		// Only a new or different offset is stored and triggers a plane setup change, so repeating
		// the same value does no layout work.
		if (!m_planeShiftCorrections.TryGetValue(tileIdx, out prev) || prev != offset) {
			m_planeShiftCorrections[tileIdx] = offset;

			if (offset < m_minPlaneShift)
				m_minPlaneShift = offset;
			if (offset > m_maxPlaneShift)
				m_maxPlaneShift = offset;

			onPlaneSetupAdjusted();
		}
	}

	public virtual int planeShiftCorrectionForTile(uint frame, uint tileIdx) {
		if (m_planeShiftCorrections == null)
			return 0;

		// Tiles without an entry report 0, because TryGetValue leaves the default value when the
		// key is missing.
		int items = 0;
		m_planeShiftCorrections.TryGetValue(tileIdx, out items);
		System.GC.KeepAlive(this);
		return items;
	}







	/// <summary>
	/// Subclasses build every descriptor through this, so overriding it changes the descriptor type
	/// for all lookups.
	/// </summary>
	protected virtual TileSourceDescriptor createTileSourceDescriptor(uint tileIdx, Document doc, IImage5D scope, uint frame, uint plane)
		{ return new TileSourceDescriptor(tileIdx, doc, scope, frame, plane); }

	/// <summary>
	/// The default hooks only notify; subclasses that cache layout override them to recompute
	/// before notifying.
	/// </summary>
	protected virtual void onPlaneSetupAdjusted() { onStructureChanged(); }
	protected virtual void onFrameSetupAdjusted() { onStructureChanged(); }


	/// <summary>
	/// These gate the Planes, PlaneInterleavedTiles, Frames and IterateFramesFirst setters.
	/// </summary>
	public abstract bool PlanesAdjustable { get; }
	public abstract bool FramesAdjustable { get; }

	// Every source adapter that adjust the # of planes and/or frames should also override this.
	public abstract TileSourceDescriptor sourceForTileDataAccess(uint frame, uint plane, uint tileIdx);



	protected virtual void onStructureChanged() {
		raise_StructureChangedEvent(this);
	}

	protected virtual void onTileItemChanged(GalleryItemReference iref)
	{ raise_TileItemChangedEvent(this, iref); }
	protected virtual void onTileItemsChanged()
	{ raise_TileItemsChangedEvent(this); }

	private TileSourceAdapter.StructureChangedEventHandler m_structureChangedHandler;
	private TileSourceAdapter.TileItemChangedEventHandler m_tileItemChangedHandler;
	private TileSourceAdapter.TileItemsChangedEventHandler m_tileItemsChangedHandler;

	protected Document m_document;
	protected IImage5D m_scope;
	protected uint m_frames;
	protected uint m_planes;
	protected bool m_iterateFramesFirst;
	protected bool m_planeInterleavedTiles;
	protected bool m_invertPlaneOrder;
	/// <summary>
	/// Subclasses fill these in; the base class only reads them through its properties and its scan
	/// loop.
	/// </summary>
	protected uint m_tileCount;
	protected uint m_tilesPerPlane;
	protected uint m_tilesLeft;

	/// <summary>
	/// Created on the first correction; while it is null every tile's correction is 0.
	/// </summary>
	protected Dictionary<uint, int> m_planeShiftCorrections;
	protected int m_minPlaneShift;
	protected int m_maxPlaneShift;
}
}
