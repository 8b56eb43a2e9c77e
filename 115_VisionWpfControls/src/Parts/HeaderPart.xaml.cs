/*
 * Code-behind for a user control that exposes Header and Message as string dependency properties,
 * so both can be bound or styled. The CLR wrappers only forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls.Parts {
	/// <summary>
	/// Interaction logic for HeaderPart.xaml
	/// </summary>
	public partial class HeaderPart : UserControl {

		/// <summary>
		/// Until a value is set, the properties report the placeholder texts "Header" and
		/// "Message".
		/// </summary>
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof (string), typeof(HeaderPart), new FrameworkPropertyMetadata("Header"));
		public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(nameof(Message), typeof(string), typeof(HeaderPart), new FrameworkPropertyMetadata("Message"));

		public HeaderPart () {
			InitializeComponent ();
		}

		public string Header {
			get => (string)GetValue (HeaderProperty);
			set => SetValue (HeaderProperty, value);
		}
		public string Message {
			get => (string)GetValue (MessageProperty);
			set => SetValue (MessageProperty, value);
		}
	}
}
