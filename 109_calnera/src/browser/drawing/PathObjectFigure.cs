/*
 * Draws a figure from a GraphicsPath that can be moved and resized on a drawing surface. Resize
 * rebuilds the displayed path by scaling and offsetting a base path into the requested bounds.
 * That base is ZoomBasePath when one is set, otherwise the current path itself. translate reuses
 * Resize with an unchanged size, and the fill and outline overrides paint the current path, which
 * the figure owns and disposes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.browser.drawing
{
    public class PathObjectFigure : ObjectFigure, IDisposable
    {
        /// <summary>
        /// Both paths start unset, so Resize, fillShape and drawPath do nothing until Path is
        /// assigned.
        /// </summary>
        public PathObjectFigure(long modelId) : base(modelId, false)
        {
            SetResizable(true);
            _path = null;
            _zoomBasePath = null;
            _zoomBaseBounds = Rectangle.Empty;
        }

        public override void translate(int x, int y)
        {
            var box = _zoomBasePath == null ? ObjectBounds : _zoomBaseBounds;
            // Only the base box's corner moves and its size is kept, so with a zoom base the
            // offset is measured from the base bounds, not the current bounds.
            Resize(new Rectangle(box.X + x, box.Y + y, box.Width, box.Height));
        }

        public override ObjectMouseCursor getMouseCursor(Point mouseLocation)
        {
            if (!Bounds.Contains(mouseLocation))
                return ObjectMouseCursor.Default;

            var contained = ExtendedObjectBounds.Contains(mouseLocation);
            if (contained)
            {
                // A figure one pixel wide or high gets Move before any resize handle is checked,
                // so it can still be dragged.
                if (ObjectBounds.Width == 1 || ObjectBounds.Height == 1)
                    return ObjectMouseCursor.Move;
            }
            if (Selected)
            {
                // Resize handles apply only while selected, and they take priority over text and
                // body hits.
                var cursor = GetObjectBoundsMouseCursor(mouseLocation);
                if (cursor != ObjectMouseCursor.Default)
                    return cursor;
            }
            if (TextBounds.Contains(mouseLocation))
                return ObjectMouseCursor.Move;
            if (contained)
                return ObjectMouseCursor.Move;

            return ObjectMouseCursor.Default;
        }

        public override void Resize(Rectangle targetBounds)
        {
            var box = _zoomBasePath == null ? ObjectBounds : _zoomBaseBounds;
            var basePath = _zoomBasePath ?? _path;

            if (basePath == null)
                return;
            
            var oldPath = _path;

            int sourceX = box.X;
            int sourceY = box.Y;
            int targetX = targetBounds.X;
            int targetY = targetBounds.Y;
            // Maps the base box onto the target box. For base (10,20,100,50) and target
            // (30,40,200,100), both scales are 2 and the offsets are 30-2*10=10 and 40-2*20=0, so
            // corner (10,20) lands on (30,40).
            float scaleX = (float)targetBounds.Width / (float)box.Width;
            float scaleY = (float)targetBounds.Height / (float)box.Height;
            Matrix matrix = new Matrix(scaleX, 0f, 0f, scaleY, targetX - scaleX * (float)sourceX, targetY - scaleY * (float)sourceY);
            // The clone is taken before the old path is disposed, because without a zoom base the
            // old path is the source.
            _path = (GraphicsPath)basePath.Clone();
            _path.Transform(matrix);
            if (oldPath != null)
                oldPath.Dispose();

            ObjectBounds = targetBounds;
            Invalidate(ObjectBounds);
        }

        public GraphicsPath Path
        {
            get => _path;
            set
            {
                if (_path != null)
                    _path.Dispose();
                _path = value;
                // The setter takes ownership: the previous path is disposed, and ObjectBounds
                // follows the new path's rounded bounds.
                ObjectBounds = _path == null ? Rectangle.Empty : Rectangle.Round(_path.GetBounds());
            }
        }
        
        public GraphicsPath ZoomBasePath
        {
            get => _zoomBasePath;
            set
            {
                if (_zoomBasePath != null)
                    _zoomBasePath.Dispose();
                _zoomBasePath = value;
                // With these cached bounds, every Resize scales from this one path rather than
                // from the output of the previous resize.
                _zoomBaseBounds = _zoomBasePath == null ? Rectangle.Empty : Rectangle.Round(_zoomBasePath.GetBounds());
            }
        }
        
        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            // Later steps paint on top, so the text and the selection border stay visible over the
            // path outline.
            drawPath(graphics);
            DrawText(graphics);
            DrawSelectionBorder(graphics);
        }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (_path == null)
                return;
            using (var brush = createBrush())
                graphics.FillPath(brush, _path);
        }

        private void drawPath(Graphics graphics)
        {
            if (_path == null)
                return;
            using (var pen = createPen())
                graphics.DrawPath(pen, _path);
        }

        public void Dispose()
        {
            // The fields are set to null so that a later Resize returns early and painting skips
            // the path.
            if (_path != null)
            {
                _path.Dispose();
                _path = null;
            }

            if (_zoomBasePath != null)
            {
                _zoomBasePath.Dispose();
                _zoomBasePath = null;
            }
        }

        private GraphicsPath _path = null;
        private GraphicsPath _zoomBasePath = null;
        private Rectangle _zoomBaseBounds = Rectangle.Empty;
    }
}
