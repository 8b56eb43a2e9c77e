 using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysisui.documents;
// using calnera.analysis.ui.scripting; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui
{
    /// <summary>
    /// Tells the close path where the request came from. None is zero, the enum's default value.
    /// </summary>
    public enum AnalysisCloseReason
    {
        None,
        ViewPanelAPI, // Called from the documents close button
        ViewPanelAPIForced, // Called with CloseForcefully from the viewpanel
        AnalysisUI, // called from IExpermientAdapter
        Scripting, // called from scripting
        Document, // the document of the experiment is closing
    }

    /// <summary>
    /// Optional capability of a settings control that needs the experiment's viewer context.
    /// </summary>
    public interface ContextAwareSettingsControl
    {
        void SetViewerContext(calnera.browser.ViewerContext viewerContext);
    }

    /// <summary>
    /// Optional capability of a settings control that needs its own cleanup step, separate from
    /// deleting the operation.
    /// </summary>
    public interface DisposableSettingsControl
    {
        void DisposeSettingsControl();
    }

    /// <summary>
    /// CanBeExpanded tells whether Expanded is meaningful at all; ExpandedChanged lets the host
    /// relayout when it toggles.
    /// </summary>
    public interface ExpandableSettingsControl
    {
        bool CanBeExpanded { get; }
        bool Expanded { get; set; }

        event EventHandler ExpandedChanged;
    }

    public interface IAnalysisUIExtension
    {
        void RegisterAnalysisUIExtension(AnalysisUIRegistry registry);
    }

    /// <summary>
    /// One operation's entry in the pipeline view. It pairs the settings control with the control
    /// that hosts it.
    /// </summary>
    public interface IOperationViewPart
    {
        OperationAdapter OperationAdapter { get; }
        bool ShowVoxelOutput { get; set; }
        bool IsCollapsed { get; set; }

        Control SettingsControl { get; }
        Control ViewPartControl { get; }

        // called when the settings control is removed without deleteing the operation
        void DisposeSettingsControl();
        // called when the user activates another operation and the tools/preview should be disabled
        void DisablePreviewAndTools();

        void InitializeOperation();

        void SetViewerContext(calnera.browser.ViewerContext experimentViewerContext);

        void UpdateInputSelection();
    }

    public interface IOperationEditorFactory
    {
        object CreateView(Experiment experiment, Operation operation);
        bool SupportsOperation(OperationAdapter operationAdapter);
        /// <summary>
        /// The class constraint on T lets an implementation return null when the view offers no
        /// adapter of that type.
        /// </summary>
        T GetAdapter<T>(Experiment experiment, Operation operation, object view) where T : class;
    }

    public interface IOperationSettingsDescriptor
    {
        bool SupportsOperation(OperationAdapter operationAdapter);

        // This method should return a settings control, which does not register itself in the experiment.
        // It should be possible to dispose the settings control after it is created without cleaning up the experiment.
        // Only after this control is added to the analysis UI via IExperimentAdapter.AttachSettingsControl(),
        // the settings control will be disposed when the operation is disposed/removed.
        Control CreateSettingsControl(Experiment experiment, Operation operation);
    }

    public interface IContextMenuSettingsControl
    {
        void InitContextMenu(ToolStripItemCollection menuItems);
        void OnContextMenuOpening(bool settingsEditable);
    }

    public interface IWinFormsToolTipSettingsControl
    {
        void SetToolTip(ToolTip toolTip);
    }
    
    /// <summary>
    /// Interface for the analysis UI
    /// </summary>
    public interface IExperimentAdapter
    {
        //events
        event EventHandler ExperimentChanged;
        /// <summary>
        /// Raised apart from ExperimentChanged. ExperimentViewerContext can be null after a failed
        /// load, so handlers must check it.
        /// </summary>
        event EventHandler ExperimentViewerContextChanged;

        //properties
        Experiment Experiment { get; }

        // The main document where the experiment is currently loaded
        calnera.browser.Document MainDocument { get; }

        // The viewer context of the experiment when it's loaded in the mainDocument. It can be null when
        // loading the experiment fails.
        calnera.browser.ViewerContext ExperimentViewerContext { get; }

        IOperationViewPart GetViewPart(OperationAdapter m_operationAdapter);

        void SetActivePreviewControl(OperationAdapter operationAdapter);

        void ShowVoxelOutput(OperationAdapter operationAdapter);

        void NewPipeline();

        /// <summary>
        /// Only the async variant takes suppressWarnings; the synchronous one has no way to pass
        /// it.
        /// </summary>
        Task OpenPipelineAsync(PipelineDescriptor pipelineDescriptor, bool suppressWarnings);
        void OpenPipeline(PipelineDescriptor pipelineDescriptor);

        /// <summary>
        /// try to close the open experiment and ask the user to
        /// save if unsaved changes exists
        /// </summary>
        /// <returns>true if closing was ok
        /// flase if we should cancel startup because the experiment was not closed
        /// </returns>
        bool CloseExperiment();
        /// <summary>
        /// Overload that also reports a PipelineDescriptor. As an out parameter it is assigned on
        /// every return, including when closing is cancelled.
        /// </summary>
        bool CloseExperiment(out PipelineDescriptor savedPipelineDescriptor);

        /// <summary>
        /// try to close the analysis UI and ask the user to
        /// save if unsaved changes exists
        /// </summary>
        /// <returns>true if closing was ok
        /// flase if we should cancel startup because the experiment was not closed
        /// </returns>
        bool CloseAnalysisUI(AnalysisCloseReason closeReason);
        /// <summary>
        /// Same out-parameter rule as the CloseExperiment overload.
        /// </summary>
        bool CloseAnalysisUI(AnalysisCloseReason closeReason, out PipelineDescriptor savedPipelineDescriptor);

        void DisablePreview();
        void SetCollapsed(bool isCollapsed);
        void ShowAddOperation();
    }
}
