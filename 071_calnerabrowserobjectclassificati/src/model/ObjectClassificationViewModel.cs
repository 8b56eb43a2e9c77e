/*
 * WPF view model for the object classification panel. It reads and writes the controller's model
 * and exposes bindable properties and relay commands that call controller methods. It subscribes
 * to the model's PropertyChanged and turns each change into its own notifications, including
 * dependent ones such as ShowError and IsTrainButtonActive. Classes is kept in step with the
 * model's classes by id through UpdateClasses. Bundles is built once from the model in the
 * constructor. Changing the bundle saves the training, and choosing the confidence preview while
 * untrained starts training.
 */
using calnera.browser.objectclassification.jobs;
using calnera.browser.util;
using calnera.machinelearning.core.oc;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.browser.objectclassification.model
{
    /// <summary>
    /// The active view model that is deeply connected to the current model, and interacts with the UI.
    /// </summary>
    public class ObjectClassificationViewModel : PropertyChangedModel
    {
        private ObjectClassificationController controller;

        public ReversibleObservableCollection<ClassItemViewModel> Classes { get; set; }

        public ObservableCollection<FeatureSetBundleViewModel> Bundles { get; set; }

        public FeatureSetBundleViewModel CurrentBundle
        {
            // Matches by the id of the model's current bundle and returns null when no bundle view
            // model has that id.
            get => Bundles.Where(b => b.Id == controller.Model.CurrentBundle.Id).FirstOrDefault();
            set
            {
                // Null and the already current bundle are ignored. Any other bundle marks the
                // model untrained and saves the training with the reason text.
                if (value != null && value.Bundle != controller.Model.CurrentBundle)
                {
                    controller.Model.CurrentBundle = value?.Bundle;
                    controller.Model.IsTrained = false;
                    controller.SaveTraining("Feature set changed.");
                }
            }
        }

        public bool IsTrained
        {
            get => controller.Model.IsTrained;
            set => controller.Model.IsTrained = value;
        }

        public string Title
        {
            get => controller.Model.Title;
            set => controller.Model.Title = value;
        }

        public string FailureProbability
        {
            get => controller.Model.FailureProbability;
            set => controller.Model.FailureProbability = value;
        }

        public bool IsNotValidating => !controller.Model.IsValidating;

        public int SelectedPreviewMode
        {
            get => controller.SelectedPreviewMode;
            set
            {
                // The controller is written only when the value differs.
                if (value != controller.SelectedPreviewMode)
                {
                    controller.SelectedPreviewMode = value;
                }
            }
        }

        /// <summary>
        /// Disabled while the confidence preview is selected. Choosing that preview while untrained
        /// starts training on its own in OnModelPropertyChanged.
        /// </summary>
        public bool IsTrainButtonActive => controller.Model.IsTrainable && SelectedPreviewMode != (int)ViewMode.Confidence && !IsTrained;

        public string ErrorToolTip { get; set; }
        public bool ShowError
        {
            // Reading this also sets ErrorToolTip and raises its change. A missing or feature-less
            // bundle wins. Otherwise an error needs a class that is not trainable and has at least
            // one object, so empty untrainable classes pass. When false is returned, ErrorToolTip
            // keeps its previous text.
            get
            {
                if (CurrentBundle == null || !CurrentBundle.Bundle.Features.Any())
                {
                    ErrorToolTip = "Classes cannot be trained due to empty Feature Set.";
                    OnPropertyChanged("ErrorToolTip");
                    return true;
                }
                foreach (var classItem in this.Classes)
                {
                    if (!classItem.IsTrainable && classItem.Objects.Count > 0)
                    {
                        ErrorToolTip = "Classes cannot be trained.";
                        OnPropertyChanged("ErrorToolTip");
                        return true;
                    }
                }
            return false;
            }
        }

        /// <summary>
        /// True when the current bundle's id equals either of two fixed ids.
        /// </summary>
        public bool IsSpecialBundleSelected { get => CurrentBundle.Id == new Guid("59bcf9b7-e68d-4b9d-9957-adb6777328bb") || CurrentBundle.Id == new Guid("c6d4b0ac-fc2c-4309-bdcf-19614f4003bc"); }

        /// <summary>
        /// With 7 trainings, FirstFive yields trainings 1 to 5 and TheRest yields 6 and 7.
        /// </summary>
        public IEnumerable<OCMetadata> FirstFive { get => controller.Model.Trainings.Take(5); }

        public IEnumerable<OCMetadata> TheRest { get => controller.Model.Trainings.Skip(5); }

        public ICommand RenameTrainingCommand { get; private set; }
        public ICommand StartTrainingCommand { get; private set; }
        public ICommand OpenFeatureSetEditorCommand { get; private set; }
        public ICommand AddClassCommand { get; private set; }
        public ICommand OpenInPipelineCommand { get; private set; }
        public ICommand RunClassificationCommand { get; private set; }
        public ICommand CopyTrainingCommand { get; private set; }
        public ICommand DeleteTrainingCommand { get; private set; }
        public ICommand ExportTrainingCommand { get; private set; }
        public ICommand ImportTrainingCommand { get; private set; }
        public ICommand NewTrainingCommand { get; private set; }
        public ICommand SelectTrainingCommand { get; private set; }
        public string OpenInPipelineLabel { get; private set; }

        public ObjectClassificationViewModel(ObjectClassificationController controller)
        {
            this.controller = controller;
            // Subscribes before anything else is set up, so later model changes reach
            // OnModelPropertyChanged.
            this.controller.Model.PropertyChanged += OnModelPropertyChanged;
            this.Classes = new ReversibleObservableCollection<ClassItemViewModel>();
            this.Bundles = new ObservableCollection<FeatureSetBundleViewModel>();
            // Goes through the setter, so the controller is written only when its mode is not
            // already the overlay preview.
            this.SelectedPreviewMode = (int)ViewMode.OverlayPreview;
            this.RenameTrainingCommand = new RelayCommand(controller.RenameTraining);
            this.StartTrainingCommand = new RelayCommand(controller.Train);
            this.OpenFeatureSetEditorCommand = new RelayCommand(controller.OpenEditor);
            this.AddClassCommand = new RelayCommand(x => controller.AddClass(x));
            this.OpenInPipelineCommand = new RelayCommand(controller.OpenInPipeline);
            this.RunClassificationCommand = new RelayCommand(controller.RunClassification);
            this.NewTrainingCommand = new RelayCommand(controller.CreateNewTraining);
            this.DeleteTrainingCommand = new RelayCommand(controller.DeleteTraining);
            this.SelectTrainingCommand = new RelayCommand<OCMetadata>(controller.SelectTraining);
            this.CopyTrainingCommand = new RelayCommand(controller.CopyTraining);
            this.ExportTrainingCommand = new RelayCommand(controller.ExportTraining);
            this.ImportTrainingCommand = new RelayCommand(controller.ImportTraining);
            this.OpenInPipelineLabel = GetOpenInPipelineLabel();
            // Fills Classes from the model; Bundles is still empty at this point and is filled
            // just below.
            this.UpdateClasses();
            foreach (var bundle in controller.Model.Bundles)
            {
                this.Bundles.Add(new FeatureSetBundleViewModel(bundle));
            }
        }

        internal static string GetOpenInPipelineLabel()
        {
            // The label depends only on the product's IsVR flag.
            if (!Browser.Product.IsVR)
            {
                return "Open in Pipeline";
            }
            else
            {
                return "Open in calnera Pro Pipeline";
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsTrained":
                    OnPropertyChanged("IsTrained");
                    OnPropertyChanged("IsTrainButtonActive");
                    break;
                case "FailureProbability":
                    OnPropertyChanged("FailureProbability");
                    break;
                case "CurrentBundle":
                    // Copies the model's feature sets onto the matching bundle view model's bundle
                    // before telling the UI that the bundle, error state and fixed-id check
                    // changed.
                    CurrentBundle.Bundle.FeatureSets = controller.Model.CurrentBundle.FeatureSets;
                    OnPropertyChanged("CurrentBundle");
                    OnPropertyChanged("ShowError");
                    OnPropertyChanged("IsSpecialBundleSelected");
                    break;
                case "IsValidating":
                    // ShowError and the train button are re-evaluated only once validation ends.
                    // IsNotValidating is raised on every change.
                    if (!controller.Model.IsValidating)
                    {
                        OnPropertyChanged("ShowError");
                        OnPropertyChanged("IsTrainButtonActive");
                    }
                    OnPropertyChanged("IsNotValidating");
                    break;
                case "Title":
                    OnPropertyChanged("Title");
                    break;
                case "Classes":
                    UpdateClasses();
                    break;
                case "Bundles":
                    // Only the name of the last bundle view model is refreshed; no bundle view
                    // model is added or removed here.
                    this.Bundles.Last().UpdateName();
                    OnPropertyChanged("Bundles");
                    break;
                case "SelectedPreviewMode":
                    // Choosing the confidence preview with a trainable but untrained model starts
                    // training. Any other change only refreshes the preview.
                    if (SelectedPreviewMode == (int)ViewMode.Confidence && controller.Model.IsTrainable && !IsTrained)
                    {
                        controller.Train(null);
                    }
                    else
                    {
                        controller.UpdatePreview();
                    }
                    OnPropertyChanged("SelectedPreviewMode");
                    OnPropertyChanged("IsTrainButtonActive");
                    break;
            }
        }

        public bool IsTrainable()
        {
            // True only with a current bundle that has features and every class trainable. Unlike
            // ShowError, this counts a class as blocking even when it has no objects. With no
            // classes, only the bundle decides.
            bool isTrainable = CurrentBundle != null && CurrentBundle.Bundle.Features.Any();
            foreach (var classItem in this.Classes)
            {
                isTrainable &= classItem.IsTrainable;
            }
            return isTrainable;
        }

        public void UpdateRemoveVisibility()
        {
            foreach (var obj in Classes)
            {
                // Remove buttons are shown only when more than two classes exist. For example, 3
                // classes make every button visible and 2 hide them all.
                obj.RemoveVisibility = Classes.Count > 2 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Syncs the view model list with the model by id. Missing ids are removed, existing view
        /// models are kept, and new ones are appended at the end. Dependent properties are raised
        /// only if something was added or removed.
        /// </summary>
        private void UpdateClasses()
        {
            // Remove removed model items
            var classesToRemove = this.Classes.Where(cvm => !controller.Model.Classes.Select(c => c.Id).Contains(cvm.Id)).ToList();
            foreach (var toRemove in classesToRemove)
            {
                this.Classes.Remove(toRemove);
            }
            // Add added model items
            var classesToAdd = controller.Model.Classes.Where(c => !this.Classes.Select(cvm => cvm.Id).Contains(c.Id)).ToList();
            foreach (var toAdd in classesToAdd)
            {
                this.Classes.Add(new ClassItemViewModel(toAdd, controller));
            }

            if (classesToRemove.Any() || classesToAdd.Any())
            {
                UpdateRemoveVisibility();
                OnPropertyChanged("ShowError");
                OnPropertyChanged("IsTrainButtonActive");
            }
        }
    }
}
