/*
 * Channel list with a selectable current channel and display switches for lambda coding, merged
 * channels, the range indicator and channel colors; some switches come with an enabled flag beside
 * them. Raises normal and weak property changes.
 */
using global::System.Collections.Generic;
using global::Zenlelio.Micro.Imaging.View;

namespace Zenlelio.Micro.Imaging
{
	public interface IChannelDisplayInfoProvider : INotifyWeakPropertyChanged, global::System.ComponentModel.INotifyPropertyChanged, INotifyOnlyWeakPropertyChanged
	{
		IReadOnlyList<IChannelDisplayInfo> Channels { get; }

		IChannelDisplayInfo SelectedChannel { get; set; }

		bool HasAdvancedSettings { get; }

		bool IsLambdaCoded { get; }

		bool ShowLambdaCoded { get; set; }

		bool IsMergeChannelsEnabled { get; }

		bool MergeChannels { get; set; }

		bool ShowRangeIndicator { get; set; }

		bool ShowChannelColors { get; set; }

		QuickColorSetup ColorSetup { get; }

		bool IsWeightEnabled { get; }
	}
}
