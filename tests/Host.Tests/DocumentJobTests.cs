using System;
using System.Drawing;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using imagecore.metadata;
using Xunit;

namespace Host.Tests
{
    [CollectionDefinition("Jobs on documents", DisableParallelization = true)]
    public class JobsOnDocumentsCollection
    {
    }

    [Collection("Jobs on documents")]
    public class DocumentJobTests : IDisposable
    {
        private readonly Document m_document;

        public DocumentJobTests()
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            m_document = Browser.DocumentHandler.createTemporaryDocument(new StackDescription(scope));
        }

        public void Dispose()
        {
            Browser.DocumentHandler.releaseTemporaryDocument(m_document);
        }

        /// <summary>Reads the default scope's name while it holds the document.</summary>
        private class ReadScopeJob : DocumentJob
        {
            public ReadScopeJob(Document document) : base(document)
            {
            }

            public bool HeldLock { get; private set; }

            public string ScopeName { get; private set; }

            public override JobResult run(IProgressMonitor monitor)
            {
                HeldLock = Browser.DocumentHandler.getDocumentLocks(Document).OfType<JobDocumentLock>().Any(l => l.Job == this);
                ScopeName = Document.TryGetImageStack().DefaultScope.Name;
                return JobResult.Success;
            }
        }

        [Fact]
        public void DocumentJob_RunsOnTheOpenDocumentAndLetsItGo()
        {
            var job = new ReadScopeJob(m_document);
            JobResult finished = JobResult.None;
            job.JobFinished += j => finished = j.Result;

            Browser.JobManager.schedule(job, JobSchedulingFlags.Wait);

            Assert.Equal(JobResult.Success, finished);
            Assert.True(job.HeldLock);
            Assert.Equal("scope1", job.ScopeName);
            Assert.Empty(Browser.DocumentHandler.getDocumentLocks(m_document));
        }

        [Fact]
        public void DocumentJobsOfOneDocumentConflict_ReadingJobsDoNot()
        {
            var changing = new ReadScopeJob(m_document);
            var reading = new HistogramLikeJob(m_document);

            Assert.True(changing.Rule.isConflicting(new ReadScopeJob(m_document).Rule));
            Assert.Null(reading.Rule);
        }

        private class RenameCommand : UndoableCommand
        {
            public RenameCommand(Document document) : base(document, ChangeType.Metadata)
            {
            }

            public override bool execute() => true;

            public override bool undo() => true;

            public override string getDescription() => "Rename scope";
        }

        [Fact]
        public void CommandOnTheDocumentsStack_GoesIntoItsAuditTrail()
        {
            var command = new RenameCommand(m_document);

            Assert.True(Browser.ExecuteCommand(command));

            Assert.Same(command, CommandStack.Of(m_document).getUndoCommand(0));
            Assert.Same(m_document, command.ExecutionContext.getDocument());
            Assert.Equal("Rename scope", m_document.GetAuditTrail().Last().Operation);
        }

        [Fact]
        public void MetadataCommand_IsUndoneAndRedoneInTheStore()
        {
            var add = new AddMetadataCommand(m_document, new MetadataEntry { Name = "note", StringValue = "a", Tags = new[] { "Note" } });
            CommandStack stack = CommandStack.Of(m_document);
            Func<MetadataEntry> stored = () =>
            {
                using (var store = m_document.CreateMetadataStore())
                {
                    return store.QueryFirst(new MetadataQuery { Tag = "Note", Parts = MetadataEntryParts.All });
                }
            };

            Assert.True(Browser.ExecuteCommand(add));
            Assert.Equal("a", stored().StringValue);
            Assert.True(stack.undo());
            Assert.Null(stored());
            Assert.True(stack.redo());
            Assert.Equal(add.CreatedId, stored().Id);
        }

        private class HistogramLikeJob : DocumentJob
        {
            public HistogramLikeJob(Document document) : base(document, false)
            {
            }

            public override JobResult run(IProgressMonitor monitor) => JobResult.Skipped;
        }
    }
}
