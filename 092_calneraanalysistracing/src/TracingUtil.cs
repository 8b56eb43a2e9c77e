/*
 * Helper routines for tracing. They build a sigma series from object diameters, load an image
 * region into an ipl image plane by plane, and compute a histogram threshold. Others recolor a
 * storage trace and run cleanup passes on an ipl trace model. Those passes straighten a two-leaf V
 * shape into one chain, drop paths shorter than a minimum (optionally copying them into a separate
 * model), and remove paths that IsSpinePath accepts.
 */
using System;
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.ImageAbstraction;
using System.Linq;
// using calnera.browser.fs; // a namespace this code base lacks; nothing of it is used
using System.IO;
using System.Text.RegularExpressions;
using calnera.objectstore;
using System.Threading;
// using calnera.objectstore.objectStorage; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.segmentation;
using calnera.objectstore.trace;
using Microsoft.Extensions.Logging;
using calnera.browser.preferences;
using Newtonsoft.Json.Linq;
using System.Numerics;
// using LocationService = calnera.Browser.LocationService; // the location service is the host's Browser.LocationService (a property)

namespace calnera.analysis.tracing;

public static class TracingUtil
{
    /// <summary>
    /// Helper function to calculate chain of sigmas.
    /// </summary>
    /// <param name="minDiameter">smallest diameter of objects</param>
    /// <param name="maxDiameter">largest diameter of objects</param>
    /// <param name="pixelSize">Pixel size of image data (unit dependent)</param>
    /// <returns>Array of floats with continous sigmas</returns>
    public static double[] CalculateSigmas(double minDiameter, double maxDiameter, ipl.PixelSize pixelSize)
    {
        // The count grows by one for each full 5 units of maxDiameter beyond 15, then is clamped
        // to 4..32. maxDiameter 40 gives 5 + 5 = 10, maxDiameter 10 gives 5, and maxDiameter 200
        // gives 42, clamped to 32.
        var sampleCount = 5 + Math.Max(0, (int)((maxDiameter - 15) / 5.0));
        sampleCount = Math.Min(32, Math.Max(4, sampleCount));
        return CalculateSigmas(minDiameter, maxDiameter, pixelSize, sampleCount);
    }

    /// <summary>
    /// Helper function to calculate chain of sigmas.
    /// </summary>
    /// <param name="minDiameter">smallest diameter of objects</param>
    /// <param name="maxDiameter">largest diameter of objects</param>
    /// <param name="pixelSize">Pixel size of image data (unit dependent)</param>
    /// <param name="sampleCount">Sample count for sigmas between minDiameter and maxDiameter </param>
    /// <returns>Array of floats with continous sigmas</returns>
    public static double[] CalculateSigmas(double minDiameter, double maxDiameter, calnera.ipl.PixelSize pixelSize, int sampleCount)
    {
        // Diameters follow a quadratic ramp that ends exactly at maxDiameter, and each is divided
        // by 3. Example: min 2, max 10, count 4 gives params 0.25, 0.5, 0.75, 1 and diameters 2.5,
        // 4, 6.5, 10, so sigmas are about 0.83, 1.33, 2.17, 3.33. A count of 0 yields an empty
        // array.
        var sigmas = new double[sampleCount];
        for (var i = 1; i <= sampleCount; i++)
        {
            var param = i / (float)sampleCount;
            var radius = minDiameter + Math.Pow(param, 2) * (maxDiameter - minDiameter);
            sigmas[i - 1] = radius / 3.0;
        }
        return sigmas;
    }

    /// <summary>
    /// Helper function to return default classification model path.
    /// </summary>
    public static String GetDeepD3ModelPath()
    {
        // Resolves to samples/spineFinder/DeepD3.onnx under the host's startup path.
        return Path.Combine(Path.Combine(Browser.LocationService.StartupPath, "samples", "spineFinder"), "DeepD3.onnx");
    }

    public static String ApplyTextWrapping(String text)
    {
        // Each inserted newline follows the first whitespace character that has 75 non-newline
        // characters before it since the previous match. The whitespace is kept, and existing
        // newlines restart the count because '.' does not match them.
        var builder = new Regex("(.{75}\\s)");
        return builder.Replace(text, "$1\n");
    }

    /// <summary>
    /// Loads the image data region.
    /// </summary>
    /// <param name="inputStorage">Voxelstorage instance</param>
    /// <param name="region">Imageregion</param>
    /// <param name="channel">Channel and optionally its component</param>
    /// <param name="timepoint">Time point to read</param>
    /// <param name="iplImage">Output ipl image</param>
    internal static void LoadImagedata(VoxelStorage inputStorage, ImageRegion region, ChannelIdentifierWithComponent channel, int timepoint, ipl.Image iplImage)
    {
        // Reads one z-plane at a time, from storage plane region.Front + z, into a native buffer
        // of the storage pixel type. Each plane is written to plane z of iplImage at its origin,
        // so iplImage needs at least the region's width, height and depth.
        var readRegion = new System.Drawing.Rectangle(region.Left, region.Top, region.Width, region.Height);
        using var buffer = ImageBuffer.CreateNative(inputStorage.Extent.PixelType, readRegion.Width, readRegion.Height, 1, 1);
        buffer.Allocate();
        var pixelCount = region.Width * region.Height;
        // For compound pixel types, only the requested component is copied into a second buffer of
        // the component type, and that buffer is written instead.
        if (inputStorage.Extent.PixelType.Info() is ICompoundPixelTypeInformation compInfo)
        {
            using var componentBuffer = ImageBuffer.CreateNative(compInfo.ComponentType, readRegion.Width, readRegion.Height, 1, 1);
            componentBuffer.Allocate();

            for (int z = 0; z < region.Depth; z++)
            {
                inputStorage.ReadChannel(buffer.DataPtr, buffer.BufferSize, readRegion, timepoint, region.Front + z,
                        channel.Channel);
                compInfo.ExtractComponent(buffer.DataPtr, componentBuffer.DataPtr, channel.Component, pixelCount);
                iplImage.WriteRaw(0, 0, 0, z, readRegion.Width, readRegion.Height, 1, componentBuffer.DataPtr);
            }
        }
        else
        {
            for (int z = 0; z < region.Depth; z++)
            {
                inputStorage.ReadChannel(buffer.DataPtr, buffer.BufferSize, readRegion, timepoint, region.Front + z,
                        channel.Channel);
                iplImage.WriteRaw(0, 0, 0, z, readRegion.Width, readRegion.Height, 1, buffer.DataPtr);
            }
        }
    }

    internal static OperationResult CalculateThreshold(VoxelStorage storage, ChannelIdentifier channel, int timepoint,
                processing.data.HistogramThresholdType thresholdType, out double threshold, IProgressMonitor monitor)
    {
        // threshold stays 0 whenever the method returns early on cancel or error. Only the first
        // histogram of the result is used.
        monitor.BeginTask(2);
        threshold = 0;
        var histogram = ImageEvaluatorUtil.CalculateHistogram(
                           new EvaluationRequest(storage, channel, timepoint, false), new SubProgressMonitor(monitor))?.FirstOrDefault();

        if (monitor.IsCanceled) return OperationResult.Canceled();

        // Covers both a null result and an empty one, through the null-conditional call and
        // FirstOrDefault.
        if (histogram == null)
        {
            return OperationResult.Error("Could not prepare.");
        }
        threshold = processing.data.HistogramThresholder.Compute(thresholdType, histogram, monitor);
        monitor.Done();

        return OperationResult.Ok();
    }

    /// <summary>
    /// Sets the same color on every node and edge of each component, on every component connection,
    /// and on the trace itself.
    /// </summary>
    internal static void UpdateTraceColor(objectstore.Trace trace, int color)
    {
        foreach (var comp in trace.Components)
        {
            foreach (var node in comp.Nodes)
            {
                node.Color = color;
            }
            foreach (var edge in comp.Edges)
            {
                edge.Color = color;
            }
        }

        foreach (var compCon in trace.ComponentConnections)
        {
            compCon.Color = color;
        }

        trace.Color = color;
    }

    /// <summary>
    /// Rewires a V-shaped model into a single chain running from the larger-radius leaf through the
    /// root to the other leaf. A V-shaped model has one parentless root of valence 2, exactly two
    /// leaves and no other node with valence above 1. A second such root, a third leaf or another
    /// branching node ends the scan early with no change.
    /// </summary>
    internal static void RearrangeIfLinear(this ipl.TraceModel model, double maximumAverageSizeFactor = 2.0)
    {
        ipl.TraceModel.Node root = null;
        ipl.TraceModel.Node radialMaxLeaf = null;
        ipl.TraceModel.Node radialMinLeaf = null;

        int leafCnt = 0;
        var avgRadius = 0.0;

        foreach (var node in model.Nodes)
        {
            if ((node.Parent == null) && (node.Valence == 2))
            {
                if (root != null)
                {
                    return;
                }
                root = node;
            }
            else if (node.Valence == 0)
            {
                ++leafCnt;
                if (leafCnt > 2)
                {
                    return;
                }
                // Keeps the two leaves ordered by radius: a larger new leaf pushes the previous
                // maximum down to minimum; otherwise the new leaf becomes the minimum. With equal
                // radii, the second leaf becomes the minimum.
                if ((radialMaxLeaf == null) || (radialMaxLeaf.Radius < node.Radius))
                {
                    radialMinLeaf = radialMaxLeaf;
                    radialMaxLeaf = node;
                }
                else
                {
                    radialMinLeaf = node;
                }
            }
            else if (node.Valence > 1)
            {
                return;
            }
            avgRadius += node.Radius;
        }

        avgRadius /= model.NodeCount;

        // Also leaves the model unchanged when the root is a Terminal, or when its radius exceeds
        // maximumAverageSizeFactor times the mean. With the default factor 2.0, a root of radius 5
        // against a mean of 2 is skipped.
        if ((leafCnt != 2) || (root == null) || (radialMaxLeaf == null) || (radialMinLeaf == null) ||
            (root.Radius > avgRadius * maximumAverageSizeFactor) || (root.Type == ipl.NodeType.Terminal) ||
            (radialMinLeaf == radialMaxLeaf))
        {
            return;
        }

        // find leaf to leaf path in tree
        var path = new List<ipl.TraceModel.Node>();
        // Builds the chain leaf to leaf. For max leaf A, B, root R, C, min leaf D, the first walk
        // adds A, B and then R is added. The second walk adds D, C, and reversing that tail gives
        // A, B, R, C, D. Comparing the count with NodeCount checks that these two chains cover
        // every node.
        var node2 = radialMaxLeaf;
        while (node2.Parent != null)
        {
            path.Add(node2);
            node2 = node2.Parent;
        }
        path.Add(root);
        var pos = path.Count;
        node2 = radialMinLeaf;
        while (node2.Parent != null)
        {
            path.Add(node2);
            node2 = node2.Parent;
        }
        path.Reverse(pos, path.Count - pos);

        if (path.Count != model.NodeCount)
        {
            AnalysisCore.LoggerFactory.CreateLogger(typeof(TracingUtil)).LogDebug("Trace meets V-condition but node iteration failed.");
            return;
        }

        // remove old edges and rearrange path
        foreach (var edge in model.Edges.ToArray())
        {
            model.RemoveEdge(edge);
        }

        // Edges are added in path order, from path[i] to path[i+1]. Node types are then recomputed
        // from the new valences.
        for (var i = 0; i < path.Count - 1; ++i)
        {
            model.AddEdge(path[i], path[i + 1]);
        }
        model.AssignNodeTypesByValence();
    }

    /// <summary>
    /// Collects every node of each path shorter than minLength, from its leaf up to and including
    /// the path root. Lengths come from GetPathesByMaximumLength with the given pixel size, and a
    /// null pixel size means unit scaling. All nodes are removed in one batch after the loop, and
    /// node types are then recomputed.
    /// </summary>
    internal static void FilterByLength(this ipl.TraceModel model, ipl.PixelSize pixelSize, double minLength, CancellationToken cancellationToken)
    {
        if (pixelSize == null) pixelSize = new ipl.PixelSize(1, 1, 1);

        var toRemove = new List<ipl.TraceModel.Node>();

        var pathes = model.GetPathesByMaximumLength(pixelSize, true, false, cancellationToken: cancellationToken);

        foreach (var path in pathes)
        {
            // A cancellation here leaves the model untouched, since nothing is removed until after
            // the loop.
            cancellationToken.ThrowIfCancellationRequested();

            if (path.Length < minLength)
            {
                var node = path.Leaf;
                var rootParent = path.Root.Parent;
                while (node != rootParent)
                {
                    toRemove.Add(node);
                    node = node.Parent;
                }
            }
        }

        model.RemoveNodes(toRemove);
        model.AssignNodeTypesByValence();
    }

    /// <summary>
    /// Works like the other overload, but also copies each removed path into filteredModel.
    /// filteredModel is set to null when nothing was removed.
    /// </summary>
    internal static void FilterByLength(this ipl.TraceModel model, out ipl.TraceModel filteredModel, ipl.PixelSize pixelSize, double minLength, CancellationToken cancellationToken)
    {
        if (pixelSize == null) pixelSize = new ipl.PixelSize(1, 1, 1);
        filteredModel = new ipl.TraceModel();

        var toRemove = new List<ipl.TraceModel.Node>();

        var pathes = model.GetPathesByMaximumLength(pixelSize, true, false, cancellationToken: cancellationToken);

        foreach (var path in pathes)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (path.Length < minLength)
            {
                var node = path.Leaf;
                var rootParent = path.Root.Parent;
                ipl.TraceModel.Node toRemoveParent = null;
                while (node != rootParent)
                {
                    var toRemoveNode = filteredModel.AddNode(node.Position, node.Radius, node.Type);
                    // Each copied path starts at its leaf, so each edge runs from the copy nearer
                    // the leaf to the next copy toward the root. toRemoveParent is reset for every
                    // path, so chains from different paths stay unlinked.
                    if (toRemoveParent != null)
                    {
                        filteredModel.AddEdge(toRemoveParent, toRemoveNode);
                    }
                    toRemoveParent = toRemoveNode;

                    toRemove.Add(node);
                    node = node.Parent;
                }
            }
        }

        model.RemoveNodes(toRemove);
        model.AssignNodeTypesByValence();
        if (toRemove.Count == 0) filteredModel = null;
        else filteredModel.AssignNodeTypesByValence();
    }

    /// <summary>
    /// Paths are computed once, up front. Nodes of each accepted path, from leaf up to the path
    /// root, are then deleted immediately, so a cancellation keeps the removals already made.
    /// </summary>
    internal static void RemoveSpines(this ipl.TraceModel model, ipl.PixelSize pixelSize, double maxLength, double maxCosAngle, CancellationToken cancellationToken)
    {
        if (pixelSize == null) pixelSize = new ipl.PixelSize(1, 1, 1);

        var pathes = model.GetPathesByMaximumLength(pixelSize, true, false, cancellationToken: cancellationToken);

        foreach (var path in pathes)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (IsSpinePath(path, maxLength, maxCosAngle, pixelSize))
            {
                var node = path.Leaf;
                var prev = path.Root.Parent;
                while (node != prev)
                {
                    // The parent is read before the node is removed, because the walk continues
                    // from it.
                    var current = node;
                    node = node.Parent;
                    model.RemoveNode(current);
                }
            }
        }
    }

    /// <summary>
    /// Accepts a path only if no node on it has valence above 1 and the path root has both a parent
    /// and a grandparent. The surface gap to the dendrite line must not exceed maxLength, and the
    /// absolute angle cosine must not exceed maxCosAngle.
    /// </summary>
    private static bool IsSpinePath(ipl.TraceModel.Path path, double maxLength, double maxCosAngle, ipl.PixelSize pixelSize)
    {
        foreach (var node in path.EnumerateNodes())
        {
            if (node.Valence > 1)
            {
                return false;
            }
        }

        // spine must have at least length of 3
        if ((path.Root.Parent == null) || (path.Root.Parent.Parent == null))
        {
            return false;
        }

        // maximum path length
        var spineNode = path.Leaf;
        var dendriteNode = path.Root.Parent;
        var trunkNode = path.Root.Parent.Parent;

        ipl.Vector3 spinePoint = new ipl.Vector3(spineNode.Position.X * pixelSize.X, spineNode.Position.Y * pixelSize.Y, spineNode.Position.Z * pixelSize.Z);
        ipl.Vector3 dendritePoint = new ipl.Vector3(dendriteNode.Position.X * pixelSize.X, dendriteNode.Position.Y * pixelSize.Y, dendriteNode.Position.Z * pixelSize.Z);

        // Positions are scaled per axis, while radii are scaled by the smallest axis of the pixel
        // size.
        double scaleFactor = Math.Min(pixelSize.X, Math.Min(pixelSize.Y, pixelSize.Z));
        double spineRadius = spineNode.Radius * scaleFactor;
        double dendriteRadius = dendriteNode.Radius * scaleFactor;


        ipl.Vector3 other = new ipl.Vector3(trunkNode.Position.X * pixelSize.X, trunkNode.Position.Y * pixelSize.Y, trunkNode.Position.Z * pixelSize.Z);
        ipl.Vector3 ao = dendritePoint - other;
        ipl.Vector3 ab = other - spinePoint;
        // |ao × ab| / |ao| is the perpendicular distance from the leaf to the line through
        // dendriteNode and trunkNode, and subtracting both radii gives the gap between surfaces.
        // Example: dendrite (0,0,0), trunk (10,0,0), leaf (5,4,0) gives cross (0,0,40). That is a
        // distance of 4, or a gap of 2 with radii 1 and 1.
        double distance = ipl.Vector3.Cross(ao, ab).Length / ao.Length - (spineRadius + dendriteRadius);

        if (distance > maxLength)
        {
            return false;
        }

        // maximum angle cosine between spine direction and dendrite direction
        double sx = (spineNode.Position.X - dendriteNode.Position.X) * pixelSize.X;
        double sy = (spineNode.Position.Y - dendriteNode.Position.Y) * pixelSize.Y;
        double sz = (spineNode.Position.Z - dendriteNode.Position.Z) * pixelSize.Z;
        double dx = (dendriteNode.Position.X - trunkNode.Position.X) * pixelSize.X;
        double dy = (dendriteNode.Position.Y - trunkNode.Position.Y) * pixelSize.Y;
        double dz = (dendriteNode.Position.Z - trunkNode.Position.Z) * pixelSize.Z;
        // Compares leaf minus dendriteNode with dendriteNode minus trunkNode. The absolute value
        // treats opposite directions alike, so small values mean nearly perpendicular. For
        // s=(0,4,0) and d=(10,0,0) the cosine is 0.
        double cosAngle = Math.Abs(sx * dx + sy * dy + sz * dz) /
                          (Math.Sqrt(sx * sx + sy * sy + sz * sz) * Math.Sqrt(dx * dx + dy * dy + dz * dz));
        if (cosAngle > maxCosAngle)
        {
            return false;
        }

        return true;

    }

}
