/*
 * Decodes lookup tables from a binary attachment in "CZLUT" format into per-color arrays of short
 * values and keeps them in a collection keyed by name. LookupTableCollection.Initialize walks the
 * length-prefixed table entries and checks each one with IsValidTableEntry. Only then does
 * LookupTable parse the entry's 80-byte name and its length-prefixed component tables. Lookups
 * clamp the index into range and return 0 for a color that has no table.
 */
using Zenlelio.Micro.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
namespace Zenlelio.Micro.Imaging.View;
[System.Diagnostics.DebuggerDisplay("LUT: {Name}")]
public class LookupTable
{
    /// <summary>
    /// These fields may point to one shared array when a component applies to all colors. Any of
    /// them may stay null, which GetEntry reads as 0.
    /// </summary>
    short[] red;
    short[] green;
    short[] blue;

    string name;

    public LookupTable()
    {
    }

    public string Name
    {
        get
        {
            return name;
        }
    }

    /// <summary>
    /// Reads are clamped, so callers may pass any index.
    /// </summary>
    public short GetRed(int index)
    {
        return GetEntry(red, index);
    }
    public short GetGreen(int index)
    {
        return GetEntry(green, index);
    }
    public short GetBlue(int index)
    {
        return GetEntry(blue, index);
    }

    /// <summary>
    /// Builds three equal ramps from 0 toward short.MaxValue using integer division. For count 256,
    /// entry 128 is 16383 and the last entry is 32639, so the top value itself is never reached.
    /// </summary>
    public void InitializeGrey(int count)
    {
        red = new short[count];
        green = new short[count];
        blue = new short[count];

        int max = count;
        for (int i = 0; i < count; i++)
        {
            short value = (short)(i * short.MaxValue / max);
            red[i] = green[i] = blue[i] = value;
        }
    }

    /// <summary>
    /// Entry layout: int length at 0, an 80-byte zero-terminated UTF-8 name at 4, int component
    /// count at 84, and components from 88. The pointer advances past each component's length plus
    /// its 4-byte prefix. This method trusts the layout; LookupTableCollection checks it first with
    /// IsValidTableEntry.
    /// </summary>
    unsafe internal void InitializeFromTableEntry(IntPtr tableEntry)
    {
        int size = *(int*)tableEntry;
        byte[] bytes = new byte[80];
        CopyPrimitives.Copy(tableEntry + 4, bytes, 0, 80);
        name = StringFromUTF8Bytes(bytes, 0);
        int numComponents = *(int*)(tableEntry + 84);
        byte* start = (byte*)tableEntry + 88;
        byte* next = start;
        for (int i = 0; i < numComponents; i++)
        {
            int len = *(int*)next;
            InitializeFromComponentEntry((IntPtr)next);
            next += len + 4;
        }
    }

    /// <summary>
    /// Clamps the index into 0..Length-1, so in a 256-entry table index 300 reads entry 255 and -5
    /// reads entry 0.
    /// </summary>
    static short GetEntry(short[] table, int index)
    {
        if (table == null)
        {
            return 0;
        }
        index = Math.Min(index, table.Length - 1);
        index = Math.Max(0, index);
        return table[index];
    }

    /// <summary>
    /// Decodes the bytes from offset up to the first zero or the end of the array, so an 80-byte
    /// name without a terminator uses all 80 bytes.
    /// </summary>
    static string StringFromUTF8Bytes(byte[] bytes,int offset)
    {
        int count = 0;
        for (int i = offset; i < bytes.Length && bytes[i] != 0; i++)
        {
            count++;
        }
        if (count <= 0)
        {
            return string.Empty;
        }
        else
        {
            byte[] intermediate = new byte[count];
            System.Array.Copy(bytes, offset, intermediate, 0, count);
            return System.Text.Encoding.UTF8.GetString(intermediate);
        }

    }

    /// <summary>
    /// Component layout: int length, int color type, int entry count, then count 16-bit values from
    /// offset 12. A later component replaces an earlier one for its color. For example, -1 followed
    /// by 0 gives red its own array while green and blue keep the shared one. An unknown type fills
    /// a table that no color uses.
    /// </summary>
    unsafe void InitializeFromComponentEntry(IntPtr componentEntry)
    {
        int len = *(int*)(componentEntry);
        // Components: -1 = All, 0 = Red, 1 = Green, 2 = Blue
        int componentType = *(int*)(componentEntry+4);
        // Number of entries
        int count = *(int*)(componentEntry+8);

        short[] newTable = new short[count];
        switch (componentType)
        {
            case -1: // All
                red = green = blue = newTable;
                break;
            case 0: // Red
                red = newTable;
                break;
            case 1: // Green
                green = newTable;
                break;
            case 2: // Blue
                blue = newTable;
                break;
        }
        short* table = (short*)(componentEntry + 12);
        for (int j = 0; j < count; j++)
        {
            newTable[j] = (short)(*table++);
        }
    }
}

public class LookupTableCollection : Collection<LookupTable>
{
    public LookupTableCollection()
    {
    }

    /// <summary>
    /// The name comparison ignores case under the invariant culture, and the first match wins.
    /// </summary>
    public LookupTable Find(string name)
    {
        foreach (LookupTable item in this)
        {
            if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return item;
            }
        }
        return null;
    }


    /// <summary>
    /// Only an attachment named "Lookuptables" with DataFormat "CZLUT" is used. Otherwise nothing
    /// changes and the method returns false.
    /// </summary>
    public bool TryInitialize(BinaryDataCollection attachments)
    {
        BinaryData bd = attachments.Find("Lookuptables");
        if (bd != null && bd.DataFormat == "CZLUT")
        {
            Initialize(bd);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Buffer layout: int total size (not read further), int table count, then the length-prefixed
    /// entries. New tables are added to what the collection already holds, and a table whose name
    /// is already present replaces the old one at the end of the list. Parsing stops at the first
    /// entry that fails the bounds checks, keeping the tables added before it. Buffers shorter than
    /// 8 bytes are ignored.
    /// </summary>
    unsafe public void Initialize(BinaryData attachment)
    {
        if (attachment == null || attachment.DataFormat != "CZLUT")
        {
            throw new ArgumentException("Either null or invalid attachment, requires CZLUT DataFormat", nameof(attachment));
        }
        byte[] bytes = attachment.GetBytes();
        if (bytes == null || bytes.Length < 8)
        {
            return;
        }
        fixed (byte* ptr = bytes)
        {
            int size = *(int*)ptr; // Size of buffer
            int numLuts = *(int*)(ptr + 4); // Count of LUTs

            byte* start = ptr + 8;
            byte* next = start;
            byte* end = ptr + bytes.Length;

            for (int i = 0; i < numLuts; i++)
            {
                if (end - next < 4)
                {
                    break;
                }
                LookupTable lut = new LookupTable();
                int len = *(int*)next;
                // len excludes its own 4-byte prefix, so the entry spans len + 4 bytes and must
                // fit in what remains after next.
                if (len < 0 || len > (end - next) - 4 || !IsValidTableEntry(next, (long)len + 4))
                {
                    break;
                }
                lut.InitializeFromTableEntry((IntPtr)next);
                var old = Find(lut.Name);
                if (old != null)
                {
                    Remove(old);
                }
                Add(lut);
                next += len + 4;
            }
        }
    }

    /// <summary>
    /// entrySize includes the length prefix, and the 88-byte header must fit inside it. Each
    /// component needs its 12-byte header inside the entry, a length of at least 8 to cover type
    /// and count, and room for count shorts. For example, 256 entries need len of at least 520,
    /// since 12 + 512 must not exceed len + 4. The sums use long so that large lengths and counts
    /// cannot wrap.
    /// </summary>
    unsafe private static bool IsValidTableEntry(byte* entry, long entrySize)
    {
        if (entrySize < 88)
        {
            return false;
        }
        int numComponents = *(int*)(entry + 84);
        if (numComponents < 0)
        {
            return false;
        }
        long offset = 88;
        for (int i = 0; i < numComponents; i++)
        {
            if (entrySize - offset < 12)
            {
                return false;
            }
            byte* component = entry + offset;
            int len = *(int*)component;
            int count = *(int*)(component + 8);
            if (len < 8 || count < 0
                || (long)len + 4 > entrySize - offset
                || 12 + (long)count * 2 > (long)len + 4)
            {
                return false;
            }
            offset += (long)len + 4;
        }
        return true;
    }
}
