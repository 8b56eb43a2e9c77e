// using calnera.browser.controls; (not in this code base; nothing of it is used here)
using calnera.ImageAbstraction;
using calnera.shareui.controls;
// using calnera.shareui.properties; (not in this code base; nothing of it is used here)
using Microsoft.Extensions.Logging;
using Vision.Wpf.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using calnera.shareui;

namespace calnera.browser.opacity.ui
{
    /// <summary>
    /// View model for the opacity panel: it shows the opacity curve of the first selected channel
    /// as normalized points and writes edits to the curve, mapping and inversion back to every
    /// selected channel through the current IOpacityCurveProvider.
    /// </summary>
    internal class OpacityPanelViewModel : PropertyChangedModel,
        IHistogramOwner
    {
        /// <summary>
        /// Created in the constructor with this instance as owner; on every SetImage and selection
        /// change it receives the document, the image and at most one channel id, the first
        /// selected one.
        /// </summary>
        private readonly HistogramAdapter m_histogramAdapter;

        private ViewerContext m_viewerContext;
        private Document m_document;
        private calnera.ImageAbstraction.IImage5D m_image;

        /// <summary>
        /// Both providers are looked up as adapters of the current stack view model in
        /// ViewerContext_ViewerTypeChanged and are null when no opacity provider is found.
        /// </summary>
        private IOpacityCurveProvider m_opacityProvider;
        private IOpacityPresetProvider m_presetProvider;

        /// <summary>
        /// Channels offered in the panel, built from the visible channels of the stack view model;
        /// ids outside 0..MaxC of the image are filtered out.
        /// </summary>
        private List<Vision.Wpf.Controls.Channel> m_channels = new();
        /// <summary>
        /// The first element drives the displayed curve, range, fill and histogram, while every
        /// element receives edits.
        /// </summary>
        private List<Vision.Wpf.Controls.Channel> m_selectedChannels = new();

        private bool m_invertMapping;

        private int m_mappingIndex;
        /// <summary>
        /// Reentrancy counter: while it is above zero, UpdateFromCurve returns at once and every
        /// Apply method returns without writing, so setters called inside one pass neither start
        /// another pass nor push values back to the provider.
        /// </summary>
        private int m_suspendUpdate;
        /// <summary>
        /// Curve points in normalized coordinates: X is the sample location mapped into the curve
        /// range, with 0 at RangeMin and 1 at RangeMin plus RangeWidth; Y is the sample value
        /// unchanged.
        /// </summary>
        private Point[] m_curvePoints;
        /// <summary>
        /// Highest Y among the curve points, or 0 when there are none; setting it from outside
        /// rescales the curve through ApplyMaxValue.
        /// </summary>
        private double m_maxValue;
        private CurveRange m_curveRange = CurveRange.Default;
        private Brush m_curveFill;
        private bool m_isEnabled;
        private bool m_showMapping;

        private HistogramDisplayData m_histogram;
        private HistogramIntensityRange m_histogramRange;

        private bool m_hasData;

        /// <summary>
        /// Raised around the Channels assignment in UpdateChannelModel; while it is above zero,
        /// OnSelectedChannelsChanged does nothing, so a SelectedChannels change made by a listener
        /// of that assignment does not refresh the curve or histogram.
        /// </summary>
        private int m_ignoreSelectionChanged;

        public OpacityPanelViewModel()
        {
            m_histogramAdapter = new HistogramAdapter(this);
            // Rows passed to the adapter's custom color callback are recolored gray by
            // SetHistogramColor instead of keeping their own colors.
            m_histogramAdapter.UseCustomColorCallback(SetHistogramColor);
        }

        public ViewerContext ViewerContext
        {
            get => m_viewerContext;
            set
            {
                // Setting the same context again is a no-op, which keeps the event handlers from
                // being attached twice.
                if (value == m_viewerContext)
                    return;

                // Handlers are detached from the old context before it is replaced, so it no
                // longer drives this panel.
                if (m_viewerContext != null)
                {
                    m_viewerContext.DocumentChanged -= ViewerContext_DocumentChanged;
                    m_viewerContext.ScopeChanged -= ViewerContext_ScopeChanged;
                    m_viewerContext.ChannelVisibilityChanged -= ViewerContext_ChannelVisibilityChanged;
                    m_viewerContext.ViewerTypeChanged -= ViewerContext_ViewerTypeChanged;
                }

                m_viewerContext = value;

                if (m_viewerContext != null)
                {
                    m_viewerContext.DocumentChanged += ViewerContext_DocumentChanged;
                    m_viewerContext.ScopeChanged += ViewerContext_ScopeChanged;
                    m_viewerContext.ChannelVisibilityChanged += ViewerContext_ChannelVisibilityChanged;
                    m_viewerContext.ViewerTypeChanged += ViewerContext_ViewerTypeChanged;
                }

                // With a null context both values are null, which clears the image and empties the
                // channel lists.
                var stackViewModel = m_viewerContext?.getStackViewModel();
                SetImage(stackViewModel?.getDocument(), stackViewModel?.getScope());
                // Called directly instead of waiting for the event, so the providers match the new
                // context's stack view model right away.
                ViewerContext_ViewerTypeChanged(m_viewerContext, EventArgs.Empty);
            }
        }

        public List<Vision.Wpf.Controls.Channel> Channels
        {
            get => m_channels;
            private set
            {
                if (m_channels != value)
                {
                    m_channels = value;
                    OnPropertyChanged(nameof(Channels));
                }
            }
        }

        public List<Vision.Wpf.Controls.Channel> SelectedChannels
        {
            get => m_selectedChannels;
            set
            {
                if (m_selectedChannels != value)
                {
                    m_selectedChannels = value;
                    OnPropertyChanged(nameof(SelectedChannels));
                    // HasData follows the count, so an empty selection marks the panel as having
                    // no data.
                    HasData = m_selectedChannels.Count > 0;
                    OnSelectedChannelsChanged();
                }
            }
        }

        public int MappingIndex
        {
            get => m_mappingIndex;
            set
            {
                if (m_mappingIndex != value)
                {
                    m_mappingIndex = value;
                    OnPropertyChanged(nameof(MappingIndex));
                    // The new mapping is pushed to the provider only when the value is set from
                    // outside; when UpdateFromCurve sets it, the suspend counter stops the push.
                    ApplyMapping();
                }
            }
        }

        public bool InvertMapping
        {
            get => m_invertMapping;
            set
            {
                if (m_invertMapping != value)
                {
                    m_invertMapping = value;
                    OnPropertyChanged(nameof(InvertMapping));
                    ApplyInvertMapping();
                }
            }
        }

        public Point[] CurvePoints
        {
            get => m_curvePoints;
            set
            {
                if (m_curvePoints != value)
                {
                    m_curvePoints = value;
                    OnPropertyChanged(nameof(CurvePoints));
                    // Only a new array instance triggers the write to the provider; changing
                    // elements of the existing array does not, because the setter compares
                    // references.
                    ApplyCurvePoints();
                }
            }
        }

        public double MaxValue
        {
            get => m_maxValue;
            set
            {
                if (m_maxValue != value)
                {
                    m_maxValue = value;
                    OnPropertyChanged(nameof(MaxValue));
                    // Triggers rescaling of all curve Y values so that their maximum becomes the
                    // new value; see ApplyMaxValue.
                    ApplyMaxValue();
                }
            }
        }

        public calnera.shareui.controls.CurveRange CurveRange
        {
            get => m_curveRange;
            set
            {
                if (m_curveRange != value)
                {
                    m_curveRange = value;
                    OnPropertyChanged(nameof(CurveRange));
                    // The histogram's displayed range follows the intensity bounds of the curve
                    // range, so any change of the range also moves the histogram view.
                    HistogramRange = new HistogramIntensityRange(m_curveRange.IntensityMinimum, m_curveRange.IntensityMaximum);
                }
            }
        }

        public Brush CurveFill
        {
            get => m_curveFill;
            private set
            {
                if (m_curveFill != value)
                {
                    m_curveFill = value;
                    OnPropertyChanged(nameof(CurveFill));
                }
            }
        }

        public bool IsEnabled
        {
            get => m_isEnabled;
            set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public bool ShowMappingSelection
        {
            get => m_showMapping;
            set
            {
                if (m_showMapping != value)
                {
                    m_showMapping = value;
                    OnPropertyChanged(nameof(ShowMappingSelection));
                }
            }
        }

        public bool HasData
        {
            get => m_hasData;
            private set
            {
                if (m_hasData != value)
                {
                    m_hasData = value;
                    OnPropertyChanged(nameof(HasData));
                }
            }
        }

        public HistogramDisplayData Histogram
        {
            get { return m_histogram; }
            set
            {
                if (m_histogram != value)
                {
                    m_histogram = value;
                    OnPropertyChanged(nameof(Histogram));
                }
            }
        }

        public HistogramIntensityRange HistogramRange
        {
            get { return m_histogramRange; }
            private set
            {
                if (m_histogramRange != value)
                {
                    m_histogramRange = value;
                    OnPropertyChanged(nameof(HistogramRange));
                }
            }
        }

        #region providers

        internal IOpacityPresetProvider PresetProvider
        {
            get { return m_presetProvider; }
        }

        internal IOpacityCurveProvider OpacityProvider
        {
            get { return m_opacityProvider; }
        }

        #endregion

        public void UsePreset(AtfPreset preset)
        {
            // Preset sample X values are used as normalized positions, like CurvePoints; assigning
            // a new array writes the curve to all selected channels through ApplyCurvePoints.
            CurvePoints = preset.SamplePoints.Select(p => new System.Windows.Point(p.X, p.Y)).ToArray();
        }

        #region evemnhandlers

        private void Document_ColorSettingsChanged(object sender, ColorSettingsEventArgs e)
        {
            // Color settings events for images other than the one shown are ignored, compared by
            // reference.
            if (!object.ReferenceEquals(e.Image, m_image))
                return;

            BrowserUI.RunUI(() =>
            {
                // No full rebuild and no select-all: the existing channel list is kept unless it
                // holds ids beyond the image's channel bound, and the current selection is kept
                // where possible.
                UpdateChannelModel(false, false);
                UpdateCurveRange();
                UpdateCurveFill();
                UpdateFromCurve();
            });
        }

        private void ViewerContext_ChannelVisibilityChanged(StackViewModel sender, ChannelVisibilityChangedEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                // A full rebuild is needed because the channel list is built from the visible
                // channels; the selection is kept where its ids still exist.
                UpdateChannelModel(true, false);
            });
        }

        private void ViewerContext_ScopeChanged(object sender, ScopeEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                var stackViewModel = m_viewerContext?.getStackViewModel();
                // SetImage rebuilds the channels only when the new scope yields a different image
                // instance.
                SetImage(stackViewModel?.getDocument(), stackViewModel?.getScope());
            });
        }

        private void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                // A sender that is not a StackViewModel leads to a null document and image, which
                // clears the panel.
                var stackViewModel = sender as StackViewModel;
                SetImage(stackViewModel?.getDocument(), stackViewModel?.getScope());
            });
        }

        private void ViewerContext_ViewerTypeChanged(object sender, EventArgs e)
        {
            var svm = m_viewerContext?.getStackViewModel();

            // Both providers come from the same stack view model; the preset provider is kept only
            // when an opacity provider was found as well.
            var opacityProvider = Adaptable.GetAdapter<IOpacityCurveProvider>(svm);
            var presetProvider = Adaptable.GetAdapter<IOpacityPresetProvider>(svm);

            if (opacityProvider != null)
                SetOpacityCurveProvider(opacityProvider, presetProvider);
            else
                SetOpacityCurveProvider(null, null);

            // Rebuilds the channel list after the provider swap, keeping the selection where the
            // ids remain.
            UpdateChannelModel(true, false);
        }

        private void SetOpacityCurveProvider(IOpacityCurveProvider opacityProvider, IOpacityPresetProvider presetProvider)
        {
            // The change handler moves from the old provider to the new one, so only the current
            // provider's changes refresh the view.
            if (m_opacityProvider != null)
                m_opacityProvider.OpacityCurveChanged -= OpacityProver_OpacityCurveChanged;
            m_opacityProvider = opacityProvider;
            m_presetProvider = presetProvider;
            if (m_opacityProvider != null)
                m_opacityProvider.OpacityCurveChanged += OpacityProver_OpacityCurveChanged;
            UpdateEnablement();
            UpdateFromCurve();
        }

        private void OpacityProver_OpacityCurveChanged(object sender, OpacityCurveChangedEventArgs e)
        {
            // As in the other event handlers, the refresh is passed to BrowserUI.RunUI before any
            // bound property is touched.
            BrowserUI.RunUI(UpdateFromCurve);
        }

        #endregion

        private void SetImage(Document document, calnera.ImageAbstraction.IImage5D image)
        {
            // The ColorSettingsChanged subscription is moved only when the document instance
            // changes, so a scope switch within the same document keeps a single handler.
            if (!object.ReferenceEquals(m_document, document))
            {
                if (m_document != null)
                    m_document.ColorSettingsChanged -= Document_ColorSettingsChanged;
                m_document = document;
                if (m_document != null)
                    m_document.ColorSettingsChanged += Document_ColorSettingsChanged;
            }

            // A different image instance rebuilds the channel list from the visible channels and
            // selects all of them, or empties both lists for a null image, then reloads range and
            // fill for the first selected channel.
            if (!object.ReferenceEquals(m_image, image))
            {
                m_image = image;
                UpdateChannelModel(true, true);
                UpdateCurveRange();
                UpdateCurveFill();
            }

            // The histogram adapter is updated on every call, even when document and image are
            // unchanged, and it only ever sees the first selected channel.
            m_histogramAdapter.SetImage(document, image);
            m_histogramAdapter.SetChannels(
                m_selectedChannels.Take(1).Select(c => c.Id));
            UpdateEnablement();
        }

        private void OnSelectedChannelsChanged()
        {
            if (m_ignoreSelectionChanged > 0)
                return;

            // The range must be updated before UpdateFromCurve, because TransformSamples
            // normalizes the curve locations with the current range.
            UpdateCurveRange();
            UpdateCurveFill();
            UpdateFromCurve();

            m_histogramAdapter.SetChannels(
                m_selectedChannels.Take(1).Select(c => c.Id));
        }

        private void UpdateChannelModel(bool fullUpdate, bool selectAll)
        {
            calnera.ImageAbstraction.IImage5D image = m_image;
            // Without an image both lists are replaced by empty ones, which also sets HasData to
            // false.
            if (image == null)
            {
                Channels = new List<Vision.Wpf.Controls.Channel>();
                SelectedChannels = new List<Vision.Wpf.Controls.Channel>();
                return;
            }

            List<Vision.Wpf.Controls.Channel> newChannels = Channels;

            int maxChannel = image.Bounds.MaxC;
            // The list is rebuilt on request or when any channel id lies outside 0..MaxC, for
            // example after switching to an image with fewer channels; otherwise the existing
            // Channel objects are updated in place.
            bool updateList =
                fullUpdate ||
                newChannels.Any(ch => ch.Id < 0 || ch.Id > maxChannel);

            if (updateList)
            {
                newChannels =
                    (m_viewerContext?.getStackViewModel()?.getVisibleChannels() ?? Array.Empty<uint>())
                    .Where(ch => ch >= 0 && ch <= maxChannel)
                    .Select(ch => new Vision.Wpf.Controls.Channel((int)ch))
                    .ToList();
            }

            //update channel model:
            foreach (var ch in newChannels)
            {
                try
                {
                    // Name and color are refreshed for each channel; a failure for one channel is
                    // logged and leaves that channel's previous values without stopping the loop.
                    ChannelSettings settings = image.GetChannelSettings(ch.Id);
                    ch.Name = ChannelLabelProvider.GetLabel(m_image, ch.Id);
                    ch.ChannelColor = settings.Gradient.CreateBrush(true, 32);
                }
                catch (Exception ex)
                {
                    Log4NetCompatibility.Error(LogManager.GetLogger(typeof(OpacityPanelViewModel)), "GetChannelSettings failed.", ex);
                    // all good, we don't have settings
                }
            }

            //update list of channel and selected channel

            //keep selection
            m_ignoreSelectionChanged++;
            // Selected ids are captured before Channels changes so they can be matched against the
            // new list below.
            var selection = new SortedSet<int>(SelectedChannels.Select(ch => ch.Id));
            Channels = newChannels;
            m_ignoreSelectionChanged--;


            //update selection
            if (selectAll)
            {
                SelectedChannels = newChannels.ToList();
            }
            else
            {
                var newSelection = newChannels
                    .Where(ch => selection.Contains(ch.Id))
                    .ToList();
                // Example: selection {1, 3} with new channels 0, 2, 3 keeps channel 3, while
                // selection {1} with new channels 0, 2 falls back to channel 0. An empty channel
                // list yields an empty selection.
                if (newSelection.Count == 0 && newChannels.Count > 0)
                    newSelection.Add(newChannels[0]);
                // The selection is always a new list instance, so the setter runs and
                // OnSelectedChannelsChanged refreshes range, fill, curve and histogram.
                SelectedChannels = newSelection;
            }
        }

        private void UpdateCurveRange()
        {
            if (m_image != null && m_selectedChannels.Count > 0)
            {
                try
                {
                    ChannelSettings settings = m_image.GetChannelSettings(m_selectedChannels[0].Id);
                    // Both the displayed intensity bounds and the normalization range are set to
                    // the channel's range; the with expression keeps the other fields of the
                    // current value.
                    CurveRange = m_curveRange with
                    {
                        IntensityMinimum = settings.RangeMin,
                        IntensityMaximum = settings.RangeMax,
                        RangeMin = settings.RangeMin,
                        RangeMax = settings.RangeMax
                    };
                }
                catch (Exception ex)
                {
                    // all good, we don't have settings
                    Log4NetCompatibility.Error(LogManager.GetLogger(typeof(OpacityPanelViewModel)), "GetChannelSettings failed", ex);
                    // On failure the default range is used, both for normalization and for the
                    // histogram range.
                    CurveRange = CurveRange.Default;
                }
            }
            else
            {
                CurveRange = CurveRange.Default;
            }
        }

        private void UpdateCurveFill()
        {
            if (m_image != null && m_selectedChannels.Count > 0)
            {
                int channel = m_selectedChannels[0].Id;
                // Like UpdateCurveRange, a throw from GetChannelSettings is logged here and the
                // fill is cleared.
                try
                {
                    ChannelSettings settings = m_image.GetChannelSettings(channel);
                    Brush fill = settings.Gradient.CreateBrush(false, 32);
                    // The fill brush for the first selected channel is given half opacity.
                    fill.Opacity = 0.5;
                    CurveFill = fill;
                }
                catch (Exception ex)
                {
                    Log4NetCompatibility.Error(LogManager.GetLogger(typeof(OpacityPanelViewModel)), "GetChannelSettings failed", ex);
                    CurveFill = null;
                }
            }
            else
            {
                CurveFill = null;
            }
        }

        private void UpdateFromCurve()
        {
            // A call made while another pass holds the counter returns without reading the
            // provider.
            if (m_suspendUpdate > 0)
                return;
            // Holding the counter while CurvePoints, MappingIndex and InvertMapping are set keeps
            // their Apply methods from writing these same values back.
            ++m_suspendUpdate;

            if (m_opacityProvider != null && m_selectedChannels.Count > 0)
            {
                int channel = m_selectedChannels[0].Id;
                try
                {
                    // Only the curve of the first selected channel is read and shown.
                    OpacityCurve curve = m_opacityProvider.GetOpacityCurve(channel);
                    CurvePoints = TransformSamples(curve);
                    // The enum value becomes the index, 0 to 3 in CtfMapping's declared order.
                    MappingIndex = (int)curve.CtfMapping;
                    InvertMapping = curve.InvertCtf;
                }
                catch(Exception ex)
                {
                    Log4NetCompatibility.Error(LogManager.GetLogger(typeof(OpacityPanelViewModel)), "GetOpacityCurve failed", ex);
                    CurvePoints = null;
                }
            }
            else
            {
                CurvePoints = null;
            }

            // MaxValue is set while the counter is still held, so ApplyMaxValue does not rescale;
            // for example, points with Y 0.2, 0.9 and 0.5 give MaxValue 0.9.
            if (m_curvePoints == null || m_curvePoints.Length == 0)
            {
                MaxValue = 0;
            }
            else
            {
                MaxValue = m_curvePoints.Max(p => p.Y);
            }
            --m_suspendUpdate;
        }

        private void ApplyMapping()
        {
            if (m_opacityProvider == null || m_suspendUpdate > 0)
                return;
            // Only indices that match the four CtfMapping members, 0 to 3, are written; any other
            // index is ignored.
            if (m_mappingIndex < 0 || m_mappingIndex > 3)
                return;

            ++m_suspendUpdate;
            try
            {
                // Each selected channel keeps its own samples; only the mapping of its curve is
                // replaced.
                foreach (int channel in SelectedChannels.Select(ch => ch.Id))
                {
                    OpacityCurve curve = m_opacityProvider.GetOpacityCurve(channel);
                    curve.CtfMapping = (CtfMapping)m_mappingIndex;
                    m_opacityProvider.SetOpacityCurve(channel, curve);
                }
            }
            finally
            {
                // The finally block releases the counter even if the provider throws, so later
                // updates are not blocked.
                --m_suspendUpdate;
            }
        }

        private void ApplyInvertMapping()
        {
            if (m_opacityProvider == null || m_suspendUpdate > 0)
                return;

            ++m_suspendUpdate;
            try
            {
                foreach (int channel in SelectedChannels.Select(ch => ch.Id))
                {
                    OpacityCurve curve = m_opacityProvider.GetOpacityCurve(channel);
                    curve.InvertCtf = m_invertMapping;
                    m_opacityProvider.SetOpacityCurve(channel, curve);
                }
            }
            finally
            {
                --m_suspendUpdate;
            }
        }

        private void ApplyCurvePoints()
        {
            if (m_opacityProvider == null || m_suspendUpdate > 0)
                return;

            ++m_suspendUpdate;
            try
            {
                // A null or empty point array writes nothing to the provider; setting MaxValue
                // here only updates the displayed maximum, because the held counter stops
                // ApplyMaxValue.
                if (m_curvePoints != null && m_curvePoints.Length != 0)
                {
                    MaxValue = m_curvePoints.Max(p => p.Y);
                    ApplyCurvePointsCore();
                }
            }
            finally
            {
                --m_suspendUpdate;
            }
        }

        private void ApplyMaxValue()
        {
            if (m_opacityProvider == null || m_suspendUpdate > 0)
                return;

            ++m_suspendUpdate;
            try
            {
                if (m_curvePoints != null && m_curvePoints.Length != 0)
                {
                    double curveMaxValue = m_curvePoints.Max(p => p.Y);
                    double newMaxValue = m_maxValue;
                    Point[] newCurvePoints = new Point[m_curvePoints.Length];
                    // When the highest value is zero, no scale can be derived, so every point gets
                    // the new maximum as its Y, which gives a flat curve.
                    if (curveMaxValue == 0)
                    {
                        for (int i = 0; i < m_curvePoints.Length; i++)
                        {
                            newCurvePoints[i] = new Point(m_curvePoints[i].X, newMaxValue);
                        }
                    }
                    else
                    {
                        // Example: a highest Y of 0.8 and a new maximum of 0.4 give a scale of
                        // 0.5, so a point at Y 0.6 moves to 0.3; X values are unchanged.
                        double scale = newMaxValue / curveMaxValue;
                        for (int i = 0; i < m_curvePoints.Length; i++)
                        {
                            newCurvePoints[i] = new Point(m_curvePoints[i].X, m_curvePoints[i].Y * scale);
                        }
                    }
                    // Assigning CurvePoints under the held counter only updates the view; the next
                    // step does the write to the provider explicitly.
                    CurvePoints = newCurvePoints;
                    ApplyCurvePointsCore();
                }
            }
            finally
            {
                --m_suspendUpdate;
            }
        }

        private void ApplyCurvePointsCore()
        {
            if (m_opacityProvider != null && m_curvePoints != null)
            {
                // The samples are denormalized once and shared by every selected channel.
                OpacityCurve.Sample[] values = TransformSamples(m_curvePoints);
                foreach (int channel in SelectedChannels.Select(ch => ch.Id))
                {
                    OpacityCurve curve = m_opacityProvider.GetOpacityCurve(channel);
                    // A new curve is built from the edited samples and carries over each channel's
                    // own mapping and inversion.
                    curve = new OpacityCurve(values)
                    {
                        CtfMapping = curve.CtfMapping,
                        InvertCtf = curve.InvertCtf
                    };
                    m_opacityProvider.SetOpacityCurve(channel, curve);
                }
            }
        }

        private Point[] TransformSamples(OpacityCurve curve)
        {
            // A null curve or null samples give null points, which UpdateFromCurve treats like
            // having no curve.
            if (curve == null || curve.Samples == null)
                return null;

            if (curve.Count == 0)
                return Array.Empty<System.Windows.Point>();

            // Example: RangeMin 100 and RangeWidth 400 map a sample at location 300 to X 0.5;
            // sample values pass through as Y.
            double offset = m_curveRange.RangeMin;
            double size = m_curveRange.RangeWidth;

            return curve.Samples
                .Select(s => new Point((s.Location - offset) / size, s.Value))
                .ToArray();
        }

        private OpacityCurve.Sample[] TransformSamples(Point[] points)
        {
            if (points == null || points.Length == 0)
                return new OpacityCurve.Sample[] { new OpacityCurve.Sample(0, 0) };

            double offset = m_curveRange.RangeMin;
            double size = m_curveRange.RangeWidth;

            // This is the inverse of the curve-to-points TransformSamples: X 0.5 with RangeMin 100
            // and RangeWidth 400 gives location 300.
            return points
                .Select(p => new OpacityCurve.Sample(p.X * size + offset, p.Y))
                .ToArray();
        }

        private void SetHistogramColor(HistogramDisplayDataRow row)
        {
            HistogramDisplayDataRow model = row;
            // Every row gets a gray pen of width 1 and a gray fill at 25 percent opacity, whatever
            // its channel.
            model.OverrideColors(
                new Pen(Brushes.Gray, 1.0),
                new SolidColorBrush(System.Windows.Media.Colors.Gray) { Opacity = 0.25 });
        }

        private void UpdateEnablement()
        {
            // Editing needs both an image and an opacity provider; the mapping selection is shown
            // only when the provider allows axis mapping.
            IsEnabled = m_image != null && m_opacityProvider != null;
            ShowMappingSelection = m_opacityProvider != null && m_opacityProvider.AllowAxisMapping;
        }
    }
}
