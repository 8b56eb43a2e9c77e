/*
 * Handles mouse input for selection in the track editor canvas: clicks set the active frame or
 * pick tracks and spots, a left drag in the editor area rubber-band selects spots, and drags on
 * the splitter or header border resize the layout. Mouse down picks a ToolMode from where the
 * press lands, mouse move acts on that mode, and left mouse up finishes the drag and returns to
 * Default.
 */
namespace calnera.trackeditor.controller
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	[DesignerCategory("Generic")]
	public class SelectionController : TrackEditorController
	{
		/// <summary>
		/// Must be assigned before any mouse move reaches the canvas, since handleMouseMove writes
		/// the hovered position here without a null check.
		/// </summary>
		public ToolStripStatusLabel StatusLabel { get; set; }

		private enum ToolMode 
		{ 
			Default, 
			DragSelection, 
			DragSplit, 
			DragHeader 
		}

		private ToolMode m_mode;
		/// <summary>
		/// An X of -1 marks that no drag is in progress, and getSelectionRect then returns
		/// Rectangle.Empty.
		/// </summary>
		private Point m_dragSelectionStart = new Point(-1, -1);
		private Point m_dragSelectionEnd = new Point(-1, -1);
		private long[] m_mouseDownSpotSelection;

		public SelectionController()
		{
			// The base class reads these flags when Editor is assigned, so they are set before any
			// editor can be attached.
			this.CanvasEvents = CanvasEvent.MouseDown | CanvasEvent.MouseDownUp | CanvasEvent.MouseMove | CanvasEvent.MouseClick | CanvasEvent.MouseDoubleClick | CanvasEvent.MouseEnter | CanvasEvent.MouseLeave | CanvasEvent.Paint;
		}

		protected override void handlePaint(object sender, PaintEventArgs e)
		{
			if (m_mode == ToolMode.DragSelection)
			{
				Rectangle rect = getSelectionRect();
				if (rect != Rectangle.Empty)
				{
					e.Graphics.DrawRectangle(SystemPens.Highlight, rect);
				}
			}
		}

		private Rectangle getSelectionRect()
		{
			if (this.m_dragSelectionStart.X != -1)
			{
				Rectangle rect = Rectangle.FromLTRB(this.m_dragSelectionStart.X, this.m_dragSelectionStart.Y, this.m_dragSelectionEnd.X, this.m_dragSelectionEnd.Y);
				// Normalizes a drag made leftward or upward: start X 50 and end X 20 give X 50,
				// width -30, so Right is 20 and the result is X 20, width 30.
				if (rect.Width < 0)
				{
					rect.X = rect.Right;
					rect.Width = -rect.Width;
				}
				if (rect.Height < 0)
				{
					rect.Y = rect.Bottom;
					rect.Height = -rect.Height;
				}
				return rect;
			}
			return Rectangle.Empty;
		}

		protected override void handleMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				TrackEditorPosition pos = this.Editor.GetEditorPosition(e.Location);
				if (pos.InVerticalSplitter)
				{
					this.m_dragSelectionStart = e.Location;
					this.m_mode = ToolMode.DragSplit;
				}
				else if (pos.OnTrackHeaderBorder)
				{
					this.m_mode = ToolMode.DragHeader;
				}
				else if (pos.InTrackEditor)
				{
					this.m_dragSelectionStart = e.Location;
					// Snapshot of the selection at press time; UpdateSpotSelection combines each
					// drag rectangle with it rather than with the selection as it changes.
					this.m_mouseDownSpotSelection = this.Editor.Model.Selection.ToArray();
					this.m_mode = ToolMode.DragSelection;
					// Paired with EndSelectionUpdate in handleMouseUp, which runs only while the
					// mode is still DragSelection.
					this.Editor.Model.BeginSelectionUpdate();
				}
				else
				{
					this.m_dragSelectionStart = new Point(-1, -1);
					this.m_mode = ToolMode.Default;
				}
			}
		}

		protected override void handleMouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (this.m_mode == ToolMode.DragSelection)
				{
					this.m_dragSelectionEnd = e.Location;
					this.UpdateSpotSelection();
					// The final rectangle is applied before the snapshot is dropped, since the
					// Ctrl and Shift paths read it.
					this.m_mouseDownSpotSelection = null;
					this.Editor.Model.EndSelectionUpdate();
					this.Editor.Canvas.Invalidate();
				}
				this.m_dragSelectionStart = new Point(-1, -1);
				this.m_mode = ToolMode.Default;
			}
		}

		protected override void handleMouseClick(object sender, MouseEventArgs e)
		{
			TrackEditorPosition pos = this.Editor.GetEditorPosition(e.Location);
			if (pos.InTimeline)
			{
				this.SetActiveFrame(pos.Frame);
			}
			if (pos.InTrackHeader && pos.Track != null)
			{
				Selection trackSelection = this.Editor.Model.Selection;
				// Modifiers must match exactly, so Ctrl+Shift together acts like a plain click;
				// with Ctrl or Shift alone a failed Remove means the item was not selected, so it
				// is added, giving a toggle.
				if ((Control.ModifierKeys == Keys.Control) || (Control.ModifierKeys == Keys.Shift))
				{
					if (!trackSelection.Remove(pos.Track))
					{
						trackSelection.Add(pos.Track);
					}
				} else
				{
					trackSelection.Set(pos.Track.Id);
				}
				this.Editor.Canvas.Invalidate();
			}
			if (pos.InTrackEditor && pos.Spot != null)
			{
				if ((Control.ModifierKeys == Keys.Control) || (Control.ModifierKeys == Keys.Shift))
				{
					if (!this.Editor.Model.Selection.Remove(pos.Spot))
					{
						this.Editor.Model.Selection.Add(pos.Spot);
					}
				}
				else
				{
					this.Editor.Model.Selection.Set(pos.Spot);
				}
				this.Editor.Canvas.Invalidate();
			}
		}

		protected override void handleMouseDoubleClick(object sender, MouseEventArgs e)
		{
			TrackEditorPosition pos = this.Editor.GetEditorPosition(e.Location);
			if (pos.InTrackEditor && pos.Spot != null)
			{
				this.Editor.Model.Selection.Set(pos.Spot);
			}
		}

		protected override void handleMouseMove(object sender, MouseEventArgs e)
		{
			TrackEditorPosition pos = this.Editor.GetEditorPosition(e.Location);
			this.StatusLabel.Text = pos.ToString();
			
			if (this.m_mode == ToolMode.DragSelection)
			{
				this.m_dragSelectionEnd = e.Location;
				this.UpdateSpotSelection();
				this.Editor.Canvas.Invalidate();
			}
			if (this.m_mode == ToolMode.DragSplit)
			{
				int height = this.Editor.Canvas.Height;
				int y = e.Y;
				// The split is stored as a fraction of canvas height: y 150 on a 600-pixel canvas
				// gives 0.25.
				this.Editor.Properties.VerticalSplit = (float)y / height;
				this.Editor.PerformLayout();
				this.Editor.Invalidate(true);
			}
			if (this.m_mode == ToolMode.DragHeader)
			{
				// Header width is clamped between 30 and half the canvas width: at width 400, X 10
				// gives 30 and X 300 gives 200.
				this.Editor.Properties.HeaderWidth = Math.Min(this.Editor.Canvas.Width / 2, Math.Max(30, e.X));
				this.Editor.PerformLayout();
				this.Editor.Invalidate(true);
			}

			if (this.m_mode == ToolMode.Default)
			{
				if (pos.InVerticalSplitter)
				{
					this.Editor.Canvas.Cursor = Cursors.SizeNS;
				}
				else if (pos.OnTrackHeaderBorder)
				{
					this.Editor.Canvas.Cursor = Cursors.SizeWE;
				}
				else
				{
					this.Editor.Canvas.Cursor = Cursors.Default;
				}
			}
		}

		private void UpdateSpotSelection()
		{
			Rectangle rect = this.getSelectionRect();
			IEnumerable<long> spotSelection = GetSelection(rect).Select(x => x.Spot.Id);
			if (Control.ModifierKeys == Keys.Control)
			{
				// Ctrl toggles, giving the union with the snapshot minus their overlap: snapshot
				// {1, 2} and rectangle {2, 3} give {1, 3}, Shift gives {1, 2, 3}, and with no
				// modifier the rectangle's spots replace the selection.
				long[] intersect = spotSelection.Intersect(this.m_mouseDownSpotSelection).ToArray();
				spotSelection = spotSelection.Concat(this.m_mouseDownSpotSelection).Distinct().Except(intersect);
			}
			if (Control.ModifierKeys == Keys.Shift)
			{
				spotSelection = spotSelection.Concat(this.m_mouseDownSpotSelection).Distinct();
			}
			this.Editor.Model.Selection.SetRange(spotSelection);
		}
	}
}
