using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing;

/// <summary>
/// Type of Aurox clarity processing indicating different acquisition and usages modes.
/// </summary>
[LocalizedEnum]
public enum AuroxProcessingMode
{
	// Specifies a sectioned Aurox.
	Sectioned = 0,

	// Specifies wide field processing (non-sectioned).
	Widefield = 1,

	// Specifies a processing type that lasts two channels into a single setup 'side-by-side'.
	SideBySide = 2,

	// Specifies a processing mode that uses transmitted light.
	Transmitted = 3,

	// Specifies a processing mode that uses reflected light.
	Reflected = 4,

	// Specifies a processing mode for Aurox used for offline usage, it requires a mosaic created with raw tiles and the height information.
	RawData = 5
}
