using System;
using System.ComponentModel;

using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;

namespace calnera.analysis.ui.generic.common
{
    /// <summary>
    /// Shows the core threshold over its own range: the view model sets the model's Minimum and
    /// Maximum from the threshold, and this adapter keeps the visible range and the histogram of
    /// the selected channel on those bounds. Unlike IntensityAdapter it does not follow the pixel
    /// type's range and keeps no layout.
    /// </summary>
    internal class CoreIntensityAdapter : IDisposable
    {
        private readonly IPreviewContext m_context;
        private readonly IntensityPropertyModelBase m_viewModel;
        private readonly IInputAdapter m_channelAdapter;
        private bool m_isDisposed;

        public CoreIntensityAdapter(IPreviewContext context, IntensityPropertyModelBase viewModel, IInputAdapter channelAdapter)
        {
            m_context = context;
            m_viewModel = viewModel;
            m_channelAdapter = channelAdapter;

            m_viewModel.UpdateCTFRange = (model, minimum, maximum) => UpdateModel();
            m_viewModel.PropertyChanged += ModelChanged;
            m_context.ContextChanged += ContextChanged;
            m_channelAdapter.ViewModel.PropertyChanged += ChannelAdapterChanged;

            UpdateModel();
        }

        public void Dispose()
        {
            if (m_isDisposed)
                return;
            m_viewModel.PropertyChanged -= ModelChanged;
            m_context.ContextChanged -= ContextChanged;
            m_channelAdapter.ViewModel.PropertyChanged -= ChannelAdapterChanged;
            m_isDisposed = true;
        }

        private void ModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IntensityPropertyModelBase.Minimum) || e.PropertyName == nameof(IntensityPropertyModelBase.Maximum))
                UpdateModel();
        }

        private void ContextChanged(object sender, ContextChangedEventArgs e)
        {
            if (e.Change == ContextChange.ViewerContext || e.Change == ContextChange.HistogramData)
                BrowserUI.RunAsync(UpdateModel);
        }

        private void ChannelAdapterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedTypedOptions")
                UpdateModel();
        }

        private void UpdateModel()
        {
            if (m_isDisposed || !(m_viewModel.Minimum is double minimum) || !(m_viewModel.Maximum is double maximum) || !(minimum <= maximum))
                return;

            // Without a channel or a histogram from the viewer the range is still shown, empty.
            ulong[] histogram = null;
            var channels = m_channelAdapter.SelectedInputs;
            if (channels != null && channels.Length > 0 && !m_context.GetHistogram(channels, minimum, maximum, out histogram))
                histogram = null;
            m_viewModel.SetRange(minimum, maximum, histogram);
        }
    }
}
