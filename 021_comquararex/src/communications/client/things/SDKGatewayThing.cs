/*
 * Publishes a gateway thing whose three services are declared with annotations, so that callers
 * can ask which things the client holds and which protocol and SDK versions it runs. The
 * constructor passes the gateway name as both name and description. It then runs the annotation
 * scan, which turns each annotated method below into a service in the shape and registers a
 * reflection processor for it. GetRegisteredThings reads the client's thing collection at call
 * time, so its table reflects whatever is registered at that moment.
 */
using com.quararex.metadata.annotations;
using com.quararex.types;
using com.quararex.common;
using com.quararex.metadata;
using com.quararex.types.primitives;
using com.quararex.types.collections;

namespace com.quararex.communications.client.things
{
    public class SDKGatewayThing : VirtualThing
    {
        public SDKGatewayThing(string gatewayName, ConnectedThingClient client) : base(gatewayName, gatewayName, client) {
            this.initializeFromAnnotations();
        }

        [QuararexServiceDefinition(name = "GetRegisteredThings", description = "Get registered things")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE")]
        public InfoTable GetRegisteredThings()
        {
            // The table always carries the two string columns, so with no registered things the
            // caller still gets the schema and zero rows.
            InfoTable returnTable = new InfoTable();
            returnTable.addField(new FieldDefinition("name", BaseTypes.STRING));
            returnTable.addField(new FieldDefinition("description", BaseTypes.STRING));

            // Yields one row per thing held by the client, the gateway included if it is
            // registered there. Each row is keyed by the same column names added above.
            foreach (VirtualThing thing in getClient().getThings().Values)
            {
                ValueCollection row = new ValueCollection();
                row.Add("name", new StringPrimitive(thing.getName()));
                row.Add("description", new StringPrimitive(thing.getDescription()));
                returnTable.addRow(row);
            }

            return returnTable;
        }

        [QuararexServiceDefinition(name = "GetSoftwareVersion", description = "Get protocol software version")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INTEGER")]
        public int GetSoftwareVersion()
        {
            return CommunicationsConstants.CURRENT_PROTOCOL_VERSION;
        }

        [QuararexServiceDefinition(name = "GetVersion", description = "Get SDK version")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "STRING")]
        public string GetVersion()
        {
            return BaseClient.getVersion();
        }
    }
}
