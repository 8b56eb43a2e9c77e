/*
 * Gallery item for one tile that resolves its descriptor, frame and plane through the owning
 * TileItemGroup and keeps a rotated copy of its image next to the original.
 */
using System;
using System.Drawing;
using calnera.browser.gallery;

namespace calnera.browser {
public class TileItem : GalleryItem {
	public TileItem(GalleryItemReference iref) : base(iref) {
		SuspendThumbnailCreation = false;

		string sep = " ";
		// The reference's group must be a TileItemGroup, or the cast throws; for index 5 in frame
		// 0, plane 2 the label reads "TileGroup-f0-p2 5".
		Label = ((TileItemGroup)Reference.ItemGroup).Name + sep + Reference.Index;
		ToolTip = Label;

		m_imageRotation = 0;
	}

	public TileSourceDescriptor TileSource {
		get { return getTileSourceDescriptorFor(TileSourceDescriptorPurpose.plain); }
	}

	public TileSourceDescriptor getTileSourceDescriptorFor(TileSourceDescriptorPurpose purpose) {
		TileSourceDescriptor tsd = ((TileItemGroup)Reference.ItemGroup).TileSource.sourceForTile(Reference, purpose);
		System.GC.KeepAlive(this);
		return tsd;
	}

	public uint Frame {
		get {
			uint frame = ((TileItemGroup)Reference.ItemGroup).Frame;
			System.GC.KeepAlive(this);
			return frame;
		}
	}

	public uint Plane {
		get {
			uint plane = ((TileItemGroup)Reference.ItemGroup).Plane;
			System.GC.KeepAlive(this);
			return plane;
		}
	}

	/// <summary>
	/// While thumbnail creation is suspended the item reports a valid image, so no thumbnail is
	/// requested; assigning Image lifts the suspension.
	/// </summary>
	public override bool ImageValid
		{ get { return SuspendThumbnailCreation || base.ImageValid; } }

	public bool SuspendThumbnailCreation { get; set; }

	/// <summary>
	/// Image and OriginalImage share the base storage, so either setter rebuilds the rotated copy.
	/// </summary>
	public override Image Image {
		get { return OriginalImage; }
		set {
			OriginalImage = value;

			SuspendThumbnailCreation = false;
		}
	}

	public float Rotation {
		get { return m_imageRotation; }
		// Only a real change of angle rebuilds the rotated copy.
		set { if (m_imageRotation != value) { m_imageRotation = value; updateAdjustedImage(); } }
	}

	public Image OriginalImage {
		get { return base.Image; }
		set { base.Image = value; updateAdjustedImage(); }
	}

	public Image AdjustedImage {
		get { return m_adjustedImage; }
		protected set { m_adjustedImage = value; }
	}

	public Size AdjustedImageSize {
		get { return m_adjustedImageSize; }
	}

	protected void updateAdjustedImage() {
		AdjustedImage = null;
		// With zero rotation or no image, AdjustedImage stays null, so callers fall back to the
		// original.
		if (m_imageRotation != 0 && Image != null) {
			Image img;
			float angle;
			img = Image;
			angle = m_imageRotation;
			AdjustedImage = Module1.rotateImage(img, angle);
		}
		System.GC.KeepAlive(this);
	}

	public Rectangle LastClippingBounds { get; set; }
	private float m_imageRotation;
	private Image m_adjustedImage;
	private Size m_adjustedImageSize;
}

}
