/*
 * Display data for one image channel: names, color brushes, selection and availability switches,
 * maximum dye emission, its dimension metadata and its color mode. Changes are announced through
 * normal and weak property-changed events.
 */
using global::System.Windows.Media;
using global::Zenlelio.Micro.Imaging.View;
using global::Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging
{
	public interface IChannelDisplayInfo : INotifyWeakPropertyChanged, global::System.ComponentModel.INotifyPropertyChanged, INotifyOnlyWeakPropertyChanged
	{
		bool IsAvailable { get; set; }

		string Name { get; }

		string ShortName { get; }

		string ShortDescription { get; }

		Brush ChannelColorBrush { get; }

		SolidColorBrush Brush { get; }

		bool IsSelected { get; set; }

		double DyeMaxEmission { get; }

		DimensionChannelMetadata DimensionChannel { get; }

		ChannelColorModes ColorMode { get; }
	}
}
