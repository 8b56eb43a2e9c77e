/*
 * Keeps an intensity-difference property view model in step with the preview context and the first
 * selected input channel. It sets the allowed bounds from the pixel component type, restores and
 * saves the visible maximum through the layout container, picks a color gradient and rebuilds the
 * range commands. Every request goes through UpdateModel: from the constructor, from context and
 * channel events, from the view model callback and from the range commands. UpdateModel hands the
 * requested extrema to an event throttle, whose callback runs UpdateModelOnUI on the UI thread
 * through BrowserUI.RunAsync. A NaN maximum means "keep the current visible maximum". Disposal
 * detaches both event handlers and disposes the throttle.
 */
using calnera.browser.commands;
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.utils;
using calnera.analysis.ui.wpf.collections;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.processing.data;

using Vision.Wpf.Controls;


namespace calnera.analysis.ui.wpf.adapters
{

    public class IntensityDifferenceAdapter : IDisposable
    {

        #region protected mambers

        private readonly IPreviewContext m_context;

        private readonly IntensityDifferencePropertyModelBase m_viewModel;

        private readonly InputAdapter m_channelAdapter;

        private readonly IPropertyViewLayoutContainer m_layoutContainer;

        /// <summary>
        /// The callback receives the Extrema given to SetEventArgs and queues UpdateModelOnUI with
        /// its two bounds on the UI thread.
        /// </summary>
        private readonly EventThrottle<Extrema> m_updateModelEventThrottle;

        private bool m_isDisposed;

        #endregion


        /// <summary>
        /// Pixel type seen at the last UI update; (PixelType)(-1) marks "unknown". It is saved in
        /// the layout under "pixeltype", so a restored adapter does not reset the fallback maximum
        /// for a type it has already seen.
        /// </summary>
        private PixelType m_lastPixelType = (PixelType)(-1);


        #region Construction and disposal

        public IntensityDifferenceAdapter(IPreviewContext context, IntensityDifferencePropertyModelBase viewModel, InputAdapter channelAdapter, IPropertyViewLayoutContainer layoutContainer)
        {
            m_context = context;
            m_viewModel = viewModel;
            m_channelAdapter = channelAdapter;
            m_layoutContainer = layoutContainer;

            m_updateModelEventThrottle = new EventThrottle<Extrema>((e) => {
                BrowserUI.RunAsync(UpdateModelOnUI, e.Minimum, e.Maximum);
            });

            // View-side range changes call back into the same throttled path as every other
            // update.
            m_viewModel.UpdateCTFRange = UpdateCTFRange;

            m_context.ContextChanged += ContextChanged;
            m_channelAdapter.ViewModel.PropertyChanged += ChannelAdapterChanged;

            #region Restore visible maximum

            double newVisibleMinimum = 0;
            // NaN stands for "no stored maximum", so the first update keeps whatever
            // VisibleMaximum the view model already has.
            double newVisibleMaximum = double.NaN;

            // Reads the keys that UpdateLayoutInformation writes under the same view model Id.
            var layout = m_layoutContainer.GetLayoutInformation(viewModel.Id);
            if (null != layout) {

                if (layout.GetAsPixelType("pixeltype", out PixelType pixelType))
                    m_lastPixelType = pixelType;

                if (layout.GetAsDouble("maximum", out double maximum))
                    newVisibleMaximum = maximum;
            }

            #endregion

            #region Restore visible maximum

            // The restored maximum goes through the same throttle and clamping as later requests.
            UpdateModel(newVisibleMinimum, newVisibleMaximum);

            #endregion
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected void Dispose(bool disposing)
        {
            // The m_isDisposed guard makes repeated Dispose calls detach the handlers and dispose
            // the throttle only once.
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

        #region UpdateCTFRangeCommands

        private void UpdateCTFRange(IntensityDifferencePropertyModelBase model, double minimum, double maximum)
        {
            UpdateModel(minimum, maximum);
        }


        #endregion

        #region ContextChanged

        private void ContextChanged(object sender, ContextChangedEventArgs e)
        {
            // Only Unspecified and HistogramData changes cause an update. Calling UpdateModel with
            // no arguments keeps the visible maximum but refreshes the bounds, the gradient and
            // the commands, whose labels depend on whether color and data ranges are available
            // yet.
            switch (e.Change) {

                case ContextChange.Unspecified:
                case ContextChange.HistogramData:
                    UpdateModel(); // may happen if current intensity range not yet received: receive new values and update CTF
                    break;
            }
        }


        #endregion

        #region ChannelAdapterChanged

        private void ChannelAdapterChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof yields just "SelectedTypedOptions", so this matches that property's change
            // notifications.
            if (e.PropertyName == nameof(InputAdapter.ViewModel.SelectedTypedOptions)) {
                UpdateModel();
            }
        }


        #endregion

        #region UpdateModel

        private void UpdateModel(double newVisibleMinimum = double.NaN, double newVisibleMaximum = double.NaN)
        {
            m_updateModelEventThrottle.SetEventArgs(new Extrema()
            {
                Minimum = newVisibleMinimum,
                Maximum = newVisibleMaximum
            });
        }

        private void UpdateModelOnUI(double newVisibleMinimum, double newVisibleMaximum)
        {
            #region Update min/max per pixel type

            var inputId = m_channelAdapter.SelectedInputs.FirstOrDefault();

            // If the context reports the unknown sentinel, the last known type is kept, so the
            // bounds stay as they were instead of dropping to the 8-bit defaults.
            var pixelType = m_context.GetPixelType(inputId);
            if (pixelType == (PixelType)(-1)) {
                pixelType = m_lastPixelType;
            }

            // The 0..255 defaults apply to Uint8 and to any component type not listed below.
            // Uint32 widens the range to 4294967295, and Float64 removes both bounds (null). Both
            // of these switch to G3 formatting.
            double? minimum = 0;
            double? maximum = 255;

            bool useG3Formatting = false;

            var pixelInfo = pixelType.Info();
            switch (pixelInfo.ComponentType) {

                case PixelType.ComponentUint16:
                    maximum = 65535;
                    break;

                case PixelType.ComponentUint32:
                    maximum = uint.MaxValue;
                    useG3Formatting = true;
                    break;

                case PixelType.ComponentFloat64:
                    minimum = null;
                    maximum = null;
                    useG3Formatting = true;
                    break;
            }

            m_viewModel.Minimum = minimum;
            m_viewModel.Maximum = maximum;
            m_viewModel.UseG3Formatting = useG3Formatting;

            #endregion

            #region Get visible maximum

            var visibleMaximum = m_viewModel.VisibleMaximum;
            // When the pixel type changes, the fallback maximum resets to the type's upper bound,
            // or to 1 for unbounded float data. For example, a change from 8-bit to 16-bit gives
            // 65535.
            if (m_lastPixelType != pixelType) {

                visibleMaximum = maximum ?? 1;
                m_lastPixelType = pixelType;
            }

            // Example: for Uint16 with a NaN request, the current 70000 is kept by Evaluate and
            // then clamped to 65535. A +Infinity request becomes Maximum (65535), because Evaluate
            // reads the bound that was just assigned above.
            var newVisibleNaximum = Evaluate(newVisibleMaximum, visibleMaximum);
            newVisibleNaximum = Clamp(newVisibleNaximum, minimum, maximum);

            // This must run before VisibleMaximum is assigned, because UpdateLayoutInformation
            // compares against the old value to skip writes when nothing changed.
            UpdateLayoutInformation(newVisibleNaximum);

            #endregion


            #region New visible maximum?

            m_viewModel.VisibleMaximum = newVisibleNaximum;
            // A null maximum (no value known for float data) leaves the gradient untouched.
            if (newVisibleNaximum.HasValue) {

                #region Update color ramp

                ColorGradient gradient;

                // With no input or with several inputs, there is no single channel gradient, so
                // the shared default is used.
                if (m_channelAdapter.SelectedInputs.Length != 1) {

                    gradient = IntensityAdapter.DefaultGradient;

                } else {

                    gradient = m_context.GetColorGradient(m_channelAdapter.SelectedInputs.FirstOrDefault());
                }

                m_viewModel.Gradient = gradient;

                #endregion
            }

            #endregion

            #region Update commands

            // The collection expression enumerates the iterator now, so the range availability and
            // the captured extrema reflect the state at this update.
            m_viewModel.CTFRangeCommands = [.. ExtractCTFRangeCommands()];

            #endregion
        }


        #endregion

        #region Layout information

        /// <summary>
        /// Saves the pixel type and the visible maximum under the view model Id. A null maximum
        /// removes the "maximum" key, so a later restore falls back to NaN.
        /// </summary>
        private void UpdateLayoutInformation(double? visibleMaximum)
        {
            if (m_viewModel.VisibleMaximum == visibleMaximum)
                return; // skip update; did not change

            var layout = m_layoutContainer.GetLayoutInformation(m_viewModel.Id)
                ?? new LayoutInformation();

            layout.SetAsPixelType("pixeltype", m_lastPixelType);

            if (visibleMaximum.HasValue) {
                layout.SetAsDouble("maximum", visibleMaximum.Value);
            } else {
                layout.Remove("maximum");
            }

            m_layoutContainer.SetLayoutInformation(m_viewModel.Id, layout);
        }


        #endregion

        #region ExtractCTFRangeCommands

        /// <summary>
        /// Yields color-range and data-range commands for every type, followed by presets chosen by
        /// m_lastPixelType. Each command's lambda captures the out values read here, so it applies
        /// the range as it was when the list was built. The commands stay disabled while their
        /// range is still being calculated.
        /// </summary>
        private IEnumerable<INamedCommand> ExtractCTFRangeCommands()
        {
            #region Color range

            bool rangeAvailable = m_context.GetColorScaleRange(m_channelAdapter.SelectedInputs, out double minimum, out double maximum);

            yield return NamedCommands.Create(rangeAvailable ? "Color range" : "Color range (calculating)", () => {
                UpdateModel(minimum, maximum);

            }, () => rangeAvailable);

            #endregion

            #region Data range

            bool dataRangeAvailable = m_context.GetDataRange(m_channelAdapter.SelectedInputs, out double dataMinimum, out double dataMaximum);

            yield return NamedCommands.Create(dataRangeAvailable ? "Data range" : "Data range (calculating)", () => {
                UpdateModel(dataMinimum, dataMaximum);

            }, () => dataRangeAvailable);

            #endregion

            // Pixel types not listed here get only the color and data range commands.
            switch (m_lastPixelType) {

                case PixelType.ComponentUint8:

                    yield return NamedCommands.Create("Full range", () => {
                        UpdateModel(0, (1uL << 8) - 1);
                    });

                    break;

                case PixelType.ComponentUint16:

                    yield return NamedCommands.Create("Full range", () => {
                        UpdateModel(0, (1uL << 16) - 1);
                    });

                    yield return NamedCommands.Noop("-");

                    yield return NamedCommands.Create("8 bit", () => {
                        UpdateModel(0, (1uL << 8) - 1);
                    });

                    yield return NamedCommands.Create("10 bit", () => {
                        // The 10, 12 and 14 bit presets pass 1024, 4096 and 16384, while the 8 and
                        // 16 bit presets pass 255 and 65535.
                        UpdateModel(0, 1uL << 10);
                    });

                    yield return NamedCommands.Create("12 bit", () => {
                        UpdateModel(0, 1uL << 12);
                    });

                    yield return NamedCommands.Create("14 bit", () => {
                        UpdateModel(0, 1uL << 14);
                    });

                    yield return NamedCommands.Create("16 bit", () => {
                        UpdateModel(0, (1uL << 16) - 1);
                    });

                    break;

                case PixelType.ComponentUint32:

                    yield return NamedCommands.Create("Full range", () => {
                        // (1uL << 32) - 1 is 4294967295, which equals the uint.MaxValue bound that
                        // UpdateModelOnUI clamps to for Uint32.
                        UpdateModel(0, (1uL << 32) - 1);
                    });

                    yield return NamedCommands.Noop("-");

                    yield return NamedCommands.Create("8 bit", () => {
                        UpdateModel(0, (1uL << 8) - 1);
                    });

                    yield return NamedCommands.Create("10 bit", () => {
                        UpdateModel(0, 1uL << 10);
                    });

                    yield return NamedCommands.Create("12 bit", () => {
                        UpdateModel(0, 1uL << 12);
                    });

                    yield return NamedCommands.Create("14 bit", () => {
                        UpdateModel(0, 1uL << 14);
                    });

                    yield return NamedCommands.Create("16 bit", () => {
                        UpdateModel(0, (1uL << 16) - 1);
                    });

                    yield return NamedCommands.Create("32 bit", () => {
                        UpdateModel(0, (1uL << 32) - 1);
                    });

                    break;

                case PixelType.ComponentFloat64:

                    yield return NamedCommands.Create("Normalized range (0 - 1)", () => {
                        UpdateModel(0, 1);
                    });

                    if (m_viewModel.HasFullVisibleRange) {

                        // diff is fixed when the list is built, but the lambda reads
                        // VisibleMaximum at click time. For example, a maximum of 2.0 gives diff
                        // 0.5, so a click sets 2.5 if the maximum has not changed. A zero maximum
                        // uses a step of 1 so the range still grows.
                        double diff = m_viewModel.VisibleMaximum.Value * 0.25;
                        if (diff == 0.0)
                            diff = 1.0;

                        yield return NamedCommands.Noop("-");

                        yield return NamedCommands.Create("Expand range (right)", () => {
                            UpdateModel(0, m_viewModel.VisibleMaximum.Value + diff);
                        });
                    }

                    break;
            }
        }


        #endregion

        #region Helper functions

        /// <summary>
        /// NaN returns the fallback value. +Infinity returns the current model Maximum, or 1 when
        /// the type is unbounded. Any other value is returned as given.
        /// </summary>
        private double? Evaluate(double value, double? defaultValue)
        {
            if (double.IsNaN(value))
                return defaultValue;

            if (double.IsPositiveInfinity(value))
                return m_viewModel.Maximum ?? 1;

            return value;
        }

        /// <summary>
        /// A null bound is skipped and a null value is returned unchanged. For example, 70000 with
        /// bounds 0..65535 gives 65535, and -3 gives 0.
        /// </summary>
        private double? Clamp(double? value, double? min, double? max)
        {
            if (value.HasValue) {

                if (min.HasValue)
                    value = Math.Max(value.Value, min.Value);

                if (max.HasValue)
                    value = Math.Min(value.Value, max.Value);
            }

            return value;
        }


        #endregion


        #endregion
    }
}
