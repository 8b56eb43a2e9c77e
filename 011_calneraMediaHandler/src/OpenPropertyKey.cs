namespace calnera.MediaHandler
{
    /// <summary>
    /// Key names for the properties passed when opening files or looking up factories; they are
    /// sent to native code as plain strings.
    /// </summary>
    public class OpenPropertyKey
    {
        /// <summary>
        /// Put zeroes for missing frames in Z and put frames beyond 2D into T dimension (only if zero aligned).
        /// </summary>
        public static readonly string ZERO_ALIGN = "ZeroAlignment";
        public static readonly string USE_BUFFERED_CZI_STREAM = "UseBufferedCziStream";
        /// <summary>
        /// Works only if useBufferCziStream is true - default value: 0 means that no user defined buffer-size is used.	
        ///  Otherwise define the number of MegaBytes (like 2048) as buffer size for reading on tcp-streams, because there occurs a lot of random-access
        /// </summary>
        public static readonly string STREAM_BUFFER_SIZE = "StreamBufferSize";
        /// <summary>
        /// Key strings use different casing styles, and each must be sent exactly as written.
        /// </summary>
        public static readonly string USE_BGR_CHANNELS = "use_bgr_channels";
        public static readonly string QUERY_STRING = "query_string";

        //AZURE
        /// <summary>
        /// Authentication mode for Azure connection (Key, SAS, AAD)
        /// </summary>
        public static readonly string AUTHENTICATION_MODE = "authentication_mode";
        /// <summary>
        /// Account name for Azure connection with <see cref="AUTHENTICATION_MODE">Key</see> and <see cref="AUTHENTICATION_MODE">SAS</see>
        /// </summary>
        public static readonly string AZURE_ACCOUNT = "azure_account";
        /// <summary>
        /// Account url for Azure connection with <see cref="AUTHENTICATION_MODE">AAD</see>
        /// </summary>
        public static readonly string AZURE_ACCOUNT_URL = "azure_account_url";
        /// <summary>
        /// Container name for Azure connection
        /// </summary>
        public static readonly string AZURE_CONTAINER = "azure_container";
        /// <summary>
        /// Connection string for Azure blob storage with <see cref="AUTHENTICATION_MODE">Key</see> and <see cref="AUTHENTICATION_MODE">SAS</see>
        /// </summary>
        public static readonly string AZURE_CONNECTION_STRING = "azure_connection_string";
    }
}
