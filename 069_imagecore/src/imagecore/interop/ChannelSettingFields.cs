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
		All = 0x3F
	}
}
