/*
 * Models one named output that can be handed to a parent node. It tracks whether the output is
 * provided, and its name compared against an original name for reset. It requires the name to be
 * non-blank, reporting errors through the DataErrorInfoModel base. Its commands reset the name or
 * launch creation of a count or group-statistics feature tagged with the current output name,
 * provided an experiment is set.
 */
using System.Windows.Input;
using calnera.analysis.ui;
using calnera.analysisoperations.coloc;
using static calnera.BrowserUI;
using calnera.objectstore.features.impl;
using Vision.Wpf.Controls;

namespace analysis.operations.ui.coloc {
    internal partial class FilteredOutputModel : DataErrorInfoModel {
        private bool m_canReset;
        private bool m_provideAsOutput;
        private string m_outputName;
        /// <summary>
        /// When this is null, both feature commands do nothing.
        /// </summary>
        protected Experiment m_experiment;

        /// <summary>
        /// Only stores the original name and wires the commands. The provide flag and name keep
        /// their defaults for the caller to set.
        /// </summary>
        protected FilteredOutputModel(Experiment experiment, string originalOutputName) { 
            m_experiment = experiment;
            OriginalOutputName = originalOutputName;

            StatisticsFeatureCommand = new RelayCommand(NewStatisticsFeature_Execute);
            CountFeatureCommand = new RelayCommand(NewCountFeature_Execute);
            ResetCommand = new RelayCommand(Reset_Execute);
        }

        /// <summary>
        /// Writes the fields directly, bypassing the setters. No notification or name validation
        /// runs, and CanReset stays false until the name next changes.
        /// </summary>
        public FilteredOutputModel(Experiment experiment, CompartmentNodeSettings settings, string originalOutputName) : this(experiment, originalOutputName) {
            m_provideAsOutput = settings.ProvideAsFilteredOutputForParent;
            m_outputName = settings.FilteredOutputForParentName;
        }

        public bool ProvideAsOutput { 
            get {
                return m_provideAsOutput;
            }
            set {
                if (m_provideAsOutput != value) {
                    m_provideAsOutput = value;
                    OnPropertyChanged(nameof(ProvideAsOutput));
                }
            }
        }

        public virtual string OutputName { 
            get {
                return m_outputName;
            }
            set {
                if (m_outputName != value) {
                    m_outputName = value;
                    OnPropertyChanged(nameof(OutputName));
                    
                    // Validation comes before CanReset. The comparison is ordinal and
                    // case-sensitive: with original "Nuclei", the name "nuclei" makes CanReset
                    // true, and resetting to "Nuclei" makes it false again.
                    ValidateOutputName();
                    CanReset = m_outputName != OriginalOutputName;
                }
            }
        }
        public string OriginalOutputName { get; } 

        public bool CanReset {
            get {
                return m_canReset;
            }
            private set {
                if (m_canReset != value) {
                    m_canReset = value;
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }

        public ICommand ResetCommand { get; }
        public ICommand CountFeatureCommand { get; }
        public ICommand StatisticsFeatureCommand { get; }

        /// <summary>
        /// Builds a count feature over the objects carrying the current output name as tag,
        /// subgroups included, and runs the action in the active viewer's context.
        /// </summary>
        private void NewCountFeature_Execute(object parameter) {
            if (m_experiment == null) {
                return;
            }

            var featureParameter = new ObjCountFeatureParameter() { Subgroups = true, Tag = this.OutputName };
            ActionManager.runActionWithLogging("objectstoreui.actions.CreateCountFeature", ViewerManager.getActiveViewerContext(), featureParameter, "analysis_ui");
        }

        private void NewStatisticsFeature_Execute(object parameter) {
            if (m_experiment == null) {
                return;
            }

            // As the count feature: a group statistics feature over the objects with the output's
            // tag; the feature itself is chosen in the feature editor the action opens.
            var featureParameter = new GroupStatisticsFeatureParameter() { Subgroups = true, Tag = this.OutputName };
            ActionManager.runActionWithLogging("objectstoreui.actions.CreateGroupFeature", ViewerManager.getActiveViewerContext(), featureParameter, "analysis_ui");
        }

        /// <summary>
        /// Goes through the OutputName setter so that validation and CanReset update. In
        /// EditCompartmentOutputModel the override also refreshes the feature names and item
        /// validity.
        /// </summary>
        private void Reset_Execute(object parameter) {
            OutputName = OriginalOutputName;
        }

        /// <summary>
        /// Whitespace-only names count as empty, and so does null.
        /// </summary>
        private void ValidateOutputName() {
            if (string.IsNullOrWhiteSpace(m_outputName)) {
                SetError(nameof(OutputName), "The name must not be empty.");
            } else {
                ClearErrors(nameof(OutputName));
            }
        }
    }
}
