using System.IO;

namespace calnera.scripting.ipc.protocolhelper.contracts
{
    //helper interface to "append" binary data to packet.
    public interface IBinaryDataSource
    {
        /// <summary>
        /// Must match the exact number of bytes ReadInto writes, or the packet framing goes wrong.
        /// </summary>
        uint Size { get; } //size in bytes of the data written by ReadInto
        void ReadInto(BinaryWriter s);
    }
}
