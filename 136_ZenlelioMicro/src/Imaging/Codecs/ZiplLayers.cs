/*
 * A list of layers persisted as a token sequence: a header integer, a "key" name, a key object,
 * another integer, then a count followed by one object token per layer. On writing, each layer is
 * stored as its own object in the parent storage under an index-based name.
 */
namespace Zenlelio.Micro.Imaging.Codecs;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Win32.Storage;

internal class ZiplLayers : List<ZiplLayer>, IOleSerializable, IGetPersistenceGuid
{
    public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
    {
        stream.ReadIntegerToken();
        stream.ReadStringToken();
        
        // The key object is read into a temporary shape only to advance the stream, and its
        // contents are not kept.
        var key = new ZiplShape();
        stream.ReadObjectToken(key, parentStorage);
        
        stream.ReadIntegerToken();

        // The count read here drives the loop, so zero or a negative count adds nothing. Existing
        // items are not cleared, so reading appends to the list.
        int count = stream.ReadIntegerToken();
        for (int i = 0; i < count; i++)
        {
            var zlayer = new ZiplLayer();
            stream.ReadObjectToken(zlayer, parentStorage);
            Add(zlayer);
        }
    }

    public int WriteToOleStream(OleStream stream, OleStorage parentStorage)
    {
        int nBytesWritten = stream.WriteIntegerToken(0x10001004);
        nBytesWritten += stream.WriteStringToken("key");
        nBytesWritten += stream.WriteObjectNULLToken();
        nBytesWritten += stream.WriteIntegerToken(0x20001);

        int count = Count;
        nBytesWritten += stream.WriteIntegerToken(count);

        for (int i = 0; i < count; i++)
        {
            var zlayer = this[i];
            // Storage names follow the list index; for example, the third layer is stored as
            // "Item(2)".
            string text = string.Format("Item({0})", i);
            nBytesWritten += stream.WriteStoredObjectToken(zlayer, text, parentStorage);
        }

        return nBytesWritten;
    }

    Guid IGetPersistenceGuid.GetGuid()
    {
        return new Guid(0xF6977724U, 0x21FF, 0x11D2, 0xBE, 0xC0, 0x0, 0x60, 0x8, 0x49, 0x3C, 0x9B);
    }
}
