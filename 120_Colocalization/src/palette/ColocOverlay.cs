/*
 * Draws a colocalization mask over a 2D stack viewer. The bitmap is rebuilt from two channels of
 * the source region whenever the selection, the source region, the Y channel, the colour or the
 * visibility changes. SwitchToViewerContext must run first: it detaches any old figure, stores the
 * stack view model and adds a fresh ColocOverlayFigure to the viewer's feedback layer.
 * UpdateOverlay then asks CalcOverlay for a bitmap sized to the current view bounds, hands it to
 * the figure and disposes the bitmap it replaced.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using calnera.ImageAbstraction;

using calnera.browser;
using calnera.browser.drawing;

using static calnera.BrowserUI;

using Colocalization.data;
using Colocalization.filter;

#nullable enable

namespace Colocalization.palette
{
	internal class ColocOverlay
	{
		private ColocOverlayFigure? m_overlayFigure;
		private StackViewModel? m_stackViewModel;
		private ColocalizationInfo m_info;
		private Color m_overlayColor;
		private bool m_visible;
		/// <summary>
		/// The bitmap currently shown by the figure, kept so it can be disposed once a newer one
		/// replaces it.
		/// </summary>
		private Bitmap? m_overlayBitmap;

		public ColocOverlay(ColocalizationInfo info)
		{
			m_overlayColor = Color.FromArgb(128, 255, 0, 0); // Red
			m_visible = true;

			m_info = info;

			m_info.SelectionChanged += HandleSelectionChanged;
			m_info.PropertyChanged += HandlePropertyChanged;

			// No figure exists yet, so this UpdateOverlay call returns at once and only the stored
			// colour changes; the overlay starts out white.
			OverlayColor = Color.White;
		}

		public Color OverlayColor
		{
			get => m_overlayColor;
			set
			{
				if (m_overlayColor != value)
				{
					m_overlayColor = value;
					UpdateOverlay();
				}
			}
		}

		public bool Visible
		{
			get => m_visible;
			set
			{
				if (m_visible != value)
				{
					m_visible = value;
					UpdateOverlay();
				}
			}
		}

		public void SwitchToViewerContext(ViewerContext? newViewerContext)
		{
			// Remove existing overlay figure
			if (m_overlayFigure is not null && m_overlayFigure.Layer is not null)
			{
				calnera.browser.drawing.Layer parent = m_overlayFigure.Layer;
				parent.remove(m_overlayFigure);
				parent.update();
			}

			m_overlayFigure = null;
			// Cleared before any check, so each early return below leaves the overlay detached and
			// UpdateOverlay a no-op.
			m_stackViewModel = null;

			if (newViewerContext is null)
			{
				return;
			}

			m_stackViewModel = newViewerContext.getStackViewModel();
			if (m_stackViewModel is null)
			{
				return;
			}

			// Viewers of any other factory keep m_stackViewModel but get no figure, so no overlay
			// is computed for them.
			if (newViewerContext.getViewerFactoryId() != "stackviewmodule.viewer.2D")
			{
				return;
			}

			// Get LayeredPane:

			calnera.browser.drawing.LayeredPane? layeredPane = calnera.BrowserUI.ViewerManager.getLayeredPane(newViewerContext);
			if (layeredPane is null)
			{
				return;
			}

			// Get FeedbackLayer from LayeredPane:

			calnera.browser.drawing.Layer? feedbackLayer = layeredPane.getFeedbackLayer();
			if (feedbackLayer is null)
			{
				return;
			}

			// Create new overlay figure and add to feedbackLayer:

			m_overlayFigure = new ColocOverlayFigure();
			feedbackLayer.add(m_overlayFigure);

			UpdateOverlay();
		}

		public void UpdateOverlay()
		{
			if (m_overlayFigure is null)
			{
				return;
			}

			Bitmap? previousBitmap = m_overlayBitmap;
			if (m_visible)
			{
				Bitmap? bitmap = CalcOverlay();
				m_overlayBitmap = bitmap;
				m_overlayFigure.OverlayImage = bitmap;
			}
			else
			{
				m_overlayBitmap = null;
				m_overlayFigure.OverlayImage = null;
			}
			// The old bitmap is disposed only after the figure points at the new bitmap or at
			// null, so the figure never holds a disposed image.
			previousBitmap?.Dispose();
			m_overlayFigure.update();
		}

		private void HandleSelectionChanged(object? sender, EventArgs e)
		{
			UpdateOverlay();
		}

		private void HandlePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				// Only these two property names trigger a recompute; all other property changes
				// are ignored.
				case nameof(Colocalization.data.ColocalizationInfo.SourceRegion):
				case nameof(Colocalization.data.SourceRegion.ChannelY):
					UpdateOverlay();
					break;
			}
		}

		/// <summary>
		/// Returns null when there is nothing to draw or a read fails. The null-forgiving uses of
		/// m_stackViewModel hold because UpdateOverlay calls this only when a figure exists, and
		/// SwitchToViewerContext creates a figure only after it has stored a non-null view model.
		/// </summary>
		private Bitmap? CalcOverlay()
		{
			ColocSelection selection = m_info.Selection;
			if (selection.IsEmpty)
			{
				return null;
			}

			Rectangle viewBounds = m_stackViewModel!.getViewBounds();
			Rectangle viewBoundsMax = m_stackViewModel!.getViewBoundsMax();
			if (viewBounds.Width < 1 || viewBounds.Height < 1)
			{
				// A degenerate view yields a 1×1 placeholder instead of null.
				return new Bitmap(1, 1, PixelFormat.Format32bppArgb);
			}

			// Size in bytes = Width * Height * 4
			double sizeInBytes = 4.0 * viewBounds.Width * viewBounds.Height;
			// The size is computed in double so the product cannot overflow int. For example,
			// 30000×20000 pixels gives 2.4e9 bytes, which is above int.MaxValue (2147483647), so
			// no overlay is produced.
			if (sizeInBytes > int.MaxValue)
			{
				// Since we cannot create an Bitmap with bilions of pixels !
				return null;
			}

			int plane = (int)m_stackViewModel!.getPlane();
			int timepoint = (int)m_stackViewModel!.getTick();

			if (viewBounds.Width == 0 || viewBounds.Height == 0)
			{
				return null;
			}

			ChannelInfo channelInfo1 = new ChannelData(m_info.SourceRegion, m_info.SourceRegion.ChannelX, plane, timepoint);
			ChannelInfo channelInfo2 = new ChannelData(m_info.SourceRegion, m_info.SourceRegion.ChannelY, plane, timepoint);
			// Both buffers start empty and are passed to ReadScaled together with both view
			// rectangles; a false result from either read means no overlay.
			ManagedImageBuffer data1 = new ManagedImageBuffer(default(PixelType), 0, 0, 0, 0);
			ManagedImageBuffer data2 = new ManagedImageBuffer(default(PixelType), 0, 0, 0, 0);

			if (!ChannelDataReader.ReadScaled(channelInfo1, data1, viewBoundsMax, viewBounds))
			{
				return null;
			}
			if (!ChannelDataReader.ReadScaled(channelInfo2, data2, viewBoundsMax, viewBounds))
			{
				return null;
			}

			// One packed ARGB int per view pixel, in the layout that CreateBitmap expects.
			int countRequired = viewBounds.Width * viewBounds.Height;
			int[] intArgbValues = new int[countRequired];

			var arr1 = data1.Data as byte[];
			var arr2 = data2.Data as byte[];

			// The colour travels as a packed ARGB int; for example, opaque white becomes -1
			// (0xFFFFFFFF).
			int overlayColorArgb = m_overlayColor.ToArgb();

			CalculateOverlay.Binary(arr1, arr2, intArgbValues, countRequired, selection, overlayColorArgb, 0);

			// A failure while building the bitmap is logged and turned into null, so the figure is
			// cleared instead of the exception reaching the event handlers.
			try
			{
				Bitmap resultBitmap = CreateBitmap(intArgbValues, viewBounds.Width, viewBounds.Height);
				return resultBitmap;
			}
			catch (Exception ex)
			{
				const string cMsgErrorCreatingOverlayBitmap = "Creating overlay image failed";
				var log = Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(ColocOverlay));
				Microsoft.Extensions.Logging.Log4NetCompatibility.Error(log, cMsgErrorCreatingOverlayBitmap, ex);
				return null;
			}
		}

		/// <summary>
		/// Falls back to a 1×1 bitmap when the dimensions are not positive or the array length is
		/// not width × height.
		/// </summary>
		private static Bitmap CreateBitmap(int[] intArgbValues, int width, int height)
		{
			if (width < 1 || height < 1 || intArgbValues is null || intArgbValues.Length != width * height)
			{
				return new Bitmap(1, 1, PixelFormat.Format32bppArgb);
			}

			return ArgbColor.ToBitmap(intArgbValues, width, height);
		}
	}
}
