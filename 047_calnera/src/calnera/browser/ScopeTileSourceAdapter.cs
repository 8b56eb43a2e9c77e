/*
 * Treats every image in the document's container as one tile, using the largest Z and T across all
 * images as the plane and frame ranges. Each lookup fetches the image for the tile index and uses
 * it as the descriptor's scope.
 */
using System;
using calnera.ImageAbstraction;
using calnera.browser.gallery;

namespace calnera.browser {
// ScopeTileSourceAdapter maps planes in an ome file that each holds multiple images
// into tiles that are displayed in a stack instead of as video frames.
public class ScopeTileSourceAdapter : AdjustableTileSourceAdapter {
	public ScopeTileSourceAdapter(Document doc) : base(doc, null) {
		int items = doc.ImageContainer.ImageCount;
		m_tilesPerPlane = (uint)items;
		m_planes = 0;
		m_frames = 0;
		for (int i = 0; i < items; ++i) {
			IImage5D img = doc.ImageContainer.GetImageAt(i);
			// Taking the maximum puts images of different sizes in one grid; positions beyond a
			// smaller image's size still reach the descriptor, and a descriptor is returned only
			// if it is valid.
			m_planes = (uint)Math.Max((int)m_planes, img.Bounds.SizeZ);
			m_frames = (uint)Math.Max((int)m_frames, img.Bounds.SizeT);
		}

		// With no images, planes and frames stay 0, so every lookup fails the range check and
		// returns null.
		m_tileCount = m_planes * m_tilesPerPlane;
	}

	public override bool PlanesAdjustable { get { return false; } }
	public override bool FramesAdjustable { get { return false; } }

	public override TileSourceDescriptor sourceForTileDataAccess(uint frame, uint plane, uint tileIdx) {
		plane -= (uint)planeShiftCorrectionForTile(frame, tileIdx);

		if (frame < m_frames && plane < m_planes && tileIdx < m_tilesPerPlane) {
			if (m_invertPlaneOrder)
				plane = m_planes - plane - 1;

			IImage5D img = m_document.ImageContainer.GetImageAt((int)tileIdx);

			TileSourceDescriptor tds = createTileSourceDescriptor(tileIdx, m_document, img, frame, plane);
			if (tds.IsValid) {
				System.GC.KeepAlive(this);
				return tds;
			}
		}
		return null;
	}
}
}
