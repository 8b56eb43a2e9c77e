/*
 * Describes unsigned 8-bit single-value pixels stored in one byte, whose full and restricted
 * maximum are both 255, starting from 0.
 */
namespace calnera.ImageAbstraction;

public class UInt8Information : BasicPixelTypeInformation<byte, UInt8Pixel>
{
    public override PixelType ComponentType => PixelType.UInt8;
    public override bool IsFloatingPoint => false;

    public override PixelType PixelType => PixelType.UInt8;
    public override string Name => "Int 8-bit";
    public override int SizeInBytes => 1;
    public override double MinValue => 0;
    public override double MaxValueRestricted => byte.MaxValue;
    public override double MaxValue => byte.MaxValue;
}
