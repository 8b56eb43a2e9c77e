using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace importhandler.controls
{
    /// <summary>
    /// A clickable link that opens a context menu.
    /// </summary>
    /// <remarks>
    /// 
    /// Create a context menu and call:
    /// <code>
    /// 	// assign context menu to control
	/// 	m_contextMenuControl = contextMenuStrip;
	/// 
	/// 	// hook up label to context menu
	/// 	m_label.ContextMenuStrip = m_contextMenuControl;
    /// </code>
    /// 
    /// </remarks>
    [System.ComponentModel.DesignerCategory("Generic")]
	class ContextMenuLabel : Label
	{
		/// <summary>
		/// Initializes a new instance of the ContextMenuLabel class.
		/// </summary>
        public ContextMenuLabel()
		{
            Init();
		}

		/// <summary>
		/// Initializes a new instance of the ContextMenuLabel class with the specified text.
		/// </summary>
		/// <param name="text">The initial text.</param>
        public ContextMenuLabel(string text)
		{
            Init();
			Text = text;
		}

        public override Size GetPreferredSize(Size proposedConstraints)
        {
            var size = base.GetPreferredSize(proposedConstraints);
            if (Image != null)
            {
                // Makes room for the arrow drawn at the bottom right. With the 7 pixel arrow the
                // width grows by 11 pixels.
                size.Width += 4 + Image.Width;
            }
            return size;
        }

        protected override void OnClick(EventArgs args)
        {
            // Click handlers run before the menu opens, so they can still change ContextMenuStrip.
            base.OnClick(args);
            // display the context menu at the left/bottom border of the label
            if (ContextMenuStrip != null)
            {
                // The point is in label coordinates, so the menu's top-left corner sits at the
                // label's bottom-left.
                ContextMenuStrip.Show(this, new Point(0, Height));
            }
        }

        private void Init()
        {
            // AutoSize makes the GetPreferredSize override decide the width.
            AutoSize = true;
            Cursor = Cursors.Hand;
            ForeColor = SystemColors.HotTrack;
            Image = CreateAnchorImage();
            ImageAlign = ContentAlignment.BottomRight;
        }

        private static Image CreateAnchorImage()
        {
            // A transparent 7 by 4 ARGB bitmap holding a downward-pointing triangle: the top edge
            // runs from (0,0) to (7,0) with the tip at (3,4).
            var bitmap = new Bitmap(7, 4, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                Point[] points = {new Point(0, 0), new Point(3, 4), new Point(7, 0)};
                g.FillPolygon(Brushes.Black, points);
            }
            return bitmap;
        }
    }
}
