/*
 * Hands out the P/Invoke-based zstd objects by asking Factory for one on every call or property
 * read. The context cache is always reported as disabled, and enabling it has no effect.
 */
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation;

internal class ZstdFactory : IZstdFactory
{
    public IZstdSupportFunctions SupportFunctions
    {
        get
        {
            return Factory.CreateZstdSupportFunctions();
        }
    }

    public bool IsContextCacheEnabled => false;

    public void EnableContextCache()
    {
        // Ignored for pinvoke based implementation
    }

    public IZstdCompressBasic GetCompressBasic()
    {
        return Factory.CreateZstdCompress();
    }

    public IZstdCompressBasicEx GetCompressBasicEx()
    {
        throw new NotImplementedException();
    }

    public IZstdDecompressBasic GetDecompressBasic()
    {
        return Factory.CreateZstdDecompress();
    }
}
