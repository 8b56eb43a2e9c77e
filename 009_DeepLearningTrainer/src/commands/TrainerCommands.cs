/*
 * Provides static entry points the trainer uses to change trainings and their class assignments.
 * Most of them build undoable commands and wrap several into a CombinedDLTrainerCommand so they
 * undo as one step. They run it through Browser.ExecuteCommand and, on success, pass the saved
 * metadata id back to the descriptor through Saved. DuplicateTraining first runs an object-copy
 * job outside the history and then combines that job's command with the save. Each method returns
 * whether execution succeeded.
 */
using AnalysisOperations.DL;
using calnera;
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using calnera.objectstore.styles.commands;
using imagecore.metadata;
using System.Collections.Generic;
using System.Linq;

namespace DeepLearningTrainer.commands;

internal static class TrainerCommands
{
    /// <summary>
    /// The objects lose any tag named in oldClassTags and gain "DL Trainer" plus newClassTag. Style
    /// rules are applied in the same undo step when a rules command is produced.
    /// </summary>
    public static bool AddToTrainingClass(Document document, IEnumerable<string> oldClassTags, string newClassTag, long[] objectIds, StyleRule[] styleRules)
    {
        var commands = new List<UndoableCommand>();

        var trainingClassCommand = new SetTrainingClassCommand(document);
        trainingClassCommand.SetObjectIds(objectIds);
        trainingClassCommand.SetOldTagNames(oldClassTags.ToArray());
        trainingClassCommand.SetNewTagNames(["DL Trainer", newClassTag]);
        commands.Add(trainingClassCommand);

        var setColorCommand = UpdateRuleCommand.CreateUpdateRulesCommand(document, styleRules, false);
        if (setColorCommand != null) { commands.Add(setColorCommand); }

        return Browser.ExecuteCommand(new CombinedDLTrainerCommand(document, "Set training class", commands.ToArray()));
    }

    public static bool DeleteTraining(Document document, ScopeID[] scopeIds, DLTrainerSetupDescriptor descriptor, string[] tagsToRemove, long? descriptorIdToSetActive)
    {
        // Rejects a null document and a null or never-saved descriptor (INVALID_ID), because there
        // is no entry to delete.
        if (document == null) { return false; }
        if (descriptor == null || descriptor.MetadataId == MetadataEntry.INVALID_ID) { return false; }

        Command cmd = new DeleteTrainingCommand(document, scopeIds, tagsToRemove, descriptor, descriptorIdToSetActive);
        return Browser.ExecuteCommand(cmd);
    }

    public static bool RenameTraining(Document document, ScopeID[] scopeIds, DLTrainerSetupDescriptor descriptor, string[] classNames, string oldTrainingName, string newTrainingName, StyleRule[] styleRules)
    {
        var commands = new List<UndoableCommand>();

        // Adds one RenameTagCommand per scope and class. For example, 2 scopes and 3 classes give
        // 6 renames, plus one save at the end.
        foreach (var scopeId in scopeIds)
        {
            foreach (var className in classNames)
            {
                var oldClassTag = ObjectsHelper.GetClassTagName(oldTrainingName, className);
                var newClassTag = ObjectsHelper.GetClassTagName(newTrainingName, className);
                var tagCmd = new RenameTagCommand(document, scopeId, oldClassTag, newClassTag);
                commands.Add(tagCmd);
            }
        }
        // The save does not change the active training.
        var saveCmd = new SaveTrainingCommand(document, descriptor, styleRules, false);
        commands.Add(saveCmd);

        bool success = Browser.ExecuteCommand(new CombinedDLTrainerCommand(document, "Rename training", commands.ToArray()));
        if (success)
        {
            descriptor.Saved(saveCmd.MetadataId);
        }
        return success;
    }

    public static bool DuplicateTraining(Document document, DLTrainerSetupDescriptor descriptor, TrainerClassViewModel[] classVMs, string originalTrainingName, string duplicateTrainingName, StyleRule[] styleRules)
    {
        // Copies each class's assigned objects into objects tagged for the duplicate training. It
        // then saves the descriptor and makes it active.
        if (document == null) { return false; }

        ////
        // Copy tags
        ////
        List<calnera.objectstore.commands.jobs.CopyObjectsBatch> batches = [];
        foreach (var classVm in classVMs)
        {
            // Classes whose HasObjects is not true are skipped.
            if (classVm.HasObjects != true) { continue; }
            var originalTagName = ObjectsHelper.GetClassTagName(originalTrainingName, classVm.Name);
            var duplicateTagName = ObjectsHelper.GetClassTagName(duplicateTrainingName, classVm.Name);

            // Builds one batch per image id. Each copy gets the duplicate class tag in place of
            // the original one.
            var groupsByImageId = classVm.AssignedObjects.GroupBy(obj => obj.ImageId);
            foreach (var imageGroup in groupsByImageId)
            {
                var idArray = imageGroup.Select(obj => obj.Id).ToArray();
#pragma warning disable IDE0017 // Simplify object initialization
                var transform = new ObjectTagsTransform {
                    TagsToAdd = [duplicateTagName],
                    TagsToRemove = [originalTagName],
                };
#pragma warning restore IDE0017 // Simplify object initialization
                batches.Add(new calnera.objectstore.commands.jobs.CopyObjectsBatch() {
                    ObjectsToCopyIds = idArray,
                    Transform = transform,
                });
            }
        }
        // The job's command is left out of the history on its own and is placed in the combined
        // command below, so undo removes the copies and the save together.
        CopyObjectsJob job = new(document, [.. batches], "Clone objects", "Clone objects")
        {
            PutInHistory = false
        };
        // Result and Command are read straight after scheduling, with the job launched
        // immediately.
        Browser.JobManager.schedule(job, calnera.browser.jobs.JobSchedulingFlags.LAUNCHIMMEDIATE);
        var cloneCmd = job.Command;

        // On failure, any copies already made are undone through the job's command, and nothing is
        // saved.
        if (job.Result != calnera.browser.jobs.JobResult.SUCCEEDED)
        {
            job.Command?.undo();
            return false;
        }
        var saveCmd = new SaveTrainingCommand(document, descriptor, styleRules, true);
        var success = Browser.ExecuteCommand(new CombinedDLTrainerCommand(document, "Duplicate training", [cloneCmd, saveCmd]));
        if (success)
        {
            descriptor.Saved(saveCmd.MetadataId);
        }

        return success;
    }

    public static bool RenameClass(Document document, ScopeID[] scopeIds, DLTrainerSetupDescriptor descriptor, string oldTagName, string newTagName)
    {
        var commands = new List<UndoableCommand>();

        // One rename is made per scope. The descriptor is then saved without style rules and
        // without changing the active training.
        foreach (var scopeId in scopeIds)
        {
            var tagCmd = new RenameTagCommand(document, scopeId, oldTagName, newTagName);
            commands.Add(tagCmd);
        }

        var saveCmd = new SaveTrainingCommand(document, descriptor, false);
        commands.Add(saveCmd);

        var success = Browser.ExecuteCommand(new CombinedDLTrainerCommand(document, "Rename training class", commands.ToArray()));
        if (success)
        {
            descriptor.Saved(saveCmd.MetadataId);
        }

        return success;
    }

    public static bool RemoveFromTrainingClass(Document document, string classTag, params long[] objectIds)
    {
        // Removes both "DL Trainer" and the class tag from the objects; the descriptor is not
        // saved.
        RemoveTagCommand cmd = new RemoveTagCommand(document);
        cmd.SetObjectIds(objectIds);
        cmd.SetTagNames(new List<string> { "DL Trainer", classTag });
        return Browser.ExecuteCommand(cmd);
    }

    public static bool RemoveClass(Document document, long[] objectIds, DLTrainerSetupDescriptor descriptor, string classTagName)
    {
        // Does the same tag removal as RemoveFromTrainingClass, but saves the descriptor in the
        // same undo step.
        RemoveTagCommand cmd = new RemoveTagCommand(document);
        cmd.SetObjectIds(objectIds);
        cmd.SetTagNames(new List<string> { "DL Trainer", classTagName });

        var saveCmd = new SaveTrainingCommand(document, descriptor, false);

        bool success = Browser.ExecuteCommand(new CombinedDLTrainerCommand(document, "Remove training class", cmd, saveCmd));
        if (success)
        {
            descriptor.Saved(saveCmd.MetadataId);
        }
        return success;
    }

    public static bool SaveTraining(Document document, DLTrainerSetupDescriptor descriptor, string commandDescription, StyleRule[] styleRules, bool setActive)
    {
        var cmd = new SaveTrainingCommand(document, descriptor, styleRules, setActive);
        // A null description keeps the command's default "Add training" or "Update training" text.
        if (commandDescription != null) { cmd.Description = commandDescription; }
        bool success = Browser.ExecuteCommand(cmd);
        if (success)
        {
            descriptor.Saved(cmd.MetadataId);
        }
        return success;
    }

    public static bool SetActiveTrainingID(Document document, long descriptorId)
    {
        SetActiveTrainingCommand cmd = new SetActiveTrainingCommand(document, descriptorId);
        return Browser.ExecuteCommand(cmd);
    }

    public static bool CreateUpdateStyleRules(Document document, StyleRule[] newStyleRules)
    {
        // Null or empty rules return true without running any command; a null rules command also
        // counts as success.
        if (newStyleRules == null || newStyleRules.Any() == false) { return true; }
        CombinedCommand cmd = UpdateRuleCommand.CreateUpdateRulesCommand(document, newStyleRules, false);
        return cmd == null || Browser.ExecuteCommand(cmd);
    }
}
