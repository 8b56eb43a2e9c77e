/*
 * Backs a WPF store dialog that lists AI model versions. Each AiStoreItemModel wraps one AiModel
 * and one AiModelVersion together with a status and download progress. AiStoreModel holds the
 * collection, a filtered and date-sorted view over it, warning and login state, and commands taken
 * from an AiStoreController. The view's filter predicate combines the downloaded, incompatible,
 * name and latest-only settings, and each of those setters refreshes the view. SelectItemBehaviour
 * keeps a ListBox selection in step with a bound list, and each user change hands the model a new
 * list, which is what makes CanDownload and CanRemove get re-announced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Threading;
using calnera.analysis.preferences;
// using calnera.analysis.ux.Common; (no such namespace; nothing of it is used here)
using ContainerApps.AiModels;
using ContainerApps.AiModels.Data;
using Microsoft.Xaml.Behaviors;
using Vision.Wpf.Controls;


namespace calnera.analysisui.dialogs
{
    /// <summary>
    /// Name, CreatedBy, Version, ModelId and ToolTip read the wrapped model and version directly,
    /// so Initialize must run before any binding reads them.
    /// </summary>
    public class AiStoreItemModel : PropertyChangedModel
    {
    	#region fields

    	private AiModel m_modelInfo;
        private AiModelVersion m_version;

        private DateTime m_createdAt;
        private AiModelStatus m_status;

        private int m_downloadPercentage;

        #endregion fields

        #region properties

        public CancellationTokenSource CancellationTokenSource { get; set; }

        public string Name { get { return m_modelInfo.Name; } }

        public string CreatedBy { get { return m_version.CreatedBy; } }

        public DateTime CreatedAtRaw { get { return m_createdAt; } }

        /// <summary>
        /// DateTime.MinValue marks a date that did not parse, and it is shown as null rather than
        /// formatted; "g" uses the current culture's short date and time pattern.
        /// </summary>
        public string CreatedAt => m_createdAt == DateTime.MinValue ? null : m_createdAt.ToString("g");
        
        public string ToolTip { get { return $"{Name} {Version}\r\nCreated by: {CreatedBy}"; } }

        public string Version { get { return m_version.Name; } }

        public AiModelVersion ModelVersion { get { return m_version; } }

        public Guid ModelId { get { return m_modelInfo.Id; } }

        public bool IsActionAvailable { get { return Status != AiModelStatus.Incompatible; } }

        public AiModelStatus Status
        {
            get { return m_status; }
            set 
            {
                if (m_status != value)
                {
                    m_status = value;
                    OnPropertyChanged(nameof(Status));
                    // IsActionAvailable is derived from Status, so bindings to it are told to
                    // re-read it whenever Status changes.
                    OnPropertyChanged(nameof(IsActionAvailable));
                }
            }
        }

        public int DownloadPercentage
        {
            get { return m_downloadPercentage; }
            set
            {
                if (m_downloadPercentage != value)
                {
                    m_downloadPercentage = value;
                    OnPropertyChanged(nameof(DownloadPercentage));
                }
            }
        }

        /// <summary>
        /// This stays null when the parameterless constructor is used.
        /// </summary>
        public System.Windows.Input.ICommand ModelActionCommand { get; private set; }

        #endregion properties

        public AiStoreItemModel() { }

        public AiStoreItemModel(System.Windows.Input.ICommand doModelActionCmd)
        {
            this.ModelActionCommand = doModelActionCmd;
        }

        public void Initialize(AiModel imageInfo, AiModelVersion version)
        {
            m_modelInfo = imageInfo;
            m_version = version;
            // RoundtripKind keeps the kind implied by the text (a trailing Z gives a UTC value)
            // instead of converting to local time. A null or unparsable string falls back to
            // MinValue, which puts the row last under the view's descending date sort.
            if (!DateTime.TryParse(m_version.CreatedAt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out m_createdAt))
            {
                m_createdAt = DateTime.MinValue;
            }
            // Every call replaces the token source, so a row that is initialized again after a
            // cancellation gets a fresh, uncancelled token.
            CancellationTokenSource = new CancellationTokenSource();
        }
    }

    public class AiStoreModel : PropertyChangedModel
    {
        private ObservableCollection<AiStoreItemModel> m_items = new ObservableCollection<AiStoreItemModel>();

        private AiStoreController m_controller;

        private bool m_isInitialized;

        private string m_filter;
        private bool m_showWarning;

        private string m_warningHeadline;
        private string m_warningText;
        private string m_warningCallToAction;

        private bool m_showLatestOnly;

        private bool m_showDownloaded;
        private bool m_hideIncompatible;

        private bool m_isProgressBarIndeterminate;

        /// <summary>
        /// The list is replaced as a whole rather than edited in place, because only the setter
        /// raises CanDownload and CanRemove.
        /// </summary>
        private List<Object> m_selectedItems;

        private ICollectionView m_filterCollection;

        #region properties

        public ObservableCollection<AiStoreItemModel> StoreItems
        {
            get { return m_items; }
            // A new collection needs its own default view, so the filter and sort are attached
            // again and FilterCollection is re-announced for bindings.
            set { if (m_items != value) { m_items = value; UpdateFilterCollection(); OnPropertyChanged(nameof(StoreItems)); } }
        }

        public string Filter
        {
            get { return m_filter; }
            // Refresh re-runs FilterContainers on every row; a null value means there is no name
            // filter.
            set { if (m_filter != value) { m_filter = value; FilterCollection.Refresh(); } }
        }

        public string WarningHeadline
        {
            get { return m_warningHeadline; }
            set
            {
                if (m_warningHeadline != value)
                {
                    m_warningHeadline = value;
                    OnPropertyChanged(nameof(WarningHeadline));
                }
            }
        }

        public string WarningText
        {
            get { return m_warningText; }
            set
            {
                if (m_warningText != value)
                {
                    m_warningText = value;
                    OnPropertyChanged(nameof(WarningText));
                }
            }
        }

        public string WarningCallToAction
        {
            get { return m_warningCallToAction; }
            set
            {
                if (m_warningCallToAction != value)
                {
                    m_warningCallToAction = value;
                    OnPropertyChanged(nameof(WarningCallToAction));
                }
            }
        }

        public bool ShowWarning
        {
            get { return m_showWarning; }
            set
            {
                if (m_showWarning != value)
                {
                    m_showWarning = value;
                    OnPropertyChanged(nameof(ShowWarning));
                }
            }
        }

        public ICollectionView FilterCollection
        {
            get { return m_filterCollection; }
        }

        public bool IsInitialized
        {
            get { return m_isInitialized; }
            set { if (m_isInitialized != value) { m_isInitialized = value; OnPropertyChanged(nameof(IsInitialized)); } }
        }

        public bool CanDownload
        {
            get
            {
                // Cast requires every selected object to be an AiStoreItemModel. One Available row
                // in the selection is enough to enable download, but nothing is enabled until
                // IsInitialized is true.
                var hasAvailable = SelectedItems.Cast<AiStoreItemModel>().Any(c => c.Status == AiModelStatus.Available);
                return IsInitialized && hasAvailable;
            }
        }

        public bool CanRemove
        {
            get
            {
                // Both Downloaded and IncompatibleDownloaded rows count, so incompatible models
                // that are on disk can still be removed.
                var hasDownloaded = SelectedItems.Cast<AiStoreItemModel>().Any(c => c.Status == AiModelStatus.Downloaded || c.Status == AiModelStatus.IncompatibleDownloaded);
                return IsInitialized && hasDownloaded;
            }
        }

        public bool ShowLatestOnly
        {
            get { return m_showLatestOnly; }
            set
            {
                if (m_showLatestOnly != value)
                {
                    m_showLatestOnly = value;
                    FilterCollection.Refresh();
                    OnPropertyChanged(nameof(ShowLatestOnly));
                }
            }
        }

        public bool ShowDownloaded
        {
            get { return m_showDownloaded; }
            set
            {
                if (m_showDownloaded != value)
                {
                    m_showDownloaded = value;
                    FilterCollection.Refresh();
                    OnPropertyChanged(nameof(ShowDownloaded));
                }
            }
        }

        public bool HideIncompatible
        {
            get { return m_hideIncompatible; }
            set
            {
                if (m_hideIncompatible != value)
                {
                    m_hideIncompatible = value;
                    FilterCollection.Refresh();
                    OnPropertyChanged(nameof(HideIncompatible));
                }
            }
        }

        public bool IsProgressBarIndeterminate
        {
            get { return m_isProgressBarIndeterminate; }
            set { if (m_isProgressBarIndeterminate != value) { m_isProgressBarIndeterminate = value; OnPropertyChanged(nameof(IsProgressBarIndeterminate)); } }
        }

        public List<Object> SelectedItems
        {
            get { return m_selectedItems; }
            set
            {
                // There is no equality check, so every assignment re-raises both command states,
                // which depend on the list's contents and not only on its reference.
                m_selectedItems = value;
                OnPropertyChanged(nameof(CanDownload));
                OnPropertyChanged(nameof(CanRemove));
                OnPropertyChanged(nameof(SelectedItems));
            }
        }

        public bool UseSingleSignOn
        {
            // This is read from preferences on each get and raises no change notification here, so
            // a preference change shows only when a binding reads it again.
            get { return AiModelPreferences.Get().UseSingleSignOn; }
        }

        private bool m_isLoggedIn;
        public bool IsLoggedIn
        {
            get { return m_isLoggedIn; }
            // LoggedInStatusText depends on IsLoggedIn and UserName, so it is re-announced only
            // when SetProperty returns true for either of them.
            set { if (SetProperty(ref m_isLoggedIn, value, nameof(IsLoggedIn))) { OnPropertyChanged(nameof(LoggedInStatusText)); } }
        }

        private string m_userName;
        public string UserName
        {
            get { return m_userName; }
            set { if (SetProperty(ref m_userName, value, nameof(UserName))) { OnPropertyChanged(nameof(LoggedInStatusText)); } }
        }

        public string LoggedInStatusText
        {
            get
            {
                if (IsLoggedIn)
                {
                    // While logged in, the user name is formatted into a resource string;
                    // otherwise a fixed English prompt is returned.
                    return string.Format(AITrainings.Resources.ResourceStrings.LogInOutPopup_LoggedInAsFormat, UserName);
                }

                return $"Please login to calnera Cloud";
            }
        }

        public AiStoreController Controller => m_controller;

        #endregion properties

        #region commands

        public System.Windows.Input.ICommand WarningActionCommand { get; private set; }
        public System.Windows.Input.ICommand DownloadContainersCommand { get; private set; }
        public System.Windows.Input.ICommand RemoveContainersCommand { get; private set; }
        public System.Windows.Input.ICommand OpenPreferencesCommand { get; private set; }
        #endregion commands

        #region constructor

        public AiStoreModel()
        {
            // The default view must exist before Initialize runs, because the ShowLatestOnly,
            // ShowDownloaded and HideIncompatible setters call FilterCollection.Refresh when their
            // value changes.
            var filterCollection = CollectionViewSource.GetDefaultView(StoreItems);
            filterCollection.Filter = FilterContainers;
            // Sorting on CreatedAtRaw rather than on the CreatedAt string keeps the order
            // chronological instead of alphabetical.
            filterCollection.SortDescriptions.Add(new SortDescription(nameof(AiStoreItemModel.CreatedAtRaw), ListSortDirection.Descending));
            m_filterCollection = filterCollection;
            // This is set before Initialize so that CanDownload and CanRemove, which the setter
            // announces, have a list to cast instead of null.
            SelectedItems = new();

            Initialize();
        }

        public AiStoreModel(AiStoreController controller)
            : this()
        {
            // The parameterless constructor runs first, so the view and default flags exist before
            // the controller's commands are copied; without a controller all four command
            // properties stay null.
            m_controller = controller;

            WarningActionCommand = controller.WarningAcknowledgeCommand;
            DownloadContainersCommand = controller.DownloadSelectedItemsCommand;
            RemoveContainersCommand = controller.RemoveSelectedItemsCommand;
            OpenPreferencesCommand = controller.OpenPreferencesCommand;
        }
   
        #endregion constructor

        #region functions

        public void Initialize()
        {
            // Resets display state. ShowLatestOnly going from true to false also refreshes the
            // view, and IsInitialized false makes CanDownload and CanRemove false.
            ShowWarning = false;
			IsProgressBarIndeterminate = true;
			ShowLatestOnly = false;
			IsInitialized = false;
        }

        private void UpdateFilterCollection()
        {
            var filterCollection = CollectionViewSource.GetDefaultView(StoreItems);
            filterCollection.Filter = FilterContainers;
            filterCollection.SortDescriptions.Add(new SortDescription(nameof(AiStoreItemModel.CreatedAtRaw), ListSortDirection.Descending));
            m_filterCollection = filterCollection;

            OnPropertyChanged(nameof(FilterCollection));
        }

        public bool FilterContainers(object obj)
        {
            // Objects that are not items are hidden. ShowDownloaded keeps only Downloaded,
            // Downloading and Waiting rows, so it hides IncompatibleDownloaded rows too;
            // HideIncompatible is tested only when ShowDownloaded did not already hide the row.
            if (obj is AiStoreItemModel entry)
            {
                var show = true;

                if (ShowDownloaded && entry.Status != AiModelStatus.Downloaded && entry.Status != AiModelStatus.Downloading && entry.Status != AiModelStatus.Waiting)
                {
                    show = false;
                }
                else if (HideIncompatible && (entry.Status == AiModelStatus.Incompatible || entry.Status == AiModelStatus.IncompatibleDownloaded))
                {
                    show = false;
                }

                // This is a case-insensitive substring match on Name, so an empty filter matches
                // every name.
                if (show && Filter != null)
                {
                    show = entry.Name.Contains(Filter, StringComparison.OrdinalIgnoreCase);
                }
                    
                // OrderBy is stable, so when two rows of one model have equal version names, only
                // the one later in StoreItems passes.
                if (show && m_showLatestOnly)
                {
                    // Versions compare part by part, numeric parts as numbers, so for one ModelId
                    // with versions "1.2" and "1.10", "1.10" counts as latest. This scans the whole
                    // list for each row.
                    show = StoreItems.Where(i => i.ModelId == entry.ModelId).OrderBy(i => i.Version, Comparer<string>.Create(CompareVersionNames)).Last() == entry;
                }

                return show;
            }

            return false;
        }

        /// <summary>
        /// Returns a negative, zero or positive result like any comparer, and a null name compares
        /// as empty. Parts are compared left to right, as integers when both parse and with
        /// culture-sensitive string.Compare otherwise. If all shared parts are equal, the name with
        /// more parts is greater, so "1.2" sorts before "1.2.0"; "1.a" against "1.10" falls back to
        /// comparing "a" with "10" as strings.
        /// </summary>
        private static int CompareVersionNames(string a, string b)
        {
            var pa = (a ?? string.Empty).Split('.');
            var pb = (b ?? string.Empty).Split('.');
            for (int k = 0; k < Math.Min(pa.Length, pb.Length); k++)
            {
                int c = int.TryParse(pa[k], out var na) && int.TryParse(pb[k], out var nb)
                    ? na.CompareTo(nb)
                    : string.Compare(pa[k], pb[k]);
                if (c != 0)
                {
                    return c;
                }
            }
            return pa.Length.CompareTo(pb.Length);
        }

        #endregion methods
    }

    /// <summary>
    /// Works as a two-way bridge between a ListBox's selection and a bindable List&lt;object&gt;.
    /// m_ignore stops selection events caused by pushing the bound list into the ListBox from being
    /// written back.
    /// </summary>
    class SelectItemBehaviour : Behavior<System.Windows.Controls.ListBox>
    {
        bool m_ignore;

        public List<object> SelectedItems
        {
            get { return (List<Object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedItems.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty SelectedItemsProperty =
            System.Windows.DependencyProperty.Register("SelectedItems", typeof(List<Object>), typeof(SelectItemBehaviour), new
                System.Windows.FrameworkPropertyMetadata(null,
                    System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedItemsChanged));

        /// <summary>
        /// Runs on every new value of the dependency property, including each new list this
        /// behaviour assigns itself, and rebuilds the ListBox selection from that list. It expects
        /// a non-null list and an attached ListBox.
        /// </summary>
        static void SelectedItemsChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            SelectItemBehaviour _this = d as SelectItemBehaviour;
            // Without the flag, UnselectAll and each Add would raise SelectionChanged and
            // overwrite SelectedItems with a partial list partway through the loop.
            _this.m_ignore = true;
            _this.AssociatedObject.UnselectAll();
            foreach (var item in _this.SelectedItems)
            {
                _this.AssociatedObject.SelectedItems.Add(item);
            }
            _this.m_ignore = false;
        }

        protected override void OnAttached()
        {
            this.AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        void AssociatedObject_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (m_ignore)
            {
                return;
            }

            // A fresh list each time makes the dependency property see a new value. The two-way
            // binding then pushes it to AiStoreModel.SelectedItems, and the change callback
            // reapplies the same selection under m_ignore.
            this.SelectedItems = new(this.AssociatedObject.SelectedItems.Cast<Object>());
        }

        protected override void OnDetaching()
        {
            // Unhooks the handler added in OnAttached so the ListBox stops updating the bound list
            // after the behaviour detaches.
            this.AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }
    }
}
