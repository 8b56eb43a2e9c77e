using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.runtime;
using Microsoft.Extensions.DependencyInjection;

namespace calnera.objectstore.figures
{
    /// <summary>
    /// The figures of a stack view's objects, traces and tracks for the viewers' object layers:
    /// an <see cref="ObjectFigureSource"/> styled through the view's object style engine, in the
    /// view's zoom and offset (as the export overlays' painter sets it up).
    /// </summary>
    public class ObjectFigureProvider : IObjectFigureProvider
    {
        public IList<ObjectFigure> LoadFigures(StackViewModel view, Rectangle region, CancellationToken cancellation)
        {
            var figures = new List<ObjectFigure>();
            var scope = view.getScope();
            var styles = view.ObjectStyles;
            if (scope == null || styles == null)
            {
                return figures;
            }

            // The context stays open while the figures are loaded, because the source reads the
            // styles and the store from it.
            using (var context = styles.CreateContext())
            {
                if (context.Store == null)
                {
                    return figures;
                }

                var source = new ObjectFigureSource();
                source.SetSource(context, scope);
                source.Transform = new Transform()
                {
                    ZoomX = view.ZoomFactorX,
                    ZoomY = view.ZoomFactorY,
                    Scope = view.getStackBounds().Location,
                    View = view.getViewOffset()
                };

                var settings = view.ObjectSettings;
                var request = new ObjectFigureRequest
                {
                    XYBounds = region,
                    Z = (int)view.getPlane(),
                    T = (int)view.getTick(),
                    Primary = settings.Primary,
                    Secondary = settings.Secondary,
                    ViewMode = settings.FilterMode,
                    ObjectStyles = styles
                };

                // Objects first, then traces, then tracks on top (as ObjectFigurePainter paints them).
                figures.AddRange(source.LoadObjectFigures(context.Store, request, cancellation));
                figures.AddRange(source.LoadTraceFigures(context.Store, request, cancellation));
                figures.AddRange(source.LoadTrackFigures(context.Store, request, cancellation));
            }
            return figures;
        }
    }

    /// <summary>Registers the object figure provider the 2D viewer fills its object layer from.</summary>
    public class ObjectFiguresPlugin : IServiceProviderPlugin
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IObjectFigureProvider, ObjectFigureProvider>();
        }
    }
}
