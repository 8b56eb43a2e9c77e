/*
 * Builds drawable figures for stored objects and assigns them to ObjectFigureReference.Figure:
 * region boxes, markers, centroid symbols, segment geometries, multi-markers, time tracks, and
 * traces drawn either as lines or as filled masks. Most public Create methods return early when
 * the reference already holds a figure or the input is missing. Segment and trace-surface figures
 * share the Add helpers, which turn geometries into IDrawingShape lists and trace region masks
 * into polygons, shrinking the mask first when zoom is below 0.9. Trace rendering projects each 3D
 * trace point onto the current plane in one of three projection modes chosen from the style's
 * fade-out settings, and turns each point's plane distance into an alpha. The surface path builds
 * masks at enlarged resolution and keeps a running skip mask of area already drawn, so overlapping
 * trace parts are filled only once.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.styles;
using calnera.objectstore.styles.trace;
using calnera.objectstore.trace;
using calnera.objectstore.figures;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using calnera.objectstore.commands.trace;

namespace calnera.objectstore.figures
{
    /// <summary>
    /// Stateless helpers. The only shared inputs they read are the static settings
    /// ObjectFigureFactory.UseSelectionShadow, TraceStepSize and TraceResolution.
    /// </summary>
    internal static class FigureFactory
    {
        #region Object

        /// <summary>
        /// Produces a dashed, 2-pixel, non-anti-aliased rectangle around the object's bounds, with
        /// a halo as its selection style.
        /// </summary>
        public static void CreateRegionFigure(ObjectFigureReference figureReference, ObjectBounds bounds, bool extractOutline)
        {
            // No figure is built when one already exists, when bounds are null, or when either
            // size exceeds one million in absolute value. The reference is then left as it was.
            if (figureReference.Figure != null || bounds == null || System.Math.Abs(bounds.SizeX) > 1000000 || System.Math.Abs(bounds.SizeY) > 1000000)
            {
                return;
            }
            // With extractOutline the far corner moves out by one pixel, so the outline encloses
            // the last pixel column and row. For example, X1=10 and X2=20 give a rectangle edge at
            // x=21 instead of 20.
            RectangularDrawingShape rectangle = new RectangularDrawingShape(RectangularDrawingShape.ShapeType.Rectangle, new Point(bounds.X1, bounds.Y1),
                new Point(extractOutline ? bounds.X2 + 1 : bounds.X2, extractOutline ? bounds.Y2 + 1: bounds.Y2));
            IDrawingShape[] shapes = new IDrawingShape[] { rectangle };
            figureReference.Figure = new DrawingObjectFigure(figureReference.Id, shapes, false)
            {
                LineWidth = 2F,
                LineStyle = DashStyle.Dash,
                AntiAlias = false,
                SelectionStyle = SelectionStyle.Halo
            };
        }

        public static void CreateMarkerFigure(ObjectFigureReference figureReference, StorageObject marker)
        {
            if (figureReference.Figure != null || marker.Bounds == null)
            {
                return;
            }
            IDrawingShape[] shapes = new IDrawingShape[1];
            // A PointFGeometry location is used as a sub-pixel offset from the bounds' top-left
            // corner. For example, X1=100 with Location.X=2.5 places the marker at x=102.5.
            // Without such a geometry the marker sits on the integer corner.
            if(marker.Geometries?.OfType<PointFGeometry>().FirstOrDefault() is PointFGeometry geometry)
            {
                shapes[0] = new SubPixelMarkerShape(marker.Bounds.X1 + geometry.Location.X, marker.Bounds.Y1 + geometry.Location.Y);
            } else
            {
                shapes[0] = new MarkerShape(marker.Bounds.X1, marker.Bounds.Y1);
            }
            
            figureReference.Figure = new DrawingObjectFigure(figureReference.Id, shapes, false)
            {
                SelectionStyle = SelectionStyle.Halo
            };
        }

        /// <summary>
        /// Draws a centroid symbol of fixed size, scaling times 10, at the centre of the bounds,
        /// whatever the object's extent.
        /// </summary>
        public static void CreateFixedCentroidFigure(ObjectFigureReference figureReference, ObjectBounds bounds, float scaling, bool extractOutline)
        {
            if (figureReference.Figure != null || bounds == null)
            {
                return;
            }
            int left = bounds.X1;
            int top = bounds.Y1;
            int right = bounds.X2;
            int bottom = bounds.Y2;

            // The midpoint of the inclusive bounds. X1=10 and X2=20 give x=15.
            float x = 0.5F * (left + right);
            float y = 0.5F * (top + bottom);

            IDrawingShape[] shapes = new IDrawingShape[] { new CentroidShape(x, y, scaling * 10F) };
            figureReference.Figure = new DrawingObjectFigure(figureReference.Id, shapes, false)
            {
                SelectionStyle = ObjectFigureFactory.UseSelectionShadow ? SelectionStyle.Halo | SelectionStyle.Shadow : SelectionStyle.Halo,
            };
        }

        /// <summary>
        /// Draws an ellipse centred on the object whose half-axes are half the object's extent
        /// times scaling, so the symbol grows with the object.
        /// </summary>
        public static void CreateAutoCentroidFigure(ObjectFigureReference figureReference, ObjectBounds bounds, float scaling, bool extractOutline)
        {
            if (figureReference.Figure != null || bounds == null)
            {
                return;
            }
            int left = bounds.X1;
            int top = bounds.Y1;
            // Same one-pixel widening as in CreateRegionFigure, so an outline covers the last
            // pixel column and row.
            int right = extractOutline ? bounds.X2 + 1 : bounds.X2;
            int bottom = extractOutline ? bounds.Y2 + 1 : bounds.Y2;

            // The +1 centres on pixel edges rather than pixel indices. With extractOutline and
            // X1=10, X2=20: right is 21, x=(10+21+1)/2=16.
            double x = (left + right + 1) / 2.0;
            double y = (top + bottom + 1) / 2.0;
            // With scaling 1 that example gives width 5.5, and the ellipse spans (int)10.5=10 to
            // (int)21.5=21. Math.Max(1, …) keeps the half-axis at least one pixel for single-pixel
            // objects or tiny scaling.
            double width = Math.Max(1, (right - left) * scaling * 0.5);
            double height = Math.Max(1, (bottom - top) * scaling * 0.5);

            IDrawingShape[] shapes = new IDrawingShape[]
            {
                new RectangularDrawingShape(RectangularDrawingShape.ShapeType.Ellipse, new Point((int)(x - width), (int)(y - height)),
                new Point((int)(x + width), (int)(y + height)))
            };
            figureReference.Figure = new DrawingObjectFigure(figureReference.Id, shapes, false)
            {
                SelectionStyle = ObjectFigureFactory.UseSelectionShadow ? SelectionStyle.Halo | SelectionStyle.Shadow : SelectionStyle.Halo,
            };
        }

        #endregion

        #region Segment

        /// <summary>
        /// Turns every geometry of a segment into shapes and wraps them in one figure. Geometry
        /// bounds are united into the 2D figure's rectangle. The cancellation token is passed on to
        /// polygon tracing.
        /// </summary>
        public static void CreateSegmentFigure(ObjectFigureReference figureReference, IEnumerable<Geometry> geometries, Rectangle clippingBounds, double zoom, bool extractOutline, CancellationToken cancellation)
        {
            if (figureReference.Figure != null || geometries == null || !geometries.Any())
            {
                return;
            }
            bool is2D = true;
            // The accumulated bounds start from the first geometry's bounds. Each geometry is
            // united in before the switch, so an id the switch does not list still widens the
            // bounds but adds no shape.
            GeometryBounds bounds = geometries.First().Bounds.Copy();
            List<IDrawingShape> shapes = new List<IDrawingShape>();
            foreach (Geometry geometry in geometries)
            {
                bounds.Union(geometry.Bounds);
                // Each listed id is paired with the cast its helper expects. A geometry whose
                // runtime type does not match that cast reaches the helper as null.
                switch (geometry.NumericTypeId)
                {
                    case 5:
                        AddRectangle(shapes, geometry as RectangleGeometry, extractOutline);
                        break;
                    case 4:
                        AddEllipse(shapes, geometry as EllipseGeometry, extractOutline);
                        break;
                    case 3:
                    case 9:
                        AddPolygon(shapes, geometry as PolygonGeometry, extractOutline, cancellation);
                        break;
                    case 7:
                        AddRegionMask(shapes, geometry as RegionMaskGeometry, clippingBounds, zoom, extractOutline, cancellation);
                        break;
                    case 1:
                        AddPoint(shapes, geometry as PointGeometry);
                        break;
                    case 6:
                    case 11:
                        AddLine3D(shapes, geometry as Line3DGeometry, extractOutline);
                        // One line geometry is enough to make the whole segment a
                        // Line3DObjectFigure. The shapes from any other geometries in the same
                        // segment are carried into it as well.
                        is2D = false;
                        break;
                }
            }
            // Only the 2D figure receives the accumulated bounds and the optional selection
            // shadow. The line figure always uses a plain halo.
            if (is2D)
            {
                figureReference.Figure = new DrawingObjectFigure(figureReference.Id, shapes.ToArray(), new Rectangle(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY), false)
                {
                    SelectionStyle = ObjectFigureFactory.UseSelectionShadow ? SelectionStyle.Halo | SelectionStyle.Shadow : SelectionStyle.Halo
                };
            }
            else
            {
                figureReference.Figure = new Line3DObjectFigure(figureReference.Id, shapes.ToArray())
                {
                    SelectionStyle = SelectionStyle.Halo
                };
            }
        }

        /// <summary>
        /// Uses only the first geometry, and only if it is a MultiMarkerGeometry. Otherwise, or
        /// when a figure already exists, nothing happens.
        /// </summary>
        public static void CreateMultiMarkerFigure(ObjectFigureReference figureReference, IEnumerable<Geometry> geometries,
            Rectangle clippingBounds, int plane)
        {
            MultiMarkerGeometry geometry = geometries?.FirstOrDefault() as MultiMarkerGeometry;
            if (figureReference.Figure != null || geometry == null)
            {
                return;
            }

            // Only markers whose Z equals the requested plane become shapes. A plane with no
            // markers still yields a figure, with an empty shape array.
            IEnumerable<MultiMarkerShape> shapesForPlane = geometry.Markers.Where(p => p.Z == plane).Select(p => new MultiMarkerShape(p.X, p.Y));
            figureReference.Figure = new Line3DObjectFigure(figureReference.Id, shapesForPlane.ToArray())
            {
                SelectionStyle = SelectionStyle.Halo
            };
        }

#endregion

#region Track

        /// <summary>
        /// Sets how a trace point relates to the current plane. CurrentPlaneOnly keeps only the
        /// sphere's cross-section with the plane. FadeOut keeps points within maxDistance planes
        /// and clips the rest at that band. ZProjection flattens every point to plane distance 0.
        /// </summary>
        private enum ProjectionMode
        {
            CurrentPlaneOnly,
            FadeOut,
            ZProjection,
        }

        /// <summary>
        /// Splits every track section into a past part and a future part around currentT and links
        /// sections through their connections. Unlike the other Create methods, it replaces an
        /// existing figure. Time is normalised to 0..1 by maxT, and spots can be faded or dropped
        /// by the dragon-tail settings before any splitting happens.
        /// </summary>
        public static void CreateTrackFigure(ObjectFigureReference figureReference, TrackLayout trackLayout,
            ObjectStyle trackStyle, int currentT, int maxT)
        {
            if (trackLayout is null)
                return;
            // A maxT of zero or less is treated as 1 so the factor stays finite. For example,
            // maxT=50 and currentT=10 give tFactor=0.02 and a normalised current time of 0.2.
            float tFactor = 1f / Math.Max(1, maxT);
            float currentTNormalized = currentT * tFactor;
            // Maps each stored spot to its render spot with alpha. Spots faded to zero are never
            // added, and every later step uses TryGetValue, so those spots vanish from sections
            // and connections alike.
            Dictionary<calnera.objectstore.TrackSpot, TrackSpot> trackSpots = new Dictionary<calnera.objectstore.TrackSpot, TrackSpot>();

            // sections and connections need to be added to pasts and futures
            // lists of spots need to be constructed from all nodes
            if (trackStyle.ShowDragonTail)
            {
                // additionally each spot gets an alpha value depending on its plane distance from currentT
                int fadeOut = trackStyle.DragonTailLength;
                // Both lengths are percentages of the frame count maxT+1, and 100 or more means
                // unlimited. For example, 20 with maxT=49 gives round(20*50/100.0)=10 frames. A
                // length that rounds to 0 hides every spot on that side, because such spots are at
                // least one frame away.
                int fadeIn = trackStyle.LookAheadLength;
                fadeOut = fadeOut >= 100 ? int.MaxValue : (int)Math.Round(fadeOut * (maxT + 1) / 100.0f);
                fadeIn = fadeIn >= 100 ? int.MaxValue : (int)Math.Round(fadeIn * (maxT + 1) / 100.0f);
                foreach (calnera.objectstore.TrackSpot spot in trackLayout.Sections.Where(section => section?.Spots != null).SelectMany(section => section.Spots))
                {
                    // Spots exactly at currentT fall through both branches and keep alpha 1.
                    float alpha = 1;
                    int distance = Math.Abs(spot.T - currentT);
                    if (spot.T < currentT)
                    {
                        // Alpha falls linearly with frame distance. It is floored at 0.0001 so a
                        // spot exactly at the limit stays present, and it is 0 beyond the limit.
                        // For example, fadeOut=10 and a spot 4 frames back give 0.6.
                        alpha = distance <= fadeOut ? Math.Max(0.0001F, 1F - ((currentT - spot.T) / (float)fadeOut)) : 0;
                    }
                    else if (spot.T > currentT)
                    {
                        alpha = distance <= fadeIn ? Math.Max(0.0001F, 1F - ((spot.T - currentT) / (float)fadeIn)) : 0;
                    }
                    if(alpha <= 0)
                    {
                        continue;
                    }
                    // The square root lifts mid-range alphas: 0.6 becomes about 0.775, and 0.25
                    // becomes 0.5.
                    alpha = (float)Math.Pow(alpha, 0.5);
                    // Keyed by the stored spot, so a spot object listed in several sections maps
                    // to a single render spot.
                    trackSpots[spot] = new TrackSpot(spot.X, spot.Y, spot.T * tFactor, spot.Id, alpha);
                }
            }
            else
            {
                // Without a dragon tail every spot in every non-null section is kept, at full
                // alpha.
                foreach(calnera.objectstore.TrackSpot spot in trackLayout.Sections.Where(section => section?.Spots != null).SelectMany(section => section.Spots))
                {
                    trackSpots[spot] = new TrackSpot(spot.X, spot.Y, spot.T * tFactor, spot.Id, 1);
                }
            }

            List<TrackObjectSection> pasts = new List<TrackObjectSection>();
            List<TrackObjectSection> futures = new List<TrackObjectSection>();
            List<TrackSpot> spotsAtCurrentT = new List<TrackSpot>();

            // Copies the inclusive index range first..last. Either index being -1 yields an empty
            // array, which covers sections with no spot at or after current time and sections
            // whose spots were all faded out.
            TrackSpot[] selectSpots(List<TrackSpot> source, int first, int last)
            {
                if(first == -1 || last == -1)
                {
                    return new TrackSpot[0];
                }
                TrackSpot[] result = new TrackSpot[last - first + 1];
                int writeIndex = 0;
                for(int readIndex = first; readIndex <= last; readIndex++)
                {
                    result[writeIndex] = source[readIndex];
                    writeIndex++;
                }
                return result;
            }
                    
            // For each section, the visible spots are sorted by normalised frame, and
            // currentTIndex becomes the first spot at or after current time, or -1 if none.
            foreach (TrackSection section in trackLayout.Sections)
            {
                if (section == null || section.Spots == null || section.Spots.Length == 0)
                {
                    continue;
                }
                // create spots list
                List<TrackSpot> spots = GetTrackSpots(section).OrderBy(p => p.NormalizedFrame).ToList();
                // TrackSection can border to current t either via last or first spot
                int currentTIndex = spots.FindIndex(p => p.NormalizedFrame >= currentTNormalized);

                // The past part runs up to and including the first spot at or after current time,
                // so past and future share that boundary spot and the drawn line stays joined. For
                // example, frames 0.1, 0.2, 0.3, 0.4 with current 0.25 give past 0.1–0.3 and
                // future 0.3–0.4. If every spot is earlier, the whole list is past.
                int pastCount = currentTIndex >= 0 ? currentTIndex : spots.Count - 1;
                TrackSpot[] past = selectSpots(spots, 0, pastCount);
                if (past.Length != 0)
                {
                    pasts.Add(new TrackObjectSection(past));
                }

                // When no spot reaches current time, currentTIndex is -1 and the future part is
                // empty.
                TrackSpot[] future = selectSpots(spots, currentTIndex, spots.Count - 1);
                if (future.Length != 0)
                {
                    futures.Add(new TrackObjectSection(future));
                }

                // for spots at current t; only the single spot is visualized
                if (currentTIndex >= 0)
                {
                    // The boundary spot is listed separately only when its frame equals current
                    // time exactly. A later spot appears only in the future part.
                    TrackSpot spotAtCurrentT = spots[currentTIndex];
                    if (spotAtCurrentT.NormalizedFrame == currentTNormalized)
                    {
                        spotsAtCurrentT.Add(spotAtCurrentT);
                    }
                }
            }
            // Each connection becomes a two-spot section from the last visible spot of the From
            // section to the first visible spot of the To section. It is skipped if either side
            // has no visible spot.
            foreach (TrackConnection connection in trackLayout.Connections)
            {
                if (connection == null)
                {
                    continue;
                }
                TrackSpot endNode = GetLastSpot(connection.From);
                TrackSpot startNode = GetFirstSpot(connection.To);
                if (endNode == null || startNode == null)
                {
                    continue;
                }
                // The connection counts as future when its start is at or after current time, and
                // as past otherwise.
                TrackObjectSection trackConnection = new TrackObjectSection(new[] { endNode, startNode });
                // connection to future time
                if (endNode.NormalizedFrame >= currentTNormalized)
                {
                    futures.Add(trackConnection);
                }
                else
                {
                    pasts.Add(trackConnection);
                }
            }

            // If nothing remains to draw, the reference keeps whatever figure it had before.
            if (futures.Count > 0 || pasts.Count > 0)
            {
                figureReference.Figure = new TrackObjectFigure(figureReference.Id, pasts.ToArray(), futures.ToArray(), spotsAtCurrentT.ToArray())
                {
                    ShowTrackGeometry = trackStyle.ShowTrackGeometry,
                    ShowTrackSpots = trackStyle.ShowTrackSpots,
                    ShowTrackVector = trackStyle.ShowTrackVector,
                    DimFuture = trackStyle.DimFuture,
                    TrackWidth = trackStyle.TrackWidth
                };
            }

            #region Helper

            // The local helpers capture trackSpots and can be called above their declarations.
            // This one yields only the section's spots that survived fading, in array order.
            IEnumerable<TrackSpot> GetTrackSpots(TrackSection section)
            {
                foreach (calnera.objectstore.TrackSpot invariantSpot in section.Spots)
                {
                    if (trackSpots.TryGetValue(invariantSpot, out TrackSpot spot))
                    {
                        yield return spot;
                    }
                }
            }
            // Scans the section's array from the end, by array position rather than by time, and
            // returns the last spot that survived fading.
            TrackSpot GetLastSpot(TrackSection section)
            {
                if (section?.Spots == null)
                {
                    return null;
                }
                for (int i = section.Spots.Length - 1; i >= 0; i--)
                {
                    if (trackSpots.TryGetValue(section.Spots[i], out TrackSpot spot))
                    {
                        return spot;
                    }
                }
                return null;
            }
            TrackSpot GetFirstSpot(TrackSection section)
            {
                if (section?.Spots == null)
                {
                    return null;
                }

                foreach (calnera.objectstore.TrackSpot invariantSpot in section.Spots)
                {
                    if (trackSpots.TryGetValue(invariantSpot, out TrackSpot spot))
                    {
                        return spot;
                    }
                }

                return null;
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// The rectangle shape is built straight from the geometry, so no pixel widening is applied
        /// here.
        /// </summary>
        private static void AddRectangle(List<IDrawingShape> shapes, RectangleGeometry geometry, bool extractOutline)
        {
            RectangularDrawingShape shape = new RectangularDrawingShape(RectangularDrawingShape.ShapeType.Rectangle, geometry);
            shapes.Add(shape);
        }

        private static void AddEllipse(List<IDrawingShape> shapes, EllipseGeometry geometry, bool extractOutline)
        {
            RectangularDrawingShape shape = new RectangularDrawingShape(RectangularDrawingShape.ShapeType.Ellipse, geometry);
            shapes.Add(shape);
        }

        /// <summary>
        /// An empty or null contour adds nothing.
        /// </summary>
        private static void AddPolygon(List<IDrawingShape> shapes, PolygonGeometry geometry, bool extractOutline, CancellationToken cancellation)
        {
            List<Point2D> contour = geometry.Polygon.Contour;
            if (contour == null || contour.Count == 0)
            {
                return;
            }
            // For outlines, the polygon is rasterised to its region mask and traced again in
            // outline mode, which can give several polygons. All of them are placed on the
            // geometry's first plane, Z1.
            if(extractOutline)
            {
                Polygon[] polygons = RegionMaskToPolygonBuilder.GetPolygons(geometry.GetRegionMask(), true, cancellation);
                foreach (Polygon polygon in polygons)
                {
                    PolygonDrawingShape shape = PolygonDrawingShape.FromGeometry(new PolygonGeometry(polygon, geometry.Bounds.Z1));
                    shapes.Add(shape);
                }
            } else
            {
                PolygonDrawingShape shape = PolygonDrawingShape.FromGeometry(geometry);
                shapes.Add(shape);
            }
            
        }

        /// <summary>
        /// The point's Z is dropped, and the marker is drawn at its X and Y.
        /// </summary>
        private static void AddPoint(List<IDrawingShape> shapes, PointGeometry geometry)
        {
            Point3D location = geometry.Location;
            MarkerShape shape = new MarkerShape(location.X, location.Y);
            shapes.Add(shape);
        }

        /// <summary>
        /// Converts a region mask into polygon shapes, limited to roughly the visible area. A zoom
        /// of 0 or an empty mask adds nothing.
        /// </summary>
        private static void AddRegionMask(List<IDrawingShape> shapes, RegionMaskGeometry geometry, Rectangle clippingBounds, double zoom, bool extractOutline, CancellationToken cancellation)
        {
            if (zoom == 0)
            {
                return;
            }
            RegionMask mask = geometry.RegionMask;
            if (mask == null || mask.Count == 0)
            {
                return;
            }
            // The view is padded by 10 pixels on each side. The mask is cropped only when its
            // bounding area exceeds 1.25 times the padded view area. For example, a 100×100 view
            // pads to 14,400 pixels, and a 200×100 mask (20,000 > 18,000) is cropped. The long
            // casts keep the products from overflowing.
            clippingBounds = Rectangle.Inflate(clippingBounds, 10, 10);
            if ((long)mask.Bounds.SizeX * mask.Bounds.SizeY > (long)clippingBounds.Width * clippingBounds.Height * 1.25)
            {
                mask = RegionMaskOperations.Crop(mask, new Bounds2D(clippingBounds.Left, clippingBounds.Top, clippingBounds.Right, clippingBounds.Bottom));
            }
            // Below 0.9 zoom, the mask is scaled down about its top-left corner before tracing, so
            // fewer pixels are traced. The polygons are then scaled back to the original size.
            if (zoom < 0.9)
            {
                Bounds2D bounds = mask.Bounds;
                mask = RegionMaskOperations.Zoom(mask, bounds.X1, bounds.Y1, bounds.X1, bounds.Y1, zoom, zoom);
                Polygon[] polygons = RegionMaskToPolygonBuilder.GetPolygons(mask, extractOutline, cancellation);
                // The scale-back ratio is taken from the actual mask sizes rather than from
                // 1/zoom, so it absorbs rounding in the zoomed size. For example, SizeX 100 shrunk
                // to 50 gives zoomX=2.
                double zoomX = (double)bounds.SizeX / mask.Bounds.SizeX;
                double zoomY = (double)bounds.SizeY / mask.Bounds.SizeY;
                polygons = polygons.Select(polygon => Polygon.Zoom(polygon, bounds.X1, bounds.Y1, bounds.X1, bounds.Y1, zoomX, zoomY)).ToArray();
                foreach (Polygon polygon in polygons)
                {
                    PolygonDrawingShape shape = PolygonDrawingShape.FromGeometry(new PolygonGeometry(polygon, geometry.Bounds.Z1));
                    shapes.Add(shape);
                }
            } else
            {
                Polygon[] polygons = RegionMaskToPolygonBuilder.GetPolygons(mask, extractOutline, cancellation);
                foreach (Polygon polygon in polygons)
                {
                    PolygonDrawingShape shape = PolygonDrawingShape.FromGeometry(new PolygonGeometry(polygon, geometry.Bounds.Z1));
                    shapes.Add(shape);
                }
            }
        }

        /// <summary>
        /// Z values are discarded. The +0.5 puts every vertex at a pixel centre, so an integer
        /// coordinate 10 is drawn at 10.5.
        /// </summary>
        private static void AddLine3D(List<IDrawingShape> shapes, Line3DGeometry geometry, bool extractOutline)
        {
            PointF[] line = geometry.Line.Select(x => new PointF((float)x.X + 0.5f, (float)x.Y + 0.5f)).ToArray();
            shapes.Add(new LineDrawingShape(line));
        }

        #region Trace

        /// <summary>
        /// The Surface visualisation fills trace geometry. Every other visualisation draws nodes
        /// and edges as lines.
        /// </summary>
        public static void CreateTraceFigure(ObjectFigureReference figureReference, TraceLayout traceLayout,
            ObjectVisualization visualization, ObjectStyle style, GeometryBounds clippingBounds3D, PixelSize pixelSize, double zoom,
            bool extractOutline, int planeCount, CancellationToken cancellation)
        {
            // The line path receives only the Trace and no extractOutline, while the surface path
            // also needs the layout's child objects and bounds.
            if (visualization != ObjectVisualization.Surface)
            {
                CreateTraceLineFigure(figureReference, traceLayout.Trace, visualization, style, clippingBounds3D, pixelSize, zoom, planeCount, cancellation);
            }
            else
            {
                CreateTraceGeometryFigure(figureReference, traceLayout, visualization, style, clippingBounds3D, pixelSize, zoom, extractOutline, planeCount, cancellation);
            }
        }

        /// <summary>
        /// Draws trace nodes as points and edges and connections as polylines, each point carrying
        /// an alpha from its distance to the current plane. Any cancellation returns before the
        /// figure is assigned, so the previous figure stays.
        /// </summary>
        private static void CreateTraceLineFigure(ObjectFigureReference figureReference, Trace trace,
            ObjectVisualization visualization, ObjectStyle style, GeometryBounds clippingBounds3D, PixelSize pixelSize, double zoom,
            int planeCount, CancellationToken cancellation)
        {
            TracePartColorSelector colorSelector = TracePartColorSelector.GetColorSelector(trace, figureReference.Id, style);
            // The clip is the 2D part of the 3D bounds, and its Z1 is taken as the plane being
            // viewed.
            Bounds2D clippingBounds = new Bounds2D(clippingBounds3D.X1, clippingBounds3D.Y1, clippingBounds3D.X2, clippingBounds3D.Y2);
            int currentPlane = clippingBounds3D.Z1;

            List<TraceNodeFigure> nodeFigures = new List<TraceNodeFigure>();
            List<TraceEdgeFigure> edgeFigures = new List<TraceEdgeFigure>();

            // Only the CentroidApproximated visualisation draws nodes as centroid circles. Spines
            // use a radius scaled down by TraceSpineCentroidScaling.
            bool drawSegmentCentroids = visualization == ObjectVisualization.CentroidApproximated;
            float nodeCentroidRadius = style.CentroidScaling2D * ObjectStyleDefaults.TraceNodeDefaultRadius;
            float spineCentroidRadius = style.CentroidScaling2D * ObjectStyleDefaults.TraceNodeDefaultRadius * ObjectStyleDefaults.TraceSpineCentroidScaling;
            // These ratios express Y and Z distances in X-pixel units. They stretch the Y extent
            // in the clip tests and set how many planes a sphere's radius spans.
            double yFactor = pixelSize.X / pixelSize.Y;
            double zFactor = pixelSize.X / pixelSize.Z;
            // fadeFactor is the alpha lost per plane of distance. With fade-out off it is 1, so a
            // point one full plane away has alpha 0. For example, TraceFadeOut 0.5 with 40 planes
            // gives 1/20=0.05.
            double fadeFactor = style.ShowTraceFadeOut ? 1 / Math.Max(1, style.TraceFadeOut * planeCount) : 1;
            ProjectionMode projectionMode;
            int maxDistance;
            // Fade-out off, or a value of 0 or less, selects CurrentPlaneOnly. A value strictly
            // between 0 and 1 selects FadeOut. 1 or more selects ZProjection.
            if (!style.ShowTraceFadeOut || style.TraceFadeOut <= 0)
            {
                projectionMode = ProjectionMode.CurrentPlaneOnly;
                maxDistance = 1;
            }
            else if (style.ShowTraceFadeOut && style.TraceFadeOut < 1)
            {
                projectionMode = ProjectionMode.FadeOut;
                // The band width is the number of planes it takes alpha to reach the style's
                // minimum. For example, minimum 0.2 with fadeFactor 0.05 gives floor(0.8/0.05)=16
                // planes.
                maxDistance = (int)Math.Floor((1.0 - style.TraceMinimumFadeOutAlpha) / fadeFactor);
            }
            else
            {
                projectionMode = ProjectionMode.ZProjection;
                // ZProjection sets every plane distance to 0, so maxDistance is never used in that
                // mode.
                maxDistance = int.MaxValue;
            }
            if (trace.Components != null)
            {
                foreach (TraceComponent component in trace.Components)
                {
                    // Hidden spines are skipped as whole components. Hidden cell bodies, by
                    // contrast, drop only their nodes: their edges below are still drawn.
                    if (component.Type == SemanticType.Spine && !style.TraceShowSpines)
                    {
                        continue;
                    }
                    if (component.Nodes != null)
                    {
                        float radius = component.Type == SemanticType.Spine ? spineCentroidRadius : nodeCentroidRadius;
                        foreach (TraceNode node in component.Nodes)
                        {
                            if (component.Type == SemanticType.Soma && !style.TraceShowCellBody)
                            {
                                continue;
                            }
                            // Each node type has its own toggle. Start and leaf nodes of spines
                            // ignore the starting-point and terminal-point toggles. Support nodes
                            // need both the spine-connection-support toggle and the spine toggle.
                            if (node.Type == NodeType.Start && component.Type != SemanticType.Spine && !style.TraceShowStartingPoints ||
                                node.Type == NodeType.Branch && !style.TraceShowBranchingPoints ||
                                node.Type == NodeType.Leaf && component.Type != SemanticType.Spine && !style.TraceShowTerminalPoints ||
                                node.Type == NodeType.Support && (!style.TraceShowSpineConnectionSupportingPoints || !style.TraceShowSpines))
                            {
                                continue;
                            }
                            // Nodes use the real zFactor, so a node near the plane shows its
                            // cross-section radius. Edges below pass 0.001, which makes almost any
                            // plane offset count as a miss. Their points then keep their full
                            // radius and carry the plane distance that becomes alpha.
                            TracePoint point = GetClosestPointToPlane(node.Position, currentPlane, projectionMode, maxDistance, zFactor);
                            // A node is kept only if its radius box touches the clip and its alpha
                            // is above zero.
                            if (Contains(clippingBounds, point, yFactor) && (float)(1.0 - Math.Abs(point.Z) * fadeFactor) > 0)
                            {
                                Color color = colorSelector.GetNodeColor(component, node);
                                // Alpha is 1 - |Z|*fadeFactor, clamped at 0.
                                TracePoint2D point2D = TransformToPoint2D(point, fadeFactor);
                                if(drawSegmentCentroids)
                                {
                                    point2D.Centroid = true;
                                    point2D.Radius = radius;
                                }
                                nodeFigures.Add(new TraceNodeFigure(point2D, color));
                                // Cancellation is checked only after a figure was added, and
                                // leaving discards everything collected so far.
                                if (cancellation.IsCancellationRequested)
                                {
                                    return;
                                }
                            }
                        }
                    }

                    if (component.Edges != null)
                    {
                        foreach (TraceEdge edge in component.Edges)
                        {
                            // An edge is the polyline start node, supporting points, end node. It
                            // is dropped when every point is fully transparent or when no segment
                            // of it reaches the clip.
                            List<TracePoint2D> points = new List<TracePoint2D>()
                            {
                                TransformToPoint2D(GetClosestPointToPlane(edge.StartNode.Position, currentPlane, projectionMode, maxDistance, 0.001), fadeFactor)
                            };
                            points.AddRange(edge.SupportingPoints.Select(point => TransformToPoint2D(GetClosestPointToPlane(point, currentPlane,
                                projectionMode, maxDistance, 0.001), fadeFactor)));
                            points.Add(TransformToPoint2D(GetClosestPointToPlane(edge.EndNode.Position, currentPlane, projectionMode, maxDistance, 0.001), fadeFactor));
                            // Contains returns false for a single-point list, but an edge always
                            // has at least two points.
                            if (points.All(point => point.Alpha <= 0) || !Contains(clippingBounds, points, yFactor))
                            {
                                continue;
                            }
                            Color edgeColor, arrowColor;
                            colorSelector.GetEdgeColor(component, edge, out edgeColor, out arrowColor);
                            edgeFigures.Add(new TraceEdgeFigure(points.ToArray(), arrowColor, arrowColor, edge.Directed));
                            if (cancellation.IsCancellationRequested)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            if (trace.ComponentConnections != null)
            {
                foreach (TraceComponentConnection connection in trace.ComponentConnections)
                {
                    // A connection's polyline starts from its supporting points only. The
                    // endpoints are added depending on whether the end component is a spine.
                    List<TracePoint2D> points = new List<TracePoint2D>(connection.SupportingPoints.Select(point => TransformToPoint2D(GetClosestPointToPlane(point,
                        currentPlane, projectionMode, maxDistance, 0.001), fadeFactor)));
                    // A connection ending on a spine is drawn in two pieces. The spine stalk runs
                    // from the supporting points to the end node. A base segment from the start
                    // node to the first supporting point is drawn in the start node's colour.
                    if (connection.EndComponent.Type == SemanticType.Spine)
                    {
                        if (style.TraceShowSpines)
                        {
                            points.Add(TransformToPoint2D(GetClosestPointToPlane(connection.EndNode.Position, currentPlane, projectionMode, maxDistance, 0.001), fadeFactor));
                            if (!points.All(point => point.Alpha <= 0))
                            {
                                colorSelector.GetConnectionColor(connection, out Color edgeColor, out Color arrowColor);
                                if (Contains(clippingBounds, points, yFactor))
                                {
                                    edgeFigures.Add(new TraceEdgeFigure(points.ToArray(), arrowColor, arrowColor, connection.Directed));
                                    if (style.TraceShowSpineConnectionSupportingPoints)
                                    {
                                        // The first point of the stalk marks where it leaves the
                                        // dendrite. It is drawn as a node when supporting points
                                        // of spine connections are shown. With no supporting
                                        // points, this first point is the end node.
                                        TracePoint2D point2D = points.First();
                                        if (drawSegmentCentroids)
                                        {
                                            point2D.Centroid = true;
                                            point2D.Radius = spineCentroidRadius;
                                        }
                                        nodeFigures.Add(new TraceNodeFigure(point2D, arrowColor));
                                    }
                                    if (cancellation.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                }

                                // The base segment is tested for transparency and clip separately,
                                // so it can appear even when the stalk is clipped away.
                                List<TracePoint2D> basePoints = new List<TracePoint2D>()
                                {
                                    TransformToPoint2D(GetClosestPointToPlane(connection.StartNode.Position, currentPlane, projectionMode, maxDistance, 0.001), fadeFactor),
                                    points.First()
                                };
                                if (!basePoints.All(point => point.Alpha <= 0) && Contains(clippingBounds, basePoints, yFactor))
                                {
                                    Color color = colorSelector.GetNodeColor(connection.StartComponent, connection.StartNode);
                                    edgeFigures.Add(new TraceEdgeFigure(basePoints.ToArray(), color, color, connection.Directed));
                                    if (cancellation.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other connections are drawn as one polyline through start node,
                        // supporting points and end node.
                        points.Insert(0, TransformToPoint2D(GetClosestPointToPlane(connection.StartNode.Position, currentPlane, projectionMode, maxDistance, 0.001), fadeFactor));
                        points.Add(TransformToPoint2D(GetClosestPointToPlane(connection.EndNode.Position, currentPlane, projectionMode, maxDistance, 0.001), fadeFactor));
                        if (!points.All(point => point.Alpha <= 0) && Contains(clippingBounds, points, yFactor))
                        {
                            colorSelector.GetConnectionColor(connection, out Color edgeColor, out Color arrowColor);
                            edgeFigures.Add(new TraceEdgeFigure(points.ToArray(), arrowColor, arrowColor, connection.Directed));
                            if (cancellation.IsCancellationRequested)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            // Z fading is turned off only for ZProjection, where every alpha is already 1.
            figureReference.Figure = new TraceObjectLineFigure(figureReference.Id, nodeFigures.ToArray(), edgeFigures.ToArray())
            {
                FadeOutInZ = projectionMode != ProjectionMode.ZProjection,
                ShowSupportingPoints = style.TraceShowSupportingPoints,
                TraceLineWidth = style.TraceLineWidth
            };
        }

        /// <summary>
        /// Returns a point whose Z holds the distance from the current plane rather than an
        /// absolute plane, with the radius reduced where the sphere is cut by a plane. Callers turn
        /// that Z into alpha.
        /// </summary>
        private static TracePoint GetClosestPointToPlane(TracePoint p, int currentPlane, ProjectionMode projection, int maxDistance, double zFactor)
        {
            switch (projection)
            {
                // Z becomes 0, so every point has full alpha and keeps its radius.
                case ProjectionMode.ZProjection:
                    return new TracePoint(p.X, p.Y, 0, p.Radius);
                case ProjectionMode.FadeOut:
                    {
                        // Example: maxDistance 2, p.Z five planes above, radius 4, zFactor 1. The
                        // distance 5 exceeds 2 but not 4*1+2=6, so the sphere is cut at two planes
                        // above current: zDistance min(4,3)=3, radius √7≈2.65, Z=2.
                        double distance = Math.Abs(p.Z - currentPlane);
                        // Points inside the band, and points too far for their sphere to reach the
                        // band, keep their radius with Z as their distance. Only spheres that
                        // straddle the band edge are cut.
                        if (distance <= maxDistance || distance > p.Radius * zFactor + maxDistance)
                        {
                            return new TracePoint(p.X, p.Y, distance, p.Radius);
                        }
                        if (p.Z > currentPlane)
                        {
                            return AdaptTracePointRadiusToPlane(p, currentPlane + maxDistance, zFactor, maxDistance);
                        }
                        // Points below the plane are cut at the lower band edge and get a negative
                        // Z. TransformToPoint2D takes its absolute value.
                        return AdaptTracePointRadiusToPlane(p, currentPlane - maxDistance, zFactor, -maxDistance);
                    }
                case ProjectionMode.CurrentPlaneOnly:
                    {
                        // A sphere that does not reach the plane keeps its full radius, with Z as
                        // the positive plane distance, so it fades rather than vanishes.
                        if (Math.Abs(p.Z - currentPlane) > p.Radius * zFactor)
                        {
                            if (p.Z > currentPlane)
                            {
                                return new TracePoint(p.X, p.Y, p.Z - currentPlane, p.Radius);
                            }
                            return new TracePoint(p.X, p.Y, currentPlane - p.Z, p.Radius);
                        }
                        // A sphere crossing the plane is replaced by its cross-section at distance
                        // 0. For example, radius 3, zFactor 1 and a 2-plane offset give √5≈2.24.
                        return AdaptTracePointRadiusToPlane(p, currentPlane, zFactor, 0);
                    }
                default:
                    return p;
            }
        }

        /// <summary>
        /// Computes the radius of a sphere's slice at plane targetZ and tags the result with the
        /// given Z.
        /// </summary>
        private static TracePoint AdaptTracePointRadiusToPlane(TracePoint p, double targetZ, double zFactor, double remainingDistanceFromCurrentPlane)
        {
            // The plane distance is converted to X units and capped at the radius, so the square
            // root never gets a negative argument. A plane at or beyond the sphere's edge yields
            // radius 0.
            double zDistance = Math.Min(p.Radius, Math.Abs(p.Z - targetZ) / zFactor);
            double adaptedR = Math.Sqrt(p.Radius * p.Radius - zDistance * zDistance);
            return new TracePoint(p.X, p.Y, remainingDistanceFromCurrentPlane, adaptedR);
        }

        /// <summary>
        /// Fully faded points get alpha 0 rather than a negative value, which is what the All(Alpha
        /// &lt;= 0) tests rely on.
        /// </summary>
        private static TracePoint2D TransformToPoint2D(TracePoint point, double fadeOutFactor)
        {
            return new TracePoint2D(point.X, point.Y, point.Radius, Math.Max(0, (float)(1.0 - Math.Abs(point.Z) * fadeOutFactor)));
        }

        /// <summary>
        /// A missing or empty geometry list counts as not present. Otherwise the plane must fall
        /// inside some geometry's Z1..Z2 range, inclusive.
        /// </summary>
        private static bool ContainsGeometryForPlane(StorageObject segment, int plane)
        {
            if (segment?.Geometries is null || segment.Geometries.Count == 0)
            {
                return false;
            }
            return segment.Geometries.Any(geom => geom.Bounds.Z1 <= plane && plane <= geom.Bounds.Z2);
        }

        /// <summary>
        /// Builds one coloured figure from the stored geometries that cover currentPlane. It
        /// returns null when the list is empty or nothing drawable results. Fewer type ids are
        /// handled here than in CreateSegmentFigure.
        /// </summary>
        private static TraceGeometryFigure CreateTraceGeometry(IEnumerable<Geometry> geometries, Color color,
            Rectangle clippingBounds, int currentPlane, double zoom, bool extractOutline, CancellationToken cancellation)
        {
            if (geometries == null || !geometries.Any())
            {
                return null;
            }
            List<IDrawingShape> shapes = new List<IDrawingShape>();
            foreach (Geometry geometry in geometries)
            {
                // Geometries whose Z range does not include the current plane are skipped.
                if (geometry.Bounds.Z2 < currentPlane || currentPlane < geometry.Bounds.Z1)
                {
                    continue;
                }
                switch (geometry.NumericTypeId)
                {
                    case 5:
                        AddRectangle(shapes, geometry as RectangleGeometry, extractOutline);
                        break;
                    case 4:
                        AddEllipse(shapes, geometry as EllipseGeometry, extractOutline);
                        break;
                    case 9:
                        AddPolygon(shapes, geometry as PolygonGeometry, extractOutline, cancellation);
                        break;
                    case 7:
                        AddRegionMask(shapes, geometry as RegionMaskGeometry, clippingBounds, zoom, extractOutline, cancellation);
                        break;
                    case 1:
                        AddPoint(shapes, geometry as PointGeometry);
                        break;
                }
            }
            // Null lets callers tell whether a stored geometry was actually drawn, and they then
            // fall back to synthesising shapes.
            if (shapes.Count == 0)
            {
                return null;
            }
            return new TraceGeometryFigure(shapes.ToArray(), color);
        }

        /// <summary>
        /// Fills a trace on the current plane. Stored child segments are preferred, from the whole
        /// trace down to single nodes, edges and connections, and elements they cover are recorded.
        /// Every other element is synthesised from node and edge radii as region masks at enlarged
        /// resolution. Each step subtracts the area already drawn, held in skipMask.
        /// </summary>
        private static void CreateTraceGeometryFigure(ObjectFigureReference figureReference, TraceLayout traceLayout,
            ObjectVisualization visualization, ObjectStyle style, GeometryBounds clippingBounds3D, PixelSize pixelSize, double zoom, bool extractOutline,
            int planeCount, CancellationToken cancellation)
        {
            Trace trace = traceLayout.Trace;
            TracePartColorSelector colorSelector = TracePartColorSelector.GetColorSelector(trace, figureReference.Id, style);
            Rectangle clippingBounds = Rectangle.FromLTRB(clippingBounds3D.X1, clippingBounds3D.Y1, clippingBounds3D.X2, clippingBounds3D.Y2);
            int currentPlane = clippingBounds3D.Z1;

            List<TraceGeometryFigure> traceGeometries = new List<TraceGeometryFigure>();
            List<TraceGeometryFigure> traceGeometryOutlines = new List<TraceGeometryFigure>();
            List<TraceGeometryFigure> traceBackgroundGeometries = new List<TraceGeometryFigure>();

            // The layout's bounds become the figure's rectangle, independent of the clip.
            GeometryBounds bounds = traceLayout.GetBounds(1, 1, 1);
            Rectangle geometryBounds = new Rectangle(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY);
            // Child objects are looked up by Id. Duplicate Ids make ToDictionary throw. A missing
            // trace object or child list gives an empty map, so every element is synthesised.
            Dictionary<long, StorageObject> children = traceLayout.TraceObject?.Children?.ToDictionary(x => x.Id) ?? new Dictionary<long, StorageObject>();
            double yFactor = pixelSize.X / pixelSize.Y;
            double zFactor = pixelSize.X / pixelSize.Z;
            // Same fade and projection rules as the line path, except that CurrentPlaneOnly uses a
            // band of 0.
            double fadeFactor = style.ShowTraceFadeOut ? 1 / Math.Max(1, style.TraceFadeOut * planeCount) : 1;
            ProjectionMode projectionMode;
            int maxDistance;
            if (!style.ShowTraceFadeOut || style.TraceFadeOut <= 0)
            {
                projectionMode = ProjectionMode.CurrentPlaneOnly;
                maxDistance = 0;
            }
            else if (style.ShowTraceFadeOut && style.TraceFadeOut < 1)
            {
                projectionMode = ProjectionMode.FadeOut;
                maxDistance = (int)Math.Floor((1.0 - style.TraceMinimumFadeOutAlpha) / fadeFactor);
            }
            else
            {
                projectionMode = ProjectionMode.ZProjection;
                maxDistance = int.MaxValue;
            }

            // Holds every node, edge and connection already drawn from a stored segment, so the
            // synthesis below skips it.
            HashSet<TraceBase> idsOfTraceElements = new HashSet<TraceBase>();

                // A stored segment for the whole trace that covers this plane, once it draws
                // something, is the entire figure, and the method returns at once.
                if (children.TryGetValue(trace.ReferenceObjectId, out StorageObject traceSegment))
                {
                    if (ContainsGeometryForPlane(traceSegment, currentPlane))
                    {
                        TraceGeometryFigure geometry = CreateTraceGeometry(traceSegment.Geometries, colorSelector.GetTraceColor(trace), clippingBounds,
                            currentPlane, zoom, extractOutline, cancellation);
                        if (cancellation.IsCancellationRequested)
                        {
                            return;
                        }
                        if (geometry != null)
                        {
                            traceGeometries.Add(geometry);
                            figureReference.Figure = new TraceObjectGeometryFigure(figureReference.Id, geometryBounds, traceGeometries.ToArray(), null, null)
                            {
                                SelectionStyle = ObjectFigureFactory.UseSelectionShadow ? SelectionStyle.Halo | SelectionStyle.Shadow : SelectionStyle.Halo
                            };
                            return;
                        }
                    }
                    // For each component, a stored component segment covers all of its nodes and
                    // edges. Failing that, each node and edge is tried on its own.
                    if (trace.Components != null)
                    {
                        foreach (TraceComponent component in trace.Components)
                        {
                            bool success = false;
                            if (children.TryGetValue(component.ReferenceObjectId, out StorageObject componentSegment))
                            {
                                if (ContainsGeometryForPlane(componentSegment, currentPlane))
                                {
                                    TraceGeometryFigure geometry = CreateTraceGeometry(componentSegment.Geometries, colorSelector.GetComponentColor(component), clippingBounds,
                                        currentPlane, zoom, extractOutline, cancellation);
                                    if (cancellation.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                    if (geometry != null)
                                    {
                                        traceGeometries.Add(geometry);
                                        success = true;
                                    }
                                }
                            }
                            // success is true only when the component's segment produced a figure,
                            // so an empty or off-plane segment falls back to per-element segments.
                            if (success)
                            {
                                if (component.Nodes != null)
                                {
                                    idsOfTraceElements.UnionWith(component.Nodes);
                                }
                                if (component.Edges != null)
                                {
                                    idsOfTraceElements.UnionWith(component.Edges);
                                }
                            }
                            else
                            {
                                // Per-node and per-edge segments are tried only when the whole
                                // component could not be drawn. Each one that succeeds is recorded
                                // individually.
                                if (component.Nodes != null)
                                {
                                    foreach (TraceNode node in component.Nodes)
                                    {
                                        Color color = colorSelector.GetNodeColor(component, node);
                                        if (children.TryGetValue(node.ReferenceObjectId, out StorageObject nodeSegment))
                                        {
                                            if (ContainsGeometryForPlane(nodeSegment, currentPlane))
                                            {
                                                TraceGeometryFigure geometry = CreateTraceGeometry(nodeSegment.Geometries, color, clippingBounds,
                                                    currentPlane, zoom, extractOutline, cancellation);
                                                if (cancellation.IsCancellationRequested)
                                                {
                                                    return;
                                                }
                                                if (geometry != null)
                                                {
                                                    traceGeometries.Add(geometry);
                                                    idsOfTraceElements.Add(node);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (component.Edges != null)
                                {
                                    foreach (TraceEdge edge in component.Edges)
                                    {
                                        colorSelector.GetEdgeColor(component, edge, out Color edgeColor, out Color arrowColor);
                                        if (children.TryGetValue(edge.ReferenceObjectId, out StorageObject edgeSegment))
                                        {
                                            if (ContainsGeometryForPlane(edgeSegment, currentPlane))
                                            {
                                                TraceGeometryFigure geometry = CreateTraceGeometry(edgeSegment.Geometries, arrowColor, clippingBounds,
                                                    currentPlane, zoom, extractOutline, cancellation);
                                                if (cancellation.IsCancellationRequested)
                                                {
                                                    return;
                                                }
                                                if (geometry != null)
                                                {
                                                    traceGeometries.Add(geometry);
                                                    idsOfTraceElements.Add(edge);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Connections are tried regardless of the component results and are drawn in
                    // the connection's edge colour.
                    if (trace.ComponentConnections != null)
                    {
                        foreach (TraceComponentConnection connection in trace.ComponentConnections)
                        {
                            colorSelector.GetConnectionColor(connection, out Color edgeColor, out Color arrowColor);
                            if (children.TryGetValue(connection.ReferenceObjectId, out StorageObject edgeSegment))
                            {
                                if (ContainsGeometryForPlane(edgeSegment, currentPlane))
                                {
                                    TraceGeometryFigure geometry = CreateTraceGeometry(edgeSegment.Geometries, edgeColor, clippingBounds,
                                        currentPlane, zoom, extractOutline, cancellation);
                                    if (cancellation.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                    if (geometry != null)
                                    {
                                        traceGeometries.Add(geometry);
                                        idsOfTraceElements.Add(connection);
                                    }
                                }
                            }
                        }
                    }
                }
            PixelSize tableScale = pixelSize;

            // stepSize is the point stride along an edge, and half of it, at least 1, is the plane
            // stride in FadeOut mode.
            int stepSize = ObjectFigureFactory.TraceStepSize;
            int stepSize2 = Math.Max(1, stepSize / 2);
            // Expand trace bounds by resolution to recreate interpolation of overlapping areas at the boundary.
            float resolutionFactor = (zoom > 1 ? (float)zoom : 1) * ObjectFigureFactory.TraceResolution;
            // Synthesised masks live in enlarged coordinates: image pixels times max(zoom,1) times
            // TraceResolution. The clip is padded by one pixel and scaled the same way. For
            // example, a factor of 2 turns an X range of 100..200 into 198..402.
            Bounds2D enlargedClippingBounds = new Bounds2D((int)Math.Floor((clippingBounds.X - 1) * resolutionFactor),
                (int)Math.Floor((clippingBounds.Y - 1) * resolutionFactor),
                (int)Math.Ceiling((clippingBounds.Right + 1) * resolutionFactor),
                (int)Math.Ceiling((clippingBounds.Bottom + 1) * resolutionFactor));
            TraceRegionMaskBuilder masks = new TraceRegionMaskBuilder(new double[] { tableScale.X, tableScale.Y, tableScale.Z },
                resolutionFactor * 0.5, resolutionFactor * 0.5, 0);
            AugmentedTrace augmenttedTrace = AugmentedTrace.AugmentTrace(trace);
            bool colorBranches = style.Color.Kind == StyleColorKind.TraceLevel;
            // Outline extraction is forced whenever planes are kept separate, and stays optional
            // only for ZProjection.
            extractOutline = (extractOutline || projectionMode != ProjectionMode.ZProjection);

            // With TraceDepth colouring, every non-support node is stamped, shallowest first, so
            // shallower nodes claim overlapping area. Otherwise only the roots are stamped.
            IEnumerable<TraceNode> starts = style.Color.Kind == StyleColorKind.TraceDepth
                ? trace.Components.SelectMany(comp => comp.Nodes).Where(node => node.Type != NodeType.Support).OrderBy(node => node.BranchDepth)
                : augmenttedTrace.Roots;
            // skipMask collects every synthesised pixel drawn so far. Later discs and edges
            // subtract it, so each pixel is filled once, by whichever element reached it first.
            RegionMask skipMask = RegionMask.Empty;
            foreach (TraceNode start in starts)
            {
                if(cancellation.IsCancellationRequested)
                {
                    return;
                }
                // Nodes already drawn from stored segments are not stamped again.
                if (idsOfTraceElements.Contains(start))
                {
                    continue;
                }
                // The start node's disc is projected with the near-zero zFactor, like edge points
                // in the line path, then enlarged and clip-tested in enlarged coordinates.
                TracePoint traceStartTracePoint = GetClosestPointToPlane(start.Position, currentPlane, projectionMode, maxDistance, 0.001);
                TracePoint sTracePoint = Enlarge(traceStartTracePoint, resolutionFactor);
                if (!Contains(enlargedClippingBounds, sTracePoint, yFactor))
                {
                    continue;
                }
                float fadingAlpha = (float)(1.0 - Math.Abs(traceStartTracePoint.Z) * fadeFactor);
                if (fadingAlpha <= 0)
                {
                    continue;
                }
                Color color = colorSelector.GetNodeColor(augmenttedTrace.GetComponent(start), start);
                // The disc minus what is already drawn goes into the background list, carrying its
                // fade alpha.
                RegionMask mask = RegionMaskOperations.Difference(masks.GetRegionMask2D(sTracePoint), skipMask);
                List<IDrawingShape> shapes = new List<IDrawingShape>();
                AddRegionMask(shapes, mask, enlargedClippingBounds, resolutionFactor, zoom, extractOutline, cancellation);
                if (shapes.Any())
                {
                    traceBackgroundGeometries.Add(new TraceGeometryFigure(shapes.ToArray(), color)
                    {
                        FadingAlpha = fadingAlpha
                    });
                }
                // The whole disc is added to skipMask, including any part lost to clipping or
                // polygon tracing.
                skipMask = RegionMaskOperations.Union(skipMask, mask);
            }
            // Edges are walked from each root breadth-first in branch-level order. Consecutive
            // edges along a chain are gathered into one 3D mask and drawn once, in the colour of
            // the chain's first edge.
            Queue<TraceEdge> edgesToProcess;
            foreach (TraceNode start in augmenttedTrace.Roots)
            {
                // Each root starts with a fresh queue.
                edgesToProcess = new Queue<TraceEdge>(augmenttedTrace.GetOutgoing(start).OrderBy(edge => edge.BranchLevel));
                while (edgesToProcess.Count > 0)
                {
                    if(cancellation.IsCancellationRequested)
                    {
                        return;
                    }
                    TraceEdge edge = edgesToProcess.Dequeue();
                    RegionMask3D mask3D = new RegionMask3D();
                    // The colour is fixed from the first edge of the chain, so edges appended to
                    // the chain later share it.
                    colorSelector.GetEdgeColor(augmenttedTrace.GetComponent(edge.EndNode), edge, out Color edgeColor, out Color color);

                    // The loop keeps extending the chain and ends only through the draw step
                    // below, which sets success to false.
                    bool success = true;
                    while (success)
                    {
                        if (!idsOfTraceElements.Contains(edge))
                        {
                            AddEdgeToRegionMask(mask3D, masks, tableScale, edge, currentPlane, projectionMode, maxDistance, stepSize2, stepSize,
                                fadeFactor, yFactor, zFactor, resolutionFactor, enlargedClippingBounds);
                        }
                        // Continuing edges are ordered by branch level, and component connections
                        // are appended after them.
                        TraceEdge[] edges = augmenttedTrace.GetOutgoingEdges(edge.EndNode).OrderBy(edge => edge.BranchLevel).Concat(augmenttedTrace.GetOutgoingConnections(edge.EndNode)).ToArray();
                        // The chain ends at a leaf or when the next step is a connection. All
                        // continuations are queued to start chains of their own.
                        if (edges.Length == 0 || edges.First() is TraceComponentConnection)
                        {
                            foreach (TraceEdge nextEdge in edges)
                            {
                                edgesToProcess.Enqueue(nextEdge);
                            }
                        }
                        else if (colorBranches && edges.Length > 1)
                        {
                            // With TraceLevel colouring, a branch point also ends the chain, so
                            // each branch gets its own colour.
                            foreach (TraceEdge nextEdge in edges)
                            {
                                edgesToProcess.Enqueue(nextEdge);
                            }
                        }
                        else
                        {
                            // Otherwise the chain continues with the lowest-level edge. The other
                            // branches are queued, and continue skips the draw step.
                            edge = edges.First();
                            foreach (TraceEdge nextEdge in edges.Skip(1))
                            {
                                edgesToProcess.Enqueue(nextEdge);
                            }
                            // Skipping the draw step leaves the chain's mask to grow.
                            continue;
                        }
                        // The chain's 3D mask is stored per relative plane offset. Each plane
                        // loses the area already in skipMask before it is copied into
                        // zoomedMask3D.
                        RegionMask mask = RegionMask.Empty;
                        RegionMask3D zoomedMask3D = new RegionMask3D();
                        for (int z = mask3D.Z1; z <= mask3D.Z2; z++)
                        {
                            RegionMask zMask = RegionMaskOperations.Difference(mask3D.GetRegionMask(z), skipMask);
                            RegionMaskOperations3D.Union(zoomedMask3D, RegionMaskOperations.Difference(zMask, mask), z);
                        }
                        // In per-plane modes each offset is drawn with its own fade alpha, and the
                        // projected footprint is returned. ZProjection flattens all offsets into
                        // one mask.
                        if (projectionMode != ProjectionMode.ZProjection)
                        {
                            AddRegionMask3D(traceGeometries, traceGeometryOutlines, zoomedMask3D, out mask, color, fadeFactor, enlargedClippingBounds, resolutionFactor,
                                zoom, extractOutline, cancellation);
                        }
                        else
                        {
                            mask = RegionMaskOperations3D.ZProjection(zoomedMask3D);
                            AddRegionMask2D(traceGeometries, mask, color, currentPlane, fadeFactor, enlargedClippingBounds, resolutionFactor,
                                zoom, extractOutline, cancellation);
                        }
                        // The chain's footprint is added to skipMask so later chains and branches
                        // do not paint over it.
                        skipMask = RegionMaskOperations.Union(skipMask, mask);
                        success = false;
                    }
                }
            }
            // Adds the union of all synthesised area to the background list as one transparent
            // figure.
            AddRegionMask2D(traceBackgroundGeometries, skipMask, Color.Transparent, currentPlane, fadeFactor, enlargedClippingBounds, resolutionFactor,
                zoom, extractOutline, cancellation);
            figureReference.Figure = new TraceObjectGeometryFigure(figureReference.Id, geometryBounds,
                traceGeometries.ToArray(), traceGeometryOutlines.ToArray(), traceBackgroundGeometries.ToArray())
            {
                SelectionStyle = ObjectFigureFactory.UseSelectionShadow ? SelectionStyle.Halo | SelectionStyle.Shadow : SelectionStyle.Halo
            };
        }

        /// <summary>
        /// Stamps the sphere slices of one edge into a 3D mask indexed by plane offset from
        /// currentPlane. Coordinates and radii arrive enlarged; Z does not.
        /// </summary>
        private static void AddEdgeToRegionMask(
          RegionMask3D mask,
          TraceRegionMaskBuilder builder,
          PixelSize pixelSize,
          TraceEdge edge,
          int currentPlane,
          ProjectionMode projection,
          int maxDistance,
          int planeSkip,
          int pointSkip,
          double fadeFactor,
          double yFactor,
          double zFactor,
          float enlargment,
          Bounds2D clippingBounds)
        {
            // Radii are enlarged but plane distances are not, so zFactor is divided by the same
            // factor to keep a sphere spanning the same number of planes.
            zFactor /= enlargment;
            // pointCounter runs across every segment of the edge, so the stride continues through
            // supporting points.
            int pointCounter = -1;
            TracePoint lastTracePoint = default;
            IEnumerable<TracePoint> cPs1 = edge.SupportingPoints.Concat(new TracePoint[1]
            {
                edge.EndNode.Position
            });
            switch (projection)
            {
                case ProjectionMode.CurrentPlaneOnly:
                case ProjectionMode.ZProjection:
                    TracePoint sTracePoint3 = Enlarge(edge.StartNode.Position, enlargment);
                    foreach (TracePoint cPoint in cPs1)
                    {
                        TracePoint eTracePoint = Enlarge(cPoint, enlargment);
                        // Walks the points TraceRegionMaskBuilder.GetPoints yields between
                        // consecutive polyline points, and drops any whose radius box misses the
                        // enlarged clip.
                        foreach (TracePoint invariantTracePoint in TraceRegionMaskBuilder.GetPoints(sTracePoint3, eTracePoint, true, true))
                        {
                            if (!Contains(clippingBounds, invariantTracePoint, yFactor))
                            {
                                continue;
                            }
                            // Each point is projected as a whole: its cross-section, or its full
                            // disc in ZProjection, is stamped at plane index (int)tP.Z.
                            TracePoint tP = GetClosestPointToPlane(invariantTracePoint, currentPlane, projection, maxDistance, zFactor);
                            if (tP.Radius == 0 || 1.0 - Math.Abs(tP.Z) * fadeFactor <= 0)
                            {
                                continue;
                            }
                            // Only every pointSkip-th point is stamped unconditionally. The others
                            // are skipped when their 2D distance to the last stamped point is 0 or
                            // less.
                            pointCounter = (pointCounter + 1) % pointSkip;
                            if (pointCounter != 0 && TraceNumerics.Distance2D(pixelSize, lastTracePoint, invariantTracePoint, true) <= 0)
                            {
                                continue;
                            }
                            RegionMask regionMask = builder.GetRegionMask2D(tP);
                            // In CurrentPlaneOnly a sphere missing the plane is stamped at its
                            // positive offset, so the per-plane passes can still fade it.
                            RegionMaskOperations3D.Union(mask, regionMask, (int)tP.Z);
                            lastTracePoint = tP;
                        }
                        sTracePoint3 = eTracePoint;
                    }
                    break;
                case ProjectionMode.FadeOut:
                    {
                        TracePoint spoint = Enlarge(edge.StartNode.Position, enlargment);
                        foreach (TracePoint cPoint in cPs1)
                        {
                            TracePoint epoint = Enlarge(cPoint, enlargment);
                            foreach (TracePoint invariantTracePoint in TraceRegionMaskBuilder.GetPoints(spoint, epoint, true, true))
                            {
                                if (!Contains(clippingBounds, invariantTracePoint, yFactor))
                                {
                                    continue;
                                }
                                pointCounter = (pointCounter + 1) % pointSkip;
                                if (pointCounter != 0 && TraceNumerics.Distance2D(pixelSize, lastTracePoint, invariantTracePoint, true) <= 0)
                                {
                                    continue;
                                }
                                // In FadeOut, every sampled point is stamped on each plane from
                                // its own Z towards the current plane, using that plane's slice.
                                double direction = invariantTracePoint.Z >= currentPlane ? -1 : 1;
                                Func<double, bool> isTracePointInProjectionRange = invariantTracePoint.Z >= currentPlane ? (z => z >= currentPlane) :
                                    (z => z <= currentPlane);
                                int planeCounter = -1;
                                // The first step keeps the point's own, possibly fractional, Z.
                                // Later steps round to whole planes. For example, 13.4 with
                                // current plane 10 visits 13.4, 12, 11, 10.
                                for (double z = invariantTracePoint.Z; isTracePointInProjectionRange(z); z = Math.Round(z + direction))
                                {
                                    // The slice is tagged with its signed offset from the current
                                    // plane, which becomes the plane index in the mask.
                                    TracePoint tP = AdaptTracePointRadiusToPlane(invariantTracePoint, z, zFactor, z - currentPlane);
                                    if (tP.Radius == 0)
                                    {
                                        // A zero radius means the sphere no longer reaches this
                                        // plane, and moving further only increases the distance.
                                        break;
                                    }
                                    if (1.0 - Math.Abs(tP.Z) * fadeFactor <= 0)
                                    {
                                        continue;
                                    }
                                    // Only every planeSkip-th plane is stamped, but the current
                                    // plane is always stamped.
                                    planeCounter = (planeCounter + 1) % planeSkip;
                                    if (planeCounter != 0 && z != currentPlane)
                                    {
                                        continue;
                                    }
                                    RegionMask regionMask = builder.GetRegionMask2D(tP);
                                    RegionMaskOperations3D.Union(mask, regionMask, (int)tP.Z);
                                }
                                // Here the unprojected point is remembered for the coincidence
                                // test.
                                lastTracePoint = invariantTracePoint;
                            }
                            spoint = epoint;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Scales X, Y and radius into enlarged coordinates, leaving Z as a plane value.
        /// </summary>
        private static TracePoint Enlarge(TracePoint point, float enlargment)
        {
            return new TracePoint(point.X * enlargment, point.Y * enlargment, point.Z, point.Radius * enlargment);
        }
        /// <summary>
        /// True if any consecutive pair's bounding box, padded by the radii (Y scaled by yFactor),
        /// touches the clip, edges inclusive.
        /// </summary>
        private static bool Contains(Bounds2D clippingBounds, IEnumerable<TracePoint2D> points, double yFactor)
        {
            // An empty sequence makes First throw. A single point never enters the loop and gives
            // false.
            TracePoint2D p1 = points.First();
            foreach (TracePoint2D p2 in points.Skip(1))
            {
                double x1 = Math.Min(p1.X - p1.Radius, p2.X - p2.Radius);
                double x2 = Math.Max(p1.X + p1.Radius, p2.X + p2.Radius);
                double y1 = Math.Min(p1.Y - p1.Radius * yFactor, p2.Y - p2.Radius * yFactor);
                double y2 = Math.Max(p1.Y + p1.Radius * yFactor, p2.Y + p2.Radius * yFactor);
                if (x2 >= clippingBounds.X1 && x1 <= clippingBounds.X2 && y2 >= clippingBounds.Y1 && y1 <= clippingBounds.Y2)
                {
                    return true;
                }
                p1 = p2;
            }
            return false;
        }

        /// <summary>
        /// Checks whether the point's box, X ± radius and Y ± radius times yFactor, overlaps the
        /// clip, with edges counting as inside.
        /// </summary>
        private static bool Contains(Bounds2D clippingBounds, TracePoint point, double yFactor)
        {
            if (point.X + point.Radius < clippingBounds.X1)
            {
                return false;
            }
            if (point.X - point.Radius > clippingBounds.X2)
            {
                return false;
            }
            if (point.Y + point.Radius * yFactor < clippingBounds.Y1)
            {
                return false;
            }
            if (point.Y - point.Radius * yFactor > clippingBounds.Y2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps the shapes traced from one 2D mask in a figure of the given colour. A zero zoom or
        /// an empty mask adds nothing.
        /// </summary>
        private static void AddRegionMask2D(List<TraceGeometryFigure> figures, RegionMask mask, Color color,
            int currentPlane, double fadeFactor, Bounds2D clippingBounds, float enlargment, double zoom, bool extractOutline, CancellationToken cancellation)
        {
            if (zoom == 0)
            {
                return;
            }
            if (mask is null || mask.IsEmpty)
            {
                return;
            }
            List<IDrawingShape> shapes = new List<IDrawingShape>();
            AddRegionMask(shapes, mask, clippingBounds, enlargment, zoom, extractOutline, cancellation);
            if (shapes.Any())
            {
                figures.Add(new TraceGeometryFigure(shapes.ToArray(), color));
            }
        }

        /// <summary>
        /// Draws a 3D mask whose planes are offsets from the current plane. Each pixel is drawn
        /// once, with the alpha of its nearest plane, and the mask's rim is kept apart from its
        /// interior. The union of all drawn planes is returned.
        /// </summary>
        private static void AddRegionMask3D(List<TraceGeometryFigure> figures, List<TraceGeometryFigure> outlines, 
            RegionMask3D mask, out RegionMask projectedMask, Color color,
            double fadeFactor, Bounds2D clippingBounds, float enlargment, double zoom, bool extractOutline, CancellationToken cancellation)
        {
            projectedMask = RegionMask.Empty;
            if (zoom == 0)
            {
                return;
            }
            if (mask is null || mask.IsEmpty)
            {
                return;
            }
            // Offsets are visited by absolute distance, up to the farthest plane on either side.
            int maxPlanes = Math.Max(Math.Abs(mask.Z1), Math.Abs(mask.Z2));
            // Stops once alpha would turn negative. For example, fadeFactor 0.25 includes distance
            // 4 at alpha 0 and stops at 5.
            for (int z = 0; z <= maxPlanes; z++)
            {
                if (1.0f - z * fadeFactor < 0)
                {
                    break;
                }
                RegionMask regionMask = mask.GetRegionMask(-z);
                projectedMask = RegionMaskOperations.Union(projectedMask, regionMask);
                regionMask = mask.GetRegionMask(z);
                projectedMask = RegionMaskOperations.Union(projectedMask, regionMask);
            }
            // The projected footprint eroded by one pixel is its interior. Whatever lies outside
            // it is treated as rim.
            RegionMask zMask = RegionMaskOperations.Erosion(projectedMask, 1);
            RegionMask skippedRegions = RegionMask.Empty;
            // Nearer offsets go first and add their area to skippedRegions, so a farther plane
            // only fills pixels no nearer plane covered.
            for (int z = 0; z <= maxPlanes; z++)
            {
                float fadingAlpha = 1.0f - z * (float)fadeFactor;
                if (fadingAlpha < 0)
                {
                    break;
                }
                // Planes at +z and -z share a distance and therefore an alpha.
                RegionMask currentRegion = RegionMaskOperations.Union(mask.GetRegionMask(-z), mask.GetRegionMask(z));
                currentRegion = RegionMaskOperations.Difference(currentRegion, skippedRegions);
                // Rim pieces go to the outline list, flagged IsUsedAsOutline. Interior pieces go
                // to the main list. Both use this distance's fading alpha.
                RegionMask outlineMask = RegionMaskOperations.Difference(currentRegion, zMask);
                RegionMask innerMask = RegionMaskOperations.Intersection(currentRegion, zMask);

                List<IDrawingShape> outlineShapes = new List<IDrawingShape>();
                AddRegionMask(outlineShapes, outlineMask, clippingBounds, enlargment, zoom, extractOutline, cancellation);
                if (outlineShapes.Any())
                {
                    outlines.Add(new TraceGeometryFigure(outlineShapes.ToArray(), color)
                    {
                        FadingAlpha = fadingAlpha,
                        OutlineFigure = false,
                        IsUsedAsOutline = true
                    });
                }
                List<IDrawingShape> innerShapes = new List<IDrawingShape>();
                AddRegionMask(innerShapes, innerMask, clippingBounds, enlargment, zoom, extractOutline, cancellation);
                if (innerShapes.Any())
                {
                    figures.Add(new TraceGeometryFigure(innerShapes.ToArray(), color)
                    {
                        FadingAlpha = fadingAlpha,
                        OutlineFigure = false
                    });
                }
                // This distance's region is added only after its rim and interior pieces have been
                // drawn.
                skippedRegions = RegionMaskOperations.Union(skippedRegions, currentRegion);
            }
        }

        /// <summary>
        /// Traces a mask in enlarged coordinates into sub-pixel polygons scaled back to image
        /// pixels. A zero zoom or an empty mask adds nothing.
        /// </summary>
        private static void AddRegionMask(List<IDrawingShape> shapes, RegionMask mask, Bounds2D clippingBounds, float enlargment, 
            double zoom, bool extractOutline, CancellationToken cancellation)
        {
            if (zoom == 0)
            {
                return;
            }
            if (mask is null || mask.IsEmpty)
            {
                return;
            }
            // Unlike the segment version, the mask is always cropped to the clip.
            mask = RegionMaskOperations.Crop(mask, clippingBounds);
            Polygon[] polygons;
            // The same shrink-trace-rescale step as the segment version is applied below 0.9 zoom.
            if (zoom < 0.9)
            {
                Bounds2D bounds = mask.Bounds;
                mask = RegionMaskOperations.Zoom(mask, bounds.X1, bounds.Y1, bounds.X1, bounds.Y1, zoom, zoom);
                polygons = RegionMaskToPolygonBuilder.GetPolygons(mask, extractOutline, cancellation);
                double zoomX = (double)bounds.SizeX / mask.Bounds.SizeX;
                double zoomY = (double)bounds.SizeY / mask.Bounds.SizeY;
                polygons = polygons.Select(polygon => Polygon.Zoom(polygon, bounds.X1, bounds.Y1, bounds.X1, bounds.Y1, zoomX, zoomY)).ToArray();
            }
            else
            {
                polygons = RegionMaskToPolygonBuilder.GetPolygons(mask, extractOutline, cancellation);
            }
            foreach (Polygon polygon in polygons)
            {
                // Vertices are multiplied by 1/enlargment to return to image pixels, so a factor
                // of 2 maps 240 to 120. Null results are left out.
                SubPixelPolygonDrawingShape shape = SubPixelPolygonDrawingShape.FromPolygon(polygon, 1.0f / enlargment);
                if (shape != null)
                {
                    shapes.Add(shape);
                }
            }
        }
        #endregion
    }
}
