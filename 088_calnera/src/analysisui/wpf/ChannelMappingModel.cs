/*
 * Builds the rows of a channel-mapping dialog. Each channel the pipeline uses becomes a
 * ChannelMappingItem if at least one operation reads it. Each row is pre-matched by channel index
 * against the channels now available. Acceptance stays blocked until every row has a match, and
 * GetMapping then turns the rows into an old-to-new channel dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Vision.Wpf.Controls;

using calnera.analysis.core;

namespace calnera.analysisui.wpf
{
  internal class ChannelMappingItem : PropertyChangedModel
  {
    private const string STATUS_OK = "Ok";
    private const string STATUS_MISSING = "Missing";

    private ChannelWithIcon m_matchedChannel;

    public ChannelIdentifier Channel { get; }
    public int ChannelIndex { get; }
    public string ChannelName { get; }
    public ChannelWithIcon[] AvailableChannels { get; }

    public ChannelWithIcon MatchedChannel
    {
      get => m_matchedChannel;
      set
      {
        if ( m_matchedChannel != value )
        {
          m_matchedChannel = value;
          OnPropertyChanged( nameof( MatchedChannel ) );
        }
      }
    }

    public string Status { get; }
    public string OperationUsage { get; }
    public string OperationUsageForTooltip { get; }

    public ChannelMappingItem( ChannelWithIcon[] availableChannels,
                               ChannelIdentifier channel,
                               string[] operationUsage )
    {
      AvailableChannels = availableChannels;
      Channel = channel;
      ChannelIndex = channel.ChannelIndex;
      // The displayed number is one-based, so ChannelIndex 0 shows as "Channel #1".
      ChannelName = $"Channel #{channel.ChannelIndex + 1}";
      // The initial guess is the first available channel with the same index, or null when none
      // matches or the array is null.
      MatchedChannel =
        availableChannels?.FirstOrDefault( ch => ch.Channel.ChannelIndex == channel.ChannelIndex );
      OperationUsage = string.Join( ", ", operationUsage );
      OperationUsageForTooltip = string.Join( "\n", operationUsage );
      // Status is taken from that initial match only and does not follow later changes to
      // MatchedChannel.
      Status = m_matchedChannel == null ? STATUS_MISSING : STATUS_OK;
    }
  }

  internal class ChannelMappingModel : PropertyChangedModel
  {
    private const string MissingChannelText =
      "The pipeline was defined for an image set with different channels. Complete the channel mapping for the missing channels.";

    private const string RematchChannelText =
      "The pipeline can be applied to a different set of channels. Complete the channel mapping for the channels in question.";

    public ChannelMappingModel()
    {
      // The body is empty; the only logic is CanClose as CanExecute.
      AcceptCommand = new RelayCommand( o =>
        {
          // Do nothing (that's the trick here)
        }, CanClose );
      Items = new List<ChannelMappingItem>();
    }

    public ChannelMappingModel( ChannelIdentifier[] availableIdentifiers,
                                ChannelIdentifier[] usedChannels,
                                string[][] usingOperations )
    {
      var availableIdentifiersWithIcon = availableIdentifiers
        .Select( identifier => new ChannelWithIcon( identifier ) ).ToArray();

      // usingOperations runs parallel to usedChannels by index, and channels that no operation
      // uses get no row. For example, used [c0, c1, c2] with operation lists [[A], [], [B]] gives
      // rows for c0 and c2 only.
      Items = usedChannels
        .Select( ( ch, index ) => usingOperations[index].Length > 0 ? new ChannelMappingItem(
                   availableIdentifiersWithIcon, ch, usingOperations[index] )
                 : null )
        .Where( item => item != null ).ToList();
      AvailableChannelIdentifiers = availableIdentifiers;
      AcceptCommand = new RelayCommand( o =>
        {
          // Do nothing (that's the trick here)
        }, CanClose );
      HelpText = Items.Any( item => item.MatchedChannel == null )
                   ? MissingChannelText
                   : RematchChannelText;
    }

    public ICommand AcceptCommand { get; }
    public ChannelIdentifier[] AvailableChannelIdentifiers { get; }
    public List<ChannelMappingItem> Items { get; }
    public string HelpText { get; }

    /// <summary>
    /// Every item needs a MatchedChannel here, which CanClose requires before acceptance.
    /// </summary>
    public Dictionary<ChannelIdentifier, ChannelIdentifier> GetMapping()
    {
      return Items.ToDictionary( item => item.Channel, item => item.MatchedChannel.Channel );
    }

    private bool CanClose( object obj )
    {
      return Items.All( item => item.MatchedChannel != null );
    }
  }
}
