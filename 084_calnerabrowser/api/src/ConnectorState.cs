namespace calnera.browser.galratra
{
    /// <summary>
    /// Where the connection to a hub server stands. Some callers name the same state in another
    /// way, so those names are aliases of one value.
    /// </summary>
    public enum ConnectorState
    {
        /// <summary>Nothing was tried yet.</summary>
        Uninitialized = 0,
        NotExecuted = Uninitialized,

        Initializing = 1,

        /// <summary>Logged in.</summary>
        Connected = 2,
        Ok = Connected, LOGIN = Connected,

        Disconnected = 3,

        /// <summary>The server's addresses are missing or not http(s), or the login failed.</summary>
        ConfigurationRequired = 4,
        InvalidConfiguration = ConfigurationRequired,

        /// <summary>User name or password is missing.</summary>
        CredentialsRequired = 5,
    }
}
