/*
 * Runs the message protocol of a scripting IPC server for each client that a pluggable transport
 * accepts. Start hands HandleMessages to the transport, which calls it once per connection.
 * HandleMessages does a HELLO exchange and opens one session from the factory. It then loops over
 * CONNECT attempts, each negotiating protocol version and value encoding before entering a command
 * loop. ProcessCommands reads one message at a time and dispatches requests (disconnect, static
 * call, object call) and notifications (dropping instance ids) to handlers, which forward work to
 * the session and answer with the request's cookie. Handshake, request and notification counters
 * are reported on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using calnera.scripting.ipc.protocol;
using calnera.scripting.ipc.protocolhelper;
using calnera.scripting.ipc.protocolhelper.contracts;
using calnera.scripting.ipc.server.commands;
using calnera.scripting.ipc.server.contracts;

namespace calnera.scripting.ipc.server
{
    // for a very simple, but effective, multithreading server design, see
    // https://msdn.microsoft.com/en-us/library/fx6588te%28v=vs.110%29.aspx
    // "Using an Asynchronous Server Socket"
    // I can't do async due to lack of efficient async stream reading
    // it's blocking (everything is blocking here in sockets)

    internal class IPCServer : IDisposable
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(IPCServer));

        /// <summary>
        /// Raised after a CONNECT is accepted, with the name the client sent in it.
        /// </summary>
        public event Action<IServerConnection, string> ClientConnected;
        /// <summary>
        /// Raised with a null exception after the command loop ends through DISCONNECT, or with the
        /// exception that ended the loop.
        /// </summary>
        public event Action<IServerConnection, Exception> ClientDisconnect;

        private readonly IServerTransport transport;
        /// <summary>
        /// Called once per connection after HELLO succeeds. The session it returns is shared by
        /// every CONNECT round on that connection and is disposed when HandleMessages exits.
        /// </summary>
        private readonly Func<ICallVision4dSession> createVision4dConnector;
        private readonly string serverName;
        /// <summary>
        /// Incremented with plain ++ by the connection handlers and only read when Dispose logs
        /// them.
        /// </summary>
        private int statHandshakes, statRequests, statNotifications;

        /// <summary>
        /// Maps the raw encoding id from a CONNECT request to a factory that builds an encoder from
        /// the list of types whose type converter is to be skipped. Only the Json id is registered,
        /// so any other id is answered with UnsupportedEncodingType.
        /// </summary>
        private readonly Dictionary<ushort, Func<Type[], IValueEncoder>> encodingFactories
            = new Dictionary<ushort, Func<Type[], IValueEncoder>>();

        public IPCServer(IServerTransport transport, Func<ICallVision4dSession> createVision4dConnector)
        {
            this.transport = transport;
            this.createVision4dConnector = createVision4dConnector;
            // The key is the numeric value of ConnectEncodingType.Json, so it matches the ushort
            // read straight from the CONNECT message.
            encodingFactories[(ushort)ConnectEncodingType.Json] =
                (ignoreTypeConverterOnTheseTypes) =>
                    new protocolhelper.encoder.JsonEncoder(ignoreTypeConverterOnTheseTypes);
            // Fixed identity text sent back in every CONNECT response, whether the client is
            // accepted or rejected.
            serverName =
                "IPC Server Version=4.6.0.33436 BuildId=tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
        }

        /// <summary>
        /// HandleMessages runs on whatever thread the transport uses for an accepted connection, so
        /// one IPCServer can serve several connections.
        /// </summary>
        public void Start(string connectionString)
        {
            Log.InfoFormat("{0} waiting for incoming connections... on '{1}'", transport.GetType().Name, connectionString);
            transport.StartServer(connectionString, HandleMessages);
        }

        /// <summary>
        /// Counters are logged before the transport is disposed, so the totals cover the
        /// connections handled up to this point.
        /// </summary>
        public void Dispose()
        {
            Log.InfoFormat("Call Statistics: handshakes={0} requests={1} notifications={2}", statHandshakes, statRequests, statNotifications);
            transport.Dispose();
        }

        /// <summary>
        /// Drives one connection from HELLO to its end. It returns normally only when a read fails
        /// after a DISCONNECT was processed. Every other failure propagates as an exception to the
        /// transport, which reports it as a connection error.
        /// </summary>
        private void HandleMessages(IServerConnection conn)
        {
            // Inclusive range of accepted client protocol versions: a CONNECT with 100 or 101
            // passes, while 99 or 102 gets UnsupportedProtocolVersion.
            const ushort protocolVersionLow = 100;
            const ushort protocolVersionHigh = 101;

            Log.Debug("Starting handshake: expecting HELLO");

            ServerCodec codec = new ServerCodec(conn);
            ServerMessages commands = new ServerMessages(codec);

            byte[] rawRequestBytes;
            // HELLO must arrive within 5 seconds and be at most 100 bytes. Otherwise the read
            // throws and the connection ends before any session is created.
            codec.ReceiveRequest(TimeSpan.FromSeconds(5), maxPacketSizeForRead: 100, out rawRequestBytes,
                hintForExpected: "HELLO request");
            ushort requestHandshakeVersion;
            // The version taken from the HELLO request is echoed in the HELLO response.
            commands.VerifyHelloRequest(rawRequestBytes, out requestHandshakeVersion);
            commands.SendHelloResponse(requestHandshakeVersion);

            // The session exists only after a valid HELLO, and the using block disposes it whether
            // the handler returns or throws.
            using (ICallVision4dSession vision4dConnector = createVision4dConnector())
            {
                Log.Debug("Handshake: expecting CONNECT");
                // Set by HandleRequest when DISCONNECT is answered, and never reset. It marks a
                // later failed read as the normal end of the connection.
                bool disconnectReceivedBefore = false;
                // A round ends either with a rejected CONNECT or with a finished command loop;
                // both lead back to waiting up to 5 seconds for another CONNECT.
                while (true) // can be multiple CONNECT
                {
                    byte[] receivedMessage;
                    try
                    {
                        // client must send CONNECT (=approval)
                        codec.ReceiveRequest(TimeSpan.FromSeconds(5), maxPacketSizeForRead: 1024, out receivedMessage,
                            hintForExpected: "CONNECT request");
                    }
                    catch
                    {
                        // The catch takes any exception from the read, so once DISCONNECT was
                        // seen, a 5-second silence ends the handler quietly just like a closed
                        // connection.
                        if (disconnectReceivedBefore)
                        {
                            // prevent hard exception ("connection closed when trying to receive header") because this is perfectly OK on client side after sending "Disconnect"
                            return;
                        }
                        else
                            throw;
                    }

                    ushort cookie;
                    ushort suggesteduVersion;
                    ushort suggestedEnv;
                    string clientName;
                    commands.VerifyConnectRequest(receivedMessage, out cookie, out suggesteduVersion, out suggestedEnv,
                        out clientName);

                    // A rejected CONNECT keeps both the connection and the session open.
                    if (suggesteduVersion < protocolVersionLow || suggesteduVersion > protocolVersionHigh)
                    {
                        Log.Debug($"Client {clientName} rejected, with protocolversion={suggesteduVersion} not supported, expecting a new CONNECT request");
                        commands.SendConnectResponse(cookie, ConnectResult.UnsupportedProtocolVersion, serverName);
                        continue; // client has to retry CONNECT
                    }

                    Func<Type[], IValueEncoder> encoder;
                    // Checked after the version, so a request that fails both checks only gets the
                    // version error.
                    if (!encodingFactories.TryGetValue(suggestedEnv, out encoder))
                    {
                        Log.Debug($"Client {clientName} rejected, encoding not OK with encoding={suggestedEnv}, expecting a new CONNECT request");
                        commands.SendConnectResponse(cookie, ConnectResult.UnsupportedEncodingType, serverName);
                        continue; // client may retry CONNECT
                    }

                    // The encoder is built per CONNECT round, so a client that reconnects on the
                    // same connection may pick another encoding.
                    IValueEncoder currentEncoding = encoder(vision4dConnector.GetTypesToIgnoreTypeConverterFor());

                    commands.SendConnectResponse(cookie, ConnectResult.Accepted, serverName);
                    Log.Info($"Client '{clientName}' connected with protocolversion={suggesteduVersion} encoding={suggestedEnv} ({Enum.GetName(typeof(ConnectEncodingType), suggestedEnv)})");
                    // Raised only after the Accepted response is sent.
                    ClientConnected?.Invoke(conn, clientName);
                    statHandshakes++;

                    // now we can send ShowInfo etc.

                    try
                    {
                        bool connected = true;
                        // Each ProcessCommands call handles exactly one message; only a DISCONNECT
                        // request clears connected.
                        while (connected)
                        {
                            ProcessCommands(codec, commands, suggesteduVersion, clientName, vision4dConnector, currentEncoding, ref disconnectReceivedBefore, ref connected);
                        }
                        ClientDisconnect?.Invoke(conn, null);
                    }
                    catch (Exception ex)
                    {
                        // A failing subscriber is only logged, so the original exception is what
                        // propagates to the transport.
                        try
                        {
                            ClientDisconnect?.Invoke(conn, ex);
                        }
                        catch (Exception e2)
                        {
                            Log.Warn("Internal shutdown problem", e2);
                        }
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one message with no timeout and checks the cookie rule of the header: requests
        /// must carry a non-zero cookie and notifications cookie 0. A wrong cookie or an unknown
        /// message type throws ProtocolException, which ends the connection through HandleMessages.
        /// </summary>
        private void ProcessCommands(ServerCodec codec, ServerMessages commands, ushort protolVersion, string clientName, ICallVision4dSession vision4dConnector, IValueEncoder encoder, ref bool disconnectReceivedBefore, ref bool connected)
        {
            // Maximum packetlen that we accept on read, chosen pretty high - it's not directly the maximum parameter size, as
            // there is the TCP stream message structure around... so everything that spans exactly one message (even one not allowed
            // by API/protocol scheme) will be received by us, and any non "one message"-spanning packet will not be received
            // Has to deal with Unit tests which stream in full Mip pyramids (readed up to 1400 MB files)
            const uint maxPacketSizeForRead = UInt32.MaxValue;

            byte[] request;
            // TimeSpan.MaxValue makes ServerCodec wait without any cancellation, so an idle client
            // is kept forever.
            codec.ReceiveRequest(TimeSpan.MaxValue, maxPacketSizeForRead, out request,
                hintForExpected:"new request");
            ushort cookie;
            Byte messageType;
            Byte commandId;
            commands.GetHeader(request, out cookie, out messageType, out commandId);

            switch ((MessageType)messageType)
            {
                case MessageType.Request:
                    // Cookie 0 is reserved for notifications, so a request carrying 0 could not be
                    // matched to its response.
                    if (0 == cookie)
                    {
                        Log.Warn($"invalid header: incorrect request cookie, received {cookie}");
                        throw new ProtocolException("invalid header: request cookie");
                    }
                    HandleRequest(commands, clientName, vision4dConnector, encoder, ref disconnectReceivedBefore, ref connected,
                        request, cookie, commandId);
                    // Counted only after the handler returns without throwing; the same holds for
                    // notifications below.
                    statRequests++;
                    break;
                case MessageType.NotificationFromClient:
                    if (0 != cookie)
                    {
                        Log.Warn($"invalid header: incorrect notification cookie, received {cookie}");
                        throw new ProtocolException("invalid header: notification cookie");
                    }
                    HandleNotification(commands, protolVersion, clientName, vision4dConnector, request, messageType, commandId);
                    statNotifications++;
                    break;
                default:
                    throw new ProtocolException($"invalid message type {messageType} received");
            }
        }

        /// <summary>
        /// Unknown or misplaced commands are answered with a protocol error response instead of
        /// throwing, so the connection stays usable. Only DISCONNECT changes the loop state,
        /// through the two ref flags.
        /// </summary>
        private void HandleRequest(ServerMessages commands, string clientName, ICallVision4dSession vision4dConnector, IValueEncoder encoder, ref bool disconnectReceivedBefore, ref bool connected, byte[] request,
            ushort cookie, byte commandId)
        {
            switch ((CommandId) commandId)
            {
                case CommandId.DISCONNECT:
                    Log.Info("Client '" + clientName + "' will disconnect soon");
                    ushort disconnectCookie;
                    // The cookie parsed from the body is not used; the response carries the header
                    // cookie.
                    commands.VerifyDisconnectRequest(request, out disconnectCookie);
                    commands.SendDisconnectResponse(cookie);
                    connected = false;
                    disconnectReceivedBefore = true;
                    break;
                case CommandId.STATIC_CALL:
                    HandleStaticCall(commands, clientName, vision4dConnector, encoder, request, commandId);
                    break;
                case CommandId.OBJECT_CALL:
                    HandleObjectCall(commands, clientName, vision4dConnector, encoder, request, commandId);
                    break;
                default:
                    ProtocolError error;
                    // HELLO and CONNECT are valid commands but only belong to the handshake, so
                    // inside the command loop they get InvalidCommandAtThisStage, while any other
                    // id gets UnknownCommand.
                    if (commandId == (byte) CommandId.CONNECT || commandId == (byte) CommandId.HELLO)
                    {
                        Log.Info($"Client '{clientName}' sent command {commandId} which is not appropriate at this point");
                        error = ProtocolError.InvalidCommandAtThisStage;
                    }
                    else
                    {
                        Log.Info($"Client '{clientName}' sent unknown command {commandId}");
                        error = ProtocolError.UnknownCommand;
                    }
                    commands.SendProtocolErrorResponse(cookie, commandId, error);
                    break;
            }
        }

        /// <summary>
        /// Notifications get no response. A client that negotiated a version below
        /// ServerProtocolVersion_1_01, such as 100, may not send them, and doing so ends the
        /// connection with ProtocolException.
        /// </summary>
        private void HandleNotification(ServerMessages commands, ushort protolVersion, string clientName, ICallVision4dSession vision4dConnector, byte[] request, byte messageType,
            byte commandId)
        {
            if (protolVersion < ServerMessages.ServerProtocolVersion_1_01)
            {
                Log.Info($"Client '{clientName}' sent notification {commandId} which is unsupported in protolVersion={protolVersion}");
                throw new ProtocolException($"invalid message type {messageType} received (not supported in protolVersion={protolVersion})");
            }

            switch ((CommandId)commandId)
            {
                case CommandId.DROP_IDS:
                    HandleIdsGone(commands, clientName, vision4dConnector, request);
                    break;
                default:
                    Log.Info($"Client '{clientName}' sent invalid notification {commandId}");
                    throw new ProtocolException($"invalid notification {commandId} received");
            }
        }

        /// <summary>
        /// Answers every well-formed or malformed static call with exactly one response.
        /// Verification failures give a protocol error, undecodable parameters give
        /// InvalidCallParameter, and other exceptions give InternalError. Only
        /// ConnectionClosedUnexpectedlyException leaves this method.
        /// </summary>
        private void HandleStaticCall(ServerMessages commands, string clientName,
            ICallVision4dSession vision4dConnector, IValueEncoder encoder, byte[] receivedMessage, byte commandId)
        {
            ushort cookie;
            string scriptClassName;
            string scriptMethodName;
            ArraySegment<byte>? inParam;
            ArraySegment<byte>? blobParam;

            // A null result means the message parsed. The cookie is used for the error response
            // too, so the client can match it.
            ProtocolError? verificationResult = commands.VerifyStaticCallRequest(receivedMessage, out cookie,
                out scriptClassName, out scriptMethodName, out inParam, out blobParam);
        
            if (null != verificationResult)
            {
                Log.Warn($"Client '{clientName}' sent static call with encoding error {verificationResult.Value}");
                commands.SendProtocolErrorResponse(cookie, commandId, verificationResult.Value);
                return;
            }

            try
            {
                CallResultCode result;
                byte[] outParam;
                byte[] blobOutParam;
                try
                {
                    result = vision4dConnector.CallStatic(scriptClassName, scriptMethodName, inParam, encoder, blobParam,
                        out outParam, out blobOutParam);
                }
                catch (protocolhelper.encoder.ValueDecodingException ex)
                {
                    // this is not an implementation problem, but an API usage problem (undecodable input values)
                    Log.Warn("Parameter not OK for " + scriptClassName + "->" + scriptMethodName, ex);
                    // The error details are encoded with the negotiated encoder, so the client
                    // decodes them like a normal result.
                    outParam = encoder.Encode(error_info.FromException(ex));
                    blobOutParam = null;
                    result = CallResultCode.InvalidCallParameter;
                }
                if (result != CallResultCode.Success)
                {
                    Log.InfoFormat("static call {0}->{1} resulted in {2}", scriptClassName, scriptMethodName, result);
                }
                else
                {
                    // Both parameters are nullable; a call without a parameter or without a result
                    // logs 0 bytes.
                    Log.DebugFormat("static call {0}->{1} succeeded for {2} bytes parameter and {3} bytes response", scriptClassName, scriptMethodName, inParam?.Count ?? 0, outParam?.Length ?? 0);
                }
                commands.SendStaticCallResponse(cookie, result, outParam, blobOutParam);
            }
            catch (ConnectionClosedUnexpectedlyException)
            {
                // Rethrown so that a broken connection ends the command loop instead of trying to
                // write an InternalError response to it.
                throw;
            }
            catch (Exception ex)
            {
                // this is an bug in the PipeConnectionForVision4d implementation (not a bug in API
                // as API itself doesn't throw an exception but hands back an error code)
                Log.Warn("Exception in static call execution", ex);
                // Failures while sending the response above also arrive here and lead to a second
                // attempt that sends InternalError.
                byte[] outParam = encoder.Encode(error_info.FromException(ex));
                commands.SendStaticCallResponse(cookie, CallResultCode.InternalError, outParam, null);
            }
        }

        /// <summary>
        /// Same flow as HandleStaticCall, with the target object's id added. Here a failed call is
        /// logged as a warning and a bad parameter as info.
        /// </summary>
        private void HandleObjectCall(ServerMessages commands,
            string clientName, ICallVision4dSession vision4dConnector, IValueEncoder encoder,
            byte[] receivedMessage, byte commandId)
        {
            ushort cookie;
            uint objectId;
            string scriptClassName;
            string scriptMethodName;
            ArraySegment<byte>? inParam;
            ArraySegment<byte>? blobParam;

            ProtocolError? verificationResult = commands.VerifyObjectCallRequest(receivedMessage, out cookie, out objectId,
                out scriptClassName, out scriptMethodName, out inParam, out blobParam);

            if (null != verificationResult)
            {
                Log.Warn($"Client '{clientName}' sent static call with encoding error {verificationResult.Value}");
                commands.SendProtocolErrorResponse(cookie, commandId, verificationResult.Value);
                return;
            }

            try
            {
                CallResultCode result;
                byte[] outParam;
                byte[] blobOutParam;
                try
                {
                    // The object id goes between class name and method name, unlike the order in
                    // the request parser.
                    result = vision4dConnector.CallObject(scriptClassName, objectId, scriptMethodName,
                        inParam, encoder, blobParam, out outParam, out blobOutParam);
                }
                catch (protocolhelper.encoder.ValueDecodingException ex)
                {
                    // this is not an implementation problem, but an API usage problem (undecodable input values)
                    Log.Info($"Parameter not OK for {scriptClassName}({objectId})->{scriptMethodName}", ex);
                    outParam = encoder.Encode(error_info.FromException(ex));
                    blobOutParam = null;
                    result = CallResultCode.InvalidCallParameter;
                }
                if (result != CallResultCode.Success)
                {
                    Log.WarnFormat("object call {0}({2})->{1} resulted in {3}", scriptClassName, scriptMethodName, objectId, result);
                }
                else
                {
                    Log.DebugFormat("object call {0}({2})->{1} succeeded", scriptClassName, scriptMethodName, objectId);
                }
                commands.SendObjectCallResponse(cookie, result, outParam, blobOutParam);
            }
            catch (ConnectionClosedUnexpectedlyException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // this is an bug in the PipeConnectionForVision4d implementation (not a bug in API
                // as API itself doesn't throw an exception but hands back an error code)
                Log.Warn("Exception in object call execution", ex);
                byte[] outParam = encoder.Encode(error_info.FromException(ex));
                commands.SendObjectCallResponse(cookie, CallResultCode.InternalError, outParam, null);
            }
        }

        /// <summary>
        /// Handles a notification, so nothing is sent back on any path. Session failures other than
        /// a closed connection are only logged, and the connection continues.
        /// </summary>
        private void HandleIdsGone(ServerMessages commands, string clientName,
            ICallVision4dSession vision4dConnector, byte[] receivedMessage)
        {
            ushort cookie;
            uint[] goneIds;
            // parse Notification, all bounds and sizes encoded in it are double-checked, see fuzz testing
            commands.VerifyHandleIdsGoneNotification(receivedMessage, out cookie, out goneIds);
            try
            {
                // The id array is passed as parsed; its contents are not checked here.
                vision4dConnector.DropInstanceIds(goneIds);
            }
            catch (ConnectionClosedUnexpectedlyException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // this is an bug in the PipeConnectionForVision4d implementation (not a bug in API
                // as API itself doesn't throw an exception but hands back an error code)
                Log.Warn("Problem in instance id management", ex);
            }
        }

    }
}
