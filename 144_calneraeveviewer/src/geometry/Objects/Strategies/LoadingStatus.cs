/*
 * A snapshot of loading progress. It counts as loading while finished objects are fewer than the
 * total, or while the desired state is still being calculated.
 */
namespace calnera.eveviewer.geometry.Objects.Strategies;

internal record struct LoadingStatus(long TotalObjects, long FinishedObjects, long CentroidOnly, bool IsDeterministicLoad, bool isCalculatingDesiredState)
{
    public readonly bool IsLoading => FinishedObjects < TotalObjects || isCalculatingDesiredState;
}
