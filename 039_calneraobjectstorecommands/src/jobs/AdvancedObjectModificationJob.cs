/*
 * Runs one modification of an AdvancedObjectModifier (closing, dilation, erosion, opening, or
 * filling or extracting inclusions) over a set of objects, wrapped in an
 * AsyncExchangeObjectsCommand. The constructor picks the job name from the modification type. run
 * executes the command, lets the modifier produce an ExchangeObjectsData, raises an INSERT event
 * for created objects and passes the data to NotifyFinished. commandFinished sits in a finally
 * block, so the command is closed even if the modification throws.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands.convert;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands.jobs
{
    public class AdvancedObjectModificationJob : DocumentJob
    {
        private AdvancedObjectModifier m_modifier;
        private long[] m_objectIds;
        private bool m_removeOriginals;

        public AdvancedObjectModificationJob(
            AdvancedObjectModifier modifier,
            long[] objectIds,
            bool removeOriginals
            )
            : base(modifier.Document)
        {
            m_modifier = modifier;
            m_objectIds = objectIds;
            m_removeOriginals = removeOriginals;

            // A modification type that is not listed here keeps whatever name the base class set.
            switch (modifier.ModificationSettings.Modification)
            {
                case AdvancedObjectModification.Closing:
                    base.Name = "Closing objects";
                    break;

                case AdvancedObjectModification.Dilation:
                    base.Name = "Dilating objects";
                    break;

                case AdvancedObjectModification.FillInclusions:
                    base.Name = "Filling inclusions";
                    break;

                case AdvancedObjectModification.ExtractInclusions:
                    base.Name = "Extracting inclusions";
                    break;

                case AdvancedObjectModification.Erosion:
                    base.Name = "Eroding objects";
                    break;

                case AdvancedObjectModification.Opening:
                    base.Name = "Open objects";
                    break;
            }
        }

        /// <summary>
        /// ModifiedIds and CreatedIds are set by run from the modifier's result. They stay null
        /// when run returns early on null or empty input.
        /// </summary>
        public long[] ModifiedIds { get; private set; }

        public long[] CreatedIds { get; private set; }

        public override JobResult run(IProgressMonitor monitor)
        {
            // With no objects to modify, the job succeeds without creating or executing any
            // command.
            if ((m_objectIds == null) || (m_objectIds.Length == 0))
                return JobResult.OK;

            AsyncExchangeObjectsCommand command = new AsyncExchangeObjectsCommand(
                m_modifier.Document,
                m_modifier.GetCommandDescription());

            command.RemoveOriginals = m_removeOriginals;
            command.UseAnalysisStore = m_modifier.UseAnalysisStore;
            Browser.ExecuteCommand(command);

            try
            {
                ExchangeObjectsData exchangeObjectsData = m_modifier.RunModification(m_objectIds, monitor);

                ModifiedIds = exchangeObjectsData.ModifiedObjectIds;
                CreatedIds = exchangeObjectsData.CreatedObjectIds;

                // inform about creaded objects
                if ((CreatedIds != null) && (CreatedIds.Length > 0))
                {
                    m_modifier.Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.INSERT, CreatedIds, m_modifier.UseAnalysisStore));
                }

                // do not report about modified objects when they will be removed afterwards anyway
                if (!m_removeOriginals)
                {
                    // When originals are kept, the modified ids are removed from the data handed
                    // to NotifyFinished. ModifiedIds still holds the reference taken above, so
                    // readers of the property see those ids either way.
                    exchangeObjectsData.ModifiedObjectIds = null;
                }

                command.NotifyFinished(exchangeObjectsData);
            }
            finally
            {
                base.Document.getCommandStack().commandFinished(command);
            }

            return JobResult.OK;
        }
    }
}
