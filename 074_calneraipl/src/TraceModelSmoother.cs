/*
 * Smooths node positions and radii of a trace model by weighted Laplacian steps. Each node moves
 * toward the inverse-distance-weighted mean of its parent and children, measured in physical units
 * and scaled by lambda. Every iteration computes all new values from the previous state into side
 * arrays and only then writes them back. Progress advances by 1/niterations per iteration.
 */
namespace calnera.ipl;

/// <summary>
/// Implements a skeleton smoothing algorithm based on the MCOF algorithm proposed in 
/// "Explicit Surface Fairing of Bio-medical Data Based on Polygonal Meshes" by Weiss (2009). In detail this is an 
/// implementation of the weighted laplace smoothing but is based on the skeleton not the precalculated implicit
/// surface.
/// </summary>
internal static class TraceModelSmoother
{
    /// <summary>
    /// With niterations 0 the loop never runs and the model is unchanged.
    /// </summary>
    public static void SmoothModel(TraceModel model, PixelSize pixelSize, double lambda, int niterations,
        IProgress<double> progress, CancellationToken cancellationToken)
    {
        pixelSize ??= new PixelSize(1.0);

        var workDone = 0.0;
        var progressInc = 1.0 / niterations;
        // allow user to verify that plugin is running
        if (progress != null)
            progress.Report(workDone);

        var newPositions = new Float3[model.NodeCount];
        var newRadii = new float[model.NodeCount];
        for (var iteration = 0; iteration < niterations; iteration++)
        {
            for (var i = 0; i < model.NodeCount; i++)
            {
                // Cancellation inside this loop throws before write-back, so the model holds only
                // fully completed iterations.
                cancellationToken.ThrowIfCancellationRequested();

                var pi = model.GetNodeByIndex(i);
                // Nodes without a parent or with Valence 0 are copied unchanged, which keeps the
                // root fixed.
                if (pi.Valence == 0 || pi.Parent == null) // handle edge cases e.g. single points or skeletons with only one node
                {
                    newPositions[i] = pi.Position;
                    newRadii[i] = pi.Radius;
                    continue;
                }

                // Slots 0–2 accumulate weighted physical x, y, z offsets to neighbors, and slot 3
                // accumulates weighted radius differences.
                var totalWeight = 0.0;
                var avgPosRadius = new double[] { 0, 0, 0, 0 };

                AddWeightedLaplacian(pi, pi.Parent, pixelSize, avgPosRadius, ref totalWeight);
                foreach (var edge in pi.Edges)
                    AddWeightedLaplacian(pi, edge.Child, pixelSize, avgPosRadius, ref totalWeight);

                // Dividing by totalWeight gives the weighted mean offset, which is converted back
                // to pixels per axis and scaled by lambda. Example with pixel size 1 and lambda
                // 0.5: neighbors at x offsets +2 and +4 have weights 0.5 and 0.25, their sum is 2
                // and the total weight is 0.75. The mean is about 2.67, so the node moves about
                // 1.33.
                if (totalWeight > 0)
                {
                    var direction = new Float3(
                        (float) (avgPosRadius[0] / (totalWeight * pixelSize.X) * lambda),
                        (float) (avgPosRadius[1] / (totalWeight * pixelSize.Y) * lambda),
                        (float) (avgPosRadius[2] / (totalWeight * pixelSize.Z) * lambda));
                    newPositions[i] = new Float3(pi.Position.X + direction.X,
                                                 pi.Position.Y + direction.Y,
                                                 pi.Position.Z + direction.Z);
                    newRadii[i] = pi.Radius + (float) (avgPosRadius[3] / totalWeight * lambda);
                }
                else
                {
                    // All neighbors coincide with the node, so there is no weight and the node
                    // keeps its values.
                    newPositions[i] = pi.Position;
                    newRadii[i] = pi.Radius;
                }
            } // end foreach node

            // Writing back only after all nodes are computed keeps each node's update independent
            // of the order nodes are visited in.
            for (var i = 0; i < model.NodeCount; i++)
            {
                var node = model.GetNodeByIndex(i);
                node.Position = newPositions[i];
                node.Radius = newRadii[i];
            }

            cancellationToken.ThrowIfCancellationRequested();

            workDone += progressInc;
            if (progress != null)
                progress.Report(workDone);
        }
    }

    /// <summary>
    /// Adds pj's offset from pi weighted by 1/physical distance, so each neighbor contributes its
    /// unit direction. A coincident neighbor gets weight 0. The radius difference is not scaled by
    /// pixel size.
    /// </summary>
    private static void AddWeightedLaplacian(TraceModel.Node pi, TraceModel.Node pj, PixelSize pixelSize, double[] avgPosRadius, ref double totalWeight)
    {
        var xDiff = (pj.Position.X - pi.Position.X) * pixelSize.X;
        var yDiff = (pj.Position.Y - pi.Position.Y) * pixelSize.Y;
        var zDiff = (pj.Position.Z - pi.Position.Z) * pixelSize.Z;
        var radiusDiff = pj.Radius - pi.Radius;

        var length = Math.Sqrt(xDiff * xDiff + yDiff * yDiff + zDiff * zDiff);
        var weight = length > 0 ? (1.0 / length) : 0.0;

        avgPosRadius[0] += xDiff * weight;
        avgPosRadius[1] += yDiff * weight;
        avgPosRadius[2] += zDiff * weight;
        avgPosRadius[3] += radiusDiff * weight;

        totalWeight += weight;
    }
}
