using System;

namespace calnera.browser.filter
{
    public partial class CopyImageDataFilter
    {
        /// <summary>Copies the input tile into the output tile (as many bytes as both hold).</summary>
        protected override unsafe void filterTile(DataBufferPtr input, DataBufferPtr output)
        {
            DataBuffer* from = input, to = output;
            long bytes = Math.Min(from->Size, to->Size);
            Buffer.MemoryCopy((void*)from->Data, (void*)to->Data, to->Size, bytes);
        }
    }
}
