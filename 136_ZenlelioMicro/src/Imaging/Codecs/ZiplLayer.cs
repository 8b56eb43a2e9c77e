/*
 * Holds one layer's shape collection and flags, and persists the layer as tokens in an OLE stream:
 * an integer, a name string, then the shapes object. Writing stores the shapes as an object named
 * "Shapes" in the parent storage and appends a flags integer.
 */
namespace Zenlelio.Micro.Imaging.Codecs;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Win32.Storage;

internal class ZiplLayer : IOleSerializable, IGetPersistenceGuid
{
    /// <summary>
    /// Created lazily by the Shapes getter, so a layer that is written without ever being read or
    /// assigned still stores an empty collection.
    /// </summary>
    private ZiplShapes? shapes;

    private int flags;

    public ZiplShapes Shapes
    {
        get
        {
            if (shapes == null)
                shapes = new ZiplShapes();

            return shapes;
        }

        set => shapes = value;
    }

    public int Flags
    {
        get => flags;
        set => flags = value;
    }

    public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
    {
        // The leading integer and name are read and discarded, and Shapes is replaced with a new
        // collection filled from the object token.
        stream.ReadIntegerToken();
        stream.ReadStringToken();
        
        shapes = new ZiplShapes();
        stream.ReadObjectToken(shapes, parentStorage);
    }

    public int WriteToOleStream(OleStream stream, OleStorage parentStorage)
    {
        int nBytesWritten = stream.WriteIntegerToken(0x10002007);
        nBytesWritten += stream.WriteStringToken("Default");
        nBytesWritten += stream.WriteStoredObjectToken(Shapes, "Shapes", parentStorage);
        // The value written here is the constant 1, not the Flags property.
        int nFlags = 1;
        nBytesWritten += stream.WriteIntegerToken(nFlags);
        return nBytesWritten;
    }

    Guid IGetPersistenceGuid.GetGuid()
    {
        return new Guid(0xF6977722U, 0x21FF, 0x11D2, 0xBE, 0xC0, 0x0, 0x60, 0x8, 0x49, 0x3C, 0x9B);
    }
}
