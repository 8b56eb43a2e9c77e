/*
 * Defines an abstract operation that combines a primary image channel with one secondary channel
 * from a second voxel input port named "Image2", using a BinaryImageToImageFilter. The secondary
 * channel is the first channel connected to InputPorts[1], and the primary channels come from
 * InputPorts[0]. The secondary channel is requested, and used to narrow preview bounds, only when
 * the filter's NeedsSecondInput is set. The creation methods build a BinaryImageToImageProcessor
 * without primary or output channels, and UpdateProcessor supplies those channels afterwards.
 */
using System.Linq;
using calnera.analysis.binaryImageToImage.filters;
using calnera.analysis.binaryImageToImage.processing;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preview;

namespace calnera.analysis.binaryImageToImage.operations
{
    public abstract class BinaryImageToImageOperation : ImageOperation<BinaryImageToImageFilter>
    {
        public BinaryImageToImageOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            // SecondaryChannel reads and connects this port as InputPorts[1].
            CreateInputPort("Image2", StorageType.Voxel).SupportsMultiComponentChannels = true;
        }

        #region ParameterProperties

        [Scriptable]
        public InputId SecondaryChannel
        {
            get
            {
                // Only the first connected channel counts, and the result is null when the port
                // has no channels.
                return InputPorts[1].Channels?.FirstOrDefault();
            }
            set
            {
                // Returning early when the value is unchanged avoids calling SetConnection again
                // for the same channel.
                if (SecondaryChannel == value)
                    return;
                InputPorts[1].SetConnection(value);
            }
        }

        #endregion //ParameterProperties

        #region Implementation

        protected override ChannelIdentifier[] GetAllRequiredInputChannels()
        {
            // A null result means there is nothing to compute.
            if (Channels == null || Channels.Length == 0)
                return null;

            if (Filter.NeedsSecondInput)
            {
                // When the filter needs a second input but none is chosen, null is returned
                // instead of a partial channel list.
                if (SecondaryChannel == null)
                    return null;

                // Union drops duplicates, so a secondary channel that is also a primary channel is
                // requested only once.
                return StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels.Union(new InputId[] { SecondaryChannel })).ToArray();
            }
            else
            {
                return StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels).ToArray();
            }
        }

        protected override IProcessor CreateImageProcessor(VoxelStorage inputStorage, VoxelStorage outputStorage)
        {
            var processor = new BinaryImageToImageProcessor()
            {
                Filter = Filter,
                InputStorage = inputStorage,
                OutputStorage = outputStorage,
                Input2Channel = ((Storage)inputStorage).Extent.Channels.FirstOrDefault(ch => ch.Id == SecondaryChannel?.Id)
            };
            return processor;
        }

        protected override IProcessor CreatePreviewImageProcessor(VoxelStorage inputStorage, PreviewResult previewResult)
        {
            // No OutputStorage is set here, because the preview result is written into
            // PreviewResult.
            var processor = new BinaryImageToImageProcessor()
            {
                Filter = Filter,
                InputStorage = inputStorage,
                Input2Channel = ((Storage)inputStorage).Extent.Channels.FirstOrDefault(ch => ch.Id == SecondaryChannel?.Id),
                CalculatePreview = true,
                PreviewResult = previewResult
            };
            return processor;
        }

        protected override bool InitPreviewWorkingBounds(VoxelStorage inputStorage, Extent previewExtent, out Bounds4D workingBounds)
        {
            if (Filter.NeedsSecondInput)
            {
                // The preview area is the overlap of the secondary channel's usable data bounds
                // and the cropped preview bounds, and the result of Intersects is returned.
                var secondaryChannelId = ((Storage)inputStorage).Extent.Channels.FirstOrDefault(ch => ch.Id == SecondaryChannel.Id);
                return Bounds4D.Intersects(
                    VoxelStorageUtil.GetUsableDataBoundsForChannel(inputStorage, secondaryChannelId),
                    previewExtent.CroppedBounds, out workingBounds);
            }
            else
            {
                // Without a second input, the whole cropped preview extent is used and setup
                // always succeeds.
                workingBounds = previewExtent.CroppedBounds;
                return true;
            }
        }

        /// <summary>
        /// This sets the channels that the creation methods leave unset, so a processor built above
        /// has Input1Channel and OutputChannel only after this call.
        /// </summary>
        protected override void UpdateProcessor(IProcessor processor, ChannelIdentifier inputChannel, ChannelIdentifier outputChannel)
        {
            (processor as BinaryImageToImageProcessor).Input1Channel = inputChannel;
            (processor as BinaryImageToImageProcessor).OutputChannel = outputChannel;
        }

        #endregion //Implementation
    }
}
