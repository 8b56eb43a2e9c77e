/*
 * Static entry points that run one registered processing object over whole blocks of data in a
 * single call. The object is found by its ID in the global registry and cast to the filter kind
 * the entry point expects; a missing descriptor and a failed cast both raise the same generic
 * exception. Each filter is initialized with the pixel size taken from an input block's bounds and
 * a pixel type, processes the block, and is finished. If any step throws, Finish is skipped, but
 * the thread limit is still released.
 */
using System;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.processing.execution
{
    /// <summary>
    /// Every entry point follows the same pattern: look up the descriptor, register the thread
    /// limit, create an instance, run the filter, and release the limit in finally.
    /// </summary>
    public static class ProcessingExecutor
    {
        /// <summary>
        /// Runs an evaluation filter over regionToEvaluate of input and returns the evaluations of
        /// type TEvaluation. With numberOfThreads at -1 no limit is registered, so for descriptors
        /// that keep a MultiThreadingHandler the instance gets whatever limit is currently active,
        /// which may include limits registered by other concurrent calls.
        /// </summary>
        public static TEvaluation[] Evaluate<TEvaluation>(string evaluatorID, IProcessingSettings[] settings, ProcessingBlock input, BlockBounds regionToEvaluate, IProgressMonitor monitor, int numberOfThreads = -1)
            where TEvaluation : ImageEvaluation
        {
            var descriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(evaluatorID);
            if (descriptor == null)
                throw new Exception("Necessary processor could not be loaded");

            // The limit is registered before the instance is created, so the instance takes it as
            // its thread count.
            var limit = descriptor.LimitNumberOfThreads(numberOfThreads);
            try
            {
                // The as cast yields null when the descriptor creates a different filter kind,
                // which is then reported as a load failure.
                var imageEvaluationFilter = descriptor.CreateInstance(settings) as ImageEvaluationFilter;
                if (imageEvaluationFilter == null)
                    throw new Exception("Necessary processor could not be loaded");

                // Initialize has to run before ProcessBlock; pixel size and type come from the
                // input block itself.
                imageEvaluationFilter.Initialize(new PixelSize(input.Bounds.PixelSizeX, input.Bounds.PixelSizeY, input.Bounds.PixelSizeZ), input.Type);
                var result = imageEvaluationFilter.ProcessBlock(input, regionToEvaluate, monitor);
                imageEvaluationFilter.Finish();

                // A null result is passed through as null rather than as an empty array.
                if (result == null)
                    return null;

                // OfType drops every evaluation that is not a TEvaluation, so the array can be
                // shorter than the filter's result.
                return result.OfType<TEvaluation>().ToArray();
            }
            finally
            {
                // Runs even when creation or processing throws, so a limit registered here does
                // not stay active and keep lowering the thread count of later instances.
                descriptor.ReleaseNumberOfThreadsLimit(limit);
            }
        }

        /// <summary>
        /// Same as the overload above, but the filter also receives a mask block, passed to
        /// ProcessBlock together with the region.
        /// </summary>
        public static TEvaluation[] Evaluate<TEvaluation>(string evaluatorID, IProcessingSettings[] settings, ProcessingBlock input, BlockBounds regionToEvaluate, MaskProcessingBlock mask, IProgressMonitor monitor, int numberOfThreads = -1)
            where TEvaluation : ImageEvaluation
        {
            var descriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(evaluatorID);
            if (descriptor == null)
                throw new Exception("Necessary processor could not be loaded");

            var limit = descriptor.LimitNumberOfThreads(numberOfThreads);
            try
            {
                var imageEvaluationFilter = descriptor.CreateInstance(settings) as ImageEvaluationFilter;
                if (imageEvaluationFilter == null)
                    throw new Exception("Necessary processor could not be loaded");

                imageEvaluationFilter.Initialize(new PixelSize(input.Bounds.PixelSizeX, input.Bounds.PixelSizeY, input.Bounds.PixelSizeZ), input.Type);
                var result = imageEvaluationFilter.ProcessBlock(input, regionToEvaluate, mask, monitor);
                imageEvaluationFilter.Finish();

                if (result == null)
                    return null;

                return result.OfType<TEvaluation>().ToArray();
            }
            finally
            {
                descriptor.ReleaseNumberOfThreadsLimit(limit);
            }
        }

        /// <summary>
        /// Takes a single settings object, which is wrapped into a one-element array for
        /// CreateInstance.
        /// </summary>
        public static void ProcessImageToDistanceMap(string imageToDistanceID, IProcessingSettings settings, ProcessingBlock input, DistanceMapProcessingBlock output, IProgressMonitor monitor, int numberOfThreads = -1)
        {
            var descriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(imageToDistanceID);
            if (descriptor == null)
                throw new Exception("Necessary processor could not be loaded");

            var limit = descriptor.LimitNumberOfThreads(numberOfThreads);
            try
            {
                var IImageToDistanceMapFilter = descriptor.CreateInstance(new[] { settings }) as ImageToDistanceMapFilter;
                if (IImageToDistanceMapFilter == null)
                    throw new Exception("Necessary processor could not be loaded");

                IImageToDistanceMapFilter.Initialize(new PixelSize(input.Bounds.PixelSizeX, input.Bounds.PixelSizeY, input.Bounds.PixelSizeZ), input.Type);
                // Writes into the caller-supplied distance map block; nothing is returned.
                IImageToDistanceMapFilter.ProcessBlock(input, output, monitor);
                IImageToDistanceMapFilter.Finish();
            }
            finally
            {
                descriptor.ReleaseNumberOfThreadsLimit(limit);
            }
        }

        /// <summary>
        /// The filter fills the caller's output block in place; no result is returned.
        /// </summary>
        public static void ProcessImageToImage(string imageToImageID, IProcessingSettings[] settings, ProcessingBlock input, ProcessingBlock output, IProgressMonitor monitor, int numberOfThreads = -1)
        {
            var descriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(imageToImageID);
            if (descriptor == null)
                throw new Exception("Necessary processor could not be loaded");

            var limit = descriptor.LimitNumberOfThreads(numberOfThreads);
            try
            {
                var imageToImageFilter = descriptor.CreateInstance(settings) as ImageToImageFilter;
                if (imageToImageFilter == null)
                    throw new Exception("Necessary processor could not be loaded");

                imageToImageFilter.Initialize(new PixelSize(input.Bounds.PixelSizeX, input.Bounds.PixelSizeY, input.Bounds.PixelSizeZ), input.Type);
                imageToImageFilter.ProcessBlock(input, output, monitor);
                imageToImageFilter.Finish();
            }
            finally
            {
                descriptor.ReleaseNumberOfThreadsLimit(limit);
            }
        }

        public static void ProcessBinaryImageToImage(string binaryImageToImageID, IProcessingSettings[] settings, ProcessingBlock input1, ProcessingBlock input2, ProcessingBlock output, IProgressMonitor monitor, int numberOfThreads = -1)
        {
            var descriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(binaryImageToImageID);
            if (descriptor == null)
                throw new Exception("Necessary processor could not be loaded");

            var limit = descriptor.LimitNumberOfThreads(numberOfThreads);
            try
            {
                var IBinaryImageToImageFilter = descriptor.CreateInstance(settings) as BinaryImageToImageFilter;
                if (IBinaryImageToImageFilter == null)
                    throw new Exception("Necessary processor could not be loaded");

                // Only input1 supplies pixel size and type for initialization; input2 is not
                // consulted here.
                IBinaryImageToImageFilter.Initialize(new PixelSize(input1.Bounds.PixelSizeX, input1.Bounds.PixelSizeY, input1.Bounds.PixelSizeZ), input1.Type);
                IBinaryImageToImageFilter.ProcessBlock(input1, input2, output, monitor);
                IBinaryImageToImageFilter.Finish();
            }
            finally
            {
                descriptor.ReleaseNumberOfThreadsLimit(limit);
            }
        }

        /// <summary>
        /// objectCount is set by the filter's ProcessBlock; if an exception escapes, the caller
        /// gets the exception and no count.
        /// </summary>
        public static void ProcessImageToLabel(string imageToLabelID, IProcessingSettings[] settings, ProcessingBlock input, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor, int numberOfThreads = -1)
        {
            var descriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(imageToLabelID);
            if (descriptor == null)
                throw new Exception("Necessary processor could not be loaded");

            var limit = descriptor.LimitNumberOfThreads(numberOfThreads);
            try
            {
                var imageToLabelFilter = descriptor.CreateInstance(settings) as ImageToLabelFilter;
                if (imageToLabelFilter == null)
                    throw new Exception("Necessary processor could not be loaded");

                imageToLabelFilter.Initialize(new PixelSize(input.Bounds.PixelSizeX, input.Bounds.PixelSizeY, input.Bounds.PixelSizeZ), input.Type);
                imageToLabelFilter.ProcessBlock(input, output, out objectCount, monitor);
                imageToLabelFilter.Finish();
            }
            finally
            {
                descriptor.ReleaseNumberOfThreadsLimit(limit);
            }
        }

        public static void ProcessRGBImageToLabel(string rgbImageToLabelID, IProcessingSettings[] settings, RGBProcessingBlock input, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor, int numberOfThreads = -1)
        {
            var descriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(rgbImageToLabelID);
            if (descriptor == null)
                throw new Exception("Necessary processor could not be loaded");

            var limit = descriptor.LimitNumberOfThreads(numberOfThreads);
            try
            {
                var imageToLabelFilter = descriptor.CreateInstance(settings) as RGBImageToLabelFilter;
                if (imageToLabelFilter == null)
                    throw new Exception("Necessary processor could not be loaded");

                // The pixel type is fixed to Bgr24 here instead of being read from the input
                // block.
                imageToLabelFilter.Initialize(new PixelSize(input.Bounds.PixelSizeX, input.Bounds.PixelSizeY, input.Bounds.PixelSizeZ), PixelType.Bgr24);
                imageToLabelFilter.ProcessBlock(input, output, out objectCount, monitor);
                imageToLabelFilter.Finish();
            }
            finally
            {
                // As in every entry point, this release pairs with the LimitNumberOfThreads call
                // made before the try.
                descriptor.ReleaseNumberOfThreadsLimit(limit);
            }
        }

    }
}
