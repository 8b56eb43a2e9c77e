/*
 * Computes a 2D oriented bounding box by first turning an object's shape into a convex hull in
 * physical units, then passing that hull to FeretProjectionZFeatureDescriptor.CalculateFerets and
 * packing its oriented bounds into micrometer lengths and an angle. Segment, trace and 3D line
 * objects each build their hull in their own way, and any other object falls back to its
 * axis-aligned bounds.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using calnera.units;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using calnera.ImageAbstraction;
using Point2D = calnera.objectstore.math.Point2D;

namespace calnera.objectstore.featureprovider
{

	public partial class Oriented2DBoundingBoxFeatureDescriptor : FeatureDescriptor<Oriented2DBoundingBoxFeature>
	{
		public const string ID = "calnera.analysis.features.oriented-bounding-box-2d";

		public Oriented2DBoundingBoxFeatureDescriptor() : base(ID, "2D Oriented Bounds")
		{
		}

		public override Oriented2DBoundingBoxFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
		{
            Oriented2DBoundingBoxFeature result;
			var obj = context.GetObject(objectId);
			if (obj == null)
				return null;
            IImage5D? doc = context.GetDocumentScope(obj);
            // Without a document scope the default pixel size is used, so coordinates are scaled
            // by it rather than by the document's calibration.
            PixelSize pixelSize = doc?.PixelSize ?? PixelSize.Default;
			// These offsets stay zero except in the segment case, which sets them to half a pixel.
			double minX = 0, minY = 0;
			ConvexHull2D? ch = null;
			switch (obj)
			{
				case SegmentObject:
				{
					// The mask is projected along Z onto one plane first, and the pixel sizes are
					// passed in so the hull coordinates come out physical.
					ch = RegionMaskToConvexHullBuilder.GetConvexHull(RegionMaskOperations3D.ZProjection(obj.GetRegionMask()), true, new double[] { pixelSize.X, pixelSize.Y });
					
					// For the description hack later
					minX = .5 * pixelSize.X;
					minY = .5 * pixelSize.Y;
					break;
				}
				case TraceObject to:
				{
					// A layout already on the object is used first; otherwise it is fetched and
					// stored back on the object so later calls skip the fetch. If no layout
					// exists, no feature is produced.
					var layout = to.Layout ?? context.GetCommands().GetTraceLayout(objectId);
					if (layout == null)
						return null;
					to.Layout = layout;
					
					var aspectRatio = pixelSize.X / pixelSize.Y;
					var points = new List<Point2D>();

					// Gathers every component's node positions and edge supporting points, plus
					// the supporting points of the connections between components; each point
					// carries a radius.
					foreach (var point in to.Layout.Trace.Components.SelectMany(comp => comp.Nodes.Select(node => node.Position).Concat(comp.Edges.SelectMany(edge => edge.SupportingPoints))).Concat(to.Layout.Trace.ComponentConnections.SelectMany(edge => ((TraceEdge)edge).SupportingPoints)))
					{
						int n = 8;
						for (int i = 0; i < n; i++)
						{
							// Each trace point becomes eight samples 45 degrees apart on a circle
							// of its radius; i = 0 gives a = 0, an offset of (0, aspectRatio *
							// Radius) before scaling. Scaling the Y offset by aspectRatio and then
							// by pixelSize.Y gives pixelSize.X * Radius * cos(a), so the circle is
							// round in physical units.
							double a = 2 * Math.PI * i / n;
							points.Add(new Point2D(pixelSize.X * (point.X + point.Radius * Math.Sin(a)), pixelSize.Y * (point.Y + aspectRatio * point.Radius * Math.Cos(a))));
						}
					}
					
					ch = ConvexHull2D.FromPoints(points.ToArray());
					break;
				}
				case Line3DObject:
				{
					// Only the first Line3DGeometry is used, and its Z coordinates are dropped.
					var line = obj.Geometries.OfType<Line3DGeometry>().FirstOrDefault();
					if (line == null)
						return null;
					ch = ConvexHull2D.FromPoints(line.Line.Select(p => new Point2D(p.X * pixelSize.X, p.Y * pixelSize.Y)).ToArray());
					break;
				}
				default:
				{
					var bounds = obj.Bounds;
					// Adding 1 to X2 and Y2 makes the rectangle cover the far pixel fully: X1 = 2
					// and X2 = 4 with pixel size 1 span 2 to 5.
					ch = ConvexHull2D.FromPoints(new[]
					{
						new Point2D(pixelSize.X * bounds.X1, pixelSize.Y * bounds.Y1),
						new Point2D(pixelSize.X * (bounds.X2 + 1), pixelSize.Y * bounds.Y1),
						new Point2D(pixelSize.X * (bounds.X2 + 1), pixelSize.Y * (bounds.Y2 + 1)),
						new Point2D(pixelSize.X * bounds.X1, pixelSize.Y * (bounds.Y2 + 1)),
					});
					break;
				}
			}

			// Only the oriented bounds are used; the first out value is discarded.
			FeretProjectionZFeatureDescriptor.CalculateFerets(ch, out var _, out var orientedBounds);

			result = new Oriented2DBoundingBoxFeature()
			{
				LongSide = Length.Micrometers(orientedBounds.Length).Value,
				ShortSide = Length.Micrometers(orientedBounds.LengthPerpendicular).Value,
				Angle = Angle.RadiansHalfAngle(-orientedBounds.Angle).Value,
				LengthX = Length.Micrometers(orientedBounds.CenterX + minX).Value,
				LengthY = Length.Micrometers(orientedBounds.CenterY + minY).Value,
			};

			return result;
		}

		public override ObjectParts GetRequiredParts()
		{
			return Oriented2DBoundingBoxFeatureDescriptor.ParameterDependantDataParts | Oriented2DBoundingBoxFeatureDescriptor.ParameterIndependantDataParts;
		}
	}
}
