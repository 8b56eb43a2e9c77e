/*
 * Progress overlay that Preview registers with a UIProgressProvider as both progress and task
 * control. While progress is under 100 it shows a centred label with the percentage and a 4-pixel
 * bar along its bottom edge. It hides itself when progress reaches 100 or Hide is called, and
 * Preview spans it over the whole viewer and shows it when it schedules a job.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.drawing;

namespace analysis.operations.ui.filter2d.preview;

public class PreviewProgressFigure : Figure, IProgressControl, ITextControl
{
	private string m_text;
	private int m_percentageComplete;

	public PreviewProgressFigure()
	{
		ForegroundColor = Color.White;
		BackgroundColor = Color.FromArgb(196, Color.Black);
		Text = "Creating preview";
		ShowProgress = true;
	}

	public bool ShowProgress
	{
		get;
		set;
	}

	public String Text
	{
		get
		{
			return m_text;
		}
		set
		{
			m_text = value;
			Invalidate();
		}
	}

	public int PercentComplete
	{
		get
		{
			return m_percentageComplete;
		}
		set
		{
			// Only real changes repaint; visibility follows the value, so reaching 100 hides the
			// figure and a lower value shows it again.
			if (m_percentageComplete != value)
			{
				Visible = value < 100;
				m_percentageComplete = value;
				Invalidate();
				update();
			}
		}
	}

	public bool IsDisposed
	{
		get
		{
			return false;
		}
	}

	public void Hide()
	{
		Visible = false;
		Invalidate();
		update();
	}

	/// <summary>
	/// Resets progress to 0 without changing visibility.
	/// </summary>
	public void Clear()
	{
		m_percentageComplete = 0;
		Invalidate();
		update();
	}

	public void SetBounds(Rectangle bounds)
	{
		base.setBounds(bounds);
	}

	protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
	{
		using (Brush backgroundColorBrush = new SolidBrush(BackgroundColor))
		{
			var bounds = Bounds;

			int baseline = bounds.Bottom;

			int percentageComplete = m_percentageComplete;
			bool showProgress = ShowProgress;
			bool inProgress = percentageComplete < 100;
			bool showProgressBar = showProgress && inProgress;
			if (showProgressBar)
			{
				baseline -= 4;
				// E.g. a width of 402 at 50% fills (400 * 50) / 100 = 200 pixels, 1 pixel inside
				// the strip.
				int percentageWidth = (bounds.Width - 2) * percentageComplete / 100;

				graphics.FillRectangle(backgroundColorBrush, bounds.X, baseline, bounds.Width, 4);
				using (Brush foreGroundColorBrush = new SolidBrush(ForegroundColor))
					graphics.FillRectangle(foreGroundColorBrush, bounds.X + 1, baseline + 1, percentageWidth, 2);
			}

			var text = Text;
			if (showProgressBar)
			{
				text += String.Format(" ({0}%)", percentageComplete);
			}

			// With ShowProgress on, the label disappears at 100%; with it off, the label shows
			// regardless of progress.
			if(text.Length > 0 && (!showProgress || inProgress))
			{
				var flags = TextFormatFlags.Default;
				Size textSize = TextRenderer.MeasureText(graphics, text, SystemFonts.DefaultFont, Size, flags);
				// Centred horizontally, 5 pixels above the baseline, which is the top of the bar
				// when the bar is drawn.
				Rectangle textBounds = new Rectangle(bounds.X + (bounds.Width - textSize.Width) / 2, baseline - textSize.Height - 5, textSize.Width, textSize.Height);
				graphics.FillRectangle(backgroundColorBrush, Rectangle.Inflate(textBounds, 5, 5));
				TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, textBounds, ForegroundColor, flags);
			}
		}
	}
}
