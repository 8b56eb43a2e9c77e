namespace imagecore.interop
{
	/// <summary>
	/// Which time of an image stack ImageStack_GetTime returns.
	/// </summary>
	public static class TimeGetMode
	{
		public const int CreationTime = NativeMethods.AIC_STACK_TIME_CREATED;
		public const int ModificationTime = NativeMethods.AIC_STACK_TIME_MODIFIED;
	}
}
