/*
 * Lays the Z slices of one continuous image stack out as tiles, dividing the slice count evenly
 * among frames times planes and mapping each tile to a single slice index. calculatePlaneOffsets
 * records where each (frame, plane) starts, and it runs again whenever planes, frames or ordering
 * change, before listeners are told the structure changed.
 */
using System;
using calnera.ImageAbstraction;
using calnera.browser.gallery;

namespace calnera.browser {
public class ContinuousTileSourceAdapter : AdjustableTileSourceAdapter {
	public ContinuousTileSourceAdapter(Document doc, IImage5D scope) : base(doc, scope) {
		m_iterateFramesFirst = false;
		m_planeInterleavedTiles = true;

		IImage5D img = m_scope;
		if (img != null)
			m_tileCount = (uint)img.GetSizeZ(0);
		// Without a scope the tile count stays 0 and no offsets are built, so every lookup returns
		// null.
		calculatePlaneOffsets();
	}


	public override bool PlanesAdjustable { get { return true; } }
	public override bool FramesAdjustable { get { return true; } }


	public override TileSourceDescriptor sourceForTileDataAccess(uint frame, uint plane, uint tileIdx) {
		// This is unsigned subtraction: a correction larger than the plane wraps to a huge value
		// that fails the range check below.
		plane -= (uint)planeShiftCorrectionForTile(frame, tileIdx);

		uint[,] planeOffsets = m_offsets;
		if (planeOffsets != null && frame < m_frames &&
			plane < m_planes && tileIdx < m_tilesPerPlane
		) {
			if (m_invertPlaneOrder)
				plane = m_planes - plane - 1;

			uint tileOffset;
			// Interleaved, with 2 planes and offsets of 0, tile 1 at plane 1 gives 0 + 2*1 + 1 =
			// 3; stacked, with 3 tiles per plane, plane 1 starts at 3 and tile 1 gives 4.
			if (m_planeInterleavedTiles) {
				uint tpp = m_planes * tileIdx;
				tileOffset = planeOffsets[frame, plane] + tpp + plane;
			} else {
				tileOffset = planeOffsets[frame, plane] + tileIdx;
			}
			if (tileOffset <= TileCount) {
				// The offset is passed as the plane, with frame 0, so it indexes the slice
				// directly in the stack.
				TileSourceDescriptor tds = createTileSourceDescriptor(tileOffset, m_document, m_scope, 0, tileOffset);
				if (tds.IsValid) {
					System.GC.KeepAlive(this);
					return tds;
				}
			}
		}

		return null;
	}

	protected void calculatePlaneOffsets() {
		m_offsets = null;

		uint tileCount = m_tileCount;
		if (tileCount == 0)
			return;

		uint planes = m_planes;
		uint frames = m_frames;
		int planesByFrames = (int)(frames*planes);
		// With 7 slices, 1 frame and 2 planes this gives 3 tiles per plane and 1 slice left over
		// that no tile position reaches.
		m_tilesPerPlane = tileCount / (uint)planesByFrames;
		m_tilesLeft = tileCount % (uint)planesByFrames;

		int next = 0;

		m_offsets = new uint[frames, planes];
		if (m_iterateFramesFirst) {
			for (uint p = 0; p < m_planes; ++p)
				for (uint f = 0; f < m_frames; ++f, next += (int)m_tilesPerPlane)
					m_offsets[f, p] = (uint)next;
		} else {
			for (uint f = 0; f < m_frames; ++f) {
				if (m_planeInterleavedTiles) {
					for (uint p = 0; p < m_planes; ++p)
						m_offsets[f, p] = (uint)next;
					next += (int)(m_tilesPerPlane * m_planes);
				} else {
					for (uint p = 0; p < m_planes; ++p, next += (int)m_tilesPerPlane)
						m_offsets[f, p] = (uint)next;
				}
			}
		}
	}


	protected override void onPlaneSetupAdjusted() {
		if (m_planes < 1)
			m_planes = 1;

		calculatePlaneOffsets();
		onStructureChanged();
	}

	protected override void onFrameSetupAdjusted() {
		if (m_frames < 1)
			m_frames = 1;

		calculatePlaneOffsets();
		onStructureChanged();
	}

	private uint[,] m_offsets;
}
}
