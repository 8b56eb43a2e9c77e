/*
 * Training progress states, with None as the zero default value.
 */
namespace DeepLearningTrainer.data
{
    internal enum TrainingStates
    {
        None = 0,
        Sampling,
        StartTraining,
        Training,
        Stopping,
        CreateOnnx,
        Finished,
    }
}
