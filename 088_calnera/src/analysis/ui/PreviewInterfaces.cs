using System;
using System.Windows.Forms;
using calnera.analysis.preview;
using calnera.objectstore.styles;
using System.ComponentModel;

namespace calnera.analysis.ui
{
    /// <summary>
    /// Controls get the kind of change with each update, so they can refresh only what is affected.
    /// </summary>
    public interface ISettingsControl
    {
        void InitializeOperation();

        void UpdateUIControls(SettingsControlChanges changes);
    }

    public enum SettingsControlChanges
    {
        /// <summary>
        /// Follows deserialization, so a control should rebuild its UI from the operation instead
        /// of patching the current state.
        /// </summary>
        Reset,  // Called when parent operation is deserialized
        Status, // Called when parent operations status has changed
        OperationSettings, // Called when parent operation edits its parameters
        // Kinds of change the classifier controls (063) send and handle
        None, New, Local, Index, Calculation, ColorChanged, ExperimentBindings, GlobalContext, ImageLoaded, InputImageChange, UserThroughUI,
        PARAMETER_NEWTESTIMAGE, PARAMETER_NUMBER_OF_INPUTCHANNELS_CHANGED, PARAMETER_CHANNELMAPPING_CHANGED,
    }

    public interface IToolsViewModel
    {
        event EventHandler IsToolActiveChanged;
        bool IsToolActive { get; }
        void DeactivateTools();
    }

    public interface IPreviewViewModel
    {
        bool IsPreviewSupported { get; }
        PreviewStates PreviewState { get; set; }

        event EventHandler PreviewStateChanged;
        event EventHandler PreviewSupportChanged;
    }

    /// <summary>
    /// Each HasX flag tells whether the paired X property is offered. Check it before showing or
    /// setting X.
    /// </summary>
    public interface IPreviewSettingsAdapter : INotifyPropertyChanged
    {
        // The available preview layers
        // Warning: Do not mix up with preview state
        string[] Layers { get; }

        // Tooltip for the preview layer combobox (several lines)
        string LayersTooltip { get; }

        // The chosen layer depending on the view panel
        string ActiveLayer { get; set; }

        PreviewLayerType ActiveLayerType { get; }

        bool HasAccuracy { get; }
        double Accuracy { get; set; }

        bool HasZProjection { get; }
        double ZProjection { get; set; }

        bool HasUseOutputStyle { get; }
        bool UseOutputStyle { get; set; }

        bool HasOutputColor { get; }
        DynamicColoringOptions OutputColor { get; set; }

        bool ShowMultipleOutputColorsWarning { get; set; }
        bool ShowCustomDimensionalityWarning { get; set; }

        bool HasOpacity { get; }
        double Opacity { get; set; }

        bool HasDisplayStyle { get; }
        ObjectVisualization DisplayStyle { get; set; }

        bool HasShowFilteredParts { get; }
        bool ShowFilteredParts { get; set; }

        bool IsWorkingIn2D { get; }
    }

    /// <summary>
    /// Combines the preview state from IPreviewViewModel with access to the per-layer settings
    /// adapter.
    /// </summary>
    public interface IPreviewSettingsControl : IPreviewViewModel
    {
        IPreviewSettingsAdapter GetPreviewSettingsAdapter();
    }

    public enum PreviewStates
    {
        /// <summary>
        /// Inactive is zero, so an unset preview state is Inactive.
        /// </summary>
        Inactive,
        Active,
        Standby,
        None = Inactive, // alias used by controls without a preview
    }

    // Determines if there is an output to be previewed
    public enum OutputVisualization
    {
        None, // Output cannot be previewed
        PrimaryOnly, // Output of the primary port can be previewed
        ActiveOnly, // Output of the settings output control can be previewed
        All, // All outputs can be previewed
        Hidden = None, // alias: output cannot be previewed
    }

    /// <summary>
    /// The control and dialog values are separate, so previewing can be allowed in one place and
    /// not the other.
    /// </summary>
    public interface IOutputSettingsControl
    {
        OutputVisualization OutputControlVisualization { get; }
        OutputVisualization OutputDialogVisualization { get; }
        string AdditionalInformationAboutOutputs { get; }
    }
}
