/*
 * Holds the immutable buffer and allocation sizes, in bytes, that every ZisRawFile of a set is
 * created with, validated once in the constructor. Every parameter has a default, so callers can
 * name only the values that differ.
 */
using System;

namespace Zenlelio.Micro.Imaging.Codecs;

public class ZisRawFileSetOptions
{
    public const int MebiByte = 1024 * 1024;

    public const int DefaultWriteOutSizeBytes = MebiByte * 4;
    public const int DefaultRingBufferSizeBytes = MebiByte * 16;
    public const int DefaultSectorSize = 0;

    public const int DefaultNetworkWriteOutSizeBytes = MebiByte * 16;
    public const int DefaultNetworkRingBufferSizeBytes = MebiByte * 64;

    /// <summary>
    /// The default fixed mapping size is this value times 1000, which is 100000000 bytes.
    /// </summary>
    public const int DefaultAllocationSizeBytes = 100_000;

    public ZisRawFileSetOptions(
        int writeOutSize = DefaultWriteOutSizeBytes,
        int ringBufferSize = DefaultRingBufferSizeBytes,
        int subBlockDirectoryAllocationSize = DefaultAllocationSizeBytes,
        int attachmentDirectoryAllocationSize = DefaultAllocationSizeBytes,
        int metadataAllocationSize = DefaultAllocationSizeBytes,
        long fixedMappingSize = DefaultAllocationSizeBytes * 1_000,
        int sectorSize = DefaultSectorSize)
    {
        WriteOutSize = writeOutSize;
        RingBufferSize = ringBufferSize;
        SubBlockDirectoryAllocationSize = subBlockDirectoryAllocationSize;
        AttachmentDirectoryAllocationSize = attachmentDirectoryAllocationSize;
        MetadataAllocationSize = metadataAllocationSize;
        FixedMappingSize = fixedMappingSize;
        // Validation runs after the properties are set, but a failing check throws before the
        // object is returned. Buffers must be positive multiples of 4096, and the ring buffer must
        // be at least the write-out size. For example, the defaults of 4 MiB (1024 × 4096) and 16
        // MiB pass, 5000 fails the multiple check, and an 8 MiB write-out with a 4 MiB ring fails
        // the last check.
        if (WriteOutSize <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(writeOutSize));
        }
        if (WriteOutSize % 4096 != 0)
        {
            throw new ArgumentException($"{nameof(writeOutSize)} must be a multiple of 4096.",nameof(writeOutSize));
        }

        if (RingBufferSize <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(ringBufferSize));
        }
        if (RingBufferSize % 4096 != 0)
        {
            throw new ArgumentException($"{nameof(ringBufferSize)} must be a multiple of 4096.",nameof(ringBufferSize));
        }

        if (RingBufferSize < WriteOutSize)
        {
            throw new ArgumentException($"{ringBufferSize} must be greater than or equal to {writeOutSize}.");
        }

        // The sector size is taken as given, with no range check.
        SectorSize = sectorSize;

        // Allocation and mapping sizes may be zero but not negative.
        if (SubBlockDirectoryAllocationSize < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(subBlockDirectoryAllocationSize));
        }
        if (AttachmentDirectoryAllocationSize < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(attachmentDirectoryAllocationSize));
        }
        if (MetadataAllocationSize < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(metadataAllocationSize));
        }
        if (FixedMappingSize < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(fixedMappingSize));
        }

    }
    public int WriteOutSize { get; }
    public int RingBufferSize { get; }

    public int SectorSize { get; }

    public int SubBlockDirectoryAllocationSize { get; }

    public int AttachmentDirectoryAllocationSize { get; }


    public int MetadataAllocationSize { get; }


    public long FixedMappingSize { get; }
}
