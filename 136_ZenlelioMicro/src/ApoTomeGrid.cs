/*
 * Grid kinds for the ApoTome, with Undefined as the zero default; display names come from
 * localized resources.
 */
using global::System.ComponentModel;
using global::System.Resources;
using global::Zenlelio.Micro.Imaging.Resources;
using global::Zenlelio.Micro.Resources;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Localized names are looked up in ResourceStrings under the group key ApoTomeGrid.
	/// </summary>
	[global::Zenlelio.Micro.Reflection.LocalizedEnumAttribute(GroupKey="ApoTomeGrid", ResourcesType=typeof(global::Zenlelio.Micro.Imaging.Resources.ResourceStrings))]
	public enum ApoTomeGrid
	{
		Undefined = 0,
		VL = 1,
		VH = 2,
		VD = 3,
		EL = 4,
		EH = 5,
		ED = 6,
		AL = 7,
		AH = 8,
		AD = 9,
		OL = 10,
		OH = 11,
		OD = 12,
		L1 = 13,
		M = 14,
		H1 = 15,
		IL = 16,
		IM = 17,
		IH = 18,
		WL = 19,
		WM = 20,
		WH = 21
	}
}
