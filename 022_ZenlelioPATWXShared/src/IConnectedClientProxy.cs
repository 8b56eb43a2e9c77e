using System;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;

namespace Zenlelio.PA.TWX.Shared
{
    /// <summary>
    /// Interface representing the <see cref="ConnectedClientProxy"/>s and always needed functions
    /// </summary>
    public interface IConnectedClientProxy
    {
        /// <summary>
        /// Unlike ITwxClient.invokeService, the timeout here is a TimeSpan, not milliseconds.
        /// </summary>
        InfoTable InvokeService(RelationshipTypes.QuararexEntityTypes entityType, string nameForIdentifier,
            string service, ValueCollection parameters, TimeSpan timeout);
    }
}
