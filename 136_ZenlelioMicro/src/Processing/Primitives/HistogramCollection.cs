/*
 * Holds a list of histograms, with a deep Clone and a ToString that summarizes all of them.
 */
using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Processing.Primitives
{
	public class HistogramCollection : ObservableCollection<Histogram>
	{
		public HistogramCollection()
		{
		}

		/// <summary>
		/// Copies the items of the other collection into this one; the histogram objects themselves
		/// are shared.
		/// </summary>
		public HistogramCollection(ObservableCollection<Histogram> other)
			: base(other)
		{
		}

		public HistogramCollection Clone()
		{
			HistogramCollection histogramCollection = new HistogramCollection();
			foreach (Histogram item in this)
			{
				histogramCollection.Add(item.Clone());
			}

			return histogramCollection;
		}

		public override string ToString()
		{
			if (Count > 0)
			{
				double minimum = base[0].Minimum;
				double maximum = base[0].Maximum;
				double mean = base[0].Mean;
				for (int i = 1; i < Count; i++)
				{
					minimum = Math.Min(base[i].Minimum, minimum);
					maximum = Math.Max(base[i].Maximum, maximum);
					mean += base[i].Mean;
				}

				// The mean is the plain average of the per-histogram means, not weighted by sample
				// count: means 10 and 20 give 15. A histogram without data reports NaN, which
				// carries into all three results.
				mean /= (double)Count;
				return string.Format("Min:{0:g} Max:{1:g} Mean:{2:g6}", minimum, maximum, mean);
			}

			return base.ToString();
		}
	}
}
