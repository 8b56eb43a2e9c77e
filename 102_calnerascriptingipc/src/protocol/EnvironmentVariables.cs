namespace calnera.scripting.ipc.protocol {

    // Common environment variables
    public static class EnvironmentVariables {

        //Used in Vision4d to specify transport type, hence needed for internal use only,
        //also client needs to use this, hence public
        public const string TransportType = "VISION4D_IPC_TRANSPORTTYPE";
        /// <summary>
        /// Accepted values of the TransportType variable; they are compared as these exact lower
        /// case strings.
        /// </summary>
        public const string TransportType_TCP = "tcp";
        public const string TransportType_NAMEDPIPE = "namedpipe";

        //Used as additional arguments when starting a ipc client, hence not needed in client (should not break compat)
        //Also used when wating for ipc client (in which case python must be used, to propagate this to the client a new 
        //env var was needed,hence not needed in client
        //should, and can never be buildt into pypi client module)
        public const string ConnectionString = "VISIONVR_IPC_CONNECTIONSTRING";

    }
}
