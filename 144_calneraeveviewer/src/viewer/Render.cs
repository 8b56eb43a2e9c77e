/*
 * Declares rendering, lighting, opacity and tonemap modes, where default(RenderMode) is Mip, not
 * None.
 */
namespace calnera.eveviewer.viewer {
	/// <summary>
	/// None is last here, with value 3, but first in OpacityLightMode and TonemapMode.
	/// </summary>
	public enum RenderMode {
		Mip,
		Volumetric,
		Transparency,
		None
	}

	public enum LightMode {
		Uniform,
		UniformEnhanced,

		Directional,
		Point
	}

	internal enum OpacityLightMode {
		None,
		Specular,
		Reflective
	}
	
	internal enum TonemapMode {
		None,
		Simple,
		Advanced
	}
}
