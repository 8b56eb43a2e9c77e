/*
 * Converts a ZiplLayers collection into a GraphicLayerCollection. DoConvert walks each layer's
 * shapes and picks a graphic element class from the shape's ShapeType, and in some cases from its
 * ShapeSubType. It builds that element's geometry from the shape's point array. It then copies the
 * attributes every element shares: stroke, fill, font, line endings, metadata source and feature
 * list. Layers that produce no elements are dropped. The result is read through Layers, which is
 * replaced on every DoConvert call, and GetColorFromUInt32 unpacks the packed colour values used
 * for stroke, fill and text.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Imaging.Extensions;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// converter from zipl overlay and tiling overlay to MTB3 overlay layers and graphic elements 
    /// </summary>
    internal class ZiplLayersToLayersConverter
    {
        /// <summary>
        /// Holds the result of the most recent DoConvert call; it is null until DoConvert has run
        /// once, and each call assigns a new collection instead of adding to the previous one.
        /// </summary>
        private GraphicLayerCollection layers;

        /// <summary>
        /// result of the layer conversion
        /// </summary>
        public GraphicLayerCollection Layers
        {
            // Returns whatever the last DoConvert produced, so callers must run DoConvert first;
            // reading it beforehand yields null.
            get { return layers; }
        }

        /// <summary>
        /// Builds the whole result in one pass. Shapes with an unhandled type, too few points for
        /// their case, or a required subtype that does not match produce no element and are skipped
        /// without an error.
        /// </summary>
        public void DoConvert(ZiplLayers ziplLayers)
        {
            // Graphic layers are converted from groups
            layers = new GraphicLayerCollection();
            // Each input layer yields at most one GraphicLayer, and output layers keep the input
            // order.
            foreach (ZiplLayer layer in ziplLayers)
            {
                GraphicLayer graphicLayer = new GraphicLayer();
                foreach (ZiplShape shape in layer.Shapes)
                {
                    // Stays null whenever the switch below creates nothing; the attribute copy
                    // after the switch runs only for non-null elements, which is what skips
                    // unsupported shapes.
                    GraphicElement graphicElement = null;

                    // ShapeType chooses the element class. For most cases ShapeSubType only
                    // switches on IsMeasurementVisible, but for Caliper2, Caliper3, Calipers,
                    // Calipers2, Caliper4/Calipers4, Point, Points and the circle types it decides
                    // whether an element is created, or which subclass is used.
                    switch (shape.ShapeType)
                    {
                        case ZiplShape.ZiplShapeType.Angle3:
                            // Needs at least four points: points 0 and 1 form FirstLine and points
                            // 2 and 3 form SecondLine; any further points are ignored.
                            if (shape.Points.Length > 3)
                            {
                                ConnectedAngleGraphics element = new ConnectedAngleGraphics();
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasAngle3)
                                {
                                    element.IsMeasurementVisible = true;
                                }

                                element.FirstLine.X1 = shape.Points[0].X;
                                element.FirstLine.Y1 = shape.Points[0].Y;
                                element.FirstLine.X2 = shape.Points[1].X;
                                element.FirstLine.Y2 = shape.Points[1].Y;

                                element.SecondLine.X1 = shape.Points[2].X;
                                element.SecondLine.Y1 = shape.Points[2].Y;
                                element.SecondLine.X2 = shape.Points[3].X;
                                element.SecondLine.Y2 = shape.Points[3].Y;
                                // Set on both angle kinds once their two lines are filled in.
                                element.IsDirectlyCreated = true;

                                graphicElement = element;
                            }
                            break;
                        // Same four-point layout as Angle3, but it produces
                        // DisconnectedAngleGraphics, and the measurement flag depends on the
                        // MeasAngle4 subtype.
                        case ZiplShape.ZiplShapeType.Angle4:
                            if (shape.Points.Length > 3)
                            {
                                DisconnectedAngleGraphics element = new DisconnectedAngleGraphics();
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasAngle4)
                                {
                                    element.IsMeasurementVisible = true;
                                }

                                element.FirstLine.X1 = shape.Points[0].X;
                                element.FirstLine.Y1 = shape.Points[0].Y;
                                element.FirstLine.X2 = shape.Points[1].X;
                                element.FirstLine.Y2 = shape.Points[1].Y;

                                element.SecondLine.X1 = shape.Points[2].X;
                                element.SecondLine.Y1 = shape.Points[2].Y;
                                element.SecondLine.X2 = shape.Points[3].X;
                                element.SecondLine.Y2 = shape.Points[3].Y;
                                element.IsDirectlyCreated = true;

                                graphicElement = element;
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Rectangle:
                            // Points 0 and 2 are opposite corners. Min and Abs normalise them, so
                            // the corners may come in any order: (10,40) and (30,20) give Left 10,
                            // Top 20, Width 20, Height 20.
                            if (shape.Points.Length > 2)
                            {
                                // The point at index 1 is ignored and not used in the calculations
                                RectangleGraphics element = new RectangleGraphics() 
                                {
                                    Left = Math.Min(shape.Points[0].X, shape.Points[2].X),
                                    Top = Math.Min(shape.Points[0].Y, shape.Points[2].Y),
                                    Width = Math.Abs(shape.Points[2].X - shape.Points[0].X),
                                    Height = Math.Abs(shape.Points[2].Y - shape.Points[0].Y),
                              
                                };
                                graphicElement = element;
                                // The measurement flag is set through the base reference after
                                // assignment, which gives the same effect as setting it on the
                                // concrete element.
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasRectangle)
                                {
                                    graphicElement.IsMeasurementVisible = true;
                                }
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Text:
                            // Unlike Rectangle, the corners are not normalised. Width and Height
                            // are signed differences, so (50,50) and (30,70) give Width -20 and
                            // Height 20, and the Text comes from the shape.
                            if (shape.Points.Length > 2)
                            {
                                // The point at index 1 is ignored and not used in the calculations
                                TextBoxGraphics element = new TextBoxGraphics()
                                {
                                    Left = shape.Points[0].X,
                                    Top = shape.Points[0].Y,
                                    Text = shape.Text,
                                    Width = shape.Points[2].X - shape.Points[0].X,
                                    Height = shape.Points[2].Y - shape.Points[0].Y,
                                };
                                graphicElement = element;
                            }
                            break;

                        // These six annotation types share one element class and take only the box
                        // from points 0 and 2. No subtype check or measurement flag is applied
                        // here; the value binding comes from SourceTagId after the switch.
                        case ZiplShape.ZiplShapeType.AcquisitionTime:
                        case ZiplShape.ZiplShapeType.ExposureTime:
                        case ZiplShape.ZiplShapeType.MultiChannelName:
                        case ZiplShape.ZiplShapeType.RelativeTime:
                        case ZiplShape.ZiplShapeType.AbsoluteFocusPosition:
                        case ZiplShape.ZiplShapeType.RelativeFocusPosition:
                            if (shape.Points.Length > 2)
                            {
                                // The point at index 1 is ignored and not used in the calculations
                                FrequentAnnotationsGraphics element = new FrequentAnnotationsGraphics()
                                {
                                    Left = shape.Points[0].X,
                                    Top = shape.Points[0].Y,
                                    Width = shape.Points[2].X - shape.Points[0].X,
                                    Height = shape.Points[2].Y - shape.Points[0].Y,
                                };
                                graphicElement = element;
                            }
                            break;
                        // Both the Line and MeasLine type values arrive here, but the measurement
                        // flag is driven by the subtype, not by which type value matched.
                        case ZiplShape.ZiplShapeType.Line:
                        case ZiplShape.ZiplShapeType.MeasLine:
                            // Two points are required, one for each end of the line.
                            if (shape.Points.Length > 1)
                            {
                                LineGraphics element = new LineGraphics()
                                {
                                    X1 = shape.Points[0].X,
                                    Y1 = shape.Points[0].Y,
                                    X2 = shape.Points[1].X,
                                    Y2 = shape.Points[1].Y,
                                };
                                graphicElement = element;
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasLine)
                                {
                                    graphicElement.IsMeasurementVisible = true;
                                }
                            }
                            break;
                        // Line2 becomes a ProfileGraphics whose Baseline is the segment from point
                        // 0 to point 1; any further points are ignored.
                        case ZiplShape.ZiplShapeType.Line2:
                            if (shape.Points.Length > 1)
                            {
                                //Microscopy archive versions < 3 use profile as type instead of line2
                                ProfileGraphics element = new ProfileGraphics();
                                LineGraphics baseline = new LineGraphics()
                                {
                                    X1 = shape.Points[0].X,
                                    Y1 = shape.Points[0].Y,
                                    X2 = shape.Points[1].X,
                                    Y2 = shape.Points[1].Y,
                                };
                                element.Baseline = baseline;
                                graphicElement = element;
                            }
                            break;
                        // This case has no point-count check: the whole point array is wrapped, so
                        // a shape with few or no points still yields an element.
                        case ZiplShape.ZiplShapeType.Polyline:
                        case ZiplShape.ZiplShapeType.MeasPolyline:
                            {
                                PolylineGraphics element = new PolylineGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points)
                                };
                                graphicElement = element;
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPolyline)
                                {
                                    graphicElement.IsMeasurementVisible = true;
                                }
                                break;
                            }
                        // This is an open spline: the variable is typed BezierGraphics but holds
                        // an OpenBezierGraphics with Closed set to false.
                        case ZiplShape.ZiplShapeType.PolylineSpline:
                            {
                                BezierGraphics element = new OpenBezierGraphics()
                                {
                                    Closed = false,
                                    Points = new ObservablePointCollection(shape.Points),
                                };
                                graphicElement = element;
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPolylineSpline)
                                {
                                    graphicElement.IsMeasurementVisible = true;
                                }
                                break;
                            }
                        // The tilted rectangle keeps every point as given, and no point count is
                        // enforced.
                        case ZiplShape.ZiplShapeType.Rectangle2:
                            {
                                TiltRectangleGraphics element = new TiltRectangleGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points)
                                };
                                graphicElement = element;
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasRectangle2)
                                {
                                    graphicElement.IsMeasurementVisible = true;
                                }
                                break;
                            }
                        // The polygon keeps all points with Closed set to true; any point count is
                        // accepted.
                        case ZiplShape.ZiplShapeType.Polygon:
                        case ZiplShape.ZiplShapeType.MeasPolygon:
                            {
                                PolygonGraphics element = new PolygonGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points),
                                    Closed = true
                                };
                                graphicElement = element;
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPolygon)
                                {
                                    graphicElement.IsMeasurementVisible = true;
                                }
                                break;
                            }
                        // This is the closed counterpart of PolylineSpline: a plain BezierGraphics
                        // with Closed set to true.
                        case ZiplShape.ZiplShapeType.PolygonSpline:
                            {
                                BezierGraphics element = new BezierGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points),
                                    Closed = true
                                };
                                graphicElement = element;
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPolygonSpline)
                                {
                                    graphicElement.IsMeasurementVisible = true;
                                }
                                break;
                            }
                        // The three circle types share this code, and only the subtype picks the
                        // subclass: for example, type Circle with subtype MeasCircle3 still
                        // becomes a PointsCircleGraphics.
                        case ZiplShape.ZiplShapeType.Circle:
                        case ZiplShape.ZiplShapeType.Circle2:
                        case ZiplShape.ZiplShapeType.Circle3:
                            if(shape.Points.Length > 1)
                            {
                                // by default circle => points = center/returnpoint
                                CircleGraphics element = new CircleGraphics();
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCircle)
                                {
                                    // points = start/end
                                    element = new InOutCircleGraphics();
                                    // ReferenceLine keeps both source points in the order they
                                    // were given.
                                    element.ReferenceLine.X1 = shape.Points[0].X;
                                    element.ReferenceLine.Y1 = shape.Points[0].Y;
                                    element.ReferenceLine.X2 = shape.Points[1].X;
                                    element.ReferenceLine.Y2 = shape.Points[1].Y;
                                    element.IsMeasurementVisible = true;
                                }
                                else if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCircle2)
                                {
                                    // points = start/end
                                    element = new OutInCircleGraphics();
                                    element.ReferenceLine.X1 = shape.Points[0].X;
                                    element.ReferenceLine.Y1 = shape.Points[0].Y;
                                    element.ReferenceLine.X2 = shape.Points[1].X;
                                    element.ReferenceLine.Y2 = shape.Points[1].Y;
                                    element.IsMeasurementVisible = true;
                                }
                                else if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCircle3)
                                {
                                    // points = start/end
                                    element = new PointsCircleGraphics();
                                    // Only this variant switches CreationMode to Points; the other
                                    // two keep their class defaults.
                                    element.CreationMode = CircleGraphics.Creation.Points;
                                    element.ReferenceLine.X1 = shape.Points[0].X;
                                    element.ReferenceLine.Y1 = shape.Points[0].Y;
                                    element.ReferenceLine.X2 = shape.Points[1].X;
                                    element.ReferenceLine.Y2 = shape.Points[1].Y;
                                    element.IsMeasurementVisible = true;
                                }

                                // Centre and radius are set after the subtype branch so that every
                                // variant gets them. Point 0 is the centre and the radius is the
                                // distance to point 1, so (0,0) and (3,4) give a radius of 5.
                                element.CenterX = shape.Points[0].X;
                                element.CenterY = shape.Points[0].Y;
                                element.Radius = Math.Sqrt(Math.Pow(shape.Points[1].X - shape.Points[0].X, 2) + Math.Pow(shape.Points[1].Y - shape.Points[0].Y, 2));

                                graphicElement = element;
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Ellipse:
                            // Points 0 and 2 are treated as the corners of the bounding box, and
                            // point 1 is not read.
                            if (shape.Points.Length > 2)
                            {
                                EllipseGraphics element = new EllipseGraphics();
                                // The radii are signed half-extents: (10,20) and (50,40) give rX
                                // 20, rY 10 and centre (30,30). With the corners swapped the radii
                                // turn negative while the centre stays at the midpoint.
                                double rX = ((shape.Points[2].X - shape.Points[0].X) / 2.0);
                                double rY = ((shape.Points[2].Y - shape.Points[0].Y) / 2.0);
                                element.CenterX = shape.Points[0].X + rX;
                                element.CenterY = shape.Points[0].Y + rY;
                                element.RadiusX = rX;
                                element.RadiusY = rY;
                                graphicElement = element;
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Scalebar:
                            // Two points give the bar's endpoints, which are copied unchanged.
                            if (shape.Points.Length > 1)
                            {
                                ScaleBarGraphics element = new ScaleBarGraphics()
                                {
                                    X1 = shape.Points[0].X,
                                    Y1 = shape.Points[0].Y,
                                    X2 = shape.Points[1].X,
                                    Y2 = shape.Points[1].Y,
                                };
                                // The length passed on is the larger axis extent, not the
                                // diagonal, and the orientation follows the dominant axis: (0,0)
                                // to (100,30) gives length 100, Horizontal. A tie gives Vertical.
                                double dX = Math.Abs(shape.Points[1].X - shape.Points[0].X);
                                double dY = Math.Abs(shape.Points[1].Y - shape.Points[0].Y);
                                element.ComputeScaleBarLength(Math.Max(dX, dY));
                                element.Orientation = dX > dY ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;
                                graphicElement = element;
                            }
                            break;
                        // Caliper is created for any subtype and takes all points; only the
                        // MeasCaliper subtype turns measurement display on.
                        case ZiplShape.ZiplShapeType.Caliper:
                            {
                                CaliperGraphics element = new CaliperGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points)
                                };
                                graphicElement = element;
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCaliper)
                                {
                                    graphicElement.IsMeasurementVisible = true;
                                }
                                break;
                            }
                        case ZiplShape.ZiplShapeType.Caliper2:
                            // Unlike Caliper, an element is only created for the MeasCaliper2
                            // subtype, and any other subtype drops the shape. IsMeasurementVisible
                            // is not set in this case.
                            if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCaliper2)
                            {
                                DistanceGraphics element = new DistanceGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points)
                                };
                                graphicElement = element;
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Caliper3:
                            // Created only for the MeasCaliper3 subtype, and then measurement
                            // display is always on.
                            if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCaliper3)
                            {
                                LengthGraphics element = new LengthGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points)
                                };
                                graphicElement = element;
                                graphicElement.IsMeasurementVisible = true;
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Calipers:
                            // Created only for the MeasCalipers subtype, with measurement display
                            // on; the points are wrapped as given.
                            if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCalipers)
                            {
                                MultiCalipersGraphics element = new MultiCalipersGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points)
                                };
                                graphicElement = element;
                                graphicElement.IsMeasurementVisible = true;
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Calipers2:
                            // Created only for the MeasCalipers2 subtype, with measurement display
                            // on; any other subtype leaves the shape unconverted.
                            if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCalipers2)
                            {
                                MultiDistanceGraphics element = new MultiDistanceGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points)
                                };
                                graphicElement = element;
                                graphicElement.IsMeasurementVisible = true;
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Caliper4:
                        case ZiplShape.ZiplShapeType.Calipers4:
                            // Needs at least four points. The first four define a local coordinate
                            // system and every later point is a measured point; the element is
                            // built only for the MeasCalipers4 or MeasCaliper4 subtype.
                            if (shape.Points.Length > 3)
                            {
                                //Microscopy archive versions < 3 use distances as type instead of Calipers4
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCalipers4 || shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCaliper4)
                                {
                                    PointsRelativeGraphics element = new PointsRelativeGraphics();
                                    // Points 0 and 1 form the first base line and points 2 and 3
                                    // form the normal line.
                                    LineGraphics baseline1 = new LineGraphics()
                                    {
                                        X1 = shape.Points[0].X,
                                        Y1 = shape.Points[0].Y,
                                        X2 = shape.Points[1].X,
                                        Y2 = shape.Points[1].Y,
                                    };
                                    LineGraphics normal = new LineGraphics()
                                    {
                                        X1 = shape.Points[2].X,
                                        Y1 = shape.Points[2].Y,
                                        X2 = shape.Points[3].X,
                                        Y2 = shape.Points[3].Y,
                                    };

                                    CoordinateSystemGraphics localCoordinateSystem = new CoordinateSystemGraphics()
                                    {
                                        BaseLine1 = baseline1,
                                        NormalLine = normal,
                                    };
                                    // Geometry change notification is raised explicitly once both
                                    // lines have been assigned in the initializer, before the
                                    // system is attached to the element.
                                    localCoordinateSystem.RaisePropertyChanged("Geometry");
                                    element.LocalCoordinateSystem = localCoordinateSystem;

                                    // Only points from index 4 onward are copied, so a shape with
                                    // exactly four points yields an empty point set.
                                    EventsGraphics tmpPoints = new EventsGraphics();
                                    for (int i = 4; i < shape.Points.Length; i++)
                                    {
                                        tmpPoints.Points.Add(shape.Points[i]);
                                    }
                                    element.Points = tmpPoints;

                                    graphicElement = element;
                                    graphicElement.IsMeasurementVisible = true;
                                }
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Point:
                            // At least one point is needed. Subtypes Point and MeasPoint both
                            // create a marker at point 0 with measurement display on, and other
                            // subtypes create nothing.
                            if (shape.Points.Length > 0)
                            {
                                if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPoint || shape.ShapeSubType == ZiplShape.ZiplShapeType.Point)
                                {
                                    MarkerGraphics element = new MarkerGraphics()
                                    {
                                        X = shape.Points[0].X,
                                        Y = shape.Points[0].Y
                                    };
                                    graphicElement = element;
                                    graphicElement.IsMeasurementVisible = true;
                                }
                            }
                            break;
                        case ZiplShape.ZiplShapeType.Points:
                            // Points become an event set only for the MeasPoints subtype, with all
                            // points kept and measurement display on.
                            if (shape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPoints)
                            {
                                EventsGraphics element = new EventsGraphics()
                                {
                                    Points = new ObservablePointCollection(shape.Points)
                                };
                                graphicElement = element;
                                graphicElement.IsMeasurementVisible = true;
                            }
                            break;

                    }
                    // This attribute copy runs for every created element whatever its type, so
                    // text, marker and fill settings are applied even to shapes that do not draw
                    // them.
                    if (graphicElement != null)
                    {
                        graphicElement.Name = shape.Name;
                        // DrawColor, FillColor and TextColor all use the same packed layout,
                        // decoded by GetColorFromUInt32.
                        graphicElement.Stroke = new SolidColorBrush(GetColorFromUInt32(shape.DrawColor));
                        graphicElement.StrokeThickness = shape.DrawWidth;
                        // DrawStyle is cast straight to LineDrawStyle, so its numeric values must
                        // match that enum. FillStyle, by contrast, goes through the mapper.
                        graphicElement.LineDrawStyle = (LineDrawStyle)shape.DrawStyle;
                        graphicElement.FillStyle = ZiplGraphicsMapper.FillStyleFromZiplFillStyle((ZiplGraphicsMapper.ZiplFillStyle)shape.FillStyle);
                        graphicElement.Fill = new SolidColorBrush(GetColorFromUInt32(shape.FillColor));

                        // Arial is used only when FontName is null; an empty name is passed to
                        // FontFamily as it is.
                        graphicElement.FontFamily = new FontFamily(shape.FontName ?? "Arial");
                        graphicElement.FontSize = shape.FontSize;
                        // FontWeight is read as an OpenType weight value, for example 400 for
                        // normal or 700 for bold.
                        graphicElement.FontWeight = FontWeight.FromOpenTypeWeight(shape.FontWeight);
                        // Normal is the default and is replaced by Italic for any positive
                        // FontItalic value.
                        graphicElement.FontStyle = System.Windows.FontStyles.Normal;
                        if (shape.FontItalic > 0)
                        {
                            graphicElement.FontStyle = System.Windows.FontStyles.Italic;
                        }

                        graphicElement.MarkerSize = shape.MarkerSize;
                        // PictureAlignment is cast to HorizontalAlignment and converted. The
                        // element's existing vertical part is kept and OR-combined with the new
                        // horizontal part, so only the horizontal half changes.
                        RelativePosition hP = RelativePositionHelper.FromHorizontalAlignment((HorizontalAlignment)shape.PictureAlignment);
                        graphicElement.RelativeTextPosition = RelativePositionHelper.VerticalPart(graphicElement.RelativeTextPosition) | hP;
                        // MarkerLocation 1 styles the line start, 2 the line end, and 3 both,
                        // always with the same MarkerType; any other value leaves both ending
                        // styles unchanged.
                        if (shape.MarkerLocation == 1 || shape.MarkerLocation == 3)
                        {
                            graphicElement.LineBeginStyle = ZiplGraphicsMapper.LineEndingsStyleFromZiplMarkerType((ZiplGraphicsMapper.ZiplMarkerType)shape.MarkerType);
                        }
                        if (shape.MarkerLocation == 2 || shape.MarkerLocation == 3)
                        {
                            graphicElement.LineEndStyle = ZiplGraphicsMapper.LineEndingsStyleFromZiplMarkerType((ZiplGraphicsMapper.ZiplMarkerType)shape.MarkerType);
                        }

                        // Only a value of exactly 1 turns strikeout or underline on; other
                        // non-zero values leave them off.
                        graphicElement.IsFontStrikethrough = shape.FontStrikeout == 1;
                        graphicElement.IsFontUnderline = shape.FontUnderline == 1;
                        graphicElement.Foreground = new SolidColorBrush(GetColorFromUInt32(shape.TextColor));

                        // A positive SourceTagId binds the element to a metadata value. The id is
                        // turned back into a key, which is replaced by the metadata item's Value
                        // when one is found; if no key is found, the null or empty key is still
                        // stored as DataSource.
                        if (shape.SourceTagId > 0)
                        {
                            //stupid reverse tag id - key mapping
                            string key = ZviTagKeys.Instance.KeyFromId(shape.SourceTagId);
                            if(!string.IsNullOrEmpty(key))
                            {
                                //get a key related to an actual value in the collection
                                MetadataListItem item = MetadataPathPool.GetMetadataListItemWithDisplayValue(key);
                                if(item != null && item.Value != null)
                                {
                                    key = item.Value.ToString();
                                }
                            }
                            graphicElement.DataSource = key;
                            graphicElement.DataSourceText = shape.Text;
                        }

                        if (!string.IsNullOrEmpty(shape.DrawFeatures))
                        {
                            // The feature info is named after the element's Category and is filled
                            // from the shape's comma-separated DrawFeatures string.
                            ElementFeatureInfo info = new ElementFeatureInfo() { Name = graphicElement.Category };
                            // Entries are split on commas. Empty entries, such as those between
                            // two adjacent commas, are skipped, and every other entry is trimmed
                            // before lookup.
                            string[] features = shape.DrawFeatures.Split(',');
                            foreach (string key in features)
                            {
                                if (!string.IsNullOrEmpty(key))
                                {
                                    string checkedKey = key.Trim();
                                    string itemName = string.Empty;
                                    // FeaturesDictionary maps feature names to stored keys, so
                                    // this is a reverse lookup by linear scan: the first name
                                    // whose value equals the trimmed entry wins.
                                    foreach (string name in LayersToZiplLayersConverter.FeaturesDictionary.Keys)
                                    {
                                        if (LayersToZiplLayersConverter.FeaturesDictionary[name] == checkedKey)
                                        {
                                            itemName = name;
                                            break;
                                        }
                                    }

                                    // Entries with no matching name are dropped without an error;
                                    // each match is added as a selected feature with display
                                    // enabled.
                                    if (!string.IsNullOrEmpty(itemName))
                                    {
                                        FeatureItem item = new FeatureItem() { Name = itemName, IsDisplayEnabled = true };
                                        info.SelectedFeatures.Add(item);
                                    }
                                }
                            }
                            // ElementInfo is assigned even if no entry matched, in which case it
                            // carries an empty feature list.
                            graphicElement.Metadata.ElementInfo = info;
                        }

                        graphicLayer.Elements.Add(graphicElement);
                    }
                }
                // Layers that produced no elements are omitted, so Layers can hold fewer entries
                // than the input.
                if (graphicLayer.Elements.Count > 0)
                {
                    layers.Add(graphicLayer);
                }
            }
        }

        /// <summary>
        /// The colour is packed as 0x00BBGGRR: red in the low byte, green in the next byte, blue in
        /// the third, and the top byte is ignored. Color.FromRgb makes the result fully opaque, so
        /// 0x000000FF gives pure red and 0x00FF0000 gives pure blue.
        /// </summary>
        internal static Color GetColorFromUInt32(uint color)
        {
            return Color.FromRgb((byte)(0x000000ff & color),
                                     (byte)((0x0000ff00 & color) >> 8),
                                     (byte)((0x00ff0000 & color) >> 16));
        }
    }
}
