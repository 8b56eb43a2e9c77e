/*
 * Base for operations that read the "Image" voxel input and write the "FilteredImage" voxel
 * output. Configure builds each voxel output's channel list from GetInputChannelsForOutput, either
 * as new renamed channels or as the input channels reused, and collects problems. Duplicate inputs
 * or an empty channel list become errors; non-unique new names become a warning. When OutputMode
 * is NewDocument it also checks OutputFilePath against the formats supported for the output
 * extent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using calnera.analysis.design;
using calnera.analysis.resources;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    public abstract class VoxelOperationBase : Operation, IVoxelOperation, IRenameChannelsOperation
    {
        public abstract VoxelOperationOutputMode OutputMode { get; set; }

        [BatchAnalysis]
        public abstract string OutputFilePath { get; set; }

        public abstract bool CreateNewChannels { get; set; }

        /// <summary>
        /// Derived classes may override this; the default renders as "operation (channel)".
        /// </summary>
        public virtual string ChannelNamePattern => RenameChannelsTransform.DefaultPattern;

        public virtual bool CanOverrideOriginalChannels => true;

        /// <summary>
        /// Gets the list of output channels of the primary output port.
        /// The channels are returned as InputIds so we don't lose track of renamed channels.
        /// </summary>
        [Scriptable]
        public InputId[]? OutputChannels
        {
            get
            {
                // Null when there is no primary output port, extent or channel list; each channel
                // is cast to InputId.
                OutputPort? port = GetPrimaryOutputPort();
                Extent? extent = port?.Extent;
                var channels = extent?.Channels;
                return channels?.Select(ch => (InputId)ch).ToArray();
            }
        }

        protected virtual VoxelOperationType OperationType => VoxelOperationType.ChannelSelectingOnly;

        protected VoxelOperationBase(OperationDescriptor descriptor) : base(descriptor)
        {
            // Called from the base constructor, so an override of InitializePorts runs before the
            // derived class's constructor body.
            InitializePorts();
        }

        /// <summary>
        /// If several output channels have the input as parent, the last one wins; null if none.
        /// </summary>
        public ChannelIdentifier? GetOutputChannelForInput(VoxelStorage outputStorage, ChannelIdentifier inputChannel)
            => outputStorage.Extent.Channels.LastOrDefault(outCh => outCh.ParentId == inputChannel.Id);

        public override OperationResult Configure()
        {
            OperationResult result = base.Configure();
            // Problems are gathered across all ports and turned into the result only at the end,
            // after the file checks.
            string problemImportance = string.Empty;
            string problemDuplicateNames = string.Empty;

            foreach (var port in OutputPorts.Where(port => port.StorageType == StorageType.Voxel && port.Extent != null)!)
            {
                port.Extent!.RemoveOffset();

                // Only channel-selecting operations have their channels rebuilt here; other types
                // keep the extent's channels.
                if (this.OperationType == VoxelOperationType.ChannelSelectingOnly)
                {
                    var inputChannels = this.GetInputChannelsForOutput() ?? Array.Empty<ChannelIdentifier>();
                    // Uses the default equality of ChannelIdentifier; selecting the same channel
                    // twice gives 1 distinct of 2 and an error.
                    if (inputChannels.Distinct().Count() < inputChannels.Count())
                    {
                        problemImportance = ResourceStrings.VoxelOperationBase_DuplicateInputs;
                    }

                    if (CreateNewChannels)
                    {
                        var renamer = new RenameChannelsTransform((IRenameChannelsOperation)this);
                        var builder = new ChannelIdentifierBuilder(port, true);
                        // Null inputs are skipped; each new channel is named by the pattern from
                        // its index and name.
                        foreach (var inCh in inputChannels.Where(ch => ch != null))
                            builder.AddNew(inCh!, renamer.ApplyPattern);

                        port.Extent!.Channels = builder.ToArray(true);

                        // Example: two inputs both named "Ch1" under pattern "$n" give 1 distinct
                        // name of 2, which raises the warning.
                        var uniqueNamesCount = port.Extent.Channels.Select(ch => ch.Name).Distinct().Count();
                        if (port.Extent.Channels.Length != uniqueNamesCount)
                        {
                            problemDuplicateNames = ResourceStrings.VoxelOperationBase_NotUniqueChannelNames;
                        }
                    }
                    else
                    {
                        port.Extent!.Channels = ChannelIdentifierBuilder.FromInputs(port, inputChannels, null);
                    }

                    // A null list becomes empty, so the check below reports an invalid selection.
                    port.Extent!.Channels ??= Array.Empty<ChannelIdentifier>();

                    if (port.Extent.Channels.Length == 0)
                    {
                        problemImportance = ResourceStrings.VoxelOperationBase_InvalidChannelSelection;
                    }
                }
            }

            if (OutputMode == VoxelOperationOutputMode.NewDocument)
            {
                // NewDocument output needs a file name whose extension matches a supported format,
                // ignoring case; the error names the first supported format.
                if (string.IsNullOrWhiteSpace(OutputFilePath))
                    return OperationResult.Error(ResourceStrings.VoxelOperationBase_MissingFileName);

                try
                {
                    var outFile = new FileInfo(OutputFilePath);
                    var supportedFormats = StorageFactory.DetermineSupportedImageFormats(OutputPorts.FirstOrDefault(p => p.StorageType == StorageType.Voxel)?.Extent);
                    if (!supportedFormats.Any(f => outFile.Extension.Equals("." + f, StringComparison.OrdinalIgnoreCase)))
                        return OperationResult.Error(string.Format(ResourceStrings.VoxelOperationBase_InvalidFileFormat, supportedFormats[0]));
                }
                catch (Exception ex)
                {
                    return OperationResult.Error(ResourceStrings.VoxelOperationBase_InvalidFile, ex);
                }
            }

            // A base error is kept as is; otherwise a collected error outranks the duplicate-name
            // warning.
            if (result.IsOk)
            {
                if (!string.IsNullOrWhiteSpace(problemImportance))
                    result = OperationResult.Error(problemImportance!);
                else if (!string.IsNullOrWhiteSpace(problemDuplicateNames))
                    result = OperationResult.Warning(problemDuplicateNames!);
            }

            return result;
        }

        public abstract IEnumerable<ChannelIdentifier>? GetInputChannelsForOutput();

        protected virtual void InitializePorts()
        {
            // The input port accepts multi-component channels.
            CreateInputPort("Image", StorageType.Voxel).SupportsMultiComponentChannels = true;
            CreateOutputPort("FilteredImage", StorageType.Voxel);
        }
    }
}
