/*
 * Contract for merging per-block evaluation arrays and their voxel counts into one result, and for
 * reading back the total voxel count.
 */
namespace calnera.processing.data
{
    public interface IImageEvaluationAggregator<TEvaluation> where TEvaluation : ImageEvaluation
    {
        void Aggregate(TEvaluation[] imageEvaluation, long voxelCount);

        TEvaluation[] GetEvaluation();

        long GetVoxelCount();
    }
}
