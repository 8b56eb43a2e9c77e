/*
 * Base class for track editor canvas controllers. Assigning Editor detaches the handlers named by
 * CanvasEvents from the old canvas and attaches them to the new one, and subclasses override the
 * empty virtual handlers they need. GetSelection maps a pixel rectangle on the canvas to the spots
 * it covers, using the editor's layout properties.
 */
namespace calnera.trackeditor.controller
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Forms;
	using System.Drawing;

	[DesignerCategory("Generic")]
	public abstract class TrackEditorController : Component
	{
		private TrackEditorControl m_editor;
		/// <summary>
		/// Setting this moves event subscriptions between canvases through OnTrackEditorChanged;
		/// assigning the same editor again unsubscribes and then resubscribes, leaving one
		/// subscription.
		/// </summary>
		public TrackEditorControl Editor
		{
			get { return this.m_editor; }
			set
			{
				TrackEditorControl oldValue = this.m_editor;
				this.m_editor = value;
				this.OnTrackEditorChanged(oldValue, value);
			}
		}

		public virtual void SetActiveFrame(int frame) { }
		public virtual void SetActiveTrack(TrackEditorPosition position) { }

		[Flags]
		protected enum CanvasEvent
		{
			/// <summary>
			/// MouseDownUp controls the MouseUp subscription; each other flag maps to the event of
			/// the same name.
			/// </summary>
			MouseDown = 1, MouseDownUp = 2, MouseMove = 4, MouseClick = 8, MouseDoubleClick = 16, MouseEnter = 32, MouseLeave = 64, Paint = 128
		}

		/// <summary>
		/// The rectangle is clipped separately against the top and bottom editor regions, and its
		/// left and right edges become a frame range. A spot is collected when its track and its
		/// section row vertically touch either clipped rectangle and its frame lies in that range,
		/// ends included.
		/// </summary>
		public List<SpotEntry> GetSelection(Rectangle region)
		{
			List<SpotEntry> selection = new List<SpotEntry>();
			TrackEditorProperties properties = m_editor.Properties;
			Size canvasSize = m_editor.Canvas.Size;
			Rectangle topRect = Rectangle.Intersect(properties.GetTopTrackEditorRegion(canvasSize), region);
			Rectangle bottomRect = Rectangle.Intersect(properties.GetBottomTrackEditorRegion(canvasSize), region);
			int sectionHeight = properties.SectionHeight;
			int firstFrame = properties.GetFrame(region.Left);
			int lastFrame = properties.GetFrame(region.Right);
			foreach (TrackEditorProperties.TrackLayout trackLayout in properties.TrackLayouts)
			{
				if (Intersect(trackLayout.Top, trackLayout.Height, topRect, bottomRect))
				{
					int rowCount = trackLayout.Rows.Length;
					// Sections whose row index has no row in this layout are skipped, which keeps
					// the Rows lookup below in range.
					foreach (Section section in trackLayout.Track.Sections.Where(s => s.Row < rowCount && s.IntersectsWith(firstFrame, lastFrame)))
					{
						if (Intersect(trackLayout.Rows[section.Row].Top, sectionHeight, topRect, bottomRect))
						{
							foreach (Spot spot in section.Spots.Where(x => x.Frame >= firstFrame && x.Frame <= lastFrame))
							{
								selection.Add(new SpotEntry() { Track = trackLayout.Track, Section = section, Spot = spot });
							}
						}
					}
				}
			}
			return selection;
		}

		/// <summary>
		/// Closed-interval overlap on the vertical axis: a band from y 100 with height 20 touches a
		/// rectangle whose Top is 120, as 100 + 20 &gt;= 120.
		/// </summary>
		private static bool Intersect(int y, int height, Rectangle rectA, Rectangle rectB)
		{
			return (y <= rectA.Bottom && y + height >= rectA.Top) ||
				   (y <= rectB.Bottom && y + height >= rectB.Top);
		}
		
		/// <summary>
		/// Should not change while an editor is attached: Unregister reads the current flags, so
		/// handlers added under other flags would stay subscribed.
		/// </summary>
		protected CanvasEvent CanvasEvents { get; set; }

		protected virtual void OnTrackEditorChanged(TrackEditorControl oldValue, TrackEditorControl newValue)
		{
			if (oldValue != null)
			{
				// Unsubscribing first keeps a replaced canvas from still calling this controller's
				// handlers.
				this.Unregister(oldValue.Canvas, this.CanvasEvents);
			}
			if (newValue != null)
			{
				this.Register(newValue.Canvas, this.CanvasEvents);
			}
		}

		protected void Register(TrackEditorCanvas canvas, CanvasEvent canvasEvents)
		{
			if ((canvasEvents & CanvasEvent.MouseDown) == CanvasEvent.MouseDown)
			{
				canvas.MouseDown += this.handleMouseDown;
			}

			if ((canvasEvents & CanvasEvent.MouseClick) == CanvasEvent.MouseClick)
			{
				canvas.MouseClick += this.handleMouseClick;
			}

			if ((canvasEvents & CanvasEvent.MouseDoubleClick) == CanvasEvent.MouseDoubleClick)
			{
				canvas.MouseDoubleClick += this.handleMouseDoubleClick;
			}

			if ((canvasEvents & CanvasEvent.MouseMove) == CanvasEvent.MouseMove)
			{
				canvas.MouseMove += this.handleMouseMove;
			}

			if ((canvasEvents & CanvasEvent.MouseDownUp) == CanvasEvent.MouseDownUp)
			{
				canvas.MouseUp += this.handleMouseUp;
			}

			if ((canvasEvents & CanvasEvent.MouseEnter) == CanvasEvent.MouseEnter)
			{
				canvas.MouseEnter += this.handleMouseEnter;
			}

			if ((canvasEvents & CanvasEvent.MouseLeave) == CanvasEvent.MouseLeave)
			{
				canvas.MouseLeave += this.handleMouseLeave;
			}

			if ((canvasEvents & CanvasEvent.Paint) == CanvasEvent.Paint)
			{
				canvas.Paint += this.handlePaint;
			}
		}

		/// <summary>
		/// Mirror of Register; it needs the same flags that were used when subscribing.
		/// </summary>
		protected void Unregister(Control canvas, CanvasEvent canvasEvents)
		{
			if ((canvasEvents & CanvasEvent.MouseDown) == CanvasEvent.MouseDown)
			{
				canvas.MouseDown -= this.handleMouseDown;
			}

			if ((canvasEvents & CanvasEvent.MouseClick) == CanvasEvent.MouseClick)
			{
				canvas.MouseClick -= this.handleMouseClick;
			}

			if ((canvasEvents & CanvasEvent.MouseDoubleClick) == CanvasEvent.MouseDoubleClick)
			{
				canvas.MouseDoubleClick -= this.handleMouseDoubleClick;
			}

			if ((canvasEvents & CanvasEvent.MouseMove) == CanvasEvent.MouseMove)
			{
				canvas.MouseMove -= this.handleMouseMove;
			}

			if ((canvasEvents & CanvasEvent.MouseDownUp) == CanvasEvent.MouseDownUp)
			{
				canvas.MouseUp -= this.handleMouseUp;
			}

			if ((canvasEvents & CanvasEvent.MouseEnter) == CanvasEvent.MouseEnter)
			{
				canvas.MouseEnter -= this.handleMouseEnter;
			}

			if ((canvasEvents & CanvasEvent.MouseLeave) == CanvasEvent.MouseLeave)
			{
				canvas.MouseLeave -= this.handleMouseLeave;
			}

			if ((canvasEvents & CanvasEvent.Paint) == CanvasEvent.Paint)
			{
				canvas.Paint -= this.handlePaint;
			}
		}

		protected virtual void handlePaint(object sender, PaintEventArgs e) { }
		protected virtual void handleMouseDown(object sender, MouseEventArgs e) { }
		protected virtual void handleMouseClick(object sender, MouseEventArgs e) { }
		protected virtual void handleMouseDoubleClick(object sender, MouseEventArgs e) { }
		protected virtual void handleMouseMove(object sender, MouseEventArgs e) { }
		protected virtual void handleMouseUp(object sender, MouseEventArgs e) { }
		protected virtual void handleMouseLeave(object sender, EventArgs e) { }
		protected virtual void handleMouseEnter(object sender, EventArgs e) { }
		/// <summary>
		/// The key handlers are public and Register never subscribes them, so whatever owns the
		/// controller has to route key events to them.
		/// </summary>
		public virtual void handleKeyDown(object sender, KeyEventArgs e) { }
		public virtual void handleKeyUp(object sender, KeyEventArgs e) { }
	}
}
