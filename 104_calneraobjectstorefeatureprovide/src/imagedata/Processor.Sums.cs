namespace calnera.objectstore.featureprovider.imagedata
{
    /// <summary>
    /// The accumulating half of Processor: each method adds the pixels first..last (both
    /// inclusive, as the scanline runs and buffer ranges of the callers give them) of the data set
    /// by SetData. Threshold variants take only pixels above the threshold.
    /// </summary>
    internal partial class Processor<TPixel>
    {
        private unsafe double Value(int index) => data[index * m_componentCount].AverageGrayValue;

        public unsafe void Sum(int first, int last)
        {
            for (int i = first; i <= last; i++)
            {
                m_sum += Value(i);
                m_count++;
            }
        }

        public unsafe void SumTh(int first, int last)
        {
            for (int i = first; i <= last; i++)
            {
                double v = Value(i);
                if (v > m_threshold)
                {
                    m_sum += v;
                    m_count++;
                }
            }
        }

        public unsafe void SumMinMax(int first, int last)
        {
            for (int i = first; i <= last; i++)
            {
                double v = Value(i);
                m_sum += v;
                m_count++;
                if (v < m_min) m_min = v;
                if (v > m_max) m_max = v;
            }
        }

        public unsafe void SumSquaredMinMax(int first, int last)
        {
            for (int i = first; i <= last; i++)
            {
                double v = Value(i);
                m_sum += v;
                m_sumSquared += v * v;
                m_count++;
                if (v < m_min) m_min = v;
                if (v > m_max) m_max = v;
            }
        }

        public unsafe void SumMinMaxTh(int first, int last)
        {
            for (int i = first; i <= last; i++)
            {
                double v = Value(i);
                if (v > m_threshold)
                {
                    m_sum += v;
                    m_count++;
                    if (v < m_min) m_min = v;
                    if (v > m_max) m_max = v;
                }
            }
        }
    }
}
