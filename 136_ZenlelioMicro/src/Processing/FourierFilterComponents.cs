using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing;

/// <summary>
/// Represents all color components used for a Fourier color filter.
/// </summary>
[Flags]
public enum FourierFilterComponents : int
{
	/// <summary>
	/// Filter for the principle component of the Fourier filter.
	/// </summary>
	PrincipalComponent = 1,
	/// <summary>
	/// Filter for the first harmonic of the Fourier filter.
	/// </summary>
	FirstHarmonic = 1 << 1,
	/// <summary>
	/// Filter for the second harmonic of the Fourier filter.
	/// </summary>
	SecondHarmonic = 1 << 2,
	/// <summary>
	/// Filter for the third harmonic of the Fourier filter.
	/// </summary>
	ThirdHarmonic = 1 << 3,
	/// <summary>
	/// Filter for the forth harmonic of the Fourier filter.
	/// </summary>
	FourthHarmonic = 1 << 4,
	/// <summary>
	/// Filter for the fifth harmonic of the Fourier filter.
	/// </summary>
	FifthHarmonic = 1 << 5,
	/// <summary>
	/// Filter for the sixth harmonic of the Fourier filter.
	/// </summary>
	SixthHarmonic = 1 << 6,
	/// <summary>
	/// Filter for the seventh harmonic of the Fourier filter.
	/// </summary>
	SeventhHarmonic = 1 << 7,
	/// <summary>
	/// Filter for the harmonics of the Fourier filter equal to two times the principal component.
	/// </summary>
	SecondAndFifthHarmonic = SecondHarmonic | FifthHarmonic,	// twice the principal frequency
	/// <summary>
	/// select the principal and second and fifth harmonic components in the Fourier filter.
	/// </summary>
	PrincipalSecondAndFifthHarmonic = 
		PrincipalComponent | SecondHarmonic | FifthHarmonic,
	/// <summary>
	/// Combines the principal component, the first harmonic and the SecondAndFifthHarmonic pair, so
	/// its value is 1 + 2 + 4 + 32 = 39.
	/// </summary>
	PrincipalFirstSecondAndFifthHarmonic = 
		PrincipalComponent | FirstHarmonic | SecondHarmonic | FifthHarmonic,
	/// <summary>
	/// select all components 
	/// </summary>
	All = PrincipalComponent | FirstHarmonic | SecondHarmonic | ThirdHarmonic |
			FourthHarmonic | FifthHarmonic | SixthHarmonic | SeventhHarmonic,
	/// <summary>
	/// do not select anything in the Fourier components
	/// </summary>
	None = 0,
}
