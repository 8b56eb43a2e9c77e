/*
 * Declares one query for whether a given ConnectivityType is supported.
 */
namespace calnera.analysis.segmentation
{
    public interface IConnectivityOperation
    {
        bool Supports(ConnectivityType type);
    }
}
