/*
 * Tracks the pixel type of the first selected input and raises PixelTypeChanged when it changes.
 * Unspecified context changes and selection changes call UpdatePixelType, which triggers the
 * throttle. The throttle callback runs UpdatePixelTypeOnUI on the UI thread, where the comparison
 * and the event take place. Disposal detaches both handlers and disposes the throttle.
 */
using System;
using System.ComponentModel;
using System.Linq;

using calnera.analysis.ui.preview;
using calnera.analysis.ui.utils;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.analysis.ui.wpf.adapters
{
    public class PixelTypeAdapter : IDisposable
    {

        #region protected members

        private readonly IPreviewContext m_context;

        private readonly IInputAdapter m_channelAdapter;

        /// <summary>
        /// The callback queues UpdatePixelTypeOnUI on the UI thread through BrowserUI.RunAsync.
        /// </summary>
        private readonly EventThrottle<object> m_updateModelEventThrottle;

        private bool m_isDisposed;

        #endregion

        #region public members

        public event EventHandler PixelTypeChanged;

        /// <summary>
        /// (PixelType)(-1) marks "not yet known", so the first real type read raises
        /// PixelTypeChanged.
        /// </summary>
        public PixelType PixelType { get; private set; } = (PixelType)(-1);

        #endregion


        #region Construction and disposal

        public PixelTypeAdapter(IPreviewContext context, IInputAdapter channelAdapter)
        {
            m_context = context;
            m_channelAdapter = channelAdapter;

            m_updateModelEventThrottle = new EventThrottle<object>((e) => {
                BrowserUI.RunAsync(UpdatePixelTypeOnUI);
            });

            m_context.ContextChanged += ContextChanged;
            m_channelAdapter.ViewModel.PropertyChanged += ChannelAdapterChanged;

            // The initial check runs through the throttle like every later one.
            UpdatePixelType();
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    m_context.ContextChanged -= ContextChanged;
                    m_channelAdapter.ViewModel.PropertyChanged -= ChannelAdapterChanged;
                    m_updateModelEventThrottle?.Dispose();
                }

                m_isDisposed = true;
            }
        }


        #endregion

        #region Member functions

        #region ContextChanged

        private void ContextChanged(object sender, ContextChangedEventArgs e)
        {
            // Only Unspecified changes reach here, so histogram-only updates do not cause a
            // pixel-type check.
            switch (e.Change) {

                case ContextChange.Unspecified:
                    UpdatePixelType();
                    break;
            }
        }


        #endregion

        #region ChannelAdapterChanged

        private void ChannelAdapterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(InputAdapter.ViewModel.SelectedTypedOptions)) {
                UpdatePixelType();
            }
        }


        #endregion

        #region UpdatePixelType

        private void UpdatePixelType(double newVisibleMinimum = double.NaN, double newVisibleMaximum = double.NaN)
        {
            m_updateModelEventThrottle.SetEventArgs(new Extrema()
            {
                Minimum = newVisibleMinimum,
                Maximum = newVisibleMaximum
            });
        }

        private void UpdatePixelTypeOnUI()
        {
            var inputId = m_channelAdapter.SelectedInputs.FirstOrDefault();
            var pixelType = m_context.GetPixelType(inputId);

            // The event fires only on a real change, after PixelType is set, so handlers can read
            // the new value. A context result of the unknown sentinel also counts as a change.
            if (pixelType != PixelType) {
                PixelType = pixelType;
                PixelTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }


        #endregion


        #endregion
    }
}
