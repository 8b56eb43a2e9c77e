/*
 * Sets out what a trainer view model offers to the code that hosts it. It exposes get-only
 * commands for editing classes, objects and trainings, and for starting training, pipeline
 * hand-off and cloud upload. It also exposes a channel-list check, a reset callback and two hooks.
 * Implementers create every command, and callers can only read them.
 */
using System.Collections.Generic;
using System.Windows.Input;

using Vision.Wpf.Controls;

namespace DeepLearningTrainer
{
    internal interface ITrainerViewModelSite
    {
        ICommand AddObjectCommand { get; }

        ICommand AddClassCommand { get; }

        ICommand RemoveClassCommand { get; }

        ICommand RenameClassCommand { get; }

        ICommand SelectObjectCommand { get; }

        ICommand RemoveObjectCommand { get; }

        ICommand TrainCommand { get; }

        ICommand OpenInPipelineCommand { get; }

        ICommand UploadToCloudCommand { get; }

        ICommand NewTrainingCommand { get; }

        ICommand RenameTrainingCommand { get; }

        ICommand SetClassActiveCommand { get; }

        ICommand OpenDrawingHelp{ get; }

        System.Func<List<Channel>, bool> ChannelValidation { get; }

        System.Func<bool> ResetTrainingFunc { get; }

        /// <summary>
        /// Takes no arguments and returns nothing, so any problems it finds must surface through
        /// the implementer's own state.
        /// </summary>
        void ValidateTrainingSettings();

        /// <summary>
        /// The description is a plain string; CommandStrings holds matching texts.
        /// </summary>
        void SaveChanges(string commandDescription);
    }
}
