using System;

namespace calnera.scripting.ipc.protocol
{
    //Each command has a unique id (not to be mixed up with the sequence numbers used
    //to identify requests and responses).
    public enum CallResultCode:UInt32 {
        /// <summary>
        /// Sent to clients as a 32-bit value, so reordering or inserting members changes the codes
        /// on the wire.
        /// </summary>
        Success,
        UnspecifiedError,
        PayloadDecodingError,
        InternalError,
        TypeNotFound,
        MemberNotFound,
        InstanceNotFound,
        InvalidCallParameter,
        ExceptionInCall,

    };

    /// <summary>
    /// One byte on the wire; members without an explicit value follow the one before it, so CONNECT
    /// is 2 and OBJECT_CALL is 21.
    /// </summary>
    public enum CommandId:Byte {
        //Misc commands.
        HELLO=1,
        CONNECT,
        DISCONNECT,

        //Standard API
        STATIC_CALL =20,
        OBJECT_CALL,
        DROP_IDS = 50,

    };

    /// <summary>
    /// Chosen by the client at connect time and used to encode payloads for the rest of the
    /// session.
    /// </summary>
    public enum ConnectEncodingType:UInt16 {
        MsgPack=1,
        Json=2
    };


    public enum ConnectResult:UInt32 {
        //keep these numbers stable to maintain binary compat with clients.
        Accepted = 0,
        UnspecifiedError = 1,
        UnsupportedProtocolVersion = 2,
        UnsupportedEncodingType = 3,
    };


    public enum MessageType:Byte {
        Request = 10,
        /// <summary>
        /// Response is 11 and ProtocolErrorResponse is 12, taken implicitly from Request.
        /// </summary>
        Response,
        ProtocolErrorResponse,
        NotificationFromClient = 20,
    };

    /// <summary>Well known error constants sent by server in ProtocolErrorResponse message.</summary>
    public enum ProtocolError:UInt32 {
        UnspecifiedError = 1,
        UnknownCommand = 2,
        InvalidCommandAtThisStage = 3,  //hello send as first command, command other than hello or connect sent until hello'ed
        RequestPayloadError = 4, //parsing bytes to InnerRequestPart failed.
    };
    /// <summary>Well known service discovery constants</summary>
    public static class Discovery {
        /// <summary>
        /// Window class name a client can search for to find a running server.
        /// </summary>
        public const string UnversionedWindowClassName = "VISION4D_IPC_SERVER";
    }

}
