/*
 * An observable record for one classified object: its id, display name, image set name and display
 * flags. Each setter raises PropertyChanged only when the value actually differs, so assigning the
 * current value is silent. The id and image set name are what the classification model groups and
 * stores in the configuration.
 */
using Vision.Wpf.Controls;

namespace calnera.browser.objectclassification.model
{
    public class ObjectItemModel : PropertyChangedModel
    {
        private long id;
        private string name;
        private string imagesetName;
        private bool isMissing;
        private bool? isTrainable;
        private bool isSelected;
        private bool showImageSetName;

        /// <summary>
        /// Wrappers are matched to their models by this id, and it is the value written into the
        /// configuration's per-image-set lists.
        /// </summary>
        public long Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Objects are grouped by this name when classes are copied into the configuration, so each
        /// distinct name becomes its own list of ids.
        /// </summary>
        public string ImagesetName
        {
            get { return imagesetName; }
            set
            {
                if (imagesetName != value)
                {
                    imagesetName = value;
                    OnPropertyChanged("ImagesetName");
                }
            }
        }

        public bool IsMissing
        {
            get { return isMissing; }
            set
            {
                if (value != isMissing)
                {
                    isMissing = value;
                    OnPropertyChanged("IsMissing");
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Can be null when undefined. This occurs when a class is reloaded from an older configuration/training.
        /// </summary>
        public bool? IsTrainable
        {
            get { return isTrainable; ; }
            set
            {
                // The comparison is on the nullable value, so going from null to false counts as a
                // change and raises a notification, just as false to true does.
                if (isTrainable != value)
                {
                    isTrainable = value;
                    OnPropertyChanged("IsTrainable");
                }
            }
        }

        public bool ShowImageSetName
        {
            get { return showImageSetName; }
            set
            {
                if (value != showImageSetName)
                {
                    showImageSetName = value;
                    OnPropertyChanged("ShowImageSetName");
                }
            }
        }
    }
}
