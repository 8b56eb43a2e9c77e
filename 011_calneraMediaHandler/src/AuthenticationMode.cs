namespace calnera.MediaHandler {
    /// <summary>
    /// Mode to authenticate with cloud storage.
    /// </summary>
    public class AuthenticationMode {
        /// <summary>
        /// The modes are exposed as strings rather than an enum, so this class only groups the
        /// values and instances carry no state.
        /// </summary>
        public AuthenticationMode() {
        }

        /// <summary>
        /// No authentication.
        /// </summary>
        public static readonly string NO_AUTH = "NoAuth";

        /// <summary>
        /// Try to use any azure credentials.
        /// </summary>
        public static readonly string AZURE_DEFAULT_CREDENTIAL = "DefaultAzureCredential";

        /// <summary>
        /// Get token from environment variables.
        /// </summary>
        public static readonly string AZURE_ENVIRONMENT_CREDENTIAL = "EnvironmentCredential";
        
        /// <summary>
        /// Get token from azure CLI.<br />
        /// Use the first option: [Log in using the Azure CLI](https://learn.microsoft.com/en-us/dotnet/azure/sdk/authentication/local-development-service-principal?tabs=azure-cli)
        /// </summary>
        public static readonly string AZURE_CLI_CREDENTIAL = "AzureCliCredential";

        /// <summary>
        /// Get token from Azure Managed Identity.<br />
        /// Currently only user-assigned managed identities are supported.
        /// </summary>
        public static readonly string AZURE_MANAGED_IDENTITY_CREDENTIAL = "ManagedIdentityCredential";

        /// <summary>
        /// Get token from [Azure Workload Identity](https://learn.microsoft.com/en-us/azure/aks/workload-identity-overview?tabs=dotnet)
        /// </summary>        
        public static readonly string AZURE_WORKLOAD_IDENTITY_CREDENTIAL = "WorkloadIdentityCredential";


        /// <summary>
        /// Use a shared key for the storage account. For selecting this option, the ConnectionString must be given.
        /// </summary>        
        public static readonly string AZURE_CONNECTION_STRING_CREDENTIAL = "ConnectionString";

    }
}
