/*
 * Paints all figures a source loads for one request onto a Graphics. Object figures are drawn
 * first, then trace and then track figures, so later ones draw over earlier ones. Any exception
 * during loading or painting is logged and swallowed, so whatever was already drawn stays drawn.
 * Transform applies a view transform to each DrawingObjectFigure in a collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.browser.drawing;
using Microsoft.Extensions.Logging;

namespace calnera.objectstore.figures
{
    public static class ObjectFigurePainter
    {
        /// <summary>
        /// Returns without drawing when the source, its rule context, its store, the request or g
        /// is null.
        /// </summary>
        public static void Paint(ObjectFigureSource source, ObjectFigureRequest request, System.Drawing.Graphics g)
        {
            if (source?.RuleContext?.Store is null)
            {
                return;
            }

            if (request is null)
            {
                return;
            }

            if (g is null)
            {
                return;
            }

            try
            {
                // CancellationToken.None means none of the three loads can be cancelled from here.
                var cancellation = CancellationToken.None;
                var objectFigures = source.LoadObjectFigures(source.RuleContext.Store, request, cancellation);
                var traceFigures = source.LoadTraceFigures(source.RuleContext.Store, request, cancellation);
                var trackFigures = source.LoadTrackFigures(source.RuleContext.Store, request, cancellation);

                foreach (var figure in objectFigures.Concat(traceFigures).Concat(trackFigures))
                {
                    figure.paint(g, figure.Bounds);
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetLogger(typeof(ObjectFigurePainter));
                logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Transforms the figures in place; figures that are not a DrawingObjectFigure are skipped.
        /// </summary>
        public static void Transform(ICollection<Figure> figures, Transform transform)
        {
            foreach (var figure in figures.OfType<DrawingObjectFigure>())
            {
                figure.Transform(transform);
            }
        }
    }
}
