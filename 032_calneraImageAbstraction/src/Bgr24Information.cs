/*
 * Describes 8-bit BGR pixels on top of the shared BGRInformation base, supplying only the byte
 * component type, the name and the 3-byte size (one byte per channel). Its HSI conversion passes
 * byte.MaxValue, 255, as the channel maximum.
 */
using System;

namespace calnera.ImageAbstraction
{
    internal class Bgr24Information : BGRInformation<BGR24Pixel, byte>
    {
        public override PixelType ComponentType => PixelType.UInt8;
        public override PixelType PixelType => PixelType.Bgr24;
        public override string Name => "BGR Int 24-bit";
        public override int SizeInBytes => 3;
        public override void BGRtoHSI(Array bgr, Array hsi)
        {
            PixelTypeComponentAccessor.BGRtoHSI<BGR24Pixel, UInt8Pixel>(bgr as BGR24Pixel[], hsi as BGR24Pixel[],
                byte.MaxValue, ComponentCount,
                GetComponentIndex(PixelTypeComponent.B), GetComponentIndex(PixelTypeComponent.G), GetComponentIndex(PixelTypeComponent.R));
        }
    }
}
