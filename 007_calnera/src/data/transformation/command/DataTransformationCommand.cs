/*
 * Runs a data transformation on an image range as an undoable, asynchronous command. The result
 * goes either into the source document as a new image set, which may replace an existing one, or
 * into a newly created file built from the transformed scope description. `execute` validates the
 * command and prepares the target image. For an in-document result it deletes any image being
 * replaced and adds the new one. It then copies frame and channel settings and schedules a
 * `DataTransformationJob` on a separate thread. `OnJobFinished` completes the run: it marks the
 * command executed, records the image stack revision and saves the target when it is a different
 * document; undo and redo replay the scope sub-commands and that revision.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.browser.labelprovider;
using calnera.data.transformation.jobs;
using calnera.ImageAbstraction;
using imagecore.interop;
using Microsoft.Extensions.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Range = calnera.browser.filter.Range;
using DeleteScopeCommand = calnera.browser.DeleteScopeCommand;

namespace calnera.data.transformation.command;

internal class DataTransformationCommand : AsynchronousCommand
{
    /// <summary>
    /// With an empty target document name the result goes into the source document and the caller's
    /// scope name and id are used as given. Otherwise a new document is created, and the caller's
    /// `existingScopeId` and `targetScopeName` are replaced by the source image's id and
    /// undecorated label.
    /// </summary>
    public static DataTransformationCommand CreateCommand(DataTransformationRange range, string targetDocumentName, string targetScopeName, string existingScopeId, DataTransformation transformation, string description)
    {
        bool preserveRange = false;
        Document document;
        if (string.IsNullOrEmpty(targetDocumentName))
        {
            document = range.Document;
        }
        else
        {
            // This flag is passed as the constructor's `isNewFile`, so `execute` later takes the
            // new document's default image instead of calling `createScope`.
            preserveRange = true;
            existingScopeId = range.Image.Id;
            targetScopeName = ScopeLabelProvider.GetLabelUndecorated(range.Image);
            // The range must be set before `transformRange`, because the returned scope
            // description is derived from it.
            transformation.setTransformationRange(range);
            ScopeDescription scopeDescription = transformation.transformRange();
            scopeDescription.Id = range.Image.Id;
            scopeDescription.Name = targetScopeName;
            StackDescription stackDescription = new StackDescription
            {
                Scopes = [
                    scopeDescription
                ]
            };
            FileInfo targetFile = new FileInfo(targetDocumentName);
            // Only a `.sis` target with GZIP enabled in the browser settings gets compression and
            // keeps the source id and label. Any other extension, or GZIP disabled, clears the
            // description's id and sets its name to the fixed label before the document is
            // created.
            if (targetFile.Extension.Equals(".sis", StringComparison.OrdinalIgnoreCase) && Browser.BrowserSettings.UseGZIP)
            {
                stackDescription.Compression = ImageStackPtr.CompressionGzip;
            }
            else
            {
                scopeDescription.Id = null;
                scopeDescription.Name = "R1 S1";
            }

            document = Browser.DocumentHandler.createDocument(targetDocumentName, stackDescription);
            // On failure the error box is shown here, so `ExecuteTransformation` returns false
            // without a second message.
            if (document == null)
            {
                MessageBox.Show("There was a problem creating the new file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return null;
            }
        }

        return new DataTransformationCommand(range, preserveRange, document, targetScopeName, existingScopeId, transformation, description);
    }

    /// <summary>
    /// Executes a data transformation.
    /// </summary>
    /// <param name="range">The range on which the transformation should be applied.</param>
    /// <param name="targetDocumentName">If not null a new file with the provided name will be created for the resulting image.</param>
    /// <param name="targetScopeName">The name of the resulting image in a new file.</param>
    /// <param name="existingScopeId">If not null an image with the provided id will be overwritten, otherwise a new 
    /// image will be created.</param>
    /// <param name="transformation">The transformation to be executed.</param>
    /// <param name="description">A description of the transformation.</param>
    /// <returns>True if the execution was successful otherwise false.</returns>
    public static bool ExecuteTransformation(DataTransformationRange range, string targetDocumentName, string targetScopeName, string existingScopeId, DataTransformation transformation, string description)
    {
        // Returns false in two cases: the command could not be created (the user was already
        // told), or `Browser.ExecuteCommand` reports failure. True only means the command ran,
        // since the job itself finishes later on another thread.
        var command = CreateCommand(range, targetDocumentName, targetScopeName, existingScopeId, transformation, description);
        if(command == null)
        {
            return false;
        }

        if (!Browser.ExecuteCommand(command))
        {
            MessageBox.Show("There was a problem executing the transformation.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    public DataTransformationRange SourceRange { get; private set; }
    public Document TargetDocument { get; private set; }
    public string TargetScopeName { get; private set; }
    public string ExistingScopeId { get; private set; }
    public IImage5D TargetScope { get; private set; }
    public DataTransformation Transformation { get; private set; }
    public string Description { get; set; }

    /// <summary>
    /// `uint.MaxValue` marks "no revision recorded"; `redo` does nothing while it holds this value.
    /// </summary>
    uint m_redoRevision = uint.MaxValue;
    /// <summary>
    /// Set only in `OnJobFinished`, so `canExecute` refuses a second run and `canUndo` refuses
    /// while the job is still running.
    /// </summary>
    bool m_executed = false;
    bool m_isNewFile = false;
    /// <summary>
    /// Creates a data transformation command.
    /// </summary>
    /// <param name="range">The input range.</param>
    /// <param name="isNewFile">True if this command has a new file and does not have to reference any existing scopes</param>
    /// <param name="targetDocument">The document containing the image from the input range.</param>
    /// <param name="targetScopeName">The name of the resulting image.</param>
    /// <param name="existingScopeId">If not null an image with the provided id will be overwritten, otherwise a new
    /// image will be created.</param>
    /// <param name="transformation">The transformation which should be applied on the image.</param>
    /// <param name="description">Description</param>
    public DataTransformationCommand(DataTransformationRange range, bool isNewFile, Document targetDocument, string targetScopeName, string existingScopeId, DataTransformation transformation, string description)
        : base(targetDocument)
    {
        m_isNewFile = isNewFile;
        SourceRange = range;
        TargetDocument = targetDocument;
        TargetScopeName = targetScopeName;
        ExistingScopeId = existingScopeId;
        Transformation = transformation;
        Description = $"Data Transformation: {description}";
        // Binds the transformation instance to this command's range and target document; the job
        // later works on that same instance.
        Transformation.setTransformationRange(SourceRange);
        Transformation.setTargetDocument(targetDocument);
        ChangeType = ChangeType.Data;
    }

    public override bool IsModifying => true;

    public override string getDescription()
    {
        return Description;
    }

    /// <summary>
    /// Records source and target names, then adds a change entry for each dimension that differs
    /// from the full image. Planes, frames and channels are shown one-based. For example, an image
    /// with SizeZ 10 and planes 2..5 records "1 - 10" against the converted range, while planes
    /// 0..9 add nothing.
    /// </summary>
    protected override AuditTrailEntry CreateAuditTrailEntry()
    {
        var entry = new AuditTrailEntry();
        entry.AddProperty("Source document name", SourceRange.Document.getFileName());
        entry.AddProperty("Source image set name", ScopeLabelProvider.GetLabelUndecorated(SourceRange.Image));
        entry.AddProperty("Target image set name", TargetScopeName);
        entry.AddProperty("Target image set id", ExistingScopeId);
        if (!SourceRange.Image.Bounds.Bounds2D.Equals(SourceRange.Bounds))
        {
            var rectang = new RectangleConverter();
            entry.AddChange("Bounds", rectang.ConvertToInvariantString(SourceRange.Image.Bounds.Bounds2D),
                rectang.ConvertToInvariantString(SourceRange.Bounds));
        }
        if (!DataTransformationRangeExtensions.equalRange(SourceRange.Planes, new Range(0, SourceRange.Image.Bounds.SizeZ - 1)))
        {
            entry.AddChange("Planes", $"1 - {SourceRange.Image.Bounds.SizeZ}", RangeConverter.ToString(SourceRange.Planes));
        }
        if (!DataTransformationRangeExtensions.equalRange(SourceRange.Frames, new Range(0, SourceRange.Image.Bounds.SizeT - 1)))
        {
            entry.AddChange("Frames", $"1 - {SourceRange.Image.Bounds.SizeT}", RangeConverter.ToString(SourceRange.Frames));
        }
        if (!DataTransformationRangeExtensions.equalRange(SourceRange.Channels, new Range(0, SourceRange.Image.Bounds.SizeC - 1)))
        {
            entry.AddChange("Channels", $"1 - {SourceRange.Image.Bounds.SizeC}", RangeConverter.ToString(SourceRange.Channels));
        }
        Transformation.fillAuditTrailEntry(entry);
        return entry;
    }

    /// <summary>
    /// Returns true as soon as the job is scheduled, not when it finishes. Completion is handled in
    /// `OnJobFinished`.
    /// </summary>
    public override bool execute()
    {
        if (canExecute())
        {
            if (m_isNewFile)
            {
                TargetScope = TargetDocument.ImageContainer.DefaultImage;
                Transformation.setTargetScope(TargetScope);
                if (!CopySettings(SourceRange, TargetDocument, TargetScope))
                {
                    return false;
                }
            }
            else if (!createScope())
            {
                return false;
            }
            executeCommand();
            return true;
        }
        return false;
    }

    public override bool canExecute()
    {
        // Collects every failed check into one builder before logging, so all problems appear in a
        // single error entry rather than just the first. `validateArguments` appends its own
        // messages to the same builder.
        StringBuilder sb = new StringBuilder();
        bool success = true;
        if (m_executed)
        {
            sb.AppendLine("Transformation was already executed.");
            success = false;
        }
        if(SourceRange == null)
        {
            sb.AppendLine("No input ranges delivered.");
            success = false;
        }
        if (TargetDocument == null)
        {
            sb.AppendLine("No target document delivered.");
            success = false;
        }
        // Either a name or an existing id is enough, since `createScope` can derive each from the
        // other.
        if (TargetScopeName == null && ExistingScopeId == null)
        {
            sb.AppendLine("No image set name delivered.");
            success = false;
        }
        if(Transformation == null)
        {
            sb.AppendLine("No transformation delivered.");
            success = false;
        } else if (!Transformation.validateArguments(sb))
        {
            success = false;
        }
        if (!success)
        {
            LogManager.GetLogger(typeof(DataTransformationCommand)).Error(sb.ToString());
        }
        return success;
    }

    /// <summary>
    /// Without an existing id, the target name becomes the id base. When the id names an existing
    /// image, that image's label fills an empty target name, and the image is deleted through a
    /// delete-scope command kept out of history. A failed deletion aborts before anything is added.
    /// If the id matches no image, it is kept as the base unchanged.
    /// </summary>
    protected bool createScope()
    {
        if (ExistingScopeId == null)
        {
            ExistingScopeId = TargetScopeName;
        }
        else
        {
            var image = TargetDocument.ImageContainer.GetImage(ExistingScopeId);
            if (image != null)
            {
                if(string.IsNullOrEmpty(TargetScopeName))
                {
                    TargetScopeName = ScopeLabelProvider.GetLabelUndecorated(image);
                }
                m_deleteScopeCommand = Browser.CommandFactory.getDeleteScopeCommand(TargetDocument, image);
                m_deleteScopeCommand.PutIntoHistory = false;
                if (!m_deleteScopeCommand.canExecute() || !m_deleteScopeCommand.execute())
                {
                    return false;
                }
            }
        }
        // Builds a unique id by appending a counter to the base, never to the previous candidate.
        // For example, with "Result" taken and "Result0" taken, the id becomes "Result1". A
        // just-deleted image frees its id, so a replacement can reuse it.
        int i = 0;
        string scopeId = ExistingScopeId;
        while (TargetDocument.ImageContainer.GetImage(scopeId) != null)
        {
            scopeId = $"{ExistingScopeId}{i++}";
        }
        ExistingScopeId = scopeId;

        // Receives the scope created by `AddScopeCommand`; it is read only after a successful add.
        ScopeBasePtrReference scopeRef = new ScopeBasePtrReference();

        ScopeDescription description = Transformation.transformRange();
        description.Id = ExistingScopeId;
        description.Name = TargetScopeName;
        m_addScopeCommand = new AddScopeCommand(TargetDocument, scopeRef, description);
        // A failed add restores any image deleted above, leaving the document as it was.
        if (!m_addScopeCommand.canExecute() || !m_addScopeCommand.execute())
        {
            m_deleteScopeCommand?.undo();
            return false;
        }
        // The target scope must reach the transformation before `executeCommand` schedules the job
        // that writes into it.
        TargetScope = scopeRef.Scope;
        Transformation.setTargetScope(TargetScope);
        TargetDocument.fireScopeAdded(TargetScope);

        if (!CopySettings(SourceRange, TargetDocument, TargetScope))
        {
            // The added scope goes first, since the restored one may share its id.
            m_addScopeCommand.undo();
            m_deleteScopeCommand?.undo();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Copies the current settings of the source image to the target image.
    /// </summary>
    /// <param name="sourceRange">The source range pointing to the source image.</param>
    /// <param name="targetDocument">The target document.</param>
    /// <param name="targetImage">The target image.</param>
    /// <returns>True if successful otherwise false.</returns>
    public static bool CopySettings(DataTransformationRange sourceRange, Document targetDocument, IImage5D targetImage)
    {
        // Copies frame names and times only when the range's frame count equals the target's
        // SizeT. Source frames map to target indices in order; for example, frames {2,3,4} into a
        // target with SizeT 3 map frame 2 to target frame 0. Channel settings are copied the same
        // way, with an equal-count check. A count mismatch is skipped and still returns true.
        // False comes only from a failed rename, and renames done before it stay in place.
        if (sourceRange.Frames.Count == targetImage.Bounds.SizeT)
        {
            var scope = sourceRange.Image.TryGetScope();
            var targetScope = targetImage.TryGetScope();
            if (scope.NotNull && targetScope.NotNull)
            {
                int i = 0;
                foreach (var j in sourceRange.Frames)
                {
                    string s = scope.GetFrameName(j);
                    // Blank frame names are not copied, but the frame time is copied for every
                    // frame.
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        var rfc = new RenameFrameCommand(targetDocument, targetImage, i, s);
                        if (!rfc.canExecute() || !rfc.execute())
                        {
                            return false;
                        }
                    }
                    targetScope.SetFrameTime(i, scope.GetFrameTime(j));
                    ++i;
                }
            }
        }
        if (sourceRange.Channels.Count == targetImage.Bounds.SizeC)
        {
            int i = 0;
            foreach (var j in sourceRange.Channels)
            {
                targetImage.SetChannelSettings(i++, sourceRange.Image.GetChannelSettings(j));
            }
        }
        return true;
    }

    /// <summary>
    /// A new revision is opened before the job starts, so the job's writes land in it.
    /// `OnJobFinished` is attached before scheduling so that completion cannot be missed.
    /// </summary>
    protected void executeCommand()
    {
        var imageStackPtr = TargetDocument.TryGetImageStack();
        if(imageStackPtr.NotNull)
        {
            m_redoRevision = imageStackPtr.CreateNewRevision();
        }
        var job = new DataTransformationJob(TargetDocument, Transformation);
        job.JobFinished += OnJobFinished;
        Browser.JobManager.schedule(job, calnera.browser.jobs.JobSchedulingFlags.ScheduleOnSeparateThread);
    }

    public override bool hasUndoSupport()
    {
        return SourceRange != null;
    }

    /// <summary>
    /// Requires the job to have finished, and each scope sub-command that exists must itself be
    /// undoable.
    /// </summary>
    public override bool canUndo()
    {
        if (!m_executed)
        {
            return false;
        }
        if (m_addScopeCommand != null && !m_addScopeCommand.canUndo())
        {
            return false;
        }
        if (m_deleteScopeCommand != null && !m_deleteScopeCommand.canUndo())
        {
            return false;
        }
        return true;
    }

    public override bool undo()
    {
        if (canUndo())
        {
            // The added scope is removed before the deleted one is restored, the same order as the
            // rollback in `createScope`.
            if (m_addScopeCommand != null)
            {
                m_addScopeCommand.undo();
            }
            if (m_deleteScopeCommand != null)
            {
                m_deleteScopeCommand.undo();
            }
            return true;
        }
        return false;
    }

    public override bool redo()
    {
        // Needs both a recorded revision and an add command, so a command that wrote into a new
        // file is never redone. Replay runs in the reverse order of undo: delete the replaced
        // image, re-add the result, then move the image stack to the recorded revision.
        if (m_redoRevision != uint.MaxValue && m_addScopeCommand != null)
        {
            if (m_deleteScopeCommand != null)
            {
                m_deleteScopeCommand.redo();
            }
            if (m_addScopeCommand != null)
            {
                m_addScopeCommand.redo();
            }
            if (m_redoRevision != uint.MaxValue)
            {
                var imageStack = TargetDocument.TryGetImageStack();
                imageStack.Redo(m_redoRevision);
            }
            return true;
        }
        return false;
    }

    private void OnJobFinished(calnera.browser.jobs.Job job)
    {
        // Detaches first so that this command handles each job completion only once.
        job.JobFinished -= OnJobFinished;
        m_executed = true;
        operationFinished();

        updateOutputRegion();

        var imageStackPtr = TargetDocument.TryGetImageStack();
        if (imageStackPtr.NotNull)
        {
            // Replaces the revision opened in `executeCommand` with the one current after the job,
            // and `redo` restores that one.
            m_redoRevision = imageStackPtr.GetCurrentRevision();
        }
        // A target that is a different document from the source is saved right away, outside the
        // history.
        if (!object.ReferenceEquals(SourceRange.Document, TargetDocument))
        {
            var cmd = Browser.CommandFactory.getSaveFileCommand(TargetDocument);
            cmd.PutIntoHistory = false;
            cmd.execute();
        }
    }

    private void updateOutputRegion()
    {
        // Nothing is fired until a target scope exists, which is set by `execute` on either path.
        if (TargetDocument != null && TargetScope != null)
        {
            TargetDocument.fireGlobalRegionModified(TargetScope);
        }
    }

    /// <summary>
    /// Wraps a command as an event handler. A successful run clears the command, so later events do
    /// nothing. A failure shows an error and keeps the command, so the next event tries again.
    /// </summary>
    class ExecuteCommandHandler
    {
        public ExecuteCommandHandler(Command cmd)
        {
            this.cmd = cmd;
        }

        public void execute(object sender, EventArgs args)
        {
            if (cmd == null)
            {
                return;
            }
            if (!cmd.canExecute() || !cmd.execute())
            {
                MessageBox.Show("There was a problem finalizing the new file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            cmd = null;
        }

        private Command cmd;
    }

    /// <summary>
    /// Set only when `createScope` replaces an existing image; null otherwise. It is used for
    /// rollback, undo and redo.
    /// </summary>
    private DeleteScopeCommand m_deleteScopeCommand;
    /// <summary>
    /// Set by `createScope`; it stays null on the new-file path, which also keeps `redo` from
    /// running.
    /// </summary>
    private AddScopeCommand m_addScopeCommand;
}
