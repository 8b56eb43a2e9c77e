/*
 * Deletes a training as a single undoable step. It removes the training's metadata entry,
 * optionally switches the active training to another id, and strips the training tags from regions
 * in each given scope. All sub-commands are built in the constructor. Undo runs them in the
 * reverse order of execute.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore.commands;
using imagecore.metadata;
using System.Collections.Generic;

namespace DeepLearningTrainer.commands;

internal class DeleteTrainingCommand : UndoableCommand, IDLTrainerCommand
{
    private readonly RemoveMetadataCommand m_removeMetadataCommand;
    private readonly SetActiveTrainingCommand m_activeTrainingCommand;
    private readonly List<RemoveTrainingTagsCommand> m_removeTagsCommand = new List<RemoveTrainingTagsCommand>();

    /// <summary>
    /// One RemoveTrainingTagsCommand is made per scope, each with the same class tags. A null
    /// idToSetActive leaves the active-training entry untouched.
    /// </summary>
    public DeleteTrainingCommand(Document document, calnera.objectstore.ScopeID[] scopeIds, string[] classTags, DLTrainerSetupDescriptor descriptorToDelete, long? idToSetActive) :
        base(document, ChangeType.UNKNOWN)
    {
        m_removeMetadataCommand = new RemoveMetadataCommand(document, descriptorToDelete.MetadataId);

        foreach (var scopeId in scopeIds)
        {
            m_removeTagsCommand.Add(new RemoveTrainingTagsCommand(document, scopeId, classTags));
        }
        if (idToSetActive.HasValue)
        {
            m_activeTrainingCommand = new SetActiveTrainingCommand(document, idToSetActive.Value);
        }
    }

    public override bool canUndo()
    {
        // Only the metadata removal and, when present, the active-training change decide whether
        // undo is offered.
        return m_removeMetadataCommand.canUndo() && (m_activeTrainingCommand == null || m_activeTrainingCommand.canUndo());
    }

    public override bool execute()
    {
        bool success = m_removeMetadataCommand.execute();

        // If the metadata entry cannot be removed, nothing else runs. Later failures are folded in
        // with &= but do not stop the remaining sub-commands.
        if (!success) { return false; }

        if (m_activeTrainingCommand != null)
        {
            success &= m_activeTrainingCommand.execute();
        }

        foreach (var command in m_removeTagsCommand)
        {
            success &= command.execute();
        }
        return success;
    }

    public override string getDescription() => "Delete training";

    /// <summary>
    /// Steps run in reverse of execute: tags are restored first, then the active training, and the
    /// metadata entry last.
    /// </summary>
    public override bool undo()
    {
        bool success = true;
        foreach (var command in m_removeTagsCommand)
        {
            success &= command.undo();
        }

        if (m_activeTrainingCommand != null)
        {
            success &= m_activeTrainingCommand.undo();
        }

        success &= m_removeMetadataCommand.undo();
        return success;
    }

    /// <summary>
    /// Tag commands are replayed through execute, which queries the tagged regions again and
    /// rebuilds their undo data.
    /// </summary>
    public override bool redo()
    {
        bool success = m_removeMetadataCommand.redo();
        if (m_activeTrainingCommand != null)
        {
            success &= m_activeTrainingCommand.redo();
        }
        foreach (var command in m_removeTagsCommand)
        {
            success &= command.execute();
        }
        return success;
    }
}
