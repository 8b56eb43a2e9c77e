namespace Zenlelio.Micro.Interfaces;

using System;

/// <summary>
/// Interface to write data into a <see cref="System.IO.Stream"/>
/// </summary>
public interface IUrbWriterStream : IDisposable
{
    /// <summary>
    /// This method writes the given data block to the stream represented by this object.
    /// </summary>
    /// <param name="ptr">Pointer to the block of memory</param>
    /// <param name="size">Number of bytes in the memory block</param>
    void WriteDataBlock(IntPtr ptr, int size);
}
