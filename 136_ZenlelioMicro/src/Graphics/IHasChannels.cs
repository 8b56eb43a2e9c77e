/*
 * Advanced hook notified when a channel settings collection changes.
 */
using global::System.ComponentModel;
using global::Zenlelio.Micro.Imaging.View;

namespace Zenlelio.Micro.Graphics
{
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public interface IHasChannels
	{
		void OnChannelsPropertyChanged(ChannelSettingCollection channels);
	}
}
