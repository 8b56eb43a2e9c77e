/*
 * TrackEditorControl is a Panel that hosts a drawing canvas, a horizontal frame scrollbar and two
 * vertical scrollbars, one for each pane of a vertical split. The shared TrackEditorLayoutEngine
 * sizes these children, decides whether the lower pane is shown and sets VerticalSplitPos before
 * it asks the properties to lay out tracks. Scrollbar changes write FirstFrame, FirstTrack or
 * FirstTrack2 into the properties, then re-layout and repaint. GetEditorPosition turns a client
 * point into the track, row, frame, section and spot under it, and GetEditorPositions goes the
 * other way, from a spot to its on-screen centres.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Xml.Linq;

namespace calnera.trackeditor
{
    [DesignerCategory("Generic")]
    public partial class TrackEditorControl : Panel 
    {
        public TrackEditorControl() {

            // Properties is assigned before the child controls exist, so it is never null once the
            // control is built.
            m_properties = new TrackEditorProperties();
			InitializeComponent();
        }

        public override LayoutEngine LayoutEngine {
            // All controls share the single engine instance.
            get { return TrackEditorLayoutEngine.Instance; }
        }

        public TrackEditorCanvas Canvas {
            get { return m_canvas; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackEditorProperties Properties {
            get { return m_properties; }
            // Assigning null installs default properties. Only the canvas is repainted here, and
            // no track layout is run.
            set {
                if (value == null) 
                    m_properties = new TrackEditorProperties();
                else 
                    m_properties = value;

				m_canvas.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TrackEditorModel Model {
			get { return m_model; }
			set {
				// The handler is detached from the old model so that its changes stop re-laying
				// out this control.
				if (m_model != null) {
					m_model.ModelChanged -= handleModelChanged;
				}

				m_model = value;

				if (m_model != null) {
					m_model.ModelChanged += handleModelChanged;
					m_properties.PerformLayout(this);
				}

				Invalidate();
			}
		}

        public TrackEditorPosition GetEditorPosition(Point point) {
            TrackEditorPosition position = new TrackEditorPosition();
            position.Point = point;

            TrackEditorProperties editorProperties = m_properties;
            TrackEditorModel editorModel = m_model;

            // verticalSplitBottom is the first pixel row below the splitter.
            int verticalSplitBottom = editorProperties.VerticalSplitPos + editorProperties.VerticalSplitterSize;

			// The comparisons are strict, so a point exactly on HeaderWidth or TimelineHeight is
			// not in the timeline, the header or the editor. The header border test applies only
			// within the timeline band.
			position.InTimeline = point.X > editorProperties.HeaderWidth && point.Y < editorProperties.TimelineHeight;
            position.InTrackHeader = point.X < editorProperties.HeaderWidth && point.Y > editorProperties.TimelineHeight;
            position.OnTrackHeaderBorder = point.Y < editorProperties.TimelineHeight && Math.Abs(point.X - editorProperties.HeaderWidth) < editorProperties.HeaderInteractionSize;
            position.InTrackEditor = point.X > editorProperties.HeaderWidth && point.Y > editorProperties.TimelineHeight;
            position.InVerticalSplitter = point.Y >= editorProperties.VerticalSplitPos && point.Y < verticalSplitBottom;
            position.Frame = editorProperties.GetFrame(point.X);

            TrackEditorProperties.TrackLayout trackLayout = null;
            // The upper pane takes the first layout spanning Y. The lower pane only considers
            // layouts whose Top is below VerticalSplitPos. A point inside the splitter gets no
            // track.
            if (point.Y < editorProperties.VerticalSplitPos) {
                trackLayout = editorProperties.TrackLayouts.FirstOrDefault((x) => x.Top < point.Y && (x.Top + x.Height) > point.Y);
            }
			if (point.Y > verticalSplitBottom) {
				trackLayout = editorProperties.TrackLayouts.FirstOrDefault((x) => x.Top > editorProperties.VerticalSplitPos && x.Top < point.Y && (x.Top + x.Height) > point.Y);
			}

            if (trackLayout != null) {
				position.Track = trackLayout.Track;
                position.TrackIndex = trackLayout.TrackIndex;
                position.TrackY = trackLayout.Top;

                // The row is computed from Y relative to the track's top, and the spot centre
                // snaps to that row and frame.
                int row = editorProperties.GetRow(point.Y - position.TrackY, trackLayout.Rows.Length);
                int frameCenter = editorProperties.GetFrameCenter(position.Frame);
                int rowCenter = editorProperties.GetRowCenter(row) + position.TrackY;
                position.SpotCenter = new Point(frameCenter, rowCenter);

                // This fills Section, Spot and ClosestSection for the hit row and frame.
                FindSpot(position, row);
            }

            return position;
        }

        /// <summary>
        /// This yields one position for each layout showing the track, so a track visible in both
        /// panes yields two. The row comes from section.Row and not from a point. This is an
        /// iterator, so nothing runs until it is enumerated.
        /// </summary>
        public IEnumerable<TrackEditorPosition> GetEditorPositions(Track track, Section section, Spot spot) {
            TrackEditorProperties properties = m_properties;
            TrackEditorModel editorModel = m_model;

            int verticalSplitTop = properties.VerticalSplitPos;
            int verticalSplitBottom = properties.VerticalSplitPos + properties.VerticalSplitterSize;

            var trackLayouts = properties.TrackLayouts.Where(layout => layout.Track == track);
            if (trackLayouts != null) {
                foreach (var trackLayout in trackLayouts) {
                    TrackEditorPosition position = new TrackEditorPosition();
                    position.InTimeline = false;
                    position.InTrackHeader = false;
                    position.OnTrackHeaderBorder = false;
                    position.InTrackEditor = true;
                    position.InVerticalSplitter = false;
                    position.Track = track;
                    position.Section = section;
                    position.ClosestSection = section;
                    position.Spot = spot;
                    position.Frame = spot.Frame;

                    position.TrackIndex = trackLayout.TrackIndex;
                    position.TrackY = trackLayout.Top;

                    int row = section.Row;
                    int frameCenter = properties.GetFrameCenter(position.Frame);
                    int rowCenter = properties.GetRowCenter(row) + position.TrackY;
                    position.SpotCenter = new Point(frameCenter, rowCenter);

                    position.Point = position.SpotCenter;

                    yield return position;
                }
            }
        }

        /// <summary>
        /// If any current layout already has this track index, nothing scrolls. Otherwise the value
        /// is index times VerticalScrollResolution, clamped. For example, a resolution of 10 and an
        /// index of 3.5 give 35, keeping the fraction.
        /// </summary>
        public void ScrollToTrack(float index) {
			int intIndex = (int)index;

			if ( m_properties.TrackLayouts.Any((x) => x.TrackIndex == intIndex) ) {
                return;
			}

			index *= m_properties.VerticalScrollResolution;
            m_vScrollbar.Value = (int)Math.Max(Math.Min(index, m_vScrollbar.Maximum), m_vScrollbar.Minimum);
		}

        public void ScrollTrackToTop(float index) {
			// This is the same conversion as ScrollToTrack, but it scrolls even when the track is
			// already visible.
			index *= m_properties.VerticalScrollResolution;
			m_vScrollbar.Value = (int)Math.Max (Math.Min (index, m_vScrollbar.Maximum), m_vScrollbar.Minimum);
		}

		public void ScrollToFrame(int frame) {
            int linesOnScreen = Canvas.FrameCount;

            // The view is recentred only when the frame lies outside [FirstFrame, FirstFrame +
            // FrameCount). With FirstFrame 0, 20 frames on screen and frame 50, FirstFrame becomes
            // 40. It never goes below 0.
            if (frame < Properties.FirstFrame || frame >= Properties.FirstFrame + linesOnScreen) {
				Properties.FirstFrame = Math.Max(0, frame - (linesOnScreen / 2));
			}

			// The scrollbar is synced to FirstFrame clamped to its range. When the value changes,
			// handleHScrollbarValueChanged writes it back to FirstFrame.
			m_hScrollbar.Value = Math.Max(m_hScrollbar.Minimum, Math.Min(m_hScrollbar.Maximum, m_properties.FirstFrame));
            m_canvas.Invalidate();
		}

        public void ScrollToTrackPosition(TrackEditorPosition position) {
            // If IndexOfTrack returns a negative index, nothing scrolls.
            float trackIndex = m_model.IndexOfTrack(position.Track);

            if (trackIndex >= 0) {
				if (position.ClosestSection != null && position.Track.RowCount > 0) {
					// The row becomes a fraction of a track. For example, track 2, row 1 of 4
					// gives 2.25. Frame scrolling only happens when there is a closest section.
					trackIndex += (float)position.ClosestSection.Row / (float)position.Track.RowCount;
					ScrollToFrame(position.Frame);
				}

				ScrollToTrack(trackIndex);
                m_canvas.Invalidate();
			}
		}

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
            base.ScaleControl(factor, specified);
            
            // The editor's metrics are scaled together with the control for DPI or font changes.
            m_properties.Scale(factor, specified);
        }

        #region Utility
        /// <summary>
        /// Section is the first section on this row containing the frame, and Spot is the spot at
        /// exactly that frame, which may be null. When no section contains the frame, Section stays
        /// null and ClosestSection falls back to the extended range, which includes the gap after
        /// merges.
        /// </summary>
        private void FindSpot(TrackEditorPosition position, int row) {
            if (position.Track != null) {
                int frame = position.Frame;
                position.Section = position.Track.Sections.FirstOrDefault((x) => x.Row == row && x.ContainsFrame(frame));

                if (position.Section != null) {
                    position.Spot = position.Section.Spots.FirstOrDefault((x) => x.Frame == frame);
                    position.ClosestSection = position.Section;
                }
                else {
                    position.ClosestSection = position.Track.Sections.FirstOrDefault((x) => x.Row == row && x.ExtendedContainsFrame(frame));
                }
            }
        }

        private void handleModelChanged(object sender, System.EventArgs e) {
            // Any model change re-lays out the tracks and repaints.
            m_properties.PerformLayout(this);
			m_canvas.Invalidate();
		}
        #endregion Utility

        #region Initialization
        /// <summary>
        /// The child names matter because TrackEditorLayoutEngine looks the children up by these
        /// names, so renaming one breaks layout. Both vertical scrollbars share one handler, which
        /// tells them apart by sender.
        /// </summary>
        private void InitializeComponent() {
			m_canvas = new TrackEditorCanvas();
			m_hScrollbar = new HScrollBar();
			m_vScrollbar = new VScrollBar();
			m_vScrollbar2 = new VScrollBar();
			SuspendLayout();

			// 
			// m_canvas
			// 
			m_canvas.Name = "m_canvas";
			m_canvas.Owner = this;
			m_canvas.MouseWheel += handleMouseWheel;

			// 
			// m_hScrollbar
			// 
			m_hScrollbar.Name = "m_hScrollbar";
			m_hScrollbar.LargeChange = 1;
			m_hScrollbar.ValueChanged += handleHScrollbarValueChanged;

			// 
			// m_vScrollbar
			// 
			m_vScrollbar.Name = "m_vScrollbar";
			m_vScrollbar.ValueChanged += handleVScrollbarValueChanged;

			// 
			// m_vScrollbar2
			// 
			m_vScrollbar2.Name = "m_vScrollbar2";
			m_vScrollbar2.ValueChanged += handleVScrollbarValueChanged;

			// 
			// TrackEditorControl
			// 
			Controls.Add(m_canvas);
			Controls.Add(m_hScrollbar);
			Controls.Add(m_vScrollbar);
			Controls.Add(m_vScrollbar2);

			ResumeLayout(false);
        }

        /// <summary>
        /// The wheel scrolls the upper pane, one track a notch, within the scroll bar's range.
        /// </summary>
        private void handleMouseWheel(object sender, MouseEventArgs e) {
            // The integer division counts whole notches, so a delta under 120 moves nothing. A
            // positive delta, meaning wheel up, lowers the value by one resolution step per notch.
            int value = m_vScrollbar.Value - e.Delta / SystemInformation.MouseWheelScrollDelta * m_properties.VerticalScrollResolution;
            m_vScrollbar.Value = Math.Max(Math.Min(value, m_vScrollbar.Maximum), m_vScrollbar.Minimum);
        }

        private void handleHScrollbarValueChanged(object sender, System.EventArgs e) {
            m_properties.FirstFrame = m_hScrollbar.Value;
            m_canvas.Invalidate();
        }

        private void handleVScrollbarValueChanged(object sender, System.EventArgs e) {
            if (sender == m_vScrollbar)
                m_properties.FirstTrack = m_vScrollbar.Value / (float)m_properties.VerticalScrollResolution;
            if (sender == m_vScrollbar2)
                m_properties.FirstTrack2 = m_vScrollbar2.Value / (float)m_properties.VerticalScrollResolution;

            Properties.PerformLayout(this);
			m_canvas.Invalidate();
		}
        #endregion Initialization

        #region Members
        private TrackEditorModel m_model;
        private TrackEditorCanvas m_canvas;
        private TrackEditorProperties m_properties;
        private HScrollBar m_hScrollbar;
        private VScrollBar m_vScrollbar;
        private VScrollBar m_vScrollbar2;
        #endregion
    }

	#region TrackEditorLayoutEngine
	/// <summary>
	/// The engine positions the canvas and scrollbars and works out the split between the two
	/// panes.
	/// </summary>
	internal class TrackEditorLayoutEngine : LayoutEngine {

		public static LayoutEngine Instance = new TrackEditorLayoutEngine();

        #region LayoutEngine
        public override bool Layout (object container, LayoutEventArgs layoutEventArgs) {
			// The container must be a TrackEditorControl with the named children, because nothing
			// here handles a missing one.
			TrackEditorControl control = container as TrackEditorControl;
			TrackEditorProperties properties = control.Properties;
			var size = control.ClientSize;

			Control canvas = control.Controls ["m_canvas"];
			Control hScrollbar = control.Controls ["m_hScrollbar"];
			Control vScrollbar = control.Controls ["m_vScrollbar"];
			Control vScrollbar2 = control.Controls ["m_vScrollbar2"];

			int timelineHeight = properties.TimelineHeight;

            // CANVAS (underneath all
            canvas.Top = 0;
			canvas.Left = 0;
			// The canvas gives up the scrollbars' thickness only when they are visible.
			canvas.Height = hScrollbar.Visible ? size.Height - hScrollbar.Height : size.Height;
			canvas.Width = vScrollbar.Visible ? size.Width - vScrollbar.Width : size.Width;

            // The split sits at the VerticalSplit fraction of canvas height, less half the
            // splitter. For example, 0.5 × 600 − 6/2 = 297.
            var vSplitHeight = (int)(properties.VerticalSplit * canvas.Height) - properties.VerticalSplitterSize / 2;
            // The lower pane is shown only when the split is more than 30 pixels from both edges.
            // Otherwise VerticalSplitPos becomes the canvas height and the whole canvas is the
            // upper pane.
            var vSplitVisible = vSplitHeight > 30 && vSplitHeight < canvas.Height - 30;

            vScrollbar2.Visible = vSplitVisible;
            properties.VerticalSplitPos = vSplitVisible ? vSplitHeight : canvas.Height;

			// On Top of Canvas, vertical and horizontal Scrollbars on right and botom
			if (hScrollbar.Visible) {
				hScrollbar.Left = 0;
				hScrollbar.Top = canvas.Height;
				hScrollbar.Width = canvas.Width;
			}
			if (vScrollbar.Visible) {
				vScrollbar.Left = canvas.Width;
				vScrollbar.Top = 0;
				vScrollbar.Height = vSplitVisible ? vSplitHeight : canvas.Height;
            }
            if (vScrollbar2.Visible)
            {
				vScrollbar2.Left = canvas.Width;
				// The lower scrollbar starts below the splitter and fills the rest of the canvas
				// height.
				vScrollbar2.Top = vSplitHeight + properties.VerticalSplitterSize;
				vScrollbar2.Height = canvas.Height - vSplitHeight - properties.VerticalSplitterSize;
            }

            // Tracks are laid out only after VerticalSplitPos is set, because the track layout
            // depends on it.
            properties.PerformLayout(control);

			// Returning false tells WinForms that the parent does not need to lay out again.
			return false;
		}
		#endregion
    }
    #endregion
}
