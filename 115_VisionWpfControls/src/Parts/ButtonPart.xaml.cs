/*
 * An items control whose appearance comes from the theme style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls.Parts {
	public class ButtonPart : ItemsControl {
		static ButtonPart () {
			DefaultStyleKeyProperty.OverrideMetadata (typeof (ButtonPart), new FrameworkPropertyMetadata (typeof (ButtonPart)));
		}
	}
}
