using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.browser.drawing
{
    /// <summary>
    /// The figure of a stored object: its id, whether it is a parent object, its selection, and
    /// the box around the object (its bounds). A selected, resizable object figure can be resized
    /// at the edges and corners of that box.
    /// </summary>
    public abstract partial class ObjectFigure : Shape
    {
        private bool m_selected;

        protected ObjectFigure(long objectId, bool isParent)
        {
            ObjectId = objectId;
            IsParentObject = isParent;
        }

        public long ObjectId { get; }

        public bool IsParentObject { get; }

        public bool Resizable { get; private set; }

        public bool Selected
        {
            get { return m_selected; }
            set
            {
                if (m_selected != value)
                {
                    m_selected = value;
                    Invalidate();
                }
            }
        }

        /// <summary>The box around the object.</summary>
        public Rectangle ObjectBounds
        {
            get { return Bounds; }
            set { setBounds(value); }
        }

        /// <summary>The box around the object with room for the resize grips.</summary>
        public Rectangle ExtendedObjectBounds
        {
            get
            {
                Rectangle bounds = ObjectBounds;
                bounds.Inflate(RectangleAnnotationFigure.GripTolerance, RectangleAnnotationFigure.GripTolerance);
                return bounds;
            }
        }

        /// <summary>Where the object's label is drawn; empty for a figure without one.</summary>
        public virtual Rectangle TextBounds
        {
            get { return Rectangle.Empty; }
        }

        public override Rectangle getPaintBounds()
        {
            Rectangle bounds = base.getPaintBounds();
            bounds.Inflate(RectangleAnnotationFigure.GripTolerance, RectangleAnnotationFigure.GripTolerance);
            return bounds;
        }

        protected void SetResizable(bool resizable)
        {
            Resizable = resizable;
        }

        /// <summary>Fits the object into the box.</summary>
        public virtual void Resize(Rectangle targetBounds)
        {
            ObjectBounds = targetBounds;
        }

        /// <summary>Moving over the object moves it; elsewhere the mouse does nothing to it.</summary>
        public virtual ObjectMouseCursor getMouseCursor(Point mouseLocation)
        {
            return Contains(mouseLocation) ? ObjectMouseCursor.Move : ObjectMouseCursor.Default;
        }

        /// <summary>The grip of the object's box under the mouse (resizable figures), else Default.</summary>
        protected ObjectMouseCursor GetObjectBoundsMouseCursor(Point mouseLocation)
        {
            if (!Resizable)
                return ObjectMouseCursor.Default;
            ObjectMouseCursor cursor = RectangleAnnotationFigure.GetMouseCursor(ObjectBounds, mouseLocation, RectangleAnnotationFigure.GripTolerance);
            return cursor == ObjectMouseCursor.Inside ? ObjectMouseCursor.Default : cursor;
        }

        /// <summary>The outline of the object; null for a figure drawn without a path.</summary>
        public virtual GraphicsPath GetOutlinePath()
        {
            return null;
        }

        /// <summary>Draws the dashed box around the object.</summary>
        protected void DrawSelectionBorder(Graphics graphics)
        {
            Rectangle r = ObjectBounds;
            if (r.Width <= 0 || r.Height <= 0)
                return;
            using (Pen pen = new Pen(ForegroundColor) { DashStyle = DashStyle.Dash })
                graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
        }
    }
}
