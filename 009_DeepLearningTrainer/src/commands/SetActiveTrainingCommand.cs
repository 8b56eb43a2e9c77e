/*
 * Records which training is active by writing its id as invariant-culture text into one metadata
 * entry named and tagged "ActiveDLTrainer". The entry is created on first use and updated
 * afterwards. The add-or-update choice is made in execute, so undo, redo and the audit trail entry
 * depend on execute having run first.
 */
using calnera.browser;
using calnera.browser.commands;
using imagecore.interop;
using imagecore.metadata;
using System.Globalization;

namespace DeepLearningTrainer.commands;

internal class SetActiveTrainingCommand : MetadataCommand, IDLTrainerCommand
{
    private readonly long m_newId;
    private Command m_updateOrCreate;

    public SetActiveTrainingCommand(Document document, long id) : base(document)
    {
        m_newId = id;
    }

    /// <summary>
    /// Returns false before execute, because no inner command exists yet.
    /// </summary>
    public override bool canUndo() => m_updateOrCreate != null && m_updateOrCreate.canUndo();

    public override bool execute()
    {
        Document document = ExecutionContext.getDocument();

        using (var store = document.CreateMetadataStore())
        {
            // The stored value is not loaded since it is about to be overwritten; every other part
            // of the entry is queried.
            var query = new MetadataQuery
            {
                Tag = "ActiveDLTrainer",
                Name = "ActiveDLTrainer",
                Parts = MetadataEntryParts.All &~MetadataEntryParts.Value,
            };
            var entry = store.QueryFirst(query);

            if (entry == null)
            {
                // InvariantCulture keeps the stored text independent of the current culture, for
                // example in how a negative sign is written.
                entry = new MetadataEntry()
                {
                    Name = "ActiveDLTrainer",
                    StringValue = m_newId.ToString(CultureInfo.InvariantCulture), // int64 -> string
                    Tags = new string[] { "ActiveDLTrainer" },
                };
                m_updateOrCreate = new AddMetadataCommand(document, entry);
            }
            else
            {
                entry.StringValue = m_newId.ToString(CultureInfo.InvariantCulture); // int64 -> string
                m_updateOrCreate = new UpdateMetadataCommand(document, entry);
            }
            return m_updateOrCreate.execute();
        }
    }

    public override string getDescription() => "Set active training";

    public override bool undo() => m_updateOrCreate.undo();

    public override bool redo() => m_updateOrCreate.redo();

    /// <summary>
    /// Returns null before execute has chosen the inner command.
    /// </summary>
    protected override AuditTrailEntry CreateAuditTrailEntry() => m_updateOrCreate?.AuditTrailEntry;
}
