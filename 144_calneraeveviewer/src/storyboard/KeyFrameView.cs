/*
 * Shows one storyboard keyframe as a small card: a thumbnail of the keyframe's bookmark, its start
 * time and an icon for each interpolation channel that is not None. Assigning Model subscribes to
 * the keyframe's PropertyChanged and refreshes the card at once, and every later change runs the
 * same refresh. Clicks, double clicks and menu commands on the card or any child go to the owning
 * Storyboard, which handles selecting, restoring, inserting, replacing and removing. The selected
 * and transition states only change how the background and border are painted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EveCore3;

namespace calnera.eveviewer.storyboard
{
    internal partial class KeyFrameView : UserControl
    {
        /// <summary>
        /// Owning storyboard; every user action on this card is forwarded to it.
        /// </summary>
        private Storyboard m_parent;
        private bool m_selected;
        private bool m_showTransition;

        private ToolTip m_toolTip = new ToolTip();
        private Keyframe m_model;

        public KeyFrameView(Storyboard storyboard)
        {
            InitializeComponent();
            m_parent = storyboard;

            this.ResizeRedraw = true; // needed for the transition border
        }

        public bool ShowTransition
        {
            get { return m_showTransition; }
            set
            {
                // Padding and width change only when the value really flips; otherwise each
                // repeated set would widen or shrink the card by another 20 pixels.
                if (m_showTransition != value)
                {
                    m_showTransition = value;

                    SuspendLayout();
                    // The extra 20 pixels of right padding match the 20 pixels added to the width,
                    // so the child controls keep their size while a strip opens on the right for
                    // the transition arrow.
                    Padding = m_showTransition ? new Padding(1, 1, 21, 1) : new Padding(1);
                    Width += m_showTransition ? 20 : -20;

                    ResumeLayout(true);
                }
            }
        }

        public bool Selected
        {
            get { return m_selected; }
            set
            {
                if (m_selected != value)
                {
                    m_selected = value;
                    // Border and fill colors depend on m_selected, so the card must repaint.
                    Invalidate(); // force redraw
                }
            }
        }

        public Keyframe Model
        {
            get { return m_model; }
            set
            {
                if (m_model != value)
                {
                    // The old keyframe is unsubscribed first so the view never reacts to two
                    // models.
                    if (m_model != null)
                    {
                        m_model.PropertyChanged -= OnModelPropertyChanged;
                    }
                    m_model = value;
                    if (m_model != null)
                    {
                        m_model.PropertyChanged += OnModelPropertyChanged;
                    }
                }
                // The refresh runs even when the same keyframe is assigned again, so re-setting
                // Model forces an update; a null property name stands for all properties.
                OnModelPropertyChanged(value, new System.ComponentModel.PropertyChangedEventArgs(null));
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            var bounds = ClientRectangle;
            // DrawRectangle covers Width+1 by Height+1 pixels, so shrinking by one keeps the right
            // and bottom border lines inside the control.
            bounds.Height -= 1;
            bounds.Width -= 1;

            Point[] endPoints = null;
            // draw transition 
            if (m_showTransition)
            {
                // With a 150-pixel client width, bounds go from 149 to 129 wide, and the arrow
                // spans x 129 to 149 with its tip at half the thumbnail's height.
                bounds.Width -= 20; // leave some space
                var transitionEndpoint = new Rectangle(bounds.Right, thumbnail.Top, 20, thumbnail.Height - 1);
                endPoints = new[]
                {
                    new Point(transitionEndpoint.Left, transitionEndpoint.Top),
                    new Point(transitionEndpoint.Left + 5, transitionEndpoint.Top),
                    new Point(transitionEndpoint.Right, transitionEndpoint.Top + transitionEndpoint.Height / 2),
                    new Point(transitionEndpoint.Left + 5, transitionEndpoint.Bottom),
                    new Point(transitionEndpoint.Left, transitionEndpoint.Bottom)
                };
            }

            Color borderColor = m_selected ? Color.FromArgb(0x33, 0x99, 0xff) : SystemColors.ControlDark;
            Color bgColor = m_selected ? Color.FromArgb(0xc2, 0xe0, 0xff) : SystemColors.Control;

            using (var pen = new Pen(borderColor))
            using (var fill = new SolidBrush(bgColor))
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The fill is painted before the outlines; the arrow's lines leave its left edge
                // open, so box and arrow read as one shape.
                e.Graphics.FillRectangle(fill, bounds);
                if (endPoints != null)
                {
                    e.Graphics.FillPolygon(fill, endPoints);
                }
                e.Graphics.DrawRectangle(pen, bounds);
                if (endPoints != null)
                {
                    e.Graphics.DrawLines(pen, endPoints);
                }
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            m_parent.SelectedItem = this;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // Base is not called, so DoubleClick handlers attached to this control are not raised.
            m_parent.RestoreKeyFrame(this);
        }


        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (m_model != null)
            {
                UpdateThumbnail();
                // Setting ShowTransition here resizes the card whenever TransitionEnabled flips.
                ShowTransition = m_model.TransitionEnabled;
                if (m_model.TransitionEnabled)
                {
                    // Shows the short start time followed by the duration, as "start (+duration)";
                    // the tooltip carries the long forms.
                    m_timeLabel.Text = String.Format("{0} (+{1})",
                            m_model.StartTime.ToFormattedString(false),
                            m_model.TimeSpanDuration.ToFormattedString(false));

                    m_toolTip.SetToolTip(m_timeLabel, String.Format("{0} (+{1})",
                            m_model.StartTime.ToLongFormattedString(true, false),
                            m_model.TimeSpanDuration.ToLongFormattedString(false, false)));
                }
                else
                {
                    m_timeLabel.Text = m_model.StartTime.ToFormattedString(false);
                    m_toolTip.SetToolTip(m_timeLabel, m_model.StartTime.ToLongFormattedString(true, false));
                }

                // Each channel icon is visible only when its mode is not None.
                UpdateIntepolationImage(m_cameraImage, m_model.CameraMode);
                UpdateIntepolationImage(m_frameImage, m_model.FrameMode);
                UpdateIntepolationImage(m_opacityImage, m_model.OpacityMode);
                UpdateIntepolationImage(m_slicesImage, m_model.SlicesMode);
            }
            else
            {
                // With no model only the thumbnail is cleared; the time label, tooltip and icons
                // keep their earlier values.
                thumbnail.Image = null;
            }
        }


        private void handleInsertClick(object sender, EventArgs e)
        {
            m_parent.InsertBefore(this);
        }

        private void handleReplaceClick(object sender, EventArgs e)
        {
            m_parent.ReplaceKeyFrame(this);
            // The thumbnail is rebuilt right after the storyboard's replace call, without waiting
            // for a PropertyChanged.
            UpdateThumbnail();
        }

        private void handleRemoveClick(object sender, EventArgs e)
        {
            m_parent.RemoveKeyFrame(this);
        }

        private void handleChildClick(object sender, EventArgs e)
        {
            m_parent.SelectedItem = this;
        }

        private void handleChildDoubleClick(object sender, EventArgs e)
        {
            m_parent.RestoreKeyFrame(this);
        }

        /// <summary>
        /// Needs a non-null m_model; the new image is set before the old one is disposed, so the
        /// picture box never shows a disposed image.
        /// </summary>
        private void UpdateThumbnail()
        {
            var oldImage = thumbnail.Image;
            thumbnail.Image = m_model.Bookmark.CreateThumbnail();
            if (oldImage != null)
            {
                oldImage.Dispose();
            }
        }

        private void UpdateIntepolationImage(Label image, InterpolationMode value)
        {
            image.Visible = value != InterpolationMode.None;
        }

        private void m_contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Opening the menu selects this card first, so Insert, Replace and Remove act on the
            // card the user sees as selected.
            m_parent.SelectedItem = this;
        }
    }
}
