/*
 * Keeps an intensity view model's value limits, visible range, histogram, color gradient and
 * preset range commands in step with the preview context, the selected channel inputs and an
 * optional pixel-component selection. Construction, context changes, channel and component
 * selection changes, the view model's UpdateCTFRange callback and every preset command all call
 * UpdateModel. UpdateModel hands the requested bounds to an EventThrottle, whose callback runs
 * UpdateModelOnUI through BrowserUI.RunAsync. A NaN bound keeps the current visible value, and an
 * infinite bound snaps to the model's limit. The chosen range is saved in the layout container
 * under the view model's Id, so a later adapter for the same Id restores it.
 */
using calnera.browser.commands;
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.ui.preview;
// using calnera.analysis.ui.preview.viewmodels; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.utils;
using calnera.ImageAbstraction;
using calnera.processing.data;

using Vision.Wpf.Controls;

namespace calnera.analysis.ui.wpf.adapters
{
  public class IntensityAdapter : IDisposable
  {

    /// <summary>
    /// Keys for the pixel type and visible bounds stored in the layout information; the constructor
    /// reads them and UpdateLayoutInformation writes them.
    /// </summary>
    public const string LAYOUT_PIXELTYPE = "pixeltype";
    public const string LAYOUT_MINIMUM = "minimum";
    public const string LAYOUT_MAXIMUM = "maximum";

    /// <summary>
    /// Used when the selection does not hold exactly one input; both control points share one
    /// color, so the gradient is flat.
    /// </summary>
    public static readonly ColorGradient DefaultGradient = new ColorGradient()
    {
      ControlPoints = new[]
      {
        new GradientPoint(System.Drawing.Color.DeepSkyBlue, 0.0F),
        new GradientPoint(System.Drawing.Color.DeepSkyBlue, 1.0F),
      },
    };

    private readonly IPreviewContext m_context;
    private readonly IntensityPropertyModelBase m_viewModel;
    private readonly OptionsPropertyModel<IPixelTypeComponent> m_componentModel;
    private readonly IInputAdapter m_channelAdapter;
    private readonly IPropertyViewLayoutContainer m_layoutContainer;
    private readonly EventThrottle<Extrema> m_updateModelEventThrottle;
    private bool m_isDisposed;
    /// <summary>
    /// The (PixelType)(-1) marker means no type yet, the same value UpdateModelOnUI gets when the
    /// context cannot supply a type; a mismatch with the current type triggers a reset of the
    /// visible range to the type's limits.
    /// </summary>
    private PixelType m_lastPixelType = (PixelType)(-1);

    public IntensityAdapter(IPreviewContext context, IntensityPropertyModelBase viewModel, IInputAdapter channelAdapter, IPropertyViewLayoutContainer layoutContainer, OptionsPropertyModel<IPixelTypeComponent> componentModel = null)
    {
      m_context = context;
      m_viewModel = viewModel;
      m_componentModel = componentModel;
      m_channelAdapter = channelAdapter;
      m_layoutContainer = layoutContainer;
      // Every range request goes through this throttle rather than updating the view model
      // directly.
      m_updateModelEventThrottle = new EventThrottle<Extrema>(OnUpdateModelThrottled);

      // Lets the view model send a user-chosen range back through the same throttled path.
      m_viewModel.UpdateCTFRange = UpdateCTFRange;

      m_context.ContextChanged += ContextChanged;
      m_channelAdapter.ViewModel.PropertyChanged += ChannelAdapterChanged;
      if (m_componentModel != null)
      {
        m_componentModel.PropertyChanged += ComponentChanged;
      }

      // NaN means keep the current value in Evaluate, so bounds absent from the layout leave the
      // view model's visible range alone.
      double minimum = double.NaN;
      double maximum = double.NaN;

      var layout = m_layoutContainer.GetLayoutInformation(viewModel.Id);
      if (layout != null)
      {
        if (layout.GetAsPixelType(LAYOUT_PIXELTYPE, out var pixelType))
        {
          // Restoring the saved type means the first update sees no type change when the context
          // reports the same type, so missing bounds are not reset to the type's limits.
          m_lastPixelType = pixelType;
        }
        if (layout.GetAsDouble(LAYOUT_MINIMUM, out var tempMinimum))
        {
          minimum = tempMinimum;
        }
        if (layout.GetAsDouble(LAYOUT_MAXIMUM, out var tempMaximum))
        {
          maximum = tempMaximum;
        }
      }

      UpdateModel(minimum, maximum);
    }

    #region IDisposable
    public void Dispose()
    {
      Dispose(true); GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing)
    {
      // The flag makes a repeated Dispose do nothing.
      if (!m_isDisposed)
      {
        if (disposing)
        {
          m_context.ContextChanged -= ContextChanged;
          m_channelAdapter.ViewModel.PropertyChanged -= ChannelAdapterChanged;
          if (m_componentModel != null)
          {
            m_componentModel.PropertyChanged -= ComponentChanged;
          }

          m_updateModelEventThrottle?.Dispose();
        }
        m_isDisposed = true;
      }

    }
    #endregion

    private void UpdateCTFRange(IntensityPropertyModelBase model, double minimum, double maximum)
    {
      UpdateModel(minimum, maximum);
    }

    private void ContextChanged(Object sender, ContextChangedEventArgs e)
    {
      // Only these three changes refresh; NaN bounds keep the visible range but recompute limits,
      // histogram and gradient.
      switch (e.Change)
      {
        case ContextChange.ViewerContext:
        case ContextChange.ColorSettings:
        case ContextChange.HistogramData:
          UpdateModel(double.NaN, double.NaN);
          break;
      }
    }

    private void ChannelAdapterChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "SelectedTypedOptions")
      {
        UpdateModel(double.NaN, double.NaN);
      }
    }

    private void ComponentChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(OptionsPropertyModel<IPixelTypeComponent>.SelectedTypedOption))
      {
        var component = m_componentModel.SelectedTypedOption?.Value;
        // For intensity, hue or saturation components the infinities make Evaluate snap the
        // visible range to the full limits; any other component keeps the current range.
        var isFixedRange = component != null && (component.IsIntensity || component.IsHue || component.IsSaturation);
        UpdateModel(isFixedRange ? double.NegativeInfinity : double.NaN, isFixedRange ? double.PositiveInfinity : double.NaN);
      }
    }

    private void UpdateModel(double newVisibleMinimum = double.NaN, double newVisibleMaximum = double.NaN)
    {
      // Bounds are packed into Extrema and given to the throttle, which later calls
      // OnUpdateModelThrottled.
      m_updateModelEventThrottle.SetEventArgs(new Extrema() { Minimum = newVisibleMinimum, Maximum = newVisibleMaximum });
    }

    private void OnUpdateModelThrottled(Extrema e)
    {
      BrowserUI.RunAsync<double, double>(UpdateModelOnUI, e.Minimum, e.Maximum);
    }

    private void UpdateModelOnUI(double newVisibleMinimum, double newVisibleMaximum)
    {
      // Uses the first selected input's type; if the context returns the (PixelType)(-1) marker,
      // the last known type is used instead.
      var pixelType = m_context.GetPixelType(m_channelAdapter.SelectedInputs.FirstOrDefault());
      if (pixelType == (PixelType)(-1))
      {
        pixelType = m_lastPixelType;
      }

      var isHue = m_componentModel?.SelectedTypedOption?.Value?.IsHue ?? false;
      var isSaturation = m_componentModel?.SelectedTypedOption?.Value?.IsSaturation ?? false;
      var isIntensity = m_componentModel?.SelectedTypedOption?.Value?.IsIntensity ?? false;

      // These 0..255 defaults stay for any component type the switch below does not list.
      double? min = 0;
      double? max = 255;

      var visibleMinimum = m_viewModel.VisibleMinimum;
      var visibleMaximum = m_viewModel.VisibleMaximum;

      // Set for saturation, UInt32 and Float components, whose values are fractional or very
      // large.
      var isG3 = false;

      if (isHue)
      {
        max = 360;
      }
      else if (isSaturation)
      {
        max = 1;

        isG3 = true;
      }
      else
      {
        // Limits depend only on the component type of the pixel type.
        switch (pixelType.Info().ComponentType)
        {
          case PixelType.UInt16:
            max = 65535;
            break;
          case PixelType.UInt32:
            max = uint.MaxValue;
            isG3 = true;
            break;
          case PixelType.Float:
            // Float has no limits; null makes Clamp skip both sides.
            min = null;
            max = null;
            isG3 = true;
            break;
        }
      }

      // Limits are set before Evaluate runs, so infinite requests resolve against the new limits;
      // for hue, Evaluate turns -inf and +inf into 0 and 360.
      m_viewModel.Minimum = min;
      m_viewModel.Maximum = max;
      m_viewModel.UseG3Formatting = isG3;

      // Runs on a pixel-type change and resets the visible range to the type's limits. With no
      // limits (Float) that reset is 0..1.
      if (m_lastPixelType != pixelType)
      {
        // Example: switching from UInt8 to UInt16 makes the fallback range 0..65535 before the
        // requested bounds are applied.
        visibleMinimum = min ?? 0;
        visibleMaximum = max ?? 1;

        m_lastPixelType = pixelType;
      }

      // NaN takes the fallback from above, infinities take the limits, finite values pass through.
      var visibleMinimum2 = Evaluate(newVisibleMinimum, visibleMinimum);
      var visibleMaximum2 = Evaluate(newVisibleMaximum, visibleMaximum);

      // Example: a UInt8 request of -10..300 becomes 0..255; Float values pass unchanged.
      visibleMinimum2 = Clamp(visibleMinimum2, min, max);
      visibleMaximum2 = Clamp(visibleMaximum2, min, max);

      // Runs before SetRange, so it compares with the view model's visible range as it was before
      // this update.
      UpdateLayoutInformation(visibleMinimum2, visibleMaximum2);

      if (visibleMinimum2.HasValue && visibleMaximum2.HasValue)
      {
        // Histogram data is fetched only for plain channel data; hue, saturation and intensity
        // components, or a missing histogram, give a range without data.
        if (!(isHue || isSaturation || isIntensity) && m_context.GetHistogram(m_channelAdapter.SelectedInputs, visibleMinimum2.Value, visibleMaximum2.Value, out var data))
        {
          m_viewModel.SetRange(visibleMinimum2.Value, visibleMaximum2.Value, data);
        }
        else
        {
          m_viewModel.SetRange(visibleMinimum2.Value, visibleMaximum2.Value, null);
        }

        if (m_channelAdapter.SelectedInputs.Length == 1)
        {
          var gradient = m_context.GetColorGradient(m_channelAdapter.SelectedInputs.FirstOrDefault(), m_componentModel?.SelectedTypedOption?.Value);

          // Crops the gradient to the visible part of the color scale. Example: color scale 0..100
          // and visible 25..75 give pos1 0.25 and pos2 0.75; hue and saturation keep the whole
          // gradient.
          if (m_viewModel.HasFullVisibleRange && visibleMaximum2.Value > visibleMinimum2.Value && !isHue && !isSaturation && m_context.GetColorScaleRange(m_channelAdapter.SelectedInputs, out var minimum, out var maximum) && maximum > minimum)
          {
            var diff = maximum - minimum;
            var pos1 = (visibleMinimum2.Value - minimum) / diff;
            var pos2 = (visibleMaximum2.Value - minimum) / diff;

            gradient = InputAdapter.ExtractGradient(gradient, pos1, pos2);
          }

          m_viewModel.Gradient = gradient;
        }
        else
        {
          m_viewModel.Gradient = DefaultGradient;
        }
      }

      // ToArray runs the iterator now, so labels and availability reflect the context at this
      // moment.
      m_viewModel.CTFRangeCommands = ExtractCTFRangeCommands().ToArray();
    }

    private void UpdateLayoutInformation(double? visibleMinimum, double? visibleMaximum)
    {
      if (m_viewModel.VisibleMinimum != visibleMinimum || m_viewModel.VisibleMaximum != visibleMaximum)
      {
        // Other entries of an existing layout are kept; a new one is created when none exists.
        var layout = m_layoutContainer.GetLayoutInformation(m_viewModel.Id) ?? new LayoutInformation();

        // m_lastPixelType has already been updated to the current type by UpdateModelOnUI.
        layout.SetAsPixelType(LAYOUT_PIXELTYPE, m_lastPixelType);

        if (visibleMinimum.HasValue)
        {
          layout.SetAsDouble(LAYOUT_MINIMUM, visibleMinimum.Value);
        }
        else
        {
          // Removing the key makes the constructor read NaN for this bound later.
          layout.Remove(LAYOUT_MINIMUM);
        }

        if (visibleMaximum.HasValue)
        {
          layout.SetAsDouble(LAYOUT_MAXIMUM, visibleMaximum.Value);
        }
        else
        {
          layout.Remove(LAYOUT_MAXIMUM);
        }

        m_layoutContainer.SetLayoutInformation(m_viewModel.Id, layout);
      }
    }

    private IEnumerable<INamedCommand> ExtractCTFRangeCommands()
    {
      // Hue and saturation get only one fixed full-range command and nothing else.
      if (m_componentModel?.SelectedTypedOption?.Value?.IsHue ?? false)
      {
        yield return NamedCommands.Create("Full range", () => UpdateModel(0, 360));
        yield break;
      }

      if (m_componentModel?.SelectedTypedOption?.Value?.IsSaturation ?? false)
      {
        yield return NamedCommands.Create("Full range", () => UpdateModel(0, 1));
        yield break;
      }

      // Availability is captured when the list is built; while the context has no range yet, the
      // command is disabled and labelled as calculating, and it applies the bounds read at build
      // time.
      if (!(m_componentModel?.SelectedTypedOption?.Value?.IsIntensity ?? false))
      {
        var colorRangeAvailable = m_context.GetColorScaleRange(m_channelAdapter.SelectedInputs, out var colorMinimum, out var colorMaximum);
        yield return NamedCommands.Create(colorRangeAvailable ? "Color range" : "Color range (calculating)", () => UpdateModel(colorMinimum, colorMaximum), () => colorRangeAvailable);

        var dataRangeAvailable = m_context.GetDataRange(m_channelAdapter.SelectedInputs, out var dataMinimum, out var dataMaximum);
        yield return NamedCommands.Create(dataRangeAvailable ? "Data range" : "Data range (calculating)", () => UpdateModel(dataMinimum, dataMaximum), () => dataRangeAvailable);
      }

      // Presets follow the current pixel type; each bit-depth preset requests 0 up to the listed
      // bound, e.g. "12 bit" gives 0..4096.
      switch (m_lastPixelType.Info().ComponentType)
      {
        case PixelType.UInt8:
          yield return NamedCommands.Create("Full range", () => UpdateModel(0, 255));
          break;
        case PixelType.UInt16:
          yield return NamedCommands.Create("Full range", () => UpdateModel(0, 65535));

          yield return NamedCommands.Noop("-");

          yield return NamedCommands.Create("8 bit", () => UpdateModel(0, 255));
          yield return NamedCommands.Create("10 bit", () => UpdateModel(0, 1024));
          yield return NamedCommands.Create("12 bit", () => UpdateModel(0, 4096));
          yield return NamedCommands.Create("14 bit", () => UpdateModel(0, 16384));
          yield return NamedCommands.Create("16 bit", () => UpdateModel(0, 65535));
          break;
        case PixelType.UInt32:
          yield return NamedCommands.Create("Full range", () => UpdateModel(0, uint.MaxValue));

          yield return NamedCommands.Noop("-");

          yield return NamedCommands.Create("8 bit", () => UpdateModel(0, 255));
          yield return NamedCommands.Create("10 bit", () => UpdateModel(0, 1024));
          yield return NamedCommands.Create("12 bit", () => UpdateModel(0, 4096));
          yield return NamedCommands.Create("14 bit", () => UpdateModel(0, 16384));
          yield return NamedCommands.Create("16 bit", () => UpdateModel(0, 65535));
          yield return NamedCommands.Create("32 bit", () => UpdateModel(0, uint.MaxValue));
          break;
        case PixelType.Float:
          yield return NamedCommands.Create("Normalized range (0 - 1)", () => UpdateModel(0, 1));

          if (m_viewModel.HasFullVisibleRange)
          {
            // The step is a quarter of the visible width, fixed when the list is built, and 1 for
            // zero width. Example: visible 2..6 gives 1, so "Expand range (left)" requests 1..6.
            var diff = (m_viewModel.VisibleMaximum.Value - m_viewModel.VisibleMinimum.Value) * 0.25;
            if (diff == 0)
            {
              diff = 1;
            }

            yield return NamedCommands.Noop("-");

            // The lambdas read the visible bounds when the command is invoked, not when it was
            // built.
            yield return NamedCommands.Create("Expand range (left)", () => UpdateModel(m_viewModel.VisibleMinimum.Value - diff, m_viewModel.VisibleMaximum.Value));
            yield return NamedCommands.Create("Expand range (right)", () => UpdateModel(m_viewModel.VisibleMinimum.Value, m_viewModel.VisibleMaximum.Value + diff));
            yield return NamedCommands.Create("Expand range (left and right)", () => UpdateModel(m_viewModel.VisibleMinimum.Value - diff, m_viewModel.VisibleMaximum.Value + diff));
          }
          break;
      }
    }

    /// <summary>
    /// Maps a requested bound to a visible value: NaN returns the fallback, infinities return the
    /// limits, finite values pass through.
    /// </summary>
    private double? Evaluate(double value, double? defaultValue)
    {
      if (double.IsNaN(value))
      {
        return defaultValue;
      }
      else if (double.IsNegativeInfinity(value))
      {
        // With no limit, as for Float, the infinities become 0 and 1.
        return m_viewModel.Minimum ?? 0;
      }
      else if (double.IsPositiveInfinity(value))
      {
        return m_viewModel.Maximum ?? 1;
      }
      else
      {
        return value;
      }
    }

    /// <summary>
    /// A null value stays null, and each missing limit leaves that side unclamped; the minimum is
    /// applied before the maximum.
    /// </summary>
    private double? Clamp(double? value, double? min, double? max)
    {
      if (value.HasValue)
      {
        if (min.HasValue)
        {
          value = Math.Max(value.Value, min.Value);
        }
        if (max.HasValue)
        {
          value = Math.Min(value.Value, max.Value);
        }
      }

      return value;
    }
  }
}
