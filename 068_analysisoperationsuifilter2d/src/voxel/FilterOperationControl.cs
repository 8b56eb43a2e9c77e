/*
 * Settings control for a filter operation that adds an optional image preview in the current
 * viewer. SetOperation stores the operation and subscribes to its property changes and to opacity
 * changes from the preview settings adapter. SetViewerContext tracks the viewer and turns the
 * preview off whenever the viewer type changes. Setting PreviewState to Active builds a
 * FilterPreview, fills its channels and state through UpdatePreview, then attaches the viewer
 * context, and operation changes rerun UpdatePreview through RunUI. Dispose removes these
 * subscriptions and detaches the preview.
 */
using analysis.operations.ui.filter2d.preview;
// using analysis.operations.ui.filter2d.voxel.preview; (no such namespace; nothing of it is used here)

using analysisoperations.filter2d;

using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.deprecated;
using calnera.browser;
using calnera.vision.ui.wpf.deprecated;

using System;
using System.ComponentModel;
using System.Linq;

namespace analysis.operations.ui.filter2d.voxel;

public class FilterOperationControl : BasicPropertyOperationControl<FilterOperation>, IPreviewSettingsControl, IPreviewViewModel, ContextAwareSettingsControl
{
    /// <summary>
    /// Set by SetOperation and cleared in Dispose; UpdatePreview does nothing while it is null.
    /// </summary>
    private FilterOperation m_filterOperation;
    /// <summary>
    /// Non-null exactly while the preview is active; the PreviewState getter is derived from this
    /// field alone.
    /// </summary>
    private FilterPreview m_filterPreview;
    /// <summary>
    /// Kept so its ViewerTypeChanged handler can be removed when the context is replaced or the
    /// control is disposed.
    /// </summary>
    private ViewerContext m_viewerContext;

    /// <summary>
    /// Holds the opacity value and is created with the control, so it already exists when
    /// SetOperation subscribes to it.
    /// </summary>
    private readonly PreviewSettingsAdapter m_previewSettingsAdapter = new PreviewSettingsAdapter();

    public event EventHandler PreviewStateChanged;
    public event EventHandler PreviewSupportChanged;

    public override void SetOperation(Experiment experiment, FilterOperation operation, GenericViewModelBase<FilterOperation> viewModel, IPropertyViewGenerator customViewGenerator = null)
    {
        base.SetOperation(experiment, operation, viewModel, customViewGenerator);

        m_filterOperation = operation;
        // Any property change on the operation refreshes the preview's channels and state.
        m_filterOperation.PropertyChanged += OnOperationPropertyChanged;
        m_previewSettingsAdapter.PropertyChanged += OnPreviewOpacityChanged;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (m_viewerContext != null)
            {
                m_viewerContext.ViewerTypeChanged -= OnViewerInitialized;
                m_viewerContext = null;
            }

            // Clears the preview's operation and viewer, the same teardown as switching to
            // Inactive, but raises no PreviewStateChanged.
            if (m_filterPreview != null)
            {
                m_filterPreview.FilterOperation = null;
                m_filterPreview.ViewerContext = null;
                m_filterPreview = null;
            }

            if (m_filterOperation != null)
            {
                m_filterOperation.PropertyChanged -= OnOperationPropertyChanged;
                m_filterOperation = null;
            }
            m_previewSettingsAdapter.PropertyChanged -= OnPreviewOpacityChanged;
        }
        base.Dispose(disposing);
    }
    #region IPreviewSettingsControl

    public bool IsPreviewSupported
    {
        get
        {
            // False when there is no viewer context or its viewer provides no layered pane.
            return m_viewerContext != null && calnera.BrowserUI.ViewerManager.getLayeredPane(m_viewerContext) != null;
        }
    }

    public PreviewStates PreviewState
    {
        get
        {
            if (m_filterPreview == null)
            {
                return PreviewStates.Inactive;
            }

            return PreviewStates.Active;
        }
        set
        {
            // Assigning the current state again returns early and raises no event.
            if (PreviewState == value)
            {
                return;
            }

            if (value == PreviewStates.Active)
            {
                // Opacity is read from the adapter now; later changes reach the preview through
                // OnPreviewOpacityChanged.
                m_filterPreview = new FilterPreview { FilterOperation = m_filterOperation, Opacity = m_previewSettingsAdapter.Opacity };

                // Runs before the viewer context is assigned, so the preview has its channels and
                // state before it is attached to a viewer.
                UpdatePreview();

                m_filterPreview.ViewerContext = m_viewerContext;
            }
            else
            {
                if (m_filterPreview != null)
                {
                    m_filterPreview.FilterOperation = null;
                    m_filterPreview.ViewerContext = null;
                }
                m_filterPreview = null;
            }

            PreviewStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    IPreviewSettingsAdapter IPreviewSettingsControl.GetPreviewSettingsAdapter()
    {
        return m_previewSettingsAdapter;
    }

    #endregion

    #region ContextAwareSettingsControl

    /// <summary>
    /// The old context's handler is removed before the swap, so a previous viewer's events no
    /// longer reach this control.
    /// </summary>
    public void SetViewerContext(ViewerContext viewerContext)
    {
        if (m_viewerContext != null)
        {
            m_viewerContext.ViewerTypeChanged -= OnViewerInitialized;
        }
        m_viewerContext = viewerContext;
        if (m_viewerContext != null)
        {
            m_viewerContext.ViewerTypeChanged += OnViewerInitialized;
        }
        // Called directly so a new or null context also turns the preview off and announces a
        // support change.
        OnViewerInitialized(m_viewerContext, EventArgs.Empty);
    }

    #endregion

    private void OnOperationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        calnera.BrowserUI.RunUI(() =>
        {
            UpdatePreview();
        });
    }

    private void UpdatePreview()
    {
        // Returns without changes when there is no active preview, operation, view model or input
        // extent.
        if (m_filterPreview == null || m_filterOperation == null || m_viewModel == null || m_filterOperation.InputPorts[0].Extent == null)
        {
            return;
        }

        if (m_viewModel.Experiment.VoxelOutputOperation == null)
        {
            return;
        }

        // selected preview channels
        ChannelIdentifier[] previewChannels;
        // With no channel selection, every channel of the input extent is previewed, or none if
        // the extent lists none; otherwise the selected channels are resolved against the primary
        // input port and null results are dropped.
        if (m_filterOperation.Channels == null)
        {
            previewChannels = m_filterOperation.InputPorts[0].Extent.Channels ?? System.Array.Empty<ChannelIdentifier>();
        }
        else
        {
            previewChannels = StorageFactory.GetChannelIdentifiers(m_filterOperation.GetPrimaryInputPort(), m_filterOperation.Channels).Where(ch => ch != null).ToArray();
        }

        // Target indices are 0 to n-1 in source order, so three channels map to {0, 1, 2}.
        ChannelIdentifier[] sourceChannels = previewChannels;
        Storage outputStorage = m_filterOperation.InputPorts[0].Storage;

        // update image preview
        m_filterPreview.Channels = new FilterPreviewChannels()
        {
            SourceChannels = sourceChannels,
            TargetChannelIndices = Enumerable.Range(0, sourceChannels.Length).ToArray()
        };

        // update image preview state
        if (m_filterOperation.InputPorts[0].IsConnectedToSelection())
        {
            // Accurate when the input is connected to the selection; otherwise notExecuted if the
            // input port has no storage, else notSelected.
            m_filterPreview.PreviewState = preview.PreviewState.accurate;
        }
        else if (outputStorage == null)
        {
            m_filterPreview.PreviewState = preview.PreviewState.notExecuted;
        }
        else
        {
            m_filterPreview.PreviewState = preview.PreviewState.notSelected;
        }
    }

    private void OnViewerInitialized(object sender, EventArgs e)
    {
        // hide preview when ViewerContext changes or the viewer is initialized
        PreviewState = PreviewStates.Inactive;

        // Support depends on the viewer context and its layered pane, so listeners are told to
        // query IsPreviewSupported again.
        PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnPreviewOpacityChanged(object sender, EventArgs e)
    {
        // With no active preview the change is not applied here; a new preview reads the adapter's
        // opacity when it is created.
        if (m_filterPreview != null)
        {
            m_filterPreview.Opacity = m_previewSettingsAdapter.Opacity;
        }
    }
}
