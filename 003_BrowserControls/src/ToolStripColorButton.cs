using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// A ToolStripButton that displays a solid color image and triggers a 
    /// color picker dialog when clicked.
    /// </summary>
    [DefaultEvent("ActiveColorChanged")]
    public class ToolStripColorButton : ToolStripButton, INotifyPropertyChanged
    {
        public ToolStripColorButton()
        {
            // Set before Image exists, so the setter creates the 14 by 14 bitmap. The constructor
            // then replaces it with a fresh blank bitmap, so the initial image does not show the
            // transparent fill.
            ActiveColor = Color.Transparent;
            // Create an initial image to draw the active color into.
            Image = new Bitmap(14, 14);
            ImageScaling = ToolStripItemImageScaling.None;
        }

        public Color ActiveColor
        {
            get {
                return m_activeColor;
            }

            set {
                // Assigning an equal color does not redraw or raise events.
                if (m_activeColor != value) {
                    m_activeColor = value;

                    // Respond to color changes by drawing a rectangle
                    // with the active color into the button image.
                    if (Image == null)
                        Image = new Bitmap(14, 14);
                    // Paints straight into the current image bitmap, covering all of it.
                    using (Graphics graphics = Graphics.FromImage(Image)) {
                        using (Brush colorBrush = new SolidBrush(m_activeColor)) {
                            graphics.FillRectangle(colorBrush, 0, 0, Image.Width, Image.Height);
                        }
                    }
                    Invalidate();
                    // Raised only after the image is repainted, so handlers see the new color
                    // drawn.
                    OnActiveColorChanged(EventArgs.Empty);
                }
            }
        }

        // Prevent Designer from changing the image
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Image Image
        {
            get {
                return base.Image;
            }

            set {
                base.Image = value;
            }
        }

        public event System.EventHandler ActiveColorChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnActiveColorChanged(EventArgs e)
        {
            // Both the plain event and PropertyChanged fire for data-binding clients.
            if (ActiveColorChanged != null)
                ActiveColorChanged(this, e);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("ActiveColor"));
        }


        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // The dialog is never disposed here.
            ColorDialog colorDialog = new ColorDialog();
            colorDialog.FullOpen = true;
            colorDialog.Color = ActiveColor;
            // Owner must be set; a button with no owning strip throws here. Cancelling leaves
            // ActiveColor unchanged.
            if (colorDialog.ShowDialog(Owner.FindForm()) == DialogResult.OK)
                ActiveColor = colorDialog.Color;
        }

        /// <summary>
        /// We want a bit of padding between the image and the button edges.
        /// However this should not affect our shrink (or growth) ability.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            // Fixed at 22 by 22 whatever the constraint, leaving 4 pixels of space around the
            // 14-pixel swatch.
            return new Size(22, 22);
        }

        private Color m_activeColor;
    }
}
