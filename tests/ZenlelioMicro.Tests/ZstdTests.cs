using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenlelio.Micro.Native.Interfaces;

// The library's services and the native stand-in are process-wide: its tests run one after the other
// (in parallel the Mono test host crashed now and then).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenlelioMicro.Tests
{
    public class ZstdTests
    {
        private static readonly byte[] Data = Enumerable.Range(0, 4096).Select(i => (byte)(i % 17)).ToArray();

        // Job: Zstd compression and decompression through the native library.
        [Fact]
        public void CompressedDataDecompressesToTheOriginal()
        {
            var compressor = Factory.CreateZstdCompress();
            var output = new byte[(int)(ulong)compressor.CalculateMaxCompressedSize((nuint)Data.Length)];
            int size = (int)compressor.Compress(Data, output, new Dictionary<string, object> { ["CompressionLevel"] = "Best" });
            var compressed = output.Take(size).ToArray();

            var decompressor = Factory.CreateZstdDecompress();
            Assert.Equal((ulong)Data.Length, decompressor.GetUncompressedSize(compressed));
            var back = new byte[Data.Length];
            Assert.Equal((nuint)Data.Length, decompressor.Decompress(compressed, back));
            Assert.Equal(Data, back);
        }

        [Fact]
        public void DecompressErrorsAreMapped()
        {
            var compressor = Factory.CreateZstdCompress();
            var output = new byte[8192];
            int size = (int)compressor.Compress(Data, output, null);
            var decompressor = Factory.CreateZstdDecompress();

            var tooSmall = Assert.Throws<ZstdDecompressorException>(() => decompressor.Decompress(output.AsSpan(0, size), new byte[10]));
            var invalid = Assert.Throws<ZstdDecompressorException>(() => decompressor.Decompress(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new byte[10]));
            Assert.Equal(ZstdDecompressorException.ExcpReason.DestBufferSizeTooSmall, tooSmall.Reason);
            Assert.Equal(ZstdDecompressorException.ExcpReason.InvalidData, invalid.Reason);
        }

        [Fact]
        public unsafe void HighLowBytePackPutsLowBytesFirst()
        {
            var source = new byte[] { 0x01, 0xA1, 0x02, 0xA2, 0x03, 0xA3 };
            var packed = new byte[6];
            fixed (byte* s = source)
            fixed (byte* d = packed)
            {
                Factory.CreateZstdSupportFunctions().HighLowBytePack((IntPtr)s, (UIntPtr)6, (IntPtr)d);
            }

            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0xA1, 0xA2, 0xA3 }, packed);
        }
    }
}
