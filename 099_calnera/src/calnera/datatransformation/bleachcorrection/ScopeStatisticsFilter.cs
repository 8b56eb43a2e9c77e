using calnera.browser;
using calnera.ImageAbstraction;
using System;

namespace calnera.datatransformation.bleachcorrection
{
    public partial class ScopeStatisticsFilter
    {
        /// <summary>
        /// The mean and the count of the tile's samples; with a threshold only the samples at or
        /// above it count (the background below it is left out).
        /// </summary>
        unsafe private void autoCalcAvg(DataBufferPtr source, ScopeStatistics result)
        {
            DataBuffer* buffer = source;
            long samples = (long)buffer->Width * buffer->Height;
            double threshold = m_threshold ?? double.MinValue;
            double sum = 0;
            ulong count = 0;
            for (long i = 0; i < samples; i++)
            {
                double value;
                switch (buffer->PixelType)
                {
                    case PixelType.UInt8: value = ((byte*)buffer->Data)[i]; break;
                    case PixelType.UInt16: value = ((ushort*)buffer->Data)[i]; break;
                    case PixelType.UInt32: value = ((uint*)buffer->Data)[i]; break;
                    case PixelType.Float32: value = ((float*)buffer->Data)[i]; break;
                    default: throw new NotSupportedException("The statistics take gray-value channels only, not " + buffer->PixelType + ".");
                }
                if (value >= threshold)
                {
                    sum += value;
                    count++;
                }
            }
            result.Count = count;
            result.Mean = count == 0 ? 0 : sum / count;
        }
    }
}
