/*
 * Describes 32-bit float BGR pixels on the shared BGRInformation base. Three 4-byte floats give
 * the 12-byte size. It overrides IsFloatingPoint, which the base leaves false, and its HSI
 * conversion uses 1 as the channel maximum.
 */
using System;
using System.Numerics;

namespace calnera.ImageAbstraction
{
    internal class Bgr96FloatInformation : BGRInformation<BGR96FloatPixel, float>
    {
        public override PixelType ComponentType => PixelType.Float32;
        public override PixelType PixelType => PixelType.Bgr96Float;
        public override string Name => "BGR Float 96-bit";
        public override int SizeInBytes => 4 * 3;
        public override bool IsFloatingPoint => true;

        public override void BGRtoHSI(Array bgr, Array hsi)
        {
            PixelTypeComponentAccessor.BGRtoHSI<BGR96FloatPixel, Float32Pixel>(bgr as BGR96FloatPixel[], hsi as BGR96FloatPixel[],
                1, ComponentCount,
                GetComponentIndex(PixelTypeComponent.B), GetComponentIndex(PixelTypeComponent.G), GetComponentIndex(PixelTypeComponent.R));
        }
    }
}
