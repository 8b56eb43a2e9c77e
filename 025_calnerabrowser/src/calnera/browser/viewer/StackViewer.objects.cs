using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.styles;
using Microsoft.Extensions.Logging;

namespace calnera.browser
{
    public partial class StackViewerControl
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StackViewerControl));

        /// <summary>
        /// Draws the stored objects of the shown plane and time point (those the view model's object
        /// settings show) in their style's colour: regions by their border, the other shapes by their
        /// outline, points as a cross.
        /// </summary>
        private void paintObjects(Graphics g)
        {
            StackViewModel model = m_viewerContext.getStackViewModel();
            Document document = model?.getDocument();
            if (document == null || model.getScope() == null || model.ObjectSettings == null || !model.ObjectSettings.ShowObjects)
                return;
            int z = (int)model.getPlane(), t = (int)model.getTick();
            double zoom = model.getZoomFactor();
            Point offset = model.getViewOffset();
            Rectangle stack = model.getStackBounds();
            Func<double, double, PointF> view = (x, y) => new PointF((float)((x - stack.X) * zoom - offset.X), (float)((y - stack.Y) * zoom - offset.Y));
            try
            {
                IObjectStoreFactory factory = document.GetObjectStoreFactory(model.ObjectSettings.UseAnalysis);
                if (factory == null)
                    return;
                using (var commands = factory.CreateCommands())
                {
                    List<StorageObject> shown = commands.GetObjects().Where(o => o.Bounds != null && o.Bounds.Z1 <= z && z <= o.Bounds.Z2 && o.Bounds.T1 <= t && t <= o.Bounds.T2).ToList();
                    if (shown.Count == 0)
                        return;
                    IObjectStyleMap styles = null;
                    using (RuleContext context = model.ObjectStyles?.CreateContext())
                        styles = context?.GetStyles(shown.Select(o => o.Id), CancellationToken.None);
                    foreach (StorageObject shownObject in shown)
                    {
                        StyleColor color = styles == null ? StyleColor.Invalid : styles.GetColor(shownObject.Id);
                        using (var pen = new Pen(Color.FromArgb(255, Color.FromArgb(color.ARGB))))
                        using (var brush = new SolidBrush(pen.Color))
                        {
                            foreach (Geometry geometry in commands.GetGeometry(shownObject.Id, z, z))
                                paintGeometry(g, geometry, view, zoom, pen, brush);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not draw the objects", ex);
            }
        }

        private static void paintGeometry(Graphics g, Geometry geometry, Func<double, double, PointF> view, double zoom, Pen pen, Brush brush)
        {
            switch (geometry)
            {
                case RegionMaskGeometry region:
                    RegionMask mask = region.RegionMask;
                    float size = (float)Math.Max(1, zoom);
                    foreach ((int x, int y) in mask.Points())
                    {
                        if (mask.IsAtBorder(x, y))
                        {
                            PointF at = view(x, y);
                            g.FillRectangle(brush, at.X, at.Y, size, size);
                        }
                    }
                    break;
                case PolygonGeometry polygon when polygon.Polygon?.Contour != null && polygon.Polygon.Contour.Count > 1:
                    g.DrawPolygon(pen, polygon.Polygon.Contour.Select(p => view(p.X, p.Y)).ToArray());
                    break;
                case RectangleGeometry rectangle:
                    g.DrawRectangle(pen, box(rectangle.RectangleBounds, view));
                    break;
                case EllipseGeometry ellipse:
                    Rectangle bounds = box(ellipse.EllipseBounds, view);
                    g.DrawEllipse(pen, bounds);
                    break;
                case PointGeometry point:
                    PointF centre = view(point.Location.X + 0.5, point.Location.Y + 0.5);
                    g.DrawLine(pen, centre.X - 4, centre.Y, centre.X + 4, centre.Y);
                    g.DrawLine(pen, centre.X, centre.Y - 4, centre.X, centre.Y + 4);
                    break;
            }
        }

        private static Rectangle box(Bounds2D bounds, Func<double, double, PointF> view)
        {
            PointF from = view(bounds.X1, bounds.Y1), to = view(bounds.X2 + 1, bounds.Y2 + 1);
            return Rectangle.FromLTRB((int)from.X, (int)from.Y, (int)to.X - 1, (int)to.Y - 1);
        }
    }
}
