/*
 * Fetches the settings of one application by invoking the platform's GetSettings service with the
 * application id, waiting up to sixty seconds. It returns the result column of the first returned
 * row as text.
 */
using System;
using System.Collections.Generic;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;
using Zenlelio.PA.Infrastructure.SignalR.Server.Services;
using Zenlelio.PA.TWX.Shared.Domain.Services.Quararex;

namespace Zenlelio.PA.App.Service.Dependencies.SignalR
{
    public class ZDTHubIntegration : IZDTHubIntegration
    {
        private readonly IThingClient _thingClient;

        public ZDTHubIntegration(IThingClient thingClient)
        {
            _thingClient = thingClient ?? throw new ArgumentNullException(nameof(thingClient));
        }

        public string GetSettings(string applicationID)
        {
            JObject result = _thingClient.InvokeWithValues(EntityType.Things, "GetSettings", TimeSpan.FromSeconds(60),
                new KeyValuePair<string, object>("applicationID", new StringPrimitive(applicationID)));
            // Nothing is null-checked, so a response without rows or with an empty rows array ends
            // in an exception instead of a null return.
            JToken dataShape = result["rows"];
            // ToString gives indented JSON for an object or array, but the bare text for a string
            // value.
            string jsonresult = dataShape.First["result"].ToString();
            return jsonresult;
        }

    }
}
