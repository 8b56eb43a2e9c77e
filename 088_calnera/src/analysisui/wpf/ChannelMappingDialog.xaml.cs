using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BrowserControls;

using Vision.Wpf.Controls;

using calnera.analysis.core;

namespace calnera.analysisui.wpf
{
	/// <summary>
	/// Represents a dialog to update channel mapping list.
	/// </summary>
	internal partial class ChannelMappingDialog : VisionWindow
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelMappingDialog"/> class.
		/// </summary>
		public ChannelMappingDialog( )
		{
			InitializeComponent();
		}

		/// <summary>
		/// Updates and returns ChannelMappingModel
		/// </summary>
		public ChannelMappingModel Model
		{
			get
			{
				// Returns null when the DataContext is not a ChannelMappingModel.
				return DataContext as ChannelMappingModel;
			}
			set
			{
				DataContext = value;
			}
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult already closes a window shown with ShowDialog; the Close call
			// covers other cases.
			DialogResult = true;
			Close();
		}

		private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ContextHelpProvider.ShowHelp(1022);
			e.Handled = true;
		}
	}

	/// <summary>
	/// Pairs a channel with a gradient brush built from its gradient for display next to its name.
	/// </summary>
	class ChannelWithIcon
	{
		public ChannelWithIcon (ChannelIdentifier channel)
		{
			Channel = channel;
			// The brush is built once here; a later change to the channel's gradient is not
			// reflected.
			Gradient = calnera.shareui.controls.GradientBrushes.CreateBrush( channel.Gradient, true, 21 );
		}

		public ChannelIdentifier Channel { get; }

		public String Name { get { return Channel.Name; } }

		public System.Windows.Media.Brush Gradient { get; }
	}
}
