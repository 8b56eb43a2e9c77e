/*
 * Bit flags for processing axes, one bit each; XY, XZ, YZ and XYZ are sums, e.g. XYZ = 1+2+4 = 7.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing;

[Flags]
[LocalizedEnum(GroupKey = "Zenlelio.Micro.Imaging.ImageDimension")]
public enum ProcessingDimensions
{
	X = 1,
	Y = 2,
	Z = 4,
	T = 8,
	C = 16,
	A = 32,
	XY = X + Y,
	XZ = X + Z,
	YZ = Y + Z,
	XYZ = X + Y + Z,
}
