/*
 * Stereo layouts, each with human-readable text attached through a DescriptionAttribute.
 */
using System.ComponentModel;

namespace calnera.eveviewer.Palettes.EveSettings
{
	public enum StereoMode
	{
		[Description("Side-By-Side")]
		SideBySide = 0,
		[Description("Top-Bottom")]
		TopBottom = 1,
		[Description("Anaglyph (Red/Cyan)")]
		AnaGlyph = 2,
	}
}
