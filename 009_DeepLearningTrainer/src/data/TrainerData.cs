/*
 * Declares enums for object clustering methods, training progress states and model formats.
 */
namespace DeepLearningTrainer.data
{
	public enum ObjectClusterMethod
	{
		Simple = 0,
		BVH = 1
	}

	internal enum TrainingStates
	{
		None,
		Sampling,
		StartTraining,
		Training,
		Stopping,
		CreateOnnx,
		Finished
	}

	public enum ModelFormats
	{
		ONNX,
		CZANN
	}
}
