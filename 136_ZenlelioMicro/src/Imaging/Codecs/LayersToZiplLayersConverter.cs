/*
 * Converts a collection of graphic layers into a ZiplLayers structure: each GraphicLayer becomes
 * one ZiplLayer, and each element whose Category string is recognised and whose runtime type
 * matches becomes a ZiplShape. DoConvert first picks a shape subtype and copies the element's
 * geometry, applying the element's rotate transform in some branches. It then copies the styling,
 * marker, feature, text and metadata tag fields into that shape. The result lives in a private
 * field and is read through Layers, so DoConvert must run first. Colours are packed as R in the
 * low byte, then G and B, and GetColorFromUInt32 unpacks that layout.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Stateful converter: one call to DoConvert fills the result that Layers exposes, and each
    /// later call replaces it with a new, independent result.
    /// </summary>
    internal class LayersToZiplLayersConverter
    {
        /// <summary>
        /// Output of the most recent DoConvert call; null until DoConvert has run once.
        /// </summary>
        private ZiplLayers ziplLayers;

        /// <summary>
        /// Maps a selected feature's name to the short name written into ZiplShape.Features and
        /// DrawFeatures. An entry whose value is empty, such as "Circularity", is skipped by
        /// DoConvert just like a name that is not in the table. Most entries map a name to itself,
        /// while others rename it: "ElementID" becomes "ID", "IntensityMean.Red" becomes
        /// "DensMeanR" and "Perimeter" becomes "Perim". The field is public, static and mutable, so
        /// a change made anywhere affects every converter.
        /// </summary>
        public static Dictionary<string, string> FeaturesDictionary = new Dictionary<string, string>
        {
            { "AcpX", "AcpX" },
            { "AcpY", "AcpY" },
            { "Angle", "Angle" },
            { "Area", "Area" },
            { "BoundBottom", "BoundBottom" },
            { "BoundHeight", "BoundHeight" },
            { "BoundLeft", "BoundLeft" },
            { "BoundRight", "BoundRight" },
            { "BoundTop", "BoundTop" },
            { "BoundWidth", "BoundWidth" },
            { "CenterX", "CenterX" },
            { "CenterY", "CenterY" },
            { "Circularity", string.Empty },
            { "CoordinateX", string.Empty },
            { "CoordinateY", string.Empty },
            { "CoordinatesX", string.Empty },
            { "CoordinatesY", string.Empty },
            { "Diameter", "Diameter" },
            { "Distance", "Distance" },
            { "Distance1", string.Empty },
            { "Distances", string.Empty },
            { "Distances1", string.Empty },
            { "ElementID", "ID" },
            { "FeretMax", "FeretMax" },
            { "FeretMin", "FeretMin" },
            { "FeretRatio", "FeretRatio" },
            { "FormCircle", "FormCircle" },
            { "HoleCount", string.Empty },
            { "ImageScaleX", string.Empty },
            { "ImageScaleY", string.Empty },
            { "ImageSizeX", string.Empty },
            { "ImageSizeX1", string.Empty },
            { "ImageSizeY", string.Empty },
            { "ImageSizeY1", string.Empty },
            { "IntensityMaximum", "DensMax" },
            { "IntensityMaximum.Red", "DensMaxR" },
            { "IntensityMaximum.Green", "DensMaxG" },
            { "IntensityMaximum.Blue", "DensMaxB" },
            { "IntensityMean", "DensMean" },
            { "IntensityMean.Red", "DensMeanR" },
            { "IntensityMean.Green", "DensMeanG" },
            { "IntensityMean.Blue", "DensMeanB" },
            { "IntensityMinimum", "DensMin" },
            { "IntensityMinimum.Red", "DensMinR" },
            { "IntensityMinimum.Green", "DensMinG" },
            { "IntensityMinimum.Blue", "DensMinB" },
            { "IntensityStd", "DensStd" },
            { "IntensityStd.Red", "DensStdR" },
            { "IntensityStd.Green", "DensStdG" },
            { "IntensityStd.Blue", "DensStdB" },
            { "IntensitySum1", string.Empty },
            { "ImageDocumentName", "ImageName" },
            { "Number", string.Empty },
            { "Perimeter", "Perim" },
            { "PixelValue", string.Empty },
            { "Radius", "Radius" },
        };

        /// <summary>
        /// Returns null if DoConvert has not been called yet; otherwise it returns the container
        /// built by the last call.
        /// </summary>
        public ZiplLayers Layers => ziplLayers;

        /// <summary>
        /// Walks every layer and element in order and dispatches on the element's Category string.
        /// Within each branch, an 'as' cast to the expected graphics class must succeed before a
        /// shape is built. A Category that matches no branch, or a cast that fails, leaves
        /// ziplShape null, and the element is dropped silently. Every built shape gets ShapeType
        /// Graphics, a subtype chosen per branch, a Points array and a PointCount. The shared block
        /// after the branches then fills in style, markers, features, text and SourceTagId. The
        /// method can also rewrite element.DataSource for some annotation elements.
        /// </summary>
        public void DoConvert(GraphicLayerCollection layers)
        {
            // A fresh container is created on every call, so shapes from an earlier conversion
            // never carry over. A caller that still holds the old Layers value keeps the old
            // object.
            ziplLayers = new ZiplLayers();
            foreach (GraphicLayer layer in layers)
            {
                ZiplLayer ziplLayer = new ZiplLayer();
                foreach (GraphicElement element in layer.Elements)
                {
                    // Stays null unless a branch below both recognises the category and casts the
                    // element. The null check before styling relies on this.
                    ZiplShape? ziplShape = null;
                    // All dispatch uses this string, not the runtime type. Two categories can
                    // therefore share one cast target, as the Arrow and Active categories do
                    // below.
                    string category = element.Category;
                    if (category == "BezierGraphics")
                    {
                        BezierGraphics? bezierGraphics = element as BezierGraphics;
                        if (bezierGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // The array is sized to the exact point count, so the CopyTo on the
                            // unrotated path fits with no spare slots.
                            ziplShape.Points = new Point[bezierGraphics.Points.Count];
                            // When the element is rotated, each stored point is passed through the
                            // element's rotate transform, so the output carries the rotated
                            // positions. A rotation of exactly 0.0 takes the plain copy path
                            // instead.
                            if (element.Rotation != 0.0)
                            {
                                Transform bezierTransform = element.GetRotateTransform(false);
                                if (bezierTransform != null)
                                {
                                    // A manual index is used because the points are enumerated
                                    // with foreach. It advances once per point and ends equal to
                                    // Points.Count.
                                    int pointIndex = 0;
                                    foreach (Point point in bezierGraphics.Points)
                                    {
                                        ziplShape.Points[pointIndex] = bezierTransform.Transform(point);
                                        pointIndex++;
                                    }
                                }
                            }
                            else
                            {
                                bezierGraphics.Points.CopyTo(ziplShape.Points, 0);
                            }

                            // PointCount always equals the array length here, in either path.
                            ziplShape.PointCount = bezierGraphics.Points.Count;
                            // This pattern repeats in most branches: when the element shows its
                            // measurement, the Meas-prefixed variant of the subtype is chosen;
                            // otherwise the plain variant is used.
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasPolygonSpline
                                : ZiplShape.ZiplShapeType.PolygonSpline);
                        }
                    }
                    else if (category == "OpenBezierGraphics")
                    {
                        OpenBezierGraphics openBezierGraphics = element as OpenBezierGraphics;
                        if (openBezierGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // Same layout as the closed Bezier branch, but the subtype is a
                            // polyline spline, marking the curve as open.
                            ziplShape.Points = new Point[openBezierGraphics.Points.Count];
                            if (element.Rotation != 0.0)
                            {
                                Transform rotateTransform3 = element.GetRotateTransform(false);
                                if (rotateTransform3 != null)
                                {
                                    // Uses an indexer loop, where the Bezier branch uses foreach;
                                    // both write point i to slot i.
                                    for (int index = 0; index < openBezierGraphics.Points.Count; index++)
                                    {
                                        ziplShape.Points[index] = rotateTransform3.Transform(openBezierGraphics.Points[index]);
                                    }
                                }
                            }
                            else
                            {
                                openBezierGraphics.Points.CopyTo(ziplShape.Points, 0);
                            }

                            ziplShape.PointCount = openBezierGraphics.Points.Count;
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasPolylineSpline
                                : ZiplShape.ZiplShapeType.PolylineSpline);
                        }
                    }
                    else if (category == "EllipseGraphics")
                    {
                        EllipseGraphics ellipseGraphics = element as EllipseGraphics;
                        if (ellipseGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasEllipse
                                : ZiplShape.ZiplShapeType.Ellipse);
                            // The ellipse is stored as its bounding box: four corners, clockwise
                            // from top-left, plus a repeat of the first corner that closes the
                            // outline. Rotation is not applied in this branch. Example: centre
                            // (10,20) with RadiusX 4 and RadiusY 2 gives (6,18), (14,18), (14,22),
                            // (6,22), (6,18).
                            ziplShape.Points = new Point[5];
                            ziplShape.Points[0] = new Point(ellipseGraphics.CenterX - ellipseGraphics.RadiusX,
                                ellipseGraphics.CenterY - ellipseGraphics.RadiusY);
                            ziplShape.Points[1] = new Point(ellipseGraphics.CenterX + ellipseGraphics.RadiusX,
                                ellipseGraphics.CenterY - ellipseGraphics.RadiusY);
                            ziplShape.Points[2] = new Point(ellipseGraphics.CenterX + ellipseGraphics.RadiusX,
                                ellipseGraphics.CenterY + ellipseGraphics.RadiusY);
                            ziplShape.Points[3] = new Point(ellipseGraphics.CenterX - ellipseGraphics.RadiusX,
                                ellipseGraphics.CenterY + ellipseGraphics.RadiusY);
                            ziplShape.Points[4] = ziplShape.Points[0];
                            ziplShape.PointCount = 5;
                        }
                    }
                    else if (category == "LineGraphics" || category == "ArrowGraphics")
                    {
                        // Both the line and arrow categories are read through LineGraphics. An
                        // arrow element is converted only if it casts to that type. Arrow heads
                        // are expressed later through the marker fields, not through the points.
                        LineGraphics? lineGraphics = element as LineGraphics;
                        if (lineGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasLine
                                : ZiplShape.ZiplShapeType.Line);
                            // A line always has exactly two points: the start point (X1,Y1) and
                            // the end point (X2,Y2). The element's rotation is not applied to
                            // them.
                            ziplShape.Points = new Point[2];
                            ziplShape.Points[0] = new Point(lineGraphics.X1, lineGraphics.Y1);
                            ziplShape.Points[1] = new Point(lineGraphics.X2, lineGraphics.Y2);
                            ziplShape.PointCount = 2;
                        }
                    }
                    else if (category == "PolygonGraphics" || category == "ActivePolygonGraphics")
                    {
                        // The editable "Active" polygon category converts exactly like a finished
                        // polygon.
                        PolygonGraphics? polygonGraphics = element as PolygonGraphics;
                        if (polygonGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasPolygon
                                : ZiplShape.ZiplShapeType.Polygon);
                            // Points keep their source order; no closing point is appended, unlike
                            // in the ellipse and unrotated rectangle outlines.
                            ziplShape.Points = new Point[polygonGraphics.Points.Count];
                            if (element.Rotation != 0.0)
                            {
                                Transform rotateTransform2 = element.GetRotateTransform(false);
                                if (rotateTransform2 != null)
                                {
                                    for (int index = 0; index < polygonGraphics.Points.Count; index++)
                                    {
                                        ziplShape.Points[index] = rotateTransform2.Transform(polygonGraphics.Points[index]);
                                    }
                                }
                            }
                            else
                            {
                                polygonGraphics.Points.CopyTo(ziplShape.Points, 0);
                            }

                            ziplShape.PointCount = polygonGraphics.Points.Count;
                        }
                    }
                    else if (category == "PolylineGraphics" || category == "ActivePolylineGraphics")
                    {
                        // Polyline categories are cast to PolygonGraphics, not to a polyline
                        // class. They differ from polygons only in the Polyline subtype.
                        PolygonGraphics? polygonGraphics2 = element as PolygonGraphics;
                        if (polygonGraphics2 != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasPolyline
                                : ZiplShape.ZiplShapeType.Polyline);
                            ziplShape.Points = new Point[polygonGraphics2.Points.Count];
                            if (element.Rotation != 0.0)
                            {
                                Transform rotateTransform = element.GetRotateTransform(false);
                                if (rotateTransform != null)
                                {
                                    for (int k = 0; k < polygonGraphics2.Points.Count; k++)
                                    {
                                        ziplShape.Points[k] = rotateTransform.Transform(polygonGraphics2.Points[k]);
                                    }
                                }
                            }
                            else
                            {
                                polygonGraphics2.Points.CopyTo(ziplShape.Points, 0);
                            }

                            ziplShape.PointCount = polygonGraphics2.Points.Count;
                        }
                    }
                    else if (category == "TextBoxGraphics" || category == "TextGraphics" ||
                             category == "RectangleGraphics")
                    {
                        // Text, text box and rectangle elements all share RectangleGraphics
                        // geometry (Left, Top, Width, Height). Only the rectangle category can
                        // produce a rotated four-corner shape.
                        RectangleGraphics? rectangleGraphics = element as RectangleGraphics;
                        if (rectangleGraphics != null)
                        {
                            // Stays null for text elements and unrotated rectangles. The branch at
                            // the end of this block then takes the five-point outline.
                            Transform transform = null;
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            if (element.Category == "RectangleGraphics")
                            {
                                // A rotated rectangle becomes Rectangle2, and its corners are
                                // rotated into four points. An unrotated rectangle becomes
                                // Rectangle, a five-point closed outline. When measurement is
                                // shown, they become MeasRectangle2 and MeasRectangle.
                                if (element.Rotation != 0.0)
                                {
                                    ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                        ? ZiplShape.ZiplShapeType.MeasRectangle2
                                        : ZiplShape.ZiplShapeType.Rectangle2);
                                    transform = element.GetRotateTransform(false);
                                }
                                else
                                {
                                    ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                        ? ZiplShape.ZiplShapeType.MeasRectangle
                                        : ZiplShape.ZiplShapeType.Rectangle);
                                }
                            }
                            else
                            {
                                // Text and text box elements always get the Text subtype,
                                // regardless of measurement visibility or rotation.
                                ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Text;
                            }

                            // The geometry branch is chosen by whether a transform was actually
                            // obtained, not by the subtype set above.
                            if (transform != null)
                            {
                                // Rotated rectangles get four transformed corners in the order
                                // top-left, top-right, bottom-right, bottom-left, with no closing
                                // repeat. Example: Left 0, Top 0, Width 10, Height 5 gives the
                                // corners (0,0), (10,0), (10,5) and (0,5) before each is passed
                                // through the transform.
                                ziplShape.Points = new Point[4];
                                ziplShape.Points[0] = transform.Transform(new Point(rectangleGraphics.Left, rectangleGraphics.Top));
                                ziplShape.Points[1] = transform.Transform(new Point(rectangleGraphics.Left + rectangleGraphics.Width, rectangleGraphics.Top));
                                ziplShape.Points[2] = transform.Transform(new Point(rectangleGraphics.Left + rectangleGraphics.Width, rectangleGraphics.Top + rectangleGraphics.Height));
                                ziplShape.Points[3] = transform.Transform(new Point(rectangleGraphics.Left, rectangleGraphics.Top + rectangleGraphics.Height));
                                ziplShape.PointCount = 4;
                            }
                            else
                            {
                                // Unrotated outlines repeat the first corner as a fifth point,
                                // which closes the outline. Example: Left 2, Top 3, Width 4,
                                // Height 1 gives (2,3), (6,3), (6,4), (2,4), (2,3).
                                ziplShape.Points = new Point[5];
                                ziplShape.Points[0] = new Point(rectangleGraphics.Left, rectangleGraphics.Top);
                                ziplShape.Points[1] = new Point(rectangleGraphics.Left + rectangleGraphics.Width, rectangleGraphics.Top);
                                ziplShape.Points[2] = new Point(rectangleGraphics.Left + rectangleGraphics.Width, rectangleGraphics.Top + rectangleGraphics.Height);
                                ziplShape.Points[3] = new Point(rectangleGraphics.Left, rectangleGraphics.Top + rectangleGraphics.Height);
                                ziplShape.Points[4] = ziplShape.Points[0];
                                ziplShape.PointCount = 5;
                            }
                        }
                    }
                    else if (category == "FrequentAnnotationsGraphics")
                    {
                        FrequentAnnotationsGraphics? frequentAnnotationsGraphics = element as FrequentAnnotationsGraphics;
                        if (frequentAnnotationsGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // The subtype comes from the element's DataSource key. Several keys
                            // share one subtype, and any key not listed here, including null,
                            // falls back to Rectangle.
                            switch (element.DataSource)
                            {
                                case "ImageRelativeTime1":
                                case "ImageRelativeTime2":
                                case "ImageRelativeTime3":
                                case "ImageRelativeTime4":
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.RelativeTime;
                                    break;
                                case "ImageRelFocusPosition1":
                                case "ImageRelFocusPosition2":
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.RelativeFocusPosition;
                                    break;
                                case "FocusPosition":
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.AbsoluteFocusPosition;
                                    break;
                                case "MultiChannelName":
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MultiChannelName;
                                    break;
                                case "AcquisitionTime":
                                case "CameraImageAcquisitionTime":
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.AcquisitionTime;
                                    // The legacy key is rewritten on the source element itself.
                                    // The SourceTagId lookup further down reads DataSource again,
                                    // so it then resolves the "CameraImageAcquisitionTime" key.
                                    element.DataSource = "CameraImageAcquisitionTime";
                                    break;
                                case "ExposureTime":
                                case "CameraExposureTimeValue":
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.ExposureTime;
                                    // Same in-place normalisation as for acquisition time: either
                                    // exposure key leaves the element with
                                    // "CameraExposureTimeValue", and the tag ID is looked up from
                                    // that value.
                                    element.DataSource = "CameraExposureTimeValue";
                                    break;
                                default:
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Rectangle;
                                    break;
                            }

                            // Annotation geometry comes from the Bounds rectangle, not from stored
                            // points, and is written as a closed five-point outline without
                            // applying rotation.
                            ziplShape.Points = new Point[5];
                            ziplShape.Points[0] = new Point(frequentAnnotationsGraphics.Bounds.Left, frequentAnnotationsGraphics.Bounds.Top);
                            ziplShape.Points[1] = new Point(frequentAnnotationsGraphics.Bounds.Left + frequentAnnotationsGraphics.Bounds.Width, frequentAnnotationsGraphics.Bounds.Top);
                            ziplShape.Points[2] = new Point(frequentAnnotationsGraphics.Bounds.Left + frequentAnnotationsGraphics.Bounds.Width, frequentAnnotationsGraphics.Bounds.Top + frequentAnnotationsGraphics.Bounds.Height);
                            ziplShape.Points[3] = new Point(frequentAnnotationsGraphics.Bounds.Left, frequentAnnotationsGraphics.Bounds.Top + frequentAnnotationsGraphics.Bounds.Height);
                            ziplShape.Points[4] = ziplShape.Points[0];
                            ziplShape.PointCount = 5;
                        }
                    }
                    else if (category == "ScaleBarGraphics")
                    {
                        ScaleBarGraphics? scaleBarGraphics = element as ScaleBarGraphics;
                        if (scaleBarGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // A scale bar always uses the Scalebar subtype; it has no measurement
                            // variant.
                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Scalebar;
                            ziplShape.Points = new Point[2];
                            ziplShape.Points[0] = new Point(scaleBarGraphics.X1, scaleBarGraphics.Y1);
                            ziplShape.Points[1] = new Point(scaleBarGraphics.X2, scaleBarGraphics.Y2);
                            ziplShape.PointCount = 2;
                        }
                    }
                    else if (category == "AngleGraphics")
                    {
                        AngleGraphics? angleGraphics = element as AngleGraphics;
                        if (angleGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            // A Linear angle becomes Angle3; any other AngleType becomes Angle4.
                            // In both cases the Meas variant is used when the measurement is
                            // shown.
                            if (angleGraphics.AngleType == AngleGraphics.Anglestyle.Linear)
                            {
                                ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                                ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                    ? ZiplShape.ZiplShapeType.MeasAngle3
                                    : ZiplShape.ZiplShapeType.Angle3);
                            }
                            else
                            {
                                ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                                ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                    ? ZiplShape.ZiplShapeType.MeasAngle4
                                    : ZiplShape.ZiplShapeType.Angle4);
                            }

                            // Both subtypes store four points: the first line's two endpoints,
                            // then the second line's. Setting .X and .Y on an array element
                            // changes the stored Point in place, because array elements of a
                            // struct type are variables.
                            ziplShape.Points = new Point[4];
                            ziplShape.Points[0].X = angleGraphics.FirstLine.X1;
                            ziplShape.Points[0].Y = angleGraphics.FirstLine.Y1;
                            ziplShape.Points[1].X = angleGraphics.FirstLine.X2;
                            ziplShape.Points[1].Y = angleGraphics.FirstLine.Y2;
                            ziplShape.Points[2].X = angleGraphics.SecondLine.X1;
                            ziplShape.Points[2].Y = angleGraphics.SecondLine.Y1;
                            ziplShape.Points[3].X = angleGraphics.SecondLine.X2;
                            ziplShape.Points[3].Y = angleGraphics.SecondLine.Y2;
                            ziplShape.PointCount = 4;
                        }
                    }
                    else if (category == "CaliperGraphics")
                    {
                        CaliperGraphics? caliperGraphics = element as CaliperGraphics;
                        if (caliperGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasCaliper
                                : ZiplShape.ZiplShapeType.Caliper);
                            ziplShape.Points = new Point[caliperGraphics.Points.Count];
                            // Caliper points are copied as they are; the element's rotation is not
                            // applied in this branch.
                            caliperGraphics.Points.CopyTo(ziplShape.Points, 0);
                            ziplShape.PointCount = caliperGraphics.Points.Count;
                        }
                    }
                    else if (category == "CircleGraphics" || category == "InOutCircleGraphics" ||
                             category == "OutInCircleGraphics" || category == "PointsCircleGraphics")
                    {
                        CircleGraphics? circleGraphics = element as CircleGraphics;
                        if (circleGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // CreationMode picks the subtype: InOut gives Circle, OutIn gives
                            // Circle2 and Points gives Circle3. Any other mode also gives Circle.
                            if (circleGraphics.CreationMode == CircleGraphics.Creation.InOut)
                            {
                                ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                    ? ZiplShape.ZiplShapeType.MeasCircle
                                    : ZiplShape.ZiplShapeType.Circle);
                            }
                            else if (circleGraphics.CreationMode == CircleGraphics.Creation.OutIn)
                            {
                                ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                    ? ZiplShape.ZiplShapeType.MeasCircle2
                                    : ZiplShape.ZiplShapeType.Circle2);
                            }
                            else if (circleGraphics.CreationMode == CircleGraphics.Creation.Points)
                            {
                                ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                    ? ZiplShape.ZiplShapeType.MeasCircle3
                                    : ZiplShape.ZiplShapeType.Circle3);
                            }
                            else
                            {
                                ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                    ? ZiplShape.ZiplShapeType.MeasCircle
                                    : ZiplShape.ZiplShapeType.Circle);
                            }

                            // A circle is stored as two points: its centre and the point one
                            // radius to the right of it. Example: centre (5,5) with Radius 3 gives
                            // (5,5) and (8,5).
                            ziplShape.Points = new Point[2];
                            ziplShape.Points[0] = new Point(circleGraphics.CenterX, circleGraphics.CenterY);
                            ziplShape.Points[1] = new Point(circleGraphics.CenterX + circleGraphics.Radius, circleGraphics.CenterY);
                            ziplShape.PointCount = 2;
                        }
                    }
                    else if (category == "DisconnectedAngleGraphics")
                    {
                        DisconnectedAngleGraphics? disconnectedAngleGraphics = element as DisconnectedAngleGraphics;
                        if (disconnectedAngleGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // A disconnected angle always uses the Angle4 subtype, with the same
                            // four-point layout as AngleGraphics.
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasAngle4
                                : ZiplShape.ZiplShapeType.Angle4);
                            ziplShape.Points = new Point[4];
                            ziplShape.Points[0].X = disconnectedAngleGraphics.FirstLine.X1;
                            ziplShape.Points[0].Y = disconnectedAngleGraphics.FirstLine.Y1;
                            ziplShape.Points[1].X = disconnectedAngleGraphics.FirstLine.X2;
                            ziplShape.Points[1].Y = disconnectedAngleGraphics.FirstLine.Y2;
                            ziplShape.Points[2].X = disconnectedAngleGraphics.SecondLine.X1;
                            ziplShape.Points[2].Y = disconnectedAngleGraphics.SecondLine.Y1;
                            ziplShape.Points[3].X = disconnectedAngleGraphics.SecondLine.X2;
                            ziplShape.Points[3].Y = disconnectedAngleGraphics.SecondLine.Y2;
                            ziplShape.PointCount = 4;
                        }
                    }
                    else if (category == "DistanceGraphics")
                    {
                        DistanceGraphics? distanceGraphics = element as DistanceGraphics;
                        if (distanceGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // Distance elements map to Caliper2, and their points are copied
                            // without rotation.
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasCaliper2
                                : ZiplShape.ZiplShapeType.Caliper2);
                            ziplShape.Points = new Point[distanceGraphics.Points.Count];
                            distanceGraphics.Points.CopyTo(ziplShape.Points, 0);
                            ziplShape.PointCount = distanceGraphics.Points.Count;
                        }
                    }
                    else if (category == "LengthGraphics")
                    {
                        LengthGraphics? lengthGraphics = element as LengthGraphics;
                        if (lengthGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // Length elements map to Caliper3, and their points are copied without
                            // rotation.
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasCaliper3
                                : ZiplShape.ZiplShapeType.Caliper3);
                            ziplShape.Points = new Point[lengthGraphics.Points.Count];
                            lengthGraphics.Points.CopyTo(ziplShape.Points, 0);
                            ziplShape.PointCount = lengthGraphics.Points.Count;
                        }
                    }
                    else if (category == "MultiCalipersGraphics")
                    {
                        MultiCalipersGraphics? multiCalipersGraphics = element as MultiCalipersGraphics;
                        if (multiCalipersGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // Multi-caliper elements share the Caliper subtype with
                            // CaliperGraphics, so the output does not tell the two apart.
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasCaliper
                                : ZiplShape.ZiplShapeType.Caliper);
                            ziplShape.Points = new Point[multiCalipersGraphics.Points.Count];
                            multiCalipersGraphics.Points.CopyTo(ziplShape.Points, 0);
                            ziplShape.PointCount = multiCalipersGraphics.Points.Count;
                        }
                    }
                    else if (category == "MultiDistanceGraphics")
                    {
                        MultiDistanceGraphics? multiDistanceGraphics = element as MultiDistanceGraphics;
                        if (multiDistanceGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // Multi-distance elements share the Caliper2 subtype with
                            // DistanceGraphics.
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasCaliper2
                                : ZiplShape.ZiplShapeType.Caliper2);
                            ziplShape.Points = new Point[multiDistanceGraphics.Points.Count];
                            multiDistanceGraphics.Points.CopyTo(ziplShape.Points, 0);
                            ziplShape.PointCount = multiDistanceGraphics.Points.Count;
                        }
                    }
                    else if (category == "MultiPolygonGraphics")
                    {
                        MultiPolygonGraphics? multiPolygonGraphics = element as MultiPolygonGraphics;
                        if (multiPolygonGraphics != null)
                        {
                            // The transform is fetched once and reused for the outer outline and
                            // for every child polygon, so all of them rotate together.
                            Transform rotateTransform4 = null;
                            if (element.Rotation != 0.0)
                            {
                                rotateTransform4 = element.GetRotateTransform(false);
                            }

                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasPolygon
                                : ZiplShape.ZiplShapeType.Polygon);
                            ziplShape.Points = new Point[multiPolygonGraphics.Points.Count];
                            int pointIndex = 0;
                            if (rotateTransform4 != null)
                            {
                                foreach (Point point in multiPolygonGraphics.Points)
                                {
                                    ziplShape.Points[pointIndex] = rotateTransform4.Transform(point);
                                    pointIndex++;
                                }
                            }
                            else
                            {
                                multiPolygonGraphics.Points.CopyTo(ziplShape.Points, 0);
                            }

                            ziplShape.PointCount = multiPolygonGraphics.Points.Count;
                            // Each child polygon becomes its own shape and is added to the layer
                            // right away. The parent shape is added only after the shared styling
                            // block below, so children come before their parent in the layer's
                            // shape list.
                            foreach (PolygonGraphics child in multiPolygonGraphics.Children)
                            {
                                PolygonGraphics childPolygon = child;
                                if (childPolygon != null)
                                {
                                    ZiplShape childShape = new ZiplShape();
                                    childShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                                    // Child outlines always use the plain Polygon subtype,
                                    // whatever the measurement visibility. They get no Name,
                                    // marker, feature, text or SourceTagId values from this loop.
                                    childShape.ShapeSubType = ZiplShape.ZiplShapeType.Polygon;
                                    childShape.Points = new Point[childPolygon.Points.Count];
                                    int childPointIndex = 0;
                                    if (rotateTransform4 != null)
                                    {
                                        foreach (Point childPoint in childPolygon.Points)
                                        {
                                            childShape.Points[childPointIndex] = rotateTransform4.Transform(childPoint);
                                            childPointIndex++;
                                        }
                                    }
                                    else
                                    {
                                        childPolygon.Points.CopyTo(childShape.Points, 0);
                                    }

                                    childShape.PointCount = childPolygon.Points.Count;
                                    // Only Hidden gives 0; Visible and Collapsed both give 2. The
                                    // parent shape uses the same rule.
                                    childShape.Flags = ((child.Visibility == System.Windows.Visibility.Hidden)
                                        ? 0
                                        : 2);
                                    childShape.DrawColor = UInt32FromBrush(child.Stroke);
                                    childShape.FillColor = UInt32FromBrush(child.Fill);
                                    childShape.TextColor = UInt32FromBrush(child.Foreground);
                                    // The child font size is rounded half up without the 20-point
                                    // cap that the parent shape gets. Example: 25.0 stays 25 here.
                                    childShape.FontSize = (int)(child.FontSize + 0.5);
                                    childShape.FontWeight = child.FontWeight.ToOpenTypeWeight();
                                    childShape.FontName = child.FontFamily.ToString();
                                    childShape.DrawWidth = (int)(child.StrokeThickness + 0.5);
                                    // The fill style comes from the parent element, not from the
                                    // child, so every child of one multi-polygon gets the same
                                    // fill style.
                                    childShape.FillStyle = ((int)ZiplGraphicsMapper.ZiFillStyleFromFillStyle(element.FillStyle));
                                    childShape.FontItalic = ((child.FontStyle == System.Windows.FontStyles.Italic)
                                        ? 1
                                        : 0);
                                    childShape.FontStrikeout = child.IsFontStrikethrough ? 1 : 0;
                                    childShape.FontUnderline = child.IsFontUnderline ? 1 : 0;
                                    childShape.DrawStyle = ((int)child.LineDrawStyle);
                                    ziplLayer.Shapes.Add(childShape);
                                }
                            }
                        }
                    }
                    else if (category == "TiltRectangleGraphics")
                    {
                        TiltRectangleGraphics? tiltRectangleGraphics = element as TiltRectangleGraphics;
                        if (tiltRectangleGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasRectangle2
                                : ZiplShape.ZiplShapeType.Rectangle2);
                            // The tilted rectangle's own point list is used, with no closing point
                            // added.
                            ziplShape.Points = new Point[tiltRectangleGraphics.Points.Count];
                            Transform rotateTransform = null;
                            // Rotation is applied to every point when the element has a non-zero
                            // angle. A zero angle copies the points as they are.
                            if (element.Rotation != 0.0)
                            {
                                rotateTransform = element.GetRotateTransform(false);
                                int pointIndex = 0;
                                if (rotateTransform != null)
                                {
                                    foreach (Point point in tiltRectangleGraphics.Points)
                                    {
                                        ziplShape.Points[pointIndex] = rotateTransform.Transform(point);
                                        pointIndex++;
                                    }
                                }
                            }
                            else
                            {
                                tiltRectangleGraphics.Points.CopyTo(ziplShape.Points, 0);
                            }

                            ziplShape.PointCount = tiltRectangleGraphics.Points.Count;
                        }
                    }
                    else if (category == "ConnectedAngleGraphics")
                    {
                        ConnectedAngleGraphics? connectedAngleGraphics = element as ConnectedAngleGraphics;
                        if (connectedAngleGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // A connected angle always uses Angle3, stored as the two lines' four
                            // endpoints in the same order as the other angle branches.
                            ziplShape.ShapeSubType = (element.IsMeasurementVisible
                                ? ZiplShape.ZiplShapeType.MeasAngle3
                                : ZiplShape.ZiplShapeType.Angle3);
                            ziplShape.Points = new Point[4];
                            ziplShape.Points[0].X = connectedAngleGraphics.FirstLine.X1;
                            ziplShape.Points[0].Y = connectedAngleGraphics.FirstLine.Y1;
                            ziplShape.Points[1].X = connectedAngleGraphics.FirstLine.X2;
                            ziplShape.Points[1].Y = connectedAngleGraphics.FirstLine.Y2;
                            ziplShape.Points[2].X = connectedAngleGraphics.SecondLine.X1;
                            ziplShape.Points[2].Y = connectedAngleGraphics.SecondLine.Y1;
                            ziplShape.Points[3].X = connectedAngleGraphics.SecondLine.X2;
                            ziplShape.Points[3].Y = connectedAngleGraphics.SecondLine.Y2;
                            ziplShape.PointCount = 4;
                        }
                    }
                    else if (category == "MarkerGraphics")
                    {
                        MarkerGraphics? markerGraphics = element as MarkerGraphics;
                        if (markerGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // A marker becomes a single-point MeasPoint shape, whatever the
                            // measurement visibility.
                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPoint;
                            ziplShape.Points = new Point[1];
                            ziplShape.Points[0] = new Point(markerGraphics.X, markerGraphics.Y);
                            ziplShape.PointCount = 1;
                        }
                    }
                    else if (category == "EventsGraphics")
                    {
                        EventsGraphics? eventsGraphics = element as EventsGraphics;
                        if (eventsGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // All event points are copied, in order, into one MeasPoints shape.
                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPoints;
                            ziplShape.Points = new Point[eventsGraphics.Points.Count];
                            eventsGraphics.Points.CopyTo(ziplShape.Points, 0);
                            ziplShape.PointCount = eventsGraphics.Points.Count;
                        }
                    }
                    else if (category == "PointsRelativeGraphics")
                    {
                        PointsRelativeGraphics? pointsRelativeGraphics = element as PointsRelativeGraphics;
                        if (pointsRelativeGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCalipers4;
                            // Four slots are reserved ahead of the measured points. Slots 0 and 1
                            // hold the local coordinate system's baseline endpoints, and slots 2
                            // and 3 hold its normal line endpoints. Example: three measured points
                            // give an array of 7, with the measured points in slots 4, 5 and 6.
                            ziplShape.Points = new Point[pointsRelativeGraphics.Points.Points.Count + 4];
                            ziplShape.Points[0].X = pointsRelativeGraphics.LocalCoordinateSystem.BaseLine1.X1;
                            ziplShape.Points[0].Y = pointsRelativeGraphics.LocalCoordinateSystem.BaseLine1.Y1;
                            ziplShape.Points[1].X = pointsRelativeGraphics.LocalCoordinateSystem.BaseLine1.X2;
                            ziplShape.Points[1].Y = pointsRelativeGraphics.LocalCoordinateSystem.BaseLine1.Y2;
                            ziplShape.Points[2].X = pointsRelativeGraphics.LocalCoordinateSystem.NormalLine.X1;
                            ziplShape.Points[2].Y = pointsRelativeGraphics.LocalCoordinateSystem.NormalLine.Y1;
                            ziplShape.Points[3].X = pointsRelativeGraphics.LocalCoordinateSystem.NormalLine.X2;
                            ziplShape.Points[3].Y = pointsRelativeGraphics.LocalCoordinateSystem.NormalLine.Y2;
                            for (int index = 0; index < pointsRelativeGraphics.Points.Points.Count; index++)
                            {
                                ziplShape.Points[index + 4] = pointsRelativeGraphics.Points.Points[index];
                            }

                            // The count includes the four reference-line points, so it matches the
                            // array length.
                            ziplShape.PointCount = pointsRelativeGraphics.Points.Points.Count + 4;
                        }
                    }
                    else if (category == "ProfileGraphics")
                    {
                        ProfileGraphics? profileGraphics = element as ProfileGraphics;
                        if (profileGraphics != null)
                        {
                            ziplShape = new ZiplShape();
                            ziplShape.ShapeType = ZiplShape.ZiplShapeType.Graphics;
                            // Only the profile baseline's two endpoints are stored, under the
                            // Line2 subtype.
                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Line2;
                            ziplShape.Points = new Point[2];
                            ziplShape.Points[0].X = profileGraphics.Baseline.X1;
                            ziplShape.Points[0].Y = profileGraphics.Baseline.Y1;
                            ziplShape.Points[1].X = profileGraphics.Baseline.X2;
                            ziplShape.Points[1].Y = profileGraphics.Baseline.Y2;
                            ziplShape.PointCount = 2;
                        }
                    }

                    // Shared finishing step, reached only when some branch above built a shape. It
                    // copies the element's common appearance and metadata and then appends the
                    // shape to the current layer.
                    if (ziplShape != null)
                    {
                        // Only Hidden gives 0; Visible and Collapsed both give 2.
                        ziplShape.Flags = ((element.Visibility == System.Windows.Visibility.Hidden) ? 0 : 2);
                        ziplShape.Name = element.Name;
                        // Each brush is packed by UInt32FromBrush. A brush that is not a
                        // SolidColorBrush, including a null brush, becomes 16777215.
                        ziplShape.DrawColor = UInt32FromBrush(element.Stroke);
                        ziplShape.FillColor = UInt32FromBrush(element.Fill);
                        ziplShape.TextColor = UInt32FromBrush(element.Foreground);
                        // The font size is rounded half up, then capped at 20. Examples: 12.4
                        // becomes 12, 19.6 becomes 20, and 30 becomes 20.
                        ziplShape.FontSize = (int)Math.Min(element.FontSize + 0.5, 20.0);
                        ziplShape.FontWeight = element.FontWeight.ToOpenTypeWeight();
                        ziplShape.FontName = element.FontFamily.ToString();
                        // The stroke thickness is rounded half up to a whole number. Example: 1.5
                        // becomes 2 and 1.49 becomes 1.
                        ziplShape.DrawWidth = (int)(element.StrokeThickness + 0.5);
                        ziplShape.FillStyle = ((int)ZiplGraphicsMapper.ZiFillStyleFromFillStyle(element.FillStyle));
                        ziplShape.FontItalic = ((element.FontStyle == System.Windows.FontStyles.Italic) ? 1 : 0);
                        ziplShape.FontStrikeout = element.IsFontStrikethrough ? 1 : 0;
                        ziplShape.FontUnderline = element.IsFontUnderline ? 1 : 0;
                        ziplShape.DrawStyle = ((int)element.LineDrawStyle);
                        ziplShape.MarkerSize = ((int)element.MarkerSize);
                        // The element's relative text position is reduced to a horizontal
                        // alignment value before it is stored.
                        ziplShape.PictureAlignment = ((int)RelativePositionHelper.ToHorizontalAlignment(element.RelativeTextPosition));
                        // The two line-end styles are mapped separately, then folded into one
                        // MarkerType and one MarkerLocation below, because the output has room for
                        // a single marker type.
                        ZiplGraphicsMapper.ZiplMarkerType beginMarkerType = ZiplGraphicsMapper.ZiplMarkerTypeFromLineEndingsStyle(element.LineBeginStyle);
                        ZiplGraphicsMapper.ZiplMarkerType endMarkerType = ZiplGraphicsMapper.ZiplMarkerTypeFromLineEndingsStyle(element.LineEndStyle);
                        // When both ends are Dot, MarkerLocation is 0 with the Dot type.
                        if (beginMarkerType == ZiplGraphicsMapper.ZiplMarkerType.Dot && endMarkerType == ZiplGraphicsMapper.ZiplMarkerType.Dot)
                        {
                            ziplShape.MarkerLocation = 0;
                            ziplShape.MarkerType = ((int)beginMarkerType);
                        }
                        else if (beginMarkerType == endMarkerType)
                        {
                            ziplShape.MarkerLocation = 3;
                            ziplShape.MarkerType = ((int)beginMarkerType);
                        }
                        else if (beginMarkerType == ZiplGraphicsMapper.ZiplMarkerType.Dot)
                        {
                            ziplShape.MarkerLocation = 2;
                            ziplShape.MarkerType = ((int)endMarkerType);
                        }
                        else
                        {
                            // Every remaining case gives MarkerLocation 1 with the begin type.
                            // This covers an end that is Dot, and also two different non-Dot
                            // types, in which case the end type is not stored.
                            ziplShape.MarkerLocation = 1;
                            ziplShape.MarkerType = ((int)beginMarkerType);
                        }

                        // Feature lists are written only for elements that show their measurement
                        // and have ElementInfo. In every other case, Features and DrawFeatures
                        // keep whatever default ZiplShape gives them.
                        if (element.IsMeasurementVisible && element.Metadata.ElementInfo != null)
                        {
                            string features = string.Empty;
                            string drawFeatures = string.Empty;
                            // Builds two ", "-separated lists in SelectedFeatures order. Example:
                            // Area (display enabled), Circularity and Perimeter (display disabled)
                            // give Features "Area, Perim" and DrawFeatures "Area". Circularity is
                            // dropped because its short name is empty. A feature selected twice
                            // appears twice.
                            foreach (FeatureItem selectedFeature in element.Metadata.ElementInfo.SelectedFeatures)
                            {
                                string shortName = string.Empty;
                                // A name missing from the table makes TryGetValue set shortName to
                                // null. The IsNullOrEmpty check below treats that the same as an
                                // entry whose value is empty. A null feature name would make
                                // TryGetValue throw ArgumentNullException.
                                FeaturesDictionary.TryGetValue(selectedFeature.Name, out shortName);
                                if (!string.IsNullOrEmpty(shortName))
                                {
                                    if (string.IsNullOrEmpty(features))
                                    {
                                        features = shortName;
                                    }
                                    else
                                    {
                                        features = features + ", " + shortName;
                                    }

                                    // DrawFeatures is always a subset of Features, because it is
                                    // filled only inside the same non-empty check.
                                    if (selectedFeature.IsDisplayEnabled)
                                    {
                                        if (string.IsNullOrEmpty(drawFeatures))
                                        {
                                            drawFeatures = shortName;
                                        }
                                        else
                                        {
                                            drawFeatures = drawFeatures + ", " + shortName;
                                        }
                                    }
                                }
                            }

                            ziplShape.Features = features;
                            ziplShape.DrawFeatures = drawFeatures;
                        }

                        // Only the text element keyed "Custom" is exported. If it does not exist,
                        // Text keeps its default.
                        GraphicElementText textElement = element.TextCollection.GetTextElement("Custom");
                        if (textElement != null)
                        {
                            ziplShape.Text = textElement.GetDisplayText();
                        }

                        // -1 marks a shape that has no metadata source. The same value comes back
                        // below when both lookups fail.
                        if (string.IsNullOrEmpty(element.DataSource))
                        {
                            ziplShape.SourceTagId = -1;
                        }
                        else
                        {
                            // The key is first resolved directly. If that returns -1, the key's
                            // display-value form from MetadataPathPool is tried. If that form is
                            // empty, or also unknown, the ID stays -1. For annotation elements,
                            // this reads any DataSource rewritten in the switch above.
                            int tagId = Zenlelio.Micro.Metadata.ZviTagKeys.Instance.IdFromKey(element.DataSource);
                            if (tagId == -1)
                            {
                                string displayValueWithValue = Zenlelio.Micro.Metadata.MetadataPathPool.GetDisplayValueWithValue(element.DataSource);
                                if (!string.IsNullOrEmpty(displayValueWithValue))
                                {
                                    tagId = Zenlelio.Micro.Metadata.ZviTagKeys.Instance.IdFromKey(displayValueWithValue);
                                }
                            }

                            ziplShape.SourceTagId = tagId;
                        }

                        // The parent shape is added here, after any child polygons the
                        // multi-polygon branch added earlier.
                        ziplLayer.Shapes.Add(ziplShape);
                    }
                }

                // Every source layer produces one output layer, even when none of its elements
                // converted, so layer order and count match the input.
                ziplLayers.Add(ziplLayer);
            }
        }

        /// <summary>
        /// Inverse of UInt32FromBrush: bits 0-7 give red, 8-15 green and 16-23 blue, and bits 24-31
        /// are ignored. Color.FromRgb sets alpha to 255, so transparency never comes back. Example:
        /// 0x00332211 gives R 0x11, G 0x22, B 0x33.
        /// </summary>
        internal static Color GetColorFromUInt32(uint color)
        {
            return Color.FromRgb((byte)(color & 0xFFu), (byte)((color & 0xFF00u) >> 8), (byte)((color & 0xFF0000u) >> 16));
        }

        /// <summary>
        /// Packs a solid brush's colour into R, G and B bytes from the low end upward, dropping
        /// alpha and the brush's opacity. Example: R 0x11, G 0x22, B 0x33 gives 0x332211. A null
        /// brush or any other brush type returns 16777215, which GetColorFromUInt32 decodes as R, G
        /// and B all 255 (white).
        /// </summary>
        internal static uint UInt32FromBrush(Brush brush)
        {
            SolidColorBrush? solidColorBrush = brush as SolidColorBrush;
            uint num = 16777215u;
            if (solidColorBrush != null)
            {
                Color color = solidColorBrush.Color;
                num = (uint)(color.R | (color.G << 8) | (color.B << 16));
            }

            return num;
        }
    }
}
