/*
 * Lets the user draw palette values with the mouse. A plain left press claims focus and writes the
 * value under the cursor. Each move while focused writes values along the straight segment from
 * the previous mouse position. Release drops focus and raises ModelModified. The previous position
 * is kept in m_lastMousePos, which the press sets and every write updates, and every active and
 * visible palette of the model receives the same values.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace calnera.curvecontrol
{
    #region Palette Tool
    public class PaletteTool : ToolBase
    {
        #region Fields
        /// <summary>
        /// View-space position of the previous write, already clamped to the view; it is the start
        /// of the next interpolated segment.
        /// </summary>
        private Point m_lastMousePos;

        private PaletteModel m_model;
        #endregion
        #region Constructor
        public PaletteTool(PaletteModel model)
        {
            m_model = model;
        }
        #endregion

        public override void handleMouseDown(object s, CursorMouseEvent e)
        {
            base.handleMouseDown(s, e);

            // Only an unmodified left press that obtains focus starts a stroke; its setValue call
            // has equal start and end, so it writes a single entry.
            if (e.Button == MouseButtons.Left &&
                Control.ModifierKeys == Keys.None &&
                GetFocus())
            {
                m_lastMousePos = e.Location;
                setValue(e.Location);
                e.Cursor = Cursors.Cross;
            }
        }

        public override void handleMouseMove(object s, CursorMouseEvent e)
        {
            if (e.Y <= 0 && HasFocus)
            {            
                // Clamp to top (as we don't respond to mouse move when out of top)
                setValue(e.Location);
                e.Cursor = Cursors.Cross; 
                        
                return; // don't forward this event!         
            }
            if (HasFocus)
            {
                setValue(e.Location);
                e.Cursor = Cursors.Cross;
            }
            else
            {
                base.handleMouseMove(s, e);

                // Without focus the event goes to the base tool first, and the cross cursor is
                // used only when that left no cursor and no modifier key is held.
                if (e.Cursor == null && Control.ModifierKeys == Keys.None)
                    e.Cursor = Cursors.Cross;
            }
        }

        public override void handleMouseUp(object s, CursorMouseEvent e)
        {
            base.handleMouseMove(s, e);

            // ModelModified fires once per stroke on release, not on each move, and only when a
            // stroke was in progress.
            if (HasFocus)
            {
                ClearFocus();
                OnModelModified();
            }
        }
        #region Events
        public event EventHandler ModelModified;

        protected void OnModelModified()
        {
            // Copying the delegate to a local makes the null check and the call use the same
            // subscriber list.
            EventHandler handler = ModelModified;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion

        private void setValue(Point p)
        {
            // find source palette (only one can be active!)
            Palette pal = null;

            // The first active visible palette is the source; any further active visible ones are
            // overwritten with its contents, so all of them start the stroke identical.
            foreach (var pp in m_model.Palettes)
            {
                if (pp.Active && pp.Visible)
                {
                    if (pal == null)
                        pal = pp;
                    else
                        pp.CopyFrom(pal); // just in case
                }
            }

            // validate mouse position
            var vp = m_model.Base.Viewport;
            p.X = Math.Max(p.X, 0);
            p.X = Math.Min(p.X, (int)vp.ViewSize.Width);

            p.Y = Math.Max(p.Y, 0);
            p.Y = Math.Min(p.Y, (int)vp.ViewSize.Height);
            
            var lastPos = vp.ViewToNative(m_lastMousePos);
            var pos = vp.ViewToNative(p);

            m_lastMousePos = p;
            // Ordering the two ends by native X lets the loop below run left to right whichever
            // way the mouse moved.
            if (pos.X < lastPos.X)
            {
                PointF tmp = pos;
                pos = lastPos;
                lastPos = tmp;
            }

            // invert Y
            lastPos.Y = vp.Size.Height - lastPos.Y;
            // Subtracting from vp.Size.Height inverts the vertical axis so the written value grows
            // upward.
            pos.Y = vp.Size.Height - pos.Y;

            if (lastPos.X == pos.X)
            {
                // Indexing Palettes[0] needs at least one palette, and its Size bounds the written
                // indices for all palettes.
                if (pos.X >= 0 && pos.X < m_model.Palettes[0].Size)
                    setValue((int)pos.X, (byte)pos.Y);
            }
            else
            {
                float h = (pos.Y - lastPos.Y);
                float w = (pos.X - lastPos.X);

                int sx = Math.Max((int)lastPos.X, 0);
                int ex = Math.Min((int)pos.X, m_model.Palettes[0].Size - 1);

                for (int x = sx; x <= ex; x++)
                {
                    // Linear interpolation from the left end: with lastPos (10, 20) and pos (13,
                    // 50), h is 30 and w is 3, so x = 11 gives 30, x = 12 gives 40 and x = 13
                    // gives 50; each result is truncated to a byte.
                    float yVal = (((x - sx) * h) / w + lastPos.Y);

                    setValue(x, (byte)yVal);
                }
            }
            m_canvas.Invalidate();
        }

        /// <summary>
        /// Writes one entry into every active and visible palette, with no bounds check of its own.
        /// </summary>
        private void setValue(int index, byte value)
        {
            foreach (var pp in m_model.Palettes)
                if (pp.Active && pp.Visible)
                    pp.Values[index] = value;
        }
    }
  #endregion
}
