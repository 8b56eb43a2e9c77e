/*
 * Labels image blocks by running a machine-learning pixel classifier with the settings in
 * Configuration. ProcessingPropertiesCore derives a padding kernel and per-voxel memory figures
 * from that configuration. Run uses that kernel to grow each block into a read region, clips the
 * region to the storage's usable bounds, reads every requested channel into one native buffer and
 * passes it to Label. Label classifies into an 8-bit buffer that covers only the block itself. The
 * resulting MultiClassLabelInformation is stored on the request and owns that buffer until
 * FreeAdditionalLabelInformation disposes it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Numerics;
// using calnera.analysis.classifier.classifier.mlPixel;
// using calnera.analysis.classifier.classifier.model.config;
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
using calnera.analysis.classifier.runner;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.labelers;
// using calnera.core.common.async;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.processing.execution;
using calnera.processing.settings;
// using AnalysisEventMessages = calnera.analysis.classifier.logging.AnalysisEventMessages; (unused; the type exists nowhere)
using Microsoft.Extensions.Logging;
using PixelSize = calnera.ImageAbstraction.PixelSize;
using PixelType = calnera.ImageAbstraction.PixelType;

namespace calnera.analysis.classifier.operation
{
    public class ClassifierBasedLabeler : Labeler
    {
        /// <summary>
        /// Segmentation settings are connected-segmentation settings, and connectivity comes from
        /// the global analysis preferences at construction time.
        /// </summary>
        public ClassifierBasedLabeler()
        {

            m_settings = new ConnectedSegmentationSettings();
            Connectivity = calnera.analysis.preferences.AnalysisPreferences.Get().Connectivity;
        }

        private MLComputationDevices computationDevices;
        private MLPixelOperationConfig m_configuration;
        public MLPixelOperationConfig Configuration
        {
            get { return m_configuration; }
            // Clearing the buffered processing properties makes the next ProcessingProperties call
            // rebuild the kernel and memory figures from the new configuration instead of reusing
            // stale ones.
            set
            {
                m_configuration = value;
                CleanProcessingPropertiesBuffer();
            }
        }

        internal MLComputationDevices ComputationDevices
        {
            get { return computationDevices; }
            // The device choice affects the GPU information added in ProcessingPropertiesCore, so
            // the buffered properties are cleared here as well.
            set
            {
                computationDevices = value;
                CleanProcessingPropertiesBuffer();
            }
        }


        /// <summary>
        /// Builds the padding, memory and GPU requirements the labeler reports. It tolerates a null
        /// Configuration on the first line, passes it on to the runner queries, and skips the GPU
        /// step when it is null.
        /// </summary>
        protected override ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType)
        {
            ProcessingProperties processingProperties = new ProcessingProperties();

            // This runs before the border and memory queries, which read the same configuration,
            // so they see the feature set as adapted to this pixel size.
            Configuration?.Classifier?.FeatureSet?.AdaptToPixelSize(pixelSize);
            var neededBorder = MachineLearningRunner.GetBorderSize(Configuration);

            double maxDownsampleCorrection = 2.0;
            // Each axis of the classifier border is doubled and truncated to int. For example, a
            // border of 3 in X gives a kernel extent of 6.
            processingProperties.Kernel = new KernelSize(
                (int)(neededBorder.X * maxDownsampleCorrection),
                (int)(neededBorder.Y * maxDownsampleCorrection),
                (int)(neededBorder.Z * maxDownsampleCorrection));
            // The floor of sizeof(float) keeps this at least 4 bytes even when the runner reports
            // a smaller pixel size.
            processingProperties.MaximumVoxelSizeDuringProcessing = Math.Max(sizeof(float), MachineLearningRunner.GetMaximumPixelSize(Configuration));

            // The total is the input pixel size plus 8 bytes for segmented labels, 2 for label
            // markers and the runner's own need. A 2-byte pixel type therefore gives 12 bytes plus
            // the runner figure.
            processingProperties.OverallVoxelSizeDuringProcessing =
                  pixelType.Info().SizeInBytes
                + sizeof(double) + /*Segmented labels (uint64)*/ 2 /*label markers (short)*/
                + MachineLearningRunner.GetRequiredMemoryPerPixel(Configuration);

            processingProperties.MinimumResolutionForDimension = 1;


            if (Configuration != null)
            {
                // GPU requirements are added only when an IPL device exists and reports GPU use.
                if (ComputationDevices?.IplDevice != null && ComputationDevices.IsIplUsingGPU)
                {
                    ClassifierOperationsHelper.AddNecessaryGPUInfoToProps(Configuration, processingProperties, ComputationDevices.IplDevice);
                }                
            }

            return processingProperties;
        }

        /// <summary>
        /// Only step 4 reports a nonzero amount of work. Steps 1 to 3 and any other step number
        /// report 0.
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
        /// Ignores null or objects of other types. Each buffer is disposed and the array is set to
        /// null, so a second call on the same object disposes nothing again.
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
        /// Labels one block. The read region is the block grown by the kernel radius, kept at least
        /// kernel-sized and clipped to usable data. The channels are read into a temporary buffer
        /// that is always disposed, and the label information is stored on the request. Exceptions
        /// are logged and returned as an error result. Cancellation is checked between the main
        /// stages.
        /// </summary>
        public override OperationResult Run(LabelerRequest request, IProgressMonitor monitor)
        {
            if (request.InputVoxelStorage == null || request.InputVoxelStorage.IsClosed)
                return OperationResult.Error("Missing voxel storage");

            if (request.Channels == null)
                return OperationResult.Error("Missing channels");

            if (Configuration == null)
                return OperationResult.Error("Missing configuration");

            monitor.BeginTask(1f);

            // Expand block region if needed
            var outputRegion = request.Block.Region;
            // These are the usable bounds across all channels of the extent. The padded read
            // region must intersect them.
            var allRegion = request.InputVoxelStorage.GetUsableDataBoundsForChannels(request.InputVoxelStorage.Extent.Channels).ToImageRegion();

            // Calculate image region needed for read
            var properties = ProcessingProperties(request.InputVoxelStorage.Extent.PixelSize, request.InputVoxelStorage.Extent.PixelType);
            var readRegion = ImageRegion.Expand(outputRegion, properties.Kernel.RadiusX, properties.Kernel.RadiusY, properties.Kernel.RadiusZ);
            // On success, readRegion is replaced by the intersection. A region fully outside the
            // usable data is an error.
            if (!allRegion.Intersects(readRegion, out readRegion))
                return OperationResult.Error("Invalid image region");

            bool wasExpanded = false;
            // If clipping left the region narrower than a full kernel, it is grown by the
            // shortfall. For example, radius 6 needs width 13, so a width of 5 grows by 8.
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

            // A depth of 1 is treated as 2D data and is never grown in Z.
            if (readRegion.Depth != 1 && readRegion.Depth < 2 * properties.Kernel.RadiusZ + 1)
            {
                readRegion = ImageRegion.Expand(readRegion, 0, 0, 2 * properties.Kernel.RadiusZ + 1 - readRegion.Depth);
                wasExpanded = true;
            }

            if (wasExpanded)
                readRegion = readRegion.MaintainMinimumDimensionSize(properties.MinimumResolutionForDimension);

            // The final xy and z clipping uses the bounds of the first extent channel only, not
            // the union used above.
            var usableBounds = request.InputVoxelStorage.GetUsableDataBoundsForChannel(request.InputVoxelStorage.Extent.Channels[0]);

            // read extended bounds for filtering
            Rectangle rectReadRegion = new Rectangle(readRegion.Left, readRegion.Top, readRegion.Width, readRegion.Height);

            // Clip xy plane to usable tile and get identical regions back
            rectReadRegion = Rectangle.Intersect(rectReadRegion, usableBounds.Bounds2D);
            // ImageRegion's Right and Bottom are set one less than the Rectangle's values,
            // matching the Rectangle's exclusive right and bottom edges.
            readRegion.Left = rectReadRegion.Left;
            readRegion.Right = rectReadRegion.Right - 1;
            readRegion.Top = rectReadRegion.Top;
            readRegion.Bottom = rectReadRegion.Bottom - 1;

            // Clip "z/t" outside of usable tile is not allowed, same region as xy, correct later
            int z1 = readRegion.Front;
            int z2 = readRegion.Back;
            // Instead of cutting the region, this shifts the z window up and keeps its depth. For
            // example, with usable Z1 = 0, front = -2 and back = 3, the window becomes 0 to 5.
            if (z1 < usableBounds.Z1)
            {
                z2 += usableBounds.Z1 - z1;
                z1 = usableBounds.Z1;
            }

            // Z clip brings timeout of range
            if (z2 > usableBounds.Z2)
            {
                // The window is pinned to the top bound and its start recomputed from the depth,
                // then clamped again at Z1 so it cannot start before the usable data.
                z2 = usableBounds.Z2;
                z1 = z2 - readRegion.Depth;

                if (z1 < usableBounds.Z1)
                {
                    z1 = usableBounds.Z1;
                }
            }
            readRegion.Front = z1;
            readRegion.Back = z2;

            if (monitor.IsCanceled)
                return OperationResult.Canceled();
            
            ImageBuffer source = null;
            try
            {
                // The buffer has one channel per requested channel, uses the storage's component
                // type, and is sized to the clipped read region.
                source = ImageBuffer.CreateNative(request.InputVoxelStorage.Scope.PixelType.Info().ComponentType, readRegion.Width, readRegion.Height, readRegion.Depth, request.Channels.Length);
                source.Allocate();
                for (int channel = 0; channel < request.Channels.Length; channel++)
                {
                    var viewChannel = source.GetChannelView(channel, 1);
                    // Each channel is read from the block's frame, starting at the clipped front
                    // slice, into its own view of the shared buffer.
                    ReadVoxelStorage.Read3DZoom(request.InputVoxelStorage, viewChannel, rectReadRegion, request.InputVoxelStorage.Extent.CroppedBounds.Bounds2D, request.Block.Frame, readRegion.Front, 1, request.Channels[channel]);
                }

                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                // Segment
                request.AdditionalLabelInformation = Label(source, readRegion, request.Block.Region, new SubProgressMonitor(monitor, 0.95f));
                // The label count is one less than the number of classes, so 3 classes give 2.
                // This is set even when Label returned null.
                request.LabelCount = Configuration.Classifier.Classes.Length - 1;
                
            }
            catch (Exception ex)
            {
                // A logger is created only on failure. The exception is logged with its event id
                // and then returned as an error result rather than rethrown.
                var logger = AnalysisCore.LoggerFactory.CreateLogger<ClassifierBasedLabeler>();
                logger.LogError(AnalysisEventIds.OperationsClassifier_ClassifierBasedLabelerFailed, ex, "ClassifierBasedLabeler failed.");

                return OperationResult.Error("Unexpected error", ex);
            }
            finally
            {
                // The source buffer is released on every path, including the early cancel return
                // inside the try block.
                source?.Dispose();
            }


            if (monitor.IsCanceled)
                return OperationResult.Canceled();

            monitor.Done();

            return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
        }


        public override OperationResult Prepare(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // The feature set is adapted to the storage's pixel size before base preparation. If
            // Configuration is null, this step is skipped.
            Configuration?.Classifier.FeatureSet.AdaptToPixelSize(storage.GetPixelSize());

            return base.Prepare(storage, extent, channels, processingFlags, monitor);
        }



        /// <summary>
        /// Returns null when the runner reports that it cannot run this configuration, or when the
        /// run is canceled. Otherwise it returns label information that owns one 8-bit buffer the
        /// size of labelRegion.
        /// </summary>
        MultiClassLabelInformation Label(ImageBuffer sourceImage, ImageRegion sourceRegion, ImageRegion labelRegion, IProgressMonitor monitor)
        {
            if (!MachineLearningRunner.CanRun(Configuration))
            {
                return null;
            }

            var labels = ImageBuffer.CreateNative(PixelType.Uint8, labelRegion.Width, labelRegion.Height, labelRegion.Depth);
            labels.Allocate();

            calnera.processing.settings.Point offset = default(calnera.processing.settings.Point);
            // The offset is the label region's origin within the source buffer. For example, a
            // label Left of 100 and a source Left of 94 give X = 6.
            offset.X = labelRegion.Left - sourceRegion.Left;
            offset.Y = labelRegion.Top - sourceRegion.Top;
            offset.Z = labelRegion.Front - sourceRegion.Front;
            try
            {
                MachineLearningRunner.Classify(
                    Configuration, sourceImage, labels, offset, MaximumNumberOfThreads, ComputationDevices, monitor);
            }
            catch
            {
                // The label buffer is released before rethrowing, so a failed classification leaks
                // no buffer. Run catches the exception.
                labels.Dispose();
                throw;
            }
            if (monitor.IsCanceled)
            {
                labels.Dispose();
                return null;
            }

            monitor.Done();
            
            // SourceRegion records the block region the buffer covers.
            // FreeAdditionalLabelInformation later disposes the buffer.
            var labelInfo = new MultiClassLabelInformation() {
                OutputBuffers = new ImageBuffer[] { labels },
                SourceRegion = labelRegion
            };

            return labelInfo;
        }

    }
}
