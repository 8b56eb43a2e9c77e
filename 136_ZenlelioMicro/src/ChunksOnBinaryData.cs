using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro {
  /// <summary>
  /// Enumerate, find and retrieve data of chunks that are placed in a BinaryData instance.
  /// </summary>
  /// <remarks>
  /// It is the task of the user of this class to append chunks to the end of the
  /// BinaryData instance.
  /// </remarks>
  public class ChunksOnBinaryData {
    /// <summary>
    /// Only a reference is held, so chunks appended to the BinaryData later are seen by the next
    /// enumeration.
    /// </summary>
    BinaryData bd;

    const int SizeOfGuid = 16;
    /// <summary>
    /// A header is the 16-byte GUID followed by a 4-byte little-endian Int32 size, so 16 + 4 = 20
    /// bytes.
    /// </summary>
    const int SizeOfChunkHeader = 20;

    /// <remarks>
    /// A reference to bd is kept
    /// </remarks>
    public ChunksOnBinaryData(BinaryData bd) {
      this.bd = bd;
    }

    /// <summary>
    /// The BinaryData reference.
    /// </summary>
    public BinaryData BinaryData {
      get {
        return bd;
      }
    }

    /// <summary >
    /// Enumerates the chunk's header.
    /// </summary>
    public IEnumerable<ChunkHeader> EnumChunks() {
      // Enumerate all chunks by doing lazy evaluation (yield return)
      return EnumChunksAndOffsets().Select(c => c.ChunkHeader);
    }

    /// <summary >
    /// Enumerates the chunk's data info.
    /// </summary>
    public IEnumerable<ChunkDataInfo> EnumChunkData() {
      // Enumerate all chunks by doing lazy evaluation (yield return) and return the chunk data infos
      return EnumChunksAndOffsets().Select(c => new ChunkDataInfo() {
        Guid = c.ChunkHeader.Guid,
        Offset = c.Offset + SizeOfChunkHeader,
        Size = c.ChunkHeader.Size
      });
    }

    /// <summary>
    /// Tries to find the chunk with the specified GUID and returns the chunk data info.
    /// </summary>
    public bool TryFindChunk(Guid guid, ref ChunkDataInfo dataInfo) {
      // Enumerate all chunks by doing lazy evaluation (yield return).
      var chunkHeader = EnumChunksAndOffsets().FirstOrDefault(c => c.ChunkHeader.Guid == guid);
      // FirstOrDefault yields a zeroed struct when nothing matches, so a chunk whose GUID is all
      // zero cannot be found by this method.
      if (chunkHeader.ChunkHeader.Guid == default(Guid)) {
        return false;
      }

      dataInfo.Guid = chunkHeader.ChunkHeader.Guid;
      dataInfo.Offset = chunkHeader.Offset + SizeOfChunkHeader;
      dataInfo.Size = chunkHeader.ChunkHeader.Size;
      return true;
    }

    /// <summary>
    /// Tires to retrieve the chunk's data with the specified GUID.
    /// </summary>
    public bool TryGetChunkData(Guid guid, ref byte[] data) {
      ChunkHeaderAndOffset h = new ChunkHeaderAndOffset();
      if (TryFindChunk(guid, ref h) == false) {
        return false;
      }

      // A short read means the chunk runs past the end of the data; data is still assigned in that
      // case even though false is returned.
      data = bd.GetBytes(AdvanceOffsetBehindChunkHeader(h.Offset), h.ChunkHeader.Size);
      if (data.Length == h.ChunkHeader.Size) {
        return true;
      }
      return false;
    }


    private static int AdvanceOffsetBehindChunkHeader(int offset) {
      return offset + SizeOfChunkHeader;
    }

    /// <summary>
    /// Chunks are laid out back to back from offset 0. A header at 0 with size 100 puts the next
    /// header at 0 + 20 + 100 = 120.
    /// </summary>
    IEnumerable<ChunkHeaderAndOffset> EnumChunksAndOffsets() {
      int offset = 0;
      ChunkHeader chunkHeader = new ChunkHeader();

      while (TryGetChunkHeaderAt(offset, ref chunkHeader)) {
        // A negative size would move the walk backwards and could loop forever, so the walk stops.
        if (offset < 0 || chunkHeader.Size < 0)
          yield break;

        // The end is computed in long so that offset + 20 + size cannot overflow int before the
        // range check.
        long chunkEnd = (long)offset + SizeOfChunkHeader + chunkHeader.Size;
        // A chunk that claims more bytes than remain ends the walk; it and anything after it are
        // not reported.
        if (chunkEnd > bd.Length || chunkEnd > int.MaxValue)
          yield break;

        yield return new ChunkHeaderAndOffset() { Offset = offset, ChunkHeader = chunkHeader };

        // This cast is in range because chunkEnd was just checked against int.MaxValue.
        offset = (int)chunkEnd;
      }
    }

    /// <summary>
    /// The first chunk with a matching GUID wins; later duplicates are never reached.
    /// </summary>
    bool TryFindChunk(Guid guid, ref ChunkHeaderAndOffset chunkHeaderAndOffset) {
      ChunkHeaderAndOffset? chunkHeaderFound = null;

      ForAllChunks((ChunkHeader chunkHeader, int offset) => {
        if (chunkHeader.Guid == guid) {
          chunkHeaderFound = new ChunkHeaderAndOffset() { Offset = offset, ChunkHeader = chunkHeader };
          return false;
        }
        return true;
      });

      if (chunkHeaderFound.HasValue && chunkHeaderFound.HasValue) {
        chunkHeaderAndOffset = chunkHeaderFound.Value;
        return true;
      }

      return false;
    }

    bool TryGetChunkHeaderAt(int offset, ref ChunkHeader chunkHeader) {
      if (offset >= bd.Length) {
        return false;
      }

      byte[] data = bd.GetBytes(offset, SizeOfChunkHeader);
      // GetBytes returns an empty array when no memory is allocated, which ends the walk here.
      if (data.Length < SizeOfChunkHeader) {
        return false;
      }

      byte[] guid = new byte[SizeOfGuid];
      Array.Copy(data, guid, SizeOfGuid);

      chunkHeader.Guid = new Guid(guid);
      chunkHeader.Size = BitConverter.ToInt32(data, SizeOfGuid);

      return true;
    }

    void ForAllChunks(Func<ChunkHeader, int, bool> function) {
      foreach (var chunkHeaderAndOffset in EnumChunksAndOffsets()) {
        if (function(chunkHeaderAndOffset.ChunkHeader, chunkHeaderAndOffset.Offset) == false) {
          return;
        }
      }
    }

    public struct ChunkDataInfo {
      public Guid Guid;
      public int Offset;
      public int Size;
    };

    public struct ChunkHeader {
      public Guid Guid;
      public int Size;
    }

    struct ChunkHeaderAndOffset {
      public int Offset;
      public ChunkHeader ChunkHeader;
    }
  }
}
