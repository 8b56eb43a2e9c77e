/*
 * Fixed human-readable names for trainer edits, kept together so every place that describes the
 * same edit uses identical text. They fit the description string that SaveChanges takes. Examples
 * include class additions and renames, training duplication and imports, and updates to colors,
 * channels and options.
 */
namespace DeepLearningTrainer.commands
{
    /// <summary>
    /// With no access modifier the class is internal. Because the members are const, their values
    /// are copied into each place that uses them.
    /// </summary>
    static class CommandStrings
    {
        public const string AddClass = "Add training class";
        public const string AddTraining = "Add training";
        public const string DeleteTraining = "Delete training";
        public const string ResetTraining = "Reset training";
        public const string AdaptTraining = "Adapt training";
        public const string ImportTraining = "Import training";
        public const string RemoveClass = "Remove training class";
        public const string RenameClass = "Rename training class";
        public const string RenameTraining = "Rename training";
        public const string DuplicateTraining = "Duplicate training";
        public const string SetActiveTraining = "Set active training";
        public const string SetTrainingClass = "Set training class";
        public const string UpdateClassColor = "Change training class color";
        public const string UpdateTraining = "Update training";
        public const string UpdateTrainingChannels = "Update training channels";
        public const string UpdateTrainingOptions = "Update training options";
    }
}
