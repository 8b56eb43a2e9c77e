/*
 * Class factory service that ImageLib registers; it takes its Zstd factory from the native
 * interfaces Factory.
 */
using Zenlelio.Micro.Imaging.Utilities;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Imaging;

public class ImageLibClassFactoryService : ClassFactoryServiceBase
{
    public override IZstdFactory CreateZstdFactory()
        => Zenlelio.Micro.Native.Interfaces.Factory.CreateZstdFactory();
}
