/*
 * Serves tray-hub requests either by reading and writing local app settings or by calling services
 * on the remote platform thing. Every remote call first goes through GetConnectedClientAsync,
 * which keeps creating clients from the factory every five seconds until one can operate or the
 * timeout runs out. Outgoing data is packed into InfoTables whose field definitions and row keys
 * must match by name. Each table is wrapped in a ValueCollection under the parameter name the
 * service expects and sent with a ten-second invoke timeout. GetCustomerInformation and
 * UpdateClientPermissions log and rethrow errors, UpdateRemoteSessionRequest only logs them, and
 * SetCustomerInformation lets them propagate.
 */
using System;
using System.Threading.Tasks;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;
using NLog;
using Zenlelio.PA.Infrastructure.SignalR.Server.Services;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.TWX.Shared.Domain.Services.Quararex;
using Zenlelio.PA.TWX.Shared.Domain.Thing;

namespace Zenlelio.PA.App.Service.Dependencies.SignalR
{
    internal class TrayHubIntegration : ITrayHubIntegration
    {
        /// <summary>
        /// A value in seconds; GetConnectedClientAsync turns it into a TimeSpan.
        /// </summary>
        private const int DEFAULT_CONNECTION_TIMEOUT_FOR_CLIENT = 26;

        private readonly IThingClientFactory _thingClientFactory;

        private static readonly ILogger Log = LogManager.GetLogger(nameof(TrayHubIntegration));

        public TrayHubIntegration(IThingClientFactory thingClientFactory)
        {
            _thingClientFactory = thingClientFactory ?? throw new ArgumentNullException(nameof(thingClientFactory));
        }

        public ProxySettings GetProxySettings()
        {
            // Reads run synchronously, while the two writes below run on the thread pool so
            // callers get a task.
            return new AppSettingsIO().GetProxySettings();
        }

        public Task SaveProxySettings(ProxySettings settings)
        {
            return Task.Run(() =>
            {
                AppSettings.UpdateProxySettings(settings);
            });
        }

        public Task SetAuthenticationCredentialsAsync(string user, string password)
        {
            return Task.Run(() =>
            {
                AppSettings.SetAuthenticationCredentials(user, password);
            });
        }

        /// <summary>
        /// The timer is checked only after each five-second wait. With the default 26 seconds and
        /// instant attempts, clients are created at 0, 5, 10, 15, 20 and 25 seconds, and the check
        /// after the sixth wait, near 30 seconds, is the first past the limit.
        /// </summary>
        public async Task<IThingClient> GetConnectedClientAsync(int timeout = DEFAULT_CONNECTION_TIMEOUT_FOR_CLIENT)
        {
            var timeoutException = new TimeoutException("Could not get a client to connect to Platform");
            var tt = new TimeoutTimer("GetTwxClient", TimeSpan.FromSeconds(timeout), timeoutException);
            tt.StartTimer();

            IThingClient client;
            do
            {
                // A fresh client is created on every attempt; one that cannot operate is not
                // reused.
                client = _thingClientFactory.Create();

                if (client.CanOperate)
                {
                    break;
                }

                Log.Debug("Client is not operational. This may be the case due to the lack of a user permission.");
                await Task.Delay(5000); // delay thread to avoid unnecessary calls
                // The check comes after the wait, never before the first attempt, so a client that
                // can operate at once is returned without any delay.
                tt.ThrowIfTimeoutReached();
            } while (true);

            return client;
        }

        public async Task SetCustomerInformation(CustomerInformation information)
        {
            var client = await GetConnectedClientAsync();

            // The five field names defined here must match the row keys below, and all of them are
            // strings.
            var infoTable = new InfoTable(new DataShapeDefinition());
            infoTable.addField(new FieldDefinition("Customer", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("OperatorName", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("Phone", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("Description", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("Email", BaseTypes.STRING));

            var valueCollection = new ValueCollection
            {
                { "Customer", new StringPrimitive(information.Customer) },
                { "OperatorName", new StringPrimitive(information.OperatorName) },
                { "Phone", new StringPrimitive(information.Phone) },
                { "Description", new StringPrimitive(information.Description) },
                { "Email", new StringPrimitive(information.Email) }
            };
            infoTable.addRow(valueCollection);

            // The whole table travels as a single InfoTable parameter named customerInformation.
            var entityCollection = new ValueCollection()
            {
                { "customerInformation", new InfoTablePrimitive(infoTable) }
            };
            // The invoke runs synchronously inside this async method, and its result is ignored.
            // Its ten-second limit is separate from the connection timeout.
            client.InvokeWithValueCollection(EntityType.Things,
                "UpdateCustomerInformation", TimeSpan.FromSeconds(10), entityCollection);
        }

        public async Task UpdateClientPermissions(LegalPermissions permissions)
        {
            var config = new AppSettingsIO();
            // Without a current config file, the provisioning check reads settings.json.
            var fileName = AppSettings.CurrentConfigFile ?? "settings.json";

            var settings = config.ReadAppSettings(fileName);
            // An unprovisioned agent fails here, before any connection attempt is made.
            if(settings.SystemType.Equals(AssetType.Undefined))
            {
                throw new Exception("Agent not provisioned yet.");
            }

            var client = await GetConnectedClientAsync();
            try
            {
                var infoTable = new InfoTable(new DataShapeDefinition());
                infoTable.addField(new FieldDefinition("Permission", BaseTypes.STRING));
                infoTable.addField(new FieldDefinition("Value", BaseTypes.BOOLEAN));
                infoTable.addField(new FieldDefinition("Timestamp", BaseTypes.DATETIME));
                infoTable.addField(new FieldDefinition("Username", BaseTypes.STRING));

                // Each permission adds one row; an empty list sends a table with fields but no
                // rows. A missing username is sent as N/A.
                foreach (var permission in permissions.Permissions)
                {
                    var valueCollection = new ValueCollection();
                    valueCollection.Add("Permission", new StringPrimitive(permission.Name));
                    valueCollection.Add("Value", new BooleanPrimitive(permission.Value));
                    valueCollection.Add("Timestamp", new DatetimePrimitive(permission.Timestamp));
                    valueCollection.Add("Username", new StringPrimitive(permission.Username ?? "N/A"));
                    infoTable.addRow(valueCollection);
                }

                var entityCollection = new ValueCollection() { { "Permissions", new InfoTablePrimitive(infoTable) } };
                client.InvokeWithValueCollection(EntityType.Things, "UpdateClientPermissions", 
                    TimeSpan.FromSeconds(10), entityCollection);
            }
            catch (Exception e)
            {
                Log.Error(e, "Updating legal permissions failed.");
                throw;
            }
        }

        public async Task UpdateRemoteSessionRequest(Guid id, bool timeout, bool accepted)
        {
            // A connection timeout arises outside the try, so it still reaches the caller, unlike
            // invoke errors.
            var thingClient = await GetConnectedClientAsync();
            try
            {
                Log.Trace("Responding with {Id} timeout: {Timeout} accepted: {Accepted}", id, timeout, accepted);
                // The id is sent in its string form inside a GUID primitive, and timeout and
                // accepted go as separate flags.
                var entityCollection = new ValueCollection
                {
                    {"id", new GUIDPrimitive(id.ToString())},
                    {"accepted", new BooleanPrimitive(accepted)},
                    {"timeout", new BooleanPrimitive(timeout)}
                };

                thingClient.InvokeWithValueCollection(EntityType.Things,
                    "ResponseRemoteService", TimeSpan.FromSeconds(10), entityCollection);
                Log.Debug($"ResponseRemoteService called.");
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so the returned task completes normally even
                // when the response never reached the platform.
                Log.Error(e, "Error invoking ResponseRemoteService for Job: {Id} - Error: {Message}", id, e.Message);
            }
        }

        public async Task<CustomerInformation> GetCustomerInformation()
        {
            var client = await GetConnectedClientAsync();

            try
            {
                var result = client.InvokeWithValues(EntityType.Things, "GetCustomerInformation",
                    TimeSpan.FromSeconds(10));
                if (result is null)
                {
                    throw new Exception("Client response is empty.");
                }

                // Only the first row is read. A missing rows key yields null through ?., but an
                // empty rows array throws on index 0 and ends in the catch below.
                dynamic responseRow = result["rows"]?[0].ToObject<JObject>();
                if (responseRow == null)
                {
                    throw new Exception("Row is null.");
                }

                // Properties are read dynamically by name, so they must match the column names the
                // platform returns.
                var information = new CustomerInformation
                {
                    Customer = responseRow.Customer,
                    Phone = responseRow.Phone,
                    Email = responseRow.Email,
                    Description = responseRow.Description,
                    OperatorName = responseRow.OperatorName
                };

                return information;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occured while trying to provide customer information");
                throw;
            }
        }
    }
}
