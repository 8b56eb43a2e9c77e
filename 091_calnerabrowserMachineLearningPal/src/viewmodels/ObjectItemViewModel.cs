/*
 * A row view model for one segment object, built from an MLObjectInfo and an image set name. Its
 * Id, ScopeId, Name and ImagesetName never change after construction. Selection changes are pushed
 * to the shared ICommandSite: setting IsSelected executes SelectObjectCommand or
 * DeselectObjectCommand, with this item as the parameter, before storing the value and notifying.
 * ClassItemViewModel.SelectedObjects reads this flag to collect selected Ids.
 */
using System.Windows.Input;
using calnera.browser.MachineLearningPalette.model;
using calnera.objectstore;
using Vision.Wpf.Controls;

namespace calnera.browser.MachineLearningPalette.viewmodels
{
    public class ObjectItemViewModel : PropertyChangedModel
    {
        private readonly ICommandSite m_site;

        private bool m_isSelected;
        private bool m_showImageSetName;
        /// <summary>
        /// Both flags start false, so the item is disabled and hides its image set name until
        /// someone sets them.
        /// </summary>
        private bool m_isEnabled;

        internal ObjectItemViewModel(ICommandSite commandSite, MLObjectInfo objInfo, string imageSetName)
        {
            m_site = commandSite;
            Name = objInfo.Name;
            ScopeId = objInfo.ScopeID;
            ImagesetName = imageSetName;
            Id = objInfo.ID;
        }

        public ICommandSite Site => m_site;

        /// <summary>
        /// These properties forward to the site's commands. The bound view supplies the parameter
        /// when it executes them.
        /// </summary>
        public ICommand RemoveCommand => m_site.RemoveObjectCommand;
        public ICommand FocusCommand => m_site.FocusObjectCommand;

        public long Id { get; }
        public ScopeID ScopeId { get; }

        public string Name { get; }
        public string ImagesetName { get; }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                if (m_isSelected != value)
                {
                    // The command runs before m_isSelected is updated, so a handler that reads
                    // IsSelected still sees the old value. If Execute throws, the new value is not
                    // stored and no notification is raised.
                    if (value)
                    {
                        Site.SelectObjectCommand.Execute(this);
                    }
                    else
                    {
                        Site.DeselectObjectCommand.Execute(this);
                    }

                    m_isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public bool ShowImageSetName
        {
            get { return m_showImageSetName; }
            set
            {
                if (m_showImageSetName != value)
                {
                    m_showImageSetName = value;
                    OnPropertyChanged("ShowImageSetName");
                }
            }
        }
    }
}
