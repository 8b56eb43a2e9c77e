namespace imagecore.interop
{
	public enum ChannelSettingFields
	{
		Modifier = 1,
		ColorMode = 2,
		Range = 4,
		Name = 8,
		Gradient = 0x10,
		GradationCurve = 0x20,
		/// <summary>
		/// Union of all six flags.
		/// </summary>
		All = 0x3F,
		/// <summary>
		/// Names of the parts the display code asks for: gamma, brightness and contrast are the
		/// modifier, the colour is the gradient, the intensities are the range, and a curve
		/// needs the range, the colour mode and the curve itself.
		/// </summary>
		Gamma = Modifier,
		Brightness = Modifier,
		Contrast = Modifier,
		Color = Gradient,
		Intensities = Range,
		ColorRange = Range,
		AllCurve = Range | ColorMode | GradationCurve
	}
}
