namespace DeepLearningTrainer.commands
{
    /// <summary>
    /// Marks the undoable commands that change the document's DL trainings, so the trainer reloads
    /// its state when one of them is executed, undone or redone.
    /// </summary>
    internal interface IDLTrainerCommand
    {
    }
}
