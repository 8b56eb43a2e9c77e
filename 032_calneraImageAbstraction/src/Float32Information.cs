/*
 * Describes single-component 32-bit float pixels on the shared basic base class. It overrides the
 * component type, the 4-byte size and the float range, and sets the restricted maximum to 1.
 */
using System.Numerics;

namespace calnera.ImageAbstraction
{
    public class Float32Information : BasicPixelTypeInformation<float, Float32Pixel>
    {
        public override PixelType ComponentType => PixelType.Float32;
        public override bool IsFloatingPoint => true;

        public override PixelType PixelType => PixelType.Float32;

        public override string Name => "Float 32-bit";

        public override int SizeInBytes => 4;

        public override double MinValue => float.MinValue;
        public override double MaxValueRestricted => 1;
        public override double MaxValue => float.MaxValue;
    }
}
