/*
 * Declares the stages of the run-training dialog and the members a host of the trainer view model
 * exposes. These include commands for editing classes, objects and trainings, a channel-list
 * check, a reset function, and hooks to validate settings and save changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using Vision.Wpf.Controls;

namespace DeepLearningTrainer;

/// <summary>
/// Start is set to 0, so an uninitialized field of this type reads as Start.
/// </summary>
internal enum RunTrainingDialogStates
{
	Start = 0,
	Prepare,
	Run,
	Stopping,
	Finished
}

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

	ICommand OpenDrawingHelp { get; }

	/// <summary>
	/// Takes a list of channels and returns a bool; what true means is left to the implementer.
	/// </summary>
	Func<List<Channel>, bool> ChannelValidation { get; }

	Func<bool> ResetTrainingFunc { get; }

	void ValidateTrainingSettings();

	void SaveChanges(string commandDescription);

}
