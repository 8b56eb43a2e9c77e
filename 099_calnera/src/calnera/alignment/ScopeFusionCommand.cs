/*
 * Runs an image-set fusion as an undoable command: execute schedules a ScopeFusionJob for the
 * registration descriptor's document and returns while the job is still running. When the job
 * ends, onJobFinished collects the result scope, the add-scope command, the ids of markers the job
 * created and the image stack's current revision, then raises CommandFinished. Undo and redo
 * replay these stored pieces, applying the marker deletion and the add-scope command in opposite
 * orders. Redo also rolls the image stack forward to the stored revision. Dispose and the
 * finalizer release the two held commands.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;

using imagecore.interop;

using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.image;
using calnera.browser.labelprovider;
using calnera.geometry.transformation;
using calnera.objectstore.commands;
using calnera.ImageAbstraction;

namespace calnera.alignment
{
    public partial class ScopeFusionCommand : AsynchronousCommand, IDisposable
    {
        Document m_outputDocument = null;
        string m_outputScopeName;
        public event EventHandler CommandFinished;

        public override string getDescription()
        {
            return "Create a fused image set";
        }

        public override bool hasUndoSupport()
        {
            return true;
        }

        public override bool execute()
        {
            // execute runs at most once: after the first call m_started is set, and canExecute
            // then reports false.
            if (canExecute())
            {                
                if (m_executed || m_started)
                {
                    return false;
                }
                else
                {
                    m_resultScope = null;
                    ScopeFusionJob job;
                    RegistrationDescriptor desc = m_registrationDescriptor;
                    job = new ScopeFusionJob(desc.Document, desc);
                    // Subscribed before scheduling, so a job that finishes quickly still reaches
                    // onJobFinished.
                    job.JobFinished += new JobFinishedEventHandler(onJobFinished);

                    // ForceRun is passed to the scheduler; the call returns without waiting, so
                    // the true below only means the job was started.
                    Browser.JobManager.schedule(job, JobSchedulingFlags.ForceRun);
                    m_started = true;
                }

                return true;
            }

            return false;
        }

        public override bool undo()
        {
            if (canUndo())
            {
                // Markers created by the job are deleted first, then the added image set is
                // removed; the return value comes from the add-scope undo alone.
                if (m_deleteMarkersCommand != null)
                {
                    m_deleteMarkersCommand.execute();
                }
                bool success = m_addScopeCommand.undo();
                GC.KeepAlive(this);
                return success;
            }
            GC.KeepAlive(this);
            return false;
        }

        public override bool redo()
        {
            // A stored revision of uint.MaxValue disables redo.
            if (m_redoRevision != uint.MaxValue)
            {
                if (m_addScopeCommand != null)
                {
                    // A failed add-scope redo stops here, before markers or image data are
                    // touched.
                    if (!m_addScopeCommand.redo())
                    {
                        GC.KeepAlive(this);
                        return false;
                    }

                    // Undoing the deletion brings the job's markers back, reversing undo's order.
                    if (m_deleteMarkersCommand != null && m_deleteMarkersCommand.canUndo())
                    {
                        m_deleteMarkersCommand.undo();
                    }

                    ImageStackPtr proc = m_registrationDescriptor.Document.TryGetImageStack();
                    // Rolls the image stack forward to the revision captured when the job
                    // finished.
                    proc.Redo(m_redoRevision);
                    GC.KeepAlive(this);
                    return true;
                }
            }

            return false;
        }

        public override bool canUndo()
        {
            // Undo is offered only after the job has finished and only when m_newDocumentMode is
            // false.
            bool newDocumentMode = true;
            if (m_executed == false) // not possible
                return false;
            if (m_newDocumentMode == newDocumentMode) // not possible
                return false;

            if (m_addScopeCommand != null && m_addScopeCommand.canUndo())
            {
                // If the marker deletion cannot run, the markers would stay in place, so undo is
                // refused.
                if (m_deleteMarkersCommand != null && !m_deleteMarkersCommand.canExecute())
                {
                    GC.KeepAlive(this);
                    return false;
                }
                return true;
            }
            GC.KeepAlive(this);
            return false;
        }

        public override bool canExecute()
        {                        
            // When writing into an existing document, its image container must allow both object
            // and image-data changes.
            if (!m_newDocumentMode && !m_registrationDescriptor.TargetDocument.ImageContainer.IsModificationAllowed(Modifications.Objects | Modifications.ImageData))
            {
                GC.KeepAlive(this);
                return false;
            }
            
            // Otherwise the command may run only once.
            return !m_started;
        }

        protected void OnCommandFinished(EventArgs e)
        {
            if (CommandFinished != null)
            {
                CommandFinished(this, e);
            }
        }

        protected void onJobFinished(Job job)
        {
            // Runs for every job outcome, errors included, so the command counts as executed even
            // when the fusion failed.
            m_executed = true;
            operationFinished();

            // The cast holds because execute subscribes this handler only on ScopeFusionJob
            // instances.
            ScopeFusionJob fusionJob = (ScopeFusionJob)job;
            m_resultScope = fusionJob.ResultScope;

            ImageStackPtr proc = m_registrationDescriptor.Document.TryGetImageStack();
            // Without an image stack, the revision keeps its previous value.
            if (proc.NotNull)
            {
                m_redoRevision = proc.GetCurrentRevision();
            }

            m_addScopeCommand = fusionJob.AddScopeCommand;

            // A null or empty id list yields no delete command, so undo and redo skip marker
            // handling.
            if (fusionJob.CreatedMarkerIds != null && fusionJob.CreatedMarkerIds.Length > 0)
            {
                m_deleteMarkersCommand = new DeleteObjectsCommand(m_registrationDescriptor.Document);
                m_deleteMarkersCommand.SetObjectIds(fusionJob.CreatedMarkerIds);
            }
            else
            {
                m_deleteMarkersCommand = null;
            }

            // Unsubscribing drops the job's reference to this command.
            job.JobFinished -= onJobFinished;

            // Errors go to the browser's error handler when one exists; CommandFinished is raised
            // in either case.
            if (job.Result == JobResult.Error)
            {
                var errorHandler = Browser.ErrorHandler;
                if (null != errorHandler)
                {
                    errorHandler.HandleError(fusionJob.ErrorDescription);
                }
            }
                        
            OnCommandFinished(EventArgs.Empty);
        }

        protected override AuditTrailEntry CreateAuditTrailEntry()
        {
            AuditTrailEntry sResult = new AuditTrailEntry();

            sResult.AddProperty("Source document name", m_registrationDescriptor.Document.getFileName());
            sResult.AddProperty("Fixed image set name", ScopeLabelProvider.GetLabelUndecorated(m_registrationDescriptor.BaseScope));
            sResult.AddProperty("Moving image set name", ScopeLabelProvider.GetLabelUndecorated(m_registrationDescriptor.MovingScope));
            sResult.AddProperty("Target image set name", m_registrationDescriptor.TargetScopeName);

            // Landmark lists are recorded only when present and non-empty, joined with commas.
            if (m_registrationDescriptor.BaseScopeLandmarkAnnotations != null && m_registrationDescriptor.BaseScopeLandmarkAnnotations.Count > 0)
            {
                string baseLandMarkIds = String.Join(", ", m_registrationDescriptor.BaseScopeLandmarkAnnotations);
                sResult.AddProperty("Fixed Landmarks", baseLandMarkIds);
            }

            if (m_registrationDescriptor.MovingScopeLandmarkAnnotations != null && m_registrationDescriptor.MovingScopeLandmarkAnnotations.Count > 0)
            {
                string movingLandMarkIds = String.Join(", ", m_registrationDescriptor.MovingScopeLandmarkAnnotations);
                sResult.AddProperty("Moving Landmarks", movingLandMarkIds);
            }

            ManualTransformation tranform = m_registrationDescriptor.ManualTransform;
            // For landmark registration, the transform derived from the landmarks is recorded
            // instead of the manual one.
            if (m_registrationDescriptor.ActiveRegistrationType == RegistrationType.Landmark)
            {
                tranform =  m_registrationDescriptor.extractLandmarkTransformation();
            }

            double[] trans = tranform.Translation;
            // Exactly three components are written per vector in the current culture's number
            // format, e.g. translation {1.5, 0, -2} gives "1.5, 0, -2"; an array with fewer than
            // three entries would throw.
            sResult.AddProperty("Translation", string.Format("{0}, {1}, {2}", trans[0], trans[1], trans[2]));

            double[] scale = tranform.Scaling;
            sResult.AddProperty("Scaling", string.Format("{0}, {1}, {2}", scale[0], scale[1], scale[2]));

            double[] rot = tranform.Rotation;
            sResult.AddProperty("Rotation", string.Format("{0}, {1}, {2}", rot[0], rot[1], rot[2]));

            double zoom = m_registrationDescriptor.Zoom;
            sResult.AddProperty("Zoom", zoom.ToString());

            GC.KeepAlive(this);

            return sResult;
        }

        public IImage5D ResultScope
        {
            get { return m_resultScope; }
        }

        public Document OutputDocument
        {
            get { return m_outputDocument; }
            set { m_outputDocument = value; }
        }

        public string OutputScopeName
        {
            get { return m_outputScopeName; }
            set { m_outputScopeName = value; }
        }

        private void DisposeCommands()
        {
            ReleaseCommands();
        }

        private void ReleaseCommands()
        {
            // The delete command and then the add command are disposed if they implement
            // IDisposable, and each field is nulled, so later calls do nothing more.
            if (m_deleteMarkersCommand != null)
            {
                IDisposable disposableDelete = m_deleteMarkersCommand as IDisposable;
                if (disposableDelete != null)
                {
                    disposableDelete.Dispose();
                }
                m_deleteMarkersCommand = null;
            }

            if (m_addScopeCommand != null)
            {
                IDisposable disposableAdd = m_addScopeCommand as IDisposable;
                if (disposableAdd != null)
                {
                    disposableAdd.Dispose();
                }
                m_addScopeCommand = null;
            }
        }

        /// <summary>
        /// Both branches release the same held commands; the finalizer reaches this method with
        /// disposing false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeCommands();
            }
            else
            {
                ReleaseCommands();
            }
        }

        ~ScopeFusionCommand()
        {
            Dispose(false);
        }
        /// <summary>
        /// Finalization is suppressed because the commands have just been released.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Supplies the document, scopes, landmarks and transform used by the job and by the audit
        /// entry.
        /// </summary>
        RegistrationDescriptor m_registrationDescriptor;
        private bool m_executed;
        private bool m_started;
        IImage5D m_resultScope;

        
        /// <summary>
        /// When true, canExecute skips the target-document check and canUndo returns false.
        /// </summary>
        private bool m_newDocumentMode;
        private AddScopeCommand m_addScopeCommand;
        /// <summary>
        /// Image stack revision recorded in onJobFinished and replayed by redo.
        /// </summary>
        private uint m_redoRevision;
        /// <summary>
        /// Removes the markers the job created; null when the job created none.
        /// </summary>
        private DeleteObjectsCommand m_deleteMarkersCommand;
    }
}
