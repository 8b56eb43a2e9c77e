/*
 * Describes an evaluation over two channels of a voxel storage by adding Channel2 to the
 * single-channel EvaluationRequest. The three constructors hand the storage and first channel to
 * the base with either a frame, a frame and plane, or an extent and flags, each with false as the
 * last argument.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.filters;
using calnera.processing.execution;
using calnera.processing.settings;
using calnera.processing.data;
using calnera.ImageAbstraction;
using calnera.processing;

namespace calnera.analysis.binaryImageEvaluation
{
    public class BinaryEvaluationRequest : EvaluationRequest
    {
        #region Fields

        /// <summary>
        /// May be null, in which case BinaryImageEvaluator reads and checks only the first channel
        /// and hands the filter a null second block.
        /// </summary>
        public ChannelIdentifier Channel2;

        #endregion

        #region Constructor

        public BinaryEvaluationRequest(VoxelStorage storage, ChannelIdentifier channel1, ChannelIdentifier channel2, int frame)
            : base(storage, channel1, frame, false)
        {
            Channel2 = channel2;
        }

        public BinaryEvaluationRequest(VoxelStorage storage, ChannelIdentifier channel1, ChannelIdentifier channel2, int frame, int plane) :
            base(storage, channel1, frame, plane, false)
        {
            Channel2 = channel2;
        }

        public BinaryEvaluationRequest(VoxelStorage storage, ChannelIdentifier channel1, ChannelIdentifier channel2, Extent extent, ProcessingFlags flags)
            : base(storage, channel1, extent, flags, false)
        {
            Channel2 = channel2;
        }
        #endregion
    }
}
