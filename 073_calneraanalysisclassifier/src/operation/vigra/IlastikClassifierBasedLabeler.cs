/*
 * Labels image blocks by running a classifier through VigraRunner with a VigraConfiguration.
 * ProcessingPropertiesCore derives the padding kernel, memory figures and GPU information from the
 * configuration and the computation devices. Run grows each block by the kernel, clips it to the
 * storage's usable data, reads the requested channels into a temporary buffer and passes it to
 * Label. Label writes class labels for just the block into an 8-bit buffer. That buffer is handed
 * back through the request as MultiClassLabelInformation and disposed by
 * FreeAdditionalLabelInformation. Changing Configuration or ScikitComputationDevices clears the
 * buffered processing properties so they are recomputed.
 */
using System;
using System.Drawing;
using System.Linq;
using calnera.analysis.classifier.classifier.model;
// using calnera.analysis.classifier.classifier.model.config;
// using calnera.analysis.classifier.classifier.ilastikPixel;
// using calnera.analysis.classifier.classifier.model.pathSelection;
using calnera.analysis.classifier.classifier.runner;
// using calnera.analysis.classifier.file;
// using calnera.analysis.classifier.file.info;
// using calnera.analysis.classifier.logging;
using calnera.analysis.classifier.model;
// using calnera.analysis.classifier.model.config;
// using calnera.analysis.classifier.model.generator;
// using calnera.analysis.classifier.model.info;
// using calnera.analysis.classifier.model.pathSelection;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.labelers;
using calnera.ImageAbstraction;
using calnera.processing.execution;
using calnera.processing.settings;
// using AnalysisEventMessages = calnera.analysis.classifier.logging.AnalysisEventMessages; (unused; the type exists nowhere)
using Microsoft.Extensions.Logging;

namespace calnera.analysis.classifier.operation.vigra
{
    public class IlastikClassifierBasedLabeler : Labeler
    {
        /// <summary>
        /// Connected-segmentation settings are used, and connectivity is taken from the analysis
        /// preferences when the object is constructed.
        /// </summary>
        public IlastikClassifierBasedLabeler()
        {

            m_settings = new ConnectedSegmentationSettings();
            Connectivity = calnera.analysis.preferences.AnalysisPreferences.Get().Connectivity;
        }

        private IMLComputationDevices computationDevices;
        private VigraConfiguration m_configuration;
        public VigraConfiguration Configuration
        {
            get { return m_configuration; }
            // Clearing the buffer makes the next ProcessingProperties call derive the kernel and
            // memory sizes from this configuration.
            set
            {
                m_configuration = value;
                CleanProcessingPropertiesBuffer();
            }
        }

        internal IMLComputationDevices ScikitComputationDevices
        {
            get { return computationDevices; }
            // The devices feed the GPU information in ProcessingPropertiesCore, so replacing them
            // also clears the buffered properties.
            set
            {
                computationDevices = value;
                CleanProcessingPropertiesBuffer();
            }
        }

        /// <summary>
        /// Combines border, memory and GPU needs into one ProcessingProperties. The devices
        /// property is dereferenced unconditionally when the GPU information is added.
        /// </summary>
        protected override ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType)
        {
            ProcessingProperties processingProperties = new ProcessingProperties();

            var neededBorder = VigraRunner.GetBorderSize(Configuration);

            double maxDownsampleCorrection = 2.0;
            // Each border axis is doubled and truncated to int. For example, a Y border of 4
            // becomes a kernel extent of 8.
            processingProperties.Kernel = new KernelSize(
                (int)(neededBorder.X * maxDownsampleCorrection),
                (int)(neededBorder.Y * maxDownsampleCorrection),
                (int)(neededBorder.Z * maxDownsampleCorrection));
            // The value reported is never smaller than 4 bytes, the size of a float.
            processingProperties.MaximumVoxelSizeDuringProcessing = Math.Max(sizeof(float), VigraRunner.GetMaximumPixelSize(Configuration));

            // The per-voxel total is the input pixel bytes plus 8 for uint64 labels, 2 for short
            // label markers and the runner's requirement. A 1-byte input gives 11 bytes plus the
            // runner figure.
            processingProperties.OverallVoxelSizeDuringProcessing =
                  pixelType.Info().SizeInBytes
                + sizeof(double) + /*Segmented labels (uint64)*/ 2 /*label markers (short)*/
                + VigraRunner.GetRequiredMemoryPerPixel(Configuration);

            processingProperties.MinimumResolutionForDimension = 1;

            // The IPL device and its GPU flag are passed to the helper, which is called regardless
            // of whether a GPU is used.
            IlastikOperationsHelper.AddNecessaryGPUInfoToProps(Configuration, processingProperties, ScikitComputationDevices.IplDevice, ScikitComputationDevices.IsIplUsingGPU);

            return processingProperties;
        }

        /// <summary>
        /// Steps 1 to 3 and unknown steps cost nothing. Only step 4 reports 2.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step)
        {
            switch (step)
            {
                case 1:
                    return 0.0; // Clear (restore borders)
                case 2:
                    return 0.0; // Label
                case 3:
                    return 0.0; // Remove border segmentation
                case 4:
                    return 2; // Copy volume
                default:
                    return 0.0;
            }
        }


        /// <summary>
        /// Anything that is not MultiClassLabelInformation is ignored. After disposal,
        /// OutputBuffers is null, which makes repeated calls harmless.
        /// </summary>
        public override void FreeAdditionalLabelInformation(object additionalLabelInformation)
        {
            var info = additionalLabelInformation as MultiClassLabelInformation;

            if (info != null)
            {
                if (info.OutputBuffers != null)
                {
                    foreach (var buffer in info.OutputBuffers)
                    {
                        buffer.Dispose();
                    }
                }

                info.OutputBuffers = null;
            }
        }


        /// <summary>
        /// Runs classification for one block. Storage and channels are validated but Configuration
        /// is not checked here. The read region is sized and clipped, the channels are read, Label
        /// is called, and any exception is logged and returned as an error result.
        /// </summary>
        public override OperationResult Run(LabelerRequest request, IProgressMonitor monitor)
        {
            if (request.InputVoxelStorage == null || request.InputVoxelStorage.IsClosed)
                return OperationResult.Error("Missing voxel storage");

            if (request.Channels == null)
                return OperationResult.Error("Missing channels");
            
            monitor.BeginTask(1f);

            // Expand block region if needed
            var outputRegion = request.Block.Region;
            // The padded region must overlap these combined usable bounds for all channels,
            // otherwise the block is rejected.
            var allRegion = request.InputVoxelStorage.GetUsableDataBoundsForChannels(request.InputVoxelStorage.Extent.Channels).ToImageRegion();

            // Calculate image region needed for read
            var properties = ProcessingProperties(request.InputVoxelStorage.Extent.PixelSize, request.InputVoxelStorage.Extent.PixelType);
            // The block is grown by the kernel radius on each axis, and the result is then
            // replaced by its overlap with the usable data.
            var readRegion = ImageRegion.Expand(outputRegion, properties.Kernel.RadiusX, properties.Kernel.RadiusY, properties.Kernel.RadiusZ);
            if (!allRegion.Intersects(readRegion, out readRegion))
                return OperationResult.Error("Invalid image region");

            bool wasExpanded = false;
            // This keeps at least 2r+1 voxels per axis after clipping. For example, radius 4 and
            // height 6 need 9, so the region grows by 3.
            if (readRegion.Width < 2*properties.Kernel.RadiusX + 1)
            {
                readRegion = ImageRegion.Expand(readRegion, 2 * properties.Kernel.RadiusX + 1 - readRegion.Width, 0, 0);
                wasExpanded = true;
            }

            if (readRegion.Height < 2 * properties.Kernel.RadiusY + 1)
            {
                readRegion = ImageRegion.Expand(readRegion, 0, 2 * properties.Kernel.RadiusY + 1 - readRegion.Height, 0);
                wasExpanded = true;
            }

            // A single-slice region is left alone in Z, so 2D data keeps a depth of 1.
            if (readRegion.Depth != 1 && readRegion.Depth < 2 * properties.Kernel.RadiusZ + 1)
            {
                readRegion = ImageRegion.Expand(readRegion, 0, 0, 2 * properties.Kernel.RadiusZ + 1 - readRegion.Depth);
                wasExpanded = true;
            }

            if (wasExpanded)
                readRegion = readRegion.MaintainMinimumDimensionSize(properties.MinimumResolutionForDimension);

            // Final clipping uses only the first extent channel's usable bounds.
            var usableBounds = request.InputVoxelStorage.GetUsableDataBoundsForChannel(request.InputVoxelStorage.Extent.Channels[0]);

            // read extended bounds for filtering
            Rectangle rectReadRegion = new Rectangle(readRegion.Left, readRegion.Top, readRegion.Width, readRegion.Height);

            // Clip xy plane to usable tile and get identical regions back
            rectReadRegion = Rectangle.Intersect(rectReadRegion, usableBounds.Bounds2D);

            // Clip "z/t" outside of usable tile is not allowed, same region as xy, correct later
            int z1 = readRegion.Front;
            // When the window starts below Z1, both ends are shifted up by the same amount so the
            // depth is kept. For example, front = -1, back = 4 and Z1 = 0 give 0 to 5.
            int z2 = readRegion.Back;
            if (z1 < usableBounds.Z1)
            {
                z2 += usableBounds.Z1 - z1;
                z1 = usableBounds.Z1;
            }

            // Z clip brings timeout of range
            if (z2 > usableBounds.Z2)
            {
                // If the window now passes Z2, its end is set to Z2, its start is set to Z2 minus
                // the depth, and the start is clamped back to Z1 when the data is too shallow.
                z2 = usableBounds.Z2;
                z1 = z2 - readRegion.Depth;

                if (z1 < usableBounds.Z1)
                {
                    z1 = usableBounds.Z1;
                }
            }
            
            // The xy bounds are copied from the clipped rectangle here, after the z correction.
            // Right and Bottom are reduced by one to match the Rectangle's exclusive edges.
            readRegion.Left = rectReadRegion.Left; readRegion.Right = rectReadRegion.Right - 1; readRegion.Top = rectReadRegion.Top; readRegion.Bottom = rectReadRegion.Bottom - 1; 
            readRegion.Front = z1; readRegion.Back = z2;

            if (monitor.IsCanceled)
                return OperationResult.Canceled();
            
            ImageBuffer source = null;
            try
            {
                // One buffer channel is allocated per requested channel, using the storage's
                // component type and the final read-region size.
                source = ImageBuffer.CreateNative(request.InputVoxelStorage.Scope.PixelType.Info().ComponentType, readRegion.Width, readRegion.Height, readRegion.Depth, request.Channels.Length);
                source.Allocate();
                for (int channel = 0; channel < request.Channels.Length; channel++)
                {
                    var viewChannel = source.GetChannelView(channel, 1);
                    // Each channel is read from the block's frame, starting at readRegion.Front,
                    // into its own channel view.
                    ReadVoxelStorage.Read3DZoom(request.InputVoxelStorage, viewChannel, rectReadRegion, request.InputVoxelStorage.Extent.CroppedBounds.Bounds2D, request.Block.Frame, readRegion.Front, 1, request.Channels[channel]);
                }

                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                // Segment
                request.AdditionalLabelInformation = Label(source, readRegion, request.Block.Region, new SubProgressMonitor(monitor, 0.95f));
                // LabelCount is the class count minus one, for example 4 classes give 3. It is set
                // even if Label produced nothing.
                request.LabelCount = Configuration.Classifier.Classes.Length - 1;
                
            }
            catch (Exception ex)
            {
                // The error is logged under the same event id and message as the generic labeler
                // before being turned into an error result.
                var logger = AnalysisCore.LoggerFactory.CreateLogger<IlastikClassifierBasedLabeler>();
                logger.LogError(AnalysisEventIds.OperationsClassifier_ClassifierBasedLabelerFailed, ex, "ClassifierBasedLabeler failed.");

                return OperationResult.Error("Unexpected error", ex);
            }
            finally
            {
                // The temporary source buffer is disposed whether Run returns normally, cancels or
                // fails.
                source?.Dispose();
            }


            if (monitor.IsCanceled)
                return OperationResult.Canceled();

            monitor.Done();

            return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
        }


        public override OperationResult Prepare(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // The feature set is scaled to the storage's pixel size before base preparation runs.
            // This dereferences Configuration without a null check.
            Configuration.Classifier.FeatureSet.AdaptToPixelSize(storage.GetPixelSize());

            return base.Prepare(storage, extent, channels, processingFlags, monitor);
        }


        /// <summary>
        /// Returns null if VigraRunner cannot run the configuration or if the run is canceled. On
        /// success, it returns one 8-bit buffer shaped like labelRegion, with the label information
        /// taking ownership of it.
        /// </summary>
        protected MultiClassLabelInformation Label(ImageBuffer sourceImage, ImageRegion sourceRegion, ImageRegion labelRegion, IProgressMonitor monitor)
        {
            if (!VigraRunner.CanRun(Configuration))
            {
                return null;
            }

            var labels = ImageBuffer.CreateNative(PixelType.Uint8, labelRegion.Width, labelRegion.Height, labelRegion.Depth);
            labels.Allocate();

            calnera.processing.settings.Point offset = default(calnera.processing.settings.Point);
            // The offset locates the block inside the padded source. For example, a block Top of
            // 50 and a source Top of 42 give Y = 8.
            offset.X = labelRegion.Left - sourceRegion.Left;
            offset.Y = labelRegion.Top - sourceRegion.Top;
            offset.Z = labelRegion.Front - sourceRegion.Front;
            try
            {
                // The backing computationDevices field is passed directly, which is the same value
                // as ScikitComputationDevices.
                VigraRunner.Classify(
                    Configuration, sourceImage, labels, offset, MaximumNumberOfThreads, computationDevices, monitor);
            }
            catch
            {
                // The label buffer is disposed before the exception propagates to Run's handler.
                labels.Dispose();
                throw;
            }
            if (monitor.IsCanceled)
            {
                labels.Dispose();
                return null;
            }

            monitor.Done();
            
            // The buffer and the block region it covers are packed together. Ownership of the
            // buffer passes to the caller until FreeAdditionalLabelInformation disposes it.
            var labelInfo = new MultiClassLabelInformation() {
                OutputBuffers = new ImageBuffer[] { labels },
                SourceRegion = labelRegion
            };

            return labelInfo;
        }


    }
}
