/*
 * Fixed names for binary attachments, kept as constants so every reader and writer uses the same
 * string. Each value matches its member name except LightSheet.
 */
namespace Zenlelio.Micro
{
	public static class BinaryDataNames
	{
		public const string Thumbnail = "Thumbnail";

		public const string Preview = "Preview";

		public const string Experiment = "Experiment";

		public const string HardwareSetting = "HardwareSetting";

		public const string TimeStamps = "TimeStamps";

		public const string EventList = "EventList";

		public const string Lookuptables = "Lookuptables";

		public const string PalMoleculeList = "PalMoleculeList";

		public const string FocusPositions = "FocusPositions";

		public const string MVM = "MVM";

		public const string Label = "Label";

		public const string Prescan = "Prescan";

		public const string Profile = "Profile";

		public const string SlidePreview = "SlidePreview";

		public const string DisparityMapLsmCamera = "DisparityMapLsmCamera";

		public const string FiberMatrix = "FiberMatrix";

		/// <summary>
		/// The stored name is "SLM", not "LightSheet", so code matching attachments must use this
		/// constant rather than nameof(LightSheet).
		/// </summary>
		public const string LightSheet = "SLM";
	}
}
