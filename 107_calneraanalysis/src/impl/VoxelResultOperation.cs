/*
 * Configures, creates and fills the voxel result storage for an analysis pipeline, along with an
 * object storage that goes with it. Configure picks the input channels, either automatic defaults
 * for the output mode or the explicit selection. It builds the output channel identifiers and
 * shapes both output extents for the mode. It then checks that the source document allows that
 * kind of write. CreateOutputStorages reads those extents to build the voxel storage for the mode
 * and compression preference, and Run copies the input voxels into it through the analysis site.
 * All stages and properties share one settings object, which is persisted as JSON.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.preferences;
using calnera.analysis.resources;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace calnera.analysis.impl
{
    /// <summary>
    /// Operation to create voxelized results storage in the analysis.
    /// </summary>
    [Operation("calnera.analysis.voxelresult", Name = "Result Storages", IsRequired = true, IsCategorySingleton = true, AllowMultiple = false, IsUserOperation = false, CategoryId = "operation.category.voxelresult", HelpId = 1030)]
    public class VoxelResultOperation : Operation, IRenameChannelsOperation
    {
        /// <summary>
        /// Holds every persisted value. The properties read and write through it, LoadJsonSettings
        /// replaces it as a whole, and SaveSettings serializes it.
        /// </summary>
        private VoxelResultOperationSettings m_settings;
        public VoxelResultOperation(OperationDescriptor desciptor) : base(desciptor)
        {
            // Defaults are set here so the properties and Configure work before any settings are
            // loaded.
            m_settings = VoxelResultOperationSettings.CreateDefault();

            // Later code addresses ports by position: input 0 is the image, output 0 is the voxel
            // result, and output 1 is the object storage.
            CreateInputPort("Image", StorageType.Voxel).SupportsMultiComponentChannels = true;
            CreateOutputPort("Image", StorageType.Voxel);
            CreateOutputPort("Objects", StorageType.Object);
        }

        [Scriptable("VoxelMode")]
        public VoxelResultMode Mode
        {
            get => m_settings.OutputMode;
            set
            {
                // Change notification is raised only on a real change, so assigning the same value
                // again triggers no update; the other setters follow the same pattern.
                if (m_settings.OutputMode != value)
                {
                    m_settings.OutputMode = value;
                    OnPropertyChanged(nameof(Mode));
                }
            }
        }

        [Scriptable(Name = "Segments")]
        public bool UseAsObjectTarget
        {
            get => m_settings.UseAsObjectTarget;
            set
            {
                if (m_settings.UseAsObjectTarget != value)
                {
                    m_settings.UseAsObjectTarget = value;
                    OnPropertyChanged(nameof(UseAsObjectTarget));
                }
            }
        }

        [Scriptable]
        public bool AutoChannels
        {
            get => m_settings.AutoChannels;
            set
            {
                if (m_settings.AutoChannels != value)
                {
                    m_settings.AutoChannels = value;
                    OnPropertyChanged(nameof(AutoChannels));
                    // AutoChannels decides which channels Configure connects, so the pipeline is
                    // also told that the connection changed. The null-conditional call skips this
                    // when the operation has no pipeline.
                    Pipeline?.NotifyConnectionChanged(Adapter);
                }
            }
        }

        [Scriptable]
        public InputId[] Channels
        {
            get => GetPrimaryInputPort().Channels;
            set
            {
                // The port is reconnected only when the new list differs from the current one.
                if (!InputId.AreEqual(Channels, value))
                    GetPrimaryInputPort().SetConnection(value, true);
            }
        }

        [Scriptable]
        public InputId[] OutputChannels
        {
            get
            {
                // The list comes from the output extent that Configure fills. It is null when
                // there is no output port or the extent or its channels are not set yet.
                var outputPort = GetPrimaryOutputPort();
                if (outputPort is null)
                    return null;
                return outputPort.Extent?.Channels?.Select(ch => (InputId)(InputIdentifier)ch).ToArray();
            }
        }

        [Scriptable(Name = "FileName")]
        [BatchAnalysis]
        [DisplayName("Output File")]
        public string OutputFilePath
        {
            get => m_settings.OutputFilePath;
            set
            {
                if (m_settings.OutputFilePath != value)
                {
                    m_settings.OutputFilePath = value;
                    OnPropertyChanged(nameof(OutputFilePath));
                }
            }
        }

        [Scriptable(Name = "ImageSetName")]
        [BatchAnalysis]
        [DisplayName("Imagset Name")]
        public string OutputImageSetName
        {
            get => m_settings.OutputImageSetName;
            set
            {
                if (m_settings.OutputImageSetName != value)
                {
                    m_settings.OutputImageSetName = value;
                    OnPropertyChanged(nameof(OutputImageSetName));
                }
            }

        }

        private IAnalysisSite Site => AnalysisCore.Site;

        /// <summary>
        /// Renaming always uses the transform's default pattern, and the CreateNewChannels flag is
        /// stored as UseCustomChannelNames.
        /// </summary>
        string IRenameChannelsOperation.ChannelNamePattern => RenameChannelsTransform.DefaultPattern;
        bool IRenameChannelsOperation.CreateNewChannels
        {
            get => m_settings.UseCustomChannelNames;
            set
            {
                if (m_settings.UseCustomChannelNames != value)
                {
                    m_settings.UseCustomChannelNames = value;
                    OnPropertyChanged(nameof(IRenameChannelsOperation.CreateNewChannels));
                }
            }
        }

        bool IRenameChannelsOperation.CanOverrideOriginalChannels => true;

        public override OperationResult Configure()
        {
            // In automatic mode the computed defaults are written back into the input port's
            // connection before the connection is checked.
            var inputChannels = GetInputChannelIdentifier().ToArray();
            if (m_settings.AutoChannels)
            {
                GetPrimaryInputPort().SetConnection(inputChannels.Select(ch => (InputId)(InputIdentifier)ch).ToArray(), false);
            }

            // A missing connection is reported before base.Configure runs, which is why the extent
            // below can be read from port 0.
            if (!InputPorts[0].IsConnected)
                return OperationResult.Error(ResourceStrings.VoxelResultOperation_MissingInput);

            var result = base.Configure();
            if (result.IsError)
                return result;

            var extent = InputPorts[0].Extent;
            if (extent is null)
                return OperationResult.Error(ResourceStrings.VoxelResultOperation_MissingInput);

            // These are the channels of the original image, or empty if it has none; Replace uses
            // them to find the source index of each channel it overwrites.
            var primaryInputChannels = extent.Original.Channels ?? Array.Empty<ChannelIdentifier>();

            ChannelIdentifier[] outputChannels;
            // With custom names, each output identifier is passed through the rename pattern;
            // otherwise the identifiers keep the input naming.
            if (m_settings.UseCustomChannelNames)
            {
                var renameTransform = new RenameChannelsTransform(this);
                outputChannels = ChannelIdentifierBuilder.FromInputs(OutputPorts[0], inputChannels, renameTransform.ApplyPattern);
            }
            else
            {
                outputChannels = ChannelIdentifierBuilder.FromInputs(OutputPorts[0], inputChannels);
            }


            switch (m_settings.OutputMode)
            {
                case VoxelResultMode.NewChannels:
                    {
                        // Each new channel is moved past the channels already in the image. For
                        // example, if the offset is 5, output channels with source indices 0 and 1
                        // become 5 and 6.
                        int offset = GetNewChannelOffset();
                        foreach (var outputChannel in outputChannels)
                        {
                            outputChannel.SourceChannelIndex += offset;
                        }
                        // The new channels are added to the existing image set, so they take its
                        // geometry unchanged.
                        OutputPorts[0].Extent.CompleteBounds = extent.Original.CompleteBounds;
                        OutputPorts[0].Extent.CroppedBounds = extent.Original.CroppedBounds;
                        OutputPorts[0].Extent.PixelSize = extent.Original.PixelSize;
                    }
                    break;
                case VoxelResultMode.Replace:
                    {
                        // Errors from validation are stored in result while configuration goes on,
                        // so the extents are still set. The outputs are rebuilt from the filtered
                        // channels without the rename pattern, so custom names do not apply in
                        // Replace mode.
                        inputChannels = ValidateReplaceChannels(inputChannels, ref result);
                        outputChannels = ChannelIdentifierBuilder.FromInputs(OutputPorts[0], inputChannels);
                        foreach (var outputChannel in outputChannels)
                        {
                            // First always finds a match here, because the validated list only
                            // holds channels whose OriginalId names one of these original
                            // channels.
                            outputChannel.SourceChannelIndex =
                                primaryInputChannels.First(x => x.Id == outputChannel.OriginalId).SourceChannelIndex;
                        }
                        
                        OutputPorts[0].Extent.CompleteBounds = extent.Original.CompleteBounds;
                        OutputPorts[0].Extent.CroppedBounds = extent.Original.CroppedBounds;
                        OutputPorts[0].Extent.PixelSize = extent.Original.PixelSize;
                    }
                    break;
                case VoxelResultMode.TempDocument:
                    {
                        // If every selected channel is present directly on the input,
                        // CreateOutputStorages delegates to the input storage and the offset
                        // stays. Otherwise a new copy is written, so its bounds are moved to the
                        // origin.
                        var directChannels = extent.Channels;
                        bool containsAll = GetInputChannelIdentifier().All(x => directChannels.Contains(x));
                        if (!containsAll) // remove offset if we need a 100% copy
                        {
                            OutputPorts[0].Extent.RemoveOffset();

                            // The complete bounds are shifted to start at X and Y zero, and the
                            // cropped bounds move by the same amount. For example, complete
                            // X1=100, Y1=50 gives an offset of (-100, -50), so a cropped box at
                            // (120, 60) becomes (20, 10).
                            int offsetX = OutputPorts[0].Extent.CompleteBounds.X1;
                            int offsetY = OutputPorts[0].Extent.CompleteBounds.Y1;
                            OutputPorts[0].Extent.CompleteBounds = OutputPorts[0].Extent.CompleteBounds.Offset(-offsetX, -offsetY, 0);
                            OutputPorts[0].Extent.CroppedBounds = OutputPorts[0].Extent.CroppedBounds.Offset(-offsetX, -offsetY, 0);
                        }
                    }
                    break;
                case VoxelResultMode.NewImageSet:
                case VoxelResultMode.NewDocument:
                    // remove offset
                    {
                        // A new document or image set starts at the origin, using the same shift
                        // as a temporary copy.
                        OutputPorts[0].Extent.RemoveOffset();

                        int offsetX = OutputPorts[0].Extent.CompleteBounds.X1;
                        int offsetY = OutputPorts[0].Extent.CompleteBounds.Y1;
                        OutputPorts[0].Extent.CompleteBounds = OutputPorts[0].Extent.CompleteBounds.Offset(-offsetX, -offsetY, 0);
                        OutputPorts[0].Extent.CroppedBounds = OutputPorts[0].Extent.CroppedBounds.Offset(-offsetX, -offsetY, 0);
                    }
                    break;
            }

            // Both outputs share one channel list.
            OutputPorts[0].Extent.Channels = outputChannels;
            OutputPorts[1].Extent.Channels = outputChannels;

            // As the object target, the object output follows the voxel result's geometry.
            // Otherwise it keeps the geometry of the original input.
            if (UseAsObjectTarget)
            {
                OutputPorts[1].Extent.CompleteBounds = OutputPorts[0].Extent.CompleteBounds;
                OutputPorts[1].Extent.CroppedBounds = OutputPorts[0].Extent.CroppedBounds;
                OutputPorts[1].Extent.PixelSize = OutputPorts[0].Extent.PixelSize;
            }
            else
            {
                OutputPorts[1].Extent.CompleteBounds = extent.Original.CompleteBounds;
                OutputPorts[1].Extent.CroppedBounds = extent.Original.CroppedBounds;
                OutputPorts[1].Extent.PixelSize = extent.Original.PixelSize;
            }

            // This is where a Replace validation error from above is returned, after all extents
            // have been set.
            if (result is not null && result.IsError)
                return result;

            var document = AnalysisCore.Site.GetDocumentForFile(Compatibility.GetSelectionOperation(Pipeline).FilePath, false);
            if (document is null)
                return OperationResult.Error(ResourceStrings.VoxelResultOperation_MissingSelectionDocument);

            // Replace and NewChannels write into the source image set, so zoomed input is refused.
            // Each writing mode also checks that the container is not read-only and that it allows
            // the specific modification.
            bool scaled = extent.IsZoomed;
            if (m_settings.OutputMode == VoxelResultMode.Replace)
            {
                if (scaled)
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_ReplaceOriginalScaledUnsupported);

                if (document.ImageContainer.IsReadOnly)
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_ReplaceOriginalReadOnlyUnsupported);

                if (!document.ImageContainer.IsModificationAllowed(Modifications.ModifySourceChannels))
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_ReplaceOriginalSISOnly);
            }

            if (m_settings.OutputMode == VoxelResultMode.NewChannels)
            {
                if (scaled)
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_NewChannelsScaledUnsupported);

                if (document.ImageContainer.IsReadOnly)
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_NewChannelsReadOnlyUnsupported);

                if (!document.ImageContainer.IsModificationAllowed(Modifications.ModifySourceImages))
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_NewChannelSISOnly);
            }

            if (m_settings.OutputMode == VoxelResultMode.NewImageSet)
            {
                if (document.ImageContainer.IsReadOnly)
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_NewImageSetReadOnlyUnsupported);

                if (!document.ImageContainer.IsModificationAllowed(Modifications.AddImageSet))
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_NewImageSetSISOnly);
            }

            if (m_settings.OutputMode == VoxelResultMode.NewDocument)
            {
                // NewDocument needs a path whose extension matches one of the formats that the
                // factory supports for the output extent. The match ignores case and adds a
                // leading dot, so for a format f a path ending in "." + f in any case passes. The
                // error message names the first supported format, and any exception from parsing
                // the path becomes an invalid-file error.
                if (string.IsNullOrWhiteSpace(m_settings.OutputFilePath))
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_MissingFileName);

                try
                {
                    var fileInfo = new System.IO.FileInfo(m_settings.OutputFilePath);
                    string[] formats = StorageFactory.DetermineSupportedImageFormats(GetPrimaryOutputPort().Extent);
                    var fileFormatOkay = formats.Any(f => fileInfo.Extension.Equals("." + f, StringComparison.OrdinalIgnoreCase));
                    if (!fileFormatOkay)
                        return OperationResult.Error(string.Format(ResourceStrings.VoxelResultOperation_InvalidFileFormat,
                                                                   formats[0]));
                }
                catch (Exception ex)
                {
                    return OperationResult.Error(ResourceStrings.VoxelResultOperation_InvalidFile, ex);
                }
            }

            // Every mode except TempDocument must produce at least one channel.
            if (m_settings.OutputMode != VoxelResultMode.TempDocument && outputChannels.Length == 0)
                return OperationResult.Error(ResourceStrings.VoxelResultOperation_MissingChannels);

            // The warning is given only when there is no error: the pipeline has voxel operations
            // but neither stores a voxel result nor has a segmenter.
            var pipelineValidation = PipelineValidation.ValidatePipeline(Pipeline);
            if (pipelineValidation.HasVoxelOperations
                && !pipelineValidation.StoresVoxelResult
                && !pipelineValidation.HasSegmenter
                && !result.IsError)
            {
                return OperationResult.Warning(ResourceStrings.VoxelResultOperation_NoOutputStored);
            }

            return result;
        }

        public override void CreateOutputStorages()
        {
            var outputVoxelPort = OutputPorts[0];
            var outputObjectPort = OutputPorts[1];

            var gzipCompression = AnalysisPreferences.Get().GZipCompression;
            SelectionOperation selection = null;
            string imageFilePath = null;
            string imageSetId = null;
            // The selection is needed for its file and image set in the modes that write into the
            // source document, for AsInput compression in NewDocument, and for the object storage
            // when this is not the object target. Because && binds tighter than ||, the last
            // clause is NewDocument together with AsInput.
            if (!UseAsObjectTarget ||
                m_settings.OutputMode == VoxelResultMode.NewImageSet ||
                m_settings.OutputMode == VoxelResultMode.NewChannels ||
                m_settings.OutputMode == VoxelResultMode.Replace ||
                m_settings.OutputMode == VoxelResultMode.NewDocument && gzipCompression == AnalysisGZipCompression.AsInput)
            {
                selection = Compatibility.GetSelectionOperation(Pipeline);
                if (selection is null)
                    throw new InvalidOperationException("Pipeline has no selection operation!");
                imageFilePath = selection.FilePath;
                imageSetId = selection.ImageSetId;
            }

            // These are the extents prepared by Configure, so Configure must run before this
            // method.
            var extent = OutputPorts[0].Extent;
            if (m_settings.OutputMode == VoxelResultMode.TempDocument)
            {
                // check if we actually have to create a new storage or we can just create a delegate
                // reason for delegate: writing to a written storage leads to an error
                var directChannels = InputPorts[0].Extent.Channels;
                bool containsAll = GetInputChannelIdentifier().All(x => directChannels.Contains(x));
                // A delegate is used when all channels are already on the input, because writing
                // again to a storage that has already been written leads to an error.
                if (containsAll)
                    outputVoxelPort.Storage = StorageFactory.CreateDelegateVoxelStorage(
                        GetInputStorage<VoxelStorage>(0), true);
                else
                    outputVoxelPort.Storage = StorageFactory.CreateVoxelStorage(Adapter, extent);

            }
            else
            {
                // Each mode maps to a document, a scope and a create mode. TempDocument is handled
                // above, so only unknown values reach the default branch, which throws.
                var createParams = new VoxelStorageCreateParams();
                switch (m_settings.OutputMode)
                {
                    case VoxelResultMode.NewDocument:
                        createParams.DocumentName = OutputFilePath;
                        createParams.ScopeName = OutputImageSetName;
                        createParams.Mode = VoxelStorageCreateMode.NewDocument;
                        break;
                    case VoxelResultMode.NewImageSet:
                        createParams.DocumentName = imageFilePath;
                        createParams.ScopeName = OutputImageSetName;
                        createParams.Mode = VoxelStorageCreateMode.NewScope;
                        break;
                    case VoxelResultMode.Replace:
                        createParams.DocumentName = imageFilePath;
                        createParams.SourceScopeID = imageSetId;
                        createParams.Mode = VoxelStorageCreateMode.OpenForWrite;
                        break;
                    case VoxelResultMode.NewChannels:
                        createParams.DocumentName = imageFilePath;
                        createParams.SourceScopeID = imageSetId;
                        createParams.Mode = VoxelStorageCreateMode.NewChannels;
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                // AsInput copies gzip only when the source document's container uses it. A missing
                // document or container, or any other compression, falls back to none. Values not
                // listed leave the compression at its default.
                switch (gzipCompression)
                {
                    case AnalysisGZipCompression.Always:
                        createParams.Compression = KnownImageCompressions.Gzip;
                        break;
                    case AnalysisGZipCompression.Never:
                        createParams.Compression = KnownImageCompressions.None;
                        break;
                    case AnalysisGZipCompression.AsInput:
                        var document = Site.GetDocumentForFile(imageFilePath, true);
                        if (document?.ImageContainer is null ||
                            document.ImageContainer.Compression != KnownImageCompressions.Gzip)
                        {
                            createParams.Compression = KnownImageCompressions.None;
                        }
                        else
                        {
                            createParams.Compression = KnownImageCompressions.Gzip;
                        }
                        break;
                }

                outputVoxelPort.Storage = StorageFactory.InternalCreateVoxelStorage(createParams, extent, Adapter.Metric);
            }

            // The object storage is built on the new voxel result when this is the object target.
            // Otherwise it is built on the selection's object output storage; the selection is
            // always fetched above in that case.
            if (UseAsObjectTarget)
                outputObjectPort.Storage = StorageFactory.CreateObjectStorage(Adapter, (VoxelStorage)outputVoxelPort.Storage, outputObjectPort.Extent);
            else
            {
                var input = selection.OutputPorts[1].Storage as VoxelStorage;
                outputObjectPort.Storage = StorageFactory.CreateObjectStorage(Adapter, input, outputObjectPort.Extent);
            }
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // The settings are replaced as a whole, and the default factory is passed to the
            // shared loader.
            m_settings = LoadJsonSettings<VoxelResultOperationSettings>(json, errorHandler, VoxelResultOperationSettings.CreateDefault);
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // The whole settings object goes into the element's inner text as JSON, which is the
            // form LoadJsonSettings reads.
            element.InnerText = Newtonsoft.Json.JsonConvert.SerializeObject(m_settings);
        }

        // returns the identifiers of the currently selected input channels or default channels if automatic selection is enabled
        private IEnumerable<ChannelIdentifier> GetInputChannelIdentifier()
        {
            // Automatic mode uses the defaults for the current output mode, and otherwise the
            // explicit Channels. Either way, the ids are resolved to identifiers through the
            // primary input port.
            var inputIds = m_settings.AutoChannels ? GetDefaultChannels(m_settings.OutputMode) : Channels;
            return StorageFactory.GetChannelIdentifiers(GetPrimaryInputPort(), inputIds);
        }
        
        /// <summary>
        /// Gets the default channels the operation should add based on the current pipeline configuration and result mode
        /// </summary>
        /// <param name="mode">The current result mode.</param>
        /// <returns>The channels which should be created by the operation.</returns>
        public InputId[] GetDefaultChannels(VoxelResultMode mode)
        {
            // The defaults start from the latest channels on the input. NewChannels drops the
            // channels already in the original image. Replace keeps only derived channels, meaning
            // those whose Id differs from their OriginalId, whose original is present. For
            // example, with originals A and B and a latest channel with Id A2 derived from A,
            // Replace picks only A2.
            var inputPort = GetPrimaryInputPort();
            switch (mode)
            {
                case VoxelResultMode.TempDocument:
                case VoxelResultMode.NewImageSet:
                case VoxelResultMode.NewDocument:
                    return StorageFactory.FindLatestChannels(inputPort).Select(identifier => (InputId)(InputIdentifier)identifier).ToArray();
                case VoxelResultMode.NewChannels:
                    var primaryInputChannels = inputPort.Extent?.Original?.Channels ?? Array.Empty<ChannelIdentifier>();
                    return StorageFactory.FindLatestChannels(inputPort).Except(primaryInputChannels).Select(identifier => (InputId)(InputIdentifier)identifier).ToArray();
                case VoxelResultMode.Replace:
                    var originalChannelIds = inputPort.Extent?.Original?.Channels?.Select(oCh => oCh.Id).ToArray() ?? Array.Empty<string>();
                    return StorageFactory.FindLatestChannels(GetPrimaryInputPort())
                               .Where(ch => ch.Id != ch.OriginalId) // there is already an replace channel
                               .Where(ch => originalChannelIds.Contains(ch.OriginalId)).Select(identifier => (InputId)(InputIdentifier)identifier)
                               .ToArray();
                default:
                    return  Array.Empty<InputId>();
            }
        }

        public override OperationResult Run(IProgressMonitor monitor)
        {
            // A read-only output has nothing to write into, so the method returns Ok without
            // copying.
            var outputStorage = GetOutputStorage<VoxelStorage>(0);
            var result = AnalysisValidation.CheckOutputStorage(outputStorage);
            if (result.IsError)
                return result;

            if (outputStorage.IsReadOnly)
                return OperationResult.Ok();

            var inputPort = GetPrimaryInputPort();
            var inputChannels = GetInputChannelIdentifier();
            // The input storage is built from the same channel selection that Configure used.
            var inputStorage = StorageFactory.GetInputVoxelStorage(inputPort, inputChannels, false);
            result = AnalysisValidation.CheckInputStorage(inputStorage);
            if (result.IsError)
                return result;

            if (m_settings.OutputMode != VoxelResultMode.Replace)
            {
                VoxelStorageUtil.CopySettings(outputStorage, inputStorage);   // in this case the input storage metadata is used and cannot be changed
            }

            IAnalysisCommand command;
            try
            {
                // Only TempDocument and NewDocument wait for the command to finish.
                var waitForCompletion = Mode == VoxelResultMode.TempDocument || Mode == VoxelResultMode.NewDocument;
                command = Site.CreateVoxelResult(inputStorage, outputStorage, waitForCompletion, monitor);
            }
            catch (Exception ex)
            {
                // An exception from the site becomes an error result that carries its message.
                return OperationResult.Error(ex.Message, ex);
            }

            monitor.Done();
            // Cancellation is checked after Done, so a canceled run reports Canceled instead of
            // the command.
            return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok(command);
        }

        private int GetNewChannelOffset()
        {
            // The offset is the channel count of the selected image set or one past the highest
            // selected index, whichever is larger. For example, 3 channels with selected indices
            // {0, 4} give max(3, 5) = 5, and no selected indices give 3. Without a selection or
            // document the offset is 0.
            var selection = Compatibility.GetSelectionOperation(Pipeline);
            if (selection is null)
                return 0;
            var document = Site.GetDocumentForFile(selection.FilePath, readOnly: true);
            if (document is null)
                return 0;
            var imageSet = document.ImageContainer.GetImage(selection.ImageSetId);
            int numberOfChannels = imageSet?.Bounds.SizeC ?? 0;
            int[] indices = selection.Channels;
            if (indices.Any())
                return Math.Max(numberOfChannels, indices.Max() + 1);
            return numberOfChannels;
        }

        private ChannelIdentifier[] ValidateReplaceChannels(ChannelIdentifier[] inputChannels, ref OperationResult result)
        {
            // Each failing check overwrites result, so only the last failing message is kept. The
            // returned list keeps channels whose original exists and whose own Id is not an
            // original; duplicates of the same original stay. For example, with originals A and B
            // and inputs A1 from A, A2 from A and C1 from C, there are 2 distinct origins for 3
            // inputs, so the duplicate message wins and A1 and A2 are returned.
            var originalChannelIds = InputPorts[0].Extent.Original.Channels.Select(x => x.Id).ToArray();
            if (!inputChannels.All(_chId => originalChannelIds.Contains(_chId.OriginalId)))
            {
                result = OperationResult.Error("A selected channel it not available in the original image set");
            }

            if (!inputChannels.All(_chId => !originalChannelIds.Contains(_chId.Id)))
            {
                result = OperationResult.Error("A selected channel would replace itself");
            }
            
            var numberOfReplacements = inputChannels.Select(ch => ch.OriginalId).Distinct().Count();
            if (numberOfReplacements != inputChannels.Length)
            {
                result = OperationResult.Error("Multiple selected channels would replace the same channel in the original image set");
            }

            return inputChannels.Where(_chId => originalChannelIds.Contains(_chId.OriginalId)).Where(_chId => !originalChannelIds.Contains(_chId.Id)).ToArray();
        }
    }
}
