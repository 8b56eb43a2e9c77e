/*
 * Splits each frame's Z slices among an adjustable number of stack planes, so the slices of one
 * frame become several tiles per plane. onPlaneSetupAdjusted clamps the plane count and derives
 * the per-plane tile counts that the lookup range check relies on.
 */
using System;
using calnera.ImageAbstraction;
using calnera.browser.gallery;

namespace calnera.browser {
// PlaneTileSourceAdapter maps each frame's planes into tiles which are displayed in a stack
// instead of as video frames.
public class PlaneTileSourceAdapter : AdjustableTileSourceAdapter {
	public PlaneTileSourceAdapter(Document doc, IImage5D scope) : base(doc, scope) {
		m_planeInterleavedTiles = true;

		IImage5D img = m_scope;
		if (img != null) {
			// Without a scope all counts stay 0 and the single default plane has no tiles.
			m_tilesPerFrame = (uint)m_scope.Bounds.SizeZ;
			m_frames = (uint)m_scope.Bounds.SizeT;
			onPlaneSetupAdjusted();
		}
	}

	public override bool PlanesAdjustable { get { return true; } }
	public override bool FramesAdjustable { get { return false; } }


	public override TileSourceDescriptor sourceForTileDataAccess(uint frame, uint plane, uint tileIdx) {
		plane -= (uint)planeShiftCorrectionForTile(frame, tileIdx);

		// relies on onPlaneSetupAdjusted having set up tilesPerPlane and tilesLeft
		if (frame < m_frames && plane < m_planes && tileIdx < m_tilesPerPlane) {
			if (m_invertPlaneOrder)
				plane = m_planes - plane - 1;

			uint tileOffset;
			// With 3 planes, tile 2 at plane 1 maps to slice 3*2+1 = 7 when interleaved, or 3*1+2
			// = 5 when stacked.
			if (m_planeInterleavedTiles)
				tileOffset = m_planes * tileIdx + plane;
			else
				tileOffset = m_tilesPerPlane * plane + tileIdx;

			TileSourceDescriptor tds = createTileSourceDescriptor(tileOffset, m_document, m_scope, frame, tileOffset);
			if (tds.IsValid) {
				System.GC.KeepAlive(this);
				return tds;
			}
		}
		return null;
	}

	protected override void onPlaneSetupAdjusted() {
		if (m_planes < 1)
			m_planes = 1;

		uint tilesPerFrame = m_tilesPerFrame;
		// The plane count is held between 1 and the Z size; with a Z size of 0 it ends at 0, hence
		// the zero guards below.
		if (m_planes > tilesPerFrame)
			m_planes = tilesPerFrame;

		uint tpf = m_tilesPerFrame;
		uint planes = m_planes;
		// With 10 slices and 3 planes this gives 3 tiles per plane and 1 slice left over that no
		// tile reaches.
		m_tilesPerPlane = planes == 0 ? 0 : tpf / planes;
		m_tilesLeft = planes == 0 ? 0 : tpf % planes;

		m_tileCount = m_frames * tpf;
		onStructureChanged();
	}

	private uint m_tilesPerFrame;
}
}
