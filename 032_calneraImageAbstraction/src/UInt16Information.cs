/*
 * Describes unsigned 16-bit single-value pixels stored in two bytes, whose full and restricted
 * maximum are both 65535, starting from 0.
 */
using System;

namespace calnera.ImageAbstraction;

public class UInt16Information : BasicPixelTypeInformation<ushort, UInt16Pixel>
{
    public override PixelType ComponentType => PixelType.UInt16;
    public override bool IsFloatingPoint => false;
    public override string Name => "Int 16-bit";
    public override PixelType PixelType => PixelType.UInt16;
    public override int SizeInBytes => 2;
    public override double MinValue => 0;
    public override double MaxValueRestricted => ushort.MaxValue;
    public override double MaxValue => ushort.MaxValue;
}
