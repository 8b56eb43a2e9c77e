using System.Linq;
using calnera.browser;
using calnera.browser.commands;
// using calnera.browser.commands.parameters; (a namespace nowhere in this code base; nothing of it is used)
// using calnera.browser.datafile; (a namespace nowhere in this code base; nothing of it is used)
// using calnera.browser.dataprovider; (a namespace nowhere in this code base; nothing of it is used)
using calnera.browser.image;
using calnera.browser.jobs;
// using calnera.browser.routing; (a namespace nowhere in this code base; nothing of it is used)
// using calnera.browser.routing.image; (a namespace nowhere in this code base; nothing of it is used)
// using calnera.browser.strategy; (a namespace nowhere in this code base; nothing of it is used)
using calnera.ImageAbstraction;
using calnera.objectstore.features;

namespace calnera.objectstore.commands.jobs
{
    public class CopyObjectsBatch
    {
        public long[] ObjectsToCopyIds { get; set; }
        public IObjectTransform Transform;
        public long[] CreatedIds { get; set; }
    }

    /// <summary>
    /// The command that performs the action for the given copy parameters.
    /// </summary>
    public class CopyObjectsJob : DocumentJob
    {
        private string m_commandName;

        ////////////////////////////////////////////////////////////
        // Constructor(s)
        ////////////////////////////////////////////////////////////

        public CopyObjectsJob(
            Document document,
            long[] objectsToCopyIds,
            IObjectTransform transform,
            string commandName,
            string jobName
        )
        : base(document)
        {
            Name = jobName;

            m_commandName = commandName;
            CopyBatches = new CopyObjectsBatch[]
            {
                new CopyObjectsBatch()
                {
                    ObjectsToCopyIds = objectsToCopyIds,
                    Transform = transform
                }
            };
        }

        public CopyObjectsJob(
            Document document,
            CopyObjectsBatch[] batches,
            string commandName,
            string jobName
        )
        : base(document)
        {
            Name = jobName;

            m_commandName = commandName;
            CopyBatches = batches;
        }

        ////////////////////////////////////////////////////////////
        // Public f/p
        ////////////////////////////////////////////////////////////

        public bool PutInHistory { get; set; } = true;

        public DocumentStorageType SourceObjectStore { get; set; } = DocumentStorageType.LocalStorage;

        public DocumentStorageType TargetObjectStore { get; set; } = DocumentStorageType.LocalStorage;

        public CopyObjectsBatch[] CopyBatches { get; }

        public AsyncExchangeObjectsCommand Command { get; private set; }

        ////////////////////////////////////////////////////////////

        public override JobResult run(IProgressMonitor monitor)
        {
            AsyncExchangeObjectsCommand command = new AsyncExchangeObjectsCommand(Document, m_commandName);
            command.RemoveOriginals = false;
            command.UseAnalysisStore = TargetObjectStore == DocumentStorageType.AnalysisStorage;
            command.PutIntoHistory = PutInHistory;

            // If the command is rejected, nothing is copied.
            if (!Browser.ExecuteCommand(command))
                return JobResult.Canceled;

            // Create stores handles from DocumentStorageType
            var sourceObjectStoreHandle = DocumentObjectStore.GetStore(Document, SourceObjectStore);
            var targetObjectStoreHandle = DocumentObjectStore.GetStore(Document, TargetObjectStore);

            try
            {
                foreach (var batch in CopyBatches)
                {
                    // Copy object from one store to another
                    ExportCopyObjectHelper helper = new ExportCopyObjectHelper(
                        sourceObjectStoreHandle,
                        targetObjectStoreHandle,
                        batch.Transform
                    );

                    // Per-batch progress is discarded; the outer monitor receives no updates.
                    helper.CopyObjects(batch.ObjectsToCopyIds, new NullProgressMonitor());

                    // save created info in the batch
                    batch.CreatedIds = helper.GetCreatedIds();
                }

                // return all ids from all batches
                long[] allCreatedIds = CopyBatches.Length == 1
                    ? CopyBatches[0].CreatedIds
                    : CopyBatches.SelectMany(batch => batch.CreatedIds).ToArray();

                command.NotifyFinished(null, allCreatedIds);

                // Register command for clean-up (in case it is not closed and not
                // cleaned-up after opening another document)
                Command = command;
            }
            finally
            {
                Document.getCommandStack().commandFinished(command);
            }

            return JobResult.OK;
        }
    }
}
