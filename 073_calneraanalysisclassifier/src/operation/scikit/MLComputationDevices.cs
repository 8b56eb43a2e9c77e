namespace calnera.analysis.classifier.operation.scikit;

using Microsoft.ML.OnnxRuntime;
using calnera.ipl;
using calnera.cudaManagement;
using Microsoft.ML.OnnxRuntime.Tensors;
using calnera.analysis.classifier.classifier;
using calnera.ImageAbstraction;
using analysisoperations.classifier;
using System.Linq;

/// <summary>
/// Holds the IPL filter device and, when a model is given, an ONNX session, on GPU if possible and
/// otherwise on CPU. Dispose frees all of them.
/// </summary>
public class MLComputationDevices : IMLComputationDevices
{
    private ExclusiveCudaUsageWrapper exclusiveSession;
    private IplDeviceWrapper iplWrapper;
    private OnnxSessionWrapper sessionWrapper;

    /// <summary>
    /// The inference session is responsible for running the deep learning model with ONNX
    /// </summary>
    public InferenceSession InferenceSession { get; private set; }

    /// <summary>
    /// True if the inference session is running on the GPU.
    /// </summary>
    public bool IsGPUInferenceSession { get; private set; }

    /// <summary>
    /// Filter device for IPL feature calculation.
    /// </summary>
    public Device IplDevice { get; private set; }

    /// <summary>
    /// True if the iplDevice is running on the GPU.
    /// </summary>
    public bool IsIplUsingGPU { get; private set; }

    /// <summary>
    /// True if the model's probability output is sklearn's ZipMap (a sequence of maps) rather than a tensor.
    /// </summary>
    public bool HasZipMap => InferenceSession != null
        && InferenceSession.OutputMetadata.Values.Any(output => output.OnnxValueType != OnnxValueType.ONNX_TYPE_TENSOR);

    /// <summary>
    /// Constructor if inference session is not needed. Creates filter devices for IPL feature calculation.
    /// </summary>
    public MLComputationDevices()
    {
        FallbackInitialization();
    }

    /// <summary>
    /// Constructor if inference session is needed (because the model is present). Creates filter devices for IPL feature calculation and an inference session for deep learning.
    /// </summary>
    /// <param name="modelData"></param>
    public MLComputationDevices(byte[] modelData)
    {
        if (modelData != null)
        {
            // Both factories are passed so the model is loaded again on CPU when the exclusive GPU
            // wrapper cannot be made.
            InitializeWithModel((gpuOptions, iplID) =>
                new ExclusiveWrapperOptions(modelData, iplID, gpuOptions),
                (cpuOts) => new OnnxSessionWrapperOptions(modelData, sessionOptions: new SessionOptions(), cpuOptions: cpuOts));
        }
        else
        {
            FallbackInitialization();
        }
    }

    /// <summary>
    /// Constructor if inference session is needed (because the model is present). Creates filter devices for IPL feature calculation and an inference session for deep learning.
    /// </summary>
    /// <param name="modelFile"></param>
    public MLComputationDevices(string modelFile)
    {
        if (modelFile != null)
        {
            InitializeWithModel((gpuOptions, iplID) =>
                new ExclusiveWrapperOptions(modelFile, iplID, gpuOptions), 
                (cpuOts) => new OnnxSessionWrapperOptions(modelFile, sessionOptions: new SessionOptions(), cpuOptions: cpuOts));
        }
        else
        {
            FallbackInitialization();
        }
    }

    private void FallbackInitialization()
    {
        this.iplWrapper = CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(IplUtil.GetMachineLearningIPLOptions());
        this.IplDevice = iplWrapper?.DeviceInstance;
        this.IsIplUsingGPU = iplWrapper?.UseGPU ?? false;
    }

    private void InitializeWithModel(
        System.Func<SessionOptions, int, ExclusiveWrapperOptions> exclusiveOptionsFactory,
        System.Func<SessionOptions, OnnxSessionWrapperOptions> sessionOptionsFactory)
    {
        int? cudaID = IplUtil.GetCudaIDForIPL();

        // The GPU is used only when the preference allows it and a CUDA device is found; then one
        // wrapper gives both the IPL device and the session.
        if (MachineLearningPreferencens.PreferenceUseGPUForInference && cudaID.HasValue)
        {
            var gpuOptions = new SessionOptions();
            gpuOptions.AppendExecutionProvider_CUDA(cudaID.Value);
            this.exclusiveSession = CudaManagement.ExclusiveCudaUsageFactory.CreateExclusiveSessionWrapper(
                exclusiveOptionsFactory.Invoke(gpuOptions, cudaID.Value));

            if (this.exclusiveSession != null)
            {
                this.IplDevice = this.exclusiveSession.IplDevice;
                this.InferenceSession = this.exclusiveSession.Session;

                this.IsGPUInferenceSession = true;
                this.IsIplUsingGPU = true;
            }
        }

        // This is also the path when GPU creation returned null, so a failed GPU setup falls back
        // to CPU.
        if (this.exclusiveSession == null)
        {
            this.iplWrapper = CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(IplUtil.GetMachineLearningIPLOptions());
            var inferenceSessionOptions = sessionOptionsFactory(CreateCPUOptions());
            this.sessionWrapper = CudaManagement.InferenceSessionFactory.CreateInferenceSessionWrapper(inferenceSessionOptions);

            this.IplDevice = this.iplWrapper?.DeviceInstance;
            this.InferenceSession = this.sessionWrapper?.Session;

            this.IsGPUInferenceSession = false;
            // The IPL device may still run on GPU even when inference runs on CPU.
            this.IsIplUsingGPU = this.iplWrapper?.UseGPU ?? false;
        }
    }

    /// <summary>
    /// One thread, sequential runs and no graph optimization keep each session small, since several
    /// threads may each hold one.
    /// </summary>
    internal static SessionOptions CreateCPUOptions()
    {
        var onnxDevice = new SessionOptions();
        onnxDevice.AppendExecutionProvider_CPU(1);
        onnxDevice.InterOpNumThreads = 1;
        onnxDevice.IntraOpNumThreads = 1;
        onnxDevice.ExecutionMode = ExecutionMode.ORT_SEQUENTIAL;
        onnxDevice.GraphOptimizationLevel = GraphOptimizationLevel.ORT_DISABLE_ALL;
        onnxDevice.EnableMemoryPattern = true;

        return onnxDevice;
    }
    

    /// <summary>
    /// Dispose InferenceSession, dispose Ipl device. Thread safe.
    /// </summary>
    public void Dispose()
    {
        // The public references are cleared before the wrappers are disposed, so later readers see
        // null and not a disposed object.
        InferenceSession = null;
        IplDevice = null;

        this.sessionWrapper?.Dispose();
        this.sessionWrapper = null;

        this.iplWrapper?.Dispose();
        this.iplWrapper = null;

        this.exclusiveSession?.Dispose();
        this.exclusiveSession = null;
    }
}
