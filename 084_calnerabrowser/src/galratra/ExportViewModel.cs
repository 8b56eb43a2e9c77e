/*
 * Holds the editable state of an upload dialog: asset type, file path, name, description, the
 * chosen target connector and the connector list. Each setter raises PropertyChanged so WPF
 * bindings refresh. The commands are no-op relay commands until the owning window replaces them,
 * as UploadDialogWpf does for upload, cancel and settings. The dialog title is derived on each
 * read from the asset type and the selected connector's alias, not stored. State is built with a
 * delegate returning NotExecuted; UploadDialogWpf later hands it the connector's
 * CheckConnectionState through Update.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.browser.galratra
{
  public class ExportViewModel : INotifyPropertyChanged
  {
    #region fields

    /// <summary>
    /// Decides which title DialogTitle builds. It is written through the AssetType property so the
    /// title binding is told to refresh.
    /// </summary>
    private AssetType assetType;

    /// <summary>
    /// Stays null until first read or until the owning window assigns a command; the getter then
    /// fills it with a no-op command.
    /// </summary>
    private ICommand uploadCommand;
    private ICommand cancelCommand;
    private IGalraTraConnector selectedRepository;
    private string path;
    private List<IGalraTraConnector> repositories;
    private string filename;
    private string description;

    #endregion

    #region constructors

    /// <summary>
    /// Initialize a new instance of the <see cref="ExportViewModel"/> class.
    /// </summary>
    public ExportViewModel() : this(AssetType.Image, string.Empty, string.Empty, string.Empty)
    { }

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
    /// Values go through the property setters, so change notifications are raised here too, though
    /// no outside handler can be attached yet. The parameterless constructor delegates here with
    /// Image and three empty strings.
    /// </summary>
    public ExportViewModel(AssetType assetType, string path, string name, string description)
    {
      this.AssetType = assetType;
      this.FilePath = path;
      this.FileName = name;
      this.Description = description;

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
        // DialogTitle depends on AssetType, so its change is announced together with it and a
        // bound title re-reads its text.
        OnPropertyChanged("AssetType");
        OnPropertyChanged("DialogTitle");
      }
    }

    public string FilePath
    {
      get
      {
        return path;
      }
      set
      {
        path = value;
        OnPropertyChanged("FilePath");
        // FileName is announced as well, so bindings on the name re-read it when the path changes;
        // the stored file name itself is not altered here.
        OnPropertyChanged("FileName");
      }
    }

    public string FileName
    {
      get
      {
        return filename;
      }
      set
      {
        filename = value;
        OnPropertyChanged("FileName");
      }
    }

    public string Description
    {
      get
      {
        return description;
      }
      set
      {
        description = value;
        OnPropertyChanged("Description");
      }
    }

    /// <summary>
    /// For Image, Pipeline and Analysis the alias is left empty while SelectedRepository is null.
    /// It falls back to plain "Upload" only for other asset types.
    /// </summary>
    public string DialogTitle
    {
      get
      {
        // Example: AssetType.Pipeline with a connector whose alias is Lab gives "Upload Pipeline
        // to Lab".
        switch (this.AssetType)
        {
          case AssetType.Image:
            return "Upload Image to " + SelectedRepository?.Preferences.Alias;
          case AssetType.Pipeline:
            return "Upload Pipeline to " + SelectedRepository?.Preferences.Alias;
          case AssetType.Analysis:
            return "Upload Objects to " + SelectedRepository?.Preferences.Alias;
          default:
            return "Upload";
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
        // The list is replaced as a whole; adding to or removing from an existing list raises
        // nothing here.
        repositories = value;
        OnPropertyChanged("Repositories");
      }
    }
    public ICommand UploadCommand
    {
      get
      {
        // Creates a no-op command on first read, so the getter never returns null, even after null
        // was assigned.
        return uploadCommand ?? (uploadCommand = new RelayCommand(p => { }));
      }
      set
      {
        uploadCommand = value;
        OnPropertyChanged("UploadCommand");
      }
    }
    public ICommand CancelCommand
    {
      get
      {
        // Same lazy no-op fallback as UploadCommand; UploadDialogWpf replaces it with its Cancel
        // method through the setter.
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
      // Handlers run synchronously on the calling thread; the null-conditional call skips raising
      // when nobody has subscribed.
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
