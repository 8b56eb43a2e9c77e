/*
 * Forwards high/low byte packing straight to NativeInterop, with no argument checks and no mapping
 * of InteropException.
 */
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation;

internal class ZstdSupportFunctions : IZstdSupportFunctions
{
    public void HighLowBytePack(IntPtr data, UIntPtr sizeData, IntPtr dest)
    {
        NativeInterop.Instance.ZstdSupportHighLowBytePack(data, sizeData, dest);
    }
}
