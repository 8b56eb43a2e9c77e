/*
 * Fill patterns for graphics, localized under the FillStyle key. Solid is 0, so an unset value
 * fills solidly rather than meaning None (1).
 */
using global::Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Graphics
{
	[global::Zenlelio.Micro.Reflection.LocalizedEnumAttribute(GroupKey="FillStyle", ResourcesType=typeof(global::Zenlelio.Micro.Imaging.Resources.ResourceStrings))]
	public enum FillStyle
	{
		Solid = 0,
		None = 1,
		HorizontalLine = 2,
		VerticalLine = 3,
		DownwardsDiagonal = 4,
		UpwardsDiagonal = 5,
		Cross = 6,
		DiagonalCross = 7
	}
}
