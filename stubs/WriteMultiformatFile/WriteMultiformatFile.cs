// Stand-in for the native multiformat writer (C++ class WriteMultiformatFile) of the multiformat
// exporter (112), whose native half is absent: the calls the exporter and its dialog make
// (new, constructor, format list, delete). It lists the formats JPG, TIFF, BMP and PNG.
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

public unsafe struct WriteMultiformatFile
{
    private int m_formatCount;

    /// <summary>operator new: unmanaged memory of the given size (at least the writer's).</summary>
    public static WriteMultiformatFile* NewIm(ulong size)
    {
        ulong bytes = Math.Max(size, (ulong)sizeof(WriteMultiformatFile));
        var writer = (WriteMultiformatFile*)Marshal.AllocHGlobal((IntPtr)(long)bytes);
        writer->m_formatCount = 0;
        return writer;
    }

    /// <summary>The constructor: the writer knows its four formats.</summary>
    public static WriteMultiformatFile* im(WriteMultiformatFile* writer)
    {
        if (writer != null)
            writer->m_formatCount = 4;
        return writer;
    }

    /// <summary>The supported formats: extensions and their descriptions, index-aligned.</summary>
    public static void Io(WriteMultiformatFile* writer, StringCollection extensions, StringCollection descriptions)
    {
        if (writer == null || extensions == null || descriptions == null)
            return;
        string[,] formats = { { "jpg", "JPEG" }, { "tif", "TIFF" }, { "bmp", "Windows Bitmap" }, { "png", "Portable Network Graphics" } };
        for (int i = 0; i < writer->m_formatCount && i < formats.GetLength(0); i++)
        {
            extensions.Add(formats[i, 0]);
            descriptions.Add(formats[i, 1]);
        }
    }

    /// <summary>The deleting destructor: frees the writer.</summary>
    public static void delete(WriteMultiformatFile* writer, uint flags)
    {
        if (writer != null)
            Marshal.FreeHGlobal((IntPtr)writer);
    }
}
