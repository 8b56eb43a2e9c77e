/*
 * Edits the input region of interest of a selection operation and keeps it in step with both the
 * operation and an image viewer. Changes flow three ways. The operation's PropertyChanged rebuilds
 * every bindable property in UpdateViewModel. User edits to the Selected* properties are parsed
 * and written back by the matching UpdateOperation* method. Viewer events (view port, plane,
 * frame, scope) recompute the operation's SelectionOperationSettings according to its
 * SelectionHint. A shared counter, m_suspendUpdateOperationSettings, keeps these paths from
 * feeding each other in a loop. SetViewerContext must supply a context before any viewer-driven
 * update happens, and Dispose detaches from the operation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.impl;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.browser.labelprovider;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
using calnera.ImageAbstraction;
using TeltaTec.Resources;
using Vision.Wpf.Controls;
using Range = calnera.browser.filter.Range;

namespace calnera.analysisui.settings
{
    /// <summary>
    /// Exposes option lists and selected values as strings for binding; text that fails to parse
    /// gets an error through SetError and leaves the operation unchanged.
    /// </summary>
    internal class InputRoiViewModel : DataErrorInfoModel, ExpandableSettingsControl, ContextAwareSettingsControl, IDisposableViewModel
    {
        /// <summary>
        /// Read in UpdateViewModel and written by every UpdateOperation* method and viewer-driven
        /// handler.
        /// </summary>
        readonly SelectionOperation m_operation;
        readonly Experiment m_experiment;
        readonly ImageSource m_errorIcon;

        /// <summary>
        /// While this is above zero, every UpdateOperation* method and viewer-driven handler
        /// returns at once. It is a counter rather than a flag so nested sections stay suspended
        /// until the outermost one decrements, such as OnOperation_PropertyChanged wrapping
        /// UpdateViewModel, which increments again.
        /// </summary>
        int m_suspendUpdateOperationSettings = 0;

        bool m_expanded;
        ViewerContext? m_viewerContext = null;

        bool m_isCustomRoi;

        IReadOnlyList<DropdownOption> m_boundsOptions = [];
        IReadOnlyList<DropdownOption> m_planesOptions = [];
        IReadOnlyList<DropdownOption> m_timePointsOptions = [];
        IReadOnlyList<ScopeDescriptor> m_imageSetOptions = [];
        IReadOnlyList<string> m_scalingOptions = [];

        /// <summary>
        /// Starts at 3, which maps to SelectionHint.CurrentImageSet in m_hints, until
        /// UpdateViewModel reads the operation's hint.
        /// </summary>
        int m_selectedRoiIndex = 3;

        ScopeDescriptor? m_selectedImageset;
        string? m_selectedPlanes;
        string? m_selectedBounds;
        string? m_selectedTimePoints;
        string? m_selectedScaling;
        bool m_scalingIncludeZ;
        bool m_cropToBounds;
        bool m_scalingIncludeZEnabled;

        /// <summary>
        /// Channels holds every selectable entry; SelectedChannels holds the checked ones, taken
        /// from the same instances in UpdateViewModel.
        /// </summary>
        List<Channel> m_channels = [];
        List<Channel> m_selectedChannels = [];

        public InputRoiViewModel(Experiment experiment, SelectionOperation selectionOperation)
        {
            m_operation = selectionOperation;
            m_experiment = experiment;
            // Used as the brush for placeholder entries of channels the operation names but the
            // image lacks; the as-cast leaves it null if the resource is not an ImageSource.
            m_errorIcon = Application.Current.FindResource(ThemeIcons.Error) as ImageSource;

            // Any property change of the operation rebuilds the whole view model; Dispose removes
            // this handler.
            m_operation.PropertyChanged += OnOperation_PropertyChanged;
        }

        public event EventHandler? ExpandedChanged;

        public void SetViewerContext(ViewerContext? viewerContext)
        {
            // Handlers are removed from the old context first so switching contexts never leaves
            // the old viewer driving this view model or doubles the subscriptions.
            if (m_viewerContext != null)
            {
                m_viewerContext.ViewPortChanged -= OnViewPortChanged;
                m_viewerContext.PlaneChanged -= OnTimePointPlaneChanged;
                m_viewerContext.FrameChanged -= OnTimePointPlaneChanged;
                m_viewerContext.ScopeChanged -= OnImageSetChanged;
            }

            m_viewerContext = viewerContext;

            // The refresh and the scope sync run only when the new context already has a stack
            // view model; a null context skips straight past subscription.
            if (m_viewerContext?.getStackViewModel() != null)
            {
                UpdateViewModel();
                // Replays the current scope as if the viewer had raised ScopeChanged, going
                // through BrowserUI.RunUI like a real event, so the operation's ImageSetId and
                // bounds follow the window now attached.
                OnImageSetChanged(null, new ScopeEventArgs(m_viewerContext.getStackViewModel().getScope()));
            }

            if (m_viewerContext != null)
            {
                m_viewerContext.ViewPortChanged += OnViewPortChanged;
                m_viewerContext.PlaneChanged += OnTimePointPlaneChanged;
                m_viewerContext.FrameChanged += OnTimePointPlaneChanged;
                m_viewerContext.ScopeChanged += OnImageSetChanged;
            }
        }

        public bool CanBeExpanded => true;

        public bool Expanded
        {
            get => m_expanded;
            set
            {
                // ExpandedChanged fires before PropertyChanged, and only on an actual change.
                if (m_expanded != value)
                {
                    m_expanded = value;
                    ExpandedChanged?.Invoke(this, EventArgs.Empty);
                    OnPropertyChanged();
                }
            }
        }

        public bool IsCustomRoi
        {
            get => m_isCustomRoi;
            private set
            {
                if (value != m_isCustomRoi)
                {
                    m_isCustomRoi = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Index i in this list maps to m_hints[i], so the two arrays must be edited together.
        /// </summary>
        public IReadOnlyList<string> RoiOptions { get; } = [
            "Current view (2D)",
            "Current Plane",
            "Current time point",
            "Current image set",
            "Custom"
        ];

        public int SelectedRoiIndex
        {
            get => m_selectedRoiIndex;
            set
            {
                // A new index rewrites the operation's SelectionHint and bounds in
                // OnRoiIndexChanged before bindings are notified; while suspended, only the index
                // changes.
                if (m_selectedRoiIndex != value)
                {
                    m_selectedRoiIndex = value;
                    OnRoiIndexChanged();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The #Bounds to apply.
        /// </summary>
        public IReadOnlyList<DropdownOption> BoundsOptions
        {
            get => m_boundsOptions;
            private set
            {
                // The list is replaced only when its items differ, so rebuilding identical options
                // on each viewer event raises no change notification.
                if (!m_boundsOptions.SequenceEqual(value))
                {
                    m_boundsOptions = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds a rectangle in RectangleConverter invariant text form; each change is parsed and
        /// written to the operation's Bounds2D.
        /// </summary>
        public string? SelectedBounds
        {
            get => m_selectedBounds;
            set
            {
                if (m_selectedBounds != value)
                {
                    m_selectedBounds = value;
                    UpdateOperationBoundsSettings();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The #Planes to apply.
        /// </summary>
        public IReadOnlyList<DropdownOption> PlanesOptions
        {
            get => m_planesOptions;
            private set
            {
                if (!m_planesOptions.SequenceEqual(value))
                {
                    m_planesOptions = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// One-based range text such as "1-5", as produced by GetCurrentRange or picked from
        /// PlanesOptions.
        /// </summary>
        public string? SelectedPlanes
        {
            get => m_selectedPlanes;
            set
            {
                if (m_selectedPlanes != value)
                {
                    m_selectedPlanes = value;
                    UpdateOperationPlaneSettings();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The #Time points to apply.
        /// </summary>
        public IReadOnlyList<DropdownOption> TimePointsOptions
        {
            get => m_timePointsOptions;
            private set
            {
                if (!m_timePointsOptions.SequenceEqual(value))
                {
                    m_timePointsOptions = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same one-based range text as SelectedPlanes, written to the operation's Frames.
        /// </summary>
        public string? SelectedTimepoints
        {
            get => m_selectedTimePoints;
            set
            {
                if (m_selectedTimePoints != value)
                {
                    m_selectedTimePoints = value;
                    UpdateOperationTimePointSettings();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The #Image sets to apply.
        /// </summary>
        public IReadOnlyList<ScopeDescriptor> ImageSetOptions
        {
            get => m_imageSetOptions;
            private set
            {
                // Compared in order with ScopeDescriptor equality, so a reordered list counts as a
                // change.
                if (!ScopeDescriptionsEqual(m_imageSetOptions, value, true))
                {
                    m_imageSetOptions = value;
                    OnPropertyChanged();
                }
            }
        }

        public ScopeDescriptor? SelectedImageSet
        {
            get => m_selectedImageset;
            set
            {
                // Picking another image set switches the viewer to it rather than writing the
                // operation directly; the operation's ImageSetId is set by OnImageSetChanged,
                // which handles the viewer's ScopeChanged.
                if (m_selectedImageset != value)
                {
                    m_selectedImageset = value;
                    SwitchToSelectedImageSet();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The #Channels to apply.
        /// </summary>
        public List<Channel> Channels
        {
            get => m_channels;
            private set
            {
                // Compared in order by Id and Name, so a changed label alone also replaces the
                // list.
                if (!ChannelsEqual(m_channels, value, true))
                {
                    m_channels = value;
                    OnPropertyChanged();
                }
            }
        }

        public List<Channel> SelectedChannels
        {
            get => m_selectedChannels;
            set
            {
                // Compared without regard to order, so the same channels checked in a different
                // order are not written to the operation again.
                if (!ChannelsEqual(m_selectedChannels, value, false))
                {
                    m_selectedChannels = value;
                    UpdateOperationChannelSettings();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The #Scaling to apply.
        /// </summary>
        public IReadOnlyList<string> ScalingOptions
        {
            get => m_scalingOptions;
            private set
            {
                if (!m_scalingOptions.SequenceEqual(value))
                {
                    m_scalingOptions = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Text such as "50 %"; the number divided by 100 becomes the operation's Scaling.
        /// </summary>
        public string? SelectedScaling
        {
            get => m_selectedScaling;
            set
            {
                if (m_selectedScaling != value)
                {
                    m_selectedScaling = value;
                    UpdateOperationScalingSettings();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The #ScalingIncludeZ to apply.
        /// </summary>
        public bool ScalingIncludeZ
        {
            get => m_scalingIncludeZ;
            set
            {
                if (m_scalingIncludeZ != value)
                {
                    m_scalingIncludeZ = value;
                    UpdateOperationScalingIncludeZSettings();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Computed in UpdateViewModel from the operation's settings only.
        /// </summary>
        public bool ScalingIncludeZEnabled
        {
            get => m_scalingIncludeZEnabled;
            private set
            {
                if (m_scalingIncludeZEnabled != value)
                {
                    m_scalingIncludeZEnabled = value;
                    OnPropertyChanged();
                }
            }
        }


        bool m_cropDataEnabled;

        /// <summary>
        /// The #Crop data to use.
        /// </summary>
        public bool CropDataEnabled
        {
            get => m_cropDataEnabled;
            private set
            {
                // Although only this class sets it, a change also writes the current CropData to
                // the operation unless updates are suspended.
                if (m_cropDataEnabled != value)
                {
                    m_cropDataEnabled = value;
                    UpdateOperationCropDataSettings();
                    OnPropertyChanged();
                }
            }
        }

        public bool CropData
        {
            get => m_cropToBounds;
            set
            {
                if (m_cropToBounds != value)
                {
                    // A user toggle writes CropToBounds on the operation through
                    // UpdateOperationCropDataSettings.
                    m_cropToBounds = value;
                    UpdateOperationCropDataSettings();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Parallel to RoiOptions: position i is the hint shown as RoiOptions[i].
        /// </summary>
        private static readonly SelectionHint[] m_hints = { SelectionHint.CurrentView, SelectionHint.CurrentPlane, SelectionHint.CurrentTimePoint, SelectionHint.CurrentImageSet, SelectionHint.Custom };

        /// <summary>
        /// Rebuilds every bindable property from the operation and the viewer, returning early
        /// without a context. Order matters: SelectedImageSet is set before Channels because
        /// GetChannels reads it. The ROI index, ranges, bounds and scaling come from the
        /// operation's settings, while the option lists come from the viewer.
        /// </summary>
        void UpdateViewModel()
        {
            if (m_viewerContext == null || m_operation == null || m_experiment == null)
            {
                return;
            }

            // Suspended so each setter below only updates the view; otherwise the setters would
            // write the same values back into the operation and re-enter through its
            // PropertyChanged.
            m_suspendUpdateOperationSettings++;
            ClearAllErrors();

            SelectionOperationSettings settings = m_operation.Settings;
            Rectangle selectionBounds = m_operation.Bounds2D;

            // Update #Image Sets
            var scopeDescriptions = ScopeLabelProvider.GetAllScopeDescriptors(m_experiment.SourceDocument, true);
            ImageSetOptions = scopeDescriptions;
            // Null when the operation's ImageSetId matches no descriptor.
            SelectedImageSet = scopeDescriptions.FirstOrDefault(i => i.ScopeId == m_operation.ImageSetId);

            // Update ROI
            int roiIndex = Array.IndexOf(m_hints, settings.SelectionHint);
            // A hint missing from m_hints shows as index 0, Current view (2D).
            SelectedRoiIndex = roiIndex == -1 ? 0 : roiIndex;

            if (settings.SelectionHint == SelectionHint.Custom)
            {
                // Only expands; a non-custom hint leaves Expanded as the user set it.
                Expanded = true;
            }

            IsCustomRoi = settings.SelectionHint == SelectionHint.Custom;

            // Update #Channels
            Channels = GetChannels();
            // Selected items are taken from Channels so they are the same instances the list
            // shows; ids the image lacks appear as placeholder entries made by GetChannels.
            SelectedChannels = Channels.Where(c => m_operation.Channels.Any(sc => sc == c.Id)).ToList();

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();
            if (stackViewModel != null)
            {
                // Update #Time points
                TimePointsOptions = GetRangeOptions((int)stackViewModel.getTickMin(), (int)stackViewModel.getTickMax(), (int)stackViewModel.getTick());
                // Zero-based bounds become one-based text: T1 0 and T2 4 give "1-5".
                SelectedTimepoints = GetCurrentRange(settings.Bounds.T1, settings.Bounds.T2);

                // Update #Planes
                PlanesOptions = GetRangeOptions((int)stackViewModel.getPlaneMin(), (int)stackViewModel.getPlaneMax(), (int)stackViewModel.getPlane());
                SelectedPlanes = GetCurrentRange(settings.Bounds.Z1, settings.Bounds.Z2);

                //Update #Boundery
                BoundsOptions = GetBoundsOptions(stackViewModel);

                RectangleConverter converter = new RectangleConverter();
                // Uses the operation's Bounds2D read before the refresh started.
                SelectedBounds = converter.ConvertToInvariantString(selectionBounds)!;
            }

            //Update #Scaling
            ScalingOptions = GetScalingOptions();
            // Scaling 0.5 gives "50 %"; G5 and the current culture format the number, matching
            // what UpdateOperationScalingSettings parses.
            SelectedScaling = $"{m_operation.Scaling * 100:G5} %";

            // Include-Z is offered only when downscaling a selection with more than one plane:
            // Scaling 0.5 with Z1 0 and Z2 3 enables it, while Scaling 1 or Z1 equal to Z2
            // disables it.
            ScalingIncludeZEnabled = settings.Scaling < 1 && settings.Bounds.Z2 > settings.Bounds.Z1;
            ScalingIncludeZ = settings.ScalingIncludeZ;

            // Update crop input data
            CropDataEnabled = settings.SelectionHint != SelectionHint.CurrentImageSet && settings.Scaling >= 1;
            CropData = settings.CropInputData;
            m_suspendUpdateOperationSettings--;
        }

        /// <summary>
        /// Only the four text-parsed properties carry errors; channel and image set choices are
        /// never marked invalid.
        /// </summary>
        void ClearAllErrors()
        {
            ClearErrors(nameof(SelectedBounds));
            ClearErrors(nameof(SelectedPlanes));
            ClearErrors(nameof(SelectedTimepoints));
            ClearErrors(nameof(SelectedScaling));
        }

        void UpdateOperationCropDataSettings()
        {
            // Each UpdateOperation* method follows this pattern: skip while suspended, then
            // bracket the write with the counter so setters and handlers reached while the
            // operation reacts to it return early.
            if (m_suspendUpdateOperationSettings > 0)
                return;

            m_suspendUpdateOperationSettings++;
            m_operation.CropToBounds = CropData;
            m_suspendUpdateOperationSettings--;
        }

        void UpdateOperationBoundsSettings()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            // Whether the converter throws or returns something other than a Rectangle, the result
            // is the same "Invalid bounds" error. The operation keeps its previous Bounds2D and
            // the text stays as typed; a null SelectedBounds is parsed as an empty string.
            try
            {
                RectangleConverter converter = new RectangleConverter();
                var bounds = converter.ConvertFromInvariantString(SelectedBounds ?? string.Empty) as Rectangle?;
                if (bounds != null)
                {
                    m_suspendUpdateOperationSettings++;
                    m_operation.Bounds2D = bounds.Value;
                    m_suspendUpdateOperationSettings--;
                    // The error is cleared only after a successful write.
                    ClearErrors(nameof(SelectedBounds));
                }
                else
                {
                    SetError(nameof(SelectedBounds), "Invalid bounds");
                }
            }
            catch (Exception)
            {
                SetError(nameof(SelectedBounds), "Invalid bounds");
            }
        }

        void UpdateOperationPlaneSettings()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            // Unlike the bounds path, the whole parse runs inside the suspended section.
            m_suspendUpdateOperationSettings++;

            var planeRange = new Range();
            // On failure the operation keeps its previous Planes and only the error is set.
            if (RangeConverter.TryParse(planeRange, SelectedPlanes, false))
            {
                m_operation.Planes = (planeRange.First, planeRange.Last);
                ClearErrors(nameof(SelectedPlanes));
            }
            else
            {
                SetError(nameof(SelectedPlanes), "Invalid plane range");
            }

            m_suspendUpdateOperationSettings--;
        }

        void UpdateOperationTimePointSettings()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            m_suspendUpdateOperationSettings++;

            var frameRange = new Range();
            // Same pattern as planes: a failed parse leaves the operation's Frames unchanged.
            if (RangeConverter.TryParse(frameRange, SelectedTimepoints, false))
            {
                m_operation.Frames = (frameRange.First, frameRange.Last);
                ClearErrors(nameof(SelectedTimepoints));
            }
            else
            {
                SetError(nameof(SelectedTimepoints), "Invalid time point range");
            }

            m_suspendUpdateOperationSettings--;
        }

        void UpdateOperationChannelSettings()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            m_suspendUpdateOperationSettings++;
            // Only ids are written, in SelectedChannels order; placeholder entries for missing
            // channels are written back like any other.
            m_operation.Channels = SelectedChannels.Select(el => el.Id).ToArray();
            m_suspendUpdateOperationSettings--;
        }

        void UpdateOperationScalingSettings()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            m_suspendUpdateOperationSettings++;

            // The culture's percent symbol is stripped and the rest is parsed in the current
            // culture: "50 %" becomes "50 ", whose trailing space the default number style
            // accepts, giving 50 and a Scaling of 0.5. Null or non-numeric text sets the error and
            // leaves Scaling unchanged.
            if (double.TryParse(SelectedScaling?.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, ""), out double scaling))
            {
                m_operation.Scaling = scaling / 100.0;
                ClearErrors(nameof(SelectedScaling));
            }
            else
            {
                SetError(nameof(SelectedScaling), "Invalid scaling");
            }

            m_suspendUpdateOperationSettings--;
        }

        void UpdateOperationScalingIncludeZSettings()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            m_suspendUpdateOperationSettings++;
            m_operation.ScalingIncludeZ = ScalingIncludeZ;
            m_suspendUpdateOperationSettings--;
        }

        /// <summary>
        /// Reacts to view port moves. Only the CurrentView hint ties bounds to the view, so other
        /// hints leave the settings alone. The dropdown options are still rebuilt in every case
        /// because the "View" bounds option and the current plane and time point follow the viewer.
        /// </summary>
        void UpdateBoundsFromViewPort()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            // Settings are frozen once the operation's adapter reports Running or Finished; the
            // same check guards every viewer-driven update.
            if (m_operation == null || m_viewerContext == null ||
                m_operation.Adapter.State == OperationState.Running ||
                m_operation.Adapter.State == OperationState.Finished)
            {
                return;
            }

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();

            // Without a document or a scope in the viewer there is nothing to select from.
            if (stackViewModel?.getDocument() == null || stackViewModel.getScope() == null)
            {
                return;
            }

            m_suspendUpdateOperationSettings++;
            var settings = m_operation.Settings;
            if (settings.SelectionHint == SelectionHint.CurrentView)
            {
                UpdateSelectionFromViewport(stackViewModel, ref settings);
                m_operation.Settings = settings;
            }
            m_suspendUpdateOperationSettings--;

            UpdateDropDownOptions();
        }

        /// <summary>
        /// Reacts to plane or frame changes. The three hints that follow the viewer recompute
        /// bounds for the new position. CurrentImageSet and Custom pass through the switch
        /// unchanged, but their settings are still written back.
        /// </summary>
        void UpdateTimePointPlaneSettings()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            if (m_operation == null || m_viewerContext == null ||
                m_operation.Adapter.State == OperationState.Running ||
                m_operation.Adapter.State == OperationState.Finished)
            {
                return;
            }

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();

            if (stackViewModel?.getDocument() == null || stackViewModel.getScope() == null)
            {
                return;
            }

            // The recomputation runs outside the suspended section; only the write to the
            // operation is bracketed.
            var settings = m_operation.Settings;

            switch (settings.SelectionHint)
            {
                case SelectionHint.CurrentView:
                    UpdateSelectionFromViewport(stackViewModel, ref settings);
                    break;

                case SelectionHint.CurrentPlane:
                    UpdateSelectionFromPlane(stackViewModel, ref settings);
                    break;

                case SelectionHint.CurrentTimePoint:
                    UpdateSelectionFromFrame(stackViewModel, ref settings);
                    break;
            }

            m_suspendUpdateOperationSettings++;
            m_operation.Settings = settings;
            m_suspendUpdateOperationSettings--;

            UpdateDropDownOptions();
        }

        /// <summary>
        /// Applies a user-picked image set to the viewer. It does nothing while suspended, which
        /// stops UpdateViewModel's assignment of SelectedImageSet from switching the viewer.
        /// </summary>
        void SwitchToSelectedImageSet()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            ScopeDescriptor? imageSet = SelectedImageSet;
            if (imageSet == null)
                return;

            // A scope id the container does not resolve to an image is ignored.
            IImage5D image = m_experiment.SourceDocument.ImageContainer.GetImage(imageSet.ScopeId);
            if (image == null)
                return;

            if (m_viewerContext != null)
            {
                StackViewModelCommands.SetScope(m_viewerContext, image);
            }
        }

        /// <summary>
        /// Rebinds the operation to the scope the window now shows. The event's Image only has to
        /// be non-null; the id and bounds come from the stack view model's scope.
        /// </summary>
        void OnImageSetChanged(ScopeEventArgs e)
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            if (e.Image == null)
                return;

            if (m_operation == null || m_viewerContext == null ||
                m_operation.Adapter.State == OperationState.Running ||
                m_operation.Adapter.State == OperationState.Finished)
            {
                return;
            }

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();

            var windowScope = stackViewModel.getScope();
            if (windowScope == null)
                return;

            var settings = m_operation.Settings;
            settings.ImageSetId = windowScope.Id;
            // Every hint but Custom resets the settings from the new scope through
            // UpdateFromScope, and the first three then narrow the bounds to the current view,
            // plane or frame. Custom calls SwitchToScope instead and takes nothing from the view.
            switch (settings.SelectionHint)
            {
                case SelectionHint.CurrentView:
                    settings.UpdateFromScope(windowScope);
                    UpdateSelectionFromViewport(stackViewModel, ref settings);
                    break;

                case SelectionHint.CurrentPlane:
                    settings.UpdateFromScope(windowScope);
                    UpdateSelectionFromPlane(stackViewModel, ref settings);
                    break;

                case SelectionHint.CurrentTimePoint:
                    settings.UpdateFromScope(windowScope);
                    UpdateSelectionFromFrame(stackViewModel, ref settings);
                    break;

                case SelectionHint.CurrentImageSet:
                    settings.UpdateFromScope(windowScope);
                    break;

                case SelectionHint.Custom:
                    settings.SwitchToScope(windowScope);
                    break;
            }

            m_suspendUpdateOperationSettings++;
            m_operation.Settings = settings;
            m_suspendUpdateOperationSettings--;
        }

        /// <summary>
        /// Rebuilds on any property of the operation without looking at e.PropertyName; the extra
        /// increment keeps the counter raised for the whole rebuild.
        /// </summary>
        void OnOperation_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            m_suspendUpdateOperationSettings++;
            UpdateViewModel();
            m_suspendUpdateOperationSettings--;
        }

        void OnViewPortChanged(object? sender, ViewPortChangedEventArgs e)
        {
            // Each viewer event hands its work to BrowserUI.RunUI rather than touching the view
            // model inside the event raiser.
            BrowserUI.RunUI(UpdateBoundsFromViewPort);
        }

        void OnTimePointPlaneChanged(object? sender, FramePlaneEventArgs e)
        {
            BrowserUI.RunUI(UpdateTimePointPlaneSettings);
        }

        void OnImageSetChanged(object? sender, ScopeEventArgs e)
        {
            // Forwards to the single-argument overload, which holds the actual handling.
            BrowserUI.RunUI(OnImageSetChanged, e);
        }

        /// <summary>
        /// Turns a new ROI choice into a SelectionHint and bounds on the operation. An index of -1,
        /// as a selector reports when nothing is picked, maps to Custom. Custom has no case below,
        /// so its existing bounds are kept. IsCustomRoi and Expanded are not set here; they follow
        /// from UpdateViewModel once the operation raises PropertyChanged.
        /// </summary>
        void OnRoiIndexChanged()
        {
            if (m_suspendUpdateOperationSettings > 0)
                return;

            if (m_operation == null || m_viewerContext == null ||
                m_operation.Adapter.State == OperationState.Running ||
                m_operation.Adapter.State == OperationState.Finished)
            {
                return;
            }

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();

            // With no scope nothing is written, not even the hint.
            var windowScope = stackViewModel.getScope();
            if (windowScope == null)
                return;

            var settings = m_operation.Settings;
            settings.SelectionHint = SelectedRoiIndex == -1 ? SelectionHint.Custom : m_hints[SelectedRoiIndex];

            switch (settings.SelectionHint)
            {
                case SelectionHint.CurrentView:
                    settings.UpdateFromScope(windowScope);
                    UpdateSelectionFromViewport(stackViewModel, ref settings);
                    break;

                case SelectionHint.CurrentPlane:
                    settings.UpdateFromScope(windowScope);
                    UpdateSelectionFromPlane(stackViewModel, ref settings);
                    break;

                case SelectionHint.CurrentTimePoint:
                    settings.UpdateFromScope(windowScope);
                    UpdateSelectionFromFrame(stackViewModel, ref settings);
                    break;

                case SelectionHint.CurrentImageSet:
                    settings.UpdateFromScope(windowScope);
                    break;
            }

            m_suspendUpdateOperationSettings++;
            m_operation.Settings = settings;
            m_suspendUpdateOperationSettings--;
        }

        /// <summary>
        /// Builds the two bounds choices. "All" is the scope's full 2D bounds, or an empty
        /// rectangle when there is no scope. "View" is the viewer's bounds scaled by the inverse
        /// zoom factors through RectUtil.Zoom. Value holds the bare rectangle text that
        /// SelectedBounds parses; Text adds the label.
        /// </summary>
        List<DropdownOption> GetBoundsOptions(StackViewModel svm)
        {
            RectangleConverter converter = new RectangleConverter();

            Rectangle allBounds = new();
            if (svm.getScope() != null)
            {
                allBounds = svm.getScope()!.Bounds.Bounds2D;
            }
            Rectangle currentView = svm.getViewBounds();
            RectUtil.Zoom(ref currentView, 1 / svm.ZoomFactorX, 1 / svm.ZoomFactorY);
            return new()
            {
                    new DropdownOption
                    {
                        Text = $"All: {converter.ConvertToInvariantString(allBounds)}",
                        Value = converter.ConvertToInvariantString(allBounds)
                    },

                    new DropdownOption
                    {
                        Text = $"View: {converter.ConvertToInvariantString(currentView)}",
                        Value = converter.ConvertToInvariantString(currentView)
                    }
            };
        }

        /// <summary>
        /// Offers the current index and the full range as one-based text: min 0, max 9 and current
        /// 3 give Value "4" with Text "Current: 4", and Value "1-10" with Text "All: 1-10".
        /// </summary>
        List<DropdownOption> GetRangeOptions(int min, int max, int current)
        {
            return new()
            {
                new DropdownOption
                {
                    Value = $"{current + 1}",
                    Text = $"Current: {current + 1}"
                },

                new DropdownOption
                {
                    Value = $"{min + 1}-{max + 1}",
                    Text = $"All: {min + 1}-{max + 1}"
                }
            };
        }

        string GetCurrentRange(int min, int max)
        {
            // Converts zero-based inclusive bounds to one-based text; min 2 and max 2 give "3-3".
            return $"{min + 1}-{max + 1}";
        }

        /// <summary>
        /// Lists 100 % and then halves the scale while the smaller side of the operation's
        /// Bounds2D, halved alongside, stays above 64. For a 300 by 200 selection: 200 adds "50 %"
        /// and becomes 100, then 100 adds "25 %" and becomes 50, and the loop stops, giving 100, 50
        /// and 25 %. A selection with a side of 64 or less offers only "100 %".
        /// </summary>
        IReadOnlyList<string> GetScalingOptions()
        {
            double currentScale = 100;
            List<string> options = new()
            {
                $"{currentScale:G5} %"
            };
            Rectangle selection = m_operation.Bounds2D;
            int selectionSize = Math.Min(selection.Width, selection.Height);
            currentScale /= 2;
            while (selectionSize > 64)
            {
                options.Add($"{currentScale:G5} %");
                currentScale /= 2;
                selectionSize /= 2;
            }

            return options;
        }

        /// <summary>
        /// Refreshes the three viewer-dependent lists after a viewer change. Each selection is read
        /// before its list is replaced and reassigned afterwards, so a selection changed while the
        /// lists were swapped is put back. Reassigning an unchanged value does nothing because each
        /// setter compares first. Without a stack view model nothing changes.
        /// </summary>
        void UpdateDropDownOptions()
        {
            StackViewModel stackViewModel = m_viewerContext?.getStackViewModel();
            if (stackViewModel != null)
            {
                string? selectedTimepoints = SelectedTimepoints;
                TimePointsOptions = GetRangeOptions((int)stackViewModel.getTickMin(), (int)stackViewModel.getTickMax(), (int)stackViewModel.getTick());

                string? selectedPlanes = SelectedPlanes;
                PlanesOptions = GetRangeOptions((int)stackViewModel.getPlaneMin(), (int)stackViewModel.getPlaneMax(), (int)stackViewModel.getPlane());

                string? selectedBounds = SelectedBounds;
                BoundsOptions = GetBoundsOptions(stackViewModel);

                SelectedTimepoints = selectedTimepoints;
                SelectedPlanes = selectedPlanes;
                SelectedBounds = selectedBounds;
            }
        }

        /// <summary>
        /// Lists one entry per channel of the selected image set, labelled by ChannelLabelProvider
        /// and coloured from its gradient. It then adds a placeholder for each id in the
        /// operation's Channels that the image lacks. With no selected set or no resolvable image
        /// the list is empty, placeholders included.
        /// </summary>
        List<Channel> GetChannels()
        {
            var windowScope = SelectedImageSet;
            if (windowScope == null)
                return [];

            IImage5D image = m_experiment.SourceDocument.ImageContainer.GetImage(windowScope.ScopeId);
            if (image == null)
                return [];

            List<Channel> imageChannels = Enumerable.Range(0, image.Bounds.SizeC).Select(id => new Channel(id)).ToList();
            foreach (Channel channel in imageChannels)
            {
                ChannelSettings channelSettings = image.GetChannelSettings(channel.Id);
                channel.Name = ChannelLabelProvider.GetLabel(image, channel.Id);
                channel.ChannelColor = calnera.shareui.controls.GradientBrushes.CreateBrush(channelSettings.Gradient, true, 32);
            }

            // Ids present in the image reuse the image entry; others become an entry with the
            // error icon and a one-based name, so id 5 becomes "Missing channel #6".
            IEnumerable<Channel> missingChannels = m_operation.Channels.Select(i =>
            {
                var el = imageChannels.FirstOrDefault(ch => ch.Id == i);
                if (el == null)
                {
                    el = new Channel(i);
                    el.ChannelColor = new ImageBrush(m_errorIcon);
                    el.Name = $"Missing channel #{i + 1}";
                }
                return el;
            });

            // DistinctBy keeps the first entry per id, so image channels come first and each id
            // appears once; three image channels plus operation channels 1 and 5 give 0, 1, 2 and
            // the placeholder for 5.
            return imageChannels.Union(missingChannels).DistinctBy(ch => ch.Id).ToList();
        }

        /// <summary>
        /// Lists are equal when they are the same list, or have the same count with entries
        /// matching by Id and Name; colours are ignored. With keepOrder false both sides are sorted
        /// by Id first, so ids [2, 0] equal [0, 2].
        /// </summary>
        bool ChannelsEqual(List<Channel> first, List<Channel> second, bool keepOrder)
        {
            if (first == second) return true;
            if (first.Count != second.Count) return false;
            EqualityComparer<Channel> comparer = EqualityComparer<Channel>.Create(
                (l, r) => l == r || (l != null && r != null && l.Id == r.Id && l.Name == r.Name));
            if (!keepOrder)
                return first.OrderBy(x => x.Id).SequenceEqual(second.OrderBy(x => x.Id), comparer);

            return first.SequenceEqual(second, comparer);
        }

        /// <summary>
        /// Same shape as ChannelsEqual but with ScopeDescriptor's own equality; the unordered
        /// comparison sorts by ScopeId.
        /// </summary>
        bool ScopeDescriptionsEqual(IReadOnlyList<ScopeDescriptor> first, IReadOnlyList<ScopeDescriptor> second, bool keepOrder)
        {
            if (first == second) return true;
            if (first.Count != second.Count) return false;
            if (!keepOrder)
                return first.OrderBy(x => x.ScopeId).SequenceEqual(second.OrderBy(x => x.ScopeId));

            return first.SequenceEqual(second);
        }

        /// <summary>
        /// Sets settings.Bounds to what the viewer shows, with Z and T collapsed to its single
        /// current plane and tick. Positions out of range fall back to SetInvalidSelection.
        /// </summary>
        void UpdateSelectionFromViewport(StackViewModel stackViewModel, ref SelectionOperationSettings settings)
        {
            int tick = (int)stackViewModel.getTick();
            int plane = (int)stackViewModel.getPlane();
            // Viewers from this factory id take the whole frame rectangle, narrowed by an optional
            // ROI in the document's user data; all other viewers map the visible area into image
            // coordinates.
            bool fromEveViewer = m_viewerContext?.getViewerFactoryId() == "eveviewerplugin.viewer.eve";
            if (fromEveViewer)
            {
                if (stackViewModel.getScope()!.Bounds.MaxT >= tick)
                {
                    var bounds = new SelectionBounds(
                        stackViewModel.getScope()!.GetFrameRectangle(tick),
                        plane, plane, tick, tick);

                    if (stackViewModel.getDocument().UserData.GetData("4d_roi", out var o))
                    {
                        // Anything other than a long array is treated as empty and ignored; only a
                        // six-element array is used.
                        var roi = o as long[] ?? [];
                        if (roi.Length == 6)
                        {
                            // Elements 0 and 1 are the origin and 3 and 4 the extents, turned into
                            // inclusive ends: roi[0] 10 with roi[3] 20 gives X1 10 and X2 29.
                            bounds.X1 = (int)roi[0];
                            bounds.X2 = (int)(roi[0] + roi[3] - 1);
                            bounds.Y1 = (int)roi[1];
                            bounds.Y2 = (int)(roi[1] + roi[4] - 1);
                            bounds.Z1 = bounds.Z2 = plane;
                        }
                    }

                    settings.Bounds = bounds;
                    return;
                }

                SetInvalidSelection(stackViewModel, ref settings);
            }
            else
            {
                if (stackViewModel.getScope()!.Bounds.MaxT >= tick && stackViewModel.getScope()!.GetSizeZ(tick) >= plane)
                {
                    Rectangle viewBounds = stackViewModel.getViewBounds();
                    // The viewer rectangle from the origin to the view's size is transformed into
                    // image coordinates; an invalid result leads to an invalid selection.
                    var location = stackViewModel.TransformViewerRectangle(new Rectangle(0, 0, viewBounds.Width, viewBounds.Height));
                    if (location.IsValid)
                    {
                        // Clipped to the scope: scope 0, 0, 1000, 800 and location 900, 700, 300,
                        // 300 give 900, 700, 100, 100.
                        Rectangle bounds = Rectangle.Intersect(stackViewModel.getScope()!.Bounds.Bounds2D, location.Bounds);
                        settings.Bounds = new SelectionBounds(bounds, plane, plane, tick, tick);
                        return;
                    }
                    else
                    {
                        SetInvalidSelection(stackViewModel, ref settings);
                        return;
                    }
                }

                SetInvalidSelection(stackViewModel, ref settings);
            }
        }

        /// <summary>
        /// Selects the plane rectangle at the viewer's tick and plane, with Z and T fixed to those
        /// values.
        /// </summary>
        void UpdateSelectionFromPlane(StackViewModel stackViewModel, ref SelectionOperationSettings settings)
        {
            int tick = (int)stackViewModel.getTick();
            int plane = (int)stackViewModel.getPlane();
            if (stackViewModel.getScope()!.Bounds.MaxT >= tick && stackViewModel.getScope()!.GetSizeZ(tick) >= plane)
            {
                settings.Bounds = new SelectionBounds(stackViewModel.getScope()!.GetPlaneRectangle(tick, plane), plane, plane, tick, tick);
            }
            else
            {
                SetInvalidSelection(stackViewModel, ref settings);
            }
        }

        void UpdateSelectionFromFrame(StackViewModel stackViewModel, ref SelectionOperationSettings settings)
        {
            int tick = (int)stackViewModel.getTick();
            if (stackViewModel.getScope()!.Bounds.MaxT >= tick)
            {
                // Spans every plane of the frame: a GetSizeZ of 12 gives Z1 0 and Z2 11.
                settings.Bounds = new SelectionBounds(
                    stackViewModel.getScope()!.GetFrameRectangle(tick),
                    0, stackViewModel.getScope()!.GetSizeZ(tick) - 1, tick, tick);
            }
            else
            {
                SetInvalidSelection(stackViewModel, ref settings);
            }
        }

        /// <summary>
        /// Replaces the bounds with a default SelectionBounds carrying only a time point. A tick
        /// past the scope's MaxT becomes 0, so tick 7 with MaxT 4 gives T1 and T2 of 0.
        /// </summary>
        void SetInvalidSelection(StackViewModel stackViewModel, ref SelectionOperationSettings settings)
        {
            int tick = (int)stackViewModel.getTick();
            if (tick > stackViewModel.getScope()!.Bounds.MaxT)
                tick = 0;

            settings.Bounds = new SelectionBounds()
            {
                T1 = tick,
                T2 = tick
            };
        }

        /// <summary>
        /// Only the operation subscription is removed here; calling SetViewerContext with null is
        /// what removes the viewer handlers.
        /// </summary>
        public void Dispose()
        {
            m_operation.PropertyChanged -= OnOperation_PropertyChanged;
        }
    }
}
