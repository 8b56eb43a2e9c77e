/*
 * Client contract for starting, binding things, shutting down and invoking remote services;
 * invokeService takes its timeout as integer milliseconds.
 */
using System.Threading.Tasks;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;

namespace Zenlelio.PA.TWX.Shared
{
    public interface ITwxClient
    {
        Task startClientAsync();
        void runClient();
        void bindThing(IZenlelioThingBase thing);
        void shutdown();
        bool isConnected();

        void Dispose();
        bool isShutdown();

        int GetScanRate();

        InfoTable invokeService(RelationshipTypes.QuararexEntityTypes quararexEntityTypes, string thingName,
            string serviceName, ValueCollection valueCollection, int totalMilliseconds);
    }
}
