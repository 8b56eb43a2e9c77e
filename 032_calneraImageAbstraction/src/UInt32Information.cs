/*
 * Describes unsigned 32-bit single-value pixels stored in four bytes, whose full and restricted
 * maximum are both uint.MaxValue, starting from 0.
 */
using System;

namespace calnera.ImageAbstraction;

public class UInt32Information : BasicPixelTypeInformation<uint, UInt32Pixel>
{
    public override PixelType ComponentType => PixelType.UInt32;
    public override bool IsFloatingPoint => false;
    public override string Name => "Int 32-bit";
    public override PixelType PixelType => PixelType.UInt32;
    public override int SizeInBytes => 4;
    public override double MinValue => 0;
    public override double MaxValueRestricted => uint.MaxValue;
    public override double MaxValue => uint.MaxValue;
}
