using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;


namespace calnera.curvecontrol
{
    /// <summary>
    /// Represents the size of a curve view.
    /// </summary>
    public struct Viewport
    {
        /// <summary>
        /// Native data range of the curve. ScaledSize is the same range stretched by the current
        /// zoom, and ViewSize is the window onto ScaledSize. All three share one coordinate system,
        /// the scaled one, except m_size.
        /// </summary>
        private RectangleF m_size;
        private RectangleF m_scaled;
        private RectangleF m_view;

        private SizeF m_maxScaled;
        /// <summary>
        /// Default zoom ceiling, used when MaxScaledSize.Width is zero or negative. A right shift
        /// by four keeps scaled widths well below the int range. This matters because
        /// MoveViewTo(int, int) and pixel maths work in integers.
        /// </summary>
        private const float defaultMaxScaledWidth = (float)(Int32.MaxValue >> 4);

        /// <summary>
        /// The native size of the viewport.
        /// </summary>
        public RectangleF Size
        {
            get
            {
                return m_size;
            }
            set
            {
                m_size = value;
                if (m_size.Width > 0)
                {
                    // When the view starts exactly at the scaled origin, it is kept pinned there.
                    // Otherwise the view's left edge is rescaled by the same factor as the scaled
                    // origin. Example: m_size.X = 10, m_scaled.Width = 400, m_size.Width = 100
                    // gives a scaled X of 40.
                    if (m_scaled.X == m_view.X)
                    {
                        m_scaled.X = (m_size.X * m_scaled.Width / m_size.Width);
                        m_view.X = m_scaled.X;
                    }
                    else
                    {
                        m_scaled.X = (m_size.X * m_scaled.Width / m_size.Width);
                        m_view.X = (m_size.X * m_scaled.Width / m_size.Width);
                    }
                }
                // The vertical axis follows the same rule. A zero or negative extent leaves that
                // axis unchanged, which avoids dividing by zero.
                if (m_size.Height > 0)
                {
                    if (m_scaled.Y == m_view.Y)
                    {
                        m_scaled.Y = (m_size.Y * m_scaled.Height / m_size.Height);
                        m_view.Y = m_scaled.Y;
                    }
                    else
                    {
                        m_scaled.Y = (m_size.Y * m_scaled.Height / m_size.Height);
                        m_view.Y = (m_size.Y * m_scaled.Height / m_size.Height);
                    }
                }
            }
        }

        /// <summary>
        /// The scaled portion of the viewport.
        /// </summary>
        public RectangleF ScaledSize
        {
            get
            {
                return m_scaled;
            }
            private set
            {
                m_scaled = value;
            }
        }

        /// <summary>
        /// The portion of the viewport _visible_ within the client window.
        /// </summary>
        public RectangleF ViewSize
        {
            get
            {
                return m_view;
            }
            private set
            {
                m_view = value;
            }
        }

        /// <summary>
        /// The maximum scaled width of the viewport. Allows for a maximum zoom level.
        /// </summary>
        public SizeF MaxScaledSize
        {
            get
            {
                return m_maxScaled;
            }
            set
            {
                m_maxScaled = value;
            }
        }

        /// <summary>
        /// The native viewport size.
        /// </summary>
        public RectangleF NativeViewSize
        {
            // Maps the visible window back to native units. A zero scaled width or height gives
            // infinity or NaN, so callers should only read this after ResizeView has set a scale.
            get
            {
                return new RectangleF(
                    m_view.X * m_size.Width / m_scaled.Width, m_view.Y * m_size.Height / m_scaled.Height,
                    m_view.Width * m_size.Width / m_scaled.Width, m_view.Height * m_size.Height / m_scaled.Height);
            }
        }

        /// <summary>
        /// Compares a viewport for equality.
        /// </summary>
        /// <param name="x">
        /// First viewport.
        /// </param>
        /// <param name="y">
        /// Second viewport.
        /// </param>
        /// <returns>
        /// Returns true if the viewports x and y are equal.
        /// </returns>
        public static bool operator ==(Viewport x, Viewport y)
        {
            return
                x.m_size == y.m_size &&
                x.m_scaled == y.m_scaled &&
                x.m_view == y.m_view &&
                x.m_maxScaled == y.m_maxScaled;
        }

        /// <summary>
        /// Compares a viewport for inequality.
        /// </summary>
        /// <param name="x">
        /// First viewport.
        /// </param>
        /// <param name="y">
        /// Second viewport.
        /// </param>
        /// <returns>
        /// Returns true if the viewports x and y are not equal.
        /// </returns>
        public static bool operator !=(Viewport x, Viewport y)
        {
            return
                x.m_size != y.m_size ||
                x.m_scaled != y.m_scaled ||
                x.m_view != y.m_view ||
                x.m_maxScaled != y.m_maxScaled;
        }

        /// <summary>
        /// Compares an object with a viewport for equality.
        /// </summary>
        /// <param name="obj">
        /// The object. 
        /// </param>
        /// <returns>
        /// True if obj is a viewport and is equal to the instance.
        /// </returns>
        public override bool Equals(object obj)
        {
            return obj is Viewport && (this == (Viewport)obj);
        }

        /// <summary>
        /// Generates a hash code.
        /// </summary>
        /// <returns>
        /// Returns a hash code value.
        /// </returns>
        public override int GetHashCode()
        {
            return m_size.GetHashCode() ^ m_scaled.GetHashCode() ^ m_view.GetHashCode() ^ m_maxScaled.GetHashCode();
        }

        /// <summary>
        /// Resizes the view.
        /// </summary>
        /// <param name="newViewSize">
        /// The size of the view.
        /// </param>
        public void ResizeView(SizeF newViewSize)
        {
            // Returns early when the size is unchanged. Repeated resize events with the same size
            // would otherwise re-derive the scale and lose float precision.
            if (m_view.Size == newViewSize) { return; }

            // With no native range yet, the scaled area and the view simply equal the client size
            // at the origin.
            if (m_size.IsEmpty)
            {
                m_scaled = new RectangleF(new PointF(0, 0), newViewSize);
                m_view = m_scaled;
                return;
            }

            float viewLeft, viewTop, viewWidth, viewHeight, scaleX, scaleY;
            // If nothing has been scaled yet, the whole native range is fitted into the new view
            // size.
            if (m_scaled.IsEmpty || m_view.IsEmpty)
            {
                viewLeft = m_size.Left;
                viewTop = m_size.Top;
                viewWidth = m_size.Width;
                viewHeight = m_size.Height;
            }
            else
            {
                float nativeToScaledScaleFactorX = m_scaled.Width / m_size.Width;
                float nativeToScaledScaleFactorY = m_scaled.Height / m_size.Height;
                viewLeft = m_view.Left / nativeToScaledScaleFactorX;
                viewTop = m_view.Top / nativeToScaledScaleFactorY;
                viewWidth = m_view.Width / nativeToScaledScaleFactorX;
                viewHeight = m_view.Height / nativeToScaledScaleFactorY;
            }

            // Keeps the same native span visible at the new pixel size. Example: 50 native units
            // shown in 200 px, resized to 400 px, gives scaleX = 8.
            scaleX = newViewSize.Width / viewWidth;
            scaleY = newViewSize.Height / viewHeight;

            if (m_scaled.X == m_view.X)
            {
                m_scaled.X = m_size.X * scaleX;
                m_view.X = m_scaled.X;
            }
            else
            {
                m_scaled.X = m_size.X * scaleX;
                m_view.X = viewLeft * scaleX;
            }

            if (m_scaled.Y == m_view.Y)
            {
                m_scaled.Y = m_size.Y * scaleY;
                m_view.Y = m_scaled.Y;
            }
            else
            {
                m_scaled.Y = m_size.Y * scaleY;                
                m_view.Y = viewTop * scaleY;
            }

            // If the whole curve was visible (scaled width equal to view width), it stays fully
            // visible at the new size. Otherwise the zoom level in native units per pixel is
            // preserved.
            if (m_scaled.Width == m_view.Width)
            {
                m_scaled.Width = newViewSize.Width;
            }
            else
            {
                m_scaled.Width = m_size.Width * scaleX;
            }
            m_view.Width = newViewSize.Width;

            if (m_scaled.Height == m_view.Height)
            {
                m_scaled.Height = newViewSize.Height;
            }
            else
            {
                m_scaled.Height = m_size.Height * scaleY;
            }
            m_view.Height = newViewSize.Height;

            // Clamps the view so it never starts left of the scaled area. It also shrinks the view
            // rather than letting it extend past the right end.
            if (m_view.Left < m_scaled.Left) { m_view.X = m_scaled.X; }
            if (m_view.Right > m_scaled.Right) { m_view.Width = m_scaled.Right - m_view.Left; }
        }

        /// <summary>
        /// Offsets the view.
        /// </summary>
        /// <param name="x">
        /// The horizontal offset.
        /// </param>
        /// <param name="y">
        /// The vertical offset.
        /// </param>
        public void MoveView(float x, float y)
        {
            m_view.X += x;
            // The upper bound is applied first and the lower bound second. When the view is wider
            // than the scaled area, the left clamp wins and the view starts at the scaled origin.
            // Only the horizontal axis is moved; y is ignored.
            m_view.X = Math.Min(m_view.Left, m_scaled.Right - m_view.Width);
            m_view.X = Math.Max(m_view.Left, m_scaled.Left);
        }

        /// <summary>
        /// Sets the upper left corner of the view.
        /// </summary>
        /// <param name="x">
        /// The horizontal coordinate.
        /// </param>
        /// <param name="y">
        /// The vertical coordinate.
        /// </param>
        public void MoveViewTo(float x, float y)
        {
            // Same clamping as MoveView. Only X is used; the y argument has no effect.
            m_view.X = (float)x;
            m_view.X = Math.Min(m_view.Left, m_scaled.Right - m_view.Width);
            m_view.X = Math.Max(m_view.Left, m_scaled.Left);
        }

        /// <summary>
        /// Sets the upper left corner of the view.
        /// </summary>
        /// <param name="x">
        /// The horizontal coordinate.
        /// </param>
        /// <param name="y">
        /// The vertical coordinate.
        /// </param>
        public void MoveViewTo(int x, int y)
        {
            m_view.X = (float)x;
            m_view.X = Math.Min(m_view.Left, m_scaled.Right - m_view.Width);
            m_view.X = Math.Max(m_view.Left, m_scaled.Left);
        }

        /// <summary>
        /// Zooms into the center of the view.
        /// </summary>
        public void ZoomIn()
        {
            // The point is relative to the view, so half the view width zooms about the visible
            // centre.
            ZoomIn(new PointF(m_view.Width / 2, 0));
        }

        /// <summary>
        /// Zooms into the view around a point.
        /// </summary>
        /// <param name="viewPoint">
        /// The point around which to center the zoom.
        /// </param>
        public void ZoomIn(PointF viewPoint)
        {
            // Each click doubles the scaled width until the ceiling is reached. Example: with a
            // ceiling of 1000 and a width of 600, the factor becomes 1000/600 and the width
            // becomes exactly 1000.
            float scaleFactor = 2;
         
            float xMaxScaled = m_maxScaled.Width > 0 ? m_maxScaled.Width : defaultMaxScaledWidth;

            if (m_scaled.Width >= xMaxScaled/2)
            {
                scaleFactor = xMaxScaled / m_scaled.Width;
                m_scaled.Width = xMaxScaled;
            }
            else
            {
                m_scaled.Width *= scaleFactor; 
            }
            
            m_scaled.X *= scaleFactor;

            // Keeps the content under viewPoint fixed on screen. Example: view X = 100, point X =
            // 50, factor 2 gives (150 × 2) − 50 = 250, so the point maps to 300 scaled, which is
            // twice 150. The view is not clamped here.
            m_view.X = (m_view.X + viewPoint.X) * scaleFactor - viewPoint.X;
        }

        /// <summary>
        /// Zooms into the view to a specific view size.
        /// </summary>
        /// <param name="viewRegion">
        /// The region to fit into the view.
        /// </param>
        /// <param name="viewSize">
        /// The size of the view.
        /// </param>
        public void ZoomIn(RectangleF viewRegion, SizeF viewSize)
        {
            // Converts the dragged pixel span to native units and clips it to the native range. An
            // empty drag (left equal to right) makes maxX − minX zero, so newScale becomes
            // infinite until maxScale caps it.
            float dataToScaledFactorX = m_scaled.Width / m_size.Width;
            float minX = Math.Max((viewRegion.Left + m_view.X) / dataToScaledFactorX, this.m_size.X);
            float maxX = Math.Min((viewRegion.Right + m_view.X) / dataToScaledFactorX, this.m_size.Right);
            float newScale = viewSize.Width / (maxX - minX);
            float xMaxScaled = m_maxScaled.Width > 0 ? m_maxScaled.Width : defaultMaxScaledWidth;
            float maxScale = xMaxScaled / m_size.Width;
            newScale = Math.Min(newScale, maxScale);

            m_scaled.X = this.m_size.X * newScale;
            m_scaled.Width = m_size.Width * newScale;
            m_view.Width = viewSize.Width;
            // Starts the view at the region's left edge, but never so far right that the view
            // would run past the scaled end.
            m_view.X = Math.Min(minX * newScale, m_scaled.Right - m_view.Width);
        }

        /// <summary>
        /// Zooms out of the view.
        /// </summary>
        public void ZoomOut()
        {
            var viewPoint = new PointF(0, 0);
            viewPoint.X += m_view.Width / 2;
            ZoomOut(viewPoint);
        }

        /// <summary>
        /// Zooms out of a point in the view.
        /// </summary>
        /// <param name="viewPoint">
        /// The point around which to zoom.
        /// </param>
        public void ZoomOut(PointF viewPoint)
        {
            float scaleFactor;
            // Zooming out stops once the whole curve fits the view. The scaled width never drops
            // below the view width, and the last step may be a factor smaller than 2.
            if (m_scaled.Width / 2 < m_view.Width)
            {
                scaleFactor = m_scaled.Width / m_view.Width;
                m_scaled.Width = m_view.Width;
                m_scaled.X = m_view.Width / m_size.Width * m_size.X;
            }
            else
            {
                scaleFactor = 2;
                m_scaled.Width /= 2;
                m_scaled.X /= 2;
            }

            // The inverse of the ZoomIn anchor formula, so the point under the cursor stays put.
            // Only the left bound is clamped afterwards.
            m_view.X = (m_view.X + viewPoint.X) / scaleFactor - viewPoint.X;
            m_view.X = Math.Max(m_view.X, m_scaled.X);
        }

        /// <summary>
        /// Converts a point from native space to view space.
        /// </summary>
        /// <param name="p">
        /// The point being converted.
        /// </param>
        /// <returns>
        /// The transformed point.
        /// </returns>
        public PointF NativeToView(PointF p)
        {
            float dataToScaledFactorX = m_scaled.Width / m_size.Width;
            float dataToScaledFactorY = m_scaled.Height / m_size.Height;

            // A zero native extent makes the factor divide by zero. That axis then falls back to
            // the scaled origin instead of producing NaN.
            return new PointF()
            {
                X = (m_size.Width == 0 ? m_scaled.X : p.X * dataToScaledFactorX - m_view.X),
                Y = (m_size.Height == 0 ? m_scaled.Y : p.Y * dataToScaledFactorY - m_view.Y)
            };
        }

        /// <summary>
        /// Converts a point from view space to native space.
        /// </summary>
        /// <param name="p">
        /// The point being converted.
        /// </param>
        /// <returns>
        /// The transformed point.
        /// </returns>
        public PointF ViewToNative(PointF p)
        {
            float dataToScaledFactorX = m_scaled.Width / m_size.Width;
            float dataToScaledFactorY = m_scaled.Height / m_size.Height;

            // The inverse of NativeToView. A zero scaled extent returns the native origin for that
            // axis.
            return new PointF()
            {
                X = (m_scaled.Width == 0 ? m_size.X : (p.X + m_view.X) / dataToScaledFactorX),
                Y = (m_scaled.Height == 0 ? m_size.Y : (p.Y + m_view.Y) / dataToScaledFactorY)
            };
        }
    }

    /// <summary>
    /// UI tool for zooming in and out of a MultiCurveViewer.
    /// </summary>
    public class ZoomTool : ToolBase
    {
        /// <summary>
        /// Instanciates a new ZoomTool, operating on a MultiCurveModel.
        /// </summary>
        /// <param name="model">
        /// The MultiCurveModel being operated on.
        /// </param>
        public ZoomTool(MultiCurveModel model)
        {
            m_zoomMode = ZoomMode.None;
            m_zoomModel = model;
            PrimaryMode = true;
        }

        /// <summary>
        /// Instanciates a new ZoomTool, operating on a MultiCurveModel.
        /// </summary>
        /// <param name="model">
        /// The MultiCurveModel being operated on.
        /// </param>
        /// <param name="primaryMode">
        /// True if the zoom is in primary mode.
        /// </param>
        public ZoomTool(MultiCurveModel model, bool primaryMode)
        {
            m_zoomMode = ZoomMode.None;
            m_zoomModel = model;
            PrimaryMode = primaryMode;
        }

        /// <summary>
        /// Overrides ToolBase.handleMouseDown
        /// </summary>
        /// <param name="s">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The mouse event details.
        /// </param>
        public override void handleMouseDown(object s, CursorMouseEvent e)
        {
            // Every press resets the mode. A mode is only entered when the modifier keys match and
            // the tool wins focus.
            base.handleMouseDown(s, e);

            m_zoomMode = ZoomMode.None;

            if (e.Button == MouseButtons.Left)
            {
                if (IsZoomModifier() && GetFocus())
                {
                    m_zoomMode = ZoomMode.ZoomIn;
                }
                else if (IsDragModifier() && GetFocus())
                {
                    m_zoomMode = ZoomMode.Drag;
                }
            }
            if (e.Button == MouseButtons.Right && IsZoomModifier() && GetFocus())
            {
                m_zoomMode = ZoomMode.ZoomOut;
            }

            // The view position is captured at press time, so a drag pans relative to where it
            // started rather than accumulating per move.
            m_viewStartPos = m_zoomModel.Viewport.ViewSize.Location;

            UpdateCursor(e);
        }

        /// <summary>
        /// Overrides ToolBase.handleMouseMove
        /// </summary>
        /// <param name="s">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The mouse event details.
        /// </param>
        public override void handleMouseMove(object s, CursorMouseEvent e)
        {
            // Panning bypasses the base move handling, so a drag in this mode never turns into a
            // range zoom.
            if (m_zoomMode == ZoomMode.Drag)
            {
                this.MoveView(e);
                UpdateCursor(e);
                return;
            }
            else
            {
                base.handleMouseMove(s, e);
            }
            // A left click that starts moving becomes a range selection. The zoom is then applied
            // on release instead of a point zoom.
            if (m_zoomMode == ZoomMode.ZoomIn && m_isDrag)
            {
                m_zoomMode = ZoomMode.ZoomRange;
            }
            if (m_zoomMode == ZoomMode.ZoomRange)
            {
                m_currentMousePos = e.Location;
                m_canvas.Invalidate();
            }

            UpdateCursor(e);
        }

        /// <summary>
        /// Overrides ToolBase.handleMouseUp
        /// </summary>
        /// <param name="s">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The mouse event details.
        /// </param>
        public override void handleMouseUp(object s, CursorMouseEvent e)
        {
            // The action is performed before the base handler runs, while focus and the mode are
            // still set. Both are cleared afterwards.
            if (HasFocus)
            {
                switch (m_zoomMode)
                {
                    case ZoomMode.ZoomIn:
                        ZoomIn(e);
                        break;
                    case ZoomMode.ZoomRange:
                        ZoomRange(e);
                        break;
                    case ZoomMode.ZoomOut:
                        ZoomOut(e);
                        break;

                }
            }

            base.handleMouseUp(s, e);

            m_zoomMode = ZoomMode.None;
            ClearFocus();
            UpdateCursor(e);
        }

        public override void handleKeyUp(object s, CursorKeyEvent e)
        {
            base.handleKeyUp(s, e);
            UpdateCursor(e);
        }

        public override void handleKeyDown(object s, CursorKeyEvent e)
        {
            base.handleKeyDown(s, e);
            UpdateCursor(e);
        }

        /// <summary>
        /// Overrides ToolBase.Paint
        /// </summary>
        /// <param name="e">
        /// The Paint event details.
        /// </param>
        public override void Paint(PaintEventArgs e)
        {
            using (Pen lineColor = new Pen(Color.FromArgb(255, Color.White)))
            using (Brush backgroundColor = new SolidBrush(Color.FromArgb(72, Color.White)))
            {
                // Shades the full-height band between the press position and the current X
                // position as drag feedback.
                if (HasFocus && m_zoomMode == ZoomMode.ZoomRange)
                {
                    int height = m_canvas.Height;
                    int left = Math.Min(m_mouseDownPos.X, m_currentMousePos.X);
                    int right = Math.Max(m_mouseDownPos.X, m_currentMousePos.X);
                    e.Graphics.FillRectangle(backgroundColor, left, 0, right - left, height);
                    e.Graphics.DrawLine(lineColor, left, 0, left, height);
                    e.Graphics.DrawLine(lineColor, right, 0, right, height);
                }
            }
        }

        /// <summary>
        /// The ZoomMode being used. Zoom mode can be in: None, ZoomIn, ZoomRange, ZoomOut, Drag.
        /// </summary>
        private enum ZoomMode
        {
            None,
            ZoomIn,
            ZoomRange,
            ZoomOut,
            Drag
        }

        /// <summary>
        /// Viewport is a struct, so it is copied, changed and assigned back. Without the assignment
        /// the model would never see the change.
        /// </summary>
        private void ZoomIn(MouseEventArgs e)
        {
            Viewport viewport = m_zoomModel.Viewport;
            viewport.ZoomIn(e.Location);
            m_zoomModel.Viewport = viewport;
        }

        private void ZoomOut(MouseEventArgs e)
        {
            Viewport viewport = m_zoomModel.Viewport;
            viewport.ZoomOut(e.Location);
            m_zoomModel.Viewport = viewport;
        }

        private void ZoomRange(MouseEventArgs e)
        {
            Viewport viewport = m_zoomModel.Viewport;

            int left = Math.Min(m_mouseDownPos.X, e.X);
            int right = Math.Max(m_mouseDownPos.X, e.X);
            RectangleF viewRegion = new RectangleF(left, 0, right - left, 0);
            viewport.ZoomIn(viewRegion, m_canvas.ClientSize);
            m_zoomModel.Viewport = viewport;
        }

        private void MoveView(MouseEventArgs e)
        {
            Viewport viewport = m_zoomModel.Viewport;
            // Dragging to the right moves the view left, like grabbing the content. Y is passed
            // through unchanged.
            viewport.MoveViewTo(m_viewStartPos.X + m_mouseDownPos.X - e.X, m_viewStartPos.Y);
            m_zoomModel.Viewport = viewport;
        }

        private void UpdateCursor(ICursorEvent e)
        {
            // A cursor already chosen by another handler is left alone.
            if (e != null && e.Cursor == null)
            {
                switch (m_zoomMode)
                {
                    case ZoomMode.None:
                        if (IsZoomModifier())
                        {
                            e.Cursor = ToolCursors.ZoomIn;
                        }
                        else if (IsDragModifier())
                        {
                            e.Cursor = Cursors.NoMoveHoriz;
                        }
                        return;

                    case ZoomMode.Drag:
                        e.Cursor = Cursors.NoMoveHoriz;
                        return;

                    case ZoomMode.ZoomIn:
                    case ZoomMode.ZoomOut:
                        e.Cursor = ToolCursors.ZoomIn;
                        return;

                    case ZoomMode.ZoomRange:
                        e.Cursor = ToolCursors.ZoomRange;
                        return;
                }
            }
        }

        /// <summary>
        /// In primary mode a plain click zooms and Shift pans. Otherwise Ctrl zooms and Ctrl+Shift
        /// pans. The keys must match exactly; extra modifiers count as no match.
        /// </summary>
        private bool IsZoomModifier()
        {
            if (PrimaryMode)
            {
                return Control.ModifierKeys == Keys.None;
            }
            return Control.ModifierKeys == Keys.Control;
        }

        private bool IsDragModifier()
        {
            if (PrimaryMode)
            {
                return Control.ModifierKeys == Keys.Shift;
            }
            return Control.ModifierKeys == (Keys.Control | Keys.Shift);
        }

        private ZoomMode m_zoomMode;

        private PointF m_viewStartPos;


        private MultiCurveModel m_zoomModel;
        private Point m_currentMousePos;
        public bool PrimaryMode { get; set; }
    }
}
