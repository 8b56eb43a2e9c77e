/*
 * View model for an upload form that picks a server from the application's IGalraTraService and
 * takes a name and description. It loads the server list on construction and again after the
 * add-server command has shown the preferences dialog, each time selecting the first server.
 * IsValid needs only a selected server, and the two Visibility properties switch between the
 * server picker and an add-server prompt depending on whether the list is empty.
 */
using calnera.browser.galratra;
using calnera.visioncore;
using System.Linq;
using Vision.Wpf.Controls;
using System.Windows.Input;

namespace calnera.analysisui.wpf
{
  internal class PipelineUploadViewModel : PropertyChangedModel
  {
    public System.Collections.Generic.List<IGalraTraConnector> GalraTraServers { get; set; } = new System.Collections.Generic.List<IGalraTraConnector>();

    private IGalraTraConnector m_selectedGalraTraServer;
    private string m_name;
    private string m_description;

    /// <summary>
    /// Preference page path that AddServer passes to the preferences dialog.
    /// </summary>
    private const string m_preferencePath = "calnera Hub";

    public PipelineUploadViewModel()
    {
      AddServerCommand = new RelayCommand(AddServer);
      RefreshGalraTraServersList();
    }

    private void RefreshGalraTraServersList()
    {
      var galraTra = VisionApplication.Current.GetApplicationService<IGalraTraService>();
      // Without the service, the list keeps its current contents, which start empty, and the
      // selection is left as it was.
      if (galraTra != null)
      {
        GalraTraServers = galraTra.GetServers();
        SelectedGalraTraServer = GalraTraServers.FirstOrDefault();
      }
      // Passes an empty property name, the usual signal that every property changed, so the
      // visibility properties that read the list refresh too.
      OnPropertyChanged(string.Empty);
    }

    private void AddServer(object obj)
    {
      BrowserUI.PreferencePageRegistry.ShowPreferencesDialog(m_preferencePath);
      // Re-reads the servers after the dialog returns so that a server added there appears; this
      // also selects the first server again.
      RefreshGalraTraServersList();
    }

    public ICommand AddServerCommand { get; private set; }

    /// <summary>
    /// Shows the server picker only when at least one server exists; ShowAddGalraTraServer is its
    /// exact opposite.
    /// </summary>
    public System.Windows.Visibility ShowGalraTraServers
    {
      get
      {
        if (GalraTraServers.Count() > 0)
          return System.Windows.Visibility.Visible;
        else
          return System.Windows.Visibility.Collapsed;
      }
    }

    public System.Windows.Visibility ShowAddGalraTraServer
    {
      get
      {
        if (GalraTraServers.Count() == 0)
          return System.Windows.Visibility.Visible;
        else
          return System.Windows.Visibility.Collapsed;
      }
    }

    public IGalraTraConnector SelectedGalraTraServer
    {
      get => m_selectedGalraTraServer;
      set
      {
        if (m_selectedGalraTraServer != value)
        {
          m_selectedGalraTraServer = value;
          OnPropertyChanged(nameof(SelectedGalraTraServer));
          // IsValid is derived from the selection, so it is announced together with it.
          OnPropertyChanged(nameof(IsValid));
        }
      }
    }

    public string Name
    {
      get => m_name;
      set
      {
        if (Name != value)
        {
          m_name = value;
          OnPropertyChanged(nameof(Name));
        }
      }
    }

    public string Description
    {
      get => m_description;
      set
      {
        if (Description != value)
        {
          m_description = value;
          OnPropertyChanged(nameof(Description));
        }
      }
    }

    public bool IsValid => SelectedGalraTraServer != null;
  }
}
