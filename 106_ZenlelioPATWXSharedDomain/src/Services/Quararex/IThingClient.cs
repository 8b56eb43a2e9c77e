/*
 * Client contract that calls a named service on an entity type within a timeout and returns the
 * JSON reply; parameters come either as name-value pairs or as one object.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Zenlelio.PA.TWX.Shared.Domain.Services.Quararex
{
    public interface IThingClient
    {
        Boolean CanOperate { get; }

        JObject InvokeWithValues(EntityType type, string serviceName, TimeSpan timeout, params KeyValuePair<string, object>[] parameters);

        JObject InvokeWithValueCollection(EntityType type, string serviceName, TimeSpan timeout, object parameters);
    }
}
