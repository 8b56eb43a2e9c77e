/*
 * Holds the colors, pixel sizes and scroll positions of the track editor and turns them into
 * screen geometry. The constructor sets defaults, and Scale adjusts the pixel sizes by a display
 * scaling factor. PerformLayout stacks one TrackLayout per visible track into TrackLayouts, top
 * pane first, starting from the fractional FirstTrack and FirstTrack2 positions, then clamps the
 * current and first frame and sizes the scroll bars. LastTrack and CalculateFirstTrack read
 * TrackLayouts, so PerformLayout has to run before them. The Get helpers convert between frame or
 * row indices and pixels using the same FrameWidth, HeaderWidth, SectionHeight and TrackPadding
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace calnera.trackeditor
{
    public class TrackEditorProperties : INotifyPropertyChanged
    {
        private static Color FromRGB(uint value)
        {
            // ORs a fully opaque alpha byte onto a 24-bit RGB value, so 0x115588 becomes
            // 0xFF115588. The mask does not fit in a signed int, which is why unchecked is needed.
            return Color.FromArgb((int)value | unchecked((int)0xFF000000));
        }

        /// <summary>
        /// Several colors are reused on purpose: lineColor serves as border, connection and
        /// selected timeline color. VerticalSplitPos is not assigned here, so it stays 0 until it
        /// is set from outside.
        /// </summary>
        public TrackEditorProperties()
        {
            var rowHighlightDark = FromRGB(0xbbddff);
            var rowHighlightLight = FromRGB(0x99bbee);

            var lineColor = FromRGB(0x115588);

            var flatBorder = Color.FromArgb(0, 102, 204);

            ActiveSpotBackground = Color.Black;

            FrameSelected = rowHighlightDark;

            SpotBackground = SystemColors.ControlLight;
            SpotBorder = lineColor;
            SpotConnection = lineColor;
            SpotRemoving = Color.Red;
            SpotSelectedInner = Color.White;
            SpotSelectedInnerWidth = 1;
            SpotSelectedOuter = Color.Black;
            SpotSelectedOuterWidth = 3;
            SpotSelectedBorderOffset = 1;

            TimelineBackground = Color.FromArgb(0xc8, 0xc8, 0xc8);
            TimelineSelectedBackground = lineColor;
            TimelineLines = SystemColors.ControlDark;
            TimelineText = Color.Black;

            TrackEditorBackground = Color.White;
            TrackEditorBackgroundAlt = Color.FromArgb(0xf7, 0xf7, 0xf7);
            TrackEditorGrid = SystemColors.ControlLight;

            TrackHeaderBackground = SystemColors.Control;
            TrackHeaderGrid = SystemColors.ControlDark;
            TrackHeaderSelectedBackground = FromRGB(0x3399ff);
            TrackHeaderSelectedText = Color.White;
            TrackSelectedBackground = rowHighlightDark;
            TrackHeaderText = Color.Black;
            TrackIndicator = SystemColors.ControlDark;

            OverlappingTrackAndFrameSelectedBackground = rowHighlightLight;

            FrameWidth = 10;
            HeaderWidth = 200;
            HeaderInteractionSize = 3;
            SectionHeight = 10;
            DotSize = 3;
            SpotSize = 6;
            TimelineHeight = 20;
            TrackPadding = 3;

            VerticalSplit = 0.0f;
            VerticalSplitterSize = 4;

            FirstFrame = 0;            
            FirstTrack = 0;
            FirstTrack2 = 0;
            SplitTrack = 50;
            VerticalScrollResolution = 100;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var eventHandler = PropertyChanged;
            if(eventHandler != null)
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
        }

        public int GetRowCenter(int row)
        { 
            // Gives the y of a row's center relative to the top of its track. With TrackPadding 3
            // and SectionHeight 10, row 2 gives 3 + 20 + 5 = 28.
            return TrackPadding + (row * SectionHeight) + (SectionHeight / 2); 
        }

        public int GetFrameCenter(int frame) 
        {
            // Measured from the left edge of the canvas, and shifted by the horizontal scroll
            // position FirstFrame. With HeaderWidth 200, FrameWidth 10 and FirstFrame 0, frame 3
            // is centered at 200 + 30 + 5 = 235.
            return this.HeaderWidth + ((frame - this.FirstFrame) * this.FrameWidth) + (FrameWidth / 2);
        }

        public int GetFrame(int x)
        {
            // Reverses GetFrameCenter: x 235 gives 0 + 35 / 10 = 3. Any x at or left of the header
            // edge returns -1.
            if (x > HeaderWidth)
                return FirstFrame + ((x - HeaderWidth) / FrameWidth);
            return -1;
        }

        public int GetRow(int yPos, int rowCount)
        {
            var row = (yPos - TrackPadding) / SectionHeight;
            // The result is clamped only from above, to the last row. Integer division truncates
            // toward zero, so y values just above TrackPadding still give row 0.
            return Math.Min(row, rowCount - 1);
        }

        /// <summary>
        /// Returns the rectangle of the tracking editor in view0
        /// </summary>
        /// <param name="canvasSize"></param>
        /// <returns></returns>
        public Rectangle GetTopTrackEditorRegion(Size canvasSize)
        {
            // Spans from the bottom of the timeline down to the splitter, to the right of the
            // track headers.
            return new Rectangle(HeaderWidth, TimelineHeight, canvasSize.Width - HeaderWidth, VerticalSplitPos - TimelineHeight);
        }

        /// <summary>
        /// Returns the rectangle of the tracking editor in view1
        /// </summary>
        /// <param name="canvasSize"></param>
        /// <returns></returns>
        public Rectangle GetBottomTrackEditorRegion(Size canvasSize)
        {
            int bottomY = (VerticalSplitPos + VerticalSplitterSize);
            // Starts just below the splitter bar and runs to the bottom of the canvas.
            return new Rectangle(HeaderWidth, VerticalSplitPos + VerticalSplitterSize, canvasSize.Width - HeaderWidth, canvasSize.Height - bottomY);
        }

        public void Scale(SizeF factor, BoundsSpecified specified)
        {
            // If only width is scaled, the spot sizes follow the width factor. If only height is
            // scaled, they follow the height factor. If both are scaled, the Size check below
            // replaces that with the smaller of the two. With factor (1.5, 1.25) on both axes,
            // SpotSize 6 becomes Math.Round(7.5) = 8 and DotSize 3 becomes 4. With no flags set,
            // the factor stays 1 and nothing changes.
            var largestFactor = 1.0f;
            if((specified & BoundsSpecified.Width) == BoundsSpecified.Width)
            {
                this.HeaderWidth = (int)Math.Round(this.HeaderWidth * factor.Width);
                this.FrameWidth = (int)Math.Round(this.FrameWidth * factor.Width);
                largestFactor = factor.Width;
            }
            if((specified & BoundsSpecified.Height) == BoundsSpecified.Height)
            {
                this.SectionHeight = (int)Math.Round(this.SectionHeight * factor.Height);
                this.TimelineHeight = (int)Math.Round(this.TimelineHeight * factor.Height);
                this.TrackPadding = (int)Math.Round(this.TrackPadding * factor.Height);
                largestFactor = factor.Height;
            }
            if((specified & BoundsSpecified.Size) == BoundsSpecified.Size)
            {
                largestFactor = Math.Min(factor.Width, factor.Height);
            }

            this.DotSize = (int)Math.Round(this.DotSize * largestFactor);
            this.SpotSize = (int)Math.Round(this.SpotSize * largestFactor);
        }


        #region - Appearance -
        [Category("Appearance")]
        public Color ActiveSpotBackground { get; set; }

        [Category("Appearance")]
        public Color TimelineBackground { get; set; }

        [Category("Appearance")]
        public Color TimelineSelectedBackground { get; set; }

        [Category("Appearance")]
        public Color TimelineLines { get; set; }

        [Category("Appearance")]
        public Color TimelineText { get; set; }
        [Category("Appearance")]
        public Color FrameSelected { get; set; }
        [Category("Appearance")]
        public Color TrackHeaderBackground { get; set; }
        [Category("Appearance")]
        public Color TrackHeaderGrid { get; set; }
        [Category("Appearance")]
        public Color TrackHeaderText { get; set; }

        [Category("Appearance")]
        public Color TrackHeaderSelectedBackground { get; set; }
        [Category("Appearance")]
        public Color TrackHeaderSelectedText { get; set; }
        [Category("Appearance")]
        public Color TrackSelectedBackground { get; set; }
        [Category("Appearance")]
        public Color OverlappingTrackAndFrameSelectedBackground { get; set; }

        [Category("Appearance")]
        public Color TrackIndicator { get; set; }

        [Category("Appearance")]
        public Color TrackEditorBackground { get; set; }
        [Category("Appearance")]
        public Color TrackEditorBackgroundAlt { get; set; }
        [Category("Appearance")]
        public Color TrackEditorGrid { get; set; }

        [Category("Appearance")]
        public Color SpotBackground { get; set; }
        [Category("Appearance")]
        public Color SpotBorder { get; set; }
        [Category("Appearance")]
        public Color SpotSelectedInner { get; set; }
        [Category("Appearance")]
        public float SpotSelectedInnerWidth { get; set; }
        [Category("Appearance")]
        public Color SpotSelectedOuter { get; set; }
        [Category("Appearance")]
        public float SpotSelectedOuterWidth { get; set; }
        /// <summary>
        /// Unlike its neighbours, this property has no Category attribute.
        /// </summary>
        public int SpotSelectedBorderOffset { get; set; }
        [Category("Appearance")]
        public Color SpotRemoving { get; set; }
        [Category("Appearance")]
        public Color SpotConnection { get; set; }
        #endregion

        #region - Layout -
        [Category("Layout")]
        public int FrameWidth { get; set; }        
        [Category("Layout")]
        public int HeaderWidth { get; set; }        
        [Category("Layout")]
        public int HeaderInteractionSize { get; set; }
        [Category("Layout")]
        public int SectionHeight { get; set; }
        [Category("Layout")]
        public int DotSize { get; set; }
        [Category("Layout")]
        public int SpotSize { get; set; }
        [Category("Layout")]
        public int TimelineHeight { get; set; }
        [Category("Layout")]
        public int TrackPadding { get; set; }
        

        [Category("Layout")]
        public float VerticalSplit { get; set; }

        /// <summary>
        /// Gets the Y-Pos of the split position.
        /// </summary>
        [Category("Layout")]
        public int VerticalSplitPos { get; set; }
        [Category("Layout")]
        public int VerticalSplitterSize { get; set; }

        [Category("Layout")]
        public TrackLayout[] TrackLayouts { get; private set; }
        #endregion

        #region - Internal Layout -
        public class TrackRowLayout
        {
            public int Top;
        }
        public class TrackLayout
        {
            /// <summary>
            /// Equals int.MaxValue and caps each track's row count in CreateTrackLayout.
            /// </summary>
            internal const int MaxRowCount = 2147483647;

            public int Top;
            public int Bottom { get { return this.Top + this.Height; } }
            public int TrackIndex;
            public Track Track;
            public TrackRowLayout[] Rows;
            public int Height;
            /// <summary>
            /// True for layouts built for the top pane, false for the bottom pane.
            /// </summary>
            public bool TopView;
        }
        #endregion

        #region - Behavior -
        [Category("Behavior")]
        public int FirstFrame { get; set; }

        [Category("Behavior")]
        public float FirstTrack { get; set; }

        [Category("Behavior")]
        public float LastTrack 
        { 
            get
            {
                // Picks the laid-out track whose Top is the lowest one still above the splitter.
                var lastLayout = TrackLayouts.Where(layout => layout.Top < VerticalSplitPos).OrderBy(layout => -layout.Top).FirstOrDefault();
                if(lastLayout == null)
                    return FirstTrack;                
                // Adds the fraction of that track's height lying above the splitter. With
                // TrackIndex 4, Top 180, Height 46 and split 203, the result is 4 + 23 / 46 = 4.5.
                return lastLayout.TrackIndex + ((float)(VerticalSplitPos - lastLayout.Top) / (float)(lastLayout.Height));
            }
        }

        /// <summary>
        /// Works backwards from a fractional last track to find the first track for the top pane,
        /// so that lastTrack ends at the splitter. The array is indexed as trackId - firstTrackId,
        /// which relies on PerformLayout placing the top-pane layouts first, starting at
        /// floor(FirstTrack).
        /// </summary>
        public float CalculateFirstTrack(float lastTrack)
        {
            int firstTrackId = (int)FirstTrack;
            int remainingHeight = VerticalSplitPos - TimelineHeight;
            int trackId = (int)lastTrack;
            int topLayoutCount = TrackLayouts.Count(layout => layout.TopView);
            // The requested track lies below the tracks currently laid out in the top pane. It is
            // replaced by the last laid-out one, and the skipped tracks' height is estimated as a
            // constant plus two padded rows per skipped track. lastTrack is then moved to that
            // track's last row.
            if(topLayoutCount <= trackId - firstTrackId)
            {
                int visibleTrackId = topLayoutCount - 1 + firstTrackId;
                remainingHeight -= 20 + (trackId - visibleTrackId) * (2 * TrackPadding + 2 * SectionHeight);
                trackId = visibleTrackId;
                lastTrack = trackId + 1;
                if(TrackLayouts[trackId - firstTrackId].Track.RowCount > 0)
                    lastTrack -= 1f / TrackLayouts[trackId - firstTrackId].Track.RowCount;
            }
            var lastLayout = TrackLayouts[trackId - firstTrackId];
            // Converts the fractional part to a row index, clamped to the track's rows. For
            // RowCount 4 and lastTrack 2.5, ceil(4 * 0.5) gives row 2.
            int rowId = (int)Math.Max(0, Math.Min(lastLayout.Track.RowCount - 1, Math.Ceiling(lastLayout.Track.RowCount * (lastTrack - trackId))));
            while(remainingHeight > 0)
            {
                // Height from the track's top down to the bottom of row rowId.
                int heightOfTrack = lastLayout.Rows[rowId].Top + SectionHeight - lastLayout.Top;
                if(heightOfTrack < remainingHeight)
                {
                    // The whole track fits in the remaining height, so it is consumed and the walk
                    // continues upward from the last row of the previous track.
                    remainingHeight -= heightOfTrack + TrackPadding;
                    trackId--;

                    if(trackId < firstTrackId)
                    {
                        // Clamp to first visible track.
                        trackId = firstTrackId;
                        rowId = 0;
                        break;
                    }

                    lastLayout = TrackLayouts[trackId - firstTrackId];
                    rowId = Math.Max(0, lastLayout.Track.RowCount - 1);
                }
                else
                {
                    // The remaining height ends inside this track, so rowId moves up by the number
                    // of whole rows that height covers.
                    int additionalDragOffset = remainingHeight / SectionHeight;
                    rowId = Math.Max(0, rowId - additionalDragOffset);
                    break;
                }
            }
            if(TrackLayouts[trackId - firstTrackId].Track.RowCount > 0)
                return trackId + (float)(rowId + 1) / TrackLayouts[trackId - firstTrackId].Track.RowCount;
            return trackId;
        }

        [Category("Behavior")]
        public float FirstTrack2 { get; set; }

        [Category("Behavior")]
        public int SplitTrack { get; set; }
        [Category("Behavior")]
        public int VerticalScrollResolution { get; private set; }
        #endregion



        internal void PerformLayout(TrackEditorControl parent)
        {
            // Layout is skipped for a missing or disposed control. TrackLayouts then keeps its
            // previous value.
            if (parent == null || parent.IsDisposed)
                return;
                         
            TrackEditorProperties properties = parent.Properties;
            TrackEditorModel model = parent.Model;

            Size clientSize = parent.Canvas.Size;

            int framesToShow = (clientSize.Width - properties.HeaderWidth) / properties.FrameWidth;

            var trackLayoutList = new List<TrackLayout>();

            if (model != null)
            {
                // Top-pane layouts are added before bottom-pane ones. CalculateFirstTrack depends
                // on this order.
                CreateTrackLayout(trackLayoutList, model, TimelineHeight, VerticalSplitPos, FirstTrack, true);
                CreateTrackLayout(trackLayoutList, model, VerticalSplitPos + VerticalSplitterSize, clientSize.Height, FirstTrack2, false);
            }

            TrackLayouts = trackLayoutList.ToArray();

            if (model != null )
            {
                HScrollBar hScrollbar = parent.Controls["m_hScrollbar"] as HScrollBar;

                // The last frame that can be scrolled to the left edge. With 100 frames and 60
                // visible, this is 40.
                int maxFrame = Math.Max(0, model.FrameCount - framesToShow);

                // With FrameCount 0, Min gives -1 and Max raises it to 0.
                model.CurrentFrame = Math.Max(0, Math.Min(model.CurrentFrame, model.FrameCount - 1));

                // The first frame is kept at or below the last scrollable frame and
                // never below zero.
                properties.FirstFrame = Math.Max(0, Math.Min(properties.FirstFrame, maxFrame));
                // A WinForms scroll bar can reach at most Maximum - LargeChange + 1, so this
                // setting lets Value reach exactly maxFrame.
                hScrollbar.Maximum = maxFrame + hScrollbar.LargeChange - 1;
                hScrollbar.Value = properties.FirstFrame;
                hScrollbar.Visible = maxFrame > 0;

                // The scroll bars are looked up by control name and must exist under these names.
                VScrollBar vScrollbar1 = parent.Controls["m_vScrollbar"] as VScrollBar;
                VScrollBar vScrollbar2 = parent.Controls["m_vScrollbar2"] as VScrollBar;

                // The vertical scroll range is measured in VerticalScrollResolution steps per
                // track, with at least one track's worth of range. For example, 100 * (5 - 1) =
                // 400.
                int maxRow = VerticalScrollResolution * Math.Max(1, model.TrackCount - 1);
                vScrollbar1.Maximum = maxRow + vScrollbar1.LargeChange;
                vScrollbar1.Value = Math.Min(vScrollbar1.Value, maxRow);

                vScrollbar2.Maximum = maxRow + vScrollbar2.LargeChange;
                vScrollbar2.Value = Math.Min(vScrollbar2.Value, maxRow);
            }
        }

        public int CalculateYOffset(TrackEditorModel trackEditorModel, bool top)
        {
            var trackStep = top ? FirstTrack : FirstTrack2;
            return CalculateYOffset(trackEditorModel, trackStep);
        }

        /// <summary>
        /// Turns the fractional part of trackStep into the number of pixels the starting track is
        /// scrolled above the pane top. A 4-row track at step 2.5 hides floor(4 * 0.5) = 2 rows,
        /// giving 3 + 20 = 23 with the default sizes.
        /// </summary>
        int CalculateYOffset(TrackEditorModel trackEditorModel, float trackStep)
        {
            int trackIndex = (int)Math.Floor(trackStep);
            // No offset is applied for an index outside the tracks, for a track with at most one
            // row, or for a fraction smaller than one row.
            if (trackIndex < 0 || trackIndex >= trackEditorModel.TrackCount)
                return 0;

            var track = trackEditorModel.GetTrack(trackIndex);
            if (track.RowCount <= 1)
                return 0;

            float percent = trackStep - trackIndex;
            int numberOfRows = (int)Math.Floor(track.RowCount * percent);
            if (numberOfRows <= 0)
                return 0;
            return TrackPadding + numberOfRows * SectionHeight;
        }

        /// <summary>
        /// Creates a list of track layouts to view.
        /// </summary>
        private void CreateTrackLayout(List<TrackLayout> trackLayoutList, TrackEditorModel trackEditorModel, int y, int endY, float trackStep, bool top)
        {
            int trackCount = trackEditorModel.TrackCount;

            // A negative step starts at the first track. A step past the last track adds no
            // layouts.
            int trackIndex = Math.Max(0, (int)Math.Floor(trackStep));
            if(trackIndex >= trackCount)
                return;

            // Moves the start up so that rows scrolled past are drawn above the pane top.
            y -= CalculateYOffset(trackEditorModel, trackStep);

            for (; y < endY && trackIndex < trackCount; trackIndex++)
            {
                var track = trackEditorModel.GetTrack(trackIndex);

                // Every track gets at least one row, even with RowCount 0.
                int rowCount = Math.Min(Math.Max(track.RowCount, 1), TrackLayout.MaxRowCount);
                var rows = new TrackRowLayout[rowCount];
                for (int i = 0; i < rowCount; i++)
                    rows[i] = new TrackRowLayout{ Top = y + TrackPadding + i * SectionHeight };
                // Height covers padding above and below the rows. Three rows with padding 3 and
                // section height 10 give 6 + 30 = 36.
                var layout = new TrackLayout { Track = track, TrackIndex = trackIndex, Top = y, Rows = rows, Height = TrackPadding * 2 + rowCount * SectionHeight, TopView = top };
                trackLayoutList.Add(layout);
                y += layout.Height;
            }
        }
    }
}
