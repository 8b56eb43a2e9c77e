/*
 * Adapter that forwards service calls to a ConnectedThingClient behind the IConnectedClientProxy
 * interface.
 */
using System;
using com.quararex.communications.client;
using static com.quararex.relationships.RelationshipTypes;
using com.quararex.types;
using com.quararex.types.collections;

namespace Zenlelio.PA.TWX.Shared
{
    public class ConnectedClientProxy : IConnectedClientProxy
    {
        private readonly ConnectedThingClient _client;

        public ConnectedClientProxy(ConnectedThingClient client)
        {
            _client = client;
        }

		public InfoTable InvokeService(QuararexEntityTypes entityType, string nameForIdentifier, string service, ValueCollection parameters, TimeSpan timeout)
		{
			// The TimeSpan becomes whole milliseconds; for example, 30 seconds gives 30000, and
			// any fraction is truncated.
			return _client.invokeService(entityType, nameForIdentifier, service, parameters, (int)timeout.TotalMilliseconds);
		}
	}
}
