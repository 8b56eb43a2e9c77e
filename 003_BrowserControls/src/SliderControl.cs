/*
 * Draws a custom slider with one value, a left/right range, or a value inside a range, and moves
 * them by mouse, keyboard, wheel or a typed-in popup editor. Property setters store settings and
 * raise three dirty flags; OnPaint calls PreparePainting, which rebuilds the tracker objects, the
 * track geometry and the pixel positions, in that order, before drawing the track, ticks, labels
 * and trackers. Before OnLoad the value setters only store raw numbers; OnLoad re-assigns them all
 * so clamping and the cascades between Value, LeftValue and RightValue take effect. valueToPos and
 * posToValue convert between values and pixels on a linear or logarithmic scale, and both input
 * handling and painting rely on them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using PopupControl;
using System.Windows.Forms;
using log4net;

namespace BrowserControls {
	/// <summary>
	/// Designer attributes: the toolbox icon is taken from TrackBar, and double-clicking the
	/// control in the designer wires ValueChanging.
	/// </summary>
	[ToolboxBitmap(typeof(TrackBar))]
	[Description("Advanced slider control with range support and a lot of customization possibilities.")]
	[DefaultEvent("ValueChanging")]
	public class SliderControl : UserControl {

		/// <summary>
		/// Optional reverse of ValueToLabelConverter. When the object assigned to
		/// ValueToLabelConversion also implements it, ShowEditPopup prefills the editor with the
		/// formatted label, and AssignUserInput parses the input with getAsInt instead of
		/// int.TryParse.
		/// </summary>
		public interface LabelToValueConverter {
			int getAsInt(string value);
		}

		/// <summary>
		/// Formats values for tick labels, min/max labels, current-value labels and tooltips;
		/// painting falls back to DefaultValueToLabelConverter when none is set.
		/// </summary>
		public interface ValueToLabelConverter {
			string getAsString(int value);
		}

		/// <summary>
		/// The constructor installs this as the shared default when no default exists yet.
		/// </summary>
		public class SimpleValueToLabelConverter : ValueToLabelConverter {
			public string getAsString(int value) {
				return value.ToString();
			}
		}


		/// <summary>
		/// Controls where initializeSizes places the track across the control: m_trackOffsetY for
		/// horizontal sliders, m_trackOffsetX for vertical ones.
		/// </summary>
		public enum TrackAlignment {
			Centered,
			TopLeft,
			BottomRight
		}

		/// <summary>
		/// Mirrored sets Tracker.Mirrored on all three trackers; trackers with CanMirror false
		/// ignore it.
		/// </summary>
		public enum SliderTrackerOrientation {
			Normal,
			Mirrored
		}

		/// <summary>
		/// Single shows only the value tracker, and the range ends become invisible DummyTrackers
		/// pinned to Minimum and Maximum. Range shows only the left and right trackers.
		/// ValueInRange shows all three.
		/// </summary>
		public enum SliderType {
			Single,
			Range,
			ValueInRange
		}

		/// <summary>
		/// initializeTracker maps Marker to MarkerTracker, Decent to DecentTracker, BarTrackSize to
		/// a BarTracker of TrackSize + 6, Bar to a BarTracker of 16, and anything else, Knob
		/// included, to KnobTracker.
		/// </summary>
		public enum ValueSliderStyle {
			Knob,
			Marker,
			Decent,
			Bar,
			BarTrackSize
		}

		/// <summary>
		/// initializeTracker gives dedicated tracker pairs to Decent, NormalTrackSize, BarTrackSize
		/// and Bar; every other member, Normal included, gets the LeftMarkerTracker and
		/// RightMarkerTracker pair.
		/// </summary>
		public enum RangeSliderStyle {
			Normal,
			Decent,
			Bar,
			BarTrackSize,
			NormalTrackSize, Arrows, DockedStart, Flat, FullTrack, Invisible, LeftEnabled, Overlay, RangeBeginEnd, Single, SmallLine, SmallTicks // names the property views use; drawn as Normal
		}

		/// <summary>
		/// Any style other than None draws the Minimum and Maximum labels, plus 0 when the scale
		/// crosses zero. LargeTicks also labels ticks drawn at double size, and AllTicks labels
		/// every tick. MinMaxAligned aligns the min label to its near side and the max label to its
		/// far side instead of centring them.
		/// </summary>
		public enum ValueLabelStyle {
			None,
			MinMax,
			LargeTicks,
			AllTicks,
			MinMaxAligned
		}

		/// <summary>
		/// Used both for tick labels and for the current-value label; TopLeft means above a
		/// horizontal track or left of a vertical one.
		/// </summary>
		public enum TickLabelPositionStyle {
			TopLeft,
			BottomRight
		}

		/// <summary>
		/// Logarithmic maps values through log(v + 1). When Minimum is negative, valueToPos and
		/// posToValue use a separate mapping that first stretches the range onto 0 to 99.
		/// </summary>
		public enum SliderScale {
			Linear,
			Logarithmic
		}

		/// <summary>
		/// InRange and OutsideRange are drawn only for Range and ValueInRange sliders, and
		/// AboveValue and BelowValue only for Single sliders; any other combination, and None,
		/// draws no coloured bar.
		/// </summary>
		public enum RangeVisualizationType {
			None,
			InRange,
			AboveValue,
			BelowValue,
			OutsideRange
		}

		/// <summary>
		/// One slider handle drawn from up to four state images. Each setter takes ownership of its
		/// original image, and the *_cache fields hold copies transformed by rotation, mirroring
		/// and DPI scaling. Width, Height, HotSpot and the image getters rebuild the cache lazily
		/// after any change. Bounds uses the location from the last draw, so mouse hit testing
		/// follows the previous paint.
		/// </summary>
		public class Tracker : IDisposable {
			/// <summary>
			/// The Mirrored and Rotated setters check these flags when they run, so a subclass must
			/// set them before initializeTracker assigns Mirrored or Rotated.
			/// </summary>
			public bool CanMirror = true;
			public bool CanRotate = true;


			public bool Enabled = true;
			public bool Selected;
			public bool Hovered;
			public bool Clicked;
			public bool Visible = true;

			/// <summary>
			/// Originals as assigned; the matching _cache fields hold the transformed copies that
			/// are actually drawn.
			/// </summary>
			private Image m_image;
			private Image m_image_cache;

			private Image m_selectedImage;
			private Image m_selectedImage_cache;

			private Image m_hoverImage;
			private Image m_hoverImage_cache;

			private Image m_disabledImage;
			private Image m_disabledImage_cache;

			private bool m_mirrored;
			private bool m_rotated;

			private int m_width;
			private int m_height;
			private Point m_hotspot = Point.Empty;
			private Point m_hotspot_cache;

			/// <summary>
			/// The getter returns the transformed copy, not the assigned image. The setter disposes
			/// the previous original unless the same instance is assigned again, so a caller must
			/// not keep using an image after handing it over.
			/// </summary>
			public Image Image {
				protected get {
					if (!this.CacheValid) this.updateCache();
					return m_image_cache;
				}
				set {
					Util.AssignAndDispose(ref m_image, value);
					this.invalidateCache();
				}
			}

			public Image SelectedImage {
				protected get {
					if (!this.CacheValid) this.updateCache();
					return m_selectedImage_cache;
				}
				set {
					Util.AssignAndDispose(ref m_selectedImage, value);
					this.invalidateCache();
				}
			}

			public Image HoverImage {
				protected get {
					if (!this.CacheValid) this.updateCache();
					return m_hoverImage_cache;
				}
				set {
					Util.AssignAndDispose(ref m_hoverImage, value);
					this.invalidateCache();
				}
			}

			public Image DisabledImage {
				protected get {
					if (!this.CacheValid) this.updateCache();
					return m_disabledImage_cache;
				}
				set {
					Util.AssignAndDispose(ref m_disabledImage, value);
					this.invalidateCache();
				}
			}

			/// <summary>
			/// Taken from the cached normal image, so it reflects the 270-degree turn of a rotated
			/// tracker (width and height swap) and DPI scaling. It stays 0 while no normal image is
			/// set, which is why a DummyTracker has empty bounds.
			/// </summary>
			public int Width {
				get {
					if (!this.CacheValid) this.updateCache();
					return m_width;
				}
			}

			public int Height {
				get {
					if (!this.CacheValid) this.updateCache();
					return m_height;
				}
			}

			/// <summary>
			/// Setting true sticks only when CanMirror allows it; every assignment invalidates the
			/// cache so the images are rebuilt with the new flip.
			/// </summary>
			public bool Mirrored {
				get { return m_mirrored; }
				set {
					if (value && this.CanMirror)
						m_mirrored = value;
					else
						m_mirrored = false;
					this.invalidateCache();
				}
			}

			public bool Rotated {
				get { return m_rotated; }
				set {
					if (value && this.CanRotate)
						m_rotated = value;
					else
						m_rotated = false;
					this.invalidateCache();
				}
			}

			/// <summary>
			/// The setter stores an untransformed point; the getter returns calculateHotSpot's
			/// result for the current rotation and mirroring.
			/// </summary>
			public Point HotSpot {
				get {
					if (!this.CacheValid) this.updateCache();
					return m_hotspot_cache;
				}
				set {
					m_hotspot = value;
					this.invalidateCache();
				}
			}

			/// <summary>
			/// Location changes only in draw, so before the first paint Bounds sits at (0, 0).
			/// </summary>
			public Rectangle Bounds {
				get {
					return new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height);
				}
			}

			private Point Location = new Point(0, 0);

			private bool CacheValid = false;
			/// <summary>
			/// Re-entry guard: calculateHotSpot overrides read Width and Height, which call
			/// updateCache again while it is still running; the nested call returns at once.
			/// </summary>
			private bool IsUpdatingCache = false;

			protected void invalidateCache() {
				this.CacheValid = false;
			}

			protected void updateCache() {
				updateCache(false);
			}

			/// <summary>
			/// force rebuilds even a valid cache. The parameterless overload passes false and so
			/// rebuilds only after an invalidation.
			/// </summary>
			protected void updateCache(bool force) {
				if (this.IsUpdatingCache)
					return;

				if (this.CacheValid && !force)
					return;

				this.IsUpdatingCache = true;

				// Without a normal image nothing is cached and CacheValid stays false, so every
				// access tries again. A DummyTracker therefore always reports size 0.
				if (m_image != null) {
					Util.AssignAndDispose(ref m_image_cache, calculateImage(m_image));

					if (m_selectedImage != null)
						Util.AssignAndDispose(ref m_selectedImage_cache, calculateImage(m_selectedImage));

					if (m_hoverImage != null)
						Util.AssignAndDispose(ref m_hoverImage_cache, calculateImage(m_hoverImage));

					if (m_disabledImage != null)
						Util.AssignAndDispose(ref m_disabledImage_cache, calculateImage(m_disabledImage));

					// Width and height are stored before the hotspot is computed, so the guarded
					// nested Width/Height calls in calculateHotSpot see the new size.
					m_width = m_image_cache.Width;
					m_height = m_image_cache.Height;

					// The cached hotspot is recomputed only when a hover image exists; otherwise
					// it keeps its earlier value, which starts as (0, 0).
					if (m_hoverImage != null) {
						m_hotspot_cache = calculateHotSpot(m_hotspot);
					}

					this.CacheValid = true;
				}

				this.IsUpdatingCache = false;
			}

			/// <summary>
			/// Works on a clone so the stored original keeps its orientation. Rotated uses
			/// Rotate270, so a 10×20 image becomes 20×10; mirrored adds FlipX when rotated and
			/// FlipY when not. On high-DPI screens the result is also rescaled through ScreenInfo.
			/// </summary>
			protected virtual Image calculateImage(Image original) {
				if (original == null) return original;
				Image ret;
				ret = original.Clone() as Image;

				RotateFlipType flipMode;
				if (this.Rotated)
					flipMode = this.Mirrored ? RotateFlipType.Rotate270FlipX : RotateFlipType.Rotate270FlipNone;
				else
					flipMode = this.Mirrored ? RotateFlipType.RotateNoneFlipY : RotateFlipType.RotateNoneFlipNone;

				ret.RotateFlip(flipMode);

				if (ScreenInfo.ScreenIsHighDpi)
					ret = ScreenInfo.ScaleImageByDpiScale(ret);

				return ret;
			}

			/// <summary>
			/// Point.Empty equals (0, 0), so an explicit (0, 0) hotspot cannot be told apart from
			/// none. For rotated trackers the coordinates swap to follow the turn.
			/// </summary>
			protected virtual Point calculateHotSpot(Point original) {
				Point ret;

				ret = original;

				if (original == Point.Empty) {
					ret = new Point(0, 0);
				}
				else if (this.Rotated) {
					ret = new Point(original.Y, original.X);
				}

				return ret;
			}

			/// <summary>
			/// x and y give the tracker's spot on the track. One of trackSizeX and trackSizeY
			/// carries the track thickness and the other is 0: horizontal sliders pass (position,
			/// offsetY, 0, TrackSize). calculatePosition turns this into the image's top-left
			/// corner, which is stored for Bounds.
			/// </summary>
			public virtual void draw(Graphics g, int x, int y, int trackSizeX, int trackSizeY) {
				if (!this.Visible)
					return;

				// Priority runs disabled, then clicked, hovered and selected. Clicked and Selected
				// both use SelectedImage, and a missing state image falls through to the next
				// condition or to the normal image.
				Image currentImage = this.Image;
				if (!this.Enabled && this.DisabledImage != null)
					currentImage = this.DisabledImage;
				else if (this.Clicked && this.SelectedImage != null)
					currentImage = this.SelectedImage;
				else if (this.Hovered && this.HoverImage != null)
					currentImage = this.HoverImage;
				else if (this.Selected && this.SelectedImage != null)
					currentImage = this.SelectedImage;

				Point point = this.calculatePosition(x, y, trackSizeX, trackSizeY);
				Location = point;

				if (currentImage != null)
					g.DrawImageUnscaled(currentImage, this.Location);
			}

			/// <summary>
			/// The base version treats the given point as the image's top-left corner.
			/// </summary>
			protected virtual Point calculatePosition(int x, int y, int trackSizeX, int trackSizeY) {
				return new Point(x, y);
			}

			/// <summary>
			/// With no bottom piece given, the four-argument overload makes one by flipping a copy
			/// of the top vertically.
			/// </summary>
			protected Bitmap createTrackerImage(Bitmap top, Bitmap middle, int height) {
				return createTrackerImage(top, middle, null, height);
			}
			/// <summary>
			/// Stitches an image of the requested height, as wide as the widest piece. When height
			/// covers top plus bottom, the middle bitmap is drawn at every row between them, so
			/// only its first row stays visible except at the end. Otherwise top and bottom are
			/// composed and squeezed into the height. All three inputs are disposed, so callers
			/// must pass bitmaps they own and do not reuse.
			/// </summary>
			protected Bitmap createTrackerImage(Bitmap top, Bitmap middle, Bitmap bottom, int height) {
				if (bottom == null) {
					bottom = new Bitmap(top);
					bottom.RotateFlip(RotateFlipType.RotateNoneFlipY);
				}

				int totalHeight = top.Height + bottom.Height;
				int totalWidth = top.Width > middle.Width ? top.Width : middle.Width;
				totalWidth = totalWidth > bottom.Width ? totalWidth : bottom.Width;

				Bitmap ret = new Bitmap(totalWidth, height, top.PixelFormat);
				using (Graphics g = Graphics.FromImage(ret)) {
					// Example: top 5, bottom 5, height 16 gives middleHeight 6, middle rows at y 5
					// to 10, and the bottom at y 11.
					if (totalHeight <= height) {
						int middleHeight = height - top.Height - bottom.Height;
						for (int i = 0; i < middleHeight; i++) {
							g.DrawImage(middle, 0, top.Height + i);
						}
						g.DrawImage(top, 0, 0);
						g.DrawImage(bottom, 0, top.Height + middleHeight);
					}
					else {
						// Example: top 5 plus bottom 5 with height 8: the 10-pixel composite is
						// scaled down into 8 rows.
						using (Bitmap completeImage = new Bitmap(totalWidth, totalHeight)) {
							using (Graphics gComplete = Graphics.FromImage(completeImage)) {
								gComplete.DrawImage(top, 0, 0);
								gComplete.DrawImage(bottom, 0, top.Height);
								g.DrawImage(completeImage, new Rectangle(0, 0, ret.Width, ret.Height));
							}
						}
					}

				}

				bottom.Dispose();
				middle.Dispose();
				top.Dispose();

				return ret;
			}

			/// <summary>
			/// Releases both the originals and the transformed copies; the fields keep their
			/// references.
			/// </summary>
			public virtual void Dispose() {
				if (m_image != null) m_image.Dispose();
				if (m_image_cache != null) m_image_cache.Dispose();

				if (m_selectedImage != null) m_selectedImage.Dispose();
				if (m_selectedImage_cache != null) m_selectedImage_cache.Dispose();

				if (m_hoverImage != null) m_hoverImage.Dispose();
				if (m_hoverImage_cache != null) m_hoverImage_cache.Dispose();

				if (m_disabledImage != null) m_disabledImage.Dispose();
				if (m_disabledImage_cache != null) m_disabledImage_cache.Dispose();
			}
		}

		/// <summary>
		/// The default hotspot is the image centre. calculatePosition puts the hotspot on the
		/// middle of the track's thickness: image 11×15, track 6 high at y 14 gives hotspot (5, 7)
		/// and top-left (x − 5, 14 + 3 − 7 = 10).
		/// </summary>
		protected class TrackCenterBasedTracker : Tracker {
			protected override Point calculateHotSpot(Point original) {
				Point ret;

				ret = original;

				if (original == Point.Empty) {
					ret = new Point(this.Width / 2, this.Height / 2);
				}
				else if (this.Rotated) {
					ret = new Point(original.Y, original.X);
				}

				return ret;
			}

			protected override Point calculatePosition(int x, int y, int trackSizeX, int trackSizeY) {
				return new Point(x + (trackSizeX != 0 ? trackSizeX / 2 : 0) - this.HotSpot.X, y + (trackSizeY != 0 ? trackSizeY / 2 : 0) - this.HotSpot.Y);
			}
		}

		/// <summary>
		/// The default hotspot is the right edge, middle (unrotated), or the top centre (rotated),
		/// so the tracker lies before its position on the track. A custom hotspot is remapped for
		/// rotation and for mirroring.
		/// </summary>
		protected class TrackRightBasedTracker : TrackCenterBasedTracker {
			protected override Point calculateHotSpot(Point original) {
				Point ret;

				ret = original;

				if (original == Point.Empty) {
					if (!this.Rotated)
						ret = new Point(this.Width - 1, this.Height / 2);
					else
						ret = new Point(this.Width / 2, 0);
				}
				else if (this.Rotated && !this.Mirrored) {
					ret = new Point(original.Y, this.Height - original.X);
				}
				else if (this.Rotated && this.Mirrored) {
					ret = new Point(this.Width - original.Y, this.Height - original.X);
				}

				return ret;
			}
		}

		/// <summary>
		/// Mirror image of TrackRightBasedTracker: the hotspot defaults to the left edge, middle,
		/// or the bottom centre when rotated, so the tracker lies after its position.
		/// </summary>
		protected class TrackLeftBasedTracker : TrackCenterBasedTracker {
			protected override Point calculateHotSpot(Point original) {
				Point ret;

				ret = original;

				if (original == Point.Empty) {
					if (!this.Rotated)
						ret = new Point(0, this.Height / 2);
					else
						ret = new Point(this.Width / 2, this.Height - 1);
				}
				else if (this.Rotated && !this.Mirrored) {
					ret = new Point(original.Y, this.Height - 1 - original.X);
				}
				else if (this.Rotated && this.Mirrored) {
					ret = new Point(this.Width - original.Y, this.Height - 1 - original.X);
				}

				return ret;
			}
		}

		/// <summary>
		/// Places the hotspot on the far edge of the track's thickness: below a horizontal track (y
		/// + trackSize), right of a vertical one.
		/// </summary>
		protected class TrackBottomBasedTracker : Tracker {
			protected override Point calculatePosition(int x, int y, int trackSizeX, int trackSizeY) {
				return new Point(x + trackSizeX - this.HotSpot.X, y + trackSizeY - this.HotSpot.Y);
			}
		}

		/// <summary>
		/// Combines the far-edge placement with the right-edge hotspot defaults.
		/// </summary>
		protected class TrackBottomRightBasedTracker : TrackRightBasedTracker {
			protected override Point calculatePosition(int x, int y, int trackSizeX, int trackSizeY) {
				return new Point(x + trackSizeX - this.HotSpot.X, y + trackSizeY - this.HotSpot.Y);
			}
		}

		/// <summary>
		/// Combines the far-edge placement with the left-edge hotspot defaults.
		/// </summary>
		protected class TrackBottomLeftBasedTracker : TrackLeftBasedTracker {
			protected override Point calculatePosition(int x, int y, int trackSizeX, int trackSizeY) {
				return new Point(x + trackSizeX - this.HotSpot.X, y + trackSizeY - this.HotSpot.Y);
			}
		}

		/// <summary>
		/// Places the hotspot exactly on the given point, the near edge of the track.
		/// </summary>
		protected class TrackTopBasedTracker : Tracker {
			protected override Point calculatePosition(int x, int y, int trackSizeX, int trackSizeY) {
				return new Point(x - this.HotSpot.X, y - this.HotSpot.Y);
			}
		}

		/// <summary>
		/// The left range tracker uses right-edge anchoring so the marker's right edge, not its
		/// centre, marks LeftValue.
		/// </summary>
		protected class LeftMarkerTracker : TrackRightBasedTracker {
			public LeftMarkerTracker() {
				this.Image = SliderControlResources.slider_markerLeft;
				this.SelectedImage = SliderControlResources.slider_markerLeft_selected;
				this.HoverImage = SliderControlResources.slider_markerLeft_hover;
				this.DisabledImage = SliderControlResources.slider_markerLeft_disabled;
			}
		}

		/// <summary>
		/// The right range tracker anchors its left edge on RightValue, so the two markers open
		/// away from each other.
		/// </summary>
		protected class RightMarkerTracker : TrackLeftBasedTracker {
			public RightMarkerTracker() {
				this.Image = SliderControlResources.slider_markerRight;
				this.SelectedImage = SliderControlResources.slider_markerRight_selected;
				this.HoverImage = SliderControlResources.slider_markerRight_hover;
				this.DisabledImage = SliderControlResources.slider_markerRight_disabled;
			}
		}

		/// <summary>
		/// CanMirror is set here, before initializeTracker assigns Mirrored, so mirroring never
		/// applies to the knob.
		/// </summary>
		protected class KnobTracker : TrackCenterBasedTracker {
			public KnobTracker() {
				this.Image = SliderControlResources.slider_knob;
				this.SelectedImage = SliderControlResources.slider_knob_selected;
				this.HoverImage = SliderControlResources.slider_knob_hover;
				this.DisabledImage = SliderControlResources.slider_knob_disabled;
				this.CanMirror = false;
			}
		}

		/// <summary>
		/// A centred marker used as the value tracker.
		/// </summary>
		protected class MarkerTracker : TrackCenterBasedTracker {
			public MarkerTracker() {
				this.Image = SliderControlResources.slider_marker;
				this.SelectedImage = SliderControlResources.slider_marker_selected;
				this.HoverImage = SliderControlResources.slider_marker_hover;
				this.DisabledImage = SliderControlResources.slider_marker_disabled;
			}
		}

		/// <summary>
		/// No disabled image is assigned, so a disabled tracker falls back to its other state
		/// images.
		/// </summary>
		protected class LeftDecentTracker : TrackBottomRightBasedTracker {
			public LeftDecentTracker() {
				this.Image = SliderControlResources.slider_decentLeft;
				this.SelectedImage = SliderControlResources.slider_decentLeft_selected;
				this.HoverImage = SliderControlResources.slider_decentLeft_hover;
				// Reading Width builds the cache from the images assigned above, so x is the last
				// pixel column of the actual image.
				this.HotSpot = new Point(this.Width - 1, 4);
				this.CanMirror = false;
			}
		}

		/// <summary>
		/// Counterpart of LeftDecentTracker with the hotspot on the left edge; it also has no
		/// disabled image.
		/// </summary>
		protected class RightDecentTracker : TrackBottomLeftBasedTracker {
			public RightDecentTracker() {
				this.Image = SliderControlResources.slider_decentRight;
				this.SelectedImage = SliderControlResources.slider_decentRight_selected;
				this.HoverImage = SliderControlResources.slider_decentRight_hover;
				this.HotSpot = new Point(0, 4);
				this.CanMirror = false;
			}
		}

		protected class DecentTracker : TrackTopBasedTracker {
			public DecentTracker() {
				this.Image = SliderControlResources.slider_decent;
				this.SelectedImage = SliderControlResources.slider_decent_selected;
				this.HoverImage = SliderControlResources.slider_decent_hover;
				// Reads the cached, still unrotated image, because Rotated is applied only later
				// by initializeTracker.
				this.HotSpot = new Point(this.Image.Width / 2, this.Image.Height - 3);
				this.CanMirror = false;
			}


			/// <summary>
			/// First draws a line across the track at the position: horizontally (x, y) to (x, y +
			/// trackSize − 1). That line is drawn even when Visible is false, since only base.draw
			/// checks visibility.
			/// </summary>
			public override void draw(Graphics g, int x, int y, int trackSizeX, int trackSizeY) {
				Pen pen = new Pen(Color.FromKnownColor(KnownColor.ControlDarkDark));
				g.DrawLine(pen, x, y, x + (trackSizeX != 0 ? trackSizeX - 1 : 0), y + (trackSizeY != 0 ? trackSizeY - 1 : 0));
				base.draw(g, x, y, trackSizeX, trackSizeY);
			}
		}

		/// <summary>
		/// Stitches the marker to TrackSize + 2 pixels tall, as passed by initializeTracker, so it
		/// spans the track; the bottom is the flipped top.
		/// </summary>
		protected class LeftMarkerTrackSizeTracker : TrackRightBasedTracker {
			public LeftMarkerTrackSizeTracker(int size) {
				this.Image = this.createTrackerImage(SliderControlResources.slider_markerLeftSnip_top, SliderControlResources.slider_markerLeftSnip_middle, size);
				this.SelectedImage = this.createTrackerImage(SliderControlResources.slider_markerLeftSnip_top_selected, SliderControlResources.slider_markerLeftSnip_middle, size);
				this.HoverImage = this.createTrackerImage(SliderControlResources.slider_markerLeftSnip_top_hover, SliderControlResources.slider_markerLeftSnip_middle, size);
				this.DisabledImage = this.createTrackerImage(SliderControlResources.slider_markerLeftSnip_top_disabled, SliderControlResources.slider_markerLeftSnip_middle_disabled, size);
			}
		}

		/// <summary>
		/// Reuses the left snip pieces and mirrors each stitched image horizontally, then hands it
		/// to a setter, which takes ownership.
		/// </summary>
		protected class RightMarkerTrackSizeTracker : TrackLeftBasedTracker {
			public RightMarkerTrackSizeTracker(int size) {
				Image image = this.createTrackerImage(SliderControlResources.slider_markerLeftSnip_top, SliderControlResources.slider_markerLeftSnip_middle, size);
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
				this.Image = image;

				image = this.createTrackerImage(SliderControlResources.slider_markerLeftSnip_top_selected, SliderControlResources.slider_markerLeftSnip_middle, size);
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
				this.SelectedImage = image;

				image = this.createTrackerImage(SliderControlResources.slider_markerLeftSnip_top_hover, SliderControlResources.slider_markerLeftSnip_middle, size);
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
				this.HoverImage = image;

				image = this.createTrackerImage(SliderControlResources.slider_markerLeftSnip_top_disabled, SliderControlResources.slider_markerLeftSnip_middle_disabled, size);
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
				this.DisabledImage = image;
			}
		}

		/// <summary>
		/// Stitched from explicit top, middle and bottom pieces to the requested length.
		/// </summary>
		protected class BarTracker : TrackCenterBasedTracker {
			public BarTracker(int size) {
				this.Image = this.createTrackerImage(SliderControlResources.slider_barSnip_top, SliderControlResources.slider_barSnip_middle, SliderControlResources.slider_barSnip_bottom, size);
				this.SelectedImage = this.createTrackerImage(SliderControlResources.slider_barSnip_top_selected, SliderControlResources.slider_barSnip_middle_selected, SliderControlResources.slider_barSnip_bottom_selected, size);
				this.HoverImage = this.createTrackerImage(SliderControlResources.slider_barSnip_top_hover, SliderControlResources.slider_barSnip_middle_hover, SliderControlResources.slider_barSnip_bottom_hover, size);
				this.DisabledImage = this.createTrackerImage(SliderControlResources.slider_barSnip_top_disabled, SliderControlResources.slider_barSnip_middle_disabled, SliderControlResources.slider_barSnip_bottom_disabled, size);
			}

			/// <summary>
			/// Rotated bar images get an extra vertical flip on top of the base rotation and
			/// mirroring.
			/// </summary>
			protected override Image calculateImage(Image original) {
				Image ret = base.calculateImage(original);

				if (ret == null) return ret;

				if (this.Rotated)
					ret.RotateFlip(RotateFlipType.RotateNoneFlipY);

				return ret;
			}
		}

		protected class LeftBarTracker : TrackRightBasedTracker {
			public LeftBarTracker(int size) {
				this.Image = this.createTrackerImage(SliderControlResources.slider_barLeftSnip_top, SliderControlResources.slider_barLeftSnip_middle, SliderControlResources.slider_barLeftSnip_bottom, size);
				this.SelectedImage = this.createTrackerImage(SliderControlResources.slider_barLeftSnip_top_selected, SliderControlResources.slider_barLeftSnip_middle_selected, SliderControlResources.slider_barLeftSnip_bottom_selected, size);
				this.HoverImage = this.createTrackerImage(SliderControlResources.slider_barLeftSnip_top_hover, SliderControlResources.slider_barLeftSnip_middle_hover, SliderControlResources.slider_barLeftSnip_bottom_hover, size);
				this.DisabledImage = this.createTrackerImage(SliderControlResources.slider_barLeftSnip_top_disabled, SliderControlResources.slider_barLeftSnip_middle_disabled, SliderControlResources.slider_barLeftSnip_bottom_disabled, size);

				// Overrides the right-edge default of Width − 1 with Width − 2; Width here already
				// reflects the stitched image.
				this.HotSpot = new Point(this.Width - 2, this.Height / 2);
			}
		}

		protected class RightBarTracker : TrackLeftBasedTracker {
			public RightBarTracker(int size) {
				Image image = this.createTrackerImage(SliderControlResources.slider_barLeftSnip_top, SliderControlResources.slider_barLeftSnip_middle, SliderControlResources.slider_barLeftSnip_bottom, size);
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
				this.Image = image;

				image = this.createTrackerImage(SliderControlResources.slider_barLeftSnip_top_selected, SliderControlResources.slider_barLeftSnip_middle_selected, SliderControlResources.slider_barLeftSnip_bottom_selected, size);
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
				this.SelectedImage = image;

				image = this.createTrackerImage(SliderControlResources.slider_barLeftSnip_top_hover, SliderControlResources.slider_barLeftSnip_middle_hover, SliderControlResources.slider_barLeftSnip_bottom_hover, size);
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
				this.HoverImage = image;

				image = this.createTrackerImage(SliderControlResources.slider_barLeftSnip_top_disabled, SliderControlResources.slider_barLeftSnip_middle_disabled, SliderControlResources.slider_barLeftSnip_bottom_disabled, size);
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
				this.DisabledImage = image;

				// Mirrors LeftBarTracker: the hotspot sits 2 pixels in from the left edge, halfway
				// down.
				this.HotSpot = new Point(2, this.Height / 2);
			}
		}

		/// <summary>
		/// Stands in for a tracker the current Type does not show. It has no image, so its size and
		/// bounds are empty and mouse hits never land on it. It cannot be mirrored or rotated, and
		/// it is invisible, so draw does nothing.
		/// </summary>
		protected class DummyTracker : Tracker {
			public DummyTracker() {
				this.Visible = false;
				this.CanMirror = false;
				this.CanRotate = false;
			}
		}

		/// <summary>
		/// Before OnLoad it holds the raw assigned number; afterwards setValue keeps it within
		/// LeftValue and RightValue.
		/// </summary>
		private int m_value = 5;
		/// <summary>
		/// Gets or sets the slider's value.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(5)]
		[Description("The slider's value.")]
		public int Value {
			get { return m_value; }
			set {
				// changed compares against the raw incoming value, so assigning 9 while the value
				// is already clamped at 7 still counts as a change.
				bool changed = (m_value != value);
				this.setValue(value);
				if (changed && this.SetValueSendsEvent) //only raise this event, when the value is actually changed, or the while value change chain will recurse infinitly
					OnValueChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Before OnLoad, it only stores the number. After that, unless ValueLockedInRange is set
		/// (checked for every slider type), a value outside the range drags LeftValue or RightValue
		/// along. The value is then clamped to [LeftValue, RightValue] and its pixel position
		/// refreshed. Locked example: range 3 to 7, assigning 9 leaves 7. Unlocked example:
		/// RightValue becomes 9 and the value stays 9.
		/// </summary>
		private void setValue(int newValue) {
			m_value = newValue;

			if (!IsLoad) return;

			// RightValue and LeftValue are set through their public setters, so they clamp to
			// Minimum/Maximum and may raise RangeChanged when SetValueSendsEvent is on.
			if (!m_valueLockedInRange) {
				if (m_value > m_rightValue) {
					this.RightValue = m_value;
				}
				if (m_value < m_leftValue) {
					this.LeftValue = m_value;
				}
			}

			if (m_value > m_rightValue) {
				m_value = m_rightValue;
			}

			if (m_value < m_leftValue) {
				m_value = m_leftValue;
			}

			m_valuePosition = valueToPos(m_value);

			this.Invalidate();
		}

		private int m_leftValue = 3;
		/// <summary>
		/// Gets or sets the left value of the sliders range.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(3)]
		[Description("The left value of the sliders range.")]
		public int LeftValue {
			get { return m_leftValue; }
			set {
				bool changed = (m_leftValue != value);
				this.setLeftValue(value);
				if (changed && this.SetValueSendsEvent) //only raise this event, when the value is actually changed, or the while value change chain will recurse infinitly
					OnRangeChanged(new RangeEventArgs(true, false));
			}
		}

		/// <summary>
		/// Clamps to [Minimum, Maximum], then pushes RightValue and Value up so that left ≤ value ≤
		/// right holds. Example: scale 0 to 10, range 3 to 7, value 5, assigning 12 stores 10, then
		/// sets RightValue to 10 and Value to 10.
		/// </summary>
		private void setLeftValue(int newValue) {
			m_leftValue = newValue;

			if (!IsLoad) return;

			if (m_leftValue > m_maximum) {
				m_leftValue = m_maximum;
			}

			if (m_leftValue < m_minimum) {
				m_leftValue = m_minimum;
			}

			// The cascade goes through public setters, so each pushed property runs its own
			// clamping and raises its own event.
			if (m_leftValue > m_rightValue) {
				this.RightValue = m_leftValue;
			}

			if (m_leftValue > m_value) {
				this.Value = m_leftValue;
			}

			m_leftPosition = valueToPos(m_leftValue);

			this.Invalidate();
		}

		private int m_rightValue = 7;
		/// <summary>
		/// Gets or sets the right value of the sliders range.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(7)]
		[Description("The right value of the sliders range.")]
		public int RightValue {
			get { return m_rightValue; }
			set {
				bool changed = (m_rightValue != value);
				this.setRightValue(value);
				if (changed && this.SetValueSendsEvent) //only raise this event, when the value is actually changed, or the while value change chain will recurse infinitly
					OnRangeChanged(new RangeEventArgs(false, true));
			}
		}

		/// <summary>
		/// Mirror of setLeftValue: clamps to the scale, then pulls LeftValue and Value down so
		/// neither exceeds the right end.
		/// </summary>
		private void setRightValue(int newValue) {
			m_rightValue = newValue;

			if (!IsLoad) return;

			if (m_rightValue > m_maximum) {
				m_rightValue = m_maximum;
			}

			if (m_rightValue < m_minimum) {
				m_rightValue = m_minimum;
			}

			if (m_rightValue < m_leftValue) {
				this.LeftValue = m_rightValue;
			}

			if (m_rightValue < m_value) {
				this.Value = m_rightValue;
			}


			m_rightPosition = valueToPos(m_rightValue);

			this.Invalidate();
		}

		private int m_minimum = 0;
		/// <summary>
		/// Gets or sets the minimum value for the slider.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(0)]
		[Description("The minimum value for the slider.")]
		public int Minimum {
			// Only flags the positions for recomputation; they are refreshed at the next paint. It
			// does not compare against Maximum.
			get { return m_minimum; }
			set {
				m_minimum = value;

				m_positionsInvalidated = true;

				if (!IsLoad) return;

				// Raising LeftValue cascades through setLeftValue, which also pushes RightValue
				// and Value up if needed.
				if (m_minimum > m_leftValue) {
					this.LeftValue = m_minimum;
				}

				// For Single sliders the invisible range ends stay pinned to the full scale, so
				// Value is clamped only by Minimum and Maximum.
				if (m_sliderType == SliderType.Single) {
					this.LeftValue = m_minimum;
				}

				this.Invalidate();
			}
		}

		private int m_maximum = 10;
		/// <summary>
		/// Gets or sets the maximum value for the slider.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(10)]
		[Description("The maximum value for the slider.")]
		public int Maximum {
			get { return m_maximum; }
			set {
				m_maximum = value;

				m_positionsInvalidated = true;

				if (!IsLoad) return;

				// Lowering RightValue cascades through setRightValue, which pulls LeftValue and
				// Value down if needed.
				if (m_maximum < m_rightValue) {
					this.RightValue = m_maximum;
				}

				if (m_sliderType == SliderType.Single) {
					this.RightValue = m_maximum;
				}

				this.Invalidate();
			}
		}

		/// <summary>
		/// Affects only the public Value, LeftValue and RightValue setters. Mouse handling calls
		/// the private setters and raises its events on its own.
		/// </summary>
		private bool m_sendEvents = true;
		/// <summary>
		/// Gets or sets if the event should be triggered, when the value or range changed or not.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Sending events for programmatic set values.")]
		public bool SetValueSendsEvent {
			get { return m_sendEvents; }
			set { m_sendEvents = value; }
		}

		/// <summary>
		/// setValue honours this for every Type; when it is false, an out-of-range Value widens the
		/// range instead of being clipped.
		/// </summary>
		private bool m_valueLockedInRange = true;
		/// <summary>
		/// Gets or sets if the value is locked inside the LeftValue to RightValue range, when SliderType is ValueInRange.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("If enabled the Value can not move outside the LeftValue-RightValue range (if slider type is in ValueInRange).")]
		public bool ValueLockedInRange {
			get { return m_valueLockedInRange; }
			set { m_valueLockedInRange = value; }
		}

		/// <summary>
		/// One keyboard press or wheel notch moves by this amount: a negative value reverses the
		/// direction, and 0 makes changeValueByDelta do nothing.
		/// </summary>
		private int m_smallChange = 1;
		/// <summary>
		/// Gets or sets the small change value. The slider moves this number of positions in response to key presses (arrows).
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(1)]
		[Description("The number of positions the slider moves in response to keyboard (arrows) press or one mouse wheel move.")]
		public int SmallChange {
			get { return m_smallChange; }
			set { m_smallChange = value; }
		}

		private SliderScale m_scaleType = SliderScale.Linear;
		/// <summary>
		/// Gets or sets the scale type.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(SliderScale.Linear)]
		[Description("Linear or logarithmic scale.")]
		public SliderScale ScaleType {
			get { return m_scaleType; }
			set {
				m_scaleType = value;
				m_sizesInvalidated = true;
				m_positionsInvalidated = true;
				this.Invalidate();
			}
		}

		private TrackAlignment m_trackAlignment = TrackAlignment.Centered;
		/// <summary>
		/// Gets or sets the track alignment.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(TrackAlignment.Centered)]
		[Description("The alignment of the track inside of the control.")]
		public TrackAlignment Alignment {
			get { return m_trackAlignment; }
			set {
				m_trackAlignment = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private int m_tickFrequency = 1;
		/// <summary>
		/// Gets or sets the tick frequency.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(1)]
		[Description("The number of positions between tick marks. Use TickStyle to enable/disable ticks.")]
		public int TickFrequency {
			get { return m_tickFrequency; }
			set {
				m_tickFrequency = value;
				// Kept at 1 or more because OnPaint divides by it to count ticks.
				if (m_tickFrequency < 1) m_tickFrequency = 1;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		/// <summary>
		/// 0 disables large ticks. OnPaint checks for 0 before using it as a modulus, and
		/// initializeSizes then reserves one tick size instead of two.
		/// </summary>
		private int m_largeTickFrequency = 5;
		/// <summary>
		/// Gets or sets the large tick frequency.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(5)]
		[Description("The number of positions between larger tick marks. Set 0 to disable.")]
		public int TickLargeFrequency {
			get { return m_largeTickFrequency; }
			set {
				m_largeTickFrequency = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private int m_tickSize = 2;
		/// <summary>
		/// Gets or sets the tick size.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(2)]
		[Description("The size of the tick marks.")]
		public int TickSize {
			get { return m_tickSize; }
			set {
				m_tickSize = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private Color m_tickColor = Color.FromKnownColor(KnownColor.ControlDark);
		/// <summary>
		/// Gets or sets the tick color.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "ControlDark")]
		[Description("The color of the tick marks.")]
		public Color TickColor {
			get { return m_tickColor; }
			set {
				m_tickColor = value;
				this.Invalidate();
			}
		}

		private Color m_tickLabelColor = Color.FromKnownColor(KnownColor.ControlDark);
		/// <summary>
		/// Gets or sets the tick label color.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "ControlDark")]
		[Description("The color of the text of the values (if shown).")]
		public Color TickLabelColor {
			get { return m_tickLabelColor; }
			set {
				m_tickLabelColor = value;
				this.Invalidate();
			}
		}

		private Color m_currentValueLabelColor = Color.FromKnownColor(KnownColor.ControlText);
		/// <summary>
		/// Gets or sets the current value label color.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "ControlText")]
		[Description("The color of the text of the current value (if ShowCurrentValueOnMove is enabled).")]
		public Color CurrentValueLabelColor {
			get { return m_currentValueLabelColor; }
			set {
				m_currentValueLabelColor = value;
				this.Invalidate();
			}
		}

		private int m_tickSpacing = 2;
		/// <summary>
		/// Gets or sets the tick spacing.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(2)]
		[Description("The distance between the track and the tick marks.")]
		public int TickSpacing {
			get { return m_tickSpacing; }
			set {
				m_tickSpacing = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private int m_valueLabelSpacing = 3;
		/// <summary>
		/// Gets or sets the value label spacing.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(3)]
		[Description("The distance between the track and the current or the min/max value (if enabled).")]
		public int ValueLabelSpacing {
			get { return m_valueLabelSpacing; }
			set {
				m_valueLabelSpacing = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		/// <summary>
		/// The label is drawn only beside trackers whose Clicked flag is set, which is while a
		/// mouse button is held on them.
		/// </summary>
		private bool m_showCurrentValue = false;
		/// <summary>
		/// Gets or sets if the current value should be displayed.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("Enables/disables the display of the current value below a moving tracker.")]
		public bool ShowCurrentValueOnMove {
			get { return m_showCurrentValue; }
			set {
				m_showCurrentValue = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}


		/// <summary>
		/// Only gates showToolTip; hideToolTip runs regardless.
		/// </summary>
		private bool m_showCurrentValueToolTip = false;
		/// <summary>
		/// Gets or sets if the current value should be displayed.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("Enables/disables the display of the current value of a tracker as tooltip.")]
		public bool ShowCurrentValueToolTip {
			get { return m_showCurrentValueToolTip; }
			set {
				m_showCurrentValueToolTip = value;
			}
		}

		/// <summary>
		/// When null, painting and tooltips use DefaultValueToLabelConverter. ShowEditPopup and
		/// AssignUserInput read this property directly.
		/// </summary>
		private ValueToLabelConverter m_valueToLabelConverter = null;
		/// <summary>
		/// Gets or sets a value to label converter.
		/// </summary>
		[Browsable(false)]
		[AmbientValue(null)]
		[Description("Set a custom ValueToLabelConverter to convert the integer values of the slider to a string for display.")]
		public ValueToLabelConverter ValueToLabelConversion {
			get { return m_valueToLabelConverter; }
			set {
				m_valueToLabelConverter = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Shared by all instances; the first constructor that finds it null installs a
		/// SimpleValueToLabelConverter.
		/// </summary>
		public static ValueToLabelConverter DefaultValueToLabelConverter = null;

		private ValueLabelStyle m_showValueLabels = ValueLabelStyle.None;
		/// <summary>
		/// Gets or sets a value that indicates if the current value should be displayed.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(ValueLabelStyle.None)]
		[Description("Sets the type of value labels to show.")]
		public ValueLabelStyle ShowValueLabels {
			get { return m_showValueLabels; }
			set {
				m_showValueLabels = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private TickStyle m_tickStyle = TickStyle.BottomRight;
		/// <summary>
		/// Gets or sets the tick style.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(TickStyle.BottomRight)]
		[Description("The tick style.")]
		public TickStyle TickStyle {
			get { return m_tickStyle; }
			set {
				m_tickStyle = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private Orientation m_orientation = Orientation.Horizontal;
		/// <summary>
		/// Gets or sets the slider orientation.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(Orientation.Horizontal)]
		[Description("The slider orientation.")]
		public Orientation Orientation {
			get { return m_orientation; }
			set {
				// Trackers are rebuilt as well as resized, because Rotated is baked into their
				// cached images.
				m_orientation = value;
				m_trackerInvalidated = true;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private TickLabelPositionStyle m_tickLabelPosition = TickLabelPositionStyle.BottomRight;
		/// <summary>
		/// Gets or sets the value labels position style.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(TickLabelPositionStyle.BottomRight)]
		[Description("The position style of the tick labels (if visible).")]
		public TickLabelPositionStyle TickLabelPosition {
			get { return m_tickLabelPosition; }
			set {
				m_tickLabelPosition = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private TickLabelPositionStyle m_currentValueLabelPosition = TickLabelPositionStyle.TopLeft;
		/// <summary>
		/// Gets or sets the current value label position style.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(TickLabelPositionStyle.TopLeft)]
		[Description("The position style of the current value label (if enabled).")]
		public TickLabelPositionStyle CurrentValueLabelPosition {
			get { return m_currentValueLabelPosition; }
			set {
				m_currentValueLabelPosition = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		private int m_trackShadowSize = 1;
		/// <summary>
		/// Gets or sets the track shadow size.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(1)]
		[Description("The size of the tracks shadow.")]
		public int TrackShadowSize {
			get { return m_trackShadowSize; }
			set {
				m_trackShadowSize = value;
				m_sizesInvalidated = true;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Also the constructor's starting track thickness.
		/// </summary>
		public static readonly int DefaultTrackSize = 6;
		private int m_trackSize = DefaultTrackSize;
		/// <summary>
		/// Gets or sets the track size.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(6)]
		[Description("The size of the track.")]
		public int TrackSize {
			get { return m_trackSize; }
			set {
				m_trackSize = value;
				m_sizesInvalidated = true;
				// Trackers are rebuilt because the track-size styles stitch their images to
				// TrackSize + 2 or TrackSize + 6 pixels.
				m_trackerInvalidated = true;
				this.Invalidate();
			}
		}

		private bool m_showGradient = true;
		/// <summary>
		/// Gets or sets if the track gradient is shown.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Enables/disables the track gradient.")]
		public bool TrackGradientEnabled {
			get { return m_showGradient; }
			set {
				m_showGradient = value;
				this.Invalidate();
			}
		}

		private bool m_gradientZeroBased = true;
		/// <summary>
		/// Gets or sets if the track gradient is zero based (range is negative and values are positive).
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Draw the track gradient (if enabled) starting at zero (to both sides).")]
		public bool TrackGradientZeroBased {
			get { return m_gradientZeroBased; }
			set {
				// Read by createGradientBlend, which starts the gradient at the zero position only
				// when the scale crosses zero.
				m_gradientZeroBased = value; this.Invalidate();
			}
		}

		private Color m_gradientStartColor = Color.FromKnownColor(KnownColor.Control);
		/// <summary>
		/// Gets or sets the gradient start color.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "Control")]
		[Description("The start color for the track gradient (if visible).")]
		public Color TrackGradientStartColor {
			get { return m_gradientStartColor; }
			set {
				m_gradientStartColor = value;
				this.Invalidate();
			}
		}

		private Color m_gradientStopColor = Color.FromKnownColor(KnownColor.DarkGray);
		/// <summary>
		/// Gets or sets the gradient stop color.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "DarkGray")]
		[Description("The stop color for the track gradient (if visible).")]
		public Color TrackGradientStopColor {
			get { return m_gradientStopColor; }
			set {
				m_gradientStopColor = value;
				this.Invalidate();
			}
		}

		private bool m_trackValueMarksEnabled = false;
		/// <summary>
		/// Gets or sets if the track value marks are enabled.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("Enable/Disable a marker line at the ranges left/right or the slider value in the track area.")]
		public bool TrackValueMarksEnabled {
			get { return m_trackValueMarksEnabled; }
			set {
				m_trackValueMarksEnabled = value;
				this.Invalidate();
			}
		}

		private Color m_trackValueMarksColor = Color.FromKnownColor(KnownColor.ControlDarkDark);
		/// <summary>
		/// Gets or sets the color of the track value marks.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "ControlDarkDark")]
		[Description("The color for the track value marks (if enabled).")]
		public Color TrackValueMarksColor {
			get { return m_trackValueMarksColor; }
			set {
				m_trackValueMarksColor = value;
				this.Invalidate();
			}
		}

		private DashStyle m_trackValueMarksDashStyle = DashStyle.Dot;
		/// <summary>
		/// Gets or sets the dash style for the track value marks.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(DashStyle.Dot)]
		[Description("The dash style for the track value marks (if enabled).")]
		public DashStyle TrackValueMarksDashStyle {
			get { return m_trackValueMarksDashStyle; }
			set {
				m_trackValueMarksDashStyle = value;
				this.Invalidate();
			}
		}

		private RangeVisualizationType m_rangeVisualization = RangeVisualizationType.InRange;
		/// <summary>
		/// Gets or sets the visualization for the colored range bar in the track area. Above and BelowValue is only working for a value slider.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(RangeVisualizationType.InRange)]
		[Description("Sets the visualization for the colored range bar in the track area. Above and BelowValue is only working for a value slider.")]
		public RangeVisualizationType RangeVisualizationInTrack {
			get { return m_rangeVisualization; }
			set {
				m_rangeVisualization = value;
				this.Invalidate();
			}
		}

		private Color m_rangeColor = Color.FromKnownColor(KnownColor.Gold);
		/// <summary>
		/// Gets or sets the color of a range in the track area.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "Gold")]
		[Description("The color for the range bar in the track area.")]
		public Color RangeColor {
			get { return m_rangeColor; }
			set {
				m_rangeColor = value;
				this.Invalidate();
			}
		}

		private bool m_rangeAsGradient = true;
		/// <summary>
		/// Gets or sets if the range should be drawn with a gradient effect.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Enables/disables the gradient on the range bar in the track area.")]
		public bool RangeGradientEnabled {
			get { return m_rangeAsGradient; }
			set {
				m_rangeAsGradient = value;
				this.Invalidate();
			}
		}

		private Color m_trackHighlightColor = Color.FromKnownColor(KnownColor.ControlLightLight);
		/// <summary>
		/// Gets or sets the track highlight color.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "ControlLightLight")]
		[Description("The color for track highlight.")]
		public Color TrackHighlightColor {
			get { return m_trackHighlightColor; }
			set {
				m_trackHighlightColor = value;
				this.Invalidate();
			}
		}

		private Color m_trackShadowColor = Color.FromKnownColor(KnownColor.ControlDarkDark);
		/// <summary>
		/// Gets or sets the track shadow color.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "ControlDarkDark")]
		[Description("The color for track shadow.")]
		public Color TrackShadowColor {
			get { return m_trackShadowColor; }
			set {
				m_trackShadowColor = value;
				this.Invalidate();
			}
		}

		private SliderTrackerOrientation m_trackerOrientation = SliderTrackerOrientation.Normal;
		/// <summary>
		/// Gets or sets the orientation of the trackers.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(SliderTrackerOrientation.Normal)]
		[Description("The orientation of the trackers (if supported by the selected style).")]
		public SliderTrackerOrientation TrackerOrientation {
			get { return m_trackerOrientation; }
			set {
				// Like Type, ValueStyle and RangeStyle, this only flags the trackers for
				// rebuilding and does not call Invalidate, so the change shows at the next paint.
				m_trackerOrientation = value;
				m_trackerInvalidated = true;
			}
		}

		private SliderType m_sliderType = SliderType.Single;
		/// <summary>
		/// Gets or sets the slider type.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(SliderType.Single)]
		[Description("The type of the slider.")]
		public SliderType Type {
			get { return m_sliderType; }
			set {
				m_sliderType = value;
				m_trackerInvalidated = true;
			}
		}

		private ValueSliderStyle m_valueStyle = ValueSliderStyle.Knob;
		/// <summary>
		/// Gets or sets the slider tracker.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(ValueSliderStyle.Knob)]
		[Description("The style of the value tracker (if visible).")]
		public ValueSliderStyle ValueStyle {
			get { return m_valueStyle; }
			set {
				m_valueStyle = value;
				m_trackerInvalidated = true;
			}
		}

		private RangeSliderStyle m_rangeStyle = RangeSliderStyle.Normal;
		/// <summary>
		/// Gets or sets the slider tracker.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(RangeSliderStyle.Normal)]
		[Description("The style of the range tracker (if visible).")]
		public RangeSliderStyle RangeStyle {
			get { return m_rangeStyle; }
			set {
				m_rangeStyle = value;
				m_trackerInvalidated = true;
			}
		}

		/// <summary>
		/// The tracker fields are replaced on every initializeTracker call and the old objects are
		/// disposed, so callers must not keep references across a paint.
		/// </summary>
		private Tracker m_rightTracker;
		[Category("Appearance")]
		[Description("The right tracker object.")]
		protected Tracker RightTracker {
			get { return m_rightTracker; }
		}

		private Tracker m_leftTracker;
		[Category("Appearance")]
		[Description("The left tracker object.")]
		protected Tracker LeftTracker {
			get { return m_leftTracker; }
		}

		private Tracker m_valueTracker;
		[Category("Appearance")]
		[Description("A single tracker or the value in range tracker.")]
		protected Tracker ValueTracker {
			get { return m_valueTracker; }
		}

		/// <summary>
		/// Changing events fire during drags and key steps. Changed events fire on mouse release,
		/// key and wheel steps, edits and (with SetValueSendsEvent) setters. Moved fires after
		/// every mouse release and every non-zero key or wheel step.
		/// </summary>
		[Category("Behavior")]
		[Description("Occurs when the sliders range was changed.")]
		public event EventHandler<RangeEventArgs> RangeChanged;

		[Category("Behavior")]
		[Description("Occurs when the sliders range is changing.")]
		public event EventHandler<RangeEventArgs> RangeChanging;

		[Category("Behavior")]
		[Description("Occurs when the sliders value was changed.")]
		public event EventHandler ValueChanged;

		[Category("Behavior")]
		[Description("Occurs when the sliders value is changing.")]
		public event EventHandler ValueChanging;

		[Category("Behavior")]
		[Description("Occurs when the slider was moved, no matter if the value or range was changed or not.")]
		public event EventHandler Moved;

		/// <summary>
		/// Rebuilds all three trackers for the current Type and styles. It keeps each tracker's
		/// Visible flag and reapplies orientation, mirroring and the Enabled state.
		/// </summary>
		private void initializeTracker() {
			// Visibility is read before disposal so a tracker hidden by the caller stays hidden
			// after the rebuild.
			bool leftVisible = m_leftTracker != null ? m_leftTracker.Visible : true;
			bool rightVisible = m_rightTracker != null ? m_rightTracker.Visible : true;
			bool valueVisible = m_valueTracker != null ? m_valueTracker.Visible : true;

			this.DisposeTrackers();

			if (this.m_sliderType == SliderType.Single) {
				m_leftTracker = new DummyTracker();
				m_rightTracker = new DummyTracker();
			}
			else {
				// These fields still refer to the just-disposed old trackers; only their type is
				// tested. A former dummy was invisible by construction, so its flag must not carry
				// over to the real tracker.
				if (m_leftTracker is DummyTracker) leftVisible = true;
				if (m_rightTracker is DummyTracker) rightVisible = true;

				if (m_rangeStyle == RangeSliderStyle.Decent) {
					m_leftTracker = new LeftDecentTracker();
					m_rightTracker = new RightDecentTracker();
				}
				else if (m_rangeStyle == RangeSliderStyle.NormalTrackSize) {
					m_leftTracker = new LeftMarkerTrackSizeTracker(this.m_trackSize + 2);
					m_rightTracker = new RightMarkerTrackSizeTracker(this.m_trackSize + 2);
				}
				else if (m_rangeStyle == RangeSliderStyle.BarTrackSize) {
					m_leftTracker = new LeftBarTracker(this.m_trackSize + 6);
					m_rightTracker = new RightBarTracker(this.m_trackSize + 6);
				}
				else if (m_rangeStyle == RangeSliderStyle.Bar) {
					m_leftTracker = new LeftBarTracker(16);
					m_rightTracker = new RightBarTracker(16);
				}
				else {
					m_leftTracker = new LeftMarkerTracker();
					m_rightTracker = new RightMarkerTracker();
				}
			}



			// A Range slider keeps a dummy in the value slot, so mouse and keyboard handling find
			// no visible value tracker.
			if (this.m_sliderType == SliderType.Single || this.m_sliderType == SliderType.ValueInRange) {
				if (m_valueTracker is DummyTracker) valueVisible = true;

				if (m_valueStyle == ValueSliderStyle.Marker) {
					m_valueTracker = new MarkerTracker();
				}
				else if (m_valueStyle == ValueSliderStyle.Decent) {
					m_valueTracker = new DecentTracker();
				}
				else if (m_valueStyle == ValueSliderStyle.BarTrackSize) {
					m_valueTracker = new BarTracker(this.m_trackSize + 6);
				}
				else if (m_valueStyle == ValueSliderStyle.Bar) {
					m_valueTracker = new BarTracker(16);
				}
				else {
					m_valueTracker = new KnobTracker();
				}
			}
			else {
				m_valueTracker = new DummyTracker();
			}



			bool mirrored = (this.m_trackerOrientation == SliderTrackerOrientation.Mirrored);
			bool rotated = (this.m_orientation == System.Windows.Forms.Orientation.Vertical);
			// Skipped when both are false because new trackers start unmirrored and unrotated.
			if (mirrored || rotated) {
				m_leftTracker.Mirrored = mirrored;
				m_leftTracker.Rotated = rotated;

				m_rightTracker.Mirrored = mirrored;
				m_rightTracker.Rotated = rotated;

				m_valueTracker.Mirrored = mirrored;
				m_valueTracker.Rotated = rotated;
			}

			m_leftTracker.Enabled = this.Enabled;
			m_rightTracker.Enabled = this.Enabled;
			m_valueTracker.Enabled = this.Enabled;

			m_leftTracker.Visible = leftVisible;
			m_rightTracker.Visible = rightVisible;
			m_valueTracker.Visible = valueVisible;
		}

		private void DisposeTrackers() {
			if (m_leftTracker != null) m_leftTracker.Dispose();
			if (m_rightTracker != null) m_rightTracker.Dispose();
			if (m_valueTracker != null) m_valueTracker.Dispose();
		}

		/// <summary>
		/// Derives the track's start offset and length from padding and tracker sizes, so trackers
		/// never overhang the control at the extremes. The cross-axis offset depends on Alignment
		/// and on the space needed for trackers, ticks and labels. Horizontal example: width 200,
		/// no padding, a 14-pixel knob and dummy range ends give offset 0 + 7 + 2 = 9 and length
		/// 200 − 9 − 9 = 182.
		/// </summary>
		protected void initializeSizes() {
			if (this.m_orientation == Orientation.Horizontal) {
				this.m_trackOffsetX = this.Padding.Left + Math.Max(this.m_leftTracker.Width, this.m_valueTracker.Width) / 2 + 2;
				this.m_trackLength = this.Width - this.m_trackOffsetX - (this.Padding.Right + Math.Max(this.m_rightTracker.Width, this.m_valueTracker.Width) / 2 + 2);

				if (m_trackAlignment == TrackAlignment.TopLeft) {
					// Space above the track is the largest hotspot height above the track centre,
					// plus ticks (doubled when large ticks are on), plus one font line and spacing
					// when a label sits above.
					int trackerHeight = Math.Max(Math.Max(this.m_leftTracker.HotSpot.Y, this.m_valueTracker.HotSpot.Y), this.m_rightTracker.HotSpot.Y) - m_trackSize / 2;
					int ticksSize = (m_tickStyle == TickStyle.Both || m_tickStyle == TickStyle.TopLeft) ? (m_largeTickFrequency != 0 ? 2 * m_tickSize : m_tickSize) : 0;
					int labelSize = ((m_showValueLabels != ValueLabelStyle.None && m_tickLabelPosition == TickLabelPositionStyle.TopLeft)
							|| (m_showCurrentValue && m_currentValueLabelPosition == TickLabelPositionStyle.TopLeft)) ? (int)this.Font.GetHeight() + m_valueLabelSpacing : 0;

					this.m_trackOffsetY = this.Padding.Top + trackerHeight + ticksSize + labelSize + 2;
				}
				else if (m_trackAlignment == TrackAlignment.BottomRight) {
					// Measures what lies below each hotspot instead, then counts the track's
					// offset back from the bottom edge.
					int trackerHeight = Math.Max(Math.Max(this.m_leftTracker.Height - this.m_leftTracker.HotSpot.Y, this.m_valueTracker.Height - this.m_valueTracker.HotSpot.Y), this.m_rightTracker.Height - this.m_rightTracker.HotSpot.Y) - m_trackSize / 2;
					int ticksSize = (m_tickStyle == TickStyle.Both || m_tickStyle == TickStyle.BottomRight) ? (m_largeTickFrequency != 0 ? 2 * m_tickSize : m_tickSize) : 0;
					int labelSize = ((m_showValueLabels != ValueLabelStyle.None && m_tickLabelPosition == TickLabelPositionStyle.BottomRight)
							|| (m_showCurrentValue && m_currentValueLabelPosition == TickLabelPositionStyle.BottomRight)) ? (int)this.Font.GetHeight() + m_valueLabelSpacing : 0;

					this.m_trackOffsetY = this.Height - m_trackSize - this.Padding.Bottom - trackerHeight - ticksSize - labelSize - 4;
				}
				else {
					// Centred example: height 30, no padding, track 6 gives (30 − 6) / 2 + 2 = 14.
					this.m_trackOffsetY = (this.Height - this.Padding.Vertical - m_trackSize) / 2 + 2;
				}
			}
			else {
				// Vertical sliders put the maximum at the top (valueToPos inverts the axis), so
				// the top margin uses the right and value trackers and the bottom margin uses the
				// left tracker.
				this.m_trackOffsetY = this.Padding.Top + Math.Max(this.m_rightTracker.Height, this.m_valueTracker.Height) / 2 + 2;
				this.m_trackLength = this.Height - this.m_trackOffsetY - (this.Padding.Bottom + Math.Max(this.m_leftTracker.Height, this.m_valueTracker.Height) / 2 + 2);

				if (m_trackAlignment == TrackAlignment.TopLeft) {
					int trackerWidth = Math.Max(Math.Max(this.m_leftTracker.HotSpot.X, this.m_valueTracker.HotSpot.X), this.m_rightTracker.HotSpot.X) - m_trackSize / 2;
					int ticksSize = (m_tickStyle == TickStyle.Both || m_tickStyle == TickStyle.TopLeft) ? (m_largeTickFrequency != 0 ? 2 * m_tickSize : m_tickSize) : 0;
					int labelSize = ((m_showValueLabels != ValueLabelStyle.None && m_tickLabelPosition == TickLabelPositionStyle.TopLeft)
							|| (m_showCurrentValue && m_currentValueLabelPosition == TickLabelPositionStyle.TopLeft)) ? (int)this.Font.GetHeight() + m_valueLabelSpacing : 0;

					this.m_trackOffsetX = this.Padding.Left + trackerWidth + ticksSize + labelSize + 2;
				}
				else if (m_trackAlignment == TrackAlignment.BottomRight) {
					int trackerWidth = Math.Max(Math.Max(this.m_leftTracker.Width - this.m_leftTracker.HotSpot.X, this.m_valueTracker.Width - this.m_valueTracker.HotSpot.X), this.m_rightTracker.Width - this.m_rightTracker.HotSpot.X) - m_trackSize / 2;
					int ticksSize = (m_tickStyle == TickStyle.Both || m_tickStyle == TickStyle.BottomRight) ? (m_largeTickFrequency != 0 ? 2 * m_tickSize : m_tickSize) : 0;
					int labelSize = ((m_showValueLabels != ValueLabelStyle.None && m_tickLabelPosition == TickLabelPositionStyle.BottomRight)
							|| (m_showCurrentValue && m_currentValueLabelPosition == TickLabelPositionStyle.BottomRight)) ? (int)this.Font.GetHeight() + m_valueLabelSpacing : 0;
					this.m_trackOffsetX = this.Width - m_trackSize - this.Padding.Right - trackerWidth - ticksSize - labelSize - 4;
				}
				else {
					this.m_trackOffsetX = (this.Width - this.Padding.Horizontal - m_trackSize) / 2 + 2;
				}
			}
		}

		/// <summary>
		/// Track length in pixels; the drawn track is one pixel longer so the maximum position lies
		/// on it.
		/// </summary>
		private int m_trackLength;
		private int m_trackOffsetX;
		private int m_trackOffsetY;

		/// <summary>
		/// Pixel coordinates along the track axis from valueToPos. updatePositions refreshes them
		/// at paint, and the value setters refresh them after OnLoad.
		/// </summary>
		private int m_rightPosition;
		private int m_leftPosition;
		private int m_valuePosition;

		/// <summary>
		/// Snapshot taken at mouse down; OnMouseUp compares against it to decide which Changed
		/// events to raise.
		/// </summary>
		private int m_lastRightValue;
		private int m_lastLeftValue;
		private int m_lastValue;

		/// <summary>
		/// Non-null only while an edit popup is open.
		/// </summary>
		private EnterValueControl m_editControl;
		/// <summary>
		/// The last non-null tracker passed to SetSelectedTracker. Deselecting does not clear it,
		/// so double-click, key press and the context menu keep using it.
		/// </summary>
		private Tracker m_lastSelectedTracker;

		public bool IsEditEnabled { get; set; } = true;

		/// <summary>
		/// True from opening the edit popup until HandlePopupClosed finishes.
		/// </summary>
		public bool EditingValue { get; protected internal set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SliderControl"/> class.
		/// </summary>
		public SliderControl() {
			// The setter raises the size and tracker flags so the first paint lays out the
			// control.
			this.TrackSize = DefaultTrackSize;

			if (DefaultValueToLabelConverter == null) DefaultValueToLabelConverter = new SimpleValueToLabelConverter();
			this.Font = SystemFonts.MenuFont;

			this.m_toolTip.Active = false;
			this.m_toolTip.ShowAlways = true;

			// Placeholders keep the tracker fields non-null for input handlers until the first
			// paint builds the real trackers.
			this.m_leftTracker = new DummyTracker();
			this.m_rightTracker = new DummyTracker();
			this.m_valueTracker = new DummyTracker();

			// The menu starts empty and is refilled by HandleContextMenuOpening each time it
			// opens.
			this.ContextMenuStrip = new ContextMenuStrip();
			this.ContextMenuStrip.Opening += HandleContextMenuOpening;
		}

		private bool m_disposed = false;
		/// <summary>
		/// m_disposed makes repeated disposal release the tooltip, font and trackers only once.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && !m_disposed) {
				if (this.m_toolTip != null) this.m_toolTip.Dispose();
				if (this.Font != null) this.Font.Dispose();
				this.DisposeTrackers();

				m_disposed = true;
			}

			base.Dispose(disposing);
		}

		private bool m_trackerInvalidated = true;
		private bool m_sizesInvalidated = true;
		private bool m_positionsInvalidated = true;
		/// <summary>
		/// The order matters: initializeSizes reads tracker widths and hotspots, and
		/// updatePositions needs the offsets and length it produces.
		/// </summary>
		protected virtual void PreparePainting() {
			if (m_trackerInvalidated) {
				this.initializeTracker();
				m_trackerInvalidated = false;
			}
			if (m_sizesInvalidated) {
				this.initializeSizes();
				m_sizesInvalidated = false;
			}
			if (m_positionsInvalidated) {
				this.updatePositions();
				m_positionsInvalidated = false;
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			PreparePainting();
			Graphics graphics = e.Graphics;

			// Disabled sliders draw their range bar in InactiveCaption instead of RangeColor.
			Color rangeColor = this.Enabled ? m_rangeColor : Color.FromKnownColor(KnownColor.InactiveCaption);

			using (SolidBrush highlight = new SolidBrush(m_trackHighlightColor)) {
				using (SolidBrush shadow = new SolidBrush(m_trackShadowColor)) {
					using (SolidBrush normalRangeBrush = new SolidBrush(rangeColor)) {
						using (SolidBrush tickLabelBrush = new SolidBrush(m_tickLabelColor)) {
							using (SolidBrush currentValueLabelBrush = new SolidBrush(m_currentValueLabelColor)) {
								using (StringFormat tickLabelFormat = new StringFormat()) {
									// The local copy shadows the property so painting always has a
									// converter, falling back to the shared default.
									ValueToLabelConverter ValueToLabelConversion = m_valueToLabelConverter != null ? m_valueToLabelConverter : DefaultValueToLabelConverter;

									//Paint horizontal track
									if (this.m_orientation == Orientation.Horizontal) {
										// The width is TrackLength + 1 so the pixel at
										// valueToPos(Maximum) is part of the track.
										Rectangle trackRect = new Rectangle(this.m_trackOffsetX, this.m_trackOffsetY, this.m_trackLength + 1, this.m_trackSize);

										// A track too small to have area skips the track, ticks
										// and labels, but the trackers are still drawn below.
										if (trackRect.Width > 0 && trackRect.Height > 0) {
											Blend gradientBlend = createGradientBlend();

											if (this.m_showGradient) {
												drawTrackGradient(graphics, this.m_orientation, trackRect, gradientBlend);
											}

											//top and left dark lines
											graphics.FillRectangle(shadow, this.m_trackOffsetX, this.m_trackOffsetY, this.m_trackLength + 1, this.m_trackShadowSize);
											graphics.FillRectangle(shadow, this.m_trackOffsetX, this.m_trackOffsetY, this.m_trackShadowSize, this.m_trackSize);

											//bottom and right bright lines
											graphics.FillRectangle(highlight, this.m_trackOffsetX, this.m_trackOffsetY + this.m_trackSize - this.m_trackShadowSize, this.m_trackLength, this.m_trackShadowSize);
											graphics.FillRectangle(highlight, this.m_trackOffsetX + this.m_trackLength + 1 - this.m_trackShadowSize, this.m_trackOffsetY, this.m_trackShadowSize, this.m_trackSize);

											// Range-type sliders draw InRange or OutsideRange
											// through drawRange. Single sliders draw AboveValue or
											// BelowValue through drawSingleRange. Every other
											// combination draws no bar.
											if (!((this.m_rangeVisualization == RangeVisualizationType.InRange || this.m_rangeVisualization == RangeVisualizationType.OutsideRange)
												&& (this.m_sliderType == SliderType.Range || this.m_sliderType == SliderType.ValueInRange))) {
												if (this.m_rangeVisualization == RangeVisualizationType.AboveValue || this.m_rangeVisualization == RangeVisualizationType.BelowValue) {
													if (this.m_sliderType == SliderType.Single) {
														this.drawSingleRange(graphics, this.m_orientation, trackRect, normalRangeBrush, this.m_rangeAsGradient, gradientBlend);
													}
												}
											}
											else {
												this.drawRange(graphics, this.m_orientation, trackRect, normalRangeBrush, this.m_rangeAsGradient, gradientBlend);
											}

											tickLabelFormat.Alignment = StringAlignment.Center;
											tickLabelFormat.LineAlignment = StringAlignment.Near;

											// Example below the track: offset 14, track 6, ticks
											// below at size 2, spacing 3 gives 14 + 6 + 4 + 3 =
											// 27; above the track the tick space, spacing and one
											// font line are subtracted instead.
											int labelYPos = this.m_trackOffsetY;

											if (this.m_tickLabelPosition == TickLabelPositionStyle.BottomRight) {
												labelYPos += m_trackSize;
												if (this.m_tickStyle == TickStyle.BottomRight || this.m_tickStyle == TickStyle.Both) labelYPos += m_tickSize + 2;
												labelYPos += this.m_valueLabelSpacing;
											}
											else {
												if (this.m_tickStyle == TickStyle.TopLeft || this.m_tickStyle == TickStyle.Both) labelYPos -= m_tickSize + 2;
												labelYPos -= m_valueLabelSpacing + (int)this.Font.GetHeight(graphics);
											}

											if (this.m_tickStyle != TickStyle.None) {
												using (Pen tickPen = new Pen(this.m_tickColor)) {
													int bottomYPos = this.m_trackOffsetY + this.m_trackSize + this.m_tickSpacing;
													int startValue = this.m_minimum;
													int endValue = this.m_maximum;

													// Linear scale: a single pass of (max − min) /
													// TickFrequency steps from the minimum, so 0 to 10
													// at frequency 1 gives 11 ticks.
													int steps = 1;
													int stepCount = (endValue - startValue) / this.m_tickFrequency;
													// Logarithmic scale: one pass per decade of 10 /
													// TickFrequency steps. Example 0 to 1000: start 0,
													// end 10^4, 4 passes stepping 1, 10, 100 and 1000;
													// values outside the scale are filtered out below.
													if (this.m_scaleType == SliderScale.Logarithmic) {
														startValue = (int)Math.Pow(10, Math.Floor(Math.Log10(this.m_minimum + 1))) - 1;
														endValue = (int)Math.Pow(10, Math.Ceiling(Math.Log10(this.m_maximum + 1)));

														steps = (int)Math.Log10(endValue - startValue);
														stepCount = 10 / this.m_tickFrequency;
													}

													// Skips individual ticks when there would be more
													// than about two per pixel: 1000 steps on a
													// 182-pixel track fails 500 < 182, so only the end
													// ticks are drawn.
													if (stepCount / 2 < this.m_trackLength) {
														for (int stepIndex = 0; stepIndex < steps; stepIndex++) {
															int powFactor = (int)Math.Pow(10, stepIndex);

															for (int i = 0; i <= stepCount; i++) {
																int value = startValue + i * this.m_tickFrequency * powFactor;
																if (value >= this.m_minimum && value <= this.m_maximum) {
																	int xPos = this.valueToPos(value);
																	// A tick becomes double length when its value is a
																	// multiple of TickLargeFrequency times the decade
																	// factor: with size 2 and frequency 5, value 10 gets
																	// 4 pixels.
																	int tickSize = this.m_tickSize + (m_largeTickFrequency != 0 ? ((value % (m_largeTickFrequency * powFactor) == 0) ? this.m_tickSize : 0) : 0);

																	if (m_tickStyle != TickStyle.TopLeft)
																		graphics.DrawLine(tickPen, xPos, bottomYPos, xPos, bottomYPos + tickSize);
																	if (m_tickStyle != TickStyle.BottomRight)
																		graphics.DrawLine(tickPen, xPos, this.m_trackOffsetY - tickSize - m_tickSpacing, xPos, this.m_trackOffsetY - m_tickSpacing);

																	// LargeTicks labels only ticks that came out double
																	// length.
																	if (this.m_showValueLabels == ValueLabelStyle.AllTicks || (this.m_showValueLabels == ValueLabelStyle.LargeTicks && tickSize != this.m_tickSize)) {
																		graphics.DrawString(ValueToLabelConversion.getAsString(value), this.Font, tickLabelBrush, xPos, labelYPos, tickLabelFormat);
																	}
																}
															}
														}
													}
													else {
														// Too dense: only a tick at the minimum, sized as a
														// large tick when large ticks are enabled.
														int minXpos = this.valueToPos(this.m_minimum);
														if (this.m_tickStyle != TickStyle.TopLeft)
															graphics.DrawLine(tickPen, minXpos, bottomYPos, minXpos, bottomYPos + (m_largeTickFrequency != 0 ? 2 : 1) * this.m_tickSize);
														if (this.m_tickStyle != TickStyle.BottomRight)
															graphics.DrawLine(tickPen, minXpos, this.m_trackOffsetY - (m_largeTickFrequency != 0 ? 2 : 1) * this.m_tickSize - m_tickSpacing, minXpos, this.m_trackOffsetY - m_tickSpacing);

													}
													// The maximum gets a tick in both branches, because
													// the step loop may not land exactly on it.
													int maxXpos = this.valueToPos(this.m_maximum);
													if (this.m_tickStyle != TickStyle.TopLeft)
														graphics.DrawLine(tickPen, maxXpos, bottomYPos, maxXpos, bottomYPos + (m_largeTickFrequency != 0 ? 2 : 1) * this.m_tickSize);
													if (this.m_tickStyle != TickStyle.BottomRight)
														graphics.DrawLine(tickPen, maxXpos, this.m_trackOffsetY - (m_largeTickFrequency != 0 ? 2 : 1) * this.m_tickSize - m_tickSpacing, maxXpos, this.m_trackOffsetY - m_tickSpacing);
												}
											}

											if (this.m_showValueLabels != ValueLabelStyle.None) {
												// A copy, so switching alignment for MinMaxAligned
												// leaves tickLabelFormat, and with it the centred
												// zero label, unchanged.
												StringFormat alignLeftFormat = new StringFormat(tickLabelFormat);

												if (this.m_showValueLabels == ValueLabelStyle.MinMaxAligned)
													alignLeftFormat.Alignment = StringAlignment.Near;

												graphics.DrawString(ValueToLabelConversion.getAsString(this.Minimum), this.Font, tickLabelBrush, valueToPos(this.Minimum), labelYPos, alignLeftFormat);
												if (this.Minimum < 0 && this.Maximum > 0) {
													graphics.DrawString(ValueToLabelConversion.getAsString(0), this.Font, tickLabelBrush, valueToPos(0), labelYPos, tickLabelFormat);
												}

												if (this.m_showValueLabels == ValueLabelStyle.MinMaxAligned)
													alignLeftFormat.Alignment = StringAlignment.Far;

												graphics.DrawString(ValueToLabelConversion.getAsString(this.Maximum), this.Font, tickLabelBrush, valueToPos(this.Maximum), labelYPos, alignLeftFormat);
											}

										}

										if (this.m_trackValueMarksEnabled) {
											this.DrawTrackMarks(e, trackRect, m_trackValueMarksColor, m_trackValueMarksDashStyle);
										}

										// Trackers are drawn after the track and ticks so they sit
										// on top; horizontal sliders pass the track thickness as
										// trackSizeY.
										this.m_leftTracker.draw(graphics, this.m_leftPosition, this.m_trackOffsetY, 0, this.m_trackSize);
										this.m_rightTracker.draw(graphics, this.m_rightPosition, this.m_trackOffsetY, 0, this.m_trackSize);
										this.m_valueTracker.draw(graphics, this.m_valuePosition, this.m_trackOffsetY, 0, this.m_trackSize);

										//Draw the actual value below the moving trackers
										if (trackRect.Width > 0 && trackRect.Height > 0 && this.m_showCurrentValue) {
											int labelYPos = this.m_trackOffsetY;

											if (this.m_currentValueLabelPosition == TickLabelPositionStyle.BottomRight) {
												labelYPos += m_trackSize;
												if (this.m_tickStyle == TickStyle.BottomRight || this.m_tickStyle == TickStyle.Both) labelYPos += m_tickSize + 2;
												labelYPos += this.m_valueLabelSpacing;
											}
											else {
												if (this.m_tickStyle == TickStyle.TopLeft || this.m_tickStyle == TickStyle.Both) labelYPos -= m_tickSize + 2;
												labelYPos -= m_valueLabelSpacing + (int)this.Font.GetHeight(graphics);
											}


											if (this.m_valueTracker.Clicked) {
												graphics.DrawString(ValueToLabelConversion.getAsString(this.Value), this.Font, currentValueLabelBrush, this.m_valuePosition, labelYPos, tickLabelFormat);
											}
											if (this.m_rightTracker.Clicked) {
												graphics.DrawString(ValueToLabelConversion.getAsString(this.RightValue), this.Font, currentValueLabelBrush, this.m_rightPosition, labelYPos, tickLabelFormat);
											}
											if (this.m_leftTracker.Clicked) {
												graphics.DrawString(ValueToLabelConversion.getAsString(this.LeftValue), this.Font, currentValueLabelBrush, this.m_leftPosition, labelYPos, tickLabelFormat);
											}

										}
									}
									else { //Vertical
										// Vertical layout swaps the axes: the thickness runs along
										// X and the length along Y.
										Rectangle trackRect = new Rectangle(this.m_trackOffsetX, this.m_trackOffsetY, this.m_trackSize, this.m_trackLength + 1);

										if (trackRect.Width > 0 && trackRect.Height > 0) {
											Blend gradientBlend = createGradientBlend();

											if (this.m_showGradient) {
												drawTrackGradient(graphics, this.m_orientation, trackRect, gradientBlend);
											}

											//left and top dark lines
											graphics.FillRectangle(shadow, this.m_trackOffsetX, this.m_trackOffsetY, this.m_trackShadowSize, this.m_trackLength + 1);
											graphics.FillRectangle(shadow, this.m_trackOffsetX, this.m_trackOffsetY, this.m_trackSize, this.m_trackShadowSize);

											//right and bottom bright lines
											graphics.FillRectangle(highlight, this.m_trackOffsetX + this.m_trackSize - this.m_trackShadowSize, this.m_trackOffsetY, this.m_trackShadowSize, this.m_trackLength);
											graphics.FillRectangle(highlight, this.m_trackOffsetX, this.m_trackOffsetY + this.m_trackLength + 1 - this.m_trackShadowSize, this.m_trackSize, this.m_trackShadowSize);

											if (!((this.m_rangeVisualization == RangeVisualizationType.InRange || this.m_rangeVisualization == RangeVisualizationType.OutsideRange)
												&& (this.m_sliderType == SliderType.Range || this.m_sliderType == SliderType.ValueInRange))) {
												if (this.m_rangeVisualization == RangeVisualizationType.AboveValue || this.m_rangeVisualization == RangeVisualizationType.BelowValue) {
													if (this.m_sliderType == SliderType.Single) {
														this.drawSingleRange(graphics, this.m_orientation, trackRect, normalRangeBrush, this.m_rangeAsGradient, gradientBlend);
													}
												}
											}
											else {
												this.drawRange(graphics, this.m_orientation, trackRect, normalRangeBrush, this.m_rangeAsGradient, gradientBlend);
											}


											tickLabelFormat.Alignment = StringAlignment.Near;
											tickLabelFormat.LineAlignment = StringAlignment.Center;

											// Labels right of the track are left-aligned at
											// labelXPos; labels on the left use far alignment so
											// the text ends at labelXPos.
											int labelXPos = this.m_trackOffsetX;

											if (this.m_tickLabelPosition == TickLabelPositionStyle.BottomRight) {
												labelXPos += m_trackSize;
												if (this.m_tickStyle == TickStyle.BottomRight || this.m_tickStyle == TickStyle.Both) labelXPos += m_tickSize + 2;
												labelXPos += this.m_valueLabelSpacing;
												tickLabelFormat.Alignment = StringAlignment.Near;
											}
											else {
												if (this.m_tickStyle == TickStyle.TopLeft || this.m_tickStyle == TickStyle.Both) labelXPos -= m_tickSize + 2;
												labelXPos -= m_valueLabelSpacing;
												tickLabelFormat.Alignment = StringAlignment.Far;
											}

											if (this.m_tickStyle != TickStyle.None) {
												using (Pen tickPen = new Pen(this.m_tickColor)) {
													int rightXPos = this.m_trackOffsetX + this.m_trackSize + this.m_tickSpacing;
													int startValue = this.m_minimum;
													int endValue = this.m_maximum;

													int steps = 1;
													int stepCount = (endValue - startValue) / this.m_tickFrequency;
													if (this.m_scaleType == SliderScale.Logarithmic) {
														startValue = (int)Math.Pow(10, Math.Floor(Math.Log10(this.m_minimum + 1))) - 1;
														endValue = (int)Math.Pow(10, Math.Ceiling(Math.Log10(this.m_maximum + 1)));

														steps = (int)Math.Log10(endValue - startValue);
														stepCount = 10 / this.m_tickFrequency;
													}

													if (stepCount / 2 < this.m_trackLength) {
														for (int stepIndex = 0; stepIndex < steps; stepIndex++) {
															int powFactor = (int)Math.Pow(10, stepIndex);

															for (int i = 0; i <= stepCount; i++) {
																int value = startValue + i * this.m_tickFrequency * powFactor;
																if (value >= this.m_minimum && value <= this.m_maximum) {
																	int yPos = this.valueToPos(value);
																	int tickSize = this.m_tickSize + (m_largeTickFrequency != 0 ? ((value % (m_largeTickFrequency * powFactor) == 0) ? this.m_tickSize : 0) : 0);

																	if (m_tickStyle != TickStyle.TopLeft)
																		graphics.DrawLine(tickPen, rightXPos, yPos, rightXPos + tickSize, yPos);
																	if (m_tickStyle != TickStyle.BottomRight)
																		graphics.DrawLine(tickPen, this.m_trackOffsetX - m_tickSize - m_tickSpacing, yPos, this.m_trackOffsetX - m_tickSpacing, yPos);


																	if (this.m_showValueLabels == ValueLabelStyle.AllTicks || (this.m_showValueLabels == ValueLabelStyle.LargeTicks && tickSize != this.m_tickSize)) {
																		graphics.DrawString(ValueToLabelConversion.getAsString(value), this.Font, tickLabelBrush, labelXPos, yPos, tickLabelFormat);
																	}
																}
															}
														}
													}
													else {
														int minXpos = this.valueToPos(this.m_minimum);
														if (this.m_tickStyle != TickStyle.TopLeft)
															graphics.DrawLine(tickPen, rightXPos, minXpos, rightXPos + (m_largeTickFrequency != 0 ? 2 : 1) * m_tickSize, minXpos);
														if (this.m_tickStyle != TickStyle.BottomRight)
															graphics.DrawLine(tickPen, this.m_trackOffsetX - (m_largeTickFrequency != 0 ? 2 : 1) * this.m_tickSize - m_tickSpacing, minXpos, this.m_trackOffsetX - m_tickSpacing, minXpos);

													}
													int maxXpos = this.valueToPos(this.m_maximum);
													if (this.m_tickStyle != TickStyle.TopLeft)
														graphics.DrawLine(tickPen, rightXPos, maxXpos, rightXPos + (m_largeTickFrequency != 0 ? 2 : 1) * m_tickSize, maxXpos);
													if (this.m_tickStyle != TickStyle.BottomRight)
														graphics.DrawLine(tickPen, this.m_trackOffsetX - (m_largeTickFrequency != 0 ? 2 : 1) * this.m_tickSize - m_tickSpacing, maxXpos, this.m_trackOffsetX - m_tickSpacing, maxXpos);
												}
											}

											if (this.m_showValueLabels != ValueLabelStyle.None) {
												StringFormat alignTopFormat = new StringFormat(tickLabelFormat);

												if (this.m_showValueLabels == ValueLabelStyle.MinMaxAligned)
													alignTopFormat.Alignment = StringAlignment.Near;


												graphics.DrawString(ValueToLabelConversion.getAsString(this.Minimum), this.Font, tickLabelBrush, labelXPos, valueToPos(this.Minimum), alignTopFormat);
												if (this.Minimum < 0 && this.Maximum > 0) {
													graphics.DrawString(ValueToLabelConversion.getAsString(0), this.Font, tickLabelBrush, labelXPos, valueToPos(0), tickLabelFormat);
												}

												if (this.m_showValueLabels == ValueLabelStyle.MinMaxAligned)
													alignTopFormat.Alignment = StringAlignment.Far;

												graphics.DrawString(ValueToLabelConversion.getAsString(this.Maximum), this.Font, tickLabelBrush, labelXPos, valueToPos(this.Maximum), alignTopFormat);
											}

										}

										if (this.m_trackValueMarksEnabled) {
											this.DrawTrackMarks(e, trackRect, m_trackValueMarksColor, m_trackValueMarksDashStyle);
										}

										// Vertical sliders pass the track thickness as trackSizeX
										// so the tracker centres across the track's width.
										this.m_leftTracker.draw(graphics, this.m_trackOffsetX, this.m_leftPosition, this.m_trackSize, 0);
										this.m_rightTracker.draw(graphics, this.m_trackOffsetX, this.m_rightPosition, this.m_trackSize, 0);
										this.m_valueTracker.draw(graphics, this.m_trackOffsetX, this.m_valuePosition, this.m_trackSize, 0);

										//Draw the actual value below the moving trackers
										if (trackRect.Width > 0 && trackRect.Height > 0 && this.m_showCurrentValue) {
											int labelXPos = this.m_trackOffsetX;

											if (this.m_currentValueLabelPosition == TickLabelPositionStyle.BottomRight) {
												labelXPos += m_trackSize;
												if (this.m_tickStyle == TickStyle.BottomRight || this.m_tickStyle == TickStyle.Both) labelXPos += m_tickSize + 2;
												labelXPos += this.m_valueLabelSpacing;
												tickLabelFormat.Alignment = StringAlignment.Near;
											}
											else {
												if (this.m_tickStyle == TickStyle.TopLeft || this.m_tickStyle == TickStyle.Both) labelXPos -= m_tickSize + 2;
												labelXPos -= m_valueLabelSpacing;
												tickLabelFormat.Alignment = StringAlignment.Far;
											}


											if (this.m_valueTracker.Clicked) {
												graphics.DrawString(ValueToLabelConversion.getAsString(this.Value), this.Font, currentValueLabelBrush, labelXPos, this.m_valuePosition, tickLabelFormat);
											}
											if (this.m_rightTracker.Clicked) {
												graphics.DrawString(ValueToLabelConversion.getAsString(this.RightValue), this.Font, currentValueLabelBrush, labelXPos, this.m_rightPosition, tickLabelFormat);
											}
											if (this.m_leftTracker.Clicked) {
												graphics.DrawString(ValueToLabelConversion.getAsString(this.LeftValue), this.Font, currentValueLabelBrush, labelXPos, this.m_leftPosition, tickLabelFormat);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Dotted lines across the track at each real tracker's position; dummy trackers are
		/// skipped by their type.
		/// </summary>
		protected virtual void DrawTrackMarks(PaintEventArgs e, Rectangle gradientRect, Color color, DashStyle dashStyle) {
			using (Pen pen = new Pen(color) { DashStyle = dashStyle }) {
				if (this.m_orientation == Orientation.Horizontal) {
					if ((this.m_leftTracker is DummyTracker) == false) {
						e.Graphics.DrawLine(pen, this.m_leftPosition, gradientRect.Top, this.m_leftPosition, gradientRect.Bottom);
					}
					if ((this.m_rightTracker is DummyTracker) == false) {
						e.Graphics.DrawLine(pen, this.m_rightPosition, gradientRect.Top, this.m_rightPosition, gradientRect.Bottom);
					}
					if ((this.m_valueTracker is DummyTracker) == false) {
						e.Graphics.DrawLine(pen, this.m_valuePosition, gradientRect.Top, this.m_valuePosition, gradientRect.Bottom);
					}
				}
				else {
					if ((m_leftTracker is DummyTracker) == false) {
						e.Graphics.DrawLine(pen, gradientRect.Left, m_leftPosition, gradientRect.Right, m_leftPosition);
					}
					if ((m_rightTracker is DummyTracker) == false) {
						e.Graphics.DrawLine(pen, gradientRect.Left, m_rightPosition, gradientRect.Right, m_rightPosition);
					}
					if ((m_valueTracker is DummyTracker) == false) {
						e.Graphics.DrawLine(pen, gradientRect.Left, m_valuePosition, gradientRect.Right, m_valuePosition);
					}
				}
			}
		}

		/// <summary>
		/// With a scale crossing zero, the blend is 1 at both ends and 0 at the zero position, so
		/// the start colour sits at zero and fades outward both ways. Example: −10 to 10 on a
		/// 182-pixel track gives f = 91 / 182 = 0.5. In every other case it returns null and the
		/// brush keeps its plain two-colour gradient.
		/// </summary>
		protected virtual Blend createGradientBlend() {
			if (this.m_gradientZeroBased && this.m_minimum < 0 && this.m_maximum > 0) {
				Blend ret = new Blend(3);
				float f = (float)(valueToPos(0) - (this.m_orientation == Orientation.Horizontal ? this.m_trackOffsetX : this.m_trackOffsetY)) / (float)this.m_trackLength;
				ret.Positions = new float[] { 0.0f, f, 1.0f };
				ret.Factors = new float[] { 1.0f, 0.0f, 1.0f };
				return ret;
			}
			return null;
		}

		protected virtual void drawTrackGradient(Graphics g, Orientation orientation, Rectangle trackRect,
			Blend gradientBlend) {
			if (!trackRect.IsEmpty) {

				LinearGradientBrush gradientBrush;
				if (orientation == Orientation.Horizontal) {
					gradientBrush = new LinearGradientBrush(trackRect, this.m_gradientStartColor, this.m_gradientStopColor, LinearGradientMode.Horizontal);
				}
				else {
					// Vertical swaps the colours because the top is the maximum, so the start
					// colour stays at the minimum end, as it does horizontally.
					gradientBrush = new LinearGradientBrush(trackRect, this.m_gradientStopColor, this.m_gradientStartColor, LinearGradientMode.Vertical);
				}

				try {
					if (gradientBlend != null) gradientBrush.Blend = gradientBlend;
					g.FillRectangle(gradientBrush, trackRect);
				}
				finally {
					gradientBrush.Dispose();
				}
			}
		}

		/// <summary>
		/// Fills the coloured bar inside the track, inset by the shadow size across its thickness.
		/// OutsideRange fills from the track's start to the left end and from the right end to the
		/// track's end; InRange fills between the two ends. The gradient brush spans the whole
		/// track, so a segment's colour depends on where it lies.
		/// </summary>
		protected virtual void drawRange(Graphics g, Orientation orientation, Rectangle trackRect,
			SolidBrush rangeBrush, bool asGradient, Blend gradientBlend) {
			if (!trackRect.IsEmpty) {
				if (this.m_rangeVisualization == RangeVisualizationType.OutsideRange) {
					Rectangle rect2;
					Rectangle rect;
					LinearGradientBrush gradientBrush;

					if (orientation == Orientation.Horizontal) {
						int leftOffset = Math.Max(this.m_leftPosition, trackRect.Left);
						int rightOffset = Math.Min(this.m_rightPosition, trackRect.Right);

						rect2 = new Rectangle(trackRect.Left, this.m_trackOffsetY + this.m_trackShadowSize, leftOffset - trackRect.Left, this.m_trackSize - 2 * this.m_trackShadowSize);
						rect = new Rectangle(rightOffset, this.m_trackOffsetY + this.m_trackShadowSize, trackRect.Right - rightOffset, this.m_trackSize - 2 * this.m_trackShadowSize);

						gradientBrush = new LinearGradientBrush(trackRect, this.m_gradientStartColor, rangeBrush.Color, LinearGradientMode.Horizontal);
					}
					else {
						// Vertical tracks put RightValue at the top, so the upper segment ends at
						// the right position and the lower one begins at the left position.
						int topOffset = Math.Max(this.m_rightPosition, trackRect.Top);
						int bottomOffset = Math.Min(this.m_leftPosition, trackRect.Bottom);

						rect2 = new Rectangle(this.m_trackOffsetX + this.m_trackShadowSize, trackRect.Top, this.m_trackSize - 2 * this.m_trackShadowSize, topOffset - trackRect.Top);
						rect = new Rectangle(this.m_trackOffsetX + this.m_trackShadowSize, bottomOffset, this.m_trackSize - 2 * this.m_trackShadowSize, trackRect.Bottom - bottomOffset);

						gradientBrush = new LinearGradientBrush(trackRect, rangeBrush.Color, this.m_gradientStartColor, LinearGradientMode.Vertical);
					}

					try {
						if (asGradient) {
							if (gradientBlend != null) gradientBrush.Blend = gradientBlend;
							g.FillRectangle(gradientBrush, rect2);
							g.FillRectangle(gradientBrush, rect);
						}
						else {
							g.FillRectangle(rangeBrush, rect2);
							g.FillRectangle(rangeBrush, rect);
						}
					}
					finally {
						gradientBrush.Dispose();
					}
				}
				else {
					Rectangle rect3;
					LinearGradientBrush gradientBrush;
					if (orientation == Orientation.Horizontal) {
						// Positions are clamped to the track so the bar never leaves it; example
						// left 60, right 140 on track 9 to 192 gives x 60 and width 80.
						int rangeLeft = Math.Max(this.m_leftPosition, trackRect.Left);
						int rangeWidth = Math.Min(this.m_rightPosition, trackRect.Right) - rangeLeft;

						rect3 = new Rectangle(rangeLeft, this.m_trackOffsetY + this.m_trackShadowSize, rangeWidth, this.m_trackSize - 2 * this.m_trackShadowSize);

						gradientBrush = new LinearGradientBrush(trackRect, this.m_gradientStartColor, rangeBrush.Color, LinearGradientMode.Horizontal);
					}
					else {
						int rangeTop = Math.Max(this.m_rightPosition, trackRect.Top);
						int rangeHeight = Math.Min(this.m_leftPosition, trackRect.Bottom) - rangeTop;

						rect3 = new Rectangle(this.m_trackOffsetX + this.m_trackShadowSize, rangeTop, this.m_trackSize - 2 * this.m_trackShadowSize, rangeHeight);

						gradientBrush = new LinearGradientBrush(trackRect, rangeBrush.Color, this.m_gradientStartColor, LinearGradientMode.Vertical);
					}

					try {
						if (asGradient) {
							if (gradientBlend != null) gradientBrush.Blend = gradientBlend;
							g.FillRectangle(gradientBrush, rect3);
						}
						else {
							g.FillRectangle(rangeBrush, rect3);
						}
					}
					finally {
						gradientBrush.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// AboveValue fills from the value to the maximum end and BelowValue from the minimum end
		/// to the value. On vertical tracks the maximum is at the top, so BelowValue runs from the
		/// value down to the bottom.
		/// </summary>
		protected virtual void drawSingleRange(Graphics g, Orientation orientation, Rectangle trackRect,
			SolidBrush rangeBrush, bool asGradient, Blend gradientBlend) {
			if (!trackRect.IsEmpty) {
				LinearGradientBrush gradientBrush;
				Rectangle rect;
				if (orientation == Orientation.Horizontal) {
					int x;
					int width;
					if (this.m_rangeVisualization == RangeVisualizationType.AboveValue) {
						x = Math.Max(this.m_valuePosition, trackRect.Left);
						width = trackRect.Right - x;
						gradientBrush = new LinearGradientBrush(trackRect, this.m_gradientStartColor, rangeBrush.Color, LinearGradientMode.Horizontal);
					}
					else {
						x = trackRect.Left;
						width = Math.Min(this.m_valuePosition, trackRect.Right) - x;
						gradientBrush = new LinearGradientBrush(trackRect, this.m_gradientStartColor, rangeBrush.Color, LinearGradientMode.Horizontal);
					}

					rect = new Rectangle(x, this.m_trackOffsetY + this.m_trackShadowSize, width, this.m_trackSize - 2 * this.m_trackShadowSize);
				}
				else {
					int y;
					int height;
					if (this.m_rangeVisualization == RangeVisualizationType.BelowValue) {
						y = Math.Max(this.m_valuePosition, trackRect.Top);
						height = trackRect.Bottom - y;
						gradientBrush = new LinearGradientBrush(trackRect, rangeBrush.Color, this.m_gradientStartColor, LinearGradientMode.Vertical);
					}
					else {
						y = trackRect.Top;
						height = Math.Min(this.m_valuePosition, trackRect.Bottom) - y;
						gradientBrush = new LinearGradientBrush(trackRect, rangeBrush.Color, this.m_gradientStartColor, LinearGradientMode.Vertical);
					}

					rect = new Rectangle(this.m_trackOffsetX + this.m_trackShadowSize, y, this.m_trackSize - 2 * this.m_trackShadowSize, height);
				}

				try {
					if (asGradient) {
						if (gradientBlend != null) gradientBrush.Blend = gradientBlend;
						g.FillRectangle(gradientBrush, rect);
					}
					else {
						g.FillRectangle(rangeBrush, rect);
					}
				}
				finally {
					gradientBrush.Dispose();
				}
			}
		}

		/// <summary>
		/// Created inactive by the constructor; its Tag stores the mouse point from the last
		/// SetToolTip call, so the text is set again only when that point changes.
		/// </summary>
		private ToolTip m_toolTip = new ToolTip();

		/// <summary>
		/// Scales the track thickness by the factor across the track: vertical sliders use the
		/// width factor, horizontal ones the height factor, so 6 at 1.5 becomes 9. The field is
		/// written directly, so none of the TrackSize setter's invalidation flags are raised here.
		/// </summary>
		protected override void ScaleControl(SizeF sizeFactor, BoundsSpecified bsSpecified) {
			base.ScaleControl(sizeFactor, bsSpecified);

			if (this.m_orientation == Orientation.Vertical && (bsSpecified & BoundsSpecified.Width) == BoundsSpecified.Width)
				this.m_trackSize = (int)(this.m_trackSize * sizeFactor.Width);

			if (this.m_orientation == Orientation.Horizontal && (bsSpecified & BoundsSpecified.Height) == BoundsSpecified.Height)
				this.m_trackSize = (int)(this.m_trackSize * sizeFactor.Height);
		}

		private bool MouseIsDownOnTracker = false;
		/// <summary>
		/// Difference between the click point and the tracker's position on the track. It is
		/// subtracted while dragging so the tracker does not jump: a tracker at 100 clicked at 98
		/// gives −2, and moving the mouse to 110 moves it to 112.
		/// </summary>
		private Point m_mouseOnTrackerOffset;

		/// <summary>
		/// Runs for any mouse button, so a right-click also marks the tracker as Clicked. The
		/// context menu relies on that flag.
		/// </summary>
		private void HandleMouseDownOnTracker(Tracker tracker, MouseEventArgs e) {
			this.MouseIsDownOnTracker = true;
			this.m_mouseOnTrackerOffset = new Point(e.X - tracker.Bounds.X - tracker.HotSpot.X, e.Y - tracker.Bounds.Y - tracker.HotSpot.Y);

			// Capturing keeps mouse moves arriving while the drag leaves the control, and focusing
			// lets arrow keys act on the newly selected tracker.
			this.Capture = true;
			this.Focus();

			tracker.Clicked = true;

			SetSelectedTracker(tracker);
			this.Refresh();
		}

		/// <summary>
		/// At most one tracker is selected at a time. Passing null clears the selection but keeps
		/// m_lastSelectedTracker.
		/// </summary>
		private void SetSelectedTracker(Tracker tracker) {
			LeftTracker.Selected = RightTracker.Selected = ValueTracker.Selected = false;
			if (tracker != null) {
				tracker.Selected = true;
				this.m_lastSelectedTracker = tracker;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);

			if (!this.Enabled) return;

			var leftClick = e.Button == MouseButtons.Left;

			// Snapshot for OnMouseUp, taken before anything can move.
			m_lastRightValue = m_rightValue;
			m_lastLeftValue = m_leftValue;
			m_lastValue = m_value;

			// Hit tests run left, right, then value, so where trackers overlap the left one wins.
			if (m_leftTracker.Visible && m_leftTracker.Bounds.Contains(e.X, e.Y)) {
				this.HandleMouseDownOnTracker(LeftTracker, e);
			}
			else if (m_rightTracker.Visible && m_rightTracker.Bounds.Contains(e.X, e.Y)) {
				this.HandleMouseDownOnTracker(RightTracker, e);
			}
			else if (m_valueTracker.Visible && m_valueTracker.Bounds.Contains(e.X, e.Y)) {
				this.HandleMouseDownOnTracker(ValueTracker, e);
			} else if (leftClick && (m_leftTracker.Selected || m_rightTracker.Selected || m_valueTracker.Selected)) {
				SetSelectedTracker(null);
				this.m_mouseOnTrackerOffset = new Point(0,0);
				this.Refresh();
			}

			// A left click on empty space selects the value tracker and jumps it to the click,
			// raising ValueChanging now and ValueChanged at release. The drag flag stays false, so
			// later moves do not drag it. Range sliders have an invisible value tracker, so
			// nothing moves for them.
			if (leftClick && this.m_valueTracker.Visible
				&& !MouseIsDownOnTracker) {
				SetSelectedTracker(ValueTracker);
				this.changeValueByMouse(e.X, e.Y);
			}
		}

		/// <summary>
		/// Ends a drag, then compares against the mouse-down snapshot. RangeChanged says which ends
		/// moved, ValueChanged follows if the value moved, and Moved is raised on every release,
		/// even when nothing changed.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			if (this.Enabled) {
				if (MouseIsDownOnTracker) {
					MouseIsDownOnTracker = false;
					this.Capture = false;

					m_leftTracker.Clicked = false;
					m_rightTracker.Clicked = false;
					m_valueTracker.Clicked = false;
				}

				this.hideToolTip();
				this.Refresh();

				if (m_lastRightValue != m_rightValue && m_lastLeftValue != m_leftValue) {
					this.OnRangeChanged(new RangeEventArgs(true, true));
				}
				else if (m_lastRightValue != m_rightValue) {
					this.OnRangeChanged(new RangeEventArgs(false, true));
				}
				else if (m_lastLeftValue != m_leftValue) {
					this.OnRangeChanged(new RangeEventArgs(true, false));
				}

				if (m_lastValue != m_value) {
					this.OnValueChanged(EventArgs.Empty);
				}

				this.OnMoved(EventArgs.Empty);
			}

			base.OnMouseUp(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e) {
			base.OnMouseDoubleClick(e);
			// Opens the editor for the last selected tracker. ShowEditPopup returns early when no
			// tracker is currently selected.
			ShowEditPopup(null, m_lastSelectedTracker, -1);
		}

		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e) {
			// Arrow keys are marked as input keys so they reach OnKeyDown instead of moving focus
			// to another control.
			if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Down || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up) {
				e.IsInputKey = true;
			}
			base.OnPreviewKeyDown(e);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			if (this.Enabled) {
				int sign = 0;
				// Left and Down decrease while Right and Up increase, which matches vertical
				// sliders that have their maximum at the top.
				if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Down)
					sign = -1;
				else if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Up)
					sign = 1;

				if (sign != 0) {
					changeValueByDelta(sign * m_smallChange);
					e.Handled = true;
				}
			}

			base.OnKeyDown(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			if (this.Enabled) {
				// Only the sign of Delta counts, so each wheel event moves by exactly SmallChange,
				// however far the wheel turned.
				changeValueByDelta(Math.Sign(e.Delta) * m_smallChange);
				(e as HandledMouseEventArgs).Handled = true;
			}

			base.OnMouseWheel(e);
		}

		/// <summary>
		/// Steps every selected tracker through the public setters, so clamping, cascades and
		/// setter events apply. Each property's Changing and Changed events are raised only when
		/// its value actually moved: LeftValue at 0 with delta −1 stays 0 and raises nothing. Moved
		/// is raised for any non-zero delta.
		/// </summary>
		protected void changeValueByDelta(int delta) {

			if (delta != 0) {
				bool valueChanged = false;

				if (this.m_leftTracker.Selected) {
					int tempLeftValue = this.LeftValue;
					this.LeftValue += delta;

					if (this.LeftValue != tempLeftValue) {
						valueChanged = true;
						this.OnRangeChanging(new RangeEventArgs(true, false));
						this.OnRangeChanged(new RangeEventArgs(true, false));
					}
				}

				if (this.m_rightTracker.Selected) {
					int tempRightValue = this.RightValue;
					this.RightValue += delta;

					if (this.RightValue != tempRightValue) {
						this.OnRangeChanging(new RangeEventArgs(false, true));
						this.OnRangeChanged(new RangeEventArgs(false, true));
						valueChanged = true;
					}
				}

				if (this.m_valueTracker.Selected) {
					int tempValue = this.Value;
					this.Value += delta;

					if (this.Value != tempValue) {
						this.OnValueChanging(EventArgs.Empty);
						this.OnValueChanged(EventArgs.Empty);
						valueChanged = true;
					}
				}

				this.OnMoved(EventArgs.Empty);

				if (valueChanged)
					this.Refresh();
			}
		}

		/// <summary>
		/// Used for clicks and drags. The private setters raise no events, so only the Changing
		/// events fire here; the Changed events are decided on mouse release by comparing with the
		/// mouse-down snapshot.
		/// </summary>
		protected void changeValueByMouse(int x, int y) {
			bool valueChanged = false;

			if (this.m_leftTracker.Selected) {
				int tempLeftValue = this.LeftValue;
				// The coordinate along the slider axis is converted with posToValue, which clamps
				// positions beyond the track to the scale's ends.
				this.setLeftValue(this.m_orientation == Orientation.Horizontal ? this.posToValue(x) : this.posToValue(y));

				if (this.LeftValue != tempLeftValue) {
					valueChanged = true;
					this.OnRangeChanging(new RangeEventArgs(true, false));
				}
			}

			if (this.m_rightTracker.Selected) {
				int tempRightValue = this.RightValue;
				this.setRightValue(this.m_orientation == Orientation.Horizontal ? this.posToValue(x) : this.posToValue(y));

				if (this.RightValue != tempRightValue) {
					this.OnRangeChanging(new RangeEventArgs(false, true));
					valueChanged = true;
				}
			}

			if (this.m_valueTracker.Selected) {
				int tempValue = this.Value;
				this.setValue(this.m_orientation == Orientation.Horizontal ? this.posToValue(x) : this.posToValue(y));

				if (this.Value != tempValue) {
					this.OnValueChanging(EventArgs.Empty);
					valueChanged = true;
				}
			}

			if (valueChanged)
				this.Refresh();
		}

		/// <summary>
		/// Losing focus mid-drag releases capture and the Clicked flags.
		/// </summary>
		protected override void OnLeave(EventArgs e) {
			if (this.Enabled) {
				if (MouseIsDownOnTracker) {
					MouseIsDownOnTracker = false;
					this.Capture = false;

					m_leftTracker.Clicked = false;
					m_rightTracker.Clicked = false;
					m_valueTracker.Clicked = false;

					this.Refresh();
				}
			}

			base.OnLeave(e);
		}

		/// <summary>
		/// Updates hover flags and tooltips, and moves the dragged tracker.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			if (this.Enabled) {
				bool refresh = false;
				var ValueToLabelConversion = m_valueToLabelConverter != null ? m_valueToLabelConverter : DefaultValueToLabelConverter;

				// Hover is exclusive and uses the same left, right, value order as mouse down.
				if (m_leftTracker.Visible && m_leftTracker.Bounds.Contains(e.X, e.Y)) {
					m_leftTracker.Hovered = true;
					m_rightTracker.Hovered = false;
					m_valueTracker.Hovered = false;
					refresh = true;

					this.showToolTip(e.Location, ValueToLabelConversion.getAsString(this.LeftValue));
				}
				else if (m_rightTracker.Visible && m_rightTracker.Bounds.Contains(e.X, e.Y)) {
					m_leftTracker.Hovered = false;
					m_rightTracker.Hovered = true;
					m_valueTracker.Hovered = false;
					refresh = true;

					this.showToolTip(e.Location, ValueToLabelConversion.getAsString(this.RightValue));
				}
				else if (m_valueTracker.Visible && m_valueTracker.Bounds.Contains(e.X, e.Y)) {
					m_leftTracker.Hovered = false;
					m_rightTracker.Hovered = false;
					m_valueTracker.Hovered = true;
					refresh = true;

					this.showToolTip(e.Location, ValueToLabelConversion.getAsString(this.Value));
				}
				else if (m_leftTracker.Hovered || m_rightTracker.Hovered || m_valueTracker.Hovered) {
					m_leftTracker.Hovered = false;
					m_rightTracker.Hovered = false;
					m_valueTracker.Hovered = false;
					refresh = true;

					// During a drag the tooltip stays visible even though the pointer has left the
					// tracker.
					if (this.m_toolTip.Active && !this.MouseIsDownOnTracker) {
						this.hideToolTip();
					}
				}

				// Only a left-button drag that started on a tracker moves values; the stored
				// offset keeps the grab point fixed relative to the tracker.
				if (MouseIsDownOnTracker && e.Button == MouseButtons.Left) {
					this.changeValueByMouse(e.X - this.m_mouseOnTrackerOffset.X, e.Y - this.m_mouseOnTrackerOffset.Y);
				}

				// With mouse capture, coordinates can lie outside the client area; the tooltip is
				// hidden once they do.
				if (this.m_toolTip.Active) {
					Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
					if (!rect.Contains(e.X, e.Y)) {
						this.hideToolTip();
					}
				}

				if (refresh)
					this.Refresh();
			}

			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e) {
			this.hideToolTip();
			base.OnMouseLeave(e);
		}

		protected virtual void showToolTip(object tag, string text) {
			if (!this.m_showCurrentValueToolTip)
				return;

			this.m_toolTip.Active = true;
			// Tag holds the last point shown, so moving the pointer resets the tooltip text.
			if (m_toolTip.Tag == null || !m_toolTip.Tag.Equals(tag)) {
				m_toolTip.Tag = tag;
				m_toolTip.SetToolTip(this, text);
			}
		}

		protected virtual void hideToolTip() {
			this.m_toolTip.Tag = null;
			this.m_toolTip.Active = false;
		}

		/// <summary>
		/// False until OnLoad; until then the value setters store raw numbers without clamping,
		/// cascading or positioning.
		/// </summary>
		bool IsLoad = false;
		protected override void OnLoad(EventArgs e) {
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			// Selectable lets the control take focus, which arrow keys, typed digits and the wheel
			// depend on.
			this.SetStyle(ControlStyles.Selectable, true);

			base.OnLoad(e);
			this.IsLoad = true;
			// Re-assigning each property through its setter, bounds first, applies the clamping
			// skipped before load. Self-assignment leaves changed false, so no events are raised.
			this.Maximum = this.Maximum;
			this.Minimum = this.Minimum;
			this.LeftValue = this.LeftValue;
			this.RightValue = this.RightValue;
			this.Value = this.Value;
		}

		protected override void OnEnabledChanged(EventArgs e) {
			// Trackers carry their own Enabled flag so draw can choose the disabled image.
			m_leftTracker.Enabled = this.Enabled;
			m_rightTracker.Enabled = this.Enabled;
			m_valueTracker.Enabled = this.Enabled;
			base.OnEnabledChanged(e);
		}

		protected override void OnLostFocus(EventArgs e) {
			// Focus loss deselects every tracker, so keys stop acting on them;
			// m_lastSelectedTracker is kept.
			SetSelectedTracker(null);
			this.Refresh();
			base.OnLostFocus(e);
		}

		protected override void OnSizeChanged(EventArgs e) {
			// Layout and positions are only flagged; the next paint recomputes them through
			// PreparePainting.
			m_sizesInvalidated = true;
			m_positionsInvalidated = true;
			this.Invalidate();
			base.OnSizeChanged(e);
		}

		public override Size GetPreferredSize(Size proposedSize) {
			// Never smaller than the proposed size: proposed 50×20 with 4-pixel padding all round
			// returns 108×38.
			return new Size(Math.Max(proposedSize.Width, 100 + this.Padding.Horizontal), Math.Max(proposedSize.Height, 30 + this.Padding.Vertical));
		}

		protected virtual void OnRangeChanged(RangeEventArgs e) {
			if (RangeChanged != null)
				RangeChanged(this, e);
		}

		protected virtual void OnRangeChanging(RangeEventArgs e) {
			if (RangeChanging != null)
				RangeChanging(this, e);
		}

		protected virtual void OnValueChanged(EventArgs e) {
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		protected virtual void OnValueChanging(EventArgs e) {
			if (ValueChanging != null)
				ValueChanging(this, e);
		}

		protected virtual void OnMoved(EventArgs e) {
			if (Moved != null)
				Moved(this, e);
		}

		/// <summary>
		/// Converts the three values to pixels; PreparePainting runs this after initializeSizes,
		/// whose offsets and length it needs.
		/// </summary>
		private void updatePositions() {
			m_rightPosition = valueToPos(m_rightValue);
			m_leftPosition = valueToPos(m_leftValue);
			m_valuePosition = valueToPos(m_value);
		}

		private void HandleContextMenuOpening(object sender, CancelEventArgs args) {
			// Old items are disposed over a snapshot taken with ToArray before the collection is
			// cleared.
			foreach (ToolStripItem item in this.ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray()) {
				item.Dispose();
			}
			this.ContextMenuStrip.Items.Clear();

			// Edit items appear only while the last selected tracker is still Clicked, as after a
			// right-click on it; otherwise FillContextMenu gets null.
			if (m_lastSelectedTracker == null || !m_lastSelectedTracker.Clicked)
				FillContextMenu(this.ContextMenuStrip, null);
			else
				FillContextMenu(this.ContextMenuStrip, m_lastSelectedTracker);

			// An empty menu cancels the opening, so no blank menu appears.
			args.Cancel = this.ContextMenuStrip.Items.Count == 0;
		}

		/// <summary>
		/// Opens an EnterValueControl in a popup over the tracker, prefilled with text. A negative
		/// cursorPosition selects the whole text; any other value places the caret after the first
		/// character, as used for a typed digit. Nothing happens without a tracker or while editing
		/// is disabled.
		/// </summary>
		private void ShowEditPopup(string text, Tracker tracker, int cursorPosition) {
			if (tracker == null || !this.IsEditEnabled)
				return;

			if (string.IsNullOrEmpty(text)) {
				// Without a reverse converter the editor shows the plain integer, because that is
				// what int.TryParse can read back.
				bool hasLabelConverter = this.ValueToLabelConversion is LabelToValueConverter;
				// The prefill comes from whichever tracker is currently selected, checked as
				// value, right, then left. It returns when none is selected, which is why
				// double-click needs a prior selection.
				if (ValueTracker.Selected)
					text = hasLabelConverter ? this.ValueToLabelConversion.getAsString(this.Value) : this.Value.ToString();
				else if (RightTracker.Selected)
					text = hasLabelConverter ? this.ValueToLabelConversion.getAsString(this.RightValue) : this.RightValue.ToString();
				else if (LeftTracker.Selected)
					text = hasLabelConverter ? this.ValueToLabelConversion.getAsString(this.LeftValue) : this.LeftValue.ToString();
				else
					return;
			}

			this.EditingValue = true;
			m_editControl = new EnterValueControl() { Target = tracker };
			Popup popup = new Popup(m_editControl);
			m_editControl.ParentPopup = popup;
			m_editControl.PerformAutoScale();
			// The popup grows by its own margin and the editor's padding around the editor's
			// scaled size.
			popup.Size = new Size(m_editControl.Size.Width + popup.Margin.Horizontal + m_editControl.Padding.Horizontal,
				m_editControl.Size.Height + popup.Margin.Vertical + m_editControl.Padding.Vertical);
			popup.Closed += HandlePopupClosed;
			popup.Show(this, tracker.Bounds);

			m_editControl.TextBox.Text = text;
			if (cursorPosition < 0) {
				m_editControl.TextBox.SelectAll();
			}
			else {
				m_editControl.TextBox.SelectionStart = 1;
				m_editControl.TextBox.SelectionLength = 0;
			}
			m_editControl.TextBox.Focus();
		}

		/// <summary>
		/// Parses the text and checks it against the tracker's allowed interval. Left must stay
		/// below RightValue ([Minimum, RightValue − 1]), right must stay above LeftValue, and the
		/// value must lie within the range. Any value off the scale reports [Minimum, Maximum]
		/// instead. A rejected entry shows a message and changes nothing. Text int.TryParse cannot
		/// read is ignored silently; exceptions from getAsInt reach HandlePopupClosed's catch.
		/// </summary>
		protected virtual void AssignUserInput(string stringValue, Tracker tracker) {
			int value;
			if (this.ValueToLabelConversion is LabelToValueConverter) {
				value = ((LabelToValueConverter)this.ValueToLabelConversion).getAsInt(stringValue);
			}
			else if (!int.TryParse(stringValue, out value)) {
				return;
			}

			Tuple<int, int> allowedRange = null;
			// Example: range 3 to 7, entering 7 for the left tracker fails and reports [0, 6] on a
			// 0 to 10 scale.
			if (tracker == LeftTracker && value >= this.RightValue) {
				allowedRange = Tuple.Create(this.Minimum, this.RightValue - 1);
			}
			else if (tracker == RightTracker && value <= this.LeftValue) {
				allowedRange = Tuple.Create(this.LeftValue + 1, this.Maximum);
			}
			else if (tracker == ValueTracker) {
				if (value < this.LeftValue || value > this.RightValue)
					allowedRange = Tuple.Create(this.LeftValue, this.RightValue);
			}

			// Checked last, so for an off-scale value the whole scale replaces any narrower
			// interval in the message.
			if (value > this.Maximum || value < this.Minimum) {
				allowedRange = Tuple.Create(this.Minimum, this.Maximum);
			}

			if (allowedRange != null) {
				bool hasConverter = this.ValueToLabelConversion != null;
				string lower = hasConverter ? this.ValueToLabelConversion.getAsString(allowedRange.Item1) : allowedRange.Item1.ToString();
				string upper = hasConverter ? this.ValueToLabelConversion.getAsString(allowedRange.Item2) : allowedRange.Item2.ToString();

				if (lower.CompareTo(upper) < 0)
					System.Windows.Forms.MessageBox.Show("The entered value must be inside [" + lower + ", " + upper + "].", "Invalid Input");
				else
					System.Windows.Forms.MessageBox.Show("The entered value must be inside [" + upper + ", " + lower + "].", "Invalid Input");
				return;
			}

			// Applied through the public setters, so clamping and cascades run as for code
			// assignments.
			if (tracker == ValueTracker) {
				this.Value = value;
			}
			else if (tracker == LeftTracker) {
				this.LeftValue = value;
				this.OnRangeChanged(new RangeEventArgs(true, false));
			}
			else if (tracker == RightTracker) {
				this.RightValue = value;
				this.OnRangeChanged(new RangeEventArgs(false, true));
			}
		}

		/// <summary>
		/// Applies the edit only when the editor closed with OK, then restores the control's state
		/// whatever happened.
		/// </summary>
		private void HandlePopupClosed(object sender, ToolStripDropDownClosedEventArgs e) {
			try {
				(sender as Popup).Closed -= HandlePopupClosed;

				if (m_editControl.DialogResult != DialogResult.OK)
					return;

				// Any exception from conversion or assignment is reported as an invalid number
				// instead of escaping the event.
				this.AssignUserInput(m_editControl.TextBox.Text, m_editControl.Target);
			}
			catch (Exception) {
				System.Windows.Forms.MessageBox.Show("The value you entered is not a valid number.", "Error");
			}
			finally {
				// Re-selects the edited tracker, whose selection OnLostFocus cleared when focus
				// moved into the popup, then returns focus so keys work again.
				SetSelectedTracker(m_editControl.Target);
				m_editControl = null;
				this.EditingValue = false;
				this.Focus();
				this.Refresh();
			}
		}

		/// <summary>
		/// Subclasses can override this to add items. The base version adds one Edit item, and only
		/// for a source tracker with editing enabled.
		/// </summary>
		protected virtual void FillContextMenu(ContextMenuStrip contextMenuStrip, Tracker source) {
			if (source == null || !this.IsEditEnabled)
				return;

			contextMenuStrip.Items.Add("Edit value...", null, (sender, args) => {
				// The handler reads m_lastSelectedTracker when the item is clicked, not when the
				// menu was built.
				ShowEditPopup(null, m_lastSelectedTracker, -1);
			});
		}

		protected override void OnKeyPress(KeyPressEventArgs e) {
			base.OnKeyPress(e);

			if (e.Handled)
				return;

			// A digit or minus sign starts the editor with that character as its text and the
			// caret after it, so typing continues the number. Handlers of the base KeyPress event
			// can suppress this by setting Handled.
			if ((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar == '-') {
				ShowEditPopup(e.KeyChar.ToString(), m_lastSelectedTracker, 1);
			}
		}

		/// <summary>
		/// Maps a value to a pixel coordinate along the track, clamped to the track's ends;
		/// vertical sliders count from the bottom, so the maximum is at the top.
		/// </summary>
		protected int valueToPos(int value) {
			int minPos = this.m_orientation == Orientation.Horizontal ? m_trackOffsetX : m_trackOffsetY;
			int retRel = 0;
			// Linear example: scale 0 to 10, track 182 from 9, value 5 gives 91 and returns 100.
			// Logarithmic example with Minimum ≥ 0: scale 0 to 999, track 180, value 9 gives log
			// 10 / log 1000 × 180 = 60.
			if (m_minimum >= 0 || this.m_scaleType == SliderScale.Linear) {
				retRel = this.m_scaleType == SliderScale.Linear ?
					(int)Math.Round(m_trackLength * (((double)value - (double)m_minimum) / ((double)m_maximum - (double)m_minimum))) :
					(int)Math.Round(m_trackLength * (Math.Log(value + 1) - Math.Log(m_minimum + 1)) / (Math.Log(m_maximum + 1) - Math.Log(m_minimum + 1)));
			}
			else {
				// Logarithmic with a negative minimum: the value is first placed on 0 to 99, then
				// log(h + 1) / log 100 is applied. Example: −50 to 50, value 0 gives h 49.5 and
				// about 0.85 of the track.
				double difference = (double)m_maximum - (double)m_minimum;
				double hundredPos = (double)value - (double)m_minimum;
				hundredPos = (99.0 * hundredPos) / difference;
				retRel = (int)Math.Round(m_trackLength * (Math.Log(hundredPos + 1) - Math.Log(1)) / (Math.Log(100) - Math.Log(1)));
			}

			if (retRel < 0)
				retRel = 0;

			if (retRel > m_trackLength)
				retRel = m_trackLength;

			// Vertical sliders subtract from the length: a relative 0 lands at the bottom, the
			// track's far end.
			return minPos + (this.m_orientation == Orientation.Horizontal ? retRel : m_trackLength - retRel);
		}

		/// <summary>
		/// Inverse of valueToPos. The pixel is turned into a fraction of the track clamped to 0 to
		/// 1, inverted for vertical sliders, then mapped back through the same scale.
		/// </summary>
		protected int posToValue(int pos) {
			int minPos = this.m_orientation == Orientation.Horizontal ? this.m_trackOffsetX : this.m_trackOffsetY;
			double posRel = Math.Min(Math.Max((double)(this.m_orientation == Orientation.Horizontal ? (pos - minPos) : (m_trackLength - (pos - minPos))) / (double)m_trackLength, 0), 1);
			// Linear example: pixel 100 on a track from 9 of length 182 gives 91 / 182 = 0.5, so 0
			// + round(10 × 0.5) = 5 on a 0 to 10 scale. The logarithmic branch rounds exp of the
			// interpolated log, minus 1.
			if (m_minimum >= 0 || this.m_scaleType == SliderScale.Linear) {
				return this.m_scaleType == SliderScale.Logarithmic ?
					(int)Math.Round(Math.Exp(Math.Log(this.m_minimum + 1) + (Math.Log(this.m_maximum + 1) - Math.Log(this.m_minimum + 1)) * posRel) - 1) :
					(int)(this.m_minimum + Math.Round((this.m_maximum - this.m_minimum) * posRel));
			}
			else {
				// Reverses the 0 to 99 stretch: at fraction 1, exp(log 100) − 1 = 99 maps back to
				// Maximum. The cast truncates toward zero instead of rounding.
				double difference = (double)m_maximum - (double)m_minimum;
				return (int)(((Math.Exp(posRel * Math.Log(100)) - 1) * difference) / 99.0 + m_minimum);
			}
		}
	}
}
