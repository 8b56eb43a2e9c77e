/*
 * Binds managed code to a native client library through P/Invoke, after the static constructor has
 * chosen the folder it loads from, either from an environment variable or from an install folder
 * that matches the process bitness. Initialize pushes configuration and a set of callback
 * delegates held in static fields into the native library once, under a lock. Connect, binding,
 * registration, property, service and event calls check the native status and raise TwApiException
 * when it fails, and ShouldThrow can let a save to the offline message store pass quietly. Data
 * crosses the boundary as a small block struct holding a primitive flag, a length and a pointer to
 * serialized bytes; the converter classes build and release it. Request handlers travel to native
 * code as GCHandle pointers and come back as userdata in the read, write and service callbacks,
 * while native connect, close, authenticate and bind notifications are raised again as static .NET
 * events on new threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using com.quararex.metadata;
using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.communications.common;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.primitives;
using Environment = System.Environment;
using System.Net.Sockets;
using com.quararex.types.data.util;
using com.quararex.communications.client.things;
using com.quararex.communications.client.things.filetransfer;

namespace com.quararex.communications.client
{
    using log4net;
    using SecurityClaims = com.quararex.communications.common.SecurityClaims;
    using QuararexEntityTypes = com.quararex.relationships.RelationshipTypes.QuararexEntityTypes;

    internal static class TwApiWrapper
    {
        /// <summary>
        /// DLL file name used by the native SDK imports below; Windows resolves it through the
        /// folder that SetDllDirectory adds in the static constructor, so the name carries no path
        /// of its own.
        /// </summary>
        const string TW_API_DLL_NAME = "twCSdk.dll";
        /// <summary>
        /// Default folders used only when the TWX_CSDK_PATH environment variable is not set; the
        /// choice follows the process bitness because a 32-bit process cannot load a 64-bit DLL,
        /// nor the reverse.
        /// </summary>
        const string TW_DEFAULT_LIBRRY_PATH_32 = @"C:\Program Files (x86)\tw-c-sdk\lib\";
        const string TW_DEFAULT_LIBRRY_PATH_64 = @"C:\Program Files\tw-c-sdk\lib\";

        #region Event Handlers

        /// <summary>
        /// Backing delegate for Bound; OnBound copies it to a local before the null test, so a
        /// handler removed by another thread between the test and the call cannot cause a
        /// NullReferenceException.
        /// </summary>
        static event EventHandler _bound;
        /// <summary>
        /// Raised on a new thread for each native bind notification, with a null sender and
        /// BindEventArgs holding the thing name and a bound flag, where any nonzero native value
        /// counts as bound.
        /// </summary>
        internal static event EventHandler Bound
        {
            add { _bound += value; }
            remove { _bound -= value; }
        }

        /// <summary>
        /// Backing delegate for Connected, read through a local copy in OnConnected for the same
        /// reason as _bound.
        /// </summary>
        static event EventHandler _connected;
        /// <summary>
        /// Raised with a null sender and EventArgs.Empty on its own thread; because Connected,
        /// Authenticated and Closed each start a separate thread, subscribers cannot rely on them
        /// arriving in the order native code reported them.
        /// </summary>
        internal static event EventHandler Connected
        {
            add { _connected += value; }
            remove { _connected -= value; }
        }

        /// <summary>
        /// Backing delegate for Closed, read through a local copy in OnClosed.
        /// </summary>
        static event EventHandler _closed;
        /// <summary>
        /// Raised on a new thread when native code reports the connection closed; the native
        /// arguments are not passed to subscribers.
        /// </summary>
        internal static event EventHandler Closed
        {
            add { _closed += value; }
            remove { _closed -= value; }
        }

        /// <summary>
        /// Backing delegate for Authenticated, read through a local copy in OnAuthenticated.
        /// </summary>
        static event EventHandler _authenticated;
        /// <summary>
        /// Raised on a new thread after native authentication; the credential type and value that
        /// native code passes to OnAuthenticated are dropped, so subscribers get only
        /// EventArgs.Empty.
        /// </summary>
        internal static event EventHandler Authenticated
        {
            add { _authenticated += value; }
            remove { _authenticated -= value; }
        }

        #endregion

        #region Configure SDK Settings

        /// <summary>
        /// Runs before any static member of this class is first used, and DllImport binds its DLL
        /// lazily on the first call, so the search path is in place before twCSdk.dll is loaded. If
        /// SetPathOfCoreLibrary throws, the runtime wraps the error in TypeInitializationException
        /// and every later access to this class fails the same way.
        /// </summary>
        static TwApiWrapper()
        {
            SetPathOfCoreLibrary();
        }

        /// <summary>
        /// True for a 64-bit process because IntPtr is 8 bytes there and 4 in a 32-bit one; it
        /// reflects the process, not the operating system, which is what decides which native DLL
        /// build can be loaded.
        /// </summary>
        public static bool Is64BitEnvironment()
        {
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Picks the native library folder and adds it to the Win32 DLL search path. Any non-null
        /// TWX_CSDK_PATH value wins; only a missing variable falls back to the bitness default. A
        /// missing DLL file is only logged, so that failure shows up later when the first native
        /// call cannot load the library. A failing SetDllDirectory becomes a Win32Exception
        /// carrying the Win32 error code, and any exception is logged with the path and rethrown.
        /// </summary>
        static void SetPathOfCoreLibrary()
        {
            string defaultLibraryPath = null;

            try
            {
                string tw_csdk_env_path = Environment.GetEnvironmentVariable("TWX_CSDK_PATH");

                if (tw_csdk_env_path == null)
                {
                    defaultLibraryPath = Is64BitEnvironment() ? TW_DEFAULT_LIBRRY_PATH_64 : TW_DEFAULT_LIBRRY_PATH_32;
                }
                else
                {
                    defaultLibraryPath = tw_csdk_env_path;
                }

                // Add the C SDK library path to the search path used by the system call "LoadLibrary".
                if (!SetDllDirectory(defaultLibraryPath))
                {
                    // Read straight after the failing call; SetLastError = true on the import
                    // makes the marshaler save the Win32 error, so this returns the code from
                    // SetDllDirectory and not from some later call.
                    int lastError = Marshal.GetLastWin32Error();
                    throw new System.ComponentModel.Win32Exception(string.Format("Initializaion error: unable to add search path [{0}] in order to load core library. SetDllDirectory() return code: {1}", defaultLibraryPath, lastError));
                }

                // The default folders end with a backslash and Path.Combine adds a separator only
                // when one is missing, so both default and environment paths produce a well-formed
                // file path for the existence check.
                string path = Path.Combine(defaultLibraryPath, TW_API_DLL_NAME);
                LOG.InfoFormat("Looking for the Quararex C SDK library at [{0}].", path);
                if (!File.Exists(path))
                {
                    LOG.ErrorFormat("Initializaion warning: the Quararex C SDK library was not found at path [{0}]. Have you installed the Quararex C SDK for your architecture (32/64 bit)?", path);
                }
                
            }
            catch (Exception e)
            {
                // The bare throw keeps the original exception and stack; inside the static
                // constructor it reaches callers wrapped in TypeInitializationException.
                LOG.ErrorFormat("Initializaion error: could not load Quararex C SDK library using path [{0}] {1}.", defaultLibraryPath, e.Message);
                throw;
            }
        }

        // Needed for P/Invoke to access SetDllDirectory() method, to set default loading path for core library
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetDllDirectory(string path);

        /// <summary>
        /// Adds a shape to the external thing map.  Must be called before connecting to server.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int twExt_AddEdgeThingShape([MarshalAs(UnmanagedType.LPStr)] String entityName, [MarshalAs(UnmanagedType.LPStr)] String shapeName, [MarshalAs(UnmanagedType.LPStr)] String thing_namespace);

        /// <summary>
        /// Loads shapes from the supplied shape library.  Must be called before connecting to server.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint twExt_LoadExtensionLibrary([MarshalAs(UnmanagedType.LPStr)] String shapeLibraryName);

        /// Configufre and initialize the API process entity.
        /// 
        /// \param host The name of the server to connect to.
        /// \param port The destination port for the server.
        /// \param resource Resource path to use on the server.
        /// \param app_key_callback Callback function used to access the application key.
        /// \param gatewayName Optional name of a gateway thing we can bind to.
        /// \param messageChunkSize message buffer size used to indicate chunking should occur.
        /// \param frameSize used to split up outgoing messages.
        /// \param autoreconnect indicates if the api should automatically try to reconnect if the connection is lost after the first successful connection attempt
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_Initialize([MarshalAs(UnmanagedType.LPStr)] String host, ushort port, [MarshalAs(UnmanagedType.LPStr)] String resource, SecurityClaims.TwPasswordDelegate app_key_callback, [MarshalAs(UnmanagedType.LPStr)] String gatewayName, uint messageChunkSize, ushort frameSize, Byte autoreconnect);

        /// Configure and initialize the API process entity to use a proxy server
        /// 
        /// \param host The name of the server to connect to.
        /// \param port The destination port for the server.
        /// \param resource Resource path to use on the server.
        /// \param app_key_callback Callback function used to access the application key.
        /// \param gatewayName Optional name of a gateway thing we can bind to.
        /// \param messageChunkSize message buffer size used to indicate chunking should occur.
        /// \param frameSize used to split up outgoing messages.
        /// \param autoreconnect indicates if the api should automatically try to reconnect if the connection is lost after the first successful connection attempt
        /// \param proxyHost host name to use when connecting through a proxy server
        /// \param proxyPort if using the proxyHost, then use this port when connecting through the proxy
        /// \param proxyUser if provided, then substitute this user to logon to a proxy server, otherwise you can not specify any username and password to not use any proxy authentication
        /// \param proxyPasswordCallback callback or nullptr to not use any proxy authentication
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_InitializeWithProxy([MarshalAs(UnmanagedType.LPStr)] String host, ushort port, [MarshalAs(UnmanagedType.LPStr)] String resource, SecurityClaims.TwPasswordDelegate app_key_callback, [MarshalAs(UnmanagedType.LPStr)] String gatewayName, uint messageChunkSize, ushort frameSize, Byte autoreconnect, [MarshalAs(UnmanagedType.LPStr)] String proxyHost, ushort proxyPort, [MarshalAs(UnmanagedType.LPStr)] String proxyUser, SecurityClaims.TwPasswordDelegate proxyPasswordCallback);

        /// <summary>
        /// Connect to the server.
        /// </summary>
        /// Attempts to connect to the server in a blocking manner, giving up if it
        /// exceeds the given timeout in seconds.
        /// 
        /// @param timeout number of seconds to try to connect before giving up.
        /// @param retries how many connection attempts should be tried before giving up.  -1 For no limit.
        /// @return TW_OK on success, error code otherwise.
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_Connect(uint timeout, int retries);

        /// <summary>
        /// Disconnect from the server and clear all message queues.
        /// </summary>
        /// If a logoff code is supplied it will be sent to the server in the logoff message.
        /// 
        /// \param reason Optional logoff code to send to the server.
        /// \return  TW_OK on success, error code otherwise. (error if already disconnected)
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_Disconnect([MarshalAs(UnmanagedType.LPStr)] String reason);

        /// <summary>
        /// Optionally disable encryption. This will break SSL.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void twApi_DisableEncryption();

        /// Clear any previously set proxy info from the API
        ///  
        /// @return TW_OK on success, error code otherwise.
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_ClearProxyInfo();

        /// Configure the API process entity to use a proxy server
        /// 
        /// \param host The name of the server to connect to.
        /// \param port The destination port for the server.
        /// \param user if provided, then substitute this user to logon to a proxy server, otherwise you can not specify any username and password to not use any proxy authentication
        /// \param proxyPasswordCallback callback function or NULL to not use any proxy authentication
        /// \return TW_OK on success, error code otherwise.
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_SetProxyInfo([MarshalAs(UnmanagedType.LPStr)] String host, ushort port, [MarshalAs(UnmanagedType.LPStr)] String user, SecurityClaims.TwPasswordDelegate proxyPasswordCallback);

        #endregion

        #region Connection Operations

        /// <summary>
        /// Returns a byte flag; callers convert it with Convert.ToBoolean, so any nonzero value
        /// means connected.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern Byte twApi_isConnected();

        /// <summary>
        /// Byte flag converted the same way as twApi_isConnected; nonzero means a connection
        /// attempt is running.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern Byte twApi_ConnectionInProgress();

        /// <summary>
        /// Its status code is ignored by StopConnectionAttempt, so a failure to stop is silent.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_StopConnectionAttempt();

        /// <summary>
        /// Binding that keeps the default services; BindThing in this class calls the variant
        /// without default services instead.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_BindThing([MarshalAs(UnmanagedType.LPStr)] String entityName);

        /// <summary>
        /// Called by BindThing; the name is marshaled as an ANSI string.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_BindThingWithoutDefaultServices([MarshalAs(UnmanagedType.LPStr)] String entityName);

        /// <summary>
        /// Batch form of the bind above; the array goes as a block of ANSI string pointers and size
        /// must equal its length, which BindThings supplies from the list count.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twWApi_BindThingsWithoutDefaultServices([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)]String[] astr, int size);

        /// <summary>
        /// Called by UnbindThing, whose offline-store result can be tolerated through ShouldThrow.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twApi_UnbindThing([MarshalAs(UnmanagedType.LPStr)] String entityName);
        #endregion

        #region Tunnel

        /// <summary>
        /// Creates the native tunnel manager with its own copy of the TLS, X.509 field and
        /// certificate settings plus cb, which native code calls as tunnels start and end. Any
        /// delegate passed here must stay reachable for as long as native code may call it, or the
        /// call lands on a collected delegate.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twWTunnelManager_Create([MarshalAs(UnmanagedType.LPStr)] string host, short port, SecurityClaims.TwPasswordDelegate app_key_callback, Byte allowSelfSignedCert, Byte disableCertValidation, [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_cn, [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_o, [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_ou, [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_cn, [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_o, [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_ou, [MarshalAs(UnmanagedType.LPStr)] string serverCertFilePath, int serverCertType, [MarshalAs(UnmanagedType.LPStr)] string clientCertFilePath, [MarshalAs(UnmanagedType.LPStr)] string clientKeyFilePath, SecurityClaims.TwPasswordDelegate clientKeyPassphraseCallback, int clientKeyType, TwTunnelDelegate cb);

        /// <summary>
        /// Proxy settings for tunnel connections, separate from the API proxy set by
        /// twApi_SetProxyInfo; a null passwordCallback is passed through as a null function
        /// pointer.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twTunnelManager_SetProxyInfo([MarshalAs(UnmanagedType.LPStr)] string host, ushort port, [MarshalAs(UnmanagedType.LPStr)] string user, SecurityClaims.TwPasswordDelegate passwordCallback);

        /// <summary>
        /// Initialize calls this at its end, after the API callbacks are registered.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void twWTunnelManager_Delete();

        /// <summary>
        /// Stops one tunnel by its id and sends msg along with the stop.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twTunnelManager_StopTunnel([MarshalAs(UnmanagedType.LPStr)] string id, [MarshalAs(UnmanagedType.LPStr)] string msg);

        /// <summary>
        /// Stops every running tunnel in the native tunnel manager.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twTunnelManager_StopAllTunnels();

        /// <summary>
        /// Changes the host, port and app key callback that tunnels use to reach the server.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twTunnelManager_UpdateTunnelServerInfo([MarshalAs(UnmanagedType.LPStr)] string host, ushort port, SecurityClaims.TwPasswordDelegate appkeyCallback);

        #endregion

        #region File Transfer

        /// <summary>
        /// Byte result; nonzero means the native file manager is enabled.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte twFileManager_IsEnabled();

        /// <summary>
        /// The callback delegate must outlive native use, so callers need to keep a reference to
        /// it.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int twWFileManager_RegisterCallback(TwWFileTransferDelegate cb);

        /// <summary>
        /// Reconfigures block size, maximum file size, checksum block size and timeout of an
        /// existing file manager.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void twWFileManager_Configure(uint blockSize, ulong maxFileSize, UInt16 md5BblockSize, uint timeout);

        /// <summary>
        /// Creates the native file manager with a staging directory and the callback that reports
        /// transfer results; the same lifetime rule as twWFileManager_RegisterCallback applies to
        /// cb.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twWFileManager_Create(uint blockSize, ulong maxFileSize, UInt16 md5BblockSize, uint timeout, [MarshalAs(UnmanagedType.LPStr)] string stagingDir, TwWFileTransferDelegate cb);

        /// <summary>
        /// Deletes the native file manager; Shutdown reaches it through FileTransferVirtualThing
        /// before deleting the API.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void twWFileManager_Delete();

        /// <summary>
        /// dirName and path are marshaled as raw byte arrays instead of LPStr, so the caller
        /// supplies already-encoded bytes and no ANSI string conversion takes place.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twFileManager_AddVirtualDir([MarshalAs(UnmanagedType.LPStr)] string thingName, [MarshalAs(UnmanagedType.LPArray)] byte[] dirName, [MarshalAs(UnmanagedType.LPArray)] byte[] path);

        /// <summary>
        /// Unlike twFileManager_AddVirtualDir, dirName here is passed as an ordinary ANSI string.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twFileManager_RemoveVirtualDir([MarshalAs(UnmanagedType.LPStr)] string thingName, [MarshalAs(UnmanagedType.LPStr)] string dirName);

        /// <summary>
        /// tid is a ref LPStr, so the marshaler sends the current value in and copies the native
        /// string back into it after the call; asynch is a byte flag.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twWFileManager_SendFile([MarshalAs(UnmanagedType.LPStr)] string sourceRepo, [MarshalAs(UnmanagedType.LPStr)] string sourcePath, [MarshalAs(UnmanagedType.LPStr)] string sourceFile,
                                 [MarshalAs(UnmanagedType.LPStr)] string targetRepo, [MarshalAs(UnmanagedType.LPStr)] string targetPath, [MarshalAs(UnmanagedType.LPStr)] string targetFile, uint timeOut, Byte asynch, [MarshalAs(UnmanagedType.LPStr)] ref string tid);

        /// <summary>
        /// Same parameters and tid handling as twWFileManager_SendFile, with the transfer running
        /// from the source repository to the local target.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twWFileManager_GetFile([MarshalAs(UnmanagedType.LPStr)] string sourceRepo, [MarshalAs(UnmanagedType.LPStr)] string sourcePath, [MarshalAs(UnmanagedType.LPStr)] string sourceFile,
            [MarshalAs(UnmanagedType.LPStr)] string targetRepo, [MarshalAs(UnmanagedType.LPStr)] string targetPath, [MarshalAs(UnmanagedType.LPStr)] string targetFile, uint timeOut, Byte asynch, [MarshalAs(UnmanagedType.LPStr)] ref string tid);

        /// <summary>
        /// Asks the native file manager to check for transfers that have stalled.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int twFileManager_CheckStalledTransfers();

        #endregion

        #region Get Error Message
        /// <summary>
        /// Fills description with a pointer to an ANSI string; MessageForErrorCode copies the text
        /// and does not free the pointer.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void twW_DescriptionForErrorCode(int code, ref IntPtr description);
        #endregion

        #region DLL Imports

        /// <summary>
        /// Applies TLS, certificate, X.509 field, ping, duty-cycle and thread-count settings;
        /// Initialize calls it after twApi_Initialize. P/Invoke passes arguments by position, so
        /// this parameter list must match the native signature exactly.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twW_SetApiProperties(Byte allowSelfSignedCert,
                                                        Byte disableCertValidation,
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_cn, 
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_o, 
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_ou,
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_cn, 
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_o, 
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_ou,
                                                        [MarshalAs(UnmanagedType.LPStr)] string serverCertFilePath, 
                                                        int serverCertType,                                                        
                                                        [MarshalAs(UnmanagedType.LPStr)] String clientCertFilePath, 
                                                        [MarshalAs(UnmanagedType.LPStr)] string clientKeyFilePath, 
                                                        SecurityClaims.TwPasswordDelegate clientKeyPasswordCallback,
                                                        int clientKeyType,
                                                        uint idlePingRate,
                                                        Byte dutyCycle,
                                                        uint dutyCyclePeriod,
                                                        uint msgHandlerThreadCount,
                                                        uint apiTaskerThreadCount);

        /// <summary>
        /// Settings applied before twApi_Initialize; it returns nothing, so Initialize cannot
        /// detect a rejected value. Only the reconnect interval is normalized to milliseconds
        /// before it gets here.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void twW_SetStaticApiProperties(uint maxMessageSize,
                                                        uint messageTimeout,
                                                        uint pongTimeout, 
                                                        uint staleMsgCleanupRate, 
                                                        ushort streamBlockSize,
                                                        uint offlineMsgQueueSize, 
                                                        [MarshalAs(UnmanagedType.LPStr)] string offlineMsgStoreDir, 
                                                        uint maxConnectDelay, 
                                                        uint connectRetryInterval, 
                                                        uint maxMessages,
                                                        uint socketReadTimeout,
                                                        [MarshalAs(UnmanagedType.LPStr)] string fileTransferStagingDir,
                                                        uint socketSendTimeout,
                                                        Byte enableTlsHostnameValidation);

        /// <summary>
        /// Initialize passes a null entityName together with OnBound; the delegate is held in a
        /// static field so it stays reachable.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twW_SetOnBindCallbackFunction([MarshalAs(UnmanagedType.LPStr)] string entityName, TwBindDelegate onBind);

        /// <summary>
        /// Registers the six static delegates; those fields keep the delegates reachable, so native
        /// code never calls into a delegate the garbage collector has reclaimed.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twW_SetApiCallbackFunctions(TwEventDelegate onConnect,
                                                            TwEventDelegate onClose,
                                                            TwAuthDelegate onAuthenticated,
                                                            TwWPropertyReadRequestDelegate onPropertyRead,
                                                            TwWPropertyWriteRequestDelegate onPropertyWrite,
                                                            TwWServiceRequestDelegate onServiceRequest);

        /// <summary>
        /// Sets the native log threshold and verbose flag, and routes native log lines to OnLog.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twW_SetLoggerProperties(TwApiLogLevel level, Byte isVerboseEnabled, TwLogMessageDelegate onLogMessage);

        /// <summary>
        /// regList goes by reference so native code receives a pointer to the length and list
        /// pointer; userdata is the GCHandle pointer that OnPropertyRead and OnPropertyWrite later
        /// unwrap as their handler.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twWApi_RegisterProperties(int entityType, [MarshalAs(UnmanagedType.LPStr)] String entityName, ref twWRegInfoList regList, IntPtr userdata);

        /// <summary>
        /// Same layout as the property registration; RegisterServices passes 1 for
        /// autoRegisterStandardServices.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twWApi_RegisterServices(int entityType, [MarshalAs(UnmanagedType.LPStr)] String entityName, ref twWRegInfoList regList, IntPtr userdata, byte autoRegisterStandardServices);

        /// <summary>
        /// On return dataBlock may point to a block struct made by native code; ReadProperty frees
        /// it and its bytes with FreeCoTaskMem, so native code must allocate both with CoTaskMem.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twWApi_ReadProperty(int entityType, [MarshalAs(UnmanagedType.LPStr)] String entityName, [MarshalAs(UnmanagedType.LPStr)] String propertyName, ref IntPtr dataBlock, int timeout, byte forceConnect);

        /// <summary>
        /// paramsBlock is a CoTaskMem copy owned by WriteProperty and freed right after this call
        /// returns.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twWApi_WriteProperty(int entityType, [MarshalAs(UnmanagedType.LPStr)] String entityName, [MarshalAs(UnmanagedType.LPStr)] String propertyName, IntPtr paramsBlock, int timeout, byte forceConnect);

        /// <summary>
        /// Combines both directions: paramsBlock is freed by the caller after the call, while a
        /// nonzero dataBlock is decoded and freed by InvokeService.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twWApi_InvokeService(int entityType, [MarshalAs(UnmanagedType.LPStr)] String entityName, [MarshalAs(UnmanagedType.LPStr)] String serviceName, IntPtr paramsBlock, ref IntPtr dataBlock, int timeout, byte forceConnect);

        /// <summary>
        /// paramsBlock follows the same ownership as in twWApi_WriteProperty.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int twWApi_FireEvent(int entityType, [MarshalAs(UnmanagedType.LPStr)] String entityName, [MarshalAs(UnmanagedType.LPStr)] String eventName, IntPtr paramsBlock, int timeout, byte forceConnect);

        /// <summary>
        /// Deletes the native API; Shutdown calls it before freeing the GCHandles whose pointers
        /// native code holds as userdata.
        /// </summary>
        [DllImport(TW_API_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void twWApi_Delete();

        /// <summary>
        /// RtlMoveMemory under a local name; it behaves like memmove, so overlapping ranges are
        /// handled, and length counts bytes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr destination, IntPtr source, uint length);
        #endregion

        #region API Callback Definitions
        /// <summary>
        /// Every callback delegate type uses Cdecl to match the native function pointer types; a
        /// different convention would leave the stack unbalanced after each callback on 32-bit
        /// Windows.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate void TwAuthDelegate([MarshalAs(UnmanagedType.LPStr)] string credentialType, [MarshalAs(UnmanagedType.LPStr)] string credentialValue, IntPtr userdata);

        /// <summary>
        /// OnBound treats any nonzero value of the second argument as bound; data is not used.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate void TwBindDelegate([MarshalAs(UnmanagedType.LPStr)] string entityName, char credentialValue, IntPtr data);

        /// <summary>
        /// The int goes back to native code; OnConnected and OnClosed return 0 without looking at
        /// their arguments.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int TwEventDelegate(IntPtr ws, [MarshalAs(UnmanagedType.LPStr)] string data, UIntPtr length);

        /// <summary>
        /// Delivers tunnel start and end reports with 64-bit times and byte counts; started is a
        /// byte flag.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal delegate void TwTunnelDelegate(Byte started, [MarshalAs(UnmanagedType.LPStr)] string tid,
            [MarshalAs(UnmanagedType.LPStr)] string thingName, [MarshalAs(UnmanagedType.LPStr)] string peerName,
            [MarshalAs(UnmanagedType.LPStr)] string host, short port,
             UInt64 startTime, UInt64 endTime,
             UInt64 bytesSent, UInt64 bytesRcvd,
            [MarshalAs(UnmanagedType.LPStr)] string type, [MarshalAs(UnmanagedType.LPStr)] string msg, IntPtr userdata);

        /// <summary>
        /// dataBlock is written by the callback: a pointer to a new block struct, or IntPtr.Zero
        /// when there is nothing to return.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int TwWPropertyReadRequestDelegate([MarshalAs(UnmanagedType.LPStr)] String entityName, [MarshalAs(UnmanagedType.LPStr)] String propertyName, ref IntPtr dataBlock, IntPtr userdata);

        /// <summary>
        /// dataBlock belongs to native code here; the callback only reads it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int TwWPropertyWriteRequestDelegate([MarshalAs(UnmanagedType.LPStr)] String entityName, [MarshalAs(UnmanagedType.LPStr)] String propertyName, IntPtr dataBlock, IntPtr userdata);

        /// <summary>
        /// contentBlock receives the result block or IntPtr.Zero, and the int return carries the
        /// binary status code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int TwWServiceRequestDelegate([MarshalAs(UnmanagedType.LPStr)] String entityName, [MarshalAs(UnmanagedType.LPStr)] String serviceName, IntPtr paramsBlock, ref IntPtr contentBlock, IntPtr userdata);

        /// <summary>
        /// Carries one transfer report; fileRcvd and isComplete are byte flags and size is a
        /// double.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal delegate void TwWFileTransferDelegate(Byte fileRcvd, [MarshalAs(UnmanagedType.LPStr)] String sourceRepository, [MarshalAs(UnmanagedType.LPStr)] string sourcePath, [MarshalAs(UnmanagedType.LPStr)] String sourceFile, [MarshalAs(UnmanagedType.LPStr)] String sourceChecksum,
                                            [MarshalAs(UnmanagedType.LPStr)] String targetRepository, [MarshalAs(UnmanagedType.LPStr)] string targetPath, [MarshalAs(UnmanagedType.LPStr)] String targetFile, [MarshalAs(UnmanagedType.LPStr)] String targetChecksum,
                                            UInt64 startTime, UInt64 endTime, int duration, [MarshalAs(UnmanagedType.LPStr)] String state, Byte isComplete, Double size, [MarshalAs(UnmanagedType.LPStr)] String transferId,
                                            [MarshalAs(UnmanagedType.LPStr)] String user, [MarshalAs(UnmanagedType.LPStr)] String message, IntPtr userdata);

        #endregion

        #region Private Commands
        /// <summary>
        /// OnLog ignores the timestamp argument, so logged lines carry log4net's own time instead.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate void TwLogMessageDelegate(TwApiLogLevel level, [MarshalAs(UnmanagedType.LPStr)] string timestamp, [MarshalAs(UnmanagedType.LPStr)] string message);

        /// <summary>
        /// Pack = 1 removes padding, so Marshal.SizeOf gives 36 bytes in a 64-bit process
        /// (8+4+8+8+8) and 24 in a 32-bit one (4+4+4+4+8); the native struct must use the same
        /// packing and field order for twWRegInfoList's array to line up.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        private struct twWPropertyRegInfo
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String propertyName;

            /// <summary>
            /// Base type code taken from getBaseType().code() in RegisterProperties.
            /// </summary>
            public int propertyType;

            [MarshalAs(UnmanagedType.LPStr)]
            public String propertyDescription;

            /// <summary>
            /// Name of the data change type, sent as a string rather than a code.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public String propertyPushType;

            /// <summary>
            /// Change threshold from getDataChangeThreshold(), sent as a double.
            /// </summary>
            public double propertyPushThreshold;

        }

        /// <summary>
        /// Packed the same way: 44 bytes in a 64-bit process (8+8+8+4+4+8+4) and 28 in a 32-bit
        /// one. The data shape pointers refer to CoTaskMem buffers that RegisterServices allocates
        /// before and frees after the native registration call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        private struct twWServiceRegInfo
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String serviceName;

            [MarshalAs(UnmanagedType.LPStr)]
            public String serviceDescription;

            /// <summary>
            /// Zero with length 0 when the service has no input data shape.
            /// </summary>
            public IntPtr inputDataShapeBytesPtr;
            public int inputDataShapeLength;

            /// <summary>
            /// Base type code of the service result.
            /// </summary>
            public int outputType;
            /// <summary>
            /// Zero with length 0 when the result has no local data shape.
            /// </summary>
            public IntPtr outputDataShapeBytesPtr;
            public int outputDataShapeLength;
        }

        /// <summary>
        /// Default sequential packing aligns the int and the pointer, so the struct is 12 bytes in
        /// a 32-bit process (byte at 0, int at 4, pointer at 8) and 16 in a 64-bit one. The
        /// converting constructors mark an empty block with Length -1 and a zero pointer, while a
        /// default-constructed struct has Length 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct twWDataBlock
        {
            public readonly Byte IsPrimitive;
            public readonly int Length;
            public readonly IntPtr BytesPtr;

            /// <summary>
            /// Internal constructor for creating a valid twWDataBlock when converting back from C api.
            /// </summary>
            /// <param name="isPrimitive"></param>
            /// <param name="bytesPtr"></param>
            /// <param name="length"></param>
            public twWDataBlock(Byte isPrimitive, IntPtr bytesPtr, int length)
            {
                // Wraps an existing pointer without copying, so the bytes must stay valid while
                // the struct is in use; DataBlockFromPinnedObjectConverter relies on this for its
                // pinned array.
                IsPrimitive = isPrimitive;
                BytesPtr = bytesPtr;
                Length = length;
            }

            /// <summary>
            /// Serializes the table into a new CoTaskMem buffer that the holder must release with
            /// FreeCoTaskMem. A null table, or one that serializes to zero bytes, leaves Length -1
            /// and allocates nothing.
            /// </summary>
            public twWDataBlock(InfoTable it)
            {
                IsPrimitive = 0;
                Length = -1;
                BytesPtr = IntPtr.Zero;

                if (it == null)
                    return;

                byte[] bytes;
                using (MemoryStream ms = new MemoryStream())
                {
                    InfoTable.toBinary(ms, it);
                    bytes = ms.ToArray();
                }

                if (bytes.Length == 0)
                    return;

                Length = bytes.Length;
                // Allocation comes only after serialization has finished, so an exception in
                // toBinary leaves no unmanaged memory behind.
                BytesPtr = Marshal.AllocCoTaskMem(Length);
                Marshal.Copy(bytes, 0, BytesPtr, Length);
            }

            /// <summary>
            /// Works like the table constructor, but IsPrimitive is set to 1 only when bytes were
            /// produced, so an empty primitive looks like an empty table block.
            /// </summary>
            public twWDataBlock(IPrimitiveType primitive)
            {
                IsPrimitive = 0;
                Length = -1;
                BytesPtr = IntPtr.Zero;

                if (primitive == null)
                    return;

                byte[] bytes;
                using (MemoryStream ms = new MemoryStream())
                {
                    BaseTypes.WritePrimitiveToStream(ms, primitive);
                    bytes = ms.ToArray();
                }

                if (bytes.Length == 0)
                    return;

                IsPrimitive = 1;
                Length = bytes.Length;
                BytesPtr = Marshal.AllocCoTaskMem(Length);
                Marshal.Copy(bytes, 0, BytesPtr, Length);
            }
        }
        #endregion

        /// <summary>
        /// Member order fixes the integer values 0 to 6 that cross into native code in
        /// twW_SetLoggerProperties and come back in OnLog, so reordering would change what both
        /// sides read.
        /// </summary>
        private enum TwApiLogLevel
        {
            TW_TRACE,
            TW_DEBUG,
            TW_INFO,
            TW_WARN,
            TW_ERROR,
            TW_FORCE,
            TW_AUDIT
        }

        #region Private Types

        /*-- Methods used by the SDK API --*/
        private static ILog LOG = LogManager.GetLogger(typeof (TwApiWrapper));

        /// <summary>
        /// Answers a native property read: it unwraps the handler from userdata, asks it for an
        /// InfoTable and, when one comes back, hands native code a CoTaskMem struct pointing at
        /// CoTaskMem bytes that this code never frees. A missing handler or any exception yields
        /// STATUS_INTERNAL_ERROR, and catching here keeps managed exceptions from unwinding into
        /// native frames.
        /// </summary>
        static readonly TwWPropertyReadRequestDelegate OnPropertyRead = (String entityName, String propertyName, ref IntPtr dataBlock, IntPtr userdata) =>
        {
            RESTAPIConstants.StatusCode retCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            // Set before any work, so the paths that produce no table give native code a zero
            // pointer instead of whatever value came in.
            dataBlock = IntPtr.Zero;
            try
            {
                IRequestHandler handler = ConvertToObject<IRequestHandler>(userdata);
                if (handler != null)
                {
                    //if propertyName is empty then give "*" to API instead
                    string propName = propertyName;
                    if(string.IsNullOrEmpty(propName))
                    {
                        propName = "*";
                    }
                    InfoTable infoTable;
                    // The handler sees the substituted name, while the log messages below show the
                    // name exactly as native code sent it.
                    retCode = handler.handlePropertyRead(entityName, propName, out infoTable);

                    if (infoTable != null)
                    {
                        twWDataBlock blockStruct = new twWDataBlock(infoTable);
                        // Allocates exactly the marshaled struct size; fDeleteOld is false because
                        // the new memory holds no earlier struct whose fields would need
                        // releasing.
                        dataBlock = Marshal.AllocCoTaskMem(Marshal.SizeOf(blockStruct));
                        Marshal.StructureToPtr(blockStruct, dataBlock, false);
                    }

                }
                else
                {
                    LOG.ErrorFormat("OnPropertyRead: Error could not retrieve IRequestHandler from object (userdata). EntityName: {0} PropertyName: {1}", entityName, propertyName);
                }
            }
            catch (Exception e)
            {
                LOG.ErrorFormat("OnPropertyRead: Exception while processing Property Read APIRequest. {0}  EntityName: {1} PropertyName: {2} {3}", e.Message, entityName, propertyName, e);
                retCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            }

            // binaryCode() supplies the numeric status native code expects; with no handler,
            // retCode is still the STATUS_INTERNAL_ERROR it started as.
            return (int)retCode.binaryCode();
        };

        /// <summary>
        /// Decodes the incoming block into an InfoTable and passes it to the handler's write
        /// method, even when it is null, returning the handler's status or STATUS_INTERNAL_ERROR on
        /// failure.
        /// </summary>
        static readonly TwWPropertyWriteRequestDelegate OnPropertyWrite = (entityName, propertyName, dataBlock, userdata) =>
        {
            RESTAPIConstants.StatusCode retCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            try
            {
                IRequestHandler handler = ConvertToObject<IRequestHandler>(userdata);
                if (handler != null)
                {
                    // false leaves the block and its bytes unfreed, since this callback did not
                    // allocate them; the converter copies the bytes before decoding, so nothing
                    // refers to native memory once it is disposed.
                    using (DataBlockToObjectConverter converter = new DataBlockToObjectConverter(dataBlock, false))
                    {
                        InfoTable infoTable = converter.GetObject<InfoTable>();
                        if (infoTable == null)
                        {
                            LOG.DebugFormat("OnPropertyWrite: The dataBlock contained a null InfoTable value for property write APIRequest. EntityName: {0} PropertyName: {1}", entityName, propertyName);
                        }
                        retCode = handler.handlePropertyWrite(entityName, propertyName, infoTable);
                    }

                }
                else
                {
                    LOG.ErrorFormat("OnPropertyWrite: Error could not retrieve IRequestHandler from object (userdata). EntityName: {0} PropertyName: {1}", entityName, propertyName);
                }
            }
            catch (Exception e)
            {
                LOG.ErrorFormat("OnPropertyWrite: Exception while processing Property Write APIRequest. {0} EntityName: {1} PropertyName: {2} {3}", e.Message, entityName, propertyName, e);
                retCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            }

            return (int)retCode.binaryCode();
        };

        /// <summary>
        /// Answers a native service call: it decodes the parameter table, lets the handler run the
        /// service, and returns its result the same way OnPropertyRead returns a table, as
        /// CoTaskMem memory this code does not free.
        /// </summary>
        static readonly TwWServiceRequestDelegate OnServiceRequest = (String entityName, String serviceName, IntPtr paramsBlock, ref IntPtr contentBlock, IntPtr userdata) =>
        {
            RESTAPIConstants.StatusCode retCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            // Cleared first, as in OnPropertyRead, so a service with no result table sends back a
            // zero pointer.
            contentBlock = IntPtr.Zero;
            
            try
            {
                IRequestHandler handler = ConvertToObject<IRequestHandler>(userdata);
                if (handler != null)
                {
                    using (DataBlockToObjectConverter converter = new DataBlockToObjectConverter(paramsBlock, false))
                    {
                        InfoTable paramsInfoTable = converter.GetObject<InfoTable>();
                        if (paramsInfoTable == null)
                        {
                            LOG.DebugFormat("OnServiceRequest: The dataBlock contained a null InfoTable value for the Service parameters. EntityName: {0} ServiceName: {1}", entityName, serviceName);
                        }

                        InfoTable contentInfoTable; //array of output result InfoTables
                        // A null parameter table still reaches the handler; the handler's status
                        // is returned even when it also produced a result table.
                        retCode = handler.handleServiceRequest(entityName, serviceName, paramsInfoTable, out contentInfoTable);

                        if (contentInfoTable != null)
                        {
                            // Built only for a non-null result; the struct and its bytes pass to
                            // native code through contentBlock.
                            twWDataBlock blockStruct = new twWDataBlock(contentInfoTable);
                            contentBlock = Marshal.AllocCoTaskMem(Marshal.SizeOf(blockStruct));
                            Marshal.StructureToPtr(blockStruct, contentBlock, false);
                        }
                    }
                }
                else
                {
                    LOG.ErrorFormat("OnServiceRequest: Error could not retrieve IRequestHandler from object (userdata). EntityName: {0} ServiceName: {1}", entityName, serviceName);
                }
            }
            catch (Exception e)
            {
                LOG.ErrorFormat("OnServiceRequest: Exception while processing Service Invocation APIRequest. {0} EntityName: {1} ServiceName: {2} {3}", e.Message, entityName, serviceName, e);
                retCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            }

            return (int)retCode.binaryCode();
        };

        /// <summary>
        /// hang on to them
        /// </summary>
        private static readonly IDictionary<IRequestHandler, GCHandle> RequestHandlers = new Dictionary<IRequestHandler, GCHandle>();
        /// <summary>
        /// Guards RequestHandlers, which holds one GCHandle per handler, so every registration of
        /// the same handler gives native code the same userdata pointer.
        /// </summary>
        private static readonly Object _requestHandlerLock = new Object();

        /// <summary>
        /// Guards Handles, the list of GCHandles made for objects that are not request handlers;
        /// Shutdown frees what remains in it.
        /// </summary>
        private static readonly Object _handlesLock = new Object();
        private static readonly IList<GCHandle> Handles = new List<GCHandle>();

        /// <summary>
        /// Read when native code asks for the key; it must be non-null by then, or the Length
        /// access throws inside the callback.
        /// </summary>
        private static string _api_key;
        /// <summary>
        /// Copies the key into the native buffer, cut to maxLength - 1 characters. Example: with
        /// maxLength 8, a 10-character key is cut to its first 7 characters and 7 bytes are copied.
        /// The ANSI copy lives in HGlobal memory only for the duration of the copy.
        /// </summary>
        private static readonly SecurityClaims.TwPasswordDelegate OnApiKeyPasswordCallback = (IntPtr password, int maxLength) => {
            string passString = _api_key;
            if (passString.Length > maxLength - 1)
            {
                passString = passString.Substring(0, maxLength - 1); // leave space for null terminator
            }

            IntPtr buffer = Marshal.StringToHGlobalAnsi(passString);
            twCopyMemory(password, buffer, (uint)passString.Length);
            Marshal.FreeHGlobal(buffer);
        };

        /// <summary>
        /// Plain accessor for the value OnApiKeyPasswordCallback reads; a change takes effect at
        /// the next time native code asks for the key.
        /// </summary>
        public static string api_key
        {
            get { return _api_key; }
            set { _api_key = value; }
        }

        /// <summary>
        /// Read by OnProxyPasswordCallback when native code asks for the proxy password; it must be
        /// non-null by then.
        /// </summary>
        private static string _proxy_password;
        /// <summary>
        /// Same truncation and copying as OnApiKeyPasswordCallback, applied to the proxy password.
        /// </summary>
        private static readonly SecurityClaims.TwPasswordDelegate OnProxyPasswordCallback = (IntPtr password, int maxLength) => {
            string passString = _proxy_password;
            if (passString.Length > maxLength - 1)
            {
                passString = passString.Substring(0, maxLength - 1); // leave space for null terminator
            }

            IntPtr buffer = Marshal.StringToHGlobalAnsi(passString);
            twCopyMemory(password, buffer, (uint)passString.Length);
            Marshal.FreeHGlobal(buffer);
        };

        public static string proxy_password
        {
            get { return _proxy_password; }
            set { _proxy_password = value; }
        }

        /// <summary>
        /// Read by OnDigestPasswordCallback; it must be non-null when native code calls back.
        /// </summary>
        private static string _digest_password;
        /// <summary>
        /// Same truncation and copying as the other password callbacks, applied to the digest
        /// password.
        /// </summary>
        private static readonly SecurityClaims.TwPasswordDelegate OnDigestPasswordCallback = (IntPtr password, int maxLength) => {
            string passString = _digest_password;
            if (passString.Length > maxLength - 1)
            {
                passString = passString.Substring(0, maxLength - 1); // leave space for null terminator
            }

            IntPtr buffer = Marshal.StringToHGlobalAnsi(passString);
            twCopyMemory(password, buffer, (uint)passString.Length);
            Marshal.FreeHGlobal(buffer);
        };

        public static string digest_password
        {
            get { return _digest_password; }
            set { _digest_password = value; }
        }

        /// <summary>
        /// Returns at once after starting a thread, so slow subscribers never block the native
        /// thread; because each notification gets its own thread, two quick notifications can reach
        /// subscribers in either order.
        /// </summary>
        private static readonly TwBindDelegate OnBound = (entityName, isBound, data) =>
        {
            // New threads are foreground by default, so a running subscriber can keep the process
            // alive until it finishes.
            var thread = new Thread(() =>
            {
                var handler = _bound;
                if (handler != null)
                {
                    handler(null, new BindEventArgs(entityName, isBound != 0));
                }
            });
            thread.Start();
        };

        /// <summary>
        /// Reports success with 0 and raises Connected on a new thread; the socket, data and length
        /// arguments are ignored.
        /// </summary>
        private static readonly TwEventDelegate OnConnected = (ws, data, length) =>
        {
            var thread = new Thread(() =>
            {
                var handler = _connected;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            });
            thread.Start();

            return 0;
        };

        /// <summary>
        /// Same pattern as OnConnected, raising Closed.
        /// </summary>
        private static readonly TwEventDelegate OnClosed = (ws, data, length) =>
        {
            var thread = new Thread(() =>
            {
                var handler = _closed;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            });
            thread.Start();

            return 0;
        };

        /// <summary>
        /// Same thread pattern; it raises Authenticated without passing on the credential type or
        /// value.
        /// </summary>
        private static readonly TwAuthDelegate OnAuthenticated = (type, value, userdata) =>
        {
            var thread = new Thread(() =>
            {
                var handler = _authenticated;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            });
            thread.Start();
        };

        /// <summary>
        /// Routes native log lines into log4net; a level outside the seven enum values matches no
        /// case and the line is dropped.
        /// </summary>
        private static readonly TwLogMessageDelegate OnLog = (level, timestamp, message) =>
        {
            switch (level)
            {
                // TRACE and DEBUG both map to log4net Debug, since log4net has no separate trace
                // level.
                case TwApiLogLevel.TW_TRACE:
                case TwApiLogLevel.TW_DEBUG:
                    LOG.Debug(message);
                    break;
                case TwApiLogLevel.TW_INFO:
                    LOG.Info(message);
                    break;
                case TwApiLogLevel.TW_WARN:
                    LOG.Warn(message);
                    break;
                case TwApiLogLevel.TW_ERROR:
                    LOG.Error(message);
                    break;
                // FORCE and AUDIT map to Info, so they show up whenever Info logging is enabled.
                case TwApiLogLevel.TW_FORCE:
                case TwApiLogLevel.TW_AUDIT:
                    LOG.Info(message);
                    break;
            }
        };

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Public entry to RtlMoveMemory, used by the password callbacks to fill native buffers.
        /// </summary>
        public static void twCopyMemory(IntPtr destination, IntPtr source, uint length)
        {
            CopyMemory(destination, source, length);
        }

        /// <summary>
        /// Creates the handler's GCHandle ahead of time so later property and service registrations
        /// reuse it; a null handler is ignored and the returned pointer is discarded.
        /// </summary>
        internal static void RegisterRequestHandler(IRequestHandler handler)
        {
            if (handler == null) { return; }

            ConvertToIntPtr(handler);
        }

        /// <summary>
        /// Shared by Initialize and Shutdown, so neither can run while the other is in progress.
        /// </summary>
        static readonly object _initLock = new object();
        static bool _isInitialized = false;

        /// <summary>
        /// Validates the configuration, then drives the native setup in a fixed order: logger,
        /// static properties, twApi_Initialize with or without proxy, optional encryption
        /// switch-off, API properties, callbacks, bind callback and tunnel manager deletion. A
        /// later call returns at once until Shutdown clears the flag, and any failure is logged,
        /// leaves the flag false and is rethrown.
        /// </summary>
        internal static void Initialize(ClientConfigurator config)
        {
            lock (_initLock)
            {
                try
                {
                    //if we're already initialized then return
                    if (_isInitialized)
                    {
                        // Returns without reading config, so new settings take effect only after
                        // Shutdown and another Initialize.
                        return;
                    }
                    if (string.IsNullOrEmpty(config.Uri))
                        throw new ArgumentException("The Uri property on the ClientConfigurator object cannot be null or empty.");

                    // The Uri constructor throws UriFormatException for a relative or malformed
                    // string; the catch below logs and rethrows it.
                    var uri = new Uri(config.Uri);
                    var host = uri.Host;
                    if (string.IsNullOrEmpty(host))
                        throw new ArgumentException("The Host fragment of the Uri property on the ClientConfigurator object cannot be null or empty.");

                    var port = uri.Port;
                    // Uri.Port reports -1 when the string gives no port and the scheme has no
                    // known default, which this replaces with ClientConfigurator.DefaultPort.
                    if (port < 1)
                    {
                        LOG.WarnFormat("The specified port number {0} is invalid. Using default port {1}.", port, ClientConfigurator.DefaultPort);
                        port = ClientConfigurator.DefaultPort;
                    }
                    // Uri never reports a port above 65535, so the conversion to ushort cannot
                    // overflow here.
                    var portNumber = Convert.ToUInt16(port);
                    var resource = uri.AbsolutePath;
                    if (string.IsNullOrEmpty(resource))
                    {
                        LOG.WarnFormat("The Resource fragment of the Uri property on the ClientConfigurator object cannot be null or empty. Using default resource {0}",
                            ClientConfigurator.DefaultResource);
                        resource = ClientConfigurator.DefaultResource;
                    }

                    SecurityClaims.TwPasswordDelegate appKeyCallback = null;
                    var claims = config.Claims;
                    if (claims != null
                        && claims.hasClaims()
                        && claims.getClaims().ContainsKey(RESTAPIConstants.PARAM_APPKEY_CALLBACK))
                    {
                        // The cast throws InvalidCastException if the claim holds something other
                        // than a TwPasswordDelegate.
                        appKeyCallback = (SecurityClaims.TwPasswordDelegate)claims.getClaims()[RESTAPIConstants.PARAM_APPKEY_CALLBACK];
                    }
                    if (appKeyCallback == null)
                    {
                        throw new ArgumentException("An appkey callback function must be specified in the ClientConfigurator's claims object.");
                    }

                    // Configured before any other native call, so messages the native library logs
                    // during initialization already reach log4net.
                    ConfigureTwApiLogger();

                    uint reconnectInterval = 0;
                    if (config.ReconnectInterval > 0)
                    {
                        // Values of 1000 or more are taken as milliseconds and smaller ones as
                        // seconds: 5 becomes 5000, 2500 stays 2500. Multiplying values below 1000
                        // by 1000 cannot overflow a uint.
                        reconnectInterval = config.ReconnectInterval >= 1000 ? config.ReconnectInterval : config.ReconnectInterval * 1000; //convert to milliseconds if set in seconds
                    }

                    // Must come before twApi_Initialize; it returns nothing, so a rejected setting
                    // goes unnoticed.
                    twW_SetStaticApiProperties(config.MaxMessageSize, 
                                                config.MessageTimeout, 
                                                config.PongTimeout, 
                                                config.StaleMsgCleanupRate, 
                                                config.StreamBlockSize, 
                                                config.OfflineMsgQueueSize, 
                                                config.OfflineMsgStoreDir, 
                                                config.MaxConnectDelay, 
                                                reconnectInterval, 
                                                config.MaxMessages, 
                                                config.SocketReadTimeout,
                                                new FileTransferInfo().StagingDir,
                                                config.SocketSendTimeout,
                                                Convert.ToByte(config.EnableTlsHostnameValidation));
                    
                    int initResult;
                    // Without proxy info the plain initializer is used; with it, the proxy user
                    // and password callback come from the proxy claims when present and are passed
                    // as null otherwise.
                    if (config.ProxyInfo == null)
                    {
                        //standard initialization
                        initResult = twApi_Initialize(host, portNumber, resource, appKeyCallback, config.getName(), config.MessageChunkSize, config.MessageFrameSize, Convert.ToByte(config.AutoReconnect));
                    }
                    else
                    {
                        ProxyInfo currProxyInfo = config.ProxyInfo; 
                        String userId = null;
                        SecurityClaims.TwPasswordDelegate proxyPasswordCallback = null;
                        var proxyClaims = currProxyInfo.Claims;
                        if (proxyClaims != null
                            && proxyClaims.hasClaims())
                        {
                            var claimsMap = proxyClaims.getClaims();
                            if(claimsMap.ContainsKey(RESTAPIConstants.PARAM_USERID))
                            {
                                userId = (String)claimsMap[RESTAPIConstants.PARAM_USERID];
                            }
                            if (claimsMap.ContainsKey(RESTAPIConstants.PARAM_PASSWORD_CALLBACK))
                            {
                                proxyPasswordCallback = (SecurityClaims.TwPasswordDelegate)claimsMap[RESTAPIConstants.PARAM_PASSWORD_CALLBACK];
                            }
                        }

                        //initialization with proxy info
                        initResult = twApi_InitializeWithProxy(host, portNumber, resource, appKeyCallback, config.getName(), config.MessageChunkSize, config.MessageFrameSize, Convert.ToByte(config.AutoReconnect),
                                                                currProxyInfo.Host, currProxyInfo.Port, userId, proxyPasswordCallback);
                    }
                    // Stops here on failure, so none of the later settings or callbacks are
                    // applied.
                    if (initResult != (int)TwApiStatus.TW_OK)
                    {
                        throw new TwApiException(initResult, "Error initializing the API.", LOG, "twApi_Initialize returned {0}.", initResult);
                    }

                    if (uri.Scheme.Equals("ws"))
                    {
                        LOG.InfoFormat("Disabling channel encryption based on Uri scheme, '{0}'", uri.Scheme);
                        twApi_DisableEncryption();
                    }

                    uint pingRate = 0;
                    if (config.IdlePingRate > 0)
                    {
                        // Same seconds-or-milliseconds rule as the reconnect interval: 30 becomes
                        // 30000, 1500 stays 1500.
                        pingRate = config.IdlePingRate >= 1000 ? config.IdlePingRate : config.IdlePingRate * 1000; //convert to milliseconds if set in seconds
                    }

                    // Missing certificate, key and X.509 settings are replaced by freshly
                    // constructed defaults, so the native call always gets an object to read from.
                    CertFileInfo serverCertFileInfo = (config.ServerCertFileInfo == null ? new CertFileInfo() : config.ServerCertFileInfo);
                    CertFileInfo clientCertFileInfo = (config.ClientCertFileInfo == null ? new CertFileInfo() : config.ClientCertFileInfo);
                    KeyFileInfo clientKeyFileInfo = (config.ClientKeyFileInfo == null ? new KeyFileInfo() : config.ClientKeyFileInfo);
                    // The password callback is looked up in the key file's claims even when the
                    // default KeyFileInfo is used, so those claims must contain the callback key.
                    SecurityClaims.TwPasswordDelegate clientKeyPasswordCallback =
                        (SecurityClaims.TwPasswordDelegate)clientKeyFileInfo.Claims.getClaims()[RESTAPIConstants.PARAM_PASSWORD_CALLBACK];
                    X509FieldsInfo x509FieldsInfo = (config.X509FieldsInfo == null ? new X509FieldsInfo() : config.X509FieldsInfo);

                    // A missing duty cycle configuration falls back to a default DutyCycleInfo.
                    DutyCycleInfo dutyCycleInfo = (config.DutyCycleInfo == null ? new DutyCycleInfo() : config.DutyCycleInfo);
                    // Runs after twApi_Initialize; on failure the native API stays initialized
                    // while the flag stays false.
                    initResult = twW_SetApiProperties(Convert.ToByte(config.AllowSelfSignedCertificates),           //unsigned char allowSelfSignedCert,
                                                      Convert.ToByte(config.DisableCertValidation),                 //unsigned char disableCertValidation,
                                                      x509FieldsInfo.Subject_cn,                                    //std::string x509FieldSubject_cn,
                                                      x509FieldsInfo.Subject_o,                                     //std::string x509FieldSubject_o,
                                                      x509FieldsInfo.Subject_ou,                                    //std::string x509FieldSubject_ou,
                                                      x509FieldsInfo.Issuer_cn,                                     //std::string x509FieldIssuer_cn,
                                                      x509FieldsInfo.Issuer_o,                                      //std::string x509FieldIssuer_o,
                                                      x509FieldsInfo.Issuer_ou,                                     //std::string x509FieldIssuer_ou,
                                                      serverCertFileInfo.FilePath,                                  //std::string serverCertFilePath,
                                                      serverCertFileInfo.CertType,                                  //int serverCertType,
                                                      clientCertFileInfo.FilePath,                                  //const std::string& clientCertFilePath,
                                                      clientKeyFileInfo.FilePath,                                   //const std::string& clientKeyFilePath,
                                                      clientKeyPasswordCallback,                                    //TW_PasswordDelegate clientKeyPasswordCallback,
                                                      clientKeyFileInfo.KeyType,                                    //int clientKeyType
                                                      pingRate,                                                     //unsigned int pingRate)
                                                      dutyCycleInfo.DutyCycle,                                      //unsigned char dutyCycle
                                                      dutyCycleInfo.Period,                                         //unsigned int dutyCyclePeriod
                                                      config.MaxMsgHandlerThreadCount,                              //unsigned int msgHandlerThreadCount
                                                      config.MaxApiTaskerThreadCount);                              //unsigned int apiTaskerThreadCount

                    if (initResult != (int)TwApiStatus.TW_OK)
                    {
                        throw new TwApiException(initResult, "Error configuring the API settings after initialization.", LOG, "twW_SetApiProperties returned {0}.", initResult);
                    }

                    // Registers the static delegates; the handler pointers registered later reach
                    // them as userdata.
                    initResult = twW_SetApiCallbackFunctions(OnConnected, OnClosed, OnAuthenticated, OnPropertyRead, OnPropertyWrite, OnServiceRequest);
                    if (initResult != (int)TwApiStatus.TW_OK)
                    {
                        throw new TwApiException(initResult, "Error configuring API callback functions.", LOG, "twW_SetApiCallbackFunctions returned {0}.", initResult);
                    }

                    // Registers OnBound with a null entity name.
                    initResult = twW_SetOnBindCallbackFunction(null, OnBound);
                    // Deletes any native tunnel manager as the last step of initialization.
                    twWTunnelManager_Delete();

                    // Set only after every step has succeeded.
                    _isInitialized = true;
                }
                catch(Exception e)
                {
                    LOG.Error("Error initializing the .NET SDK.", e);
                    // Reset, so a later call tries the whole sequence again.
                    _isInitialized = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Tears down in order: stop connecting, shut down file transfer and tunnels, delete the
        /// native API, then free the GCHandles. Any exception is logged and swallowed, so callers
        /// cannot tell a partial shutdown from a complete one.
        /// </summary>
        internal static void Shutdown()
        {
            lock (_initLock) // Prevent multiple initializations and shutdown.
            {
                try
                {
                    // Cleared first, so the next Initialize runs the full setup even if a later
                    // step here throws.
                    _isInitialized = false;
                    LOG.Debug("Shutdown called on API.");

                    StopConnectionAttempt();
                    FileTransferVirtualThing.ShutdownFileTransferManager();
                    TunnelManager.Instance.Shutdown();

                    // Handles are freed only after this call, since native code holds their
                    // pointers as userdata until the API is deleted.
                    twWApi_Delete();

                    lock (_handlesLock)
                    {
                        foreach (GCHandle handle in Handles)
                        {
                            // Each handle in the list is freed here and the list emptied under the
                            // same lock.
                            handle.Free();
                        }
                        Handles.Clear();
                    }


                    lock (_requestHandlerLock)
                    {
                        // Handles for request handlers are released only at shutdown; until then
                        // they keep each handler reachable.
                        foreach (GCHandle handle in RequestHandlers.Values)
                        {
                            handle.Free();
                        }
                        RequestHandlers.Clear();
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error("Error shutting down the .NET SDK.", ex);
                }
            }
        }

        /// <summary>
        /// Returns at once when already connected; otherwise it blocks in twApi_Connect and throws
        /// TwApiException on a failing status.
        /// </summary>
        internal static void Connect(uint timeout, short retries)
        {
            if (Convert.ToBoolean(twApi_isConnected()))
            {
                return;
            }

            // The short retries value widens to int unchanged, so -1 still reaches native code as
            // -1.
            int ret = twApi_Connect(timeout, retries);
            if (ret != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(ret, "Error opening connecting to Platform.", LOG,
                    "twApi_Connect returned {0}.", ret);
            }
        }

        /// <summary>
        /// Throws TwApiException on any failing status, including the one native code returns when
        /// already disconnected.
        /// </summary>
        internal static void Disconnect(string reason)
        {
            var ret = twApi_Disconnect(reason);
            if (ret != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(ret, "Error disconnecting from Platform.", LOG, "twApi_Disconnect returned {0}.", ret);
            }
        }
        /// <summary>
        /// Forwards to the native switch; Initialize also calls it itself for a ws URI.
        /// </summary>
        internal static void DisableEncryption()
        {
            twApi_DisableEncryption();
        }

        /// <summary>
        /// Native flag converted so that any nonzero byte means connected.
        /// </summary>
        internal static bool IsConnected()
        {
            return Convert.ToBoolean(twApi_isConnected());
        }

        /// <summary>
        /// Native flag converted the same way; nonzero means a connection attempt is running.
        /// </summary>
        internal static bool IsConnectionInProgress()
        {
            return Convert.ToBoolean(twApi_ConnectionInProgress());
        }

        /// <summary>
        /// Ignores the native status.
        /// </summary>
        internal static void StopConnectionAttempt()
        {
            twApi_StopConnectionAttempt();
        }

        /// <summary>
        /// A non-null ProxyInfo sets the proxy, taking the user and password callback from its
        /// claims when present; null clears any proxy. Each branch throws TwApiException when its
        /// native call fails.
        /// </summary>
        internal static void SetProxyInfo(ProxyInfo proxyInfo)
        {
            int ret = (int)TwApiStatus.TW_OK;
            if (proxyInfo != null)
            {
                String userId = null;
                SecurityClaims.TwPasswordDelegate proxyPasswordCallback = null;
                SecurityClaims proxyClaims = proxyInfo.Claims;
                if (proxyClaims != null
                    && proxyClaims.hasClaims())
                {
                    var claimsMap = proxyClaims.getClaims();
                    if (claimsMap.ContainsKey(RESTAPIConstants.PARAM_USERID))
                    {
                        userId = (String)claimsMap[RESTAPIConstants.PARAM_USERID];
                    }
                    if (claimsMap.ContainsKey(RESTAPIConstants.PARAM_PASSWORD_CALLBACK))
                    {
                        proxyPasswordCallback = (SecurityClaims.TwPasswordDelegate)claimsMap[RESTAPIConstants.PARAM_PASSWORD_CALLBACK];
                    }
                }
                ret = twApi_SetProxyInfo(proxyInfo.Host, proxyInfo.Port, userId, proxyPasswordCallback);

                if (ret != (int)TwApiStatus.TW_OK)
                {

                    throw new TwApiException(ret, "Error setting proxy configuration.", LOG, "twApi_SetProxyInfo return {0}.", ret);
                }
            }
            else
            {
                ret = twApi_ClearProxyInfo();

                if (ret != (int)TwApiStatus.TW_OK)
                {
                    throw new TwApiException(ret, "Error clearing proxy configuration.", LOG, "twApi_ClearProxyInfo return {0}.", ret);
                }
            }
        }

        /// <summary>
        /// Binds one thing without default services and throws TwApiException on every failing
        /// status; throwOnOfflineSave is not consulted here.
        /// </summary>
        internal static void BindThing(string entityName, bool throwOnOfflineSave)
        {
            //register with auto register binds. No adding custom services.  Don't need to register any services if no messages
            //will be sent from Server to the SDK-based Edge Thing (property reads, setting FileRepository, invoking services, etc).

            var ret = twApi_BindThingWithoutDefaultServices(entityName); //register properties, exclude default services

            if (ret != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(ret, "Error binding VirtualThing.", LOG, "twApi_BindThing returned {0}. ThingName: {1}", ret, entityName);
            }
        }

        /// <summary>
        /// Binds the whole list in one native call; things must not be null, and throwOnOfflineSave
        /// is not consulted.
        /// </summary>
        internal static void BindThings(List<string> things, bool throwOnOfflineSave)
        {
            //register with auto register binds. No adding custom services.  Don't need to register any services if no messages
            //will be sent from Server to the SDK-based Edge Thing (property reads, setting FileRepository, invoking services, etc).

            var ret = twWApi_BindThingsWithoutDefaultServices(things.ToArray(), things.Count); //register properties, exclude default services

            if (ret != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(ret, "Error binding VirtualThings.", LOG, "twApi_BindThings returned {0}.", ret);
            }
        }

        /// <summary>
        /// Unbinds one thing; ShouldThrow lets an offline-store result pass unless
        /// throwOnOfflineSave is set.
        /// </summary>
        internal static void UnbindThing(string entityName, bool throwOnOfflineSave)
        {
            var ret = twApi_UnbindThing(entityName);

            if (ShouldThrow(ret, throwOnOfflineSave))
            {
                throw new TwApiException(ret, "Error unbinding VirtualThing.", LOG, "twApi_UnbindThing returned {0}. ThingName: {1}", ret, entityName);
            }
        }

        /// <summary>
        /// Registers a thing's property definitions with native code, with the client's GCHandle
        /// pointer as userdata so reads and writes reach that handler. A null thing returns without
        /// registering anything.
        /// </summary>
        internal static void RegisterProperties(VirtualThing thing, IRequestHandler client, bool throwOnOfflineSave)
        {
            if (thing == null)
            {
                return;
            }

            // One packed struct per property definition, in the order the definitions' Values
            // collection yields them.
            var propInfos = thing.getThingShape().getPropertyDefinitions().Values.Select(def => new twWPropertyRegInfo()
                {
                    propertyName = def.getName(),
                    propertyDescription = def.getDescription(),
                    propertyPushType = def.getDataChangeType().name(),
                    propertyPushThreshold = def.getDataChangeThreshold(),
                    propertyType = def.getBaseType().code()
                }).ToArray();

            LOG.InfoFormat("Registering {0} Properties for ThingName: {1}", propInfos.Count(), thing.getBindingName());
            // Reuses the handler's existing GCHandle if it has one, so repeated registrations do
            // not create more handles.
            IntPtr asPtr = ConvertToIntPtr(client);

            int regResult = 0;
            // regList is a copy sharing listPtr, so the native call reads the same unmanaged
            // array, and the using block frees that array right after the call returns.
            using (twWRegInfoList regProps = new twWRegInfoList(propInfos))
            {
                twWRegInfoList regList = regProps;
                regResult = twWApi_RegisterProperties(QuararexEntityTypes.Things.code(), thing.getBindingName(), ref regList, asPtr);
            }

            // An offline-store result throws only when throwOnOfflineSave is set; any other
            // failure always throws.
            if (ShouldThrow(regResult, throwOnOfflineSave))
            {
                throw new TwApiException(regResult, "Error registering Properties for VirtualThing.", LOG, "twWApi_RegisterProperties returned {0}. ThingName: {1}", regResult, thing.getBindingName());
            }

        }

        /// <summary>
        /// Registers a thing's service definitions with their input and output data shapes
        /// serialized into temporary CoTaskMem buffers, which are freed after the native call. A
        /// null thing returns without registering anything.
        /// </summary>
        internal static void RegisterServices(VirtualThing thing, IRequestHandler handler, bool throwOnOfflineSave)
        {
            if (thing == null)
            {
                return;
            }
            var servInfos = thing.getThingShape().getServiceDefinitions().Values.Select(def =>
            {
                // The result type supplies both the output base type code and the output data
                // shape.
                FieldDefinition outputDef = def.getResultType();
                IntPtr inputPtr = IntPtr.Zero;
                IntPtr outputPtr = IntPtr.Zero;
                int inputLen = 0;
                int outputLen = 0;

                //Serialize Input Shape
                using (MemoryStream memstr = new MemoryStream())
                {
                    DataShapeDefinition dsd = def.getInputDataShape();
                    if (dsd != null)
                    {
                        DataShapeSerializer.toBinary(memstr, dsd);
                        byte[] buffer = memstr.ToArray();

                        inputLen = buffer.Length;
                        inputPtr = Marshal.AllocCoTaskMem(inputLen);
                        Marshal.Copy(buffer, 0, inputPtr, inputLen);
                    }

                    // Empties the stream so the output shape is not appended to the input shape
                    // bytes.
                    ClearStream(memstr);

                    //Serialize Result Shape
                    dsd = outputDef.getLocalDataShape();
                    // A result without a local data shape leaves the output pointer zero and its
                    // length 0.
                    if (dsd != null)
                    {
                        DataShapeSerializer.toBinary(memstr, dsd);
                        byte[] buffer = memstr.ToArray();

                        outputLen = buffer.Length;
                        outputPtr = Marshal.AllocCoTaskMem(outputLen);
                        Marshal.Copy(buffer, 0, outputPtr, outputLen);
                    }
                }

                // Struct copied into the array; its shape pointers are freed from this copy after
                // registration.
                return new twWServiceRegInfo()
                {
                    serviceName = def.getName(),
                    serviceDescription = def.getDescription(),
                    inputDataShapeBytesPtr = inputPtr,
                    inputDataShapeLength = inputLen,
                    outputType = outputDef.getBaseType().code(),
                    outputDataShapeBytesPtr = outputPtr,
                    outputDataShapeLength = outputLen
                };
            }).ToArray();

            LOG.InfoFormat("Registering {0} Services for ThingName: {1}", servInfos.Count(), thing.getBindingName());


            IntPtr asPtr = ConvertToIntPtr(handler);

            int regResult;
            using (twWRegInfoList regServs = new twWRegInfoList(servInfos))
            {
                twWRegInfoList regList = regServs;
                // The final 1 is the autoRegisterStandardServices flag.
                regResult = twWApi_RegisterServices(QuararexEntityTypes.Things.code(), thing.getBindingName(), ref regList, asPtr, 1);

                // Freed after the native call returns, so native code must not keep these pointers
                // beyond the registration.
                foreach (var s in servInfos)
                {
                    if (s.inputDataShapeBytesPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(s.inputDataShapeBytesPtr);
                    }

                    if (s.outputDataShapeBytesPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(s.outputDataShapeBytesPtr);
                    }
                }
            }

            // Same offline-store rule as RegisterProperties.
            if (ShouldThrow(regResult, throwOnOfflineSave))
            {
                throw new TwApiException(regResult, "Error registering Services for VirtualThing.", LOG, "twWApi_RegisterServices returned {0}. ThingName: {1}", regResult, thing.getBindingName());
            }

        }

        /// <summary>
        /// Reads one property into an IPrimitiveType; a block returned by native code is decoded
        /// and freed even when the status is a failure, and the status check runs afterwards.
        /// </summary>
        internal static void ReadProperty(QuararexEntityTypes entityType, string entityName, string propertyName, out IPrimitiveType result, int timeout, bool forceConnect, bool throwOnOfflineSave)
        {
            IntPtr resultPtr = IntPtr.Zero;
            result = null;

            int ret = twWApi_ReadProperty(entityType.code(), entityName, propertyName, ref resultPtr, timeout, Convert.ToByte(forceConnect));
            // true frees both the block struct and its bytes after decoding, since native code
            // allocated them for this call.
            if (resultPtr != IntPtr.Zero)
            {
                using (DataBlockToObjectConverter converter = new DataBlockToObjectConverter(resultPtr, true))
                {
                    result = converter.GetObject<IPrimitiveType>();
                }
            }

            if (ShouldThrow(ret, throwOnOfflineSave))
            {
                throw new TwApiException(ret, "Error invoking ReadProperty for Entity.", LOG, "twWApi_ReadProperty returned {0}. EntityType: {1} EntityName: {2} PropertyName: {3}", ret, entityType.name(), entityName, propertyName);
            }
        }

        /// <summary>
        /// Copies the parameter table into CoTaskMem memory for the call and frees it when the
        /// using block ends; a null table still sends a pointer to an empty block.
        /// </summary>
        internal static void WriteProperty(QuararexEntityTypes entityType, string entityName, string propertyName, InfoTable parameters, int timeout, bool forceConnect, bool throwOnOfflineSave)
        {
            Int32 ret = 0;
            using (DataBlockFromCopiedObjectConverter dataBlock = new DataBlockFromCopiedObjectConverter(parameters))
            {
                ret = twWApi_WriteProperty(entityType.code(), entityName, propertyName, dataBlock.DataBlockPtr, timeout, Convert.ToByte(forceConnect));
            }

            if (ShouldThrow(ret, throwOnOfflineSave))
            {
                throw new TwApiException(ret, "Error invoking WriteProperty for Entity.", LOG, "twWApi_WriteProperty returned {0}. EntityType: {1} EntityName: {2} PropertyName: {3}", ret, entityType.name(), entityName, propertyName);
            }
        }

        /// <summary>
        /// Sends the parameter table as in WriteProperty and decodes any result block into an
        /// InfoTable, freeing it, before checking the status.
        /// </summary>
        internal static void InvokeService(QuararexEntityTypes entityType, string entityName, string service, InfoTable parameters, out InfoTable result, int timeout, bool forceConnect, bool throwOnOfflineSave)
        {
            IntPtr resultPtr = IntPtr.Zero;
            result = null;

            int ret = 0;
            using (DataBlockFromCopiedObjectConverter dataBlock = new DataBlockFromCopiedObjectConverter(parameters))
            {
               // The parameter copy is disposed as soon as the call returns, before the result
               // block is read.
               ret = twWApi_InvokeService(entityType.code(), entityName, service, dataBlock.DataBlockPtr, ref resultPtr, timeout, Convert.ToByte(forceConnect));
            }

            if (resultPtr != IntPtr.Zero)
            {
                using (DataBlockToObjectConverter converter = new DataBlockToObjectConverter(resultPtr, true))
                {
                    // A result that decodes to a primitive rather than a table leaves result null,
                    // because GetObject returns default on a type mismatch.
                    result = converter.GetObject<InfoTable>();
                }
            }

            if (ShouldThrow(ret, throwOnOfflineSave))
            {
                throw new TwApiException(ret, "Error invoking Service for Entity.", LOG, "twWApi_InvokeService returned {0}. EntityType: {1} EntityName: {2} ServiceName: {3}", ret, entityType.name(), entityName, service);
            }
        }

        /// <summary>
        /// Sends the event parameters the same way WriteProperty sends its table.
        /// </summary>
        internal static void FireEvent(QuararexEntityTypes entityType, string entityName, string eventName, InfoTable parameters, int timeout, bool forceConnect, bool throwOnOfflineSave)
        {
            Int32 ret = 0;
            using (DataBlockFromCopiedObjectConverter dataBlock = new DataBlockFromCopiedObjectConverter(parameters))
            {
                ret = twWApi_FireEvent(entityType.code(), entityName, eventName, dataBlock.DataBlockPtr, timeout, Convert.ToByte(forceConnect));
            }

            if (ShouldThrow(ret, throwOnOfflineSave))
            {
                throw new TwApiException(ret, "Error invoking FireEvent for Entity.", LOG, "twWApi_FireEvent returned {0}. EntityType: {1} EntityName: {2} EventName: {3}", ret, entityType.name(), entityName, eventName);
            }
        }

        /// <summary>
        /// Returns null when native code supplies no description; otherwise an ANSI copy of the
        /// text.
        /// </summary>
        internal static string MessageForErrorCode(int code)
        {
            IntPtr messagePtr = IntPtr.Zero;
            String messageString = null;
            twW_DescriptionForErrorCode(code, ref messagePtr);

            if (messagePtr != IntPtr.Zero)
            {
                messageString = Marshal.PtrToStringAnsi(messagePtr);
            }

            return messageString;
        }

        /// <summary>
        /// Turns an object into the userdata pointer passed to native code. Request handlers get
        /// one GCHandle each, stored and reused; any other object gets a new handle on every call,
        /// added to Handles.
        /// </summary>
        private static IntPtr ConvertToIntPtr(object obj)
        {
            GCHandle handle;
            if (obj is IRequestHandler)
            {
                IRequestHandler requestHandler = (IRequestHandler)obj;
                lock (_requestHandlerLock)
                {
                    if (RequestHandlers.ContainsKey(requestHandler))
                    {
                        handle = RequestHandlers[requestHandler];
                    }
                    else
                    {
                        // A normal (not pinned) handle, so the handler is kept reachable while the
                        // GC may still move it; GCHandle.ToIntPtr stays valid either way.
                        handle = GCHandle.Alloc(obj);
                        RequestHandlers.Add(requestHandler, handle);
                    }
                }
            }
            else
            {
                handle = GCHandle.Alloc(obj);
                lock (_handlesLock)
                {
                    Handles.Add(handle);
                }
            }

            return GCHandle.ToIntPtr(handle);
        }

        /// <summary>
        /// Turns a userdata pointer back into an object of type T. A zero pointer or a target of
        /// another type gives default(T); handles of non-handler objects listed in Handles are
        /// freed after unwrapping.
        /// </summary>
        private static T ConvertToObject<T>(IntPtr ptrToUnwrap)
        {
            T result = default(T);
            if (ptrToUnwrap == IntPtr.Zero)
            {
                return result;
            }

            // FromIntPtr needs a pointer made by GCHandle.ToIntPtr, such as the ones
            // ConvertToIntPtr returns.
            GCHandle handle = GCHandle.FromIntPtr(ptrToUnwrap);
            if (!(handle.Target is T))
            {
                return result;
            }

            result = (T)handle.Target;

            // request handlers stay allocated until shutdown, other objects are released once unwrapped
            if (!(result is IRequestHandler) && Handles.Contains(handle))
            {
                // Frees the handle; the entry stays in Handles.
                lock (_handlesLock)
                {
                    handle.Free();
                }
            }

            return result;
        }

        /// <summary>
        /// Hands native code a level matching log4net's current threshold and the OnLog delegate; a
        /// failing status becomes a TwApiException, which Initialize logs and rethrows.
        /// </summary>
        private static void ConfigureTwApiLogger()
        {
            // Verbose native logging is turned on exactly when log4net has Debug enabled.
            bool isVerbose = LOG.IsDebugEnabled;

            int ret = twW_SetLoggerProperties(ConvertLog4NetLevelToTwApiLogLevel(LOG), Convert.ToByte(isVerbose), OnLog);
            if (ret != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(ret, "Error configuring API logger properties.", LOG, "twW_SetLoggerProperties returned {0}.", ret);
            }
        }

        /// <summary>
        /// Picks the most detailed native level the logger will accept: Debug enabled gives
        /// TW_TRACE, Info gives TW_INFO, Warn gives TW_WARN, anything else TW_ERROR. TW_DEBUG is
        /// never chosen, so Debug logging also receives native trace lines.
        /// </summary>
        private static TwApiLogLevel ConvertLog4NetLevelToTwApiLogLevel(ILog logger)
        {
            if (logger.IsDebugEnabled)
            {
                return TwApiLogLevel.TW_TRACE;
            }
            if (logger.IsInfoEnabled)
            {
                return TwApiLogLevel.TW_INFO;
            }
            if (logger.IsWarnEnabled)
            {
                return TwApiLogLevel.TW_WARN;
            }

            return TwApiLogLevel.TW_ERROR;
        }

        /// <summary>
        /// Maps a SourceLevels value to a native level; Verbose and All give TW_TRACE with verbose
        /// on, and values with no case, such as Off or Critical, keep TW_FORCE with verbose off.
        /// </summary>
        private static TwApiLogLevel ConvertLogSourceLevelToTwApiLogLevel(System.Diagnostics.SourceLevels logLevel, out bool isVerboseSetting)
        {
            TwApiLogLevel level = TwApiLogLevel.TW_FORCE;
            isVerboseSetting = false;

            switch (logLevel)
            {
                case System.Diagnostics.SourceLevels.All:
                case System.Diagnostics.SourceLevels.Verbose:
                    level = TwApiLogLevel.TW_TRACE;
                    isVerboseSetting = true;
                    break;
                case System.Diagnostics.SourceLevels.Information:
                    level = TwApiLogLevel.TW_INFO;
                    break;
                case System.Diagnostics.SourceLevels.Warning:
                    level = TwApiLogLevel.TW_WARN;
                    break;
                case System.Diagnostics.SourceLevels.Error:
                    level = TwApiLogLevel.TW_ERROR;
                    break;
            }

            return level;
        }

        /// <summary>
        /// Maps a native level to a TraceEventType; FORCE and AUDIT become Critical, and an unknown
        /// value stays Verbose.
        /// </summary>
        private static System.Diagnostics.TraceEventType ConvertTwApiLogLevelToTraceEventType(TwApiLogLevel logLevel)
        {
            System.Diagnostics.TraceEventType eventType = System.Diagnostics.TraceEventType.Verbose;

            switch (logLevel)
            {
                case TwApiLogLevel.TW_TRACE:
                case TwApiLogLevel.TW_DEBUG:
                    eventType = System.Diagnostics.TraceEventType.Verbose;
                    break;
                case TwApiLogLevel.TW_INFO:
                    eventType = System.Diagnostics.TraceEventType.Information;
                    break;
                case TwApiLogLevel.TW_WARN:
                    eventType = System.Diagnostics.TraceEventType.Warning;
                    break;
                case TwApiLogLevel.TW_ERROR:
                    eventType = System.Diagnostics.TraceEventType.Error;
                    break;
                case TwApiLogLevel.TW_FORCE:
                case TwApiLogLevel.TW_AUDIT:
                    eventType = System.Diagnostics.TraceEventType.Critical;
                    break;
            }

            return eventType;
        }

        /// <summary>
        /// Zeros the whole underlying buffer, including capacity past the current length, then
        /// resets position and length so the stream can be reused from empty.
        /// </summary>
        private static void ClearStream(MemoryStream source)
        {
            byte[] buffer = source.GetBuffer();
            Array.Clear(buffer, 0, buffer.Length);
            source.Position = 0;
            source.SetLength(0);
        }

        /// <summary>
        /// Status that ShouldThrow treats as a save to the offline message store.
        /// </summary>
        internal const int TW_WROTE_TO_OFFLINE_MSG_STORE = 308;

        /// <summary>
        /// Decides whether a status becomes an exception: TW_OK never does, 308 does only when
        /// throwOnOfflineSave is true, and every other code does. Example: 308 with false returns
        /// false, 308 with true returns true.
        /// </summary>
        private static bool ShouldThrow(int code, bool throwOnOfflineSave)
        {
            if (code == (int)TwApiStatus.TW_OK)
            {
                return false;
            }

            return code != TW_WROTE_TO_OFFLINE_MSG_STORE || throwOnOfflineSave;
        }

        /// <summary>
        /// Exposes a data block whose pointer refers to a pinned managed byte array instead of a
        /// CoTaskMem copy; the pointer is valid only until Dispose frees the pin.
        /// </summary>
        private class DataBlockFromPinnedObjectConverter : IDisposable
        {
            #region Auto Properties

            private bool _isDisposed;

            private readonly bool _isPrimitive;

            private object _objectToTransfer;

            private GCHandle _pinnedArray;

            private twWDataBlock? _dataBlock;
            /// <summary>
            /// Serializes once on first access and caches the block; an empty serialization pins
            /// nothing and returns a default block with a zero pointer.
            /// </summary>
            public twWDataBlock DataBlock { get
            {
                if (_dataBlock == null && _objectToTransfer != null)
                {
                    byte[] bytes;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        if (_isPrimitive)
                        {
                            BaseTypes.WritePrimitiveToStream(ms, (IPrimitiveType)_objectToTransfer);
                        }
                        else
                        {
                            InfoTable.toBinary(ms, (InfoTable)_objectToTransfer);
                        }
                        bytes = ms.ToArray();
                    }

                    if (bytes.Length != 0)
                    {
                        // Pinned so the GC cannot move the array while native code reads it
                        // through the pointer.
                        _pinnedArray = GCHandle.Alloc(bytes, GCHandleType.Pinned);

                        IntPtr bytesPtr = _pinnedArray.AddrOfPinnedObject();
                        _dataBlock = new twWDataBlock(Convert.ToByte(_isPrimitive), bytesPtr, bytes.Length);
                    }

                }

                // A default struct has Length 0 and a zero pointer.
                return _dataBlock ?? new twWDataBlock();
            } }

            #endregion

            #region Constructors

            private DataBlockFromPinnedObjectConverter()
            {
            }

            public DataBlockFromPinnedObjectConverter(IPrimitiveType primitive)
            {
                _objectToTransfer = primitive;
                _isPrimitive = true;
            }

            public DataBlockFromPinnedObjectConverter(InfoTable infoTable)
            {
                _objectToTransfer = infoTable;
                _isPrimitive = false;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Frees the pin only if one was made; a second call returns at once.
            /// </summary>
            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                _objectToTransfer = null;

                if (_pinnedArray.IsAllocated)
                    _pinnedArray.Free();
                _dataBlock = null;
                _isDisposed = true;
            }

            #endregion
        }

        /// <summary>
        /// Exposes a data block backed by CoTaskMem copies: the serialized bytes and the marshaled
        /// struct. Both are allocated on first access and freed in Dispose, so the pointer must not
        /// be used after the using block ends.
        /// </summary>
        private class DataBlockFromCopiedObjectConverter : IDisposable
        {
            #region Auto Properties

            private bool _isDisposed;

            private readonly bool _isPrimitive;

            private object _objectToTransfer;

            private twWDataBlock? _dataBlock;
            /// <summary>
            /// Cached, so the bytes are allocated once even though DataBlockPtr reads this property
            /// twice; without the cache the second read would make another unfreed allocation.
            /// </summary>
            public twWDataBlock DataBlock
            {
                get
                {
                    if (_dataBlock == null && _objectToTransfer != null)
                    {
                        _dataBlock = _isPrimitive ? new twWDataBlock((IPrimitiveType)_objectToTransfer) : new twWDataBlock((InfoTable)_objectToTransfer);
                    }

                    return _dataBlock ?? new twWDataBlock();
                }
            }

            private IntPtr? _dataBlockPtr;
            /// <summary>
            /// Allocates the marshaled struct on first access and caches it; a null source still
            /// yields a pointer to a default block.
            /// </summary>
            public IntPtr DataBlockPtr
            {
                get
                {
                    if (_dataBlockPtr == null)
                    {
                        _dataBlockPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(DataBlock));
                        Marshal.StructureToPtr(DataBlock, _dataBlockPtr.Value, false);
                    }

                    return _dataBlockPtr ?? IntPtr.Zero;
                }
            }

            #endregion

            #region Constructors

            private DataBlockFromCopiedObjectConverter()
            {
            }

            public DataBlockFromCopiedObjectConverter(IPrimitiveType primitive)
            {
                _objectToTransfer = primitive;
                _isPrimitive = true;
            }

            public DataBlockFromCopiedObjectConverter(InfoTable infoTable)
            {
                _objectToTransfer = infoTable;
                _isPrimitive = false;
            }

            #endregion


            #region Methods

            /// <summary>
            /// Frees the byte buffer and the struct memory, skipping zero pointers; a second call
            /// returns at once.
            /// </summary>
            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                _objectToTransfer = null;
                if (_dataBlock != null)
                {
                    var db = _dataBlock.Value;
                    if (db.BytesPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(db.BytesPtr);
                    }
                }

                if (_dataBlockPtr != null)
                {
                    var dbPtr = _dataBlockPtr.Value;
                    if (dbPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(dbPtr);
                    }
                }

                _isDisposed = true;
            }

            #endregion
        }

        /// <summary>
        /// Reads a native block struct, copies its bytes into a managed array, frees the native
        /// memory if asked, and decodes the bytes as a primitive or an InfoTable according to the
        /// block's flag.
        /// </summary>
        private class DataBlockToObjectConverter : IDisposable
        {
            #region Auto Properties

            private bool _isDisposed;

            public bool IsPrimitive { get; private set; }

            private object _object;

            #endregion

            #region Constructors

            private DataBlockToObjectConverter()
            {
            }

            /// <param name="unmanagedDataBlockPtr">
            /// This is a pointer to a structure that was returned from an unmanaged function call. This structure will have been allocated using
            /// the AllocCoTaskMem() method and must be freed using the FreeCoTaskMem() method.
            /// </param>
            public DataBlockToObjectConverter(IntPtr unmanagedDataBlockPtr, bool shouldFreeBlockPrt)
            {
                // A zero pointer leaves the converter empty, so GetObject returns default(T).
                if (unmanagedDataBlockPtr == IntPtr.Zero)
                {
                    return;
                }

                // Reads the struct by value; the bytes it points to are copied next.
                var dataBlock = (twWDataBlock)Marshal.PtrToStructure(unmanagedDataBlockPtr, typeof(twWDataBlock));
                byte[] dataBytes = new byte[dataBlock.Length];
                
                // Copying happens before the optional free, so decoding never touches native
                // memory that has been released.
                Marshal.Copy(dataBlock.BytesPtr, dataBytes, 0, dataBlock.Length);
                IsPrimitive = Convert.ToBoolean(dataBlock.IsPrimitive);

                //free blocks once retrieved
                if (shouldFreeBlockPrt)
                {
                    // Both the bytes and the struct are freed, so the native producer must
                    // allocate each separately with CoTaskMem.
                    Marshal.FreeCoTaskMem(dataBlock.BytesPtr);
                    Marshal.FreeCoTaskMem(unmanagedDataBlockPtr);
                }

                // The decoder reads from the managed copy; IsPrimitive selects the primitive
                // reader, otherwise the table reader.
                using (MemoryStream dataBytesStream = new MemoryStream(dataBytes))
                {
                    _object = IsPrimitive
                                     ? (object)BaseTypes.ReadPrimitiveFromStream(dataBytesStream)
                                     : InfoTable.fromBinary(dataBytesStream);
                }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Returns the decoded object when it is a T, otherwise default(T), so asking for an
            /// InfoTable from a primitive block yields null.
            /// </summary>
            public T GetObject<T>()
            {
                T retObject = default(T);

                if (_object is T)
                {
                    retObject = (T)_object;
                }

                return retObject;
            }

            /// <summary>
            /// Drops the decoded object reference; no unmanaged memory is held by this converter
            /// after construction.
            /// </summary>
            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                _object = null;
                IsPrimitive = false;
                _isDisposed = true;
            }

            #endregion
        }

        /// <summary>
        /// Used to serialize a list of registration structures to a native structure for registering with the native library.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        private struct twWRegInfoList : IDisposable
        {
            /// <summary>
            /// Number of structs in listPtr; 0 with a zero pointer for an empty or null input.
            /// </summary>
            public int length;
            public IntPtr listPtr;

            /// <summary>
            /// Copies property registration structs into one unmanaged array.
            /// </summary>
            public twWRegInfoList(twWPropertyRegInfo[] props)
            {
                length = 0;
                listPtr = IntPtr.Zero;
                Init(props);
            }

            /// <summary>
            /// Same as the property constructor, for service registration structs.
            /// </summary>
            public twWRegInfoList(twWServiceRegInfo[] props)
            {
                length = 0;
                listPtr = IntPtr.Zero;
                Init(props);
            }

            /// <summary>
            /// Allocates size × length bytes and writes each struct at its own offset. Example:
            /// three property structs of 36 bytes in a 64-bit process use 108 bytes, at offsets 0,
            /// 36 and 72.
            /// </summary>
            private void Init<T>(T[] list)
            {
                if (list == null || list.Length == 0)
                {
                    return;
                }

                length = list.Length;

                // Size of the first element serves for all of them, which holds because every
                // element has the same type.
                int size = Marshal.SizeOf(list[0]);
                IntPtr arrayList = listPtr = Marshal.AllocCoTaskMem(size * length);

                //Copy all structs over to list pointer
                foreach (var l in list)
                {
                    Marshal.StructureToPtr(l, arrayList, false);
                    // Advances by the packed struct size, matching the layout native code reads.
                    arrayList = new IntPtr((long)arrayList + size);
                }


            }

            /// <summary>
            /// Frees the array; FreeCoTaskMem does nothing for the zero pointer left by an empty
            /// list.
            /// </summary>
            public void Dispose()
            {
                Marshal.FreeCoTaskMem(listPtr);
            }
        }

        #endregion
    }
}
