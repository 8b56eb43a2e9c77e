using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// The validation mean IoU of each finished epoch of a training, in epoch order, with the best
    /// and the last epoch.
    /// </summary>
    public class EpochMeanIoUList
    {
        /// <summary>Epochs averaged on either side of an epoch by <see cref="CreateSmoothData"/>.</summary>
        private const int SmoothRadius = 2;

        private readonly List<int> m_epochs = new List<int>();
        private readonly List<double> m_values = new List<double>();
        private readonly object m_sync = new object();

        public IEnumerable<double> Values
        {
            get { lock (m_sync) return m_values.ToArray(); }
        }

        /// <summary>The index of the highest value (the first one on a tie); -1 when empty.</summary>
        public int BestIndex { get; private set; } = -1;

        public int BestEpoch { get; private set; }

        public double BestMeanIoU { get; private set; }

        public int LastEpoch { get; private set; }

        public double LastMeanIoU { get; private set; }

        public void Add(int epoch, double meanIoU)
        {
            lock (m_sync)
            {
                m_epochs.Add(epoch);
                m_values.Add(meanIoU);
                LastEpoch = epoch;
                LastMeanIoU = meanIoU;
                if (BestIndex < 0 || meanIoU > BestMeanIoU)
                {
                    BestIndex = m_values.Count - 1;
                    BestEpoch = epoch;
                    BestMeanIoU = meanIoU;
                }
            }
        }

        /// <summary>
        /// A copy whose values are the mean over each epoch and up to <see cref="SmoothRadius"/>
        /// epochs on either side, so the chart shows the trend; best and last come from the
        /// smoothed values.
        /// </summary>
        public Task<EpochMeanIoUList> CreateSmoothData()
        {
            int[] epochs;
            double[] values;
            lock (m_sync)
            {
                epochs = m_epochs.ToArray();
                values = m_values.ToArray();
            }
            return Task.Run(() =>
            {
                var smooth = new EpochMeanIoUList();
                for (int i = 0; i < values.Length; i++)
                {
                    int from = System.Math.Max(0, i - SmoothRadius);
                    int to = System.Math.Min(values.Length - 1, i + SmoothRadius);
                    smooth.Add(epochs[i], values.Skip(from).Take(to - from + 1).Average());
                }
                return smooth;
            });
        }
    }
}
