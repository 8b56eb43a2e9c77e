/*
 * Stores a trainer setup descriptor as a metadata entry tagged "DLTrainer", adding it when the
 * descriptor has no id yet and updating it otherwise. It can also mark the entry as the active
 * training and apply style rules. The active-training and style-rule sub-commands are created
 * inside execute, so they exist only after it has run. Undo reverses execute's order, and redo
 * replays it.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.styles.commands;
using imagecore.interop;
using imagecore.metadata;

namespace DeepLearningTrainer.commands;
internal class SaveTrainingCommand : UndoableCommand, IDLTrainerCommand
{
    /// <summary>
    /// MetadataId reads this entry's Id. Callers read it after the command has run and pass it to
    /// descriptor.Saved.
    /// </summary>
    private readonly MetadataEntry m_entry;
    private string m_description;
    private StyleRule[] m_styleRules;
    private bool m_setActive;

    private readonly Command m_updateOrCreate;
    private Command m_setActiveCommand;
    private Command m_updateRulesCommand;

    public SaveTrainingCommand(Document document, DLTrainerSetupDescriptor descriptor, bool setActive) : this(document, descriptor, null, setActive) { }

    public SaveTrainingCommand(Document document, DLTrainerSetupDescriptor descriptor, StyleRule[] styleRules, bool setActive) :
        base(document, ChangeType.METADATA)
    {
        m_entry = new MetadataEntry
        {
            Id = descriptor.MetadataId,
            Name = descriptor.Name,
            StringValue = descriptor.SerializedTrainerSetup,
            Tags = new string[] { "DLTrainer" },
        };

        // INVALID_ID marks a descriptor that was never saved, so its entry is added; any other id
        // updates the existing entry.
        if (descriptor.MetadataId == MetadataEntry.INVALID_ID)
        {
            m_updateOrCreate = new AddMetadataCommand(document, m_entry);
            m_description = "Add training";
        }
        else
        {
            m_updateOrCreate = new UpdateMetadataCommand(document, m_entry);
            m_description = "Update training";
        }

        m_styleRules = styleRules;

        m_setActive = setActive; 
    }

    /// <summary>
    /// TrainerCommands.SaveTraining sets this to replace the default "Add training" or "Update
    /// training" text.
    /// </summary>
    public string Description
    {
        get { return m_description; }
        set { m_description = value; }
    }

    public long MetadataId => m_entry.Id;

    public override bool canUndo()
    {
        // m_setActiveCommand is null before execute or when setActive is false; in that case only
        // the add/update step decides.
        return m_updateOrCreate.canUndo() && (m_setActiveCommand == null || m_setActiveCommand.canUndo());
    }

    public override bool execute()
    {
        var document = ExecutionContext.getDocument();

        bool success = m_updateOrCreate.execute();

        if (m_setActive)
        {
            // This is created after the add/update step has run, so it takes m_entry.Id as it
            // stands at that point.
            m_setActiveCommand = new SetActiveTrainingCommand(document, m_entry.Id);
            success &= m_setActiveCommand.execute();
        }
        // The rules command may come back null, in which case no rule change is made or undone.
        m_updateRulesCommand = UpdateRuleCommand.CreateUpdateRulesCommand(document, m_styleRules, false);
        if (m_updateRulesCommand != null)
        {
            success &= m_updateRulesCommand.execute();
        }
        return success;
    }

    public override string getDescription() => m_description;

    public override bool undo()
    {
        // Undo runs in reverse of execute: rules first, then the active training, then the
        // metadata entry.
        bool success = true;
        if (m_updateRulesCommand != null)
        {
            success &= m_updateRulesCommand.undo();
        }
        if (m_setActiveCommand != null)
        {
            success &= m_setActiveCommand.undo();
        }
        success &= m_updateOrCreate.undo();
        return success;
    }

    public override bool redo()
    {
        bool success = m_updateOrCreate.redo();
        if (m_setActiveCommand != null)
        {
            success &= m_setActiveCommand.redo();
        }
        if (m_updateRulesCommand != null)
        {
            success &= m_updateRulesCommand.redo();
        }
        return success;
    }
}
