/*
 * Validates an RGB block and its label output, then hands the labeling to ProcessBlockCore, which
 * fills the labels and the object count. Property queries use the RGB image-to-label native entry
 * point.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
    partial class ItkRGBImageToLabelFilter : ItkProcessingObject, RGBImageToLabelFilter
    {
        public ItkRGBImageToLabelFilterIds Id;

        unsafe public virtual void ProcessBlock(RGBProcessingBlock input, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor)
        {
            if (input == null || input.Buffer == null)
                throw new ArgumentNullException(nameof(input));
            if (output == null || output.Buffer == null)
                throw new ArgumentNullException(nameof(output));
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));
            if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "input1 buffer");
            if (output.Buffer.Length < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "output buffer");
            // objectCount is assigned before the call so that it has a value on every path.
            // ProcessBlockCore receives it as out and must set it again.
            objectCount = 0;

            ProcessBlockCore(input, output, out objectCount, monitor);
        }

        protected override int DetermineProperties(IntPtr settings, ref NativeMethods.ProcessingProperties props) => NativeMethods.ITKDetermineRGBImageToLabelProperties(Id, settings, ref props);
    }
}
