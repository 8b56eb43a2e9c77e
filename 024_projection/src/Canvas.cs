/*
 * ProgressFigure draws a progress bar with a percentage label, and Canvas is a double-buffered
 * control that shows a cached image centred in its client area with a feedback layer on top. The
 * layer holds the single ProgressFigure, so the bar is painted over the image on every paint. When
 * a ProjectionStorage is attached, each of its ProgressChanged events marks the image buffer
 * stale, can copy the percentage into the figure, and requests a refresh through RunUI. OnPaint
 * calls readRegion only while the stale flag is set, then centres whatever m_imageBuffer holds and
 * records where it went in ScaledBounds.
 */
using calnera.browser.drawing;
using static calnera.BrowserUI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace projection;

public class ProgressFigure : Figure
{
	private string m_progressText;

	private int m_percentComplete;

	public ProgressFigure()
	{
		Color color = Color.White;
		ForegroundColor = color;
		color = Color.Black;
		BackgroundColor = color;
		m_progressText = "Calculation: ";
		// Starting at 100 keeps the bar hidden, because paintFigure draws only for values 0 to 99.
		m_percentComplete = 100;
	}

	public virtual string ProgressText
	{
		get
		{
			return m_progressText;
		}
		set
		{
			m_progressText = value;
		}
	}

	public virtual int PercentComplete
	{
		get
		{
			return m_percentComplete;
		}
		set
		{
			if (m_percentComplete != value)
			{
				m_percentComplete = value;
			}
		}
	}

	public Rectangle Bounds
	{
		set
		{
			setBounds(value);
		}
	}

	protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
	{
		// Values of 100 or more and negative values draw nothing, so 100 doubles as "finished,
		// hide the bar".
		if (m_percentComplete >= 0 && m_percentComplete < 100)
		{
			float fraction = (float)m_percentComplete / 100f;
			Rectangle bounds = base.Bounds;
			// The bar takes 80% of the figure width, capped at 600 pixels; for a width of 1000 it
			// is min(800, 600) = 600, centred with an offset of (1000 - 600) / 2 = 200.
			bounds.Width = Math.Min((int)(bounds.Width * 0.8), 600);
			Rectangle bounds2 = base.Bounds;
			int num = (bounds2.Width - bounds.Width) / 2;
			bounds.X += num;
			int num2 = bounds.Y - 60;
			// This puts the top of the bar 60 pixels above the bottom edge of the figure bounds.
			bounds.Y = bounds.Height + num2;
			bounds.Height = 28;
			int width = bounds.Width;
			// The filled part is scaled by the fraction and clamped to 0..width; at 40% of a
			// 600-pixel bar it is 240 pixels.
			width = Math.Min((int)((double)(float)width * (double)fraction), width);
			width = Math.Max(0, width);
			SolidBrush solidBrush = new SolidBrush(Color.FromArgb(-16171776));
			graphics.FillRectangle(solidBrush, bounds.X, bounds.Y + 1, bounds.Width, bounds.Height - 1);
			solidBrush.Dispose();
			SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(-15027200));
			graphics.FillRectangle(solidBrush2, bounds.X, bounds.Y + 1, width, bounds.Height - 1);
			solidBrush2.Dispose();
			string text = ((!string.IsNullOrEmpty(m_progressText)) ? (m_progressText + ": " + m_percentComplete.ToString() + " %") : (m_percentComplete.ToString() + " %"));
			Color foregroundColor = ForegroundColor;
			TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, bounds, foregroundColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}
public partial class Canvas : Control
{
	private bool m_useStorageProgress;

	private Rectangle m_scaledBounds;

	private Action m_refreshMethod;

	private ProgressFigure m_progressFigure;

	private uint m_borderWidth;

	private bool m_zoomToFit;

	private bool m_updateImageBuffer;

	private Image m_imageBuffer;

	private Layer m_layer;

	private ProjectionStorage m_storage;

	public Canvas()
	{
		bool flag = false;
		// If any setup step throws, the finally block disposes the half-built control.
		try
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, value: true);
			ZoomToFit = false;
			BorderWidth = 0u;
			BackgroundImage = Resources.CanvasBackground;
			UseStorageProgress = true;
			m_updateImageBuffer = true;
			m_layer = new Layer();
			m_layer.Repaint += handleRepaintLayer;
			ProgressFigure progressFigure = (m_progressFigure = new ProgressFigure());
			m_layer.add(progressFigure);
			m_refreshMethod = Refresh;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				Dispose(disposing: true);
			}
		}
	}

	public bool UseStorageProgress
	{
		get
		{
			return m_useStorageProgress;
		}
		set
		{
			m_useStorageProgress = value;
		}
	}

	public ProjectionStorage Storage
	{
		get
		{
			return m_storage;
		}
		set
		{
			// The handler is detached from the old storage first, so only the current storage
			// drives the progress bar.
			if (m_storage != null)
			{
				m_storage.ProgressChanged -= handleProgressChanged;
			}
			m_storage = value;
			if (value != null)
			{
				m_storage.ProgressChanged += handleProgressChanged;
			}
		}
	}

	public Layer FeedbackLayer => m_layer;

	public ProgressFigure ProgressFigure => m_progressFigure;

	public uint BorderWidth
	{
		get
		{
			return m_borderWidth;
		}
		set
		{
			if (m_borderWidth != value)
			{
				m_borderWidth = value;
				// Both this setter and ZoomToFit rebuild the buffer only when the value actually
				// changes.
				m_updateImageBuffer = true;
				Refresh();
			}
		}
	}

	public bool ZoomToFit
	{
		get
		{
			return m_zoomToFit;
		}
		set
		{
			if (m_zoomToFit != value)
			{
				m_zoomToFit = value;
				m_updateImageBuffer = true;
				Refresh();
			}
		}
	}

	public Rectangle ScaledBounds
	{
		get
		{
			return m_scaledBounds;
		}
		set
		{
			m_scaledBounds = value;
		}
	}

	public void Clear()
	{
		m_imageBuffer = null;
		// With the flag cleared, OnPaint does not rebuild, so the control shows only the
		// background and the layer until Redraw is called.
		m_updateImageBuffer = false;
		Refresh();
	}

	public void Redraw()
	{
		m_updateImageBuffer = true;
		Refresh();
	}

	public Bitmap CreateScreenshot()
	{
		Image image = m_imageBuffer;
		if (image == null)
		{
			return null;
		}
		// A copy is returned, so later changes to the buffer do not affect the screenshot; null
		// means nothing has been drawn yet.
		return new Bitmap(image);
	}

	protected override void OnPaint(PaintEventArgs args)
	{
		// The background is painted here, inside OnPaint, which is why the OnPaintBackground
		// override below is left empty.
		base.OnPaintBackground(args);
		Image imageBuffer;
		checked
		{
			Rectangle clientRectangle = ClientRectangle;
			if (m_updateImageBuffer)
			{
				Size size = clientRectangle.Size;
				readRegion(size);
			}
			if (m_imageBuffer != null)
			{
				Rectangle scaledBounds = ScaledBounds;
				// Only X and Y are updated; a 400x300 image in an 800x600 client lands at (200,
				// 150), and a larger image gets negative offsets.
				scaledBounds.X = (clientRectangle.Width - m_imageBuffer.Width) / 2;
				scaledBounds.Y = (clientRectangle.Height - m_imageBuffer.Height) / 2;
				ScaledBounds = scaledBounds;
				imageBuffer = m_imageBuffer;
				args.Graphics.DrawImageUnscaled(imageBuffer, scaledBounds.X, scaledBounds.Y);
			}
			else
			{
				ScaledBounds = Rectangle.Empty;
			}
			m_layer.paint(args.Graphics, clientRectangle);
		}
	}

	protected override void OnPaintBackground(PaintEventArgs args)
	{
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		Rectangle clientRectangle = ClientRectangle;
		// Keeps the progress bar positioned relative to the current client size.
		m_progressFigure.Bounds = clientRectangle;
	}

	private void handleRepaintLayer(object sender, RepaintEventArgs e)
	{
		RunUI(m_refreshMethod);
	}

	private void handleProgressChanged(object sender, ProgressChangedEventArgs args)
	{
		// The buffer is marked stale even when UseStorageProgress is off, so new data is still
		// shown.
		m_updateImageBuffer = true;
		if (UseStorageProgress)
		{
			m_progressFigure.PercentComplete = args.ProgressPercentage;
		}
		RunUI(m_refreshMethod);
	}
}
