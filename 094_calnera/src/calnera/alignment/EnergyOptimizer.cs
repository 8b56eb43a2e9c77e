/*
 * Runs alignment only when the alignment problem has both tiles and an algorithm, handing them
 * with the monitor to a new EnergyOptimizerMinSpanTree whose run method does the work; otherwise
 * it returns without doing anything.
 */
using calnera.alignment.core;
using calnera.ImageAbstraction;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace calnera.alignment;

public class EnergyOptimizer : AlignmentOptimizer
{
    public EnergyOptimizer(OptimizerDescriptor descriptor)
                : base(descriptor)
    {
        // Set to true here, while MeanderOptimizer sets it to false.
        ProcessAllTileRelations = true;
    }

    public override void Align(IProgressMonitor monitor)
    {
        if (AlignmentProblem is not null)
        {
            var tiles = AlignmentProblem.Tiles;

            if (tiles is null)
            {
                return;
            }

            var alignmentAlgorithm = AlignmentProblem.Algorithm;

            if (alignmentAlgorithm is null)
            {
                return;
            }

            var optims = new EnergyOptimizerMinSpanTree();

            optims.run(alignmentAlgorithm, tiles, monitor);
        }
    }
}
