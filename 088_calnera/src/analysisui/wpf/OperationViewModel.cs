/*
 * Presents one pipeline operation to the WPF analysis panel as a bindable model. Create picks the
 * first registered editor factory that supports the operation's adapter. The constructor asks that
 * factory for an editor view and for optional preview, tools, disposable, context-aware and
 * expandable helpers, and subscribes to their events. Adapter state changes flow through
 * UpdateState into the enabled flag, command availability, error or warning text and the object
 * colour. The preview and result toggles are not stored by their public setters: those forward to
 * the parent pipeline model, and only InternalSetIsPreviewActive and InternalSetShowResult change
 * the stored values.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using calnera.analysis.core;
// using calnera.analysis.properties; (no such namespace; nothing of it is used here)
using calnera.analysis.ui;
using calnera.analysis.ui.dialogs;
// using calnera.analysis.ui.operationlayout; (no such namespace; nothing of it is used here)
using calnera.analysisui.commands;
using calnera.analysisui.controls;
using calnera.analysisui.dialogs;
using calnera.analysisui.settings;
using calnera.browser;
using Vision;
using Vision.ProductUsage;
using Vision.Wpf.Controls;
using Color = System.Drawing.Color;
using Colors = System.Windows.Media.Colors;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// Implements IOperationViewPart over WPF content, so the members that expect Windows Forms
    /// controls return null and several interface hooks do nothing.
    /// </summary>
    internal class OperationViewModel : PropertyChangedModel, IDisposable, IOperationViewPart
    {
        /// <summary>
        /// When no registered factory supports the adapter, the factory is null. EditorView and all
        /// optional helpers then stay null, and the expandable helper falls back to NotExpandable.
        /// </summary>
        public static OperationViewModel Create(PipelineViewModel parent, OperationAdapter adapter)
        {
            IOperationEditorFactory factory = AnalysisUI.AnalysisUIRegistry.OperationEditorFactories
                .Where(x => x.SupportsOperation(adapter))
                .FirstOrDefault();

            return new OperationViewModel(parent, adapter, factory);
        }

        /// <summary>
        /// Get-only auto property, so only the constructor can assign it.
        /// </summary>
        public bool HasCategoryColor { get; } = true;

        private readonly OperationAdapter m_adapter;
        private readonly Experiment m_experiment;
        private readonly ExpandableSettingsControl m_expandable;
        private readonly IPreviewViewModel? m_preview;
        private readonly IToolsViewModel? m_tools;
        private readonly ContextAwareSettingsControl? m_contextAwareSettings;
        private readonly IDisposableViewModel? m_disposableModel;
        /// <summary>
        /// Nullable because Dispose clears it; the setters call through it with ?. and so do
        /// nothing once the model is disposed.
        /// </summary>
        private PipelineViewModel? m_parent;
        private string m_name;
        private string m_nameToolTip;
        private bool m_isEnabled;
        private string? m_errorMessage;
        private string? m_warning;
        private OperationState m_state;
        private bool m_hasPreview;
        private bool m_isPreviewActive;
        private bool m_canShowResult;
        private bool m_canRevert;
        private ColorMode m_colorMode;
        private System.Windows.Media.Color m_outputColor;
        private bool m_showResult;
        private bool m_isToolActive;
        private bool m_isDisposed;
        /// <summary>
        /// New operations start expanded.
        /// </summary>
        private bool m_isExpanded = true;

        private OperationViewModel(PipelineViewModel parent, OperationAdapter adapter, IOperationEditorFactory? operationFactory)
        {
            m_parent = parent;
            m_experiment = parent.ExperimentAdapter.Experiment;
            m_adapter = adapter;
            EditorView = operationFactory?.CreateView(m_experiment, adapter.Operation);
            // The automation id "Editor" is set only when the factory's view is a WPF
            // DependencyObject, since other view objects cannot carry attached properties.
            if (EditorView is DependencyObject DO)
            {
                AutomationProperties.SetAutomationId(DO, "Editor");
            }

            if (m_adapter.IsRequired)
            {
                IsRequired = true;
            }

            // The { } pattern keeps the helper only when the factory returns a non-null object;
            // otherwise m_preview stays null and HasPreview stays false.
            if (operationFactory?.GetAdapter<IPreviewViewModel>(m_experiment, adapter.Operation, EditorView) is { } preview)
            {
                m_preview = preview;
                m_preview.PreviewStateChanged += OnPreview_ActivatedChanged;
                m_preview.PreviewSupportChanged += OnPreview_SupportChanged;
                // Seeds HasPreview from the helper's current support flag; later changes arrive
                // through OnPreview_SupportChanged.
                HasPreview = m_preview.IsPreviewSupported;
            }

            if (operationFactory?.GetAdapter<IToolsViewModel>(m_experiment, adapter.Operation, EditorView) is { } tools)
            {
                m_tools = tools;
                m_tools.IsToolActiveChanged += OnTool_ActiveChanged;
            }

            m_disposableModel = operationFactory?.GetAdapter<IDisposableViewModel>(m_experiment, adapter.Operation, EditorView);

            // Output settings are offered only for object-source operations, matching the same
            // check in UpdateObjectColor.
            if (m_adapter.Operation is ObjectSourceOperation)
            {
                HasOutputSettings = true;
            }

            if (m_adapter.OperationDescriptor.Identifier == "calnera.analysis.selection")
            {
                HasCategoryColor = false;
            }

            m_contextAwareSettings = operationFactory?.GetAdapter<ContextAwareSettingsControl>(m_experiment, adapter.Operation, EditorView);
            if (m_contextAwareSettings is not null)
            {
                m_contextAwareSettings.SetViewerContext(parent.ExperimentAdapter.ExperimentViewerContext);
            }

            if (operationFactory?.GetAdapter<ExpandableSettingsControl>(m_experiment, adapter.Operation, EditorView) is { } expandable)
            {
                m_expandable = expandable;
                m_expandable.ExpandedChanged += OnExpandable_ExpandedChanged;
            }
            else
            {
                // The null-object fallback lets HasShowMore, ShowMore and Dispose use m_expandable
                // without null checks; it reports that it cannot be expanded.
                m_expandable = NotExpandable.Instance;
            }

            m_adapter.StateChanged += OnAdapter_StateChanged;

            OperationCategory cat = m_adapter.OperationDescriptor.Category;
            // The category colour is a System.Drawing colour and is copied channel by channel into
            // a WPF colour.
            CategoryColor = ConvertColor(cat.Color2);
            HasCategoryColor = cat != OperationCategory.Selection && cat != OperationCategory.Other;

            RemoveCmd = RelayCommand.Create(Remove_Execute);
            ConfigOutputCmd = RelayCommand.Create(ConfigOutput_Execute);
            // The revert command is the parent's shared command, not one per operation.
            RevertCmd = parent.RevertCmd;
            RenameCmd = RelayCommand.Create(Rename_Execute);

            // Runs after the commands exist, because UpdateState calls SetCanExecute on them.
            // UpdateOperationName must run in the constructor so that its MemberNotNull contract
            // initialises m_name and m_nameToolTip.
            UpdateState();
            UpdateOperationName();
        }

        public OperationAdapter Adapter => m_adapter;

        public bool IsRequired { get; }
        public bool HasOutputSettings { get; }
        public bool HasPreview
        {
            get => m_hasPreview;
            private set
            {
                if (m_hasPreview != value)
                {
                    m_hasPreview = value;
                    OnPropertyChanged(nameof(HasPreview));
                }
            }
        }

        /// <summary>
        /// The setter stores nothing itself: on a change it asks the parent to show or hide this
        /// operation's preview. The stored value only changes through InternalSetIsPreviewActive.
        /// </summary>
        public bool IsPreviewActive
        {
            get => m_isPreviewActive;
            set
            {
                if (m_isPreviewActive != value)
                {
                    m_parent?.RequestShowPreview(this, value);
                }
            }
        }

        public bool IsToolActive
        {
            get => m_isToolActive;
            private set
            {
                if (m_isToolActive != value)
                {
                    m_isToolActive = value;
                    OnPropertyChanged(nameof(IsToolActive));
                }
            }
        }

        public bool CanShowResult
        {
            get => m_canShowResult;
            private set
            {
                if (m_canShowResult != value)
                {
                    m_canShowResult = value;
                    OnPropertyChanged(nameof(CanShowResult));
                }
            }
        }

        /// <summary>
        /// Unlike IsPreviewActive, the request goes to the parent even when the value is unchanged;
        /// the stored value only changes through InternalSetShowResult.
        /// </summary>
        public bool ShowResult
        {
            get => m_showResult;
            set
            {
                m_parent?.RequestShowResult(this, value);
            }
        }

        public bool CanRevert
        {
            get => m_canRevert;
            private set
            {
                if (m_canRevert != value)
                {
                    m_canRevert = value;
                    OnPropertyChanged(nameof(CanRevert));
                }
            }
        }

        public ICommand RevertCmd { get; }

        public IRelayCommand RemoveCmd { get; }
        public IRelayCommand ConfigOutputCmd { get; }
        public IRelayCommand RenameCmd { get; }

        public string? Error
        {
            get => m_errorMessage;
            private set
            {
                if (m_errorMessage != value)
                {
                    m_errorMessage = value;
                    OnPropertyChanged(nameof(Error));
                }
            }
        }

        public string? Warning
        {
            get => m_warning;
            private set
            {
                if (m_warning != value)
                {
                    m_warning = value;
                    OnPropertyChanged(nameof(Warning));
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the state is unchanged, so each
        /// UpdateState pass notifies bindings.
        /// </summary>
        public OperationState State
        {
            get => m_state;
            private set
            {
                m_state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public bool IsEnabled
        {
            get => m_isEnabled;
            private set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public System.Windows.Media.Color CategoryColor { get; }

        public bool IsExpanded
        {
            get => m_isExpanded;
            set
            {
                if (m_isExpanded != value)
                {
                    m_isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public object? EditorView { get; }

        public string Name
        {
            get => m_name;
            // MemberNotNull lets the compiler treat m_name as initialised after the setter runs,
            // which the constructor relies on through UpdateOperationName.
            [MemberNotNull(nameof(m_name))]
            private set
            {
                if (m_name != value)
                {
                    m_name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string NameToolTip
        {
            get => m_nameToolTip;
            [MemberNotNull(nameof(m_nameToolTip))]
            private set
            {
                if (m_nameToolTip != value)
                {
                    m_nameToolTip = value;
                    OnPropertyChanged(nameof(NameToolTip));
                }
            }
        }

        /// <summary>
        /// Is false when the NotExpandable fallback is in use.
        /// </summary>
        public bool HasShowMore => m_expandable.CanBeExpanded;

        /// <summary>
        /// Writes through to the expandable helper. The helper's ExpandedChanged event also raises
        /// ShowMore, which covers changes made from inside the editor.
        /// </summary>
        public bool ShowMore
        {
            get => m_expandable.Expanded;
            set
            {
                if (m_expandable.Expanded != value)
                {
                    m_expandable.Expanded = value;
                    OnPropertyChanged(nameof(ShowMore));
                }
            }
        }

        public ColorMode OutputColorMode
        {
            get => m_colorMode;
            private set
            {
                if (m_colorMode != value)
                {
                    m_colorMode = value;
                    OnPropertyChanged(nameof(OutputColorMode));
                }
            }
        }

        public System.Windows.Media.Color OutputColor
        {
            get => m_outputColor;
            private set
            {
                if (m_outputColor != value)
                {
                    m_outputColor = value;
                    OnPropertyChanged(nameof(OutputColor));
                }
            }
        }

        /// <summary>
        /// The m_isDisposed flag makes repeated calls harmless, so event handlers are detached and
        /// the view and model are disposed only once.
        /// </summary>
        public void Dispose()
        {
            if (!m_isDisposed)
            {
                m_isDisposed = true;
                m_adapter?.StateChanged -= OnAdapter_StateChanged;

                m_expandable?.ExpandedChanged -= OnExpandable_ExpandedChanged;

                if (m_preview is not null)
                {
                    m_preview.PreviewStateChanged -= OnPreview_ActivatedChanged;
                    m_preview.PreviewSupportChanged -= OnPreview_SupportChanged;
                }

                if (m_tools is not null)
                {
                    m_tools.IsToolActiveChanged -= OnTool_ActiveChanged;
                }

                // Clearing the viewer context releases the context-aware settings control's link
                // to the experiment viewer.
                m_contextAwareSettings?.SetViewerContext(null);

                if (EditorView is IDisposable iDisposableEditorView )
                {
                    iDisposableEditorView.Dispose();
                }

                m_disposableModel?.Dispose();

                // Once the parent is cleared, the IsPreviewActive and ShowResult setters no longer
                // send requests.
                m_parent = null;
            }
        }

        internal void InternalSetIsPreviewActive(bool value)
        {
            if (m_isPreviewActive != value)
            {
                // The field is set before the preview helper is updated. If the helper then raises
                // PreviewStateChanged, OnPreview_ActivatedChanged sees a matching value, and the
                // IsPreviewActive setter makes no new request to the parent.
                m_isPreviewActive = value;
                if (m_preview is not null)
                {
                    m_preview.PreviewState
                        = value
                        ? PreviewStates.Active
                        : PreviewStates.Inactive;
                }

                OnPropertyChanged(nameof(IsPreviewActive));
            }
        }

        internal void InternalSetShowResult(bool value)
        {
            if (m_showResult != value)
            {
                m_showResult = value;
                OnPropertyChanged(nameof(ShowResult));
            }
        }

        /// <summary>
        /// Shows the output configuration dialog modally. Nothing changes unless Initialize
        /// succeeds and the user confirms with OK.
        /// </summary>
        private void ConfigOutput_Execute()
        {
            using (OutputConfigurationDialog dlg = new())
            {
                if (dlg.Initialize(settingsControl: null, m_adapter.Operation)
                    && dlg.ShowDialog(owner: null) == System.Windows.Forms.DialogResult.OK)
                {
                    Dictionary<string, OutputItemModel> outputItems = dlg.GetOutputItemDictionary();

                    // Only outputs whose Id appears in the dialog's dictionary are updated;
                    // outputs the dialog did not return keep their settings.
                    foreach (OutputIdentifier oi in m_adapter.Operation.OutputPorts.SelectMany(port => port.GetOutputs(false)))
                    {
                        if (outputItems.TryGetValue(oi.Id, out OutputItemModel? item))
                        {
                            OutputSettingsControl.UpdateOutput(oi, item);
                        }
                    }
                    // After the outputs are updated, both the operation's property listeners and
                    // the pipeline's output listeners are notified.
                    m_adapter.Operation.NotifyPropertiesChanged();
                    m_adapter.Pipeline.NotifyOperationOutputsChanged(m_adapter);
                }
            }
        }

        private void Remove_Execute()
        {
            Pipeline pipeline = m_adapter.Pipeline;
            // The usage event is logged before the delete command runs. The operation is
            // identified by its current index in the pipeline.
            ProductUsage.LogEvent("analysisPanel_operation_remove", m_adapter.Identifier, "analysis_ui");
            AnalysisCommands.DeleteOperator(m_experiment, pipeline.IndexOf(m_adapter));
        }

        private void Rename_Execute()
        {
            using RenameOperationDialog dlg = new(m_adapter);
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string newName = dlg.NewName;
                // Name and NameToolTip are cached copies, so after a confirmed rename they are
                // rebuilt from the adapter.
                m_adapter.Name = newName;

                UpdateOperationName();
            }
        }

        private void OnExpandable_ExpandedChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ShowMore));
        }

        private void OnAdapter_StateChanged(object? sender, EventArgs e)
        {
            // The refresh is not run inside the event handler: UpdateState is handed to
            // BrowserUI.RunAsync.
            BrowserUI.RunAsync(UpdateState);
        }

        private void OnPreview_SupportChanged(object? sender, EventArgs e)
        {
            // The comparison with true treats a missing preview helper as no preview support.
            HasPreview = m_preview?.IsPreviewSupported == true;
        }

        private void OnPreview_ActivatedChanged(object? sender, EventArgs e)
        {
            // This routes through the IsPreviewActive setter, so a state change from inside the
            // editor becomes a request to the parent rather than a direct field write.
            IsPreviewActive = m_preview is not null
                            && m_preview.PreviewState == PreviewStates.Active;
        }

        private void OnTool_ActiveChanged(object? sender, EventArgs e)
        {
            IsToolActive = m_tools is not null
                            && m_tools.IsToolActive;
        }

        private void UpdateState()
        {
            // Finished and Cancelled operations are locked: the view is disabled and remove,
            // output configuration and rename are blocked. Every other state re-enables them.
            switch (m_adapter.State)
            {
                case OperationState.Finished:
                case OperationState.Cancelled:
                    IsEnabled = false;
                    RemoveCmd.SetCanExecute(false);
                    ConfigOutputCmd.SetCanExecute(false);
                    RenameCmd.SetCanExecute(false);
                    break;
                default:
                    IsEnabled = true;
                    RemoveCmd.SetCanExecute(true);
                    ConfigOutputCmd.SetCanExecute(true);
                    RenameCmd.SetCanExecute(true);
                    break;
            }

            // An error takes priority over a warning, and at most one of Error and Warning is
            // non-null. With no last result, both are cleared.
            if (m_adapter.LastResult is { } result)
            {
                if (result.IsError)
                {
                    Warning = null;
                    Error = result.Message;
                }
                else if (result.HasWarning)
                {
                    Error = null;
                    Warning = result.Message;
                }
                else
                {
                    Warning = null;
                    Error = null;
                }
            }
            else
            {
                Warning = null;
                Error = null;
            }

            State = m_adapter.State;
            // Revert is offered only for cancelled operations, while results can be shown for
            // finished or cancelled ones.
            CanRevert = State == OperationState.Cancelled;
            CanShowResult = State == OperationState.Finished
                        || State == OperationState.Cancelled;

            UpdateObjectColor();
        }

        /// <summary>
        /// Only object-source operations get an output colour; for other operations OutputColor and
        /// OutputColorMode keep their previous values.
        /// </summary>
        private void UpdateObjectColor()
        {
            if (m_adapter.Operation is ObjectSourceOperation)
            {
                ColorSettings[] colorSettings = m_adapter.Operation.GetColorSettings()
                                                                .Where(setting => setting.ColorMode != ColorMode.RANDOM).ToArray();

                if (colorSettings.Length == 0)
                {
                    OutputColor = Colors.Transparent;
                    OutputColorMode = ColorMode.ORIGINAL;
                }
                else if (colorSettings.Select(setting => setting.ColorMode).Distinct().Count() > 1
                    || (colorSettings[0].ColorMode == ColorMode.CUSTOM
                        && colorSettings.Select(setting => setting.Color).Distinct().Count() > 1))
                {
                    OutputColor = Colors.Transparent;
                    OutputColorMode = ColorMode.MULTICLASS;
                }
                else
                {
                    OutputColor = ConvertColor(colorSettings[0].Color);
                    OutputColorMode = colorSettings[0].ColorMode;
                }
            }
        }

        /// <summary>
        /// Sets both Name and NameToolTip on every path, which is what the attribute promises to
        /// the constructor.
        /// </summary>
        [MemberNotNull(nameof(m_name), nameof(m_nameToolTip))]
        private void UpdateOperationName()
        {
            string name = m_adapter.Name;

            if (m_adapter.Operation is calnera.analysis.core.IDeprecatedOperation deprecated
                && deprecated.IsDeprecated)
            {
                name += " (deprecated)";
            }

            Name = name;

            string opName = m_adapter.OperationDescriptor.Name;
            // With descriptor name "Threshold", an adapter name of "Threshold 2" is its own
            // tooltip, while "My step" becomes "My step (Threshold)". A deprecated "Threshold
            // (deprecated)" still starts with "Threshold", so the tooltip equals the name.
            NameToolTip = name.StartsWith(opName) ? name : $"{name} ({opName})";
        }

        /// <summary>
        /// Copies alpha, red, green and blue unchanged from the System.Drawing colour into the WPF
        /// colour.
        /// </summary>
        private static System.Windows.Media.Color ConvertColor(Color c)
            => System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);

        /// <summary>
        /// Shared null object for operations without an expandable settings helper. Its Expanded
        /// value is stored per instance, so every operation that uses it shares that one value.
        /// </summary>
        private class NotExpandable : ExpandableSettingsControl
        {
            public static readonly NotExpandable Instance = new();

            public bool CanBeExpanded => false;

            public bool Expanded { get; set; }

            public bool HiddenParametersAreDefault => false;

            public event EventHandler? ExpandedChanged;
        }

        OperationAdapter IOperationViewPart.OperationAdapter => m_adapter;

        /// <summary>
        /// The voxel-output flag of the interface is the same as ShowResult, including forwarding
        /// the request to the parent.
        /// </summary>
        bool IOperationViewPart.ShowVoxelOutput
        {
            get => ShowResult;
            set => ShowResult = value;
        }

        /// <summary>
        /// The interface speaks of collapsing, so both directions invert IsExpanded.
        /// </summary>
        bool IOperationViewPart.IsCollapsed
        {
            get => !IsExpanded;
            set => IsExpanded = !value;
        }

        /// <summary>
        /// There is no Windows Forms settings control; the editor is the WPF EditorView.
        /// </summary>
        System.Windows.Forms.Control? IOperationViewPart.SettingsControl => null;

        System.Windows.Forms.Control? IOperationViewPart.ViewPartControl => null;

        void IOperationViewPart.DisposeSettingsControl()
        {
        }

        /// <summary>
        /// Goes through the public setter, so disabling becomes a request to the parent when the
        /// preview is currently active.
        /// </summary>
        void IOperationViewPart.DisablePreviewAndTools()
        {
            IsPreviewActive = false;
        }

        void IOperationViewPart.InitializeOperation()
        {
        }

        /// <summary>
        /// Forwards the experiment's viewer context only when the factory supplied a context-aware
        /// settings control.
        /// </summary>
        void IOperationViewPart.SetViewerContext(ViewerContext experimentViewerContext)
        {
            m_contextAwareSettings?.SetViewerContext(experimentViewerContext);
        }

        void IOperationViewPart.UpdateInputSelection()
        {
        }
    }
}
