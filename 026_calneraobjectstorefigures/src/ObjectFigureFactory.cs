/*
 * Builds one drawable figure for a stored object at a given z plane and time point.
 * CreateObjectFigure picks a per-type helper from the object's runtime type. Each helper asks
 * FigureFactory to fill a shared ObjectFigureReference, then applies style colours unless the
 * build was cancelled or produced nothing. The dispatcher then applies the view transform and
 * returns the figure. Trace preferences are read and written through a preferences node that is
 * fetched once and cached.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Threading;
using calnera.browser.drawing;
using calnera.browser.preferences;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.styles;

namespace calnera.objectstore.figures;


public class ObjectFigureFactory
{
    #region Preferences

    private const string FigureNodeName = "ObjectStore.Figures";

    /// <summary>
    /// Stays null until FigureNode is first read, then holds the root node for every later
    /// preference access.
    /// </summary>
    private static IPreferencesNode s_figureNode;

    private static IPreferencesNode FigureNode
    {
        get
        {
            if (s_figureNode is null)
            {
                s_figureNode = Browser.PreferencesService.getPreferencesRootNode(FigureNodeName);
            }

            return s_figureNode;
        }
    }

    private const float DefaultTraceResolution = 1.0f;

    /// <summary>
    /// The getter falls back to 1.0 when nothing is stored. The setter caps values at 1.0, so
    /// setting 2.5 stores 1.0 while 0.5 is kept as given.
    /// </summary>
    public static float TraceResolution
    {
        get => FigureNode.getFloat("TraceResolution", DefaultTraceResolution);
        set => FigureNode.setFloat("TraceResolution", Math.Min(1.0f, value));
    }

    private const int DefaultTraceStepSize = 3;

    /// <summary>
    /// The setter raises values below 1 to 1, so 0 or -4 both store 1; the default when unset is 3.
    /// </summary>
    public static int TraceStepSize
    {
        get => FigureNode.getInt32("TraceStepSize", DefaultTraceStepSize);
        set => FigureNode.setInt32("TraceStepSize", Math.Max(1, value));
    }

    private const bool DefaultUseSelectionShadow = true;

    public static bool UseSelectionShadow
    {
        get => FigureNode.getBoolean("UseSelectionShadow", DefaultUseSelectionShadow);
        set => FigureNode.setBoolean("UseSelectionShadow", value);
    }

    #endregion


    /// <summary>
    /// Returns null for a null object, an unsupported type, a cancelled build, or a helper that
    /// produced no figure. Otherwise it returns the styled figure after Transform has been applied.
    /// The t argument is used only for tracks, and image may be null.
    /// </summary>
    public static ObjectFigure CreateObjectFigure(StorageObject storageObject, ObjectStyle style, IImage5D image, Rectangle clippingBounds, int z, int t, Transform transform, bool extractOutline, CancellationToken cancellation)
    {
        if (storageObject is null)
        {
            return null;
        }

        // The helper sets Figure on this reference; a Figure still null afterwards means nothing
        // is drawn.
        var figureReference = new ObjectFigureReference
        {
            Id = storageObject.Id
        };

        switch (storageObject)
        {
            case Line3DObject line3D:
                CreateLine3DFigure(figureReference, line3D, style, image, clippingBounds, z, transform, extractOutline, cancellation);
                break;

            case MarkerObject marker:
                CreateMarkerFigure(figureReference, marker, style, cancellation);
                break;

            case MultiMarkerObject multiMarker:
                CreateMultiMarkerFigure(figureReference, multiMarker, style, clippingBounds, z, cancellation);
                break;

            case RegionObject region:
                CreateRegionFigure(figureReference, region, style, extractOutline, cancellation);
                break;

            case SegmentObject segment:
                CreateSegmentFigure(figureReference, segment, style, clippingBounds, z, transform, extractOutline, cancellation);
                break;

            case TraceObject trace:
                CreateTraceFigure(figureReference, trace, style, image, clippingBounds, z, transform, cancellation);
                break;

            case TrackObject track:
                CreateTrackFigure(figureReference, track, style, image, t, cancellation);
                break;

            default:
                // Unsupported object type.
                break;
        }

        // This checks again after the helper, because a helper that sees cancellation returns
        // early and may leave an unstyled figure behind; that figure is discarded here rather than
        // returned.
        if (cancellation.IsCancellationRequested || (figureReference.Figure is null))
        {
            return null;
        }

        // The transform is applied only here, after styling; the helpers use it only to derive a
        // zoom.
        figureReference.Figure.Transform(transform);

        return figureReference.Figure;
    }

    private static void CreateLine3DFigure(ObjectFigureReference figureReference, Line3DObject line3D, ObjectStyle style, IImage5D image, Rectangle clippingBounds, int z, Transform transform, bool extractOutline, CancellationToken cancellation)
    {
        // Takes the larger axis zoom, so ZoomX 2 with ZoomY 0.5 gives 2.
        var zoom = Math.Max(transform.ZoomX, transform.ZoomY);
        // Keeps geometries whose z range contains z, inclusive at both ends: Z1 2 and Z2 5 show on
        // planes 2 through 5. The filter runs lazily when FigureFactory enumerates it.
        var geometries = line3D.Geometries.Where(geom => geom.Bounds.Z1 <= z && geom.Bounds.Z2 >= z);

        FigureFactory.CreateSegmentFigure(figureReference, geometries, clippingBounds, zoom, extractOutline, cancellation);

        if (cancellation.IsCancellationRequested || (figureReference.Figure is null))
        {
            return;
        }

        // Opacity2D becomes the colour's alpha, so 0.5 gives alpha 127.
        figureReference.Figure.ForegroundColor = GetAlphaColor(style.Color.ARGB, style.Opacity2D);
        figureReference.Figure.FigureType = ObjectFigureType.Annotation;
    }

    private static void CreateMarkerFigure(ObjectFigureReference figureReference, MarkerObject marker, ObjectStyle style, CancellationToken cancellation)
    {
        FigureFactory.CreateMarkerFigure(figureReference, marker);

        if (cancellation.IsCancellationRequested || (figureReference.Figure is null))
        {
            return;
        }

        figureReference.Figure.ForegroundColor = GetAlphaColor(style.Color.ARGB, style.Opacity2D);
        figureReference.Figure.FigureType = ObjectFigureType.Annotation;
    }

    private static void CreateMultiMarkerFigure(ObjectFigureReference figureReference, MultiMarkerObject marker, ObjectStyle style, Rectangle clippingBounds, int z, CancellationToken cancellation)
    {
        FigureFactory.CreateMultiMarkerFigure(figureReference, marker.Geometries, clippingBounds, z);

        if (cancellation.IsCancellationRequested || (figureReference.Figure is null))
        {
            return;
        }

        figureReference.Figure.ForegroundColor = GetAlphaColor(style.Color.ARGB, style.Opacity2D);
        figureReference.Figure.FigureType = ObjectFigureType.Annotation;
    }

    private static void CreateRegionFigure(ObjectFigureReference figureReference, RegionObject region, ObjectStyle style, bool extractOutline, CancellationToken cancellation)
    {
        FigureFactory.CreateRegionFigure(figureReference, region.Bounds, extractOutline);

        if (cancellation.IsCancellationRequested || (figureReference.Figure is null))
        {
            return;
        }

        figureReference.Figure.ForegroundColor = GetAlphaColor(style.Color.ARGB, style.Opacity2D);
        figureReference.Figure.FigureType = ObjectFigureType.Annotation;
    }

    private static void CreateSegmentFigure(ObjectFigureReference figureReference, SegmentObject segment, ObjectStyle style, Rectangle clippingBounds, int z, Transform transform, bool extractOutline, CancellationToken cancellation)
    {
        var zoom = Math.Max(transform.ZoomX, transform.ZoomY);
        // Unlike 3D lines, a segment geometry matches only when its Z1 equals z; Z2 is not
        // consulted.
        var geometries = segment.Geometries.Where(geom => geom.Bounds.Z1 == z);

        FigureFactory.CreateSegmentFigure(figureReference, geometries, clippingBounds, zoom, extractOutline, cancellation);

        if (cancellation.IsCancellationRequested || (figureReference.Figure is null))
        {
            return;
        }

        // The outline keeps the alpha carried in the style ARGB. Opacity2D drives only the fill,
        // and the fill is added only when opacity is above 0.
        figureReference.Figure.ForegroundColor = Color.FromArgb(style.Color.ARGB);
        if (style.Opacity2D > 0)
        {
            figureReference.Figure.Fill = true;
            // An opacity of 0.4 gives a fill alpha of (int)(255 * 0.4) = 102 over the outline
            // colour.
            figureReference.Figure.BackgroundColor = Color.FromArgb((int)(255 * style.Opacity2D), figureReference.Figure.ForegroundColor);
        }

        figureReference.Figure.FigureType = ObjectFigureType.Annotation;
    }

    private static void CreateTraceFigure(ObjectFigureReference figureReference, TraceObject trace, ObjectStyle style, IImage5D image, Rectangle clippingRect, int z, Transform transform, CancellationToken cancellation)
    {
        // Without an image, the default pixel size and a single plane are used.
        var pixelSize = (image is null) ? PixelSize.Default : image.PixelSize;
        var numPlanes = (image is null) ? 1 : image.Bounds.SizeZ;
        // Rectangle Right and Bottom are exclusive, so they are reduced to the last included
        // pixel: X 10 with width 20 gives X1 10 and X2 29.
        var clippingBounds = new Bounds2D(clippingRect.X, clippingRect.Y, clippingRect.Right - 1, clippingRect.Bottom - 1);
        // The clip box is limited to the single plane z.
        var geometryBounds = new GeometryBounds
        {
            X1 = clippingBounds.X1, Y1 = clippingBounds.Y1, X2 = clippingBounds.X2, Y2 = clippingBounds.Y2,
            Z1 = z,
            Z2 = z
        };
        var zoom = Math.Max(transform.ZoomX, transform.ZoomY);

        // Outline extraction is always off for traces, whatever the caller asked for.
        FigureFactory.CreateTraceFigure(figureReference, trace.Layout, style.Visualization2D, style, geometryBounds, pixelSize, zoom, extractOutline: false, numPlanes, cancellation);

        if (cancellation.IsCancellationRequested || (figureReference.Figure is null))
        {
            return;
        }

        // Only the envelope view is filled here, using white at the style opacity.
        if (style.Visualization2D == ObjectVisualization.Filled)
        {
            // An opacity of 0 leaves the envelope unfilled. This helper sets neither
            // ForegroundColor nor FigureType.
            if (style.Opacity2D > 0)
            {
                figureReference.Figure.Fill = true;
                figureReference.Figure.BackgroundColor = Color.FromArgb((int)(255 * style.Opacity2D), Color.White);
            }
        }
    }

    private static void CreateTrackFigure(ObjectFigureReference figureReference, TrackObject track, ObjectStyle style, IImage5D image, int t, CancellationToken cancellation)
    {
        // The helper takes the last time index; without an image a single time point is assumed.
        FigureFactory.CreateTrackFigure(figureReference, track.Layout, style, t, (image is null) ? 0 : image.Bounds.SizeT - 1);

        if (cancellation.IsCancellationRequested || (figureReference.Figure is null))
        {
            return;
        }

        figureReference.Figure.ForegroundColor = GetAlphaColor(style.Color.ARGB, style.Opacity2D);
        figureReference.Figure.FigureType = ObjectFigureType.Annotation;
    }

    /// <summary>
    /// Replaces the alpha of argb with alpha * 255, truncated toward zero. Color.FromArgb throws
    /// when the result falls outside 0 to 255, so alpha must lie between 0 and 1.
    /// </summary>
    private static Color GetAlphaColor(int argb, float alpha)
    {
        var c = Color.FromArgb(argb);
        return Color.FromArgb((int)(255 * alpha), c);
    }
}
