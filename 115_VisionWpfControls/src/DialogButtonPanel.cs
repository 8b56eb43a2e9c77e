using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls {
	/// <summary>
	/// Panel control for dialog buttons
	/// </summary>
	internal class DialogButtonPanel : ItemsControl {
		/// <summary>
		/// Points the default style key at this type so the panel uses its own theme style, not the
		/// ItemsControl one.
		/// </summary>
		static DialogButtonPanel () {
			DefaultStyleKeyProperty.OverrideMetadata (typeof (DialogButtonPanel), new FrameworkPropertyMetadata (typeof (DialogButtonPanel)));
		}
	}
}
