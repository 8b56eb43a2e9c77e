/*
 * Paints a track editor by hand: a timeline band on top, a header column on the left, and one row
 * band per track layout, all taken from Owner.Properties and Owner.Model. OnPaint fills the
 * background, header column and current-frame column. It then calls PaintTimeline, draws the
 * splitter bar, calls PaintTracks and finally draws the header divider. Later fills overdraw
 * earlier ones, so this order decides what stays visible. PaintTracks clips each layout to the
 * area above or below the splitter. PaintTrack then draws the header and makes three passes over
 * the sections (selection backgrounds, connections, spots), so each kind is layered over the
 * previous one across all sections. Owner must be set before painting, because FrameCount and the
 * helpers read it without checks.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;

using calnera.objectstore;
using calnera.objectstore.styles;
using calnera.trackeditor.layouts;

namespace calnera.trackeditor;

[DesignerCategory("Generic")]
public class TrackEditorCanvas : Control, IDisposable
{
	public TrackEditorControl Owner;

   public TrackEditorCanvas()
	{
		// Opaque with AllPaintingInWmPaint skips the background erase, so OnPaint must cover the
		// whole client area itself. The first FillRectangle in OnPaint does this. ResizeRedraw
		// repaints the control after a size change.
		SetStyle(
			ControlStyles.UserPaint |
			ControlStyles.Opaque |
			ControlStyles.ResizeRedraw |
			ControlStyles.Selectable |
			ControlStyles.AllPaintingInWmPaint |
			ControlStyles.OptimizedDoubleBuffer,
			true);
	}

	/// <summary>
	/// Counts the whole frame columns right of the header; integer division drops a partial column.
	/// Example: Width 500, HeaderWidth 100, FrameWidth 12 gives 400 / 12 = 33.
	/// </summary>
	public int FrameCount => (Width - Owner.Properties.HeaderWidth) / Owner.Properties.FrameWidth;

   protected override void OnPaint(PaintEventArgs e)
   {
	   if (Owner == null || Owner.Model == null)
		   return;

	   var formGraphics = e.Graphics;
	   int width = Width;
	   int height = Height;

	   var properties = Owner.Properties;
	   var model = Owner.Model;
	   int firstFrame = properties.FirstFrame;
	   int currentFrame = model.CurrentFrame;
	   int frameCount = (width - properties.HeaderWidth) / properties.FrameWidth;
	   int timelineHeight = properties.TimelineHeight;
	   int headerWidth = properties.HeaderWidth;
	   int frameWidth = properties.FrameWidth;
	   int border = properties.TrackPadding;
	   int sectionHeight = properties.SectionHeight;
	   using (var backBrush = new SolidBrush(properties.TrackEditorBackground))
	      formGraphics.FillRectangle(backBrush, 0, 0, width, height);

	   // The header column starts below the timeline, so the timeline band keeps its own
	   // background there.
	   using (var backBrush = new SolidBrush(properties.TrackHeaderBackground))
		   formGraphics.FillRectangle(backBrush, 0, timelineHeight, headerWidth, height);

	   if (currentFrame >= firstFrame)
	   {
         using (var backBoarderPen = new Pen(properties.TrackEditorGrid))
		   using (var backBrush = new SolidBrush(properties.FrameSelected))
			{
			   // Example: HeaderWidth 100, FirstFrame 10, CurrentFrame 13, FrameWidth 12 gives x
			   // 136. The fill starts one pixel right and is one pixel narrower, which leaves the
			   // column's left pixel unfilled.
			   int xCurrentFrame = headerWidth + (currentFrame - firstFrame) * frameWidth;
			   formGraphics.FillRectangle(backBrush, xCurrentFrame + 1, timelineHeight, frameWidth - 1, height - timelineHeight);
			}
      }

      PaintTimeline(formGraphics);

		// The splitter bar at VerticalSplitPos divides top-view layouts from the rest. PaintTracks
		// clips both regions so that tracks do not paint over this bar.
		formGraphics.FillRectangle(System.Drawing.SystemBrushes.ControlDark, new Rectangle(0, properties.VerticalSplitPos, width, properties.VerticalSplitterSize));

      PaintTracks(formGraphics);

		// Drawn last so the divider stays visible over the selected-track fills, which start at x
		// 0.
		using (var headerGridPen = new Pen(properties.TrackHeaderGrid))
			formGraphics.DrawLine(headerGridPen, headerWidth, 0, headerWidth, height);

      base.OnPaint(e);
   }

   /// <summary>
   /// Fills the band of height TimelineHeight. With a free spot track it draws a per-frame bar
   /// whose height grows with the spot count; otherwise only the current frame is highlighted. A
   /// second pass adds tick marks and frame labels.
   /// </summary>
   private void PaintTimeline(Graphics g)
   {
      var properties = Owner.Properties;
      int height = properties.TimelineHeight;
      int width = Width;
      int frameWidth = properties.FrameWidth;

		using (var pen1 = new Pen(properties.TimelineLines))
			g.DrawLine(pen1, 0, height, width, height);

		using (var gridPen = new Pen(properties.TimelineLines))
		using (var textBrush = new SolidBrush(properties.TimelineText))
		using (var backBrush = new SolidBrush(properties.TimelineBackground))
		using (var backBrushSelected = new SolidBrush(properties.TimelineSelectedBackground))
		using (var backBrushFrame = new SolidBrush(properties.FrameSelected))
		{
			int x = properties.HeaderWidth;
			int startFrame = properties.FirstFrame;
			// The loops run while startFrame <= endFrame, so Model.FrameCount itself is treated as
			// a drawable frame.
			int endFrame = Owner.Model.FrameCount;
			int by = height - 1;
			int cy = height - height / 5;
			// by is the bottom row, cy the top of minor ticks (a fifth of the height up) and dy
			// the top of major ticks (a third up). Example: height 30 gives by 29, cy 24, dy 20.
			int dy = height - height / 3;
			// Centres labels in the space above major ticks. Example: dy 20, Font.Height 13 gives
			// 3.5, which Math.Round's default to-even rule makes 4.
			int ty = (int)Math.Round((dy - Font.Height) / 2d);

			var ft = Owner.Model.FreeSpotTrack;

			if (ft != null && ft.MaxCount > 0)
			{
				// Reciprocal of the largest count, so count * max lies between 0 and 1 for counts
				// up to MaxCount.
				double max = 1.0 / ft.MaxCount;

				while (x < width && startFrame <= endFrame)
				{
					int count = ft.GetSpots(startFrame).Length;

					if (count > 0)
					{
						// Bars are at least 5 pixels high, plus a share of the rest of the band,
						// and hang down from y 0. Example: height 30, MaxCount 4, count 2 gives 5
						// + 0.5 * 25 = 17.5, truncated to 17.
						int height2 = (int)(5 + count * max * (height - 5));

						// The current frame gets a full-height highlight instead of its count bar.
						if (startFrame == Owner.Model.CurrentFrame)
							g.FillRectangle(backBrushFrame, x, 0, frameWidth, height);
						else
							g.FillRectangle(backBrush, x, 0, frameWidth, height2);
					}
					else if (startFrame == Owner.Model.CurrentFrame)
						g.FillRectangle(backBrushFrame, x, 0, frameWidth, height);

					x += frameWidth;
					startFrame++;
				}
			}
			else
				if (properties.FirstFrame <= Owner.Model.CurrentFrame && Owner.Model.CurrentFrame <= endFrame)
			{
				// Moves x from the header edge to the current frame's column; frames past the
				// right edge are skipped by the width check.
				x += frameWidth * (Owner.Model.CurrentFrame - properties.FirstFrame);

				if (x < width)
					g.FillRectangle(backBrushFrame, x, 0, frameWidth, height);
			}

			// Resets x and startFrame so the tick pass starts again at the first visible frame.
			x = properties.HeaderWidth;
			startFrame = properties.FirstFrame;

		   while (x < width && startFrame <= endFrame)
		   {
			   // Major ticks fall on frame 0 and frames 4, 9, 14 and so on. Labels are 1-based, so
			   // they read 1, 5, 10, 15.
			   if (startFrame == 0 || startFrame % 5 == 4)
			   {
					g.DrawLine(gridPen, x, by, x, dy);
					string str = (startFrame + 1).ToString();
				   g.DrawString(str, Font, textBrush, x - 1, ty);
			   }
			   else
					g.DrawLine(gridPen, x, by, x, cy);

				x += frameWidth;
				startFrame++;
		   }
      }
	}

   private void PaintTracks(Graphics g)
   {
	   var properties = Owner.Properties;
	   // One set serves both checks: PaintTrack looks up track ids in it and
	   // PaintSpotSelectionBackgrounds looks up spot ids.
	   var selection = Owner.Model.Selection.ToSet();

	   // Gathers the ids of spots in every section of every layout, visible or not, so that
	   // colours are fetched in a single GetColors call per paint.
	   long[] spotIds = properties.TrackLayouts.SelectMany(track => track.Track.Sections.SelectMany(section => section.Spots)).Select(spot => spot.Id).ToArray();
	   var colorMap = Owner.Model.GetColors(null, spotIds);

	   int width = Width;
	   int firstFrame = properties.FirstFrame;
	   // This is one past the last whole column, so a partly visible column is still drawn.
	   // Example: FrameCount 33, FirstFrame 10 gives 43, while whole columns cover frames 10 to
	   // 42.
	   int lastFrame = FrameCount + firstFrame;

	   // Saved so that the clip can be restored after all tracks are painted.
	   var oldClip = g.ClipBounds;
	   // The first clip is the band between the timeline and the splitter, where top-view layouts
	   // appear.
	   g.SetClip(
		   RectangleF.Intersect(
			   oldClip,
			   RectangleF.FromLTRB(0, properties.TimelineHeight, Width, properties.VerticalSplitPos)));

	   bool first = true;

	   foreach (var trackLayout in properties.TrackLayouts)
	   {
		   // At the first layout that is not a top view, the clip switches to the area below the
		   // splitter and stays there. Any later top-view layout is therefore drawn in the lower
		   // area too.
		   if (first && !trackLayout.TopView)
		   {
			   g.SetClip(
				   RectangleF.Intersect(
					   oldClip,
					   RectangleF.FromLTRB(0, properties.VerticalSplitPos + properties.VerticalSplitterSize, Width, Height)));
			   first = false;
		   }

		   PaintTrack(g, trackLayout, firstFrame, lastFrame, selection, colorMap);
	   }

	   // Restores the clip from before the track pass so that the header divider drawn afterwards
	   // in OnPaint is not clipped.
	   g.SetClip(oldClip);
   }

   private void PaintTrack(Graphics g, TrackEditorProperties.TrackLayout trackLayout, int firstFrame, int lastFrame, ISet<long> selection, IDictionary<long, objectstore.styles.StyleColor> colorMap)
   {
	   if (trackLayout == null || trackLayout.Track == null)
		   return;

	   // Odd TrackIndex rows get the alternate background; selection takes priority over this
	   // striping.
	   var oddTrack = (trackLayout.TrackIndex % 2) == 1;
	   var trackSelected = selection.Contains(trackLayout.Track.Id);

	   var properties = Owner.Properties;

	   var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.PreserveGraphicsClipping;
	   var track = trackLayout.Track;

	   // Paint track header
	   using (var backBoarderPen = new Pen(properties.TrackHeaderGrid))
	   using (var gridBorderPen = new Pen(properties.TrackEditorGrid))
	   {
		   // A selected track fills its header and body. Where it crosses the visible
		   // current-frame column, a distinct overlap colour is used.
		   if (trackSelected)
		   {
			   using (var backBrush = new SolidBrush(properties.TrackHeaderSelectedBackground))
				   g.FillRectangle(backBrush, 0, trackLayout.Top + 1, properties.HeaderWidth, trackLayout.Height);

			   using (var backBrush = new SolidBrush(properties.TrackSelectedBackground))
				   g.FillRectangle(backBrush, properties.HeaderWidth, trackLayout.Top + 1, Width, trackLayout.Height);

			   if (Owner.Model.CurrentFrame >= firstFrame && Owner.Model.CurrentFrame <= lastFrame)
			   using (var backBrush2 = new SolidBrush(properties.OverlappingTrackAndFrameSelectedBackground))
			   {
				   int xCurrentFrame = properties.HeaderWidth + (Owner.Model.CurrentFrame - firstFrame) * properties.FrameWidth;
				   g.FillRectangle(backBrush2, xCurrentFrame + 1, trackLayout.Top + 1, properties.FrameWidth - 1, trackLayout.Height - 1);
			   }
		   }
		   else if (oddTrack)
		   {
			   using (var backBrush = new SolidBrush(properties.TrackEditorBackgroundAlt))
				   g.FillRectangle(backBrush, properties.HeaderWidth, trackLayout.Top + 1, Width, trackLayout.Height);

			   if (Owner.Model.CurrentFrame >= firstFrame && Owner.Model.CurrentFrame <= lastFrame)
			   using (var pen = new Pen(properties.TrackEditorGrid))
			   using (var backBrush2 = new SolidBrush(properties.FrameSelected))
			   {
				   int xCurrentFrame = properties.HeaderWidth + (Owner.Model.CurrentFrame - firstFrame) * properties.FrameWidth;
				   g.FillRectangle(backBrush2, xCurrentFrame + 1, trackLayout.Top + 1, properties.FrameWidth - 1, trackLayout.Height);
			   }
		   }
	   		
		   // Free spot tracks show only their Text. Other tracks show a 1-based frame range, or
		   // "(empty)" when StartFrame is -1. Example: StartFrame 0, EndFrame 9 gives "Name:
		   // 1-10".
		   string header = null;

		   if (track.IsFreeSpotTrack)
			   header = track.Text;
		   else
		   {
			   if (track.StartFrame == -1)
				   header = $"{track.Text}: (empty)";
			   else
				   header = $"{track.Text}: {track.StartFrame + 1}-{track.EndFrame + 1}";
		   }

		   var rectangle = new Rectangle(0, trackLayout.Top, properties.HeaderWidth, trackLayout.Height);

		   var textColor = trackSelected ? properties.TrackHeaderSelectedText : properties.TrackHeaderText;
		   var backColor = trackSelected ? properties.TrackHeaderSelectedBackground : properties.TrackHeaderBackground;

		   // The back colour fills the header rectangle, EndEllipsis shortens long headers, and
		   // PreserveGraphicsClipping keeps the region clip set in PaintTracks.
		   TextRenderer.DrawText(g, header, Font, rectangle, textColor, backColor, flags);

		   g.DrawLine(backBoarderPen, 0, trackLayout.Top + trackLayout.Height, properties.HeaderWidth, trackLayout.Top + trackLayout.Height);

		   // Paint track itself
		   var oldSmoothingMode = g.SmoothingMode;
		   // Antialiasing is meant for the ellipses; the helper methods switch to no smoothing
		   // themselves for crisp rectangles and dots.
		   g.SmoothingMode = SmoothingMode.AntiAlias;

		   // Sections are painted only when the track's frame range overlaps the visible frames
		   // firstFrame to lastFrame.
		   if ( track.StartFrame <= lastFrame && track.EndFrame >= firstFrame)
		   {
				// Paint sections
				foreach (var section in trackLayout.Track.Sections)
			      PaintSpotSelectionBackgrounds(g, trackLayout, section, firstFrame, lastFrame, selection);

			   foreach (var section in trackLayout.Track.Sections)
               PaintSectionConnections(g, trackLayout, section, firstFrame, lastFrame, colorMap);

            foreach (var section in trackLayout.Track.Sections)
               PaintSectionSpots(g, trackLayout, section, firstFrame, lastFrame, colorMap);
         }

         g.SmoothingMode = oldSmoothingMode;

		   // The bottom grid line is split into two pieces that leave a gap under the
		   // current-frame column, so its highlight is not crossed by track separators.
		   if (Owner.Model.CurrentFrame >= firstFrame && Owner.Model.CurrentFrame <= lastFrame)
		   {
			   int xCurrentFrame = properties.HeaderWidth + (Owner.Model.CurrentFrame - firstFrame) * properties.FrameWidth;
			   g.DrawLine(gridBorderPen,
				   properties.HeaderWidth, trackLayout.Top + trackLayout.Height,
				   xCurrentFrame, trackLayout.Top + trackLayout.Height);

			   g.DrawLine(gridBorderPen,
				   xCurrentFrame + properties.FrameWidth, trackLayout.Top + trackLayout.Height,
				   Width, trackLayout.Top + trackLayout.Height);
		   }
		   else
		   {
			   g.DrawLine(gridBorderPen,
				   properties.HeaderWidth, trackLayout.Top + trackLayout.Height,
				   Width, trackLayout.Top + trackLayout.Height);
		   }
	   }
   }

   /// <summary>
   /// A section can be drawn only if it has at least one spot and its Row indexes into
   /// trackLayout.Rows, that is 0 &lt;= Row &lt; Rows.Length.
   /// </summary>
   private bool ContainsLayoutInformation(TrackEditorProperties.TrackLayout trackLayout, Section section)
   {
	   if (trackLayout.Rows == null)
		   return false;

	   if (section.Spots == null || section.Spots.Length == 0)
		   return false;

	   if (section.Row < 0 || section.Row >= Math.Min(trackLayout.Rows.Length, int.MaxValue))
		   return false;

	   return true;
   }

	private void PaintSpotSelectionBackgrounds(Graphics g,
		TrackEditorProperties.TrackLayout trackLayout,
		Section section,
		int firstFrame,
		int lastFrame,
		ISet<long> selection)
	{
		if (!ContainsLayoutInformation(trackLayout, section))
			return;

		var spots = section.Spots;
		int spotCount = spots.Length;
		// The first and last spots are treated as the section's frame range, which relies on Spots
		// being ordered by frame.
		int sectionStartFrame = spots[0].Frame;
		int sectionEndFrame = spots[spotCount - 1].Frame;

		if (sectionStartFrame > lastFrame || sectionEndFrame < firstFrame)
			return;

		var properties = Owner.Properties;

		int xOffset = properties.HeaderWidth;
		int frameWidth = properties.FrameWidth;
		int yOffset = trackLayout.Rows[section.Row].Top - 1;
		// With yOffset one pixel above the row top, the background spans from one pixel above the
		// row to two pixels below SectionHeight.
		int height = properties.SectionHeight + 3;

		var activeSpot = Owner.Model.ActiveSpot;
		// -1 stands for "no active spot" in the comparison below.
		long activeId = activeSpot?.Spot == null ? -1 : activeSpot.Spot.Id;

		var oldSmoothingMode = g.SmoothingMode;
		// No smoothing, so the cell fills have hard edges.
		g.SmoothingMode = SmoothingMode.None;

		// Paint spot backgrounds.
		using (var activeSpotBrush = new SolidBrush(properties.ActiveSpotBackground))
		using (var selectedSpotBrush = new SolidBrush(properties.TrackHeaderSelectedBackground))
		{
			foreach (var spot in spots)
			{
				int frame = spot.Frame;

				if (frame < firstFrame || frame > lastFrame)
					continue;

				int spotOffset = (frame - firstFrame) * frameWidth + xOffset;

				// The active spot takes priority over selection, so an active spot that is also
				// selected shows only the active colour.
				if (spot.Id == activeId)
				{
					g.FillRectangle(activeSpotBrush, spotOffset + 1, yOffset, frameWidth - 1, height);
				}
				else if (selection.Contains(spot.Id))
				{
					g.FillRectangle(selectedSpotBrush, spotOffset + 1, yOffset, frameWidth - 1, height);
				}
			}


			// When the active item is a frame in this section that has no spot, that frame's cell
			// is highlighted in the active colour.
			if (activeSpot?.ClosestSection == section && activeSpot.Spot == null)
			{
				int frame = activeSpot.Frame;

				if (frame >= firstFrame && frame <= lastFrame)
				{
					int spotOffset = (frame - firstFrame) * frameWidth + xOffset;

					g.FillRectangle(activeSpotBrush, spotOffset + 1, yOffset, frameWidth - 1, height);
				}
			}
		}
		
		g.SmoothingMode = oldSmoothingMode;
	}

   /// <summary>
   /// Draws a horizontal line through the row centre, a small square dot at every visible frame of
   /// the section and connectors to branch sections. Spots are painted over this in a later pass.
   /// </summary>
   private void PaintSectionConnections(Graphics g, TrackEditorProperties.TrackLayout trackLayout, Section section, int firstFrame, int lastFrame, IDictionary<long, objectstore.styles.StyleColor> colorMap)
   {
	   if (!ContainsLayoutInformation(trackLayout, section))
		   return;

	   var spots = section.Spots;
	   int spotCount = spots.Length;
	   int sectionStartFrame = spots[0].Frame;
	   int sectionEndFrame = spots[spotCount - 1].Frame;

	   if (sectionStartFrame > lastFrame || sectionEndFrame < firstFrame)
		   return;

	   var properties = Owner.Properties;

	   int frameWidth = properties.FrameWidth;
	   int frameWidthHalf = frameWidth / 2;
	   int xOffset = properties.HeaderWidth;
	   int height = properties.SectionHeight;
	   int ellipseSize = properties.DotSize;
	   int ellipseOffset = ellipseSize / 2;
	   int yOffset = trackLayout.Rows[section.Row].Top + height / 2;

	   var oldSmoothingMode = g.SmoothingMode;

	   using (var connectionPen = new Pen(properties.SpotConnection))
	   using (var connectionBrush = new SolidBrush(properties.SpotConnection))
	   {
		   // Clamping to the visible frames keeps the line and dots inside the drawn range.
		   sectionStartFrame = Math.Max(sectionStartFrame, firstFrame);
		   sectionEndFrame = Math.Min(sectionEndFrame, lastFrame);

		   g.SmoothingMode = SmoothingMode.None;

		   // Paint main line.
		   int startX = (sectionStartFrame - firstFrame) * frameWidth + xOffset + frameWidthHalf;
		   int lineLength = (sectionEndFrame - sectionStartFrame) * frameWidth;

		   g.DrawLine(connectionPen, startX, yOffset, startX + lineLength, yOffset);

		   // Paint spots.
		   for (int frame = sectionStartFrame; frame <= sectionEndFrame; frame++)
		   {
			   var x = (frame - firstFrame) * frameWidth + xOffset + frameWidthHalf;

			   g.FillRectangle(
				   connectionBrush,
				   x - ellipseOffset,
				   yOffset - ellipseOffset,
				   ellipseSize,
				   ellipseSize);
		   }

		   g.SmoothingMode = oldSmoothingMode;

		   // Paint branches
		   foreach (var branchSection in section.Branches)
		   {
			   if (ContainsLayoutInformation(trackLayout, branchSection))
			   {
				   int branchStartFrame = (branchSection.FirstFrame - firstFrame) * frameWidth + xOffset + frameWidthHalf;
				   int branchY = trackLayout.Rows[branchSection.Row].Top + height / 2;

				   // When a branch starts on the frame right after the section ends, a single
				   // diagonal runs from the section's line end to the branch start.
				   if (branchSection.FirstFrame - section.LastFrame == 1)
				   {
					   g.DrawLine(connectionPen, startX + lineLength, yOffset, branchStartFrame, branchY);
				   }
				   else
				   {
					   // When there is a gap, the connector runs diagonally to the centre of the
					   // frame after LastFrame on the branch row, then horizontally to the branch
					   // start. Dots fill the gap frames. Example: LastFrame 20, branch FirstFrame
					   // 24 puts the elbow at frame 21 and dots at frames 21 to 23, limited to the
					   // visible frames.
					   int endOldX = (section.LastFrame - firstFrame + 1) * frameWidth + xOffset + frameWidthHalf;

					   g.DrawLine(connectionPen, startX + lineLength, yOffset, endOldX, branchY);
					   g.DrawLine(connectionPen, endOldX, branchY, branchStartFrame, branchY);

					   int firstFrame2 = Math.Max(section.LastFrame + 1, firstFrame);
					   int lastFrame2 = Math.Min(branchSection.FirstFrame - 1, lastFrame);

					   g.SmoothingMode = SmoothingMode.None;

					   for (int frame = firstFrame2; frame <= lastFrame2; frame++)
					   {
						   var x = (frame - firstFrame) * frameWidth + xOffset + frameWidthHalf;

						   g.FillRectangle(
							   connectionBrush,
							   x - ellipseOffset,
							   branchY - ellipseOffset,
							   ellipseSize,
							   ellipseSize);
					   }

					   g.SmoothingMode = oldSmoothingMode;
				   }
			   }
		   }
	   }
   }

	private void PaintSectionSpots(Graphics g,
		TrackEditorProperties.TrackLayout trackLayout,
		Section section,
		int firstFrame,
		int lastFrame,
		IDictionary<long, objectstore.styles.StyleColor> colorMap)
	{
		if (!ContainsLayoutInformation(trackLayout, section))
			return;

		var spots = section.Spots;
		int spotCount = spots.Length;
		int sectionStartFrame = spots[0].Frame;
		int sectionEndFrame = spots[spotCount - 1].Frame;

		if (sectionStartFrame > lastFrame || sectionEndFrame < firstFrame)
			return;

		var properties = Owner.Properties;

		int frameWidth = properties.FrameWidth;
		int frameWidthHalf = frameWidth / 2;
		int xOffset = properties.HeaderWidth;
		int height = properties.SectionHeight;
		int size = properties.SpotSize;
		int sizeOffset = size / 2;
		int yOffset = trackLayout.Rows[section.Row].Top + height / 2;

		using (var spotBorderPen = new Pen(properties.SpotBorder))
		{
			int spotSelectedBorderOffset = properties.SpotSelectedBorderOffset;
			// Offset that centres an ellipse of SpotSize in a frame column: column left +
			// FrameWidth / 2 - SpotSize / 2.
			int groupOffset = frameWidthHalf + xOffset - sizeOffset;

			foreach (var spot in spots)
			{
				int frame = spot.Frame;

				if (frame < firstFrame || frame > lastFrame)
					continue;

				int spotOffset = (frame - firstFrame) * frameWidth + groupOffset;
				int yPos = yOffset - sizeOffset;

				// Spots missing from colorMap use SpotBackground. A Simple style colour uses its
				// ARGB value; any other kind uses a fixed grey.
				Color color = properties.SpotBackground;

				if (colorMap.TryGetValue(spot.Id, out var styleColor))
				{
					color = styleColor.Kind == objectstore.styles.StyleColorKind.Simple ? Color.FromArgb(styleColor.ARGB) : Color.FromArgb(unchecked((int)0xffaaaaaa));
				}

				// A brush is created per spot because the colour can change from spot to spot.
				using (var spotBackBrush = new SolidBrush(color))
				{
					g.FillEllipse(spotBackBrush, spotOffset, yPos, size, size);
				}

				// The border is drawn after the fill so that it stays visible around every spot.
				g.DrawEllipse(spotBorderPen, spotOffset, yPos, size, size);
			}
		}

		// Paint track segment indicator.
		var oldSmoothingMode = g.SmoothingMode;
		g.SmoothingMode = SmoothingMode.Default;

		using (var pen = new Pen(properties.TrackIndicator))
		{
			pen.DashStyle = DashStyle.Dot;

			// Short dotted marks just below the spot row, at the left or right edge, show that the
			// section continues beyond the visible frames.
			if (spots[0].Frame < firstFrame)
			{
				int x = xOffset + 1;
				int y = yOffset + sizeOffset + 2;

				g.DrawLine(pen, x, y, x + 5, y);
			}

			if (spots[spotCount - 1].Frame > lastFrame)
			{
				int x = Width - 1;
				int y = yOffset + sizeOffset + 2;

				g.DrawLine(pen, x, y, x - 5, y);
			}
		}

		g.SmoothingMode = oldSmoothingMode;
	}
}
