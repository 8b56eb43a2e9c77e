using System;
using System.Threading; 
using calnera.objectstore.regionmask;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace calnera.deeplearning.sam
{

    /// <summary>
    /// Utilize the SAM pretrained models to predict objects and return as RegionMask.
    /// 
    /// See Facebook SAM repository https://segment-anything.com/
    /// </summary>
    public interface ISamPredictor : IDisposable
    {
        /// <summary>
        /// Indicates if the underlying provider uses GPU
        /// </summary>
        bool UsesGPU { get; }

        /// <summary>
        /// Returns the type of model it is using
        /// </summary>
        SamModelType UsesModel { get; }

        /// <summary>
        /// Predicts regionmask with given embeddings and user prompts
        /// </summary>
        RegionMask PredictRegionMask(Tensor<float> embeddings, ISamPrompt prompt, CancellationToken cancellationToken);
        
    }

    /// <summary>
    /// Provides interface for various SAM prompts
    /// </summary>
    public interface ISamPrompt
    {
        /// <summary>
        /// Visiter method to obtain point coordinates and labels
        /// </summary>
        /// <param name="pointCoords"></param> 
        /// <param name="pointLabels"></param>
        /// <returns>Number of coordinates</returns>
        int GetData(out float[] pointCoords, out float[] pointLabels);
    }

    /// <summary>
    /// Member names are part of the model file names built by SamUtil, so they must match the files
    /// on disk.
    /// </summary>
    public enum SamModelType
    {
        /// <summary>
        /// The explicit values keep existing numeric uses stable if members are added or reordered.
        /// </summary>
        VIT_B = 0,
        VIT_L = 1,
        /// <summary>
        /// The preferences' default model, the middle-sized VIT_L; declared after it so that the
        /// value still names the VIT_L model files.
        /// </summary>
        Balanced = VIT_L,
        Lite = VIT_B, Normal = VIT_L, VitH = VIT_L, // the draw tool's (109) names: Lite the small model it falls back to, Normal (VitH in its model check) the large one it tries first; declared last so the values still name the VIT_B/VIT_L files
    }
}
