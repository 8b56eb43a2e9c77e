/*
 * A view model for one training class in a bound list, holding its name, colour, visibility,
 * selection, expansion state and segment objects. It owns no commands: each command getter
 * forwards to the ICommandSite passed in, so all items sharing a site share the same command
 * instances. Integer colours become WPF Colors through ConvertIntToColor. ObjectCount is set from
 * outside and is not derived from Objects.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.util;
using Vision.Wpf.Controls;

namespace calnera.browser.MachineLearningPalette.viewmodels
{
    public class ClassItemViewModel : PropertyChangedModel
    {
        private readonly ICommandSite m_site;

        private readonly bool m_isBackground;
        private readonly ObservableCollection<ObjectItemViewModel> m_objects;
        private string m_name;
        private Color m_color;
        private bool m_isExpanded;
        private bool m_isSelected;
        private bool m_isVisible;
        private int m_objectCount;

        /// <summary>
        /// isBackgroundClass defaults to false and is fixed for the life of the item. Expansion and
        /// CanRemove start false and visibility starts true.
        /// </summary>
        public ClassItemViewModel(string className, int classColor, ICommandSite site, bool isBackgroundClass = false)
        {
            m_site = site;
            m_name = className;
            m_objects = new ObservableCollection<ObjectItemViewModel>();
            m_isVisible = true;
            m_isBackground = isBackgroundClass;
            m_isSelected = false;
            m_color = classColor.ConvertIntToColor();
        }

        /// <summary>
        /// The values go through the property setters rather than the fields, so each changed value
        /// notifies bindings. Values that are already equal raise nothing.
        /// </summary>
        public void ReInitiate(MLClassPropertiesToReinitiate uiProp)
        {
            Name = uiProp.Name;
            Color = uiProp.Color.ConvertIntToColor();
            IsVisible = uiProp.IsVisible;
            IsSelected = uiProp.IsSelected;
            IsExpanded = uiProp.IsExpanded;
        }

        public ICommandSite Site => m_site;

        private bool m_canRemove;
        public bool CanRemove 
        {
            get => m_canRemove; 
            set 
            {
                if (m_canRemove != value)
                {
                    m_canRemove = value;
                    OnPropertyChanged(nameof(CanRemove));
                } 
            }
        }

        /// <summary>
        /// Each read queries m_site, so bindings get whatever the site currently returns.
        /// </summary>
        public ICommand RenameClassCommand
        {
            get { return m_site.RenameClassCommand; }
        }

        public ICommand RemoveObjectsCommand
        {
            get { return m_site.RemoveClassObjectsCommand; }
        }

        public ICommand RemoveClass
        {
            get { return m_site.RemoveClassCommand; }
        }

        public string Name
        {
            get { return m_name; }
            set
            {
                if (value != m_name)
                {
                    m_name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public Color Color
        {
            get { return m_color; }
            set
            {
                if (value != m_color)
                {
                    m_color = value;
                    OnPropertyChanged("Color");
                }
            }
        }

        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set
            {
                if (value != m_isExpanded)
                {
                    m_isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// This is true only for a count above zero. Zero or a negative count gives false.
        /// </summary>
        public bool CanExpand => ObjectCount > 0 ? true : false;

        /// <summary>
        /// This count is independent of Objects.Count, so code that changes the collection must
        /// also update ObjectCount.
        /// </summary>
        public int ObjectCount
        {
            get
            {
                return m_objectCount;
            }
            set
            {
                if (m_objectCount != value)
                {
                    m_objectCount = value;
                    OnPropertyChanged("ObjectCount");
                    OnPropertyChanged("ObjectCountString");
                    OnPropertyChanged("CanExpand");
                    // IsExpanded is raised even though m_isExpanded is unchanged, so that bindings
                    // depending on both expansion and CanExpand re-read it when the count changes.
                    OnPropertyChanged("IsExpanded");                    
                }
            }
        }

        public bool IsBackground => m_isBackground;

        /// <summary>
        /// The text is recomputed on each read. For example, 1 gives "(1 segment)", 0 gives "(0
        /// segments)" and 3 gives "(3 segments)".
        /// </summary>
        public string ObjectCountString
        {
            get
            {
                if (ObjectCount == 1)
                {
                    return "(1 segment)";
                }
                else
                {
                    return "(" + ObjectCount.ToString() + " segments)";
                }
            }
        }

        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                if (m_isVisible != value)
                {
                    m_isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                if (value != m_isSelected)
                {
                    m_isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public ObservableCollection<ObjectItemViewModel> Objects => m_objects;

        /// <summary>
        /// Evaluated lazily: each enumeration yields, in collection order, the Ids of the objects
        /// whose IsSelected is currently true.
        /// </summary>
        public IEnumerable<long> SelectedObjects => Objects.Where(x => x.IsSelected).Select(x => x.Id);
    }
}
