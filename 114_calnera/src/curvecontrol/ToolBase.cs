using System;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    /// <summary>
    /// Base for canvas tools. Tracks press and drag state and the canvas focus; subclasses override
    /// the handlers and should call the base versions first.
    /// </summary>
    public class ToolBase
    {
        #region Members

        private bool m_hasFocus;
        private bool m_active;

        /// <summary>
        /// Indicates whether the mouse is currently dragged
        /// </summary>
        protected bool m_isDrag;

        protected bool m_isMouseDown;

        /// <summary>
        /// The last mouse position when the left button is pressed
        /// </summary>
        protected Point m_mouseDownPos;

        /// <summary>
        /// An extended rectangle around the mouse pointer that is considered to be a single point
        /// </summary>
        Rectangle m_dragThreshold;

        /// <summary>
        /// The canvas this tool is attached to
        /// </summary>
        protected Canvas m_canvas;

        protected int m_priority;
        #endregion

        #region Construction
        /// <summary>
        /// Creates an instance of the class
        /// </summary>
        public ToolBase()
        {
            this.m_hasFocus = false;
            this.m_active = true;
        }
        #endregion

        #region Base Properties
        public virtual bool Active
        {
            get { return m_active; }
            set
            {
                // Deactivating also releases the canvas focus.
                if (m_active == value) return;
                m_active = value;
                if (value == false)
                {
                    ClearFocus();
                }            
            }
        }

        public Canvas Canvas
        {
            get
            {
                return this.m_canvas;
            }

            set
            {
                if (this.m_canvas == value)
                {
                    return;
                }
                // Focus is released on the old canvas before the switch, since focus belongs to a
                // single canvas.
                this.ClearFocus();
                Canvas oldValue = this.m_canvas;
                this.m_canvas = value;
                this.OnCanvasChanged(oldValue, value);
            }
        }

        public bool HasFocus
        {
            get
            {
                return m_hasFocus;
            }
        }
        #endregion

        #region Virtual interface
        /// <summary>
        /// Called when the mouse button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void handleMouseDown(object sender, CursorMouseEvent e)
        {
            m_mouseDownPos = e.Location;
            // The system drag size is centred on the press point; a drag starts only after the
            // mouse leaves this rectangle.
            m_dragThreshold = new Rectangle( new Point( e.X - SystemInformation.DragSize.Width / 2, e.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize );
            m_isMouseDown = true;
            m_isDrag = false;
        }

        /// <summary>
        /// Called when the mouse moves
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void handleMouseMove(object sender, CursorMouseEvent e)
        {
            if (m_isMouseDown)
            {
                // Set on every move, so returning inside the rectangle clears the drag flag again.
                m_isDrag = !m_dragThreshold.Contains(e.Location);
            }
        }

        /// <summary>
        /// Called when the mouse button is released
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void handleMouseUp(object sender, CursorMouseEvent e)
        {
            m_isDrag = false;
            m_isMouseDown = false;
        }

        public virtual void handleMouseLeave(object sender, EventArgs e)
        {
        }

        public virtual void handleKeyUp(object sender, CursorKeyEvent e)
        {
        }

        public virtual void handleKeyDown(object sender, CursorKeyEvent e)
        { 
        }


        /// <summary>
        /// Overriden by a sub-class to paint into the canvas
        /// </summary>
        /// <param name="e"></param>
        public virtual void Paint(PaintEventArgs e)
        {
        }

        public bool GetFocus()
        {
            if (this.m_canvas == null)
            {
                return false;
            }
            // The canvas decides whether the tool gets focus; a refusal leaves HasFocus false.
            this.m_hasFocus = this.m_canvas.RequestFocus(this);
            return this.m_hasFocus;
        }

        public void ClearFocus()
        {
            if (this.m_canvas == null)
            {
                return;
            }
            this.m_canvas.ClearFocus(this);
            this.m_hasFocus = false;
        }
        #endregion

        protected virtual void OnCanvasChanged(Canvas oldValue, Canvas newValue)
        {
        }

        /// <summary>
        /// Gets the current position of the mouse relative to the canvas.
        /// </summary>
        /// <param name="point">The position of the mouse relative to the canvas (returns the negative coordinates if the mouse is located "above or left" of the canvas)</param>
        /// <returns>Returns a value indicating whether the mouse is currently located within the canvas.</returns>
        /// <remarks>
        /// Note that point coordinates are also returned if the method returns false.
        /// </remarks>
        protected bool getMousePosition(out Point point)
        {
            // Unlike the returned value, point stays (0,0) when the mouse is outside the client
            // area, because only the inside case fills it.
            point = new Point();
            Point mousePos = Control.MousePosition;
            mousePos = m_canvas.PointToClient(mousePos);
            if (!m_canvas.ClientRectangle.Contains(mousePos))
            {
                return false;
            }
            // The padding is subtracted to match the coordinates of CursorMouseEvent.
            point.X = mousePos.X - m_canvas.Padding.Left;
            point.Y = mousePos.Y - m_canvas.Padding.Top;
            return true;
        }
    }
}
