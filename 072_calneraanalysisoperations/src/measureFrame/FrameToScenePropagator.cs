/*
 * Converts frames given relative to the centre of a scene into absolute coordinates by shifting
 * them by the integer centre of the target scene rectangle. The public overloads for Bounds2D and
 * Polygon both call one generic helper and pass it the move function for their type. It holds no
 * state.
 */
namespace calnera.analysisoperations.measureFrame
{
    using System;
    using System.Drawing;
    using objectstore.geometry;

    internal static class FrameToScenePropagator
    {
        public static Bounds2D GetAbsoluteFrame(Bounds2D frameBoundsRelative, Rectangle targetSceneBounds)
        {
            return GetAbsoluteFrame(frameBoundsRelative, targetSceneBounds, GetMoved);
        }

        public static Polygon GetAbsoluteFrame(Polygon frameRelative, Rectangle targetSceneBounds)
        {
            return GetAbsoluteFrame(frameRelative, targetSceneBounds, GetMoved);
        }


        /// <summary>
        /// Converts a frame given relative to the center of the target scene into absolute coordinates,
        /// by moving it by the center coordinates of the target scene bounds.
        /// </summary>
        private static TFrame GetAbsoluteFrame<TFrame>(TFrame frameRelative, Rectangle targetSceneBounds, 
            Func<TFrame, (int X, int Y), TFrame> getMovedFrame)
        {
            // The same integer delta is applied to every coordinate, so the frame keeps its size
            // and shape.
            var delta = GetCenterCoordinates(targetSceneBounds);
            return getMovedFrame(frameRelative, delta);
        }

        private static (int X,int Y) GetCenterCoordinates(Rectangle sceneRect)
        {
            // Integer division rounds odd sizes down: X 10 with width 5 gives a centre X of 12.
            return (sceneRect.X + sceneRect.Width / 2,
                sceneRect.Y + sceneRect.Height / 2);
        }

        private static Bounds2D GetMoved(Bounds2D item, (int X, int Y) delta)
        {
            // Relative bounds (-2,-2,2,2) with centre (12,7) become (10,5,14,9).
            return new Bounds2D(item.X1 + delta.X, item.Y1 + delta.Y, item.X2 + delta.X, item.Y2 + delta.Y);
        }

        private static Polygon GetMoved(Polygon item, (int X, int Y) delta)
        {
            return Polygon.WithOffset(item, delta.X, delta.Y);
        }
    }
}
