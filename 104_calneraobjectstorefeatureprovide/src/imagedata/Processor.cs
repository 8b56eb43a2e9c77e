/*
 * Implements IProcessor for one unmanaged pixel type. It keeps a typed pointer into a caller's
 * buffer plus a running minimum, maximum, sum, sum of squares and count, which GetResult copies
 * into a new ProcessorResult.
 */
using calnera.ImageAbstraction;
using System;

namespace calnera.objectstore.featureprovider.imagedata
{
    internal partial class Processor<TPixel> : IProcessor
        where TPixel : unmanaged, IPixel<TPixel>
    {
        private int m_componentCount;
        private int m_componentIndex;

        private unsafe TPixel* data;
        /// <summary>
        /// Minimum and maximum start at the opposite infinities so the first value replaces both; a
        /// result read before any value is seen carries these infinities.
        /// </summary>
        private double m_min = double.PositiveInfinity;
        private double m_max = double.NegativeInfinity;
        private double m_threshold = 0.0;
        private double m_sum = 0.0;
        private double m_sumSquared = 0.0;
        private long m_count = 0;

        public Processor(int componentCount, int componentIndex)
        {
            m_componentCount = componentCount;
            m_componentIndex = componentIndex;
        }

        public unsafe void SetData(IntPtr data)
        {
            // Pointer arithmetic on TPixel* moves componentIndex whole elements, so for a compound
            // pixel the pointer lands on the selected component of the first pixel.
            this.data = (TPixel*)data.ToPointer() + m_componentIndex;
        }

        public double Threshold
        {
            get { return m_threshold; }
            set { m_threshold = value; }
        }

        public ProcessorResult GetResult()
        {
            return new ProcessorResult
            {
                Min = m_min,
                Max = m_max,
                Sum = m_sum,
                SumSquared = m_sumSquared,
                Count = m_count
            };
        }

        /// <summary>
        /// Only forgets the pointer; the buffer itself stays with whoever passed it to SetData.
        /// </summary>
        public unsafe void Dispose()
        {
            data = null;
        }
    }
}
