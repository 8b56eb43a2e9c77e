/*
 * Base pipeline operation that applies an image filter to the chosen channels of its primary
 * input, for full runs and for previews. Configure checks the input and warns when a 3D run has
 * fewer planes than the filter kernel is deep. Run opens input storage, validates input and output
 * channels and copies storage settings. It then initializes one processor and runs it through the
 * strategy once per channel, pointing it at each channel pair first, and finally adjusts color
 * ranges as the filter asks. GetPreview follows the same pattern on a zoomed preview storage,
 * limits 2D previews to planes near the requested slice, and reports failures as null. Both paths
 * release the processor and close the input storage in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using calnera.ImageAbstraction;

using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.preview;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.processing.execution;

namespace calnera.analysis.imageProcessing.operations {
    public abstract class ImageOperation<ImageFilterType> : VoxelOperationBase, IPreviewAwareOperation, IPlaneWiseOperation where ImageFilterType : ImageFilter {

        #region properties

        /// <summary>
        /// Setting a channel list equal to the current one returns early, so the port connection is
        /// not reset needlessly.
        /// </summary>
        [Scriptable]
        public InputId[] Channels {
            get { return this.GetPrimaryInputPort().Channels; }
            set {
                if (InputId.AreEqual(Channels, value))
                    return;

                this.GetPrimaryInputPort().SetConnection(value, true);
            }
        }

        #region IPlaneWiseOperation Members

        [Scriptable]
        public abstract bool PerformPlaneWise { get; set; }

        #endregion

        #endregion

        #region virtuals

        public abstract bool RequiresAdditionalPlanesFor2DPreview { get; }

        protected abstract IProcessor CreateImageProcessor(VoxelStorage inputStorage, VoxelStorage outputStorage);
        protected abstract IProcessor CreatePreviewImageProcessor(VoxelStorage inputStorage, PreviewResult previewResult);

        protected abstract void UpdateProcessor(IProcessor processor, ChannelIdentifier inputChannel, ChannelIdentifier outputChannel);

        // Events
        public event EventHandler PlaneWiseSettingsChanged;

        /// <summary>
        /// Only subclasses can raise this, because the method is protected.
        /// </summary>
        protected void OnPlaneWiseSettingsChanged() {
            if (PlaneWiseSettingsChanged != null)
                PlaneWiseSettingsChanged(this, EventArgs.Empty);
        }

        #endregion

        #region constructor

        /// <summary>
        /// A default Strategy is created here; subclasses can replace it through the protected
        /// setter.
        /// </summary>
        protected ImageOperation(OperationDescriptor descriptor)
            : base(descriptor) {

            Strategy = new Strategy();
        }

        #endregion

        #region Strategy

        protected Strategy Strategy { get; set; }

        #endregion

        #region Filter

        /// <summary>
        /// Subclasses must assign this before Configure, Run or preview, because each of them reads
        /// from it.
        /// </summary>
        protected ImageFilterType Filter { get; set; }

        #endregion

        #region channels

        /// <summary>
        /// Output channels match the input channels selected on the first port, one output per
        /// entry, in this order.
        /// </summary>
        public override IEnumerable<ChannelIdentifier> GetInputChannelsForOutput() {
            return StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels);
        }

        /// <summary>
        /// Subclasses may override this to require extra input channels. Input storage is opened
        /// with this list, while outputs still follow GetInputChannelsForOutput.
        /// </summary>
        protected virtual ChannelIdentifier[] GetAllRequiredInputChannels() {
            return StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels).ToArray();
        }

        #endregion

        #region execution setting

        public virtual bool CanPerformIn2D { get { return true; } }

        public virtual bool CanPerformIn3D { get { return true; } }

        /// <summary>
        /// Plane-wise mode takes priority, then capability, then a null extent. Otherwise the Z
        /// size that counts depends on the selection's CropToBounds, so cropping a 30-plane stack
        /// to one plane makes the run 2D.
        /// </summary>
        public virtual bool ExecutesIn3D(Extent extent) {
            if (PerformPlaneWise)
                return false;

            if (!CanPerformIn3D) return false;

            if (extent == null)
                return false;

            return Compatibility.GetSelectionOperation(Pipeline).CropToBounds ? extent.CroppedBounds.SizeZ > 1 : extent.CompleteBounds.SizeZ > 1;
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Errors from the base configuration are returned before any input checks.
        /// </summary>
        public override OperationResult Configure() {
            OperationResult result = base.Configure();
            if (result.IsError)
                return result;

            InputPort iPort = InputPorts[0];
            if (!iPort.IsConnected)
                return OperationResult.Error("no input data");

            Extent iExtent = iPort.Extent;
            if (iExtent == null)
                return OperationResult.Error("no input data");

            var input = GetAllRequiredInputChannels();
            if (input == null || input.Length == 0)
                return OperationResult.Error("No channels selected.");

            // 3D Minimum Input Size Check
            if (!PerformPlaneWise) {
                int size = iExtent.CroppedBounds.SizeZ;
                // A single plane is treated as 2D and gets no warning. For 3 planes with a kernel
                // depth of 5, a warning is returned instead of an error.
                if (size > 1 && size < Filter.ProcessingProperties(iExtent.PixelSize, iExtent.PixelType).Kernel.SizeZ)
                    return OperationResult.Warning("There are not enough planes, consider running the filter plane wise.");
            }

            return result;
        }

        #endregion

        #region Execution

        public override OperationResult Run(IProgressMonitor monitor) {
            OperationResult result;
            var output = GetInputChannelsForOutput().ToArray();
            if (output == null || output.Length == 0)
                return OperationResult.Error("No channels selected.");

            ChannelIdentifier[] requiredInput = GetAllRequiredInputChannels();
            if (requiredInput == null || requiredInput.Length == 0)
                return OperationResult.Error("No channels selected.");

            // The storage opened here is closed in the outer finally once the try block is
            // entered.
            VoxelStorage inputStorage = StorageFactory.GetInputVoxelStorage(InputPorts[0], requiredInput, false);
            result = AnalysisValidation.CheckInputStorage(inputStorage);
            if (result.IsError) {
                return result;
            }

            // Results are combined with +=, so warnings gathered so far are kept, and any error
            // returns at once.
            try {
                result += AnalysisValidation.CheckChannels(inputStorage, requiredInput);
                if (result.IsError)
                    return result;

                VoxelStorage outputStorage = GetOutputStorage<VoxelStorage>(0);
                result += AnalysisValidation.CheckOutputStorage(outputStorage);
                if (result.IsError) return result;

                // Each input channel is mapped to its output channel; an output that is not set up
                // fails the run.
                ChannelIdentifier[] outChannels = output.Select(inCh => GetOutputChannelForInput(outputStorage, inCh)).ToArray();
                if (outChannels.Any(ch => ch == null))
                    return OperationResult.Error("Output channels not correctly initialized");

                result += AnalysisValidation.CheckChannels(outputStorage, outChannels);
                if (result.IsError)
                    return result;

                VoxelStorageUtil.CopySettings(outputStorage, inputStorage);

                IProcessor processor = CreateImageProcessor(inputStorage, outputStorage);
                // The default is the full input extent; subclasses may narrow it.
                Extent extent = InitWorkingExtent(inputStorage);
                // One progress unit is used for each output channel.
                monitor.BeginTask(output.Length);
                try {
                    // The processor is initialized once for all channels and is always released in
                    // the finally block below.
                    result += processor.Init(extent, monitor);
                    if (!result.IsOk)
                        return result;

                    for (int i = 0; i < output.Length; i++) {
                        // Index i pairs input channel output[i] with outChannels[i], and the same
                        // processor instance is re-targeted for each pair.
                        UpdateProcessor(processor, output[i], outChannels[i]);
                        result += Strategy.Run(processor, extent, ProcessingFlags.None, new SubProgressMonitor(monitor, 1.0));
                        if (!result.IsOk)
                            return result;

                        // Cancellation is checked after each channel; the finally block still
                        // releases the processor.
                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();
                    }

                    // Channels with compound pixel types are left out of the color range
                    // adjustment.
                    var finalChannels = outChannels.Where(c => !c.PixelType.Info().IsCompound).ToArray();

                    switch (Filter.ColorRangeAdaptation) {
                        case ColorRangeAdaptationMode.Maximized:
                            SetColorRangeToMaximum(finalChannels);
                            break;
                        case ColorRangeAdaptationMode.Custom:
                            SetColorRangeToCustom(finalChannels);
                            break;
                        default:
                            break;
                    }
                }
                finally {
                    // The second argument tells the processor whether the run failed.
                    processor.Release(extent, !result.IsOk, monitor);
                }

                return result;
            }
            finally {
                if (inputStorage != null) inputStorage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        #endregion

        #region preview

        /// <summary>
        /// Default: preview scaling is supported.
        /// </summary>
        public virtual bool SupportsPreviewScaling {
            get { return true; }
        }

        /// <summary>
        /// Read in GetPreview to decide whether 2D previews limit the processed planes.
        /// </summary>
        protected virtual bool UsePreviewCropping { get { return true; } }

        // Events
        public event EventHandler SupportsPreviewAccuracyChanged;

        protected void OnIs2DPreviewAccurateChanged() {
            if (SupportsPreviewAccuracyChanged != null)
                SupportsPreviewAccuracyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Default: the operation does not filter parts.
        /// </summary>
        public virtual bool FiltersParts
        {
            get => false;
        }

        /// <summary>
        /// Preview recoloring is always supported by this base class.
        /// </summary>
        bool IPreviewAwareOperation.SupportsPreviewRecoloring {
            get => true;
        }

        /// <summary>
        /// Default: no custom preview warnings.
        /// </summary>
        public virtual bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings) {
            warnings = null;
            return false;
        }

        /// <summary>
        /// Previews read from the primary input port unless overridden.
        /// </summary>
        public virtual InputPort GetPreviewInputPort() {
            return this.GetPrimaryInputPort();
        }

        public PreviewLayerDescription[] PreviewLayers() {
            return Filter.PreviewLayerDescriptions;
        }

        /// <summary>
        /// Returns null when there is no adapter, the state is past Configured, the pipeline is
        /// missing, the input is disconnected, no channels are selected, or processing fails or is
        /// canceled. Storage or channel problems return MissingChannelInput.
        /// </summary>
        public virtual PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor) {
            if (Adapter == null || Adapter.State > OperationState.Configured)
                return null;

            if (Pipeline == null || !InputPorts[0].IsConnected)
                return null;

            var channels = GetInputChannelsForOutput().ToArray();
            if (channels == null || channels.Length == 0) {
                return null;
            }

            var requiredChannels = GetAllRequiredInputChannels();
            if (requiredChannels == null || requiredChannels.Length == 0) {
                return null;
            }

            var result = OperationResult.Ok();
            VoxelStorage inputStorage = null;
            Bounds4D previewBounds = default;
            try {
                try {
                    // An existing preview storage is reused if present, otherwise one is created.
                    inputStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0], requiredChannels, false);
                    result = AnalysisValidation.CheckInputStorage(inputStorage);
                    if (result.IsError) {
                        return PreviewResult.MissingChannelInput(this);
                    }

                    result = AnalysisValidation.CheckChannels(inputStorage, requiredChannels);
                    if (result.IsError) {
                        return PreviewResult.MissingChannelInput(this);
                    }
                }
                catch {
                    // Any exception while opening or checking storage is reported as missing
                    // channel input rather than logged.
                    return PreviewResult.MissingChannelInput(this);
                }

                // Wraps the input in a zoomed proxy and derives the preview extent from the
                // request.
                PreviewUtils.CreateZoomedPreviewInput(inputStorage, previewRequest, out ZoomedVoxelStorage proxyStorage, out Extent previewExtent);

                PreviewResult previewResult = new PreviewResult(Filter.PreviewLayerDescriptions, previewExtent, PreviewType.ImageToImage, !previewRequest.Provide3DPreview);
                IProcessor processor = CreatePreviewImageProcessor(proxyStorage, previewResult);

                // For 2D previews only planes within the kernel's Z radius scaled by AccuracyInZ
                // are processed. For example, radius 3 and accuracy 0.5 truncate to 1, so preview
                // plane 10 uses planes 9 to 11, clipped to the usable bounds. If that range misses
                // the usable data, the empty result is returned without processing.
                if (!previewRequest.Provide3DPreview && UsePreviewCropping) {
                    int localPlaneRadiusForPreview = (int)(processor.ProcessingProperties.Kernel.RadiusZ * previewRequest.AccuracyInZ);
                    int planeMinForProcessing = previewExtent.CroppedBounds.Z1 - localPlaneRadiusForPreview;
                    int planeMaxForProcessing = previewExtent.CroppedBounds.Z2 + localPlaneRadiusForPreview;
                    Bounds4D proxyBounds = VoxelStorageUtil.GetUsableDataBoundsForChannels(proxyStorage, channels);
                    if (planeMaxForProcessing < proxyBounds.Z1 || proxyBounds.Z2 < planeMinForProcessing) {
                        return previewResult;
                    }
                    proxyBounds.Z1 = Math.Max(planeMinForProcessing, proxyBounds.Z1);
                    proxyBounds.Z2 = Math.Min(planeMaxForProcessing, proxyBounds.Z2);
                    proxyStorage.MaxUsableBounds = proxyBounds;
                }

                // When no working bounds are available, the preview result is returned without any
                // calculation.
                if (InitPreviewWorkingBounds(proxyStorage, previewExtent, out Bounds4D workingBounds)) {
                    try {
                        result = processor.Init(previewExtent, monitor);
                        if (!result.IsOk)
                            return null;

                        monitor.BeginTask("Calculating Preview", channels.Length);
                        for (int i = 0; i < channels.Length; i++) {
                            var channel = channels[i];
                            // Input and output channel are the same here, because preview output
                            // goes into previewResult.
                            UpdateProcessor(processor, channel, channel);

                            Bounds4D calculationBounds = PreviewUtils.GetBoundsToPreview(proxyStorage, new[] { channel });
                            // Channels whose bounds do not meet the working bounds, or that
                            // SafeToCalculate rejects, are skipped.
                            if (Bounds4D.Intersects(calculationBounds, workingBounds, out previewBounds) && PreviewUtils.SafeToCalculate(previewBounds, previewResult)) {
                                // A clone is used so that narrowing the cropped bounds for one
                                // channel leaves previewExtent unchanged for the next.
                                Extent ex = previewExtent.Clone();
                                ex.CroppedBounds = previewBounds;
                                result += Strategy.Run(processor, ex, ProcessingFlags.Preview, new SubProgressMonitor(monitor, 1.0));
                                if (!result.IsOk || monitor.IsCanceled)
                                    return null;
                            }
                        }
                    }
                    finally {
                        processor.Release(InputPorts[0].Extent, !result.IsOk, monitor);
                    }
                }

                return previewResult;
            }
            catch (Exception exception) {
                // Exceptions during cancellation are dropped silently; other exceptions are
                // logged. Both return null.
                if (monitor.IsCanceled)
                    return null;

                AnalysisCore.LoggerFactory.CreateLogger(GetType()).LogError(AnalysisEventIds.Segmentations_ImagePreviewFailed, exception, "Image Preview failed.");
                return null;
            }
            finally {
                // The preview storage is closed on every exit, including early returns and
                // exceptions.
                if (inputStorage != null) inputStorage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        /// <summary>
        /// The default working extent is the whole input extent.
        /// </summary>
        protected virtual Extent InitWorkingExtent(VoxelStorage inputStorage) {
            return inputStorage.Extent;
        }

        /// <summary>
        /// The default working bounds are the preview's cropped bounds, and this default always
        /// returns true.
        /// </summary>
        protected virtual bool InitPreviewWorkingBounds(VoxelStorage inputStorage, Extent previewExtent, out Bounds4D workingBounds) {
            workingBounds = previewExtent.CroppedBounds;
            return true;
        }

        #endregion

        #region Colors

        /// <summary>
        /// Does nothing by default; used when the filter requests Custom adaptation.
        /// </summary>
        protected virtual void SetColorRangeToCustom(ChannelIdentifier[] outputChannels) { }

        /// <summary>
        /// Sets each channel's range from 0 to the restricted maximum of the output storage's pixel
        /// type, so every channel gets the same range.
        /// </summary>
        protected void SetColorRangeToMaximum(ChannelIdentifier[] outputChannels) {
            VoxelStorage outputStorage = GetOutputStorage<VoxelStorage>(0);
            double min = 0;
            double max = outputStorage.Extent.PixelType.Info().MaxValueRestricted;
            foreach (ChannelIdentifier ch in outputChannels) {
                ChannelSettings settings = outputStorage.GetChannelSettings(ch);
                settings.SetRange(min, max);
                outputStorage.SetChannelSettings(ch, settings);
            }
        }

        #endregion
    }

}
