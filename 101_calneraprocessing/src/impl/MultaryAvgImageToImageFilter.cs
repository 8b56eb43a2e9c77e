/*
 * Averages several input blocks voxel by voxel into one output, separately per pixel component.
 * The descriptor owns a thread-limit handler initialized to the processor count and passes its
 * current effective limit to each filter it creates. A filter is used in order: Initialize picks a
 * typed block processor and allocates one slot per component, BeginProcessing allocates a double
 * sum buffer per component over the output bounds, ProcessBlock adds one input block to the sums,
 * EndProcessing divides by the block count and writes the result, and Finish drops the processor
 * and buffers.
 */
namespace calnera.processing.impl;

using System;
using System.Threading.Tasks;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;

class MultaryAvgImageToImageFilterDescriptor : ProcessingObjectDescriptor
{
    private MultiThreadingHandler m_numberOfThreadsLimit = new MultiThreadingHandler();

    public MultaryAvgImageToImageFilterDescriptor()
    {
        Category = ProcessingObjectCategories.MultaryImageToImageCategory;
        Id = MultaryImageToImageIdentifiers.AvgFilterID;
        IntermediateLayers = ProcessingObjectDescriptor.DefaultImageLayers;

        m_numberOfThreadsLimit.InitializeNumberOfThreads();
    }

    public override ThreadLimit LimitNumberOfThreads(int numberOfThreads)
    {
        return m_numberOfThreadsLimit.LimitNumberOfThreads(numberOfThreads);
    }

    public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
    {
        // Settings are not used; the thread count is the handler's effective limit at creation
        // time, which is always at least 1.
        return new MultaryAvgImageToImageFilter(m_numberOfThreadsLimit.GetNumberOfThreadsLimit());
    }

    public override void ReleaseNumberOfThreadsLimit(ThreadLimit limit)
    {
        m_numberOfThreadsLimit.ReleaseNumberOfThreadsLimit(limit);
    }
}

public class MultaryAvgImageToImageFilter : MultaryImageToImageFilter
{
    private ParallelOptions m_parallelOptions;

    private BlockProcessor m_processor;
    private BlockBounds m_outputBounds;
    private double[][] m_sumBuffer;
    private int m_processedBlockCount;

    public MultaryAvgImageToImageFilter(int numberOfThreads)
    {
        m_parallelOptions = new ParallelOptions();
        // Zero or negative leaves MaxDegreeOfParallelism at its default, which does not bound
        // parallelism.
        if (numberOfThreads > 0)
        {
            m_parallelOptions.MaxDegreeOfParallelism = numberOfThreads;
        }
    }

    public void Initialize(PixelSize size, PixelType type)
    {
        var info = type.Info();
        m_sumBuffer = new double[info.ComponentCount][];
        // The sum buffers themselves are allocated later in BeginProcessing, once the output
        // bounds are known.
        m_processor = BlockProcessor.GetTypedProcessor(info.ComponentType);
    }

    public ProcessingProperties DetermineProperties(PixelSize size, PixelType type)
    {
        var pti = type.Info();
        int numComponents = pti.ComponentCount;
        // Each voxel needs one 8-byte double per component plus the input pixel: a 3-component,
        // 3-byte type gives 8*3+3 = 27 overall and 24 maximum. Kernel size 0 means no
        // neighbourhood is read.
        return new ProcessingProperties()
        {
            Kernel = new KernelSize(0),
            OverallVoxelSizeDuringProcessing = 8 * numComponents + pti.SizeInBytes,
            MaximumVoxelSizeDuringProcessing = 8 * numComponents,
            Supports3D = true,
            MinimumResolutionForDimension = 0
        };
    }

    public void BeginProcessing(BlockBounds outputBounds)
    {
        if (outputBounds.Volume <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(outputBounds));
        }

        m_outputBounds = outputBounds;

        // Buffers are replaced, so sums from an earlier run do not carry over; the block count is
        // reset with them.
        for (int c = 0; c < m_sumBuffer.Length; ++c)
        {
            m_sumBuffer[c] = new double[outputBounds.Volume];
        }

        m_processedBlockCount = 0;
    }

    public void ProcessBlock(ProcessingBlock input, IProgressMonitor monitor)
    {
        var inputTypeInfo = input.Type.Info();
        // The monitor's token lets the parallel summation stop early; cancellation is caught below
        // and not rethrown.
        m_parallelOptions.CancellationToken = monitor.Token;

        try
        {
            // Compound pixels are split: each component is extracted into a scratch array and
            // summed into its own buffer. Scalar pixels sum straight into buffer 0.
            if (inputTypeInfo is ICompoundPixelTypeInformation compoundTypeInfo)
            {
                var componentBuffer = compoundTypeInfo.ComponentType.Info().CreateArray(input.Bounds.Volume);
                for (int c = 0; c < m_sumBuffer.Length; ++c)
                {
                    /* Extract component data. */
                    compoundTypeInfo.ExtractComponent(input.Buffer, componentBuffer, compoundTypeInfo.GetComponent(c), 0);

                    /* Add it to the component's sum buffer. */
                    m_processor.SumTo(componentBuffer, input.Bounds, m_outputBounds, m_sumBuffer[c], m_parallelOptions);
                }
            }
            else
            {
                m_processor.SumTo(input.Buffer, input.Bounds, m_outputBounds, m_sumBuffer[0], m_parallelOptions);
            }
        }
        catch (OperationCanceledException) { }

        // This count is the divisor used in EndProcessing.
        ++m_processedBlockCount;

        monitor.Done();
    }

    public void EndProcessing(ProcessingBlock output, IProgressMonitor monitor)
    {
        monitor.BeginTask(2);
        m_parallelOptions.CancellationToken = monitor.Token;

        var outTypeInfo = output.Type.Info();

        /* Finish computing the averages for each component. */
        try
        {
            // If cancelled here, the method returns at once, skipping the copy, Worked, Done and
            // the buffer release.
            for (int c = 0; c < m_sumBuffer.Length; ++c)
            {
                var componentSumBuffer = m_sumBuffer[c];
                // Example: sums of 30 after 3 blocks become 10. With no processed blocks the
                // division is 0/0 and yields NaN.
                Parallel.For(0, componentSumBuffer.Length, m_parallelOptions, i => componentSumBuffer[i] /= m_processedBlockCount);
            }
        }
        catch (OperationCanceledException) { return; }

        monitor.Worked();

        try
        {
            if (outTypeInfo is ICompoundPixelTypeInformation compoundTypeInfo)
            {
                var outComponentPixelTypeInfo = compoundTypeInfo.ComponentType.Info();
                var componentBuffer = outComponentPixelTypeInfo.CreateArray(output.Bounds.Volume);
                for (int c = 0; c < m_sumBuffer.Length; ++c)
                {
                    /* Copy each computed average to the output buffer. */
                    var componentSumBuffer = m_sumBuffer[c];
                    // CopyTo converts the double averages into the component type over the output
                    // bounds; SetComponent then writes that component into the output buffer.
                    m_processor.CopyTo(m_outputBounds, componentSumBuffer, output.Bounds, componentBuffer, m_parallelOptions);
                    compoundTypeInfo.SetComponent(output.Buffer, componentBuffer, compoundTypeInfo.GetComponent(c));
                }
            }
            else
            {
                m_processor.CopyTo(m_outputBounds, m_sumBuffer[0], output.Bounds, output.Buffer, m_parallelOptions);
            }
        }
        catch (OperationCanceledException) { }

        // Buffers are released even after a cancelled copy; a new BeginProcessing allocates them
        // again.
        for (int c = 0; c < m_sumBuffer.Length; ++c)
        {
            m_sumBuffer[c] = null;
        }

        monitor.Done();
    }

    public void EndProcessing(IntermediateBlock output, IProgressMonitor monitor)
    {
        monitor.BeginTask(2);
        m_parallelOptions.CancellationToken = monitor.Token;

        /* Finish computing the averages for each component. */
        try
        {
            for (int c = 0; c < m_sumBuffer.Length; ++c)
            {
                var componentSumBuffer = m_sumBuffer[c];
                Parallel.For(0, componentSumBuffer.Length, m_parallelOptions, i => componentSumBuffer[i] /= m_processedBlockCount);
            }
        }
        catch (OperationCanceledException) { return; }

        monitor.Worked();

        /* Copy the computed averages to the output buffer. */
        try
        {
            // Only the first component's averages are copied into the intermediate block.
            m_processor.CopyTo(m_outputBounds, m_sumBuffer[0], output, 0, m_parallelOptions);
        }
        catch (OperationCanceledException) { }

        for (int c = 0; c < m_sumBuffer.Length; ++c)
        {
            m_sumBuffer[c] = null;
        }

        monitor.Done();
    }

    public void Finish()
    {
        // After this, Initialize has to be called again before the filter can be reused.
        m_processor = null;
        m_sumBuffer = null;
    }
}
