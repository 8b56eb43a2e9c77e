/*
 * Base for mouse tools bound to one viewer context: it adds mouse, key and view selection
 * subscriptions on top of the event adapter and keeps a stack-to-view transform up to date. The
 * transform fields are copied from the stack view model whenever the viewport, frame, plane or
 * scope changes, and when a context is set. The conversion methods then map points, bounds and
 * rectangles between stack and view coordinates. SetViewerContext is the entry point that switches
 * contexts and reports the feedback layer change to subclasses. Subclasses implement the three
 * mouse button and move handlers and can request cursor changes through the CursorChanged event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.drawing;
using calnera.objectstore.geometry;
using Cursor = System.Windows.Forms.Cursor;

namespace calnera.objecttrackeditor.tools
{
    /// <summary>
    /// base class to implement mouse tools, strictly bound to one session/context
    /// </summary>
    internal abstract class ContextAwareMouseTool : ContextAdapter
    {
        /// <summary>
        /// Transform parameters. The defaults (no offsets, zoom 1) leave points unchanged until
        /// UpdateTransform copies real values from the stack view model.
        /// </summary>
        public Point ScopeOffset = new Point(0, 0);
        public Point ViewOffset = new Point(0, 0);
        public double ZoomX = 1;
        public double ZoomY = 1;

        /// <summary>
        /// Feedback layer of the current context, or null when there is no context or layered pane.
        /// </summary>
        protected Layer m_feedbackLayer;

        protected abstract void OnMouseMove(object sender, MouseEventArgs e);
        protected abstract void OnMouseUp(object sender, MouseEventArgs e);
        protected abstract void OnMouseDown(object sender, MouseEventArgs e);

        public void SetViewerContext(ViewerContext viewerContext)
        {
            // The field is cleared while the context changes, so code that runs during the switch
            // sees no layer instead of the old context's layer.
            var feedbackLayer = m_feedbackLayer;
            m_feedbackLayer = null;

            ViewerContext = viewerContext;              // set viewer context
            // The transform is refreshed right after hooking, because the change events that
            // normally trigger it may not fire for a context that is simply attached.
            UpdateTransform();                          // update

            m_feedbackLayer = GetFeedbackLayer(viewerContext);
            // Subclasses receive both layers, so they can clear feedback drawn on the old layer
            // and start drawing on the new one.
            OnFeedbackLayerChanged(feedbackLayer, m_feedbackLayer);
        }

        protected override void HookContext(ViewerContext viewerContext)
        {
            // Base first: it stores the context, which the ViewerContext property below reads.
            base.HookContext(viewerContext);

            if (ViewerContext != null)
            {
                ViewerContext.MouseEnter += OnMouseEnter;
                ViewerContext.MouseLeave += OnMouseLeave;
                ViewerContext.MouseMove += OnMouseMove;
                ViewerContext.MouseUp += OnMouseUp;
                ViewerContext.MouseDown += OnMouseDown;
                ViewerContext.MouseWheel += OnMouseWheel;

                ViewerContext.KeyDown += OnKeyDown;
                ViewerContext.KeyUp += OnKeyUp;

                // The view selection subscription depends on a stack view model existing; without
                // one, OnViewSelectionChanged is simply never called.
                var stackViewModel = ViewerContext.getStackViewModel();
                if (stackViewModel != null)
                    stackViewModel.getViewSelection().ViewSelectionChanged += OnViewSelectionChanged;
            }
        }

        override protected void UnhookContext()
        {
            // Runs before base.UnhookContext because the base clears the stored context, after
            // which these handlers could no longer be removed.
            if (ViewerContext != null)
            {
                ViewerContext.MouseEnter -= OnMouseEnter;
                ViewerContext.MouseLeave -= OnMouseLeave;
                ViewerContext.MouseMove -= OnMouseMove;
                ViewerContext.MouseUp -= OnMouseUp;
                ViewerContext.MouseDown -= OnMouseDown;
                ViewerContext.MouseWheel -= OnMouseWheel;

                ViewerContext.KeyDown -= OnKeyDown;
                ViewerContext.KeyUp -= OnKeyUp;

                var stackViewModel = ViewerContext.getStackViewModel();
                if (stackViewModel != null)
                    stackViewModel.getViewSelection().ViewSelectionChanged -= OnViewSelectionChanged;
            }

            base.UnhookContext();
        }

        protected virtual void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
        {
        }

        protected virtual void OnMouseWheel(object sender, MouseEventArgs e)
        {
        }
        protected virtual void OnKeyDown(object sender, KeyEventArgs e)
        {
        }
        protected virtual void OnKeyUp(object sender, KeyEventArgs e)
        {
        }
        protected virtual void OnMouseEnter(object sender, EventArgs e)
        {
        }
        protected virtual void OnMouseLeave(object sender, EventArgs e)
        {
        }

        protected virtual void OnViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
        {
        }


        /// <summary>
        /// simple notifier for tool cursor change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void CursorChangedEventHandler(ContextAwareMouseTool sender, calnera.objectstoreui.tools.CursorChangedEventArgs e);

        /// <summary>
        /// CursorChanged event
        /// </summary>
        public event CursorChangedEventHandler CursorChanged;

        /// <summary>
        /// fire event ... used internally
        /// </summary>
        /// <param name="cursor"></param>
        protected void OnCursorChanged(Cursor cursor)
        {
            // Passing null signals "use the default cursor", which is how SetDefaultToolCursor
            // works.
            CursorChanged?.Invoke(this, new calnera.objectstoreui.tools.CursorChangedEventArgs(cursor));
        }

        protected void SetDefaultToolCursor()
        {
            OnCursorChanged(null);

        }
        protected void SetToolCursor(Cursor newCursor)
        {
            OnCursorChanged(newCursor);
        }

        /// <summary>
        /// Returns null when there is no context or no layered pane for it, so callers must check
        /// the result.
        /// </summary>
        protected Layer GetFeedbackLayer(ViewerContext viewerContext)
        {
            if (viewerContext == null) return null;
            LayeredPane layeredPane = BrowserUI.ViewerManager.getLayeredPane(viewerContext);
            if (layeredPane == null) return null;
            return layeredPane.getFeedbackLayer();
        }


        protected ObjectLayer GetObjectLayer(ViewerContext viewerContext)
        {
            if (viewerContext == null) return null;
            LayeredPane layeredPane = BrowserUI.ViewerManager.getLayeredPane(viewerContext);
            if (layeredPane == null) return null;
            return layeredPane.getObjectLayer();
        }

        #region ContextListener overrides

        public override void OnViewPortChanged(ViewPortChangedEventArgs e)
        {
            base.OnViewPortChanged(e);
            UpdateTransform();
        }

        public override void OnFrameChanged(FramePlaneEventArgs args)
        {
            base.OnFrameChanged(args);
            UpdateTransform();
        }
        public override void OnPlaneChanged(FramePlaneEventArgs args)
        {
            base.OnPlaneChanged(args);
            UpdateTransform();
        }
        public override void OnScopeChanged(ScopeEventArgs e)
        {
            base.OnScopeChanged(e);
            UpdateTransform();
        }

        #endregion

        /// <summary>
        /// If there is no stack view model or scope, the previous transform values stay in place
        /// unchanged.
        /// </summary>
        protected virtual void UpdateTransform()
        {
            var stackViewModel = ViewerContext?.getStackViewModel();
            if (stackViewModel == null) return;
            ImageAbstraction.IImage5D scope = stackViewModel.getScope();
            if (scope == null) return;
            // Only the 2D location of the scope bounds is used, so the mapping covers X and Y
            // only.
            ScopeOffset = scope.Bounds.Bounds2D.Location;
            ZoomX = stackViewModel.ZoomFactorX;
            ZoomY = stackViewModel.ZoomFactorY;
            ViewOffset = stackViewModel.getViewOffset();
        }

        /// <summary>
        /// transform stack points to view points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public ICollection<Point2D> TransformPointsToView(IEnumerable<Point2D> points)
        {
            // A null input gives null here, whereas TransformPointsToStack returns an empty list
            // for null.
            if (points == null)
                return null;

            // points is enumerated twice: once to size the list and once to transform the points.
            var tp = new List<Point2D>(points.Count());

            foreach (Point2D p in points)
                tp.Add(TransformPointToView(p));

            return tp;
        }

        /// <summary>
        /// transform stack points to view points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public ICollection<Point> TransformPointsToView(IEnumerable<Point> points)
        {
            if (points == null)
                return null;

            var tp = new List<Point>(points.Count());

            foreach (Point p in points)
                tp.Add(TransformPointToView(p));

            return tp;
        }

        /// <summary>
        /// transform view points to stack points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public ICollection<Point2D> TransformPointsToStack(IEnumerable<Point2D> points)
        {
            var tp = new List<Point2D>(0);

            if (points == null)
                return tp;

            tp = new List<Point2D>(points.Count());

            foreach (var p in points)
                tp.Add(TransformPointToStack(p));

            return tp;
        }


        /// <summary>
        /// Transforms the given Point in the stack coordinates system to corresponding position in the view port of the viewer.
        /// </summary>
        /// <param name="p">The stack coordinate</param>
        /// <returns>The view port coordinate of the given stack coordinates</returns>
        public Point TransformPointToView(Point p)
        {
            return TransformPointToView(p, false);
        }

        public Point TransformPointToView(Point p, bool pixelCentered)
        {
            // View = (stack − scope offset [+0.5]) × zoom − view offset, truncated to int.
            // Example: X=110, ScopeOffset.X=100, ZoomX=2, ViewOffset.X=5 gives 10×2−5=15; pixel
            // centered gives 10.5×2−5=16.
            int x = (int)((p.X - ScopeOffset.X + (pixelCentered ? 0.5 : 0)) * ZoomX) - ViewOffset.X;
            int y = (int)((p.Y - ScopeOffset.Y + (pixelCentered ? 0.5 : 0)) * ZoomY) - ViewOffset.Y;

            return new Point(x, y);
        }

        /// <summary>
        /// Transforms the given Point in the view port coordinates to the corresponding position in the stacks coordinate system.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public Point2D TransformPointToStack(Point p)
        {
            // Guards the divisions below; a zero or NaN zoom maps every point to the origin.
            if (ZoomX == 0 || ZoomY == 0 || double.IsNaN(ZoomX) || double.IsNaN(ZoomY))               // no valid zoom, no valid stack, scope, ...
                return new Point(0, 0);

            // Inverse of TransformPointToView: with the numbers above, (15+5)/2+100 = 110. The int
            // cast truncates toward zero, so fractions of a zoomed pixel are dropped.
            int sx = (int)((p.X + ViewOffset.X) / ZoomX) + ScopeOffset.X;
            int sy = (int)((p.Y + ViewOffset.Y) / ZoomY) + ScopeOffset.Y;

            return new Point(sx, sy);
        }

        /// <summary>
        /// Transforms the given PRegion in the view port of the viewer to corresponding position in the stack coordinates system
        /// </summary>
        /// <param name="regionBounds"></param>
        /// <returns></returns>
        public Bounds2D TransformBoundsToStack(Bounds2D regionBounds)
        {
            // Only the two corners are transformed, and the new bounds are rebuilt from them.
            var pts = new List<Point2D>(2) { new Point(regionBounds.X1, regionBounds.Y1), new Point(regionBounds.X2, regionBounds.Y2) };
            var tpts = TransformPointsToStack(pts).ToList();
            return new Bounds2D(tpts[0].X, tpts[0].Y, tpts[1].X, tpts[1].Y);
        }

        /// <summary>
        /// Transforms the given PRegion in the stack coordinates system to corresponding position in the view port of the viewer
        /// </summary>
        /// <param name="regionBounds"></param>
        /// <returns></returns>
        public Bounds2D TransformBoundsToView(Bounds2D regionBounds)
        {
            var pts = new List<Point2D>(2) { new Point(regionBounds.X1, regionBounds.Y1), new Point(regionBounds.X2, regionBounds.Y2) };
            var tpts = TransformPointsToView(pts).ToList();
            return new Bounds2D(tpts[0].X, tpts[0].Y, tpts[1].X, tpts[1].Y);
        }

        public Rectangle TransformRectangleToView(Rectangle rect)
        {
            var pts = new List<Point2D>(2) { new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Bottom) };
            var tpts = TransformPointsToView(pts).ToList();
            // FromLTRB uses the transformed Right and Bottom as exclusive edges, so the result's
            // width and height scale with the zoom.
            return Rectangle.FromLTRB(tpts[0].X, tpts[0].Y, tpts[1].X, tpts[1].Y);
        }

        /// <summary>
        /// aligns points on pixels
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public Point AlignPoint(Point p)
        {
            // At zoom 1 or less on both axes a view pixel covers at least one stack pixel, so no
            // snapping is done.
            if (ZoomX <= 1 && ZoomY <= 1)
                return p;

            // Floor gives the index of the stack pixel under the point, counted from the view
            // origin.
            var stackX = Math.Floor((p.X + ViewOffset.X) / ZoomX);
            var stackY = Math.Floor((p.Y + ViewOffset.Y) / ZoomY);

            // On a magnified axis the point moves to the pixel's centre. Example: ZoomX=4,
            // ViewOffset.X=0, X=13: floor(3.25)=3, 3.5×4=14. An axis at zoom ≤1 snaps to the pixel
            // edge.
            if (ZoomX > 1)
                stackX += 0.5;

            if (ZoomY > 1)
                stackY += 0.5;

            return new Point
            {
                X = (int)Math.Round(stackX * ZoomX - ViewOffset.X),
                Y = (int)Math.Round(stackY * ZoomY - ViewOffset.Y)
            };
        }

    }
}
