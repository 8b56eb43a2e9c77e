/*
 * Holds the editable output-channel names for a rename-channels operation. Each
 * ConfigureChannelItem keeps an optional override beside a default name and reports a blank
 * override through IDataErrorInfo. It raises an IsModified notification only when that flag
 * actually flips. ConfigureChannelsModel builds the items from the operation's outputs, switches
 * between custom and pattern names, and collects the valid names by channel Id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;

using Vision.Wpf.Controls;

using calnera.analysis.core;

namespace calnera.analysisui.wpf
{
  internal class ConfigureChannelItem : INotifyPropertyChanged, IDataErrorInfo
  {
    /// <summary>
    /// Null means no override, so the default name is shown.
    /// </summary>
    private string m_target;

    public static RoutedCommand ResetNameCommand { get; } = new RoutedCommand();

    public string Id { get; set; }
    public string OperationName { get; set; }
    public string SourceName { get; set; }

    public string TargetName
    {
      get => m_target ?? DefaultTargetName;
      set
      {
        if ( m_target != value )
        {
          // IsModified is sampled before the write so its notification fires only on a real
          // transition, for example when the value is set back to DefaultTargetName.
          var isModifed = IsModified;
          m_target = value;
          OnPropertyChanged( nameof( TargetName ) );
          if ( isModifed != IsModified ) OnPropertyChanged( nameof( IsModified ) );
        }
      }
    }

    public string DefaultTargetName { get; set; }

    public string TargetRaw => m_target ?? DefaultTargetName;
    public bool IsModified => ( m_target != null ) && ( m_target != DefaultTargetName );

    string IDataErrorInfo.this[ string columnName ]
    {
      get
      {
        // A null override is valid because the default is used; only an empty or whitespace
        // override is an error.
        if ( ( columnName == nameof( TargetName ) ) && ( m_target != null ) &&
             string.IsNullOrWhiteSpace( m_target ) )
        {
          return "Channel name must not be empty";
        }

        return null;
      }
    }

    string IDataErrorInfo.Error => null;

    public bool IsValid => ( (IDataErrorInfo)this )[ nameof( TargetName ) ] == null;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged( string propertyName )
    {
      PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
    }
  }

  internal class ConfigureChannelsModel : INotifyPropertyChanged
  {
    private bool m_useCustomNames;

    public ConfigureChannelsModel()
    {
      AcceptCommand = new RelayCommand( o =>
        {
          /* Do nothing here */
        }, CanClose );
      Items = new List<ConfigureChannelItem>
      {
        new ConfigureChannelItem()
          { SourceName = "Ch 1", DefaultTargetName = "Default 1" },
        new ConfigureChannelItem()
          { SourceName = "Ch 22", DefaultTargetName = "Default 22" },
        new ConfigureChannelItem()
          { SourceName = "Ch 333", DefaultTargetName = "Default 333" }
      };
    }

    public ConfigureChannelsModel( IRenameChannelsOperation operation )
    {
      var op = operation as Operation;
      var transform = new RenameChannelsTransform( operation );

      // Null outputs are dropped before numbering, so i counts only real channels: outputs [A,
      // null, B] give A index 0 and B index 1 for ApplyPattern. With CreateNewChannels the default
      // is the original name and the target is the current name. Otherwise both come from the
      // pattern, so the items start unmodified.
      Items = op.OutputPorts.SelectMany( port => port.GetOutputs( false ) )
                .Where( ch => ch != null )
                .Select( ( ch, i ) =>
                   new ConfigureChannelItem
                   {
                     Id = ch.Id,
                     SourceName = ch.OriginalName,
                     OperationName = ch.ParentOperationName,
                     DefaultTargetName = operation.CreateNewChannels
                                           ? ch.OriginalName
                                           : transform.ApplyPattern( ch, i ),
                     TargetName = operation.CreateNewChannels ? ch.Name : transform.ApplyPattern( ch, i ),
                   } )
                .ToList();
      UseCustomNames = operation.CreateNewChannels;
      AcceptCommand = new RelayCommand( o =>
        {
          /* Do nothing here */
        }, CanClose );
    }

    public ICommand AcceptCommand { get; }
    public List<ConfigureChannelItem> Items { get; }

    public bool UseNotCustomNames
    {
      get => !m_useCustomNames;
      // The two flags are inverses over one field, and each change notifies both names.
      set => UseCustomNames = !value;
    }

    public bool UseCustomNames
    {
      get => m_useCustomNames;
      set
      {
        if ( m_useCustomNames != value )
        {
          m_useCustomNames = value;
          OnPropertyChanged( nameof( UseCustomNames ) );
          OnPropertyChanged( nameof( UseNotCustomNames ) );
        }
      }
    }

    public Dictionary<string, string> GetCustomNames()
    {
      var result = new Dictionary<string, string>();

      // Items whose override and default are both null, or whose override is blank, are left out.
      // A repeated Id keeps the last item's name.
      foreach ( var item in Items.Where( x => ( x.TargetRaw != null ) && x.IsValid ) )
      {
        result[item.Id] = item.TargetRaw;
      }

      return result;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged( string propertyName )
    {
      PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
    }

    private bool CanClose( object obj )
    {
      // Invalid names block closing only when custom names are in use.
      if ( !UseCustomNames )
        return true;
      else
        return Items.All( item => item.IsValid );
    }
  }
}
