/*
 * A disposable bundle that exposes an ONNX Runtime inference session and a calnera.ipl device,
 * with flags reporting whether each of them runs on the GPU.
 */
using System;
using System.Numerics;
using calnera.ipl;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace calnera.analysis.classifier.operation.scikit
{
    public interface IMLComputationDevices : IDisposable
    {
        InferenceSession InferenceSession { get; }
        calnera.ipl.Device IplDevice { get; }
        bool IsGPUInferenceSession { get; }
        bool IsIplUsingGPU { get; }
    }
}
