/*
 * Holds two parallel pipelines, numbered 1 and 2, each made of a data model, a grid view model and
 * a controller. Grid 2's source starts disabled. Its properties raise PropertyChanged only when a
 * value actually changes. Setting ViewMode also picks content modes for both controllers, and
 * StorageType has no field of its own: it reads from data model 1 and writes to both data models.
 */
using System.ComponentModel;
using calnera.browser;
using calnera.browser.image;
using calnera.objectstoreui.data;
using calnera.visionui;

namespace calnera.objectstoreui.dialog
{
    class ObjectStoreDialogViewModel :
        INotifyPropertyChanged
    {
        private ObjectFilterMode m_viewMode;
        private bool m_hasAnalysis;
        private bool m_showStatistics;
        private ObjectGridViewController m_controller1;
        private ObjectGridViewController m_controller2;
        private ObjectDataModel m_dataModel1;
        private ObjectDataModel m_dataModel2;
        private ObjectGridViewModel m_viewModel1;
        private ObjectGridViewModel m_viewModel2;

        public ObjectStoreDialogViewModel()
        {
            m_viewMode = ObjectFilterMode.All;
            m_hasAnalysis = false;

            m_dataModel1 = new ObjectDataModel();
            m_viewModel1 = new ObjectGridViewModel(m_dataModel1);
            m_controller1 = new ObjectGridViewController(1, m_viewModel1);

            m_dataModel2 = new ObjectDataModel();
            // Only the second source is disabled at creation; the content mode chosen later in
            // ApplyViewMode decides what each grid shows.
            m_dataModel2.Source.IsEnabled = false;
            m_viewModel2 = new ObjectGridViewModel(m_dataModel2);
            m_controller2 = new ObjectGridViewController(2, m_viewModel2);
        }

        public ObjectFilterMode ViewMode
        {
            get { return m_viewMode; }
            set
            {
                var viewMode = value;
                // Values outside the enum range from All to Duplicates are changed to All, which
                // relies on the ordering of those enum values.
                if (viewMode < ObjectFilterMode.All || viewMode > ObjectFilterMode.Duplicates)
                {
                    viewMode = ObjectFilterMode.All;
                }

                if (m_viewMode != viewMode)
                {
                    m_viewMode = viewMode;
                    // Content modes are applied before listeners are notified, so handlers see the
                    // grids already switched.
                    this.ApplyViewMode();
                    this.OnPropertyChanged("ViewMode");
                }  
            }
        }

        public ObjectGridViewController Controller1
        {
            get { return m_controller1; }
        }

        public ObjectGridViewController Controller2
        {
            get { return m_controller2; }
        }

        public ObjectGridViewModel ViewModel1
        {
            // Read through the controller, which was built on m_viewModel1 in the constructor.
            get { return m_controller1.GridViewModel; }
        }

        public ObjectGridViewModel ViewModel2
        {
            get { return m_controller2.GridViewModel; }
        }

        public ObjectDataModel Data1
        {
            get { return m_dataModel1; }
        }

        public ObjectDataModel Data2
        {
            get { return m_dataModel2; }
        }

        private bool m_showTags = true;
        public bool ShowTags
        {
            get { return m_showTags; }
            set {
                if (m_showTags != value)
                {
                    m_showTags = value;
                    this.OnPropertyChanged("ShowTags");
                }
            }
        }
        
        public bool ShowStatistics
        {
            get { return m_showStatistics; }
            set
            {
                if (m_showStatistics != value)
                {
                    m_showStatistics = value;
                    this.OnPropertyChanged("ShowStatistics");
                }
            }
        }
        
        public DocumentStorageType StorageType
        {
            // Storage type has no field here; it is read from data model 1, and the setter keeps
            // both data models equal.
            get { return m_dataModel1.Source.StorageType; }
            set
            {
                if (this.StorageType != value)
                {
                    m_dataModel1.Source.SetSource(value);
                    m_dataModel2.Source.SetSource(value);
                    this.OnPropertyChanged("StorageType");
                }
            }
        }

        public bool HasAnalysis
        {
            get { return m_hasAnalysis; }
            set
            {
                if (m_hasAnalysis != value)
                {
                    m_hasAnalysis = value;
                    this.OnPropertyChanged("HasAnalysis");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ApplyViewMode()
        {
            // Each grid stays Disabled unless the mode below sets it; in All mode, grid 2 is
            // disabled.
            var contentMode1 = ObjectDataContentMode.Disabled;
            var contentMode2 = ObjectDataContentMode.Disabled;

            long[] objectIds = null;

            switch (m_viewMode)
            {
                case ObjectFilterMode.All:
                    contentMode1 = ObjectDataContentMode.Objects;
                    break;
                case ObjectFilterMode.ParentChildren:
                    contentMode1 = ObjectDataContentMode.Parents;
                    contentMode2 = ObjectDataContentMode.Children;
                    // The ids selected in grid 1 are captured at the moment of switching and
                    // passed to controller 2; later selection changes do not pass through here.
                    objectIds = m_viewModel1.SelectionModel.GetObjectIds();
                    break;
                case ObjectFilterMode.Duplicates:
                    contentMode1 = ObjectDataContentMode.Objects;
                    contentMode2 = ObjectDataContentMode.Objects;
                    break;
            }

            // Controller 1 never receives object ids; only controller 2 gets them, and only in
            // ParentChildren mode.
            m_controller1.SetContentMode(contentMode1, null);
            m_controller2.SetContentMode(contentMode2, objectIds);
        }
    }
}
