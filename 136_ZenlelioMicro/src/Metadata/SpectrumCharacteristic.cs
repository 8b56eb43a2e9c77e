using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>A wavelength band from <see cref="Start"/> to <see cref="End"/> (nm).</summary>
    public struct SpectrumRange
    {
        public SpectrumRange(double start, double end)
        {
            this.Start = start;
            this.End = end;
        }

        public double Start { get; }

        public double End { get; }

        public override string ToString() => this.Start.ToString("R", CultureInfo.InvariantCulture) + "-" + this.End.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The wavelengths of a channel: one peak, or a list of bands. Stored as the elements <c>SinglePeak</c>
    /// and <c>Ranges</c> ("start-end" bands separated by commas).
    /// </summary>
    public class SpectrumCharacteristic : IXPersistable
    {
        public double SinglePeak { get; set; } = double.NaN;

        public List<SpectrumRange> Ranges { get; private set; } = new List<SpectrumRange>();

        public bool HasRanges => this.Ranges.Count > 0;

        /// <summary>The peak, else the mean of the band centres, else NaN; setting gives a single peak and drops the bands.</summary>
        public double SinglePeakOrMeanRangeValue
        {
            get
            {
                if (!double.IsNaN(this.SinglePeak))
                {
                    return this.SinglePeak;
                }

                return this.HasRanges ? this.Ranges.Average(r => (r.Start + r.End) / 2) : double.NaN;
            }

            set
            {
                this.SinglePeak = value;
                this.Ranges.Clear();
            }
        }

        public SpectrumCharacteristic Clone()
        {
            return new SpectrumCharacteristic { SinglePeak = this.SinglePeak, Ranges = new List<SpectrumRange>(this.Ranges) };
        }

        public void LoadFromXml(IXStorage st)
        {
            this.SinglePeak = st.GetElementValue("SinglePeak", double.NaN);
            this.Ranges.Clear();
            var ranges = st.GetElementValue("Ranges", string.Empty);
            foreach (var band in ranges.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var ends = band.Trim().Split('-');
                if (ends.Length == 2
                    && double.TryParse(ends[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var start)
                    && double.TryParse(ends[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var end))
                {
                    this.Ranges.Add(new SpectrumRange(start, end));
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveElement("SinglePeak");
            st.RemoveElement("Ranges");
            if (!double.IsNaN(this.SinglePeak))
            {
                st.SetElementValue("SinglePeak", this.SinglePeak);
            }

            if (this.HasRanges)
            {
                st.SetElementValue("Ranges", string.Join(",", this.Ranges.Select(r => r.ToString())));
            }
        }

        public override string ToString()
        {
            if (!double.IsNaN(this.SinglePeak))
            {
                return this.SinglePeak.ToString(CultureInfo.CurrentCulture) + " nm";
            }

            return this.HasRanges ? string.Join(", ", this.Ranges.Select(r => r.Start.ToString(CultureInfo.CurrentCulture) + "-" + r.End.ToString(CultureInfo.CurrentCulture) + " nm")) : string.Empty;
        }
    }
}
