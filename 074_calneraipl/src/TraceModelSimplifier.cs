/*
 * Simplifies a trace model by recursively splitting each section at the inner node that departs
 * most from the straight Begin–End segment, where departure also counts the difference from the
 * linearly interpolated radius. Sections with no node above the error threshold are collapsed into
 * a single edge. All removals and new edges are collected first and applied to the model only
 * after every section is processed. SmoothAndSimplify can run TraceModelSmoother first and split
 * progress between the two passes.
 */
using System.Linq;

namespace calnera.ipl;

/// <summary>
/// Implements a skeleton smoothing algorithm. The algorithm starts with a skeleton from which the tree structure can
/// be derived. Two topologically predefined nodes are required to exist: an arbitrary outlet node and an arbitrary
/// root node. Then a pruning strategy is used to decide which topological nodes will be removed. This is done
/// iteratively. The boundary conditions are the outlet nodes and root node. Optionally the association to a vessel can
/// be checked.
/// </summary>
internal static class TraceModelSimplifier
{
    /// <summary>
    /// With smoothIterations 0 only Simplify runs and gets the full progress range. Otherwise
    /// smoothing reports into 0..0.25 and simplifying into 0.25..1, so a simplify progress of 0.5
    /// is reported as 0.625. The smoothing lambda is fixed at 0.5.
    /// </summary>
    public static void SmoothAndSimplify(TraceModel model, PixelSize pixelSize,
        int smoothIterations, double errorThreshold,
        IProgress<double> progress, CancellationToken cancellationToken)
    {
        if (smoothIterations == 0)
            Simplify(model, pixelSize, errorThreshold, progress, cancellationToken);
        else
        {
            TraceModelSmoother.SmoothModel(model, pixelSize, 0.5, smoothIterations,
                progress != null ? new Progress<double>(x => progress.Report(x * 0.25)) : null,
                cancellationToken);
            Simplify(model, pixelSize, errorThreshold,
                progress != null ? new Progress<double>(x => progress.Report(0.25 + x * 0.75)) : null,
                cancellationToken);
        }
    }

    public static void Simplify(TraceModel model, PixelSize pixelSize, double errorThreshold,
        IProgress<double> progress, CancellationToken cancellationToken)
    {
        pixelSize ??= new PixelSize(1.0);

        var workDone = 0.0;
        // allow user to verify that plugin is running
        if (progress != null)
            progress.Report(workDone);

        // Sections are materialized before any change is made. With no sections progressInc
        // becomes infinity, but the loop then never runs.
        var sections = model.EnumerateSections(cancellationToken).ToArray();
        var progressInc = 1.0 / sections.Length;
        // Deferring removals and new edges keeps every section refined against the unmodified
        // model.
        var removedNodes = new List<TraceModel.Node>();
        var newEdges = new List<TraceModel.Edge>();
        var stack = new Stack<TraceModel.Section>();
        foreach (var section in sections)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Depth-first splitting: a section with an inner node above the threshold is split at
            // that node into two sections that are refined in turn. A section with no such node is
            // collapsed.
            stack.Push(section);
            while (stack.Count > 0)
            {
                var s = stack.Pop();

                cancellationToken.ThrowIfCancellationRequested();

                var node = Refine(s, pixelSize, errorThreshold);
                if (node != null)
                {
                    stack.Push(new TraceModel.Section(s.Begin, node));
                    stack.Push(new TraceModel.Section(node, s.End));
                }
                else if (s.Begin.Parent != s.End)
                {
                    // When End is not already Begin's parent, the section has inner nodes. They
                    // are all dropped and replaced by one edge between End and Begin. A one-edge
                    // section is left as it is.
                    removedNodes.AddRange(s.EnumerateInnerNodes());
                    newEdges.Add(new TraceModel.Edge(s.End, s.Begin));
                }
            }

            workDone += progressInc;
            if (progress != null)
                progress.Report(workDone);
        }

        model.RemoveNodes(removedNodes);
        model.AddEdges(newEdges);
    }

    /// <summary>
    /// Returns the inner node with the largest departure error above errorThreshold, or null.
    /// Positions are scaled to physical units per axis, and radii by the smallest pixel size. Each
    /// candidate is projected onto the segment with t clamped to [0,1]. Its error is |distance to
    /// projection + its radius − interpolated radius at t|. Example: radii 1 and 3 at the ends, and
    /// a candidate at t 0.5 with distance 0.5 and radius 1, gives |0.5 + 1 − 2| = 0.5.
    /// </summary>
    private static TraceModel.Node Refine(TraceModel.Section section, PixelSize pixelSize, double errorThreshold)
    {
        TraceModel.Node refinementNode = null;
        var maxDepartureError = 0.0;
        var minPixelSize = Math.Min(pixelSize.X, Math.Min(pixelSize.Y, pixelSize.Z));

        var pBegin = new Vector3(section.Begin.Position.X * pixelSize.X,
                                 section.Begin.Position.Y * pixelSize.Y,
                                 section.Begin.Position.Z * pixelSize.Z);
        var pEnd = new Vector3(section.End.Position.X * pixelSize.X,
                               section.End.Position.Y * pixelSize.Y,
                               section.End.Position.Z * pixelSize.Z);
        var beginRadius = section.Begin.Radius * minPixelSize;
        var sectionRadiusDiff = section.End.Radius * minPixelSize - beginRadius;

        var v = pEnd - pBegin;
        foreach (var candidate in section.EnumerateInnerNodes())
        {
            var pointOnSegment = new Vector3(
                candidate.Position.X * pixelSize.X,
                candidate.Position.Y * pixelSize.Y,
                candidate.Position.Z * pixelSize.Z);
            var radius = candidate.Radius * minPixelSize;
            var t = -Vector3.Dot(pBegin - pointOnSegment, v) / v.LengthSquared;
            t = Math.Min(1, Math.Max(0, t));
            var sectionRadiusOnT = beginRadius + sectionRadiusDiff * t;
            var departureError = Math.Abs((pBegin + v * t - pointOnSegment).Length + radius - sectionRadiusOnT);

            // Only errors strictly above the threshold count. A tie with the current maximum keeps
            // the earlier candidate.
            if (departureError > errorThreshold && departureError > maxDepartureError)
            {
                refinementNode = candidate;
                maxDepartureError = departureError;
            }
        }

        return refinementNode;
    }
}
