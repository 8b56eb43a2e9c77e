/*
 * Invokes platform services through the wrapped connected client. Each call reads the write-once
 * identifier name as the target entity name, translates the entity type, and converts the timeout
 * to whole milliseconds. The result table comes back as JSON. Failures inside a call are logged
 * and rethrown unchanged; a null client is rejected first with a plain Exception.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using static com.quararex.relationships.RelationshipTypes;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using Zenlelio.PA.TWX.Shared.Domain.Services.Quararex;
using NLog;
using Zenlelio.PA.TWX.Shared.Modules;

namespace Zenlelio.PA.TWX.Shared.Quararex
{
    public class ThingClient : IThingClient
    {
        private static readonly ILogger Log = LogManager.GetLogger("ThingClient");
        private readonly ZenlelioClient _zenlelioClient;

        public ThingClient(ZenlelioClient zenlelioClient)
        {
            _zenlelioClient = zenlelioClient;
        }

        /// <summary>
        /// Only the Things entity type is mapped. Any other value throws
        /// ArgumentOutOfRangeException, which the invoke methods log and rethrow.
        /// </summary>
        private QuararexEntityTypes Translate(EntityType type)
        {
            switch (type)
            {
                case EntityType.Things: return QuararexEntityTypes.Things;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// True only when a client exists, it has at least one bound thing, and every bound thing
        /// reports itself initialized.
        /// </summary>
        public bool CanOperate => _zenlelioClient != null && _zenlelioClient.AreThingsInitialized();

        public JObject InvokeWithValues(EntityType type, string serviceName, TimeSpan timeout,
            params KeyValuePair<string, object>[] parameters)
        {
            if (_zenlelioClient == null)
            {
                throw new Exception("_zenlelioClient is not initialized. Perhaps no connection is allowed yet?");
            }

            try
            {
                Log.Debug("Invoking service {Name} with timeout {Timeout}", serviceName, timeout);
                // This read sits inside the try. Until the name has been set the getter throws, so
                // early calls fail with that exception after it is logged.
                var name = DirtyHacks.NameForIdentifier;
                // With no parameters an empty collection is sent, and a null result table yields
                // null instead of throwing.
                if (parameters.Length == 0)
                {
                    return _zenlelioClient
                        .invokeService(Translate(type), name, serviceName, new ValueCollection(),
                            (int) timeout.TotalMilliseconds)?.toJSON();
                }

                var valueCollection = new ValueCollection();
                foreach (var parameter in parameters)
                {
                    // Every value must already be a platform primitive. The first value that is
                    // not one aborts the call with ArgumentException before anything is sent.
                    if (parameter.Value is IPrimitiveType primitiveType)
                    {
                        valueCollection.Add(parameter.Key, primitiveType);
                    }
                    else
                    {
                        throw new ArgumentException(
                            $"parameter {parameter.Key} must be a primitive type {typeof(IPrimitiveType)}.");
                    }
                }

                // The cast truncates fractional milliseconds: a timeout of 2.0004 s is sent as
                // 2000 ms.
                return _zenlelioClient
                    .invokeService(Translate(type), name, serviceName, valueCollection, (int) timeout.TotalMilliseconds)
                    .toJSON();
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Parameters arrive typed as object and must be a ValueCollection at runtime. The
        /// collection is passed through unchanged, whether or not it is empty.
        /// </summary>
        public JObject InvokeWithValueCollection(EntityType type, string serviceName, TimeSpan timeout, object parameters)
        {
            if (_zenlelioClient == null)
            {
                throw new Exception("_zenlelioClient is not initialized. Perhaps no connection is allowed yet?");
            }

            // This check runs before the try, so a wrong parameter type is thrown without being
            // logged.
            if (!(parameters is ValueCollection valueCollection))
            {
                throw new ArgumentException("parameter \"parameters\" must be of type \"ValueCollection\".");
            }

            try
            {
                Log.Debug("Invoking service {Name} with timeout {Timeout}", serviceName, timeout);
                var name = DirtyHacks.NameForIdentifier;
                if (valueCollection.Count == 0)
                {
                    return _zenlelioClient.invokeService(Translate(type), name, serviceName, valueCollection,
                        (int) timeout.TotalMilliseconds)?.toJSON();
                }

                return _zenlelioClient.invokeService(Translate(type), name, serviceName, valueCollection,
                    (int) timeout.TotalMilliseconds)?.toJSON();
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw;
            }
        }
    }
}
