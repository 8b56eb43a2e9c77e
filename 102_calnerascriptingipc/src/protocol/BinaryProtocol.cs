/*
 * Publishes the command header size, four bytes, as a shared constant.
 */
namespace calnera.scripting.ipc.protocol
{
    public static class BinaryProtocol
    {
        public const int CommandHeaderSize = 4;
    }

}
