/*
 * Lists five run-training dialog phases, from Start to Finished.
 */
namespace DeepLearningTrainer
{
    internal enum RunTrainingDialogStates
    {
        Start,
        Prepare,
        Run,
        Stopping,
        Finished
    }
}
