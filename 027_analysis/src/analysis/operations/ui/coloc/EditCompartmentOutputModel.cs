/*
 * Models the dialog for editing a compartment node's outputs. The node's own output (name, whether
 * it is provided, optional overlap and distance features, mode tags) is handled by this class
 * through its FilteredOutputModel base. FilteredOutputs holds the outputs shown alongside it. The
 * constructor copies the stored settings and fixes the Show flags once from the node's root status
 * and modes. AreItemsValid combines the error state of this model and of every filtered output,
 * and is recomputed when the output name changes or when a list item reports a HasErrors change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using calnera.analysis.ui;
using calnera.analysisoperations.coloc;

namespace analysis.operations.ui.coloc {

    internal class EditCompartmentOutputModel : FilteredOutputModel {
        private readonly bool m_isRoot;
        private bool m_provideOverlapAsFeature;
        private bool m_provideDistanceAsFeature;
        private bool m_provideModeTags;
        private bool m_areItemsValid;

        public BindingList<FilteredOutputModel> FilteredOutputs { get; } = new BindingList<FilteredOutputModel>();

        /// <summary>
        /// The base receives originalOutputName as the Reset target. Assigning OutputName here goes
        /// through the override, so feature-name notifications and validation run, and CanReset
        /// turns true when the stored name differs from the original.
        /// </summary>
        public EditCompartmentOutputModel(Experiment experiment, string inputShortname, CompartmentNodeSettings settings, string originalOutputName, bool isRoot) : base(experiment, originalOutputName) {
            Title = "Edit Output for " + (inputShortname ?? string.Empty);
            m_isRoot = isRoot;
            ProvideAsOutput = settings.ProvideAsOutput;
            OutputName = settings.OutputName;
            // The overlap and distance toggles are shown only for non-root nodes whose modes
            // include Intersecting or Close respectively. The stored values are copied even when
            // their toggle stays hidden.
            ShowOverlapFeature = !isRoot && settings.Modes.HasFlag(CompartmentMode.Intersecting);
            StoreOverlapFeature = settings.ProvideOverlapAsFeature;
            ShowDistanceFeature = !isRoot && settings.Modes.HasFlag(CompartmentMode.Close);
            StoreDistanceFeature = settings.ProvideDistanceAsFeature;
            // Mode tags are offered only for non-root nodes where Modes.Count() is above one.
            ShowProvideModeTags = !isRoot && settings.Modes.Count() > 1;
            ProvideModeTags = settings.ProvideModeTags;

            // The list is still empty here, so the initial validity reflects only this model's own
            // errors.
            FilteredOutputs.ListChanged += OnFilteredOutputs_ListChanged;
            ValidateItems();
        }

        public string Title { get; }

        /// <summary>
        /// The feature names are derived from OutputName, so their notifications are raised by
        /// hand. ValidateItems runs after the base setter has revalidated the name, so HasErrors
        /// already reflects the new value.
        /// </summary>
        public override string OutputName {
            get {
                return base.OutputName;
            }
            set {
                if (base.OutputName != value) {
                    base.OutputName = value;
                    OnPropertyChanged("OverlapFeatureName");
                    OnPropertyChanged("DistanceFeatureName");
                    ValidateItems();
                }
            }
        }

        /// <summary>
        /// A root node lists only the filtered outputs and returns the live BindingList. A non-root
        /// node puts this model first and returns a fresh list, so changes to that returned list do
        /// not reach FilteredOutputs.
        /// </summary>
        public ICollection<FilteredOutputModel> Items { 
            get {
                if (m_isRoot) { 
                    return FilteredOutputs;
                } else {
                    var items = new List<FilteredOutputModel>() { this };
                    items.AddRange(FilteredOutputs);
                    return items;
                }
            }
        }

        public bool AreItemsValid { 
            get {
                return m_areItemsValid;
            }
            private set {
                if (m_areItemsValid != value) {
                    m_areItemsValid = value;
                    OnPropertyChanged(nameof(AreItemsValid));
                }
            }
        }

        public bool ShowOverlapFeature { get; }
        public bool StoreOverlapFeature { 
            get {
                return m_provideOverlapAsFeature;
            }
            set {
                if (m_provideOverlapAsFeature != value) {
                    m_provideOverlapAsFeature = value;
                    OnPropertyChanged(nameof(StoreOverlapFeature));
                }
            }
        }
        /// <summary>
        /// For example, OutputName "Nuclei" gives "Nuclei overlap". DistanceFeatureName follows the
        /// same pattern with " distance".
        /// </summary>
        public string OverlapFeatureName { 
            get {
                return OutputName + " overlap";
            }
        }

        public bool ShowDistanceFeature { get; }
        public bool StoreDistanceFeature {
            get {
                return m_provideDistanceAsFeature;
            }
            set {
                if (m_provideDistanceAsFeature != value) {
                    m_provideDistanceAsFeature = value;
                    OnPropertyChanged(nameof(StoreDistanceFeature));
                }
            }
        }
        public string DistanceFeatureName {
            get {
                return OutputName + " distance";
            }
        }

        public bool ShowProvideModeTags { get; }

        public bool ProvideModeTags { 
            get {
                return m_provideModeTags;
            }
            set {
                if (m_provideModeTags != value) {
                    m_provideModeTags = value;
                    OnPropertyChanged(nameof(ProvideModeTags));
                }
            }
        }

        /// <summary>
        /// BindingList forwards an item's PropertyChanged as ItemChanged with a property
        /// descriptor. Only a HasErrors change re-runs validation, and adding or removing items
        /// does not.
        /// </summary>
        private void OnFilteredOutputs_ListChanged(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemChanged) {
                if (e.PropertyDescriptor?.Name == nameof(HasErrors)) {
                    ValidateItems();
                }
            }
        }

        /// <summary>
        /// This model's own errors are checked first, then the first filtered output with errors
        /// ends the scan. With no errors and an empty list the result is valid.
        /// </summary>
        private void ValidateItems() {
            if (HasErrors) {
                AreItemsValid = false;
            } else {
                foreach (var filteredOutput in FilteredOutputs) {
                    if (filteredOutput.HasErrors) {
                        AreItemsValid = false;
                        return;
                    }
                }

                AreItemsValid = true;
            }
        }
    }
}
