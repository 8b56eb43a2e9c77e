/*
 * Offers automatic background correction with two settings, the threshold calculator and the
 * histogram bin count, and copies them into a ThresholdBackgroundSubtractFilter in createFilter.
 * Both methods use the index constants as property ids and as array positions, so the array passed
 * back must keep that order and those types.
 */
using System.Text;

using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;

namespace calnera.itkbridge.descriptors
{
  class ThresholdBackgroundSubtractFilterDescriptor : ImageFilterDescriptor
  {
    private static int BACKGROUND_CALCULATOR = 0;
    private static int HISTOGRAM_BINS = 1;

    public ThresholdBackgroundSubtractFilterDescriptor()
      : base("calnera.itkbridge.filters.ThresholdBackgroundSubtractFilter", "Background Correction Filter (Auto)", "Background Correction")
    {
      this.Description = "Subtract a constant value (background) from the image and rescale the intensity. The constant value is computed automatically for each channel from the histogram.";
    }

    public override Property[] createProperties()
    {
      Property[] props = new Property[2];

      // Otsu is only the initial choice; the user's selection arrives through
      // ThresholdCalculatorValue.
      props[(int)BACKGROUND_CALCULATOR] = new ThresholdCalculatorProperty((int)BACKGROUND_CALCULATOR, "Background Calculator", ThresholdCalculator.Otsu);
      props[(int)BACKGROUND_CALCULATOR].Description = ResourceStrings.GetString("ThresholdBackgroundSubtractFilter_BackgroundCalculator_Description");

      // The default of 33 lies inside the 16 to 2048 bins that the filter accepts.
      props[(int)HISTOGRAM_BINS] = new IntegerProperty((int)HISTOGRAM_BINS, "Histogram Bins", 33);
      props[(int)HISTOGRAM_BINS].Description = ResourceStrings.GetString("ThresholdBackgroundSubtractFilter_HistogramBins_Description");

      return props;
    }

    public override Filter createFilter(Property[] properties)
    {
      ThresholdBackgroundSubtractFilter f = new ThresholdBackgroundSubtractFilter();

      f.Calculator = (properties[(int)BACKGROUND_CALCULATOR] as ThresholdCalculatorProperty).ThresholdCalculatorValue;
      f.HistogramBins = (properties[(int)HISTOGRAM_BINS] as IntegerProperty).IntValue;

      return f;
    }
  }
}
