/*
 * Computes per-neuron statistics of spine head length and width from a neuron trace, one set of
 * values for each connection that runs from a matching component to a Head component. When the
 * head's reference object yields a non-empty 3D region mask, the head is measured from the mask.
 * Points around the border runs of each slice are projected onto the spine axis to get the length,
 * and onto the plane across that axis, where the convex hull's Feret diameters give the maximum
 * and minimum widths. Otherwise SpineHeadStatisticsFeatureDescriptor.GetHeadStatistics measures
 * the head from the trace alone. GetBorderVoxels trims each scanline to its exposed ends,
 * GetOrthogonalVectorOnNeurite supplies an axis when the spine's start and end coincide, and the
 * aggregated values fill a SpineGeometricHeadStatisticsFeature record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider;

using calnera.objectstore.features;
using math;
using regionmask;
using trace;
using units;

/// <summary>
/// The parameterless constructor gives the total variant; RegisterVariants adds one descriptor per
/// start-component type, and that Type filters connections through MatchesComponent.
/// </summary>
public class SpineGeometricHeadStatisticsFeatureDescriptor : FeatureDescriptor<SpineGeometricHeadStatisticsFeature>
{
    public const string ID = "calnera.analysis.features.neuron.spine-geometric-head-statistics";

    public SpineGeometricHeadStatisticsFeatureDescriptor() : base(ID, "Spine Head Statistics (Geometric, Total)")
    {
        Categories = ["Advanced", "Experimental"];
    }

    /// <summary>
    /// The variant's id appends the enum name in brackets, so a Type of DcsDeckTop gives ID
    /// followed by "[DcsDeckTop]".
    /// </summary>
    public SpineGeometricHeadStatisticsFeatureDescriptor(SemanticType type) : base(GetFeatureId(ID, type), GetFeatureName(type))
    {
        Type = type;
        Categories = ["Advanced", "Experimental"];
    }

    public override string Group => "Traces";

    /// <summary>
    /// Left at its default by the parameterless constructor; when it is Unknown, MatchesComponent
    /// accepts every start type except RootPoint and Head.
    /// </summary>
    public SemanticType Type { get; }

    private static string GetFeatureId(string baseId, SemanticType type)
    {
        return $"{baseId}[{Enum.GetName(typeof(SemanticType), type)}]";
    }

    private static string GetFeatureName(SemanticType type)
    {
        if (type == SemanticType.Neurite)
            return "Spine Head Statistics (Geometric, Neurite)";

        return $"Spine Head Statistics (Geometric, {Enum.GetName(typeof(SemanticType), type)})";
    }

    public static void RegisterVariants(FeatureRegistry featureRegistry)
    {
        featureRegistry.RegisterFeature(new SpineGeometricHeadStatisticsFeatureDescriptor(SemanticType.Neurite));
        featureRegistry.RegisterFeature(new SpineGeometricHeadStatisticsFeatureDescriptor(SemanticType.DcsDeckBase));
        featureRegistry.RegisterFeature(new SpineGeometricHeadStatisticsFeatureDescriptor(SemanticType.DcsDeckTop));
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Segmentation;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
        return objectTypeID == 50;
    }

    public override SpineGeometricHeadStatisticsFeature? CreateInstance(calnera.objectstore.features.IFeatureContext context, long objectId, CancellationToken token)
    {
        // An object without a neuron trace gets no feature at all (null), while a trace with no
        // measurable heads still gets an all-NaN record.
        TraceLayout? trace = TraceLayoutFeatureLoader.LoadTrace(context, objectId, TraceType.Neuron);
        if (trace == null)
        {
            return null;
        }

        // Each measured head adds one value to all three aggregators in both branches below, so
        // their counts always stay equal.
        utils.DoubleAggregator lengthAggregator = new();
        utils.DoubleAggregator minWidthAggregator = new();
        utils.DoubleAggregator maxWidthAggregator = new();

        // Node positions are scaled element-wise by this pixel size, so all distances and
        // projections below are in physical units.
        var pixelSize = context.GetPixelSize(trace.TraceObject);

        AugmentedTrace augmentedTrace = AugmentedTrace.AugmentTrace(trace.Trace);

        foreach (var traceComponentConnection in trace.Trace.ComponentConnections)
        {
            // Cancellation discards everything gathered so far and returns null rather than
            // partial statistics.
            if (token.IsCancellationRequested)
            {
                return null;
            }

            if (MatchesComponent(traceComponentConnection.StartComponent) && traceComponentConnection.EndComponent.Type == SemanticType.Head)
            {
                // Starts empty, so a head with no reference object (id 0), or one whose object
                // cannot be loaded, falls through to the trace-only measurement.
                RegionMask3D regionMask3D = new RegionMask3D();
                if (traceComponentConnection.EndComponent.ReferenceObjectId != 0)
                {
                    var referenceObject = context.GetObject(traceComponentConnection.EndComponent.ReferenceObjectId);

                    if (referenceObject != null)
                    {
                        referenceObject.Geometries = context.GetCommands().GetGeometry(traceComponentConnection.EndComponent.ReferenceObjectId).ToArray();
                        regionMask3D = referenceObject.GetRegionMask();
                    }
                }

                if (regionMask3D.IsEmpty)
                {
                    // Trace-only fallback: the width is doubled, as SpineHeadStatisticsFeature
                    // does for its output, and the same value counts as both the max and the min
                    // width.
                    SpineHeadStatisticsFeatureDescriptor.GetHeadStatistics(augmentedTrace, traceComponentConnection.EndNode, pixelSize, out var width, out var length, token);
                    // GetHeadStatistics can return early on cancellation with partial outputs, so
                    // the token is checked again before those values reach the aggregators.
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }
                    maxWidthAggregator.Aggregate(2.0 * width);
                    minWidthAggregator.Aggregate(2.0 * width);
                    lengthAggregator.Aggregate(length);
                }
                else
                {
                    // Both ends of the connection in physical units; endPoint becomes the origin
                    // for every projection of the mask below.
                    var startPoint = Point3D.MultiplyElementWise(traceComponentConnection.StartNode.Position, pixelSize.X, pixelSize.Y, pixelSize.Z);
                    var endPoint = Point3D.MultiplyElementWise(traceComponentConnection.EndNode.Position, pixelSize.X, pixelSize.Y, pixelSize.Z);

                    var distanceVector = endPoint - startPoint;
                    Vector3D distanceUnitVector;

                    // When start and end coincide there is no direction, so an axis perpendicular
                    // to the neurite at the start node is used instead.
                    if (distanceVector.IsZero)
                    {
                        distanceUnitVector = GetOrthogonalVectorOnNeurite(augmentedTrace, traceComponentConnection.StartNode, pixelSize);
                    }
                    else
                    {
                        distanceUnitVector = distanceVector.UnitVector;
                    }

                    Vector3D secondVector;

                    // A helper vector nearly parallel to the axis would give a near-zero cross
                    // product, so Forward replaces Up once the absolute cosine with Up reaches 0.8.
                    if (Math.Abs(Vector3D.ScalarProduct(distanceUnitVector, Vector3D.Up)) < 0.8)
                    {
                        secondVector = Vector3D.CrossProduct(distanceUnitVector, Vector3D.Up);
                    }
                    else
                    {
                        secondVector = Vector3D.CrossProduct(distanceUnitVector, Vector3D.Forward);
                    }

                    Vector3D secondUnitVector = secondVector.UnitVector;

                    // secondUnitVector and thirdVector span the plane across the axis; thirdVector
                    // is the cross product of two orthogonal unit vectors and so already has unit
                    // length.
                    Vector3D thirdVector = Vector3D.CrossProduct(distanceUnitVector, secondUnitVector);


                    // Despite the names, maxHeadLength tracks the smallest and maxHeadWidth the
                    // largest projection onto the axis; maxHeadWidth stays at negative infinity
                    // only if no point is sampled.
                    var maxHeadLength = Double.PositiveInfinity;
                    var maxHeadWidth = Double.NegativeInfinity;
                    var points = new List<Point2D>();

                    // A rolling window over z: the previous, current and next slice masks shift
                    // one step per iteration, so each slice is fetched once; the first slice has
                    // an empty predecessor.
                    RegionMask previousRegionMask = RegionMask.Empty;
                    RegionMask currentRegionMask = regionMask3D.GetRegionMask(regionMask3D.Z1);

                    for (int z = regionMask3D.Z1; z <= regionMask3D.Z2; z++)
                    {
                        RegionMask nextRegionMask = regionMask3D.GetRegionMask(z + 1);

                        // The same rolling window over y, reset for each slice; the rows above and
                        // below in this slice and the same row in the slices before and after
                        // decide which parts of the current row are border.
                        Scanline previousScanline = Scanline.Empty;
                        Scanline currentScanline = currentRegionMask.GetScanLineAt(currentRegionMask.Bounds.Y1);

                        for (int y = currentRegionMask.Bounds.Y1; y <= currentRegionMask.Bounds.Y2; y++)
                        {
                            Scanline nextScanline = currentRegionMask.GetScanLineAt(y + 1);
                            Scanline previousScanlineXY = previousRegionMask.GetScanLineAt(y);
                            Scanline nextScanlineXY = nextRegionMask.GetScanLineAt(y);
                            foreach (var borderVoxel in GetBorderVoxels(currentScanline, previousScanline, previousScanlineXY, nextScanlineXY, nextScanline))
                            {
                                // x runs from X1-1 to X2 and the sample sits at x+0.5, so a run
                                // 4..6 is sampled at 3.5, 4.5, 5.5 and 6.5, the half-voxel edges
                                // on both sides of each voxel.
                                for (int x = borderVoxel.X1 - 1; x <= borderVoxel.X2; x++)
                                {
                                    var midPoint = new Point3D((x + 0.5) * pixelSize.X, y * pixelSize.Y, z * pixelSize.Z);

                                    var diffPoint = midPoint - endPoint;

                                    // use half of the pixelsize for more accurate results
                                    for (double pixelSizeY = -0.5; pixelSizeY <= 0.5; pixelSizeY += 1.0)
                                    {
                                        // Both loops take only -0.5 and +0.5, so each x sample
                                        // yields four points at the y and z half-voxel offsets.
                                        for (double pixelSizeZ = -0.5; pixelSizeZ <= 0.5; pixelSizeZ += 1.0)
                                        {
                                            var voxelPoint = diffPoint + new Vector3D(0, pixelSizeY * pixelSize.Y, pixelSizeZ * pixelSize.Z);

                                            // The two coordinates in the cross-axis plane feed the
                                            // 2D hull for the widths; the projection onto the axis
                                            // feeds the length.
                                            var scalarProduct1 = Vector3D.ScalarProduct(voxelPoint, secondUnitVector);
                                            var scalarProduct2 = Vector3D.ScalarProduct(voxelPoint, thirdVector);

                                            var scalarProduct = Vector3D.ScalarProduct(voxelPoint, distanceUnitVector);
                                            maxHeadLength = Math.Min(scalarProduct, maxHeadLength);
                                            maxHeadWidth = Math.Max(scalarProduct, maxHeadWidth);

                                            points.Add(new Point2D(scalarProduct1, scalarProduct2));
                                        }
                                    }
                                }
                            }

                            previousScanline = currentScanline;
                            currentScanline = nextScanline;
                        }

                        previousRegionMask = currentRegionMask;
                        currentRegionMask = nextRegionMask;
                    }

                    // The hull's maximum Feret length becomes the max width and the minimum
                    // Feret's perpendicular length the min width; the third output is discarded.
                    FeretProjectionZFeatureDescriptor.CalculateFerets(ConvexHull2D.FromPoints(points.ToArray()), out var maxFeret, out var minFeret, out var _);

                    // A head whose mask produced no sample point adds nothing to any aggregator,
                    // which keeps the three counts equal.
                    if (double.IsInfinity(maxHeadWidth) == false)
                    {
                        // Example: axis projections spanning -0.2 to 0.9 give a head length of
                        // 1.1.
                        lengthAggregator.Aggregate(maxHeadWidth - maxHeadLength);
                        maxWidthAggregator.Aggregate(maxFeret.Length);
                        minWidthAggregator.Aggregate(minFeret.LengthPerpendicular);
                    }
                }
            }
        }

        // && stops at the first Finish that fails; because all three counts match, they succeed or
        // fail together, and failure yields NaN in every field rather than null.
        if (lengthAggregator.Finish() && maxWidthAggregator.Finish() && minWidthAggregator.Finish())
        {
            return new SpineGeometricHeadStatisticsFeature()
            {
                LengthAvg = Length.Micrometers(lengthAggregator.Avg).Value,
                LengthMax = Length.Micrometers(lengthAggregator.Max).Value,
                LengthMin = Length.Micrometers(lengthAggregator.Min).Value,
                LengthSD = Length.Micrometers(lengthAggregator.SD).Value,

                MaxWidthAvg = Length.Micrometers(maxWidthAggregator.Avg).Value,
                MaxWidthMax = Length.Micrometers(maxWidthAggregator.Max).Value,
                MaxWidthMin = Length.Micrometers(maxWidthAggregator.Min).Value,
                MaxWidthSD = Length.Micrometers(maxWidthAggregator.SD).Value,

                MinWidthAvg = Length.Micrometers(minWidthAggregator.Avg).Value,
                MinWidthMax = Length.Micrometers(minWidthAggregator.Max).Value,
                MinWidthMin = Length.Micrometers(minWidthAggregator.Min).Value,
                MinWidthSD = Length.Micrometers(minWidthAggregator.SD).Value,
            };
        }
        else
        {
            return new SpineGeometricHeadStatisticsFeature()
            {
                LengthAvg = Double.NaN,
                LengthMax = Double.NaN,
                LengthMin = Double.NaN,
                LengthSD = Double.NaN,

                MaxWidthAvg = Double.NaN,
                MaxWidthMax = Double.NaN,
                MaxWidthMin = Double.NaN,
                MaxWidthSD = Double.NaN,

                MinWidthAvg = Double.NaN,
                MinWidthMax = Double.NaN,
                MinWidthMin = Double.NaN,
                MinWidthSD = Double.NaN,
            };
        }
    }

    /// <summary>
    /// Finds the neurite direction at node: from the last incoming edge's start to node, else from
    /// node to the last outgoing edge's end, since each loop keeps only its final edge. With no
    /// direction it returns Up; otherwise it returns the unit cross product with Forward, or with
    /// Right once the absolute cosine with Forward reaches 0.8, a vector perpendicular to the
    /// neurite.
    /// </summary>
    Vector3D GetOrthogonalVectorOnNeurite(AugmentedTrace augmentedTrace, TraceNode node, PixelSize pixelSize)
    {
        Point3D startNodePoint = Point3D.MultiplyElementWise(node.Position, pixelSize.X, pixelSize.Y, pixelSize.Z);

        var result = Vector3D.Zero;

        foreach (var incomingEdge in augmentedTrace.GetIncomingEdges(node))
        {
            Point3D sourcePoint = Point3D.MultiplyElementWise(incomingEdge.StartNode.Position, pixelSize.X, pixelSize.Y, pixelSize.Z);
            result = startNodePoint - sourcePoint;
        }

        if (result.IsZero)
        {
            foreach (var outgoingEdge in augmentedTrace.GetOutgoingEdges(node))
            {
                Point3D targetPoint = Point3D.MultiplyElementWise(outgoingEdge.EndNode.Position, pixelSize.X, pixelSize.Y, pixelSize.Z);
                result = targetPoint - startNodePoint;
            }
        }

        if (result.IsZero)
        {
            return Vector3D.Up;
        }

        result = result.UnitVector;

        var vectorScalarProduct = Vector3D.ScalarProduct(result, Vector3D.Forward);
        // Forward is swapped for Right once the absolute cosine with it reaches 0.8, to
        // avoid a degenerate cross product.
        if (Math.Abs(vectorScalarProduct) < 0.8)
        {
            return Vector3D.CrossProduct(result, Vector3D.Forward).UnitVector;
        }
        else
        {
            return Vector3D.CrossProduct(result, Vector3D.Right).UnitVector;
        }
    }

    /// <summary>
    /// Treats each scanline as the single run X1..X2. The span shared by all non-empty neighbours
    /// runs from the largest of their X1 values to the smallest of their X2 values. The parts of
    /// the run outside it are returned: run 2..10 with neighbours 0..9 and 3..12 gives thresh 3 and
    /// rightBorder 9, yielding 2..3 and 9..10. Empty neighbours are ignored, and with no non-empty
    /// neighbour, or no overlap with the shared span, the whole run is returned.
    /// </summary>
    IEnumerable<ScanlineItem> GetBorderVoxels(Scanline scanline, params Scanline[] adjacentScanlines)
    {
        int thresh = Int32.MinValue;
        int rightBorder = Int32.MaxValue;

        foreach (var adjacentScanline in adjacentScanlines)
        {
            if (adjacentScanline.IsEmpty() == false)
            {
                thresh = Math.Max(thresh, adjacentScanline.X1);
                rightBorder = Math.Min(rightBorder, adjacentScanline.X2);
            }
        }

        if (thresh == Int32.MinValue || rightBorder < scanline.X1 || scanline.X2 < thresh)
        {
            yield return new ScanlineItem() { X1 = scanline.X1, X2 = scanline.X2 };
        }
        else
        {
            yield return new ScanlineItem() { X1 = scanline.X1, X2 = Math.Max(scanline.X1, thresh) };
            yield return new ScanlineItem() { X1 = Math.Min(scanline.X2, rightBorder), X2 = scanline.X2 };
        }
    }

    /// <summary>
    /// RootPoint and Head never start a counted connection; otherwise Unknown matches any type and
    /// any other Type needs an exact match.
    /// </summary>
    bool MatchesComponent(TraceComponent component)
    {
        if (component.Type == SemanticType.RootPoint || component.Type == SemanticType.Head)
        {
            return false;
        }

        if (Type == SemanticType.Unknown)
        {
            return true;
        }

        return component.Type == Type;
    }
}

[GenerateIndexAccessor]
public partial record SpineGeometricHeadStatisticsFeature : IFeature
{
    /// <summary>
    /// The attribute's second argument numbers the members 0 to 11 in this order: length, then max
    /// width, then min width statistics, all NaN when the aggregators fail to finish.
    /// </summary>
    [LengthFeatureMember("Head Length (Min)", 0)]
    public double LengthMin { get; init; }

    [LengthFeatureMember("Head Length (Max)", 1)]
    public double LengthMax { get; init; }

    [LengthFeatureMember("Head Length (Mean)", 2)]
    public double LengthAvg { get; init; }

    [LengthFeatureMember("Head Length (SD)", 3)]
    public double LengthSD { get; init; }

    [LengthFeatureMember("Max. Head Width (Min)", 4)]
    public double MaxWidthMin { get; init; }

    [LengthFeatureMember("Max. Head Width (Max)", 5)]
    public double MaxWidthMax { get; init; }

    [LengthFeatureMember("Max. Head Width (Mean)", 6)]
    public double MaxWidthAvg { get; init; }

    [LengthFeatureMember("Max. Head Width (SD)", 7)]
    public double MaxWidthSD { get; init; }

    [LengthFeatureMember("Min. Head Width (Min)", 8)]
    public double MinWidthMin { get; init; }

    [LengthFeatureMember("Min. Head Width (Max)", 9)]
    public double MinWidthMax { get; init; }

    [LengthFeatureMember("Min. Head Width (Mean)", 10)]
    public double MinWidthAvg { get; init; }

    [LengthFeatureMember("Min. Head Width (SD)", 11)]
    public double MinWidthSD { get; init; }
}
