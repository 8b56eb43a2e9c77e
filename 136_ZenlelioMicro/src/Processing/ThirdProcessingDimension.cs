/*
 * Picks a third dimension; each value is the member's own letter as a char code, None being zero.
 */
using System.ComponentModel.DataAnnotations;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "Zenlelio.Micro.Imaging.ImageDimension")]
[ScriptingAPI]
public enum ThirdProcessingDimension
{
	Z = 'Z',
	T = 'T',
	C = 'C',
	R = 'R',
	V = 'V',
	I = 'I',
	H = 'H',
	None = 0,
}
