using calnera.ipl;
using Microsoft.ML.OnnxRuntime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.classifier.operation.scikit
{
    /// <summary>
    /// Abstraction for computations devices
    ///    
    /// ORT serves as the Onnx runtime
    /// 
    /// Importantly, also handles the (ORT) inference session. This class ensures, that the GPU memory is not always blocked if there are parallel training models
    ///  (i.e. huge memory blocking during the studio preview in parallel to other training -> CUDDA OOM)   
    ///  
    /// </summary>
    public interface IMLComputationDevices: IDisposable
    {
        /// <summary>
        /// Inference session
        /// </summary>
        InferenceSession InferenceSession { get; }

        /// <summary>
        /// Which IPL device is used within ORT. Can be either null (CPU), IPLISPC or IPLCuda
        /// </summary>
        Device IplDevice { get; }

        /// <summary>
        /// (Reflects IplDevice type) Flag, whether the the inferece session is CUDA
        /// </summary>
        bool IsGPUInferenceSession { get; }


        /// <summary>
        /// Does the output contain the zipMap output node class('output_probability') as an ORT->Dictionary<str,float>?
        /// (There were some models with this output. Its from a pure sklearn.pipeline.RandomForest/Hist, 4F30)
        /// </summary>
        bool HasZipMap { get; }


        /// <summary>
        /// Is the IPL preprocessing device used is GPU (relevant for disposal of intermediate IPL devices)
        /// </summary>
        bool IsIplUsingGPU { get;  }
    }
}
