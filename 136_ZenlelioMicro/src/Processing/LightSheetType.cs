/*
 * Lists light-sheet profile kinds, numbered from zero with None first.
 */
using System.Text.Json;

namespace Zenlelio.Micro.Processing;
public enum LightSheetType
{
	None,
	Gaussian,
	Sinc3,
	Mathieu,
	CoherentBessel,
	LightSheet
}
