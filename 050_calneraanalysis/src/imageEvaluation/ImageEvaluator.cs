/*
 * Estimates kernel extent and per-voxel memory cost for the legacy evaluators, and counts pixel
 * intensities into fixed bins. The static helper maps each LegacyEvaluator to a kernel size and to
 * byte counts per voxel. LegacyEvaluationRequest carries those derived figures together with the
 * storage, extent, channel and frame of one evaluation. LegacyHistogramCalculator is built from a
 * pixel type and a value range. It is then fed one ProcessingBlock at a time through AddPixels and
 * turned into a Histogram by GetEvaluation.
 */
using calnera.processing.settings;
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.processing.execution;
using System;
using System.Collections.Concurrent;
using System.Linq;
using calnera.processing.data;
using calnera.processing;

namespace calnera.analysis.imageEvaluation
{
    internal static class LegacyProcessingPropertiesHolder
    {
        /// <summary>
        /// The settings object must match the evaluator kind, MembraneEnhancementSettings or
        /// ObjectnessMeasureSettings, because the cast result is dereferenced directly. Evaluators
        /// without a spatial neighbourhood get a kernel of 1.
        /// </summary>
        public static KernelSize GetKernel(LegacyEvaluator evaluator, IProcessingSettings settings, PixelSize pixelSize)
        {
            switch (evaluator)
            {
                case LegacyEvaluator.MembraneEnhancement:
                    var membraneEnhancementSettings = settings as MembraneEnhancementSettings;
                    // Both widths are doubled before conversion. The kernel then takes the larger
                    // of the two sizes on each axis plus 2 voxels, so a membrane size of 5 and a
                    // gap size of 9 on one axis give 11.
                    var membrane = KernelSize.FromDiameter(pixelSize, membraneEnhancementSettings!.MembraneWidth * 2);
                    var gap = KernelSize.FromDiameter(pixelSize, membraneEnhancementSettings!.MaxGapSize * 2);
                    return new KernelSize(Math.Max(membrane.SizeX, gap.SizeX) + 2, Math.Max(membrane.SizeY, gap.SizeY) + 2, Math.Max(membrane.SizeZ, gap.SizeZ) + 2);
                case LegacyEvaluator.ObjectnessMeasure:
                    var objectnessMeasureSettings = settings as ObjectnessMeasureSettings;
                    // MaxSigma is passed as the diameter unchanged, without the doubling used for
                    // membranes.
                    return KernelSize.FromDiameter(pixelSize, objectnessMeasureSettings!.MaxSigma);
                default:
                    return new KernelSize(1);
            }
        }

        /// <summary>
        /// Estimates the bytes held per voxel during evaluation: the pixel bytes of the read block
        /// plus fixed amounts for intermediate buffers, as the trailing notes break down. For a
        /// 2-byte pixel type, membrane enhancement gives 6 + 32 + 48 + 216 = 302 and auto threshold
        /// gives 2 + 4 + 8 + 2 = 16. Unlisted evaluators cost only the pixel itself.
        /// </summary>
        public static Int32 GetEvaluatorOverallVoxelSize(LegacyEvaluator evaluator, PixelType pixelType)
        {
            switch (evaluator)
            {
                case LegacyEvaluator.MembraneEnhancement:
                    return pixelType.Info().SizeInBytes * 3 + 32 + 48 + 216;  // read block + double processing block + replica + 3D processing
                case LegacyEvaluator.ObjectnessMeasure:
                    return pixelType.Info().SizeInBytes * 3 + 8 + 24 + 48;    // read block + double processing block + replica + 3D processing
                case LegacyEvaluator.AutoThreshold:
                    return pixelType.Info().SizeInBytes + 4 + 8 + 2;          // read block + input (double) + histogram + binary result
                default:
                    return pixelType.Info().SizeInBytes;
            }
        }

        /// <summary>
        /// Yields the same figure as GetEvaluatorOverallVoxelSize for every evaluator.
        /// </summary>
        public static Int32 GetFilterOverallVoxelSize(LegacyEvaluator evaluator, PixelType pixelType)
        {
            switch (evaluator)
            {
                case LegacyEvaluator.MembraneEnhancement:
                    return pixelType.Info().SizeInBytes * 3 + 32 + 48 + 216;  // read block + double processing block + replica + 3D processing
                case LegacyEvaluator.ObjectnessMeasure:
                    return pixelType.Info().SizeInBytes * 3 + 8 + 24 + 48;    // read block + double processing block + replica + 3D processing
                case LegacyEvaluator.AutoThreshold:
                    return pixelType.Info().SizeInBytes + 4 + 8 + 2;          // read block + input (double) + histogram + binary result
                default:
                    return pixelType.Info().SizeInBytes;
            }
        }

        /// <summary>
        /// Counts only the largest intermediate buffer per voxel, so the result depends on the
        /// pixel type only in the default case.
        /// </summary>
        public static Int32 GetFilterMaximumVoxelSize(LegacyEvaluator evaluator, PixelType pixelType)
        {
            switch (evaluator)
            {
                case LegacyEvaluator.MembraneEnhancement:
                    return 216;  // replica + 3D processing
                case LegacyEvaluator.ObjectnessMeasure:
                    return 48;    // replica + 3D processing
                case LegacyEvaluator.AutoThreshold:
                    return 4;
                default:
                    return pixelType.Info().SizeInBytes;
            }
        }
    }

    /// <summary>
    /// Groups the inputs of one legacy evaluation with the kernel size and per-voxel byte figures
    /// that LegacyProcessingPropertiesHolder computes.
    /// </summary>
    internal class LegacyEvaluationRequest
    {
        public string EvaluatorId;
        public IProcessingSettings[] Settings;
        public ProcessingFlags EvaluationFlags;
        public VoxelStorage Storage;
        public Extent Extent;
        public ChannelIdentifier Channel;
        public Int32 Frame;
        public Int32 EvaluatorOverallVoxelSizeDuringProcessing;
        public Int32 FilterOverallVoxelSizeDuringProcessing;
        public Int32 FilterMaximumVoxelSizeDuringProcessing;
        public KernelSize FilterKernelSize;
    }

    internal class LegacyHistogramCalculator
    {
        /// <summary>
        /// m_scale maps a value's offset from m_minValue to a bin index. The constructor sets it
        /// once to (bins - 1) / range, which puts m_minValue in bin 0 and m_maxValue in the last
        /// bin.
        /// </summary>
        private Double m_minValue, m_maxValue, m_scale;
        private Int64[] m_frequencies;

        public Double MinValue { get { return m_minValue; } }

        public Double MaxValue { get { return m_maxValue; } }

        public Double ValueRange { get { return m_maxValue - m_minValue; } }

        public Int32 Count { get { return m_frequencies.Length; } }

        public Int64 GetFrequency(Int32 i)
        {
            return m_frequencies[i];
        }

        /// <summary>
        /// Truncates toward zero and then clamps, so values below MinValue land in bin 0 and values
        /// above MaxValue land in the last bin. For UInt8 over 0..255 the scale is 1, and 37.9 maps
        /// to bin 37.
        /// </summary>
        public Int32 GetBinIndex(Double value)
        {
            Int32 i = (Int32)((value - m_minValue) * m_scale);
            if (i < 0)
            {
                return 0;
            }

            if (i >= Count)
            {
                return Count - 1;
            }

            return i;
        }

        /// <summary>
        /// Inverts the bin mapping by spreading the range evenly over bins - 1 steps, so index 0
        /// returns MinValue and the last index returns MaxValue.
        /// </summary>
        public Double GetValue(Int32 i)
        {
            return m_minValue + (ValueRange * i) / (m_frequencies.Length - 1);
        }

        /// <summary>
        /// Returns null when T is not Histogram or one of its base types. The histogram is handed
        /// the calculator's frequency array reference.
        /// </summary>
        public T? GetEvaluation<T>() where T : class
        {
            var data = new Histogram();
            data.Minimum = MinValue;
            data.Maximum = MaxValue;
            data.Frequencies = m_frequencies;
            data.NumberOfBins = m_frequencies.Length;
            return data as T;
        }

        public LegacyHistogramCalculator(PixelType pixelType, Double minValue, Double maxValue)
            : base()
        {
            m_minValue = minValue;
            m_maxValue = maxValue;
            Double range = (maxValue - minValue);
            // Integer types get one bin per integer value in the range, so UInt16 over 100..1099
            // gives 1000 bins. UInt32 ranges of 65535 or more, and all Real data, are spread over
            // 65535 bins, where one bin can cover several values.
            switch (pixelType)
            {
                case PixelType.UInt8:
                    m_frequencies = new Int64[(Int32)(range) + 1];
                    break;
                case PixelType.UInt16:
                    m_frequencies = new Int64[(Int32)(range) + 1];
                    break;
                case PixelType.UInt32:
                    if (range < 65535)
                    {
                        m_frequencies = new Int64[(Int32)(range) + 1];
                    }
                    else
                    {
                        m_frequencies = new Int64[65535];
                    }
                    break;
                case PixelType.Real:
                    m_frequencies = new Int64[65535];
                    break;
            }
            m_scale = (m_frequencies.Length - 1) / range;
        }

        /// <summary>
        /// Pixel types other than the four listed add nothing. The buffer must be an array whose
        /// element type matches block.Type.
        /// </summary>
        public void AddPixels(ProcessingBlock block)
        {
            switch (block.Type)
            {
                case PixelType.UInt8:
                    AddPixels<Byte>(block.Buffer as Byte[]);
                    break;
                case PixelType.UInt16:
                    AddPixels<UInt16>(block.Buffer as UInt16[]);
                    break;
                case PixelType.UInt32:
                    AddPixels<UInt32>(block.Buffer as UInt32[]);
                    break;
                case PixelType.Real:
                    AddPixels<float>(block.Buffer as float[]);
                    break;
            }
        }

        /// <summary>
        /// Converts each pixel to double through the converter for its element type and increments
        /// the clamped bin. Out-of-range values therefore pile up in the end bins instead of being
        /// dropped.
        /// </summary>
        void AddPixels<PixelType>(PixelType[] pixels)
        {
            IPixelTypeConverter<PixelType> converter = PixelTypeConverter.GetConverter<PixelType>();
            for (Int32 i = 0; i < pixels.Length; i++)
            {
                var val = GetBinIndex(converter.ToDouble(pixels[i]));
                m_frequencies[val]++;
            }
        }
    }
}
