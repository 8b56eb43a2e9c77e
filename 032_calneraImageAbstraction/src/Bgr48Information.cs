/*
 * Describes 16-bit BGR pixels on the shared BGRInformation base. Three UInt16 channels give the
 * 6-byte size, and the HSI conversion uses UInt16.MaxValue, 65535, as the channel maximum.
 */
using System;

namespace calnera.ImageAbstraction
{
    internal class Bgr48Information : BGRInformation<BGR48Pixel, UInt16>
    {
        public override PixelType ComponentType => PixelType.UInt16;
        public override PixelType PixelType => PixelType.Bgr48;
        public override string Name => "BGR Int 48-bit";
        public override int SizeInBytes => 6;
        public override void BGRtoHSI(Array bgr, Array hsi)
        {
            PixelTypeComponentAccessor.BGRtoHSI<BGR48Pixel, UInt16Pixel>(bgr as BGR48Pixel[], hsi as BGR48Pixel[],
                UInt16.MaxValue, ComponentCount,
                GetComponentIndex(PixelTypeComponent.B), GetComponentIndex(PixelTypeComponent.G), GetComponentIndex(PixelTypeComponent.R));
        }
    }
}
