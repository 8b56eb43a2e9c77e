using System;
using System.Linq;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class AutomaticCannyFilter
    {
        /// <summary>
        /// Canny edges of the image smoothed by a Gaussian of the variance; the hysteresis
        /// thresholds of each channel are LowerThresholdScale and UpperThresholdScale times its
        /// median (UseMedian) or mean intensity, read from its histogram of HistogramBins bins.
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            ItkFilterReference* reference = ItkFilterReference.Create(ImageToImageIdentifiers.CannyEdgeDetectionID);
            ItkFilterReference.Get(reference).SettingsOfData = pixels =>
            {
                double level = UseMedian ? Median(pixels) : pixels.Cast<object>().Average(Convert.ToDouble);
                return new IProcessingSettings[]
                {
                    new CannyEdgeDetectionSettings { Diameter = KernelSize.SigmaToSize(Math.Sqrt(GaussianVariance)), LowerThreshold = LowerThresholdScale * level, UpperThreshold = UpperThresholdScale * level, Minimum = double.NaN, Maximum = double.NaN }
                };
            };
            return reference;
        }

        /// <summary>The upper edge of the histogram bin that holds the middle pixel.</summary>
        private double Median(Array pixels)
        {
            double[] values = pixels.Cast<object>().Select(Convert.ToDouble).ToArray();
            double minimum = values.Min(), maximum = values.Max();
            if (maximum <= minimum)
                return maximum;
            double width = (maximum - minimum) / HistogramBins;
            var histogram = new long[HistogramBins];
            foreach (double v in values)
                histogram[Math.Min(HistogramBins - 1, (int)((v - minimum) / width))]++;
            long count = 0;
            for (int bin = 0; bin < HistogramBins; bin++)
            {
                count += histogram[bin];
                if (2 * count >= values.Length)
                    return minimum + (bin + 1) * width;
            }
            return maximum;
        }
    }
}
