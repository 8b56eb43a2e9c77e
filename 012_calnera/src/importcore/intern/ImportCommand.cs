/*
 * Makes an import job undoable and redoable in one of two ways, chosen by whether the definition
 * carries the "import-labeled-image" option. For a labeled-image import, undo deletes the object
 * ids collected by the first output's writer, and redo reverses that delete. For other imports,
 * execute records the current scope ids and the stack revision before creating a new one.
 * OnJobFinished then collects the scope ids that appeared meanwhile, and undo rolls the image
 * stack back to the earlier revision. An undo requested while the job still runs only cancels it;
 * the rollback happens later in OnJobFinished, with the two flags guarded by lock(this).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.importexport;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;

namespace importcore.intern
{
    class ImportCommand : UndoableCommand
    {
        Job m_importJob;
        ImportExportDefinition m_ied;
        /// <summary>
        /// Counts Failed as finished too, so an undo after a failed import rolls back at once
        /// instead of cancelling.
        /// </summary>
        bool m_jobFinished = false;
        /// <summary>
        /// Read by OnJobFinished to decide whether it must carry out the rollback that undo
        /// deferred while the job was running.
        /// </summary>
        bool m_undoRequested = false;
        /// <summary>
        /// Assigned only by DoUndo on the labeled-image path, so redo on that path relies on an
        /// undo having run first.
        /// </summary>
        Command m_deleteObjectsCommand = null;

        /// <summary>
        /// The revision DoUndo rolls the stack back to; taken in execute just before the new
        /// restore point is created.
        /// </summary>
        uint m_revisionBefore;
        /// <summary>
        /// Starts as the revision created in execute and is replaced in OnJobFinished by the
        /// revision current when the job ended; redo replays up to this value.
        /// </summary>
        uint m_revisionAfter;
        /// <summary>
        /// If execute had not run before the job ended, this list would be empty and OnJobFinished
        /// would count every scope as new.
        /// </summary>
        List<String> m_initialScopeIds;
        /// <summary>
        /// Filled only in OnJobFinished; DoUndo fires removal events for these ids and redo fires
        /// scope-added events for them.
        /// </summary>
        List<String> m_newScopeIds;

        public ImportCommand(Document document, Job importJob, ImportExportDefinition definition)
            : base(document, GetChangeType(definition))
        {
            m_importJob = importJob;
            m_ied = definition;
            m_undoRequested = false;

            m_initialScopeIds = new List<string>();
            m_newScopeIds = new List<string>();

            // The handler is attached before the state is read, and the direct state check covers
            // a job that had already ended before the handler existed.
            m_importJob.JobFinished += this.OnJobFinished;

            m_jobFinished = importJob.State == JobState.Finished || m_importJob.State == JobState.Failed;
        }

        private static ChangeType GetChangeType(ImportExportDefinition definition)
        {
            // Any definition without the labeled-image key reports Undefined; only labeled-image
            // imports report ObjectsAdded.
            if (  !IsImportLabeledImage(definition) )
                return ChangeType.Undefined;
            return ChangeType.ObjectsAdded;
        }

        private static bool IsImportLabeledImage(ImportExportDefinition definition)
        {
            // Only the presence of the key counts; its value is never read.
            return definition.Options.ContainsKey("calnera.browser.importexportcore.import-labeled-image");
        }

        public override bool execute()
        {
            // before import modifications are done.
            if(!IsImportLabeledImage(m_ied))
            {
                // save initial scope ids
                ImageStackPtr stack = ExecutionContext.getDocument().TryGetImageStack();
                // A labeled-image import records nothing here, because its undo data comes from
                // the output writer; either way execute returns true.
                for(int i=0; i<stack.ScopeCount; ++i)
                {
                    ScopeBasePtr scope = stack.GetScopeAt(i);
                    m_initialScopeIds.Add(scope.Id);
                }

                // create new restore point
                m_revisionBefore = stack.GetCurrentRevision();
                // This value is provisional: OnJobFinished overwrites it with the revision current
                // once the job is done.
                m_revisionAfter =  stack.CreateNewRevision();
            }

            return true;
        }

        public override bool canUndo()
        {
            // Asks for confirmation only while the job is Running or WaitingForChilds; Cancel
            // refuses the undo, OK lets undo go on to cancel the job, and every other state undoes
            // without asking.
            if ( m_importJob.State == JobState.Running || m_importJob.State == JobState.WaitingForChilds )
            {
                if ( MessageBox.Show("This undo stops a running import. Do you want to continue", "Cancel Import?",MessageBoxButtons.OKCancel ) == DialogResult.Cancel )
                    return false;
            }
            return true;
        }

        public override bool undo()
        {
            // Setting the request and reading m_jobFinished under the same lock as OnJobFinished
            // means a finishing job either sees the request and rolls back itself, or is already
            // marked finished so the rollback runs below.
            lock(this)
            {
                m_undoRequested = true;
                if(!m_jobFinished)
                {
                    calnera.Browser.JobManager.cancelJob(m_importJob);
                    // Reports success right away even though nothing is rolled back yet;
                    // OnJobFinished calls DoUndo once the cancelled job ends, and that later
                    // result is discarded.
                    return true;
                }
            }

            return DoUndo();
        }

        public override bool redo()
        {
            // Relies on the delete command stored by DoUndo; undoing the delete is the redo of the
            // import.
            if ( IsImportLabeledImage(m_ied) )
                return m_deleteObjectsCommand.undo();

            Document doc = ExecutionContext.getDocument();

            // Replays the stack to the revision recorded at job end, then raises scope-added for
            // each new scope so listeners learn of them again.
            doc.TryGetImageStack().Redo(m_revisionAfter);
            foreach ( var scopeId in m_newScopeIds )
            {
                var image = doc.ImageContainer.GetImage(scopeId);
                ExecutionContext.getDocument().fireScopeAdded(image);
            }

            return true;
        }

        public override string getDescription()
        {
            return IsImportLabeledImage(m_ied) ? "Import objects" : "Import";
        }

        /// <summary>
        /// Must run only after OnJobFinished has filled m_newScopeIds; undo and OnJobFinished both
        /// ensure that order.
        /// </summary>
        private bool DoUndo()
        {
            Document doc = ExecutionContext.getDocument();
            if ( IsImportLabeledImage(m_ied) )
            {
                // The cast requires the first output's writer to be a SisDocumentObjectWriter, or
                // it throws InvalidCastException; its ObjectIds are the objects this import added.
                SisDocumentObjectWriter ow = (SisDocumentObjectWriter)m_ied.Outputs[0].GetWriter();
                DeleteObjectsCommand doCommand = new DeleteObjectsCommand(doc);
                doCommand.SetObjectIds(ow.ObjectIds);
                // Kept so that redo can undo this very delete.
                m_deleteObjectsCommand = doCommand;
                return doCommand.execute();
            }

            
            // The image objects are fetched and scope-removing events are fired before the
            // rollback, while the scopes still exist in the container.
            IImageContainer container = doc.ImageContainer;
            List<IImage5D> images = new List<IImage5D>(m_newScopeIds.Count);
            foreach(string id in m_newScopeIds)
            {
                IImage5D image = container.GetImage(id);
                doc.fireScopeRemoving( image);
                images.Add(image);
            }
                
            ImageStackPtr stack = doc.TryGetImageStack();
                
            // Rolling back to the revision from before execute's restore point removes all scopes
            // the import added in one step.
            stack.Undo(m_revisionBefore);

            // The removed events reuse the objects captured before the rollback, since the
            // container no longer resolves those ids.
            foreach(IImage5D scope in images)
            {
                doc.fireScopeRemoved(scope);
            }
            return true;
        }

        /// <summary>
        /// Runs when the job ends, whether it finished, failed or was cancelled by undo. For
        /// example, initial ids {A, B} and final ids {A, B, C, D} give new ids {C, D}. If undo had
        /// been requested while the job ran, DoUndo is called after the lock is released.
        /// </summary>
        private void OnJobFinished(Job job)
        {
            lock(this)
            {
                m_jobFinished = true;
                if ( !IsImportLabeledImage(m_ied) )
                {
                    ImageStackPtr stack = ExecutionContext.getDocument().TryGetImageStack();
                    m_revisionAfter = stack.GetCurrentRevision();
                    for(int i=0; i<stack.ScopeCount; ++i)
                    {
                        ScopeBasePtr scope = stack.GetScopeAt(i);
                        if ( !m_initialScopeIds.Contains(scope.Id) )
                            m_newScopeIds.Add(scope.Id);
                    }
                }

                if(!m_undoRequested)
                    return;
            }
            DoUndo();
        }
    }
} // namespace
