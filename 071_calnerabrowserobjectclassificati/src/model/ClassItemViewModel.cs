/*
 * Wraps one ClassItemModel for display. It relays the model's property changes to bindings, keeps
 * the Objects collection of ObjectItemViewModel in step with the model's objects by Id, and
 * derives the summary text and whether the item can expand from the object count. Commands and
 * selection calls do no work of their own: each one passes the wrapped model to the
 * ObjectClassificationController, which carries out the change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using calnera.browser.util;
using Vision.Wpf.Controls;

namespace calnera.browser.objectclassification.model
{
    public class ClassItemViewModel : PropertyChangedModel
    {
        /// <summary>
        /// Most properties read and write straight through to this model, and its PropertyChanged
        /// event is what refreshes bindings here.
        /// </summary>
        private ClassItemModel model;

        private string m_contentString;
        private bool m_canExpand;
        private Visibility m_removeVisibility;
        private ObjectClassificationController controller;

        public ObjectClassificationController Controller => controller;

        public Visibility RemoveVisibility
        {
            get { return m_removeVisibility; }
            set { m_removeVisibility = value; OnPropertyChanged("RemoveVisibility"); }
        }

        /// <summary>
        /// Set only from UpdateContentString. When it turns false, the model is also collapsed, so
        /// an empty class cannot stay expanded.
        /// </summary>
        public bool CanExpand
        {
            get
            {
                return m_canExpand;
            }
            set
            {
                if (m_canExpand != value)
                {
                    m_canExpand = value;
                    OnPropertyChanged("CanExpand");

                    if (!m_canExpand)
                    {
                        model.IsExpanded = false;
                    }
                }
            }
        }

        public string ContentString
        {
            get { return m_contentString; }
            set
            {
                m_contentString = value;
                OnPropertyChanged("ContentString");
            }
        }

        public Guid Id => model.Id;

        public string Name
        {
            get => model.Name;
            set => model.Name = value;
        }

        /// <summary>
        /// The new color is written to the model first and then handed to the controller. The Color
        /// notification itself comes back through OnModelPropertyChanged when the model raises it.
        /// </summary>
        public Color Color
        {
            get => model.Color;
            set
            {
                model.Color = value;
                controller.SelectColor(model);
            }
        }

        public bool IsTrainable
        {
            get => model.IsTrainable;
            set => model.IsTrainable = value;
        }

        public string ErrorTooltip
        {
            get => model.ErrorTooltip;
            set => model.ErrorTooltip = value;
        }

        public bool IsExpanded
        {
            get => model.IsExpanded;
            set => model.IsExpanded = value;
        }

        /// <summary>
        /// An error is shown only when the class is not trainable and still holds at least one
        /// object. An empty class never shows one.
        /// </summary>
        public bool ShowError => !model.IsTrainable && Objects.Count != 0;

        public System.Collections.ObjectModel.ObservableCollection<ObjectItemViewModel> Objects { get; set; }

        public ICommand ExpandCommand { get; private set; }
        public ICommand RemoveClassCommand { get; private set; }
        public ICommand RenameClassCommand { get; private set; }
        public ICommand AddObjectsCommand { get; private set; }
        public ICommand RemoveObjectsCommand { get; private set; }



        public ClassItemViewModel(ClassItemModel model, ObjectClassificationController controller)
        {
            this.controller = controller;

            this.model = model;
            // The subscription is what keeps the relayed properties and the Objects list current.
            // It must be in place before UpdateObjects runs below.
            this.model.PropertyChanged += OnModelPropertyChanged;

            // Objects must exist before UpdateObjects, which diffs against it. On the first call
            // every model object counts as added.
            Objects = new System.Collections.ObjectModel.ObservableCollection<ObjectItemViewModel>();
            ExpandCommand = new RelayCommand(SwitchExpand);
            RemoveClassCommand = new RelayCommand(RemoveClass);
            // The add and remove commands ask the controller whether they can run, so their
            // enabled state follows whatever the controller decides for this model.
            AddObjectsCommand = new RelayCommand<ClassItemViewModel>(AddObjects, CanAddObjects);
            RemoveObjectsCommand = new RelayCommand<ClassItemViewModel>(RemoveObjects, CanRemoveObjects);
            RenameClassCommand = new RelayCommand<ClassItemViewModel>(RenameClass);

            UpdateObjects();
            UpdateContentString();
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                    OnPropertyChanged("Name");
                    break;
                case "Color":
                    OnPropertyChanged("Color");
                    break;
                case "IsTrainable":
                    OnPropertyChanged("IsTrainable");
                    OnPropertyChanged("ShowError");
                    break;
                case "ErrorTooltip":
                    OnPropertyChanged("ErrorTooltip");
                    OnPropertyChanged("ShowError");
                    break;
                case "IsExpanded":
                    OnPropertyChanged("IsExpanded");
                    break;
                // A change to the model's Objects is not forwarded as a notification. It triggers
                // a resync of the wrapper collection instead.
                case "Objects":
                    UpdateObjects();
                    break;
            }
        }

        private void AddObjects(object parameter)
        {
            controller.AddObjects(model);
        }

        private bool CanAddObjects(object parameter)
        {
            return controller.CanAddObjects(model);
        }

        private void RemoveClass(object parameter)
        {
            controller.RemoveClass(model);
        }

        private void RemoveObjects(object parameter)
        {
            controller.RemoveObjects(model);
        }

        private bool CanRemoveObjects(object parameter)
        {
            return controller.CanRemoveObjects(model);
        }

        private void RenameClass(object parameter)
        {
            controller.RenameClass(model);
        }

        /// <summary>
        /// Adds or Removes instances of <see cref="ObjectItemViewModel"/> from the Objects property.
        /// Also sets the state of the class to expanded/not expanded.
        /// </summary>
        private void UpdateObjects()
        {
            // Wrappers whose Id no longer appears in the model are removed first, and new wrappers
            // are then created for model objects with no wrapper. Example: the model holds {1,2}
            // and the wrappers hold {2,3}, so 3 is removed, 1 is added and the class expands.
            var removed = Objects.Where(ovm => !this.model.Objects.Select(o => o.Id).Contains(ovm.Id)).ToList();
            foreach (var ovm in removed)
            {
                Objects.Remove(ovm);
            }

            var added = this.model.Objects.Where(o => !Objects.Select(ovm => ovm.Id).Contains(o.Id)).ToList();
            foreach (var o in added)
            {
                Objects.Add(new ObjectItemViewModel(o, controller));
            }

            // The class expands when something was added, or when something was removed and
            // objects remain. If every object was removed, the count drops to 0 and
            // UpdateContentString sets CanExpand to false, which collapses the model.
            if (added.Any() || (removed.Any() && Objects.Any()))
            {
                model.IsExpanded = true;
            }

            UpdateContentString();
        }

        private void UpdateContentString()
        {
            // Example: 3 objects give "(3 objects)" and CanExpand true, while 0 objects give the
            // prompt text and CanExpand false.
            if (Objects.Count == 0)
            {
                ContentString = "Select objects to add";
            }
            else
            {
                ContentString = $"({Objects.Count} objects)";
            }

            CanExpand = Objects.Count > 0;
        }

        public void ChangeSelection(System.Collections.Generic.IEnumerable<long> added, System.Collections.Generic.IEnumerable<long> removed)
        {
            controller.ChangeSelection(added, removed);
        }

        public void ChangeFocus()
        {
            controller.ChangeFocus(model);
        }

        /// <summary>
        /// Toggles the model's state only while there are objects to show. Otherwise the command
        /// does nothing.
        /// </summary>
        private void SwitchExpand(object obj)
        {
            if (CanExpand)
            {
                model.IsExpanded = !IsExpanded;
            }
        }

        /// <summary>
        /// Two wrappers are equal when they wrap the same model, compared with ==. GetHashCode uses
        /// the model's hash so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ClassItemViewModel vm
                && vm.model == model;
        }

        public override int GetHashCode()
        {
            return model.GetHashCode();
        }
    }
}
