/*
 * Wraps one ObjectItemModel for display. Its properties read and write the model directly, and the
 * model's change events are relayed as this view model's own. IsMissing and IsTrainable also set
 * or clear validation errors under their own property names. The constructor runs those two cases
 * once, so the errors match the model's starting state. Remove and focus commands hand the wrapped
 * model to the controller.
 */
using calnera.browser.objectclassification.model;
using System;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.browser.objectclassification.model
{
    /// <summary>
    /// A view model with methods and properties suited for the UI of segments.
    /// </summary>
    public class ObjectItemViewModel : DataErrorInfoModel
    {
        private ObjectItemModel model;
        private ObjectClassificationController controller;

        public long Id { get => this.model.Id; }
        public string Name { get => this.model.Name; set => this.model.Name = value; }
        public string ImagesetName { get => this.model.ImagesetName; set => this.model.ImagesetName = value; }
        public bool IsMissing { get => this.model.IsMissing; set => this.model.IsMissing = value; }
        public bool IsSelected { get => this.model.IsSelected; set => this.model.IsSelected = value; }
        /// <summary>
        /// Nullable; the error handling treats null the same as false.
        /// </summary>
        public bool? IsTrainable { get => this.model.IsTrainable; set => this.model.IsTrainable = value; }
        public bool ShowImageSetName { get => this.model.ShowImageSetName; set => this.model.ShowImageSetName = value; }

        public ICommand RemoveCommand { get; private set; }
        public ICommand FocusCommand { get; private set; }

        public ObjectItemViewModel(ObjectItemModel model, ObjectClassificationController controller)
        {
            this.model = model;
            this.controller = controller;
            this.model.PropertyChanged += OnModelPropertyChanged;
            // A subscription only sees later changes, so these two calls set the initial error
            // state for a model that is already missing or not trainable.
            OnModelPropertyChanged(this.model, new System.ComponentModel.PropertyChangedEventArgs("IsMissing"));
            OnModelPropertyChanged(this.model, new System.ComponentModel.PropertyChangedEventArgs("IsTrainable"));
            this.RemoveCommand = new RelayCommand(RemoveObject);
            this.FocusCommand = new RelayCommand(FocusObject);
        }

        private void OnModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Id":
                    OnPropertyChanged("Id");
                    break;
                case "Name":
                    OnPropertyChanged("Name");
                    break;
                case "ImagesetName":
                    OnPropertyChanged("ImagesetName");
                    break;
                case "IsMissing":
                    // The error is stored under the name "IsMissing", which binds it to that
                    // property. It is cleared as soon as the model reports the object present
                    // again.
                    if (this.model.IsMissing)
                    {
                        SetError("IsMissing", "Related Object is not present anymore.");
                    }
                    else
                    {
                        ClearErrors("IsMissing");
                    }
                    OnPropertyChanged("IsMissing");
                    break;
                case "IsSelected":
                    OnPropertyChanged("IsSelected");
                    break;
                case "IsTrainable":
                    // Both null and false set the error; only true clears it.
                    if (!(IsTrainable ?? false))
                    {
                        SetError("IsTrainable", "Object is not trainable.");
                    }
                    else
                    {
                        ClearErrors("IsTrainable");
                    }
                    OnPropertyChanged("IsTrainable");
                    break;
                case "ShowImageSetName":
                    OnPropertyChanged("ShowImageSetName");
                    break;
            }
        }

        /// <summary>
        /// The command parameter is ignored; the controller always receives this view model's own
        /// model.
        /// </summary>
        private void RemoveObject(object parameter)
        {
            controller.RemoveObject(this.model);
        }

        /// <summary>
        /// The parameter is ignored here as well; the wrapped model is what gets focused.
        /// </summary>
        private void FocusObject(object parameter)
        {
            controller.FocusObject(this.model);
        }
    }
}
