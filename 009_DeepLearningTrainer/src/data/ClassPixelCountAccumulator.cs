using System.Threading;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// Counts the sampled label pixels of each class (label 0 to the class count); pixels with the
    /// ignore label or another value are not counted. Pixels may be added from many threads at once.
    /// </summary>
    public class ClassPixelCountAccumulator
    {
        private readonly long[] m_counts;
        private readonly int m_ignoreLabel;

        public ClassPixelCountAccumulator(int classCount, int ignoreLabel)
        {
            m_counts = new long[classCount + 1];
            m_ignoreLabel = ignoreLabel;
        }

        public void AddPixel(int label)
        {
            if (label == m_ignoreLabel || label < 0 || label >= m_counts.Length)
                return;
            Interlocked.Increment(ref m_counts[label]);
        }
    }
}
