using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls.Parts {
	/// <summary>
	/// Simple headered content container to be used as basis for structured content areas.
	/// </summary>
	public class ContentPart : HeaderedContentControl {
		/// <summary>
		/// Makes the control use the ContentPart style from its theme.
		/// </summary>
		static ContentPart () {
			DefaultStyleKeyProperty.OverrideMetadata (typeof (ContentPart), new FrameworkPropertyMetadata (typeof (ContentPart)));
		}
	}
}
