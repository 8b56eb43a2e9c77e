/*
 * Declares the P/Invoke entry points of the ProcessingITK native library. Each filter family has a
 * Determine…Properties call, which fills a ProcessingProperties struct for a filter id and a
 * settings pointer. It also has Process… calls, which read ProcessingBlock inputs and write an
 * output block, an intermediate block, a result pointer or a count, reporting through the progress
 * and cancel delegates. The Determine and Process calls return an int code. The thread functions
 * read and set the library's global thread counts.
 */
using System;
using System.Runtime.InteropServices;
using static calnera.processing.itk.NativeMethods;

namespace calnera.processing.itk
{
    internal partial class NativeMethods
    {
        /// <summary>
        /// Every import below binds to this library name, so renaming the native binary means
        /// changing only this constant.
        /// </summary>
        private const string DLLName = "ProcessingITK";

        /// <summary>
        /// Hands a logging delegate to native code, which receives its messages marshaled as UTF-8
        /// per itk_logger_t. Only managed references keep a delegate alive, so the caller must hold
        /// it as long as native code may call it.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKInit(itk_logger_t logger);

        #region image evaluation filter
        /// <summary>
        /// Fills the caller's properties struct in place through ref for the given filter id. The
        /// settings argument is a raw pointer, such as the one UnmanagedSettings.Run passes to its
        /// callback, so it is valid only while that callback runs.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKDetermineImageEvaluationProperties(
            ItkImageEvaluationFilterIds processorId,
            nint settings,
            ref ProcessingProperties properties);

        /// <summary>
        /// Evaluates only regionToEvaluate, which is passed by value, while the input block is
        /// passed by reference. The result argument is an untyped pointer, so the managed side must
        /// pass memory laid out as the chosen filter expects.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKProcessImageEvaluation(
            ItkImageEvaluationFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            BlockBounds regionToEvaluate,
            nint result,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);

        /// <summary>
        /// Same as ITKProcessImageEvaluation with an extra mask block between the region and the
        /// result. P/Invoke maps parameters by position, so this order must match the native
        /// signature exactly.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKMaskedProcessImageEvaluation(
            ItkImageEvaluationFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            BlockBounds regionToEvaluate,
            ref ProcessingBlock mask,
            nint result,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);
        #endregion

        #region binary data evaluator
        /// <summary>
        /// Properties query for two-input evaluations, keyed by the binary evaluation id enum.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKDetermineBinaryImageEvaluationProperties(
            ItkBinaryImageEvaluationFilterIds processorId,
            nint settings,
            ref ProcessingProperties properties);

        /// <summary>
        /// Evaluates two input blocks over a single region; both blocks are passed by reference.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKProcessBinaryImageEvaluation(
            ItkBinaryImageEvaluationFilterIds processorId,
            nint settings,
            ref ProcessingBlock input1,
            ref ProcessingBlock input2,
            BlockBounds regionToEvaluate,
            nint result,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);
        #endregion

        /// <summary>
        /// Passes the histogram struct by reference, so the native side works on the caller's copy
        /// rather than on a temporary.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern void ITKDeleteEvaluationHistogram(ref ItkImageEvaluations.Histogram histogram);

        #region image to distance map
        [DllImport(DLLName)]
        internal static extern int ITKDetermineImageToDistanceMapProperties(
            ItkImageToDistanceMapFilterIds processorId,
            nint settings,
            ref ProcessingProperties properties);

        /// <summary>
        /// Input and output are both passed by reference, so anything the native side writes into
        /// output is visible after the call.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKProcessImageToDistanceMap(
            ItkImageToDistanceMapFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            ref ProcessingBlock output,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);
        #endregion

        #region image to image
        [DllImport(DLLName)]
        internal static extern int ITKDetermineImageToImageProperties(
            ItkImageToImageFilterIds processorId,
            nint settings,
            ref ProcessingProperties properties);

        [DllImport(DLLName)]
        internal static extern int ITKProcessImageToImage(
            ItkImageToImageFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            ref ProcessingBlock output,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);

        /// <summary>
        /// Variant that writes into an IntermediateBlock, whose float buffer carries layerCount and
        /// layerSize alongside its bounds, in place of a plain output block.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKProcessImageToImageWithIntermediateSteps(
            ItkImageToImageFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            ref IntermediateBlock output,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);
        #endregion

        #region binary filter
        [DllImport(DLLName)]
        internal static extern int ITKDetermineBinaryImageToImageProperties(
            ItkBinaryImageToImageFilterIds processorId,
            nint settings,
            ref ProcessingProperties properties);

        /// <summary>
        /// Combines input1 and input2 into output; the two inputs are separate blocks passed in
        /// that order.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKProcessBinaryImageToImage(
            ItkBinaryImageToImageFilterIds processorId,
            nint settings,
            ref ProcessingBlock input1,
            ref ProcessingBlock input2,
            ref ProcessingBlock output,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);

        [DllImport(DLLName)]
        internal static extern int ITKProcessBinaryImageToImageWithIntermediateSteps(
            ItkBinaryImageToImageFilterIds processorId,
            nint settings,
            ref ProcessingBlock input1,
            ref ProcessingBlock input2,
            ref IntermediateBlock output,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);
        #endregion

        #region image to label mapping
        [DllImport(DLLName)]
        internal static extern int ITKDetermineImageToLabelProperties(
            ItkImageToLabelFilterIds processorId,
            nint settings,
            ref ProcessingProperties properties);

        /// <summary>
        /// Besides the output block, native code writes a value back into the caller's long through
        /// count.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKProcessImageToLabel(
            ItkImageToLabelFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            ref ProcessingBlock output,
            ref long count,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);

        /// <summary>
        /// Intermediate-steps variant; count is still returned through the ref parameter.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKProcessImageToLabelWithIntermediateSteps(
            ItkImageToLabelFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            ref IntermediateBlock output,
            ref long count,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);
        #endregion

        #region seeded image to label mapping
        [DllImport(DLLName)]
        internal static extern int ITKDetermineSeededImageToLabelProperties(
            ItkSeededImageToLabelFilterIds processorId,
            nint settings,
            ref ProcessingProperties properties);

        /// <summary>
        /// Seeds arrive as a second ProcessingBlock placed between the input and the output.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKProcessSeededImageToLabel(
            ItkSeededImageToLabelFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            ref ProcessingBlock seeds,
            ref ProcessingBlock output,
            ref long count,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);

        [DllImport(DLLName)]
        internal static extern int ITKProcessSeededImageToLabelWithIntermediateSteps(
            ItkSeededImageToLabelFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            ref ProcessingBlock seeds,
            ref IntermediateBlock output,
            ref long count,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);
        #endregion

        [DllImport(DLLName)]
        internal static extern int ITKDetermineRGBImageToLabelProperties(
            ItkRGBImageToLabelFilterIds processorId,
            nint settings,
            ref ProcessingProperties properties);

        [DllImport(DLLName)]
        internal static extern int ITKProcessRGBImageToLabel(
            ItkRGBImageToLabelFilterIds processorId,
            nint settings,
            ref ProcessingBlock input,
            ref ProcessingBlock output,
            ref long count,
            itk_progress_handler_t progress,
            itk_cancel_source_t cancellation);

        #region multi threading
        /// <summary>
        /// Reads the global default thread count; together with the maximum getter, it gives the
        /// pair that ITKSetNumberOfThreads sets.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern int ITKGetGlobalDefaultNumberOfThreads();

        [DllImport(DLLName)]
        internal static extern int ITKGetGlobalMaximumNumberOfThreads();

        /// <summary>
        /// Sets both global values in one call, so changing only one of them still requires passing
        /// the current value of the other, for example from the getters above.
        /// </summary>
        [DllImport(DLLName)]
        internal static extern void ITKSetNumberOfThreads(int globalDefault, int globalMaximum);
        #endregion
    }
}
