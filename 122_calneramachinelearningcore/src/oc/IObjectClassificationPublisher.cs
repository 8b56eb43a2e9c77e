/*
 * Receives one feature value for a stored segment, with cancellation support.
 */
using System.Threading;
using calnera.objectstore;

namespace calnera.machinelearning.core.oc;

public interface IObjectClassificationPublisher
{
    void Publish(StorageObject segment, double featureValue, CancellationToken cancellation);
}
