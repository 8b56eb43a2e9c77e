/*
 * Bundles everything needed to mask one tile: input and output storages, channels, frame, plane
 * and bounds, plus the boolean mask and the invert flag. ObjectMaskImpl rewrites a single instance
 * before each MaskRegion call.
 */
using System.Drawing;
using calnera.analysis.core;

namespace calnera.analysisoperations.voxel
{
    #region MaskParam
    /// <summary>
    /// Data structure containing the bundled mask relevant data 
    /// </summary>
    class MaskParam
    {
        public VoxelStorage input;
        public ChannelIdentifier[] inputChannels;
        public int inputFrame;
        public int inputPlane;
        public Rectangle inputBounds;
        
        public VoxelStorage output;
        public ChannelIdentifier[] outputChannels;
        public int outputFrame;
        public int outputPlane;
        public Rectangle outputBounds;
        
        public bool[] mask;
        public bool invert;
    }
    #endregion
}
