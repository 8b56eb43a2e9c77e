/*
 * Same merger, but MinimalOverlap reports zero instead of the calculator's value.
 */
namespace calnera.analysis.segmentation.mergers
{
    public class TouchingObjectMerger : ObjectMerger
    {
        public override int MinimalOverlap => 0;
    }
}
