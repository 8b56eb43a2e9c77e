/*
 * Stores the per-bin counts of a histogram alongside the statistics it inherits. Merge adds
 * another histogram's counts bin by bin and folds in its statistics, and Clone reuses Merge on an
 * empty histogram of the same length and flags.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
	public class Histogram : Statistics
	{
		private readonly StatisticsEvaluationMode evaluationMode;

		private ulong[] values;

		private bool isScaled;

		/// <summary>
		/// Returns a copy, whereas GetArray hands out the live array, so writes through it change
		/// this histogram.
		/// </summary>
		public ulong[] Values => values.Clone() as ulong[];

		public bool IsScaled => isScaled;

		public StatisticsEvaluationMode EvaluationMode => evaluationMode;

		public Histogram(int histogramLength, StatisticsEvaluationMode evaluationMode, bool isScaled)
		{
			values = new ulong[histogramLength];
			this.evaluationMode = evaluationMode;
			this.isScaled = isScaled;
		}

		public ulong[] GetArray()
		{
			return values;
		}

		public void Merge(Histogram other)
		{
			// Both must share IsScaled and EvaluationMode, otherwise an ArgumentException is
			// thrown. Lengths may differ and only the common prefix is added: 256 and 4096 bins
			// add the first 256.
			if (isScaled != other.isScaled || evaluationMode != other.evaluationMode)
			{
				throw new ArgumentException("histograms must be of same scaling and evaluation mode");
			}

			int count = Math.Min(values.Length, other.values.Length);
			for (int i = 0; i < count; i++)
			{
				values[i] += other.values[i];
			}

			base.Merge(other);
		}

		public Histogram Clone()
		{
			Histogram histogram = new Histogram(values.Length, evaluationMode, isScaled);
			histogram.Merge(this);
			return histogram;
		}

		public override string ToString()
		{
			return string.Format("Min:{0:g} Max:{1:g} Mean:{2:g6}", Minimum, Maximum, Mean);
		}
	}
}
