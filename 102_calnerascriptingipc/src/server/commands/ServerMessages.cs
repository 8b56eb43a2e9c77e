/*
 * Parses and validates the byte layout of requests the server receives and builds the matching
 * responses, which are handed to ServerCodec for sending. Every message starts with a four-byte
 * header: message type, command id and a 16-bit cookie that the response echoes back. Handshake
 * messages (hello, connect, disconnect) throw ProtocolException when malformed. Call requests
 * instead return a ProtocolError code, which can be passed to SendProtocolErrorResponse. Call
 * payloads are read with a moving position and bounds-checked Consume helpers.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using calnera.scripting.ipc.protocol;
using calnera.scripting.ipc.protocolhelper;

namespace calnera.scripting.ipc.server.commands
{
    internal class ServerMessages
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ServerMessages));

        public const ushort ServerProtocolVersion_1_00 = 100;
        public const ushort ServerProtocolVersion_1_01 = 101; // v1.01: added client sent notification for expired handles

        /// <summary>
        /// Min and max bound the supported versions; SendHelloResponse sends the 1.00 and 1.01
        /// constants directly rather than these two.
        /// </summary>
        public const ushort ServerProtocolVersionMin = ServerProtocolVersion_1_00;
        public const ushort ServerProtocolVersionMax = ServerProtocolVersion_1_01;

        private readonly ServerCodec Codec;

        public ServerMessages(ServerCodec codec)
        {
            Codec = codec;
        }

        /// <summary>
        /// The bytes after the header must be exactly the expected ASCII client name, with no
        /// length prefix or terminator; a wrong header or any other name throws.
        /// </summary>
        public void VerifyHelloRequest(byte[] request, out ushort cookie)
        {
            if (!VerifyHeader(request, MessageType.Request, CommandId.HELLO, out cookie))
                throw new ProtocolException("invalid hello request.");

            var clientName = request.Skip(4).ToArray();
            var expectedClientName = Encoding.ASCII.GetBytes("VISION4D_IPC_CLIENT");

            if (!ByteArraysEqual(clientName, expectedClientName) ||
                clientName.Any(b => b == 0))
            {
                Log.Warn("invalid hello request - unknown/unsupported client type: '" + Encoding.ASCII.GetString(clientName) + "'");
                throw new ProtocolException("invalid hello request - unknown/unsupported client type");
            }
        }

        public void SendHelloResponse(ushort cookie)
        {
            // The payload is two 16-bit versions, 100 then 101, followed by the raw ASCII server
            // name, each as a separate chunk.
            Codec.SendResponse(cookie,
                MessageType.Response,
                CommandId.HELLO,
                BitConverter.GetBytes(ServerProtocolVersion_1_00),
                BitConverter.GetBytes(ServerProtocolVersion_1_01),
                Encoding.ASCII.GetBytes("VISION4D_IPC_SERVER")
            );
        }

        /// <summary>
        /// Layout after the header: a 2-byte protocol version at offset 4, a 2-byte encoding type
        /// at offset 6, then a UTF-8 client name filling the rest. Fewer than 8 bytes throws, and
        /// the values are only extracted here, not compared with the supported range.
        /// </summary>
        public void VerifyConnectRequest(byte[] request, out ushort cookie, out ushort protocolVersion, out ushort encodingType, out string clientName)
        {
            if (!VerifyHeader(request, MessageType.Request, CommandId.CONNECT, out cookie))
                throw new ProtocolException("invalid connect request.");

            if (request.Length < 8)
            {
                Log.Warn($"invalid connect request: size {request.Length} not OK");
                throw new ProtocolException("invalid connect request");
            }

            protocolVersion = BitConverter.ToUInt16(request, 4);
            encodingType = BitConverter.ToUInt16(request, 6);

            var remainingBytes = request.Skip(8).ToArray();
            clientName = Encoding.UTF8.GetString(remainingBytes);
        }

        /// <summary>
        /// The result code goes out as 4 bytes, followed by the UTF-8 server name with no length
        /// prefix.
        /// </summary>
        public void SendConnectResponse(ushort cookie, ConnectResult acceptedCode, string serverName)
        {
            Codec.SendResponse(cookie,
                MessageType.Response,
                CommandId.CONNECT,
                BitConverter.GetBytes((uint)acceptedCode),
                Encoding.UTF8.GetBytes(serverName)
            );
        }

        public void VerifyDisconnectRequest(byte[] request, out ushort cookie)
        {
            if (!VerifyHeader(request, MessageType.Request, CommandId.DISCONNECT, out cookie))
                throw new ProtocolException("invalid disconnect request");
        }

        public void SendDisconnectResponse(ushort cookie)
        {
            Codec.SendResponse(cookie,
                MessageType.Response,
                CommandId.DISCONNECT
            );
        }

        public ProtocolError? VerifyStaticCallRequest(byte[] request, out ushort cookie, out string typeName, out string memberName, out ArraySegment<byte>? encodedPayload, out ArraySegment<byte>? unencodedRawData)
        {
            return VerifyCallRequest(request, CommandId.STATIC_CALL, out cookie, out _, out typeName, out memberName, out encodedPayload, out unencodedRawData);
        }

        public ProtocolError? VerifyObjectCallRequest(byte[] request, out ushort cookie, out uint instanceId, out string typeName, out string memberName, out ArraySegment<byte>? encodedPayload, out ArraySegment<byte>? unencodedRawData)
        {
            return VerifyCallRequest(request, CommandId.OBJECT_CALL, out cookie, out instanceId, out typeName, out memberName, out encodedPayload, out unencodedRawData);
        }

        /// <summary>
        /// The body is a 4-byte result code, a 4-byte length of the encoded payload (0 when null),
        /// the encoded payload, then any raw result data. A 10-byte payload plus 100 raw bytes
        /// gives a body of 4+4+10+100 = 118 bytes.
        /// </summary>
        public void SendStaticCallResponse(ushort cookie, CallResultCode result, byte[] encodedPayload = null, byte[] additionalRawResultData = null)
        {
            Codec.SendResponse(
                cookie,
                MessageType.Response,
                CommandId.STATIC_CALL,
                BitConverter.GetBytes((uint)result),
                BitConverter.GetBytes((uint)(encodedPayload != null ? encodedPayload.Length : 0)),
                encodedPayload, // can be null => not transmitted
                additionalRawResultData);
        }

        /// <summary>
        /// Same layout as the static call response; only the command id differs.
        /// </summary>
        public void SendObjectCallResponse(ushort cookie, CallResultCode result, byte[] encodedPayload = null, byte[] additionalRawResultData = null)
        {
            Codec.SendResponse(
                cookie,
                MessageType.Response,
                CommandId.OBJECT_CALL,
                BitConverter.GetBytes((uint)result),
                BitConverter.GetBytes((uint)(encodedPayload != null ? encodedPayload.Length : 0)),
                encodedPayload, // can be null => not transmitted
                additionalRawResultData);
        }

        /// <summary>
        /// Uses the ProtocolErrorResponse message type, echoes the failing command id, and carries
        /// a 4-byte error code as the only payload.
        /// </summary>
        public void SendProtocolErrorResponse(ushort cookie, byte commandId, ProtocolError errorCode)
        {
            Codec.SendResponse(cookie,
                (byte)MessageType.ProtocolErrorResponse,
                commandId,
                BitConverter.GetBytes((uint)errorCode)
            );
        }

        /// <summary>
        /// The body is a packed array of 4-byte instance ids: 12 bytes after the header give 3 ids,
        /// an empty body gives an empty array, and a length not divisible by 4 throws.
        /// </summary>
        public void VerifyHandleIdsGoneNotification(byte[] request, out ushort cookie, out uint[] instanceIds)
        {
            if (!VerifyHeader(request, MessageType.NotificationFromClient, CommandId.DROP_IDS, out cookie))
                throw new ProtocolException("invalid dropids notification");

            // pull out list of uint instanceIds
            var remainingBytes = request.Length - 4;
            if ((remainingBytes % 4) != 0)
                throw new ProtocolException($"invalid dropids request (remainingBytes {remainingBytes})");

            instanceIds = new uint[remainingBytes / 4];
            Buffer.BlockCopy(request, 4, instanceIds, 0, remainingBytes);
        }

        /// <summary>
        /// These readers advance position only on success; on failure they return false with a zero
        /// result and position unchanged.
        /// </summary>
        private static bool ConsumeUInt16(byte[] request, ref int position, out ushort result)
        {
            if (!CanConsume(position, request, 2))
            {
                result = 0;
                return false;
            }

            result = BitConverter.ToUInt16(request, position);
            Consume(ref position, 2);
            return true;
        }

        private static bool ConsumeUInt32(byte[] request, ref int position, out uint result)
        {
            if (!CanConsume(position, request, 4))
            {
                result = 0;
                return false;
            }

            result = BitConverter.ToUInt32(request, position);
            Consume(ref position, 4);
            return true;
        }

        /// <summary>
        /// Reads a 2-byte length and then that many UTF-8 bytes, e.g. a length of 3 and "Foo" at
        /// position 4 yield "Foo" and move position to 9.
        /// </summary>
        private static bool ConsumeUTF8StringWithUInt16LengthPrefix(byte[] request, ref int position, out string result)
        {
            ushort size;
            if (!ConsumeUInt16(request, ref position, out size))
            {
                result = null;
                return false;
            }

            // If the string bytes run short, position has already moved past the length field; the
            // only caller stops parsing on false.
            if (!CanConsume(position, request, (int)size))
            {
                result = null;
                return false;
            }

            result = Encoding.UTF8.GetString(request, position, size);
            Consume(ref position, (int)size);
            return true;
        }

        /// <summary>
        /// Checks position in 0..Length, then count no larger than Length, then position &lt;=
        /// Length - count, so position and count are never added. With Length 10 and position 8, a
        /// count of 2 passes and 3 fails.
        /// </summary>
        private static bool CanConsume(int position, byte[] request, int numberOfBytesToConsume)
        {
            if (position > request.Length)
                return false;
            if (position < 0)
                return false;
            if (numberOfBytesToConsume > request.Length)
                return false;
            if (position > request.Length - numberOfBytesToConsume)
                return false;
            return true;
        }

        /// <summary>
        /// The overload for sizes read from the message: comparing a uint with an int promotes both
        /// to long, so a size above int.MaxValue fails the third check instead of wrapping.
        /// </summary>
        private static bool CanConsume(int position, byte[] request, uint numberOfBytesToConsume)
        {
            if (position > request.Length)
                return false;
            if (position < 0)
                return false;
            if (numberOfBytesToConsume > request.Length)
                return false;
            if (position > request.Length - numberOfBytesToConsume)
                return false;
            return true;
        }

        private static void Consume(ref int position, int bytesToConsume)
        {
            // checked makes an overflowing position throw OverflowException instead of wrapping to
            // a negative value.
            position = checked(position + bytesToConsume);
        }

        private static void Consume(ref int position, uint bytesToConsume)
        {
            // Callers run CanConsume first, which keeps the size within the array length before it
            // is cast to int.
            position = checked(position + (int)bytesToConsume);
        }

        /// <summary>
        /// Returns false for a wrong type or command, but GetHeader throws when fewer than four
        /// bytes arrived.
        /// </summary>
        public bool VerifyHeader(byte[] fullMessage, MessageType expectedMessageType, CommandId expectedCommand, out ushort cookie)
        {
            GetHeader(fullMessage, out cookie, out byte messageType, out byte commandId);

            if (messageType != (byte)expectedMessageType || commandId != (byte)expectedCommand)
            {
                Log.Warn($"header not as expected: incorrect command/message type, expected ({expectedMessageType} {expectedCommand}) ({(byte)expectedMessageType} {(byte)expectedCommand}), received ({messageType} {commandId})");
                return false;
            }
            return true;
        }

        public void GetHeader(byte[] fullMessage, out ushort cookie, out byte messageType, out byte commandId)
        {
            if (fullMessage.Length < 4)
            {
                Log.Warn($"invalid header: size {fullMessage.Length} too small");
                throw new ProtocolException("invalid header: size");
            }

            messageType = fullMessage[0];
            commandId = fullMessage[1];
            // The cookie is bytes 2 and 3, read by BitConverter in the machine's byte order.
            cookie = BitConverter.ToUInt16(fullMessage, 2);
        }

        private static bool ByteArraysEqual(byte[] b1, byte[] b2)
        {
            if (b1 == b2)
                return true;
            if (b1 == null || b2 == null)
                return false;
            if (b1.Length != b2.Length)
                return false;
            for (var i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Layout after the header: type name and member name, each with a 2-byte length, a 4-byte
        /// instance id (present but discarded for static calls), a 4-byte payload size, that many
        /// payload bytes, then any remaining bytes as raw data. The outputs are preset so every
        /// early return leaves them defined. A wrong header returns InvalidCommandAtThisStage, any
        /// short field RequestPayloadError, and success returns null.
        /// </summary>
        private ProtocolError? VerifyCallRequest(byte[] request, CommandId expectedCmd, out ushort cookie, out uint instanceId, out string typeName, out string memberName, out ArraySegment<byte>? encodedPayload, out ArraySegment<byte>? unencodedRawData)
        {
            instanceId    = 0;
            typeName      = null;
            memberName    = null;
            encodedPayload = null;
            unencodedRawData = null;

            if (!VerifyHeader(request, MessageType.Request, expectedCmd, out cookie))
            {
                Log.Warn("invalid call request");
                return ProtocolError.InvalidCommandAtThisStage;
            }

            var position = 4; // after header

            if (!ConsumeUTF8StringWithUInt16LengthPrefix(request, ref position, out typeName))
            {
                Log.Warn("payload problem in type name");
                return ProtocolError.RequestPayloadError;
            }

            if (!ConsumeUTF8StringWithUInt16LengthPrefix(request, ref position, out memberName))
            {
                Log.Warn("payload problem in member name");
                return ProtocolError.RequestPayloadError;
            }

            if (!ConsumeUInt32(request, ref position, out instanceId))
            {
                Log.Warn("payload problem with instance id");
                return ProtocolError.RequestPayloadError;
            }

            uint paramSize;
            if (!ConsumeUInt32(request, ref position, out paramSize))
            {
                Log.Warn("payload problem with parameter size");
                return ProtocolError.RequestPayloadError;
            }

            if (!CanConsume(position, request, paramSize))
            {
                Log.Warn("payload problem with parameter data");
                return ProtocolError.RequestPayloadError;
            }

            // A zero-length payload and absent raw data stay null rather than empty segments. The
            // segments point into request instead of copying it, so that array must stay unchanged
            // while they are used.
            if (paramSize > 0)
                encodedPayload = new ArraySegment<byte>(request, position, (int)paramSize);
            Consume(ref position, paramSize);

            var remainingBytes = request.Length - position;
            if (remainingBytes > 0)
                unencodedRawData = new ArraySegment<byte>(request, position, remainingBytes);

            return null;
        }
    }
}
