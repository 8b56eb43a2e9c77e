/*
 * Holds the state of an open or import dialog: asset type, the chosen source connector and the
 * connector list. Setters raise PropertyChanged so WPF bindings refresh. The download and cancel
 * commands are no-op relay commands until an owner replaces them. The title is derived on each
 * read from the asset type and the selected connector's alias. State is built with a delegate
 * returning NotExecuted until a caller passes it a real check through Update.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.browser.galratra
{
  public class ImportViewModel : INotifyPropertyChanged
  {
    #region constructors

    /// <summary>
    /// Initialize a new instance of the <see cref="ImportViewModel"/> class.
    /// </summary>
    public ImportViewModel() : this(AssetType.Image)
    {
    }

    #endregion

    #region fields


    /// <summary>
    /// Decides which title DialogTitle builds; it is written through the AssetType property so the
    /// title binding refreshes.
    /// </summary>
    private AssetType assetType;

    /// <summary>
    /// Stays null until first read or until an owner assigns a command; the getter then fills it
    /// with a no-op command.
    /// </summary>
    private ICommand downloadCommand;
    private ICommand cancelCommand;
    private IGalraTraConnector selectedRepository;
    private List<IGalraTraConnector> repositories;
    #endregion

    #region properties

    /// <summary>
    /// Gets the state of the connection to the portal.
    /// </summary>
    /// <value>
    /// The state of the connection to the portal.
    /// </value>
    public NotifyTaskCompletion<ConnectorState> State { get; } = new NotifyTaskCompletion<ConnectorState>((CancellationToken token) => ConnectorState.NotExecuted, ConnectorState.NotExecuted);

    #endregion

    #region events

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region commands

    /// <summary>
    /// Gets or sets the open settings command.
    /// </summary>
    /// <value>
    /// The open settings command.
    /// </value>
    public ICommand OpenSettingsCommand { get; set; } = new RelayCommand(p => { });

    #endregion


    /// <summary>
    /// Only the asset type is set; the parameterless constructor passes Image. No repository is
    /// chosen here, so a title read now has an empty alias.
    /// </summary>
    public ImportViewModel(AssetType assetType)
    {
      this.AssetType = assetType;
    }

    #region properties


    public AssetType AssetType
    {
      get
      {
        return assetType;
      }
      set
      {
        assetType = value;
        OnPropertyChanged("AssetType");
        // DialogTitle depends on AssetType, so its change is announced together with it.
        OnPropertyChanged("DialogTitle");
      }
    }

    public string DialogTitle
    {
      get
      {
        // Example: AssetType.Objects with a connector whose alias is Lab gives "Import Objects
        // from Lab".
        switch (this.AssetType)
        {
          case AssetType.Image:
            // Every named case reads SelectedRepository.Preferences.Alias; with no repository set
            // the alias is left empty.
            return "Open Image from " + SelectedRepository?.Preferences.Alias;
          case AssetType.Pipeline:
            return "Import Pipeline from " + SelectedRepository?.Preferences.Alias;
          case AssetType.Analysis:
            return "Open Analysis from " + SelectedRepository?.Preferences.Alias;
          // Objects has its own title here, while the export model sends Objects to its default
          // title.
          case AssetType.Objects:
            return "Import Objects from " + SelectedRepository?.Preferences.Alias;
          default:
            // Any other asset type gets the bare title "Open", with no alias.
            return "Open";
        }
      }
    }

    public IGalraTraConnector SelectedRepository
    {
      get
      {
        return selectedRepository;
      }
      set
      {
        // Only SelectedRepository is announced, not DialogTitle, so a title already read keeps its
        // old alias until AssetType is set again.
        selectedRepository = value;
        OnPropertyChanged("SelectedRepository");
      }
    }

    public List<IGalraTraConnector> Repositories
    {
      get
      {
        return repositories;
      }
      set
      {
        // The list is replaced as a whole; changes made inside an existing list raise nothing
        // here.
        repositories = value;
        OnPropertyChanged("Repositories");
      }
    }
    public ICommand DownloadCommand
    {
      get
      {
        // Creates a no-op command on first read, so the getter never returns null, even after null
        // was assigned.
        return downloadCommand ?? (downloadCommand = new RelayCommand(p => { }));
      }
      set
      {
        downloadCommand = value;
        OnPropertyChanged("DownloadCommand");
      }
    }
    public ICommand CancelCommand
    {
      get
      {
        // Same lazy no-op fallback as DownloadCommand.
        return cancelCommand ?? (cancelCommand = new RelayCommand(p => { }));
      }
      set
      {
        cancelCommand = value;
        OnPropertyChanged("CancelCommand");
      }
    }

    #endregion

    #region methods
    private void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
      // The null-conditional call skips raising when nobody has subscribed.
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void LoadRepositories()
    {
      var galraTraService = visioncore.VisionApplication.Current.GetApplicationService<IGalraTraService>();
      if (galraTraService == null)
      {
        this.Repositories = new List<IGalraTraConnector>();
        return;
      }
      this.Repositories = galraTraService.GetServers();
      if (this.Repositories.Any())
      {
        if (galraTraService.GetDefaultServer() != null)
          this.SelectedRepository = galraTraService.GetDefaultServer();
        else
          this.SelectedRepository = this.Repositories[0];
      }
    }

    private void RepositoriesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if ((e.OldItems == null || e.OldItems.Count == 0) && e.NewItems != null && e.NewItems.Count > 0)
      {
        this.SelectedRepository = e.NewItems[0] as IGalraTraConnector;
      }
    }
    #endregion
  }
}
