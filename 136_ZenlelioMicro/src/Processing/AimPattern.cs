/*
 * Lists AIM patterns with explicit values: Other 0, UserDefined 1, and named patterns 2 to 9.
 */
using System.Text.Json;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

public enum AimPattern
{
	Other = 0,
	UserDefined = 1,

	Brightfield = 2,
	Darkfield = 3,
	Annular = 4,
	Oblique = 5,
	PhaseGradient = 6,
	VirtualDarkfield = 7,
	QuantitativePhase = 8,
	MultiContrast = 9,
}
