/*
 * Presents each time point of an image as a tile, with its Z planes as the stack levels, and takes
 * the layout fixed from the image bounds. Only frame 0 exists, and the tile index is passed on as
 * the descriptor's frame.
 */
using System;
using calnera.ImageAbstraction;
using calnera.browser.gallery;

namespace calnera.browser {
// FrameTileSourceAdapter converts the frames in a multi-frame image
// into into tiles that are displayed in a stack instead of as video frames.
public class FrameTileSourceAdapter : AdjustableTileSourceAdapter {
	public FrameTileSourceAdapter(Document doc, IImage5D scope) : base(doc, scope) {
		IImage5D img = m_scope;
		if (img != null) {
			m_tilesPerPlane = (uint)img.Bounds.SizeT;
			int planes = m_scope.Bounds.SizeZ;
			m_planes = (uint)planes;
			m_tileCount = m_tilesPerPlane*(uint)planes;
		}
	}

	public override bool PlanesAdjustable { get { return false; } }
	public override bool FramesAdjustable { get { return false; } }

	public override TileSourceDescriptor sourceForTileDataAccess(uint frame, uint plane, uint tileIdx) {
		plane -= (uint)planeShiftCorrectionForTile(frame, tileIdx);

		if (frame == 0 && plane < m_planes && tileIdx < m_tilesPerPlane) {
			if (m_invertPlaneOrder)
				plane = m_planes - plane - 1;

			// Tile 4 at plane 2 becomes descriptor frame 4, plane 2, after any shift correction
			// and inversion.
			TileSourceDescriptor tds = createTileSourceDescriptor(tileIdx, m_document, m_scope, tileIdx, plane);
			if (tds.IsValid) {
				System.GC.KeepAlive(this);
				return tds;
			}
		}
		return null;
	}
}
}
