/*
 * Builds drawable figures from an object store for one view request, in three kinds: segment-like
 * objects, traces and tracks. Each public loader runs its core loader once with the primary filter
 * and, when the request has one, again with the secondary filter, then merges the two by figure
 * type and object id. Each core builds a Selection from the request, then looks up each object's
 * style in the inherited RuleContext and creates figures through FigureFactory. It applies color,
 * fill and z-index, maps the figure through the current Transform and tags it with its loading
 * origin. RecolorFigures restyles figures that are already loaded without reading geometry again.
 * The loaders are lazy, so the store is only queried while the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using calnera.browser.drawing;
using calnera.browser.util;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.styles;
using calnera.visionui;
namespace calnera.objectstore.figures
{
    /// <summary>
    /// SetSource must supply the rule context and image before loading, and Transform must be set,
    /// because every core reads its zoom and maps figures through it.
    /// </summary>
    public class ObjectFigureSource : ObjectSource
    {
        /// <summary>
        /// Note: doesn't include track objects (assigned to object states)
        /// </summary>
        static int[] s_segmentObjectTypes = new[]
        { 
            (int)ObjectType.Segment, 
            (int)ObjectType.Distribution, 
            (int)ObjectType.Region,
            (int)ObjectType.Marker,
            (int)ObjectType.MultiMarker
        };
        /// <summary>
        /// Trace and track types are kept in their own arrays so that each core queries only the
        /// types it can draw.
        /// </summary>
        static int[] s_traceObjectTypes = new[] { (int)ObjectType.Trace };
        static int[] s_trackObjectTypes = new[] { (int)ObjectType.Track };

        /// <summary>
        /// Shared by every figure produced here: each figure is mapped through it, and its larger
        /// zoom axis is passed to the figure factory.
        /// </summary>
        Transform m_transform;

        /// <summary>
        /// Passed unchanged to every FigureFactory call that creates region, centroid, segment or
        /// trace figures.
        /// </summary>
        public bool ExtractOutline { get; set; }

        public Transform Transform
        {
            get { return m_transform; }
            set { m_transform = value; }
        }

        /// <summary>
        /// Loads all of the segment figures for the specified region and zoom factor.
        /// </summary>
        /// <param name="store">The ObjectStore to load from.</param>
        /// <param name="request">The load request.</param>
        /// <remarks>For best performance call this method from a background thread.</remarks>
        public IEnumerable<ObjectFigure> LoadObjectFigures(IObjectStore store, ObjectFigureRequest request, CancellationToken cancellation)
        {
            // Nothing is read from the store here. The work happens while the returned sequence is
            // enumerated, and the token is checked once per loaded object.
            return LoadPrimaryAndSecondary(request, (filter, origin) => LoadObjectFiguresCore(store, request, filter, origin, cancellation));
        }

        public IEnumerable<ObjectFigure> LoadTraceFigures(IObjectStore store, ObjectFigureRequest request, CancellationToken cancellation)
        {
            return LoadPrimaryAndSecondary(request, (filter, origin) => LoadTraceFiguresCore(store, request, filter, origin, cancellation));
        }

        public IEnumerable<ObjectFigure> LoadTrackFigures(IObjectStore store, ObjectFigureRequest request, CancellationToken cancellation)
        {
            return LoadPrimaryAndSecondary(request, (filter, origin) => LoadTrackFiguresCore(store, request, filter, origin, cancellation));
        }

        /// <summary>
        /// Style lookups are batched into two rule queries. Track styles are fetched first, because
        /// only a track's color mode shows whether its spot ids need styles too. Spot styles are
        /// then fetched in one call. The monitor's task size is the number of distinct non-track
        /// ids plus the number of distinct track ids.
        /// </summary>
        public void RecolorFigures(List<ObjectFigure> figures, ObjectFigureRequest request, IProgressMonitor monitor)
        {
            var spotIdsSeen = new HashSet<long>();
            var trackFigures = new Dictionary<long, TrackObjectFigure>();

            foreach (var figure in figures)
            {
                // Track figures are keyed by object id, so a repeated track id keeps the last
                // figure. Every other figure only adds its id to the set.
                if (figure is TrackObjectFigure trackFigure)
                {
                    trackFigures[figure.ObjectId] = trackFigure;
                }
                else
                {
                    spotIdsSeen.Add(figure.ObjectId);
                }
            }

            if (monitor.IsCanceled)
            {
                return;
            }

            monitor.BeginTask(spotIdsSeen.Count + trackFigures.Count);

            var trackStyles = RuleContext.GetStyles(trackFigures.Keys, monitor.Token);

            if (monitor.IsCanceled)
            {
                return;
            }

            // Only the TrackColor mode colors each spot from its own style, so only those tracks
            // add their spot ids to the second query.
            foreach (var kv in trackFigures)
            {
                var color = trackStyles.GetColor(kv.Key);
                if (ObjectColorSettings.GetTrackColorMode(color) == TrackColor.TrackColor)
                {
                    spotIdsSeen.UnionWith(kv.Value.GetSpotIds());
                }
            }

            var objectStyles = RuleContext.GetStyles(spotIdsSeen, monitor.Token);

            if (monitor.IsCanceled)
            {
                return;
            }

            foreach (var figure in figures)
            {
                // For a parent figure only its own style is used. Tracks are handled by color
                // mode, in the same way as in LoadTrackFiguresCore.
                if (figure.IsParentObject)
                {
                    if (figure is TrackObjectFigure trackFigure)
                    {
                        var color = trackStyles.GetColor(figure.ObjectId);
                        var zIndex = trackStyles.GetZIndex(figure.ObjectId);

                        switch (ObjectColorSettings.GetTrackColorMode(color))
                        {
                            // the track groups itself, every spot has the same color as the track
                            case TrackColor.EveryTimepoint:
                                ApplyStyle(figure, color.ARGB, 0, zIndex);
                                break;

                            //track color changes over time
                            case TrackColor.TimeInTrackColor:
                                trackFigure.SetTimeBased();
                                break;

                            // color each spot with its own style color
                            case TrackColor.TrackColor:
                                trackFigure.SetSpotColors(trackFigure.GetSpotIds().ToDictionary(spot => spot, spot => objectStyles.GetColor(spot)));
                                break;
                        }
                    }
                    else
                    {
                        // only color the parent
                        var color = objectStyles.GetColor(figure.ObjectId);
                        var zIndex = objectStyles.GetZIndex(figure.ObjectId);
                        ApplyStyle(figure, color.ARGB, 0, zIndex);
                    }

                    continue;
                }

                // note: we don't set visibility on other figures for now

                var col = StyleColor.Invalid;
                int fAlpha = 0;
                int zIdx = 0;
                if (objectStyles.TryGetValue(figure.ObjectId, out ObjectStyle style))
                {
                    col = style.Color;

                    // Opacity is scaled to a byte and clamped. For example 0.5 gives 127, 1.2
                    // gives 306 and is clamped to 255, and a negative value gives 0.
                    fAlpha = Math.Max(Math.Min((int)(style.Opacity2D * 255.0f), 255), 0);
                    zIdx = style.ZIndex;
                }

                // Fill alpha is passed only to figures that already fill. A zero alpha makes
                // ApplyStyle leave the background and Fill as they are.
                ApplyStyle(figure, col.ARGB, figure.Fill ? fAlpha : 0, zIdx);
            }
        }


        /// <summary>
        /// Loads segments, distributions, regions, markers and multi-markers. For each one it
        /// yields an optional bounding-box figure followed by the object's own figure.
        /// </summary>
        IEnumerable<ObjectFigure> LoadObjectFiguresCore(
           IObjectStore store, ObjectFigureRequest request, ObjectFilterSettings filter, ObjectLoadingOrigin origin, CancellationToken cancellation)
        {
            // An empty intersection between the filter's types and the segment types means nothing
            // can match, so nothing is loaded.
            var objectTypes = RestrictObjectTypes(filter, s_segmentObjectTypes);
            if (objectTypes.Length == 0)
            {
                yield break;
            }

            // A null ParentIds means no parent restriction. An empty array means no parent can
            // match, so nothing is loaded.
            if (filter.ParentIds != null && filter.ParentIds.Length == 0)
            {
                yield break;
            }

            // Geometry is fetched and clipped on the single Z plane of the request.
            var geometryBounds = new GeometryBounds
            {
                X1 = request.X1,
                X2 = request.X2,
                Y1 = request.Y1,
                Y2 = request.Y2,
                Z1 = request.Z,
                Z2 = request.Z
            };

            var clippingBounds = request.XYBounds;
            // The larger of the two zoom axes is passed to segment figure creation, so for example
            // ZoomX 2 with ZoomY 3 gives 3.
            var zoom = Math.Max(this.Transform.ZoomX, this.Transform.ZoomY);

            var selection = BuildSelectionFromRequest(store, request, filter, origin);
            selection.ObjectTypes = objectTypes;
            // Geometry and state are added to whatever parts the selection already asks for, so
            // that outlines and styles can be built without further reads.
            selection.SetParts(selection.Parts | ObjectParts.Geometry | ObjectParts.State);

            var pixelSize = Image == null ? PixelSize.Default : Image.PixelSize;

            // Declared outside the loop and set by each type case. It decides whether an extra
            // bounding box is drawn and what figure type the element gets.
            var okType = ObjectFigureType.Object;    // for bounding boxes

            foreach (var info in ObjectStoreHelper.LoadObjects(store, selection))
            {
                if (cancellation.IsCancellationRequested)
                {
                    break;
                }

                var obj = info.ToStorageObject();
                var objectStyle = RuleContext.GetStyle(obj, cancellation);

                var color = objectStyle.Color;

                // Opacity is clamped to 0..255 in the same way as in RecolorFigures. Distribution,
                // multi-marker and region cases override it with 0 below.
                int fillAlpha = Math.Max(Math.Min((int)(objectStyle.Opacity2D * 255.0f), 255), 0);

                var visualization = objectStyle.Visualization2D;
                var centroidScaling = objectStyle.CentroidScaling2D;
                var showBoundingBox = objectStyle.BoundingBoxMode != ObjectBoundingBoxMode.None;
                var zIndex = objectStyle.ZIndex;

                ObjectFigureReference figRef = new ObjectFigureReference() { Id = info.Id };

                switch (info.TypeId)
                {
                    case (int)ObjectType.Segment:

                        okType = ObjectFigureType.Object;

                        switch (visualization)
                        {
                            case ObjectVisualization.Outline:

                                // When no geometry came with the object, only the geometry inside
                                // the request bounds is fetched. Otherwise the geometry already
                                // loaded is filtered to the parts whose bounds overlap the
                                // request.
                                if (obj.Geometries == null)
                                {
                                    obj.Geometries = RuleContext.Commands.GetGeometry(info.Id, geometryBounds).ToList();
                                }
                                else
                                {
                                    obj.Geometries = obj.Geometries.Where(geom => Intersects(geometryBounds, geom.Bounds)).ToList();
                                }

                                break;

                            // Centroid figures are built from the object's bounds only, so no
                            // geometry is needed.
                            case ObjectVisualization.CentroidApproximated:
                                FigureFactory.CreateAutoCentroidFigure(figRef, info.Bounds, centroidScaling, ExtractOutline);
                                break;

                            case ObjectVisualization.CentroidFixed:
                                FigureFactory.CreateFixedCentroidFigure(figRef, info.Bounds, centroidScaling, ExtractOutline);
                                break;
                        }

                        // Centroid visualizations keep their centroid figure, and hidden segments
                        // are not drawn; every other visualization draws the segment figure.
                        if (visualization != ObjectVisualization.CentroidApproximated &&
                            visualization != ObjectVisualization.CentroidFixed &&
                            visualization != ObjectVisualization.Hidden)
                        {
                            FigureFactory.CreateSegmentFigure(figRef, obj.Geometries, clippingBounds, zoom, ExtractOutline, cancellation);
                        }

                        break;

                    case (int)ObjectType.Distribution:

                        // for distributions the style is determined in the style viewer.
                        fillAlpha = 0;
                        okType = ObjectFigureType.Object;

                        if (visualization != ObjectVisualization.Hidden)
                        {
                            RuleContext.LoadGeometry(obj);
                            FigureFactory.CreateSegmentFigure(figRef, obj.Geometries, clippingBounds, zoom, ExtractOutline, cancellation);
                        }

                        break;

                    // Multi-markers fetch missing geometry within the request bounds and draw on
                    // the request's Z plane, with no fill.
                    case (int)ObjectType.MultiMarker:

                        fillAlpha = 0;
                        okType = ObjectFigureType.Object;

                        if (obj.Geometries == null)
                        {
                            obj.Geometries = RuleContext.Commands.GetGeometry(info.Id, geometryBounds).ToList();
                        }

                        FigureFactory.CreateMultiMarkerFigure(figRef, obj.Geometries, clippingBounds, request.Z);

                        break;

                    // Regions and markers are markup objects, so the bounding-box block below
                    // never adds a second figure for them.
                    case (int)ObjectType.Region:

                        fillAlpha = 0;
                        okType = ObjectFigureType.MarkupObject;

                        FigureFactory.CreateRegionFigure(figRef, info.Bounds, ExtractOutline);

                        break;

                    case (int)ObjectType.Marker:
                        okType = ObjectFigureType.MarkupObject;
                        RuleContext.LoadGeometry(obj);
                        FigureFactory.CreateMarkerFigure(figRef, obj);
                        break;
                }

                // draw bounding box figure in addition
                if (showBoundingBox && okType == ObjectFigureType.Object)
                {
                    var boundingBoxRef = new ObjectFigureReference() { Id = info.Id };
                    FigureFactory.CreateRegionFigure(boundingBoxRef, info.Bounds, ExtractOutline);

                    if (boundingBoxRef.Figure != null)
                    {
                        ApplyStyle(boundingBoxRef.Figure, color.ARGB, 0, zIndex);
                        boundingBoxRef.Figure.Transform(m_transform);
                        boundingBoxRef.Figure.LoadingOrigin = origin;

                        boundingBoxRef.Figure.FigureType = ObjectFigureType.BoundingBox;
                        boundingBoxRef.Figure.SelectionStyle = SelectionStyle.BoundingBox;

                        yield return boundingBoxRef.Figure;
                    }
                }

                // draw element
                if (figRef.Figure != null)
                {
                    ApplyStyle(figRef.Figure, color.ARGB, fillAlpha, zIndex);
                    figRef.Figure.Transform(m_transform);
                    figRef.Figure.LoadingOrigin = origin;
                    // Without a bounding box the element is always typed Object. With one it keeps
                    // its case type, which is Object or MarkupObject.
                    figRef.Figure.FigureType = showBoundingBox ? okType : ObjectFigureType.Object;

                    // Markup figures and figures without a separate bounding-box figure also
                    // become selectable by their bounds.
                    if ((figRef.Figure.FigureType != ObjectFigureType.Object) || (!showBoundingBox))
                    {
                        // only fall back to bounding box selection when where **not** showing boundingbox figure
                        figRef.Figure.SelectionStyle |= SelectionStyle.BoundingBox;
                    }

                    yield return figRef.Figure;
                }
            }
        }

        /// <summary>
        /// Loads objects of type Trace from the objectstore within the requested bounds
        /// and creates trace figures from their trace layouts.
        /// </summary>
        /// <param name="store">the IObjectStore</param>
        /// <param name="request">the load request</param>
        /// <param name="filter">the object filter</param>
        /// <param name="origin">the loading origin of the figures</param>
        IEnumerable<ObjectFigure> LoadTraceFiguresCore(
            IObjectStore store, ObjectFigureRequest request, ObjectFilterSettings filter, ObjectLoadingOrigin origin, CancellationToken cancellation)
        {
            // Loads trace objects that have a stored trace layout and draws them through
            // FigureFactory.CreateTraceFigure, with an optional bounding box.
            var objectTypes = RestrictObjectTypes(filter, s_traceObjectTypes);
            if (objectTypes.Length == 0)
            {
                yield break;
            }

            if (filter.ParentIds != null && filter.ParentIds.Length == 0)
            {
                yield break;
            }

            var zoom = Math.Max(this.Transform.ZoomX, this.Transform.ZoomY);

            var selection = BuildSelectionFromRequest(store, request, filter, origin);
            selection.ObjectTypes = objectTypes;
            selection.SetParts(selection.Parts | ObjectParts.Geometry | ObjectParts.State);

            var geometryBounds = new GeometryBounds
            {
                X1 = request.X1,
                X2 = request.X2,
                Y1 = request.Y1,
                Y2 = request.Y2,
                Z1 = request.Z,
                Z2 = request.Z
            };

            // When the filter is not limited to the current Z, the selection's Z range is widened.
            // For example, a fade-out of 0.25 on an image 10 planes deep gives ceil(2.5) = 3, so Z
            // becomes Z-3..Z+3. When fade-out is off or at least 1, the Z limits are removed.
            // Child geometry below stays clipped to the request's own plane.
            if (!filter.CurrentZ)
            {
                if (ObjectStyleDefaults.ShowTraceFadeOut && ObjectStyleDefaults.TraceFadeOut < 1.0f)
                {
                    var fadeoutSize = (int)Math.Max(0.0, Math.Ceiling(ObjectStyleDefaults.TraceFadeOut * Image.Bounds.SizeZ));
                    selection.Bounds.Z1 -= fadeoutSize;
                    selection.Bounds.Z2 += fadeoutSize;
                }
                else
                {
                    selection.Bounds.Z1 = null;
                    selection.Bounds.Z2 = null;
                }
            }

            var pixelSize = Image == null ? PixelSize.Default : Image.PixelSize;

            foreach (var info in ObjectStoreHelper.LoadObjects(store, selection))
            {
                if (cancellation.IsCancellationRequested)
                {
                    break;
                }

                // Objects that are not traces, or that have no layout, are skipped without
                // producing a figure.
                if (!(info.ToStorageObject() is TraceObject obj))
                {
                    continue;
                }

                obj.Layout = RuleContext.Commands.GetTraceLayout(obj.Id);
                if (obj.Layout == null)
                {
                    continue;
                }

                var objectStyle = RuleContext.GetStyle(obj, cancellation);

                var color = objectStyle.Color;

                int fillAlpha = Math.Max(Math.Min((int)(objectStyle.Opacity2D * 255.0f), 255), 0);

                var visualization = objectStyle.Visualization2D;
                var showBoundingBox = objectStyle.BoundingBoxMode != ObjectBoundingBoxMode.None;
                var zIndex = objectStyle.ZIndex;

                // Only the outline visualization needs the trace's children and their geometry.
                // Each child's geometry is clipped to the request bounds. A cancellation at either
                // check ends the whole enumeration.
                if (visualization == ObjectVisualization.Outline)
                {
                    obj.Layout.TraceObject = obj;
                    obj.Layout.TraceObject.Children = RuleContext.Commands.GetObjects(RuleContext.Commands.GetChildrenIds(obj.Id)).ToArray();

                    if (cancellation.IsCancellationRequested)
                    {
                        break;
                    }

                    foreach (var child in obj.Layout.TraceObject.Children)
                    {
                        child.Geometries = RuleContext.Commands.GetGeometry(child.Id, geometryBounds).ToArray();

                        if (cancellation.IsCancellationRequested)
                        {
                            yield break;
                        }
                    }
                }

                ObjectFigureReference figRef = new ObjectFigureReference() { Id = info.Id };
                // The image depth is passed so that the factory can relate Z positions to the full
                // stack.
                FigureFactory.CreateTraceFigure(figRef, obj.Layout, visualization, objectStyle, geometryBounds, pixelSize, zoom, ExtractOutline, Image.Bounds.SizeZ, cancellation);

                // draw bounding box figure in addition
                if (showBoundingBox)
                {
                    var boundingBoxRef = new ObjectFigureReference() { Id = info.Id };
                    FigureFactory.CreateRegionFigure(boundingBoxRef, info.Bounds, ExtractOutline);

                    if (boundingBoxRef.Figure != null)
                    {
                        ApplyStyle(boundingBoxRef.Figure, color.ARGB, 0, zIndex);
                        boundingBoxRef.Figure.Transform(m_transform);
                        boundingBoxRef.Figure.LoadingOrigin = origin;

                        boundingBoxRef.Figure.FigureType = ObjectFigureType.BoundingBox;
                        boundingBoxRef.Figure.SelectionStyle = SelectionStyle.BoundingBox;

                        yield return boundingBoxRef.Figure;
                    }
                }

                // draw element
                if (figRef.Figure != null)
                {
                    ApplyStyle(figRef.Figure, color.ARGB, fillAlpha, zIndex);
                    figRef.Figure.Transform(m_transform);
                    figRef.Figure.LoadingOrigin = origin;

                    // Trace figures are always typed Object, so the check below reduces to "no
                    // bounding box is shown".
                    figRef.Figure.FigureType = ObjectFigureType.Object;

                    if ((figRef.Figure.FigureType != ObjectFigureType.Object) || (!showBoundingBox))
                    {
                        // only fall back to bounding box selection when where **not** showing boundingbox figure
                        figRef.Figure.SelectionStyle |= SelectionStyle.BoundingBox;
                    }

                    yield return figRef.Figure;
                }
            }
        }
        /// <summary>
        /// Overlap test on closed intervals in X, Y and Z, so bounds that only touch still count.
        /// For example, X 0..10 and 10..20 intersect, but 0..9 and 10..20 do not.
        /// </summary>
        private bool Intersects(GeometryBounds geometryBounds, GeometryBounds bounds)
        {
            if (!((geometryBounds.X2 >= bounds.X1) && (geometryBounds.Y2 >= bounds.Y1) && (geometryBounds.Z2 >= bounds.Z1)))
            {
                return false;
            }

            if (!((bounds.X2 >= geometryBounds.X1) && (bounds.Y2 >= geometryBounds.Y1) && (bounds.Z2 >= geometryBounds.Z1)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tracks are gated by HasObjectType rather than RestrictObjectTypes. They ask for child
        /// ids and state instead of geometry, and the layout comes from
        /// ObjectStoreHelper.LoadTracks, which receives the negation of the filter's CurrentT flag.
        /// </summary>
        IEnumerable<ObjectFigure> LoadTrackFiguresCore(
            IObjectStore store, ObjectFigureRequest request, ObjectFilterSettings filter, ObjectLoadingOrigin origin, CancellationToken cancellation
            )
        {
            if (!filter.HasObjectType((int)ObjectType.Track))
            {
                yield break;
            }

            if (filter.ParentIds != null && filter.ParentIds.Length == 0)
            {
                yield break;
            }

            var query = BuildSelectionFromRequest(store, request, filter, origin);
            query.ObjectTypes = s_trackObjectTypes;
            query.SetParts(query.Parts | ObjectParts.ChildIds | ObjectParts.State);

            foreach (var info in ObjectStoreHelper.LoadTracks(store, query, !filter.CurrentT))
            {
                if (cancellation.IsCancellationRequested)
                {
                    break;
                }

                var obj = info.ToStorageObject() ;

                var style = RuleContext.GetStyle(obj, cancellation);

                ObjectFigureReference figRef = new ObjectFigureReference() { Id = obj.Id };
                // The request's timepoint and the last timepoint index of the image, SizeT - 1,
                // bound the figure in time.
                FigureFactory.CreateTrackFigure(figRef, info?.TrackLayout, style, request.T, Image.Bounds.SizeT - 1);

                // Only track figures are styled and yielded. Any other result is dropped.
                if (figRef.Figure is TrackObjectFigure figure)
                {
                    var color = style.Color;
                    var trackColor = ObjectColorSettings.GetTrackColorMode(color);
                    var zIndex = style.ZIndex;

                    switch (trackColor)
                    {
                        case TrackColor.EveryTimepoint:
                            ApplyStyle(figure, color.ARGB, 0, zIndex);
                            break;

                        case TrackColor.TimeInTrackColor:
                            figure.SetTimeBased();
                            break;

                        // Unlike RecolorFigures, each track here runs its own style query for its
                        // spots.
                        case TrackColor.TrackColor:
                            var objectStyles = RuleContext.GetStyles(figure.GetSpotIds(), cancellation);
                            figure.SetSpotColors(figure.GetSpotIds().ToDictionary(spot => spot, spot => objectStyles.GetColor(spot)));

                            break;
                    }

                    figure.Transform(m_transform);
                    figure.LoadingOrigin = origin;
                    figure.FigureType = ObjectFigureType.Object;

                    yield return figure;
                }
            }
        }

        /// <summary>
        /// Every query is limited to the request's X/Y box, one Z plane and one timepoint. It is
        /// narrowed to the listed ids and the image's scope when these are present, and it takes
        /// the filter's types, tags and parent ids. Callers replace ObjectTypes and may widen Z
        /// afterwards.
        /// </summary>
        Selection BuildSelectionFromRequest(IObjectStore store, ObjectFigureRequest request, ObjectFilterSettings filter, ObjectLoadingOrigin origin)
        {
            var query = new Selection();

            query.SetBounds(new SelectionBounds
            {
                X1 = request.X1,
                X2 = request.X2,
                Y1 = request.Y1,
                Y2 = request.Y2,
                Z1 = request.Z,
                Z2 = request.Z,
                T1 = request.T,
                T2 = request.T,
            });

            if (request.ObjectIds != null)
            {
                query.SetIdRange(request.ObjectIds);
            }

            if (Image != null)
            {
                var scopeId = store.GetScopeID(Image);
                query.SetScope(scopeId);
            }

            // in Outline mode we highlight children and not their parent objects
            if (origin == ObjectLoadingOrigin.Primary && request.ViewMode == ObjectFilterMode.Outline)
            {
                query.RequireChildren = true;
            }

            query.ObjectTypes = filter.ObjectTypes;
            query.SetTags(filter.Tags);
            // AllTags requires every tag to match. Otherwise any one tag is enough.
            query.TagMode = filter.AllTags ? TagSelectionMode.All : TagSelectionMode.Any;
            query.ParentIds = filter.ParentIds;

            return query;
        }

        /// <summary>
        /// The foreground always takes the full ARGB value. A background with its alpha replaced by
        /// fillAlpha is set only when fillAlpha is above zero, and a fill set earlier is never
        /// cleared here.
        /// </summary>
        void ApplyStyle(
            ObjectFigure figure,
            int dbColor,
            int fillAlpha,
            int zIndex
            )
        {
            int arc = dbColor;
            figure.ForegroundColor = Color.FromArgb(arc);
            figure.ZIndex = zIndex;

            if (fillAlpha > 0)
            {
                arc = ObjectColor.SetAlpha(fillAlpha, arc);
                figure.BackgroundColor = Color.FromArgb(arc);
                figure.Fill = true;
            }
        }

        /// <summary>
        /// Two figures are treated as the same when both their figure type and their object id
        /// match. This lets an object's bounding box and its element survive the merge side by
        /// side.
        /// </summary>
        private class FigureIdComparer : IEqualityComparer<ObjectFigure>
        {
            public static FigureIdComparer Instance = new FigureIdComparer();

            public bool Equals(ObjectFigure x, ObjectFigure y)
            {
                return x.FigureType == y.FigureType && x.ObjectId == y.ObjectId;
            }

            public int GetHashCode(ObjectFigure obj)
            {
                return HashHelper.CombineHashes(
                    obj.FigureType.GetHashCode(),
                    obj.ObjectId.GetHashCode()
                );
            }
        }

        /// <summary>
        /// A missing primary filter becomes default filter settings. Union is deferred, yields
        /// primary figures first and drops later duplicates, so a primary figure wins over a
        /// secondary one with the same id and type, and duplicates within the primary set are
        /// dropped too.
        /// </summary>
        IEnumerable<ObjectFigure> LoadPrimaryAndSecondary(ObjectFigureRequest request, Func<ObjectFilterSettings, ObjectLoadingOrigin, IEnumerable<ObjectFigure>> loadFunc)
        {
            var primary = request.Primary ?? new ObjectFilterSettings();
            var primaryFigures = loadFunc(primary, ObjectLoadingOrigin.Primary);

            if (request.Secondary == null)
            {
                return primaryFigures;
            }

            var secondaryFigures = loadFunc(request.Secondary, ObjectLoadingOrigin.Secondary);

            return primaryFigures.Union(secondaryFigures, FigureIdComparer.Instance);
        }

        /// <summary>
        /// A null filter list allows every supported type. Otherwise the result keeps the filter's
        /// order without duplicates, so a filter of Trace and Segment against the segment types
        /// gives just Segment.
        /// </summary>
        int[] RestrictObjectTypes(ObjectFilterSettings filter, int[] allowedTypes)
        {
            var objectTypes = filter.ObjectTypes;
            if (objectTypes == null)
            {
                return allowedTypes;
            }

            return objectTypes.Intersect(allowedTypes).ToArray();
        }
    }
}
