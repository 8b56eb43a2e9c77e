/*
 * Describes a region of voxel data to evaluate and decides how much of it a sampled evaluation
 * should read. Each constructor first unwraps any chain of zoomed storages to the base storage and
 * records the channel. It then sets the processing flags and narrows an extent to a frame, to a
 * frame and plane, or to a caller-given subset. That extent comes either from the storage's own
 * extent or from the extent available for the channel. The static DetermineEvaluationSettings
 * turns a scenario and the cropped volume into a target voxel count, a tile width and an intensity
 * mode, and the instance overload applies it to this request's Extent and EvaluationAmount.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using System;

namespace calnera.analysis.imageEvaluation {
    public class EvaluationRequest {
        #region Evaluation parameters
        // Evaluation Scenario
        public EvaluationScenario EvaluationAmount = AnalysisPreferences.Get().DefaultEvaluationAmount;

        // Evaluator
        public string EvaluatorId;
        public IProcessingSettings[] Settings;
        public ProcessingFlags EvaluationFlags;

        #endregion

        #region Voxel Storage
        // Storage
        public VoxelStorage Storage;
        public Extent Extent;
        public ChannelIdentifier Channel;
        public IPixelTypeComponent Component;
        #endregion


        #region Constructor
        /// <summary>
        /// Single-frame request; the extent is cut down to the given frame only.
        /// </summary>
        public EvaluationRequest(VoxelStorage storage, ChannelIdentifier channel, int frame, bool useCroppedBounds = false) {

            Storage = GetBaseVoxelStorage(storage);
            Channel = channel;

            this.EvaluationFlags = ProcessingFlags.SingleFrame;

            // With cropped bounds the subset is taken from the unwrapped storage's extent;
            // otherwise it is taken from the extent that actually holds data for this channel.
            if (useCroppedBounds)
                Extent = RegionUtils.GetSubset(Storage.Extent, frame);
            else
                Extent = RegionUtils.GetSubset(RegionUtils.GetAvailableExtent(Storage, channel), frame);
        }

        /// <summary>
        /// Same as the frame constructor, but narrowed to one plane and flagged as a single plane.
        /// </summary>
        public EvaluationRequest(VoxelStorage storage, ChannelIdentifier channel, int frame, int plane, bool useCroppedBounds = false) {

            Storage = GetBaseVoxelStorage(storage);
            Channel = channel;

            this.EvaluationFlags = ProcessingFlags.SinglePlane | ProcessingFlags.SingleFrame;

            if (useCroppedBounds)
                Extent = RegionUtils.GetSubset(Storage.Extent, frame, plane);
            else
                Extent = RegionUtils.GetSubset(RegionUtils.GetAvailableExtent(Storage, channel), frame, plane);
        }

        /// <summary>
        /// The caller's flags are stored and also passed to GetSubset, so they shape both the
        /// extent and how the evaluation later runs.
        /// </summary>
        public EvaluationRequest(VoxelStorage storage, ChannelIdentifier channel, Extent subset, ProcessingFlags flags, bool useCroppedBounds = false) {

            Storage = GetBaseVoxelStorage(storage);
            Channel = channel;

            this.EvaluationFlags = flags;

            if (useCroppedBounds)
                Extent = RegionUtils.GetSubset(Storage.Extent, subset, flags);
            else
                Extent = RegionUtils.GetSubset(RegionUtils.GetAvailableExtent(Storage, channel), subset, flags);
        }

        /// <summary>
        /// Follows BaseVoxelStorage through any number of nested zoom wrappers, so evaluation
        /// always reads full-resolution data; a storage that is not zoomed is returned as is.
        /// </summary>
        private VoxelStorage GetBaseVoxelStorage(VoxelStorage storage) {
            while (storage is ZoomedVoxelStorage zoomedStorage) {
                storage = zoomedStorage.BaseVoxelStorage;
            }
            return storage;
        }
        #endregion

        #region Helpers

        public void DetermineEvaluationSettings(out long voxelCount, out int tileWidth, out EvaluationIntensityMode mode) {
            DetermineEvaluationSettings(Extent, EvaluationAmount, out voxelCount, out tileWidth, out mode);
        }

        /// <summary>
        /// The default branch covers every scenario other than Medium and Complete and reads the
        /// whole cropped volume with unlimited tile width. For Medium with a volume of
        /// 1,000,000,000 voxels, 5% is 50,000,000, which lies between 8,388,608 and 134,217,728 and
        /// becomes the count, with tile width 256 and mode Normal.
        /// </summary>
        public static void DetermineEvaluationSettings(Extent extent, EvaluationScenario evaluationAmount, out long voxelCount, out int tileWidth, out EvaluationIntensityMode mode) {
            long minimum = 0;
            long maximum = 0;
            double proportion = 0;
            switch (evaluationAmount) {
                case EvaluationScenario.Medium:
                    minimum = 8 * 1024 * 1024;
                    maximum = 128 * 1024 * 1024;
                    proportion = 0.05;
                    tileWidth = 256;
                    mode = EvaluationIntensityMode.Normal;
                    break;
                case EvaluationScenario.Complete:
                    minimum = 32 * 1024 * 1024;
                    maximum = 1024 * 1024 * 1024;
                    proportion = 0.33;
                    tileWidth = 256;
                    mode = EvaluationIntensityMode.Low;
                    break;
                default:
                    voxelCount = extent.CroppedBounds.Volume;
                    tileWidth = int.MaxValue;
                    mode = EvaluationIntensityMode.None;
                    return;
            }

            long voxels = extent.CroppedBounds.Volume;
            // Volumes at or below the minimum are read completely, overriding the tile width and
            // mode chosen in the switch.
            if (voxels <= minimum) {
                voxelCount = voxels;
                tileWidth = int.MaxValue;
                mode = EvaluationIntensityMode.None;
                return;
            }

            voxels = (long)Math.Ceiling(voxels * proportion);
            // A proportional share below the minimum is raised to the minimum, which is still less
            // than the full volume because the check above already passed. For example, Medium
            // with 20,000,000 voxels gives 1,000,000, so 8,388,608 is used.
            if (voxels <= minimum) {
                voxelCount = minimum;
                return;
            }
            if (voxels > maximum) {
                voxelCount = maximum;
                return;
            }
            voxelCount = voxels;
            return;
        }
        #endregion

    }
}
