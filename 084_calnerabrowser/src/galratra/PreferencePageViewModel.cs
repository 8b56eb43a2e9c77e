using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Input;
using calnera.visioncore;
using Vision.Wpf.Controls;

namespace calnera.browser.galratra
{
    /// <summary>
    /// Backs the hub preference page. It loads one settings view model per server from the
    /// application's IGalraTraService, tracks the selected entry and whether an unsaved new entry
    /// is being created, and exposes create, delete and discard commands. Creating adds a connector
    /// with a new preferences object to the list only. ApplyChanges saves the selected entry and,
    /// if it was new, reloads the connectors from the service and selects the last one. Deleting
    /// removes the server from the service as soon as the user confirms, without waiting for Apply.
    /// </summary>
    public class PreferencePageViewModel : INotifyPropertyChanged
    {
        #region fields

        /// <summary>
        /// Each command is created on the first read of its property and reused afterwards.
        /// </summary>
        private ICommand createNewRepositoryCommand;
        private ICommand deleteRepository;
        private PreferenceSettingsViewModel selectedRepository;
        /// <summary>
        /// Set by ExecuteCreateNewRepository and cleared by apply or discard. It enables
        /// DiscardCreateNewCommand and tells ApplyChanges to reload from the service.
        /// </summary>
        private bool isCreatingNew;
        private RelayCommand discardCreateNew;
        /// <summary>
        /// Starts as an empty collection so LoadRepositories can add to it directly; ApplyChanges
        /// clears and refills this same instance.
        /// </summary>
        private ObservableCollection<PreferenceSettingsViewModel> repositories = new ObservableCollection<PreferenceSettingsViewModel>();
        #endregion

        #region constructors

        /// <summary>
        /// Loading runs in the constructor, so the list and first selection exist before the page
        /// control binds to them.
        /// </summary>
        public PreferencePageViewModel()
        {
            LoadRepositories();
        }
        #endregion

        #region events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region properties

        public ObservableCollection<PreferenceSettingsViewModel> Repositories
        {
            get { return repositories; }
            set
            {
                repositories = value;
                OnPropertyChanged(nameof(this.Repositories));
            }
        }

        public PreferenceSettingsViewModel SelectedRepository
        {
            get { return selectedRepository; }
            set
            {
                selectedRepository = value;
                OnPropertyChanged(nameof(this.SelectedRepository));
            }
        }

        /// <summary>
        /// Computed on every read. Collection changes do not raise this name, so load, create and
        /// delete raise it explicitly.
        /// </summary>
        public bool HasRepositories => this.Repositories.Any();

        #endregion

        #region commands

        /// <summary>
        /// Gets the delete repository command.
        /// </summary>
        /// <value>
        /// The delete repository command.
        /// </value>
        public ICommand DeleteRepositoryCommand
        {
            get
            {
                // Pairs ExecuteDeleteRepository with CanExeCuteDeleteRepository, which permits
                // deleting only while the list has entries.
                return deleteRepository ?? (deleteRepository = new RelayCommand(this.ExecuteDeleteRepository, this.CanExeCuteDeleteRepository));
            }
        }

        /// <summary>
        /// Gets the discard create new command.
        /// </summary>
        /// <value>
        /// The discard create new command.
        /// </value>
        public ICommand DiscardCreateNewCommand
        {
            get
            {
                // Pairs discard with CanExecuteDiscardCreateNew, which ties it to IsCreatingNew.
                return discardCreateNew ?? (discardCreateNew = new RelayCommand(this.ExecuteDiscardCreateNew, this.CanExecuteDiscardCreateNew));
            }
        }

        /// <summary>
        /// Gets the create new repository command.
        /// </summary>
        /// <value>
        /// The create new repository command.
        /// </value>
        public ICommand CreateNewRepositoryCommand
        {
            get
            {
                return createNewRepositoryCommand ?? (createNewRepositoryCommand = new RelayCommand(this.ExecuteCreateNewRepository));
            }
        }



        /// <summary>
        /// Gets or sets a value indicating whether the user is creating a new repository.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the user is creating a new repository; otherwise, <c>false</c>.
        /// </value>
        public bool IsCreatingNew
        {
            get { return isCreatingNew; }
            set
            {
                isCreatingNew = value;
                OnPropertyChanged(nameof(this.IsCreatingNew));
            }
        }
        #endregion

        public void ApplyChanges()
        {
            // The selected entry writes its own edits first; for a new entry this happens before
            // the service reloads its connectors.
            this.SelectedRepository?.SaveChanges();

            // For a new entry the list is cleared, the service's connectors are initialised again
            // and the list is rebuilt. The entries shown then come from the service, not from the
            // locally created connector.
            if (this.IsCreatingNew)
            {
                var galraTraService = VisionApplication.Current.GetApplicationService<IGalraTraService>();
                if (galraTraService != null)
                {
                    this.Repositories.Clear();
                    ((galraTraService as GalraTraService)).InitConnectors();
                    this.LoadRepositories();
                    // Selects the last loaded entry; for example, with three servers after the
                    // reload it picks index 2.
                    this.SelectedRepository = this.Repositories[this.Repositories.Count - 1];
                }
            }

            // Reset even when the service is missing, so the page leaves creation mode after any
            // apply.
            this.IsCreatingNew = false;
        }


        private void LoadRepositories()
        {
            var galraTraService = VisionApplication.Current.GetApplicationService<IGalraTraService>();
            if (galraTraService == null)
            {
                // Without the service the page gets a new empty collection and no selection.
                this.Repositories = new ObservableCollection<PreferenceSettingsViewModel>();
                return;
            }


            foreach (var item in galraTraService.GetServers())
            {
                // Every server is wrapped as a GalraTraConnector for its settings view model. The
                // cast yields null for other implementations.
                this.Repositories.Add(new GalraTraPreferenceSettingsViewModel(item as GalraTraConnector));
            }


            // The first server becomes the selection; with no servers the previous selection is
            // left as it was.
            if (this.Repositories != null && this.Repositories.Any())
            {
                this.SelectedRepository = this.Repositories[0];
            }
            OnPropertyChanged(nameof(this.HasRepositories));
        }

        private void ExecuteCancelCreateNewRepository(object param)
        {
            this.Repositories.Remove(this.SelectedRepository);
            if (this.Repositories.Any())
            {
                this.SelectedRepository = this.Repositories[0];
            }

            this.IsCreatingNew = false;
        }

        private void ExecuteDeleteRepository(object param)
        {
            // Nothing changes unless the user confirms with OK; the alias in the message comes
            // from the selected connector's preferences.
            if (MessageBox.Show("The configuration for server \"" + SelectedRepository.Repository.Preferences.Alias + "\" will be deleted permanently. Do you want to proceed?", "Confirm Deletion", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Removal needs the concrete GalraTraService; with another implementation or none,
                // the method returns after the confirmation without changing anything.
                GalraTraService service = visioncore.VisionApplication.Current.GetApplicationService<IGalraTraService>() as GalraTraService;
                if (service == null)
                    return;

                // The server is removed from the service before its entry leaves the list and a
                // new selection is made.
                service.Remove(this.SelectedRepository.Repository);
                this.Repositories.Remove(this.SelectedRepository);
                if (this.Repositories.Any())
                    this.SelectedRepository = this.Repositories[0];

                OnPropertyChanged(nameof(this.HasRepositories));
            }
        }

        private bool CanExeCuteDeleteRepository(object obj)
        {
            return this.Repositories.Any();
        }

        private void ExecuteCreateNewRepository(object param)
        {
            // The new entry wraps a connector built on a new VisiomHubPreferences object; it
            // exists only in this list until ApplyChanges saves it and reloads.
            GalraTraPreferenceSettingsViewModel manageRepositoryviewModel = new GalraTraPreferenceSettingsViewModel(new GalraTraConnector(new VisiomHubPreferences()));
            this.Repositories.Add(manageRepositoryviewModel);
            this.SelectedRepository = manageRepositoryviewModel;
            OnPropertyChanged(nameof(this.HasRepositories));
            IsCreatingNew = true;
        }


        private bool CanExecuteDiscardCreateNew(object obj)
        {
            return IsCreatingNew;
        }

        private void ExecuteDiscardCreateNew(object obj)
        {
            // Removes the currently selected entry, which is the new one unless the selection was
            // changed while creating, then selects the first remaining entry.
            this.Repositories.Remove(this.SelectedRepository);
            if (this.Repositories.Any())
            {
                this.SelectedRepository = this.Repositories[0];
            }

            this.IsCreatingNew = false;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
