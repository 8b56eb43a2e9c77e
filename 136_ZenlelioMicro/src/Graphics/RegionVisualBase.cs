/*
 * Keeps the settings for drawing shape regions (bitmap size, visual rectangle, viewport, shapes
 * and hilites) in a RegionRenderData and turns them into an image drawn into this DrawingVisual.
 * Each setter and getter hands its value to or from that render data. RenderRegions calls
 * RenderBitmap, which asks the subclass's InternalRender for a new image only when a redraw is
 * needed and caches the result. That image is then drawn at VisualRect. An optional trace path
 * collects timings in a RenderingPerformanceInfo and writes them as text over the image, and hit
 * testing is left to the subclass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Imaging;
using HiliteInformation2 = Zenlelio.Micro.Graphics.Interfaces.HiliteInformation2;

namespace Zenlelio.Micro.Graphics;

internal abstract class RegionVisualBase : DrawingVisual {
	/// <summary>
	/// Holds diagnostic values keyed by the constants below; InternalRender may fill them, and the
	/// pixelsPerDip overload of RenderRegions prints whichever keys are present.
	/// </summary>
	public class RenderingPerformanceInfo {
		public const Int32 TotalTime = 1;
		public const Int32 CrackRegionsTime = 2;
		public const Int32 BitmapSize = 3;
		public const Int32 Cracks2PolygonTime = 4;
		public const Int32 PointsBufferSize = 5;
		public const Int32 CracksRenderTime = 6;

		public RenderingPerformanceInfo() {
			InfoDictionary = new Dictionary<Int32, Object>();
		}

		public Dictionary<Int32, Object> InfoDictionary { get; set; }
	}

	private RegionRenderData regionRenderData;
	private Double dpiX;
	private Double dpiY;

	private ImageSource bitmap;

	/// <summary>
	/// Returns the image in bitmapSource; RenderBitmap keeps it as the cached bitmap and then marks
	/// the render data unmodified. info may be null when tracing is off.
	/// </summary>
	protected abstract void InternalRender(RegionRenderData renderData, RenderingPerformanceInfo info, out ImageSource bitmapSource, out Boolean bitmapSourceNewlyCreated);
	protected abstract void HitTestRegionsCore(Point pt, ShapeType[] shapeTypesToConsider, Func<IShapes, IShape, Boolean> hitDelegate);

	protected RegionVisualBase(double dpiX, double dpiY) {
		this.dpiX = dpiX;
		this.dpiY = dpiY;
	}

	public double DpiY {
		get => this.dpiY;
		set => this.dpiY = value;
	}

	public double DpiX {
		get => this.dpiX;
		set => this.dpiX = value;
	}

	public void SetBitmapSize(UInt32 width, UInt32 height) {
		this.regionRenderData.SetBitmapSize(width, height);
	}
	public void GetBitmapSize(out UInt32 width, out UInt32 height) {
		width = this.regionRenderData.BitmapWidth;
		height = this.regionRenderData.BitmapHeight;
	}
	public void SetVisualRect(Rect rect) {
		this.regionRenderData.VisualRect = rect;
	}
	public void GetVisualRect(out Rect rect) {
		rect = this.regionRenderData.VisualRect;
	}
	public void SetViewport(Rect rect) {
		this.regionRenderData.ViewPort = rect;
	}
	public void GetViewPort(out Rect rect) {
		rect = this.regionRenderData.ViewPort;
	}
	public void SetShapesCollection(IShapesData shapes) {
		this.regionRenderData.Shapes = shapes;
	}
	public void GetShapesCollection(out IShapesData shapes) {
		shapes = this.regionRenderData.Shapes;
	}
	public void ForceRedraw() {
		this.regionRenderData.MarkForRedraw();
	}
	public void AddHilite(ShapeIdentifier hiliteShapeId, HiLiteMode hiliteMode, Object arguments) {
		this.regionRenderData.AddHiliteInformation(hiliteShapeId, new HiliteInformation2(hiliteMode, arguments));
	}

	/// <summary>
	/// Returns null when no hilite information is stored for the identifier.
	/// </summary>
	public Tuple<HiLiteMode, Object> GetHilite(ShapeIdentifier hiliteShapeId) {
		var info = this.regionRenderData.GetSingleHiliteInformation(hiliteShapeId);
		return info == null ? null : new Tuple<HiLiteMode, Object>(info.HiliteMode, info.Arguments);
	}

	public Boolean RemoveHilite(ShapeIdentifier hiliteShapeId) {
		return this.regionRenderData.RemoveSingleHiliteInformation(hiliteShapeId);
	}
	public void ClearHilite() {
		this.regionRenderData.ClearSimpleHilites();
	}
	public void Render() {
		Render((RenderingPerformanceInfo) null);
	}

	public void Render(RenderingPerformanceInfo info) {
		// RenderOpen replaces the visual's previous content, and Close commits the new drawing.
		var dc = RenderOpen();
		RenderRegions(dc, info);
		dc.Close();
	}

	public void RenderRegions(DrawingContext drawingContext, double pixelsPerDip) {
		RenderingPerformanceInfo info = null;

		// Timings are collected only when this trace setting is on; otherwise info stays null all
		// the way into InternalRender.
		bool measureTime = TraceSettings.GraphicElementRendering;
		if(measureTime) {
			info = new RenderingPerformanceInfo();
		}
		this.RenderRegions(drawingContext, info);

		if(measureTime) {
			var stringBuilder = new System.Text.StringBuilder();
			// Bitmap pixels per viewport unit. For example, a bitmap 1000 wide over a viewport 500
			// wide gives a scale of 2, so the offset and font size below become 5 viewport units,
			// which is 10 bitmap pixels.
			var scale = this.regionRenderData.BitmapWidth / this.regionRenderData.ViewPort.Width;
			var loc = this.regionRenderData.ViewPort.Location;
			loc.Offset(10/scale, 10/scale);
			Object value;
			if(info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.BitmapSize, out value)) {
				stringBuilder.AppendFormat("bitmap size: {0}\r\n", value);
			}
			if (info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.TotalTime, out value)) {
				stringBuilder.AppendFormat("Total time: {0}\r\n", value);
			}
			if(info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.CrackRegionsTime, out value)) {
				stringBuilder.AppendFormat("Time for CrackRegions: {0}\r\n", value);
			}
			if(info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.Cracks2PolygonTime, out value)) {
				stringBuilder.AppendFormat("Time for Cracks2Polygon: {0}\r\n", value);
			}
			if(info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.CracksRenderTime, out value)) {
				stringBuilder.AppendFormat("Time for rendering cracks: {0}\r\n", value);
			}
			if (info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.PointsBufferSize, out value)) {
				// The value must be a boxed Int32 for this cast. The "n" format adds group
				// separators, and this last line has no trailing newline.
				stringBuilder.AppendFormat("Points buffer-size: {0:n}", (Int32)value);
			}
			var formattedText = new FormattedText(
				stringBuilder.ToString(),
				CultureInfo.CurrentCulture,
				FlowDirection.LeftToRight,
				new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
				10.0/scale,
				Brushes.Black,
				pixelsPerDip);
			drawingContext.DrawText(formattedText, loc);
		}
	}

	/// <summary>
	/// Throws InvalidOperationException through RenderBitmap when the render data is not valid;
	/// otherwise draws the cached or newly rendered bitmap.
	/// </summary>
	public void RenderRegions(DrawingContext drawingContext, RenderingPerformanceInfo info) {
		this.RenderBitmap(info);
		drawingContext.DrawImage(this.bitmap, this.regionRenderData.VisualRect);
	}

	public void RegionsHitTest(Point pt, ShapeType[] shapeTypesToConsider, Func<IShapes, IShape, Boolean> hitDelegate) {
		HitTestRegionsCore(pt, shapeTypesToConsider, hitDelegate);
	}

	/// <summary>
	/// Eight 2-bit codes are packed into each UInt16, lowest bits first. For no = 10 this reads
	/// word 1, shifts right by 4 and masks with 3.
	/// </summary>
	protected static CrackCode GetCrackNoFromPackedCrack(Int32 no, UInt16[] packedCracks) {
		UInt16 crackPair = (UInt16)((packedCracks[no / 8] >> ((no % 8) * 2)) & 3);
		return (CrackCode)(Byte)crackPair;
	}

	/// <summary>
	/// Two bytes per UInt16, with the even index in the low byte. For no = 5 this reads word 2
	/// shifted right by 8.
	/// </summary>
	protected static Byte GetCrackByteFromPackedCrack(Int32 no, UInt16[] packedCracks) {
		var value = (Byte)(packedCracks[no / 2] >> ((no & 1) * 8));

		return value;
	}

	private void RenderBitmap(RenderingPerformanceInfo info) {
		if(!this.regionRenderData.IsValid()) {
			throw new InvalidOperationException();
		}
		// If nothing changed, the cached image is reused when it has no dispatcher or belongs to
		// the calling thread. A bitmap owned by another thread's dispatcher is rendered again even
		// if unchanged.
		if(!this.regionRenderData.IsChanged()) {
			if(this.bitmap?.Dispatcher == null || this.bitmap.Dispatcher.CheckAccess()) {
				// No change: nothing to do
				return;
			}
		}

		ImageSource bitmapSource;
		Boolean bitmapSourceNewlyCreated;
		InternalRender(this.regionRenderData, info, out bitmapSource, out bitmapSourceNewlyCreated);

		// assign strong reference
		this.bitmap = bitmapSource;
		// Marked only after the new image is stored, so the next call skips rendering unless the
		// data reports a change.
		this.regionRenderData.SetAllUnmodified();
	}
}
