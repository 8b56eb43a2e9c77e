/*
 * Holds one outgoing message as a four-byte header (type, command id, 16-bit cookie) plus optional
 * payload chunks, and ReadInto writes them in that order to a BinaryWriter, so Size matches the
 * bytes written.
 */
using System.IO;
using System.Linq;

namespace calnera.scripting.ipc.protocolhelper
{
    public class MessageBuilder : contracts.IBinaryDataSource
    {
        public byte MessageType;

        public byte CommandId;

        public ushort Cookie;

        public byte[][] Payloads;

        public uint Size => 4 + (Payloads == null ? 0 : (uint)Payloads.Sum(p => (long)(p?.Length ?? 0)));

        public void ReadInto(BinaryWriter s)
        {
            s.Write(MessageType);
            s.Write(CommandId);
            s.Write(Cookie);

            if (Payloads != null)
            {
                for (var i = 0; i < Payloads.Length; ++i)
                {
                    // Chunks are written raw with no length prefix; a null chunk is skipped here
                    // and counted as zero in Size.
                    if (Payloads[i] != null)
                        s.Write(Payloads[i]);
                }
            }
        }
    }
}
