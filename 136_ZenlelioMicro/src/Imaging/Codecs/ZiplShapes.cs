/*
 * A list of shape records that serializes itself to a compound-storage token stream. The stream
 * holds a header of version, key, format and item count, followed by one object token per shape. A
 * fixed persistence GUID identifies the collection.
 */
#region

using System;
using System.Collections.Generic;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Win32.Storage;

#endregion

namespace Zenlelio.Micro.Imaging.Codecs;

internal class ZiplShapes : List<ZiplShape>, IOleSerializable, IGetPersistenceGuid
{
    #region IGetPersistenceGuid Members

    Guid IGetPersistenceGuid.GetGuid()
    {
        return new Guid(0x2cb87eb1u, 0xcce5, 0x11d3, 0x80, 0x4d, 0x00, 0x60, 0x08, 0x49, 0x3c, 0x9b);
    }

    #endregion

    #region IOleSerializable Members
    public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
    {
        // Version, key and format are read only to move past them. Loaded shapes are appended to
        // any shapes already in the list.
        int version = stream.ReadIntegerToken();
        string key = stream.ReadStringToken();
        int xmlFormat = stream.ReadIntegerToken();
        int itemCount = stream.ReadIntegerToken();
        for (int idx = 0; idx < itemCount; ++idx)
        {
            ZiplShape zipl = new ZiplShape();
            stream.ReadObjectToken(zipl, parentStorage);
            Add(zipl);
        }
    }

    public int WriteToOleStream(OleStream stream, OleStorage parentStorage)
    {
        int result = 0;
        result += stream.WriteIntegerToken(0x10001004);
        result += stream.WriteStringToken("key");
        result += stream.WriteIntegerToken(0x20001);
        int itemCount = Count;
        result += stream.WriteIntegerToken(itemCount);

        Guid guid = new Guid("{f6977547-21ff-11d2-bec0-006008493c9b}");
        for (int idx = 0; idx < itemCount; ++idx)
        {
            ZiplShape zipl = this[idx];
            // Every shape is written as a streamed object under the same fixed GUID, and result
            // sums the values returned by each write call.
            result += stream.WriteStreamedObjectToken(zipl, guid);
        }
        return result;
    }

    #endregion
}
