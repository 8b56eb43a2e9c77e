/*
 * Runs background correction as an undoable asynchronous command. The constructor picks history
 * and change type from the output mode. Execute then assigns an output channel index to each
 * channel setting, creates the target storage (a new file, a new or replaced image set, appended
 * channels or the input scope itself), copies channel settings and labels, and schedules a
 * BackgroundCorrectionJob whose completion handler saves a new file when asked and closes both
 * storages. Undo and redo move the document's image stack between the revisions recorded in
 * execute, fire the matching document events, and reverse or replay the color range commands the
 * job collected. The audit trail entry records source, target, method and per-channel settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
// using calnera.analysis.operation.service.support; (no such namespace; nothing of it is used here)
// using calnera.analysis.operation.service.support.factory; (no such namespace; nothing of it is used here)
using calnera.browser;
using static calnera.Browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
// using calnera.Processing.Color; (no such namespace; nothing of it is used here)
using imagecore.interop;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.binaryImageToImage.operations
{
    /// <summary>
    /// Holds the settings, the scheduled job and the image stack revisions that undo and redo rely
    /// on. Execute must run before undo, redo or the audit trail entry, because they read m_job and
    /// the revisions it sets.
    /// </summary>
    public class BackgroundCorrectionCommand : AsynchronousCommand
    {
        private BackgroundSubtractionDialogSettings m_settings;
        private BackgroundCorrectionJob             m_job;
        private                          string     m_outputScopeId;
        /// <summary>
        /// uint.MaxValue marks that no revision was recorded. canUndo checks for it, and NewFile
        /// mode never replaces it, so a new-file correction is never undoable.
        /// </summary>
        private                          uint       m_revisionBefore = uint.MaxValue;
        /// <summary>
        /// Redo returns to this revision. In NewScope, ExistingScope and NewChannel it is
        /// overwritten after the structural change, so redo restores a state that includes the
        /// added scope or channels.
        /// </summary>
        private                          uint       m_revisionAfter  = uint.MaxValue;

        /// <summary>
        /// Only the output mode decides history and change type. A new file leaves the open
        /// document untouched, so it stays out of history. Adding an image set or channels counts
        /// as a global image addition, and in-place correction edits voxel values. Unlisted modes
        /// fall back to no history and no change.
        /// </summary>
        public BackgroundCorrectionCommand(BackgroundSubtractionDialogSettings settings) : base(
            (Document)settings.Input.Document)
        {
            m_settings = settings;
            switch (settings.Mode)
            {
                case BackgroundSubtractionOutputMode.NewFile:
                    PutIntoHistory = false;
                    ChangeType     = ChangeType.NoChange;
                    break;
                
                case BackgroundSubtractionOutputMode.NewScope:
                case BackgroundSubtractionOutputMode.ExistingScope:
                case BackgroundSubtractionOutputMode.NewChannel:
                    PutIntoHistory = true;
                    ChangeType     = ChangeType.AddImageGlobal;
                    break;
                
                case BackgroundSubtractionOutputMode.Inplace:
                    PutIntoHistory = true;
                    ChangeType     = ChangeType.EditVoxelValuesGlobal;
                    break;

                default:
                    PutIntoHistory = false;
                    ChangeType     = ChangeType.NoChange;
                    break;
            }
        }

        /// <summary>
        /// Works synchronously only up to scheduling the job, then returns true; the correction
        /// itself ends later in OnJobFinished. Returns false, without scheduling anything, if a
        /// scope or channel command cannot execute or fails, or if the mode is unlisted.
        /// </summary>
        public override bool execute()
        {
            var document = (Document)m_settings.Input.Document;
            var input    = m_settings.Input;
            
            // OutputChannel is assigned to every channel setting before any storage exists,
            // because the new scope's channel count, the inserted channel list and
            // CopyChannelSettings all read these indices; -1 means the channel gets no output.
            switch (m_settings.Mode)
            {
                case BackgroundSubtractionOutputMode.NewFile:
                case BackgroundSubtractionOutputMode.NewScope:
                case BackgroundSubtractionOutputMode.ExistingScope:
                    // close gaps in target channels
                    {
                        // Corrected and kept channels are packed from 0 in their original order
                        // and all others are dropped. For example, actions Correct, other, Keep
                        // give outputs 0, -1, 1.
                        int outputChannel = 0;
                        foreach (var channelSetting in m_settings.Channels)
                        {
                            if (channelSetting.Action == ChannelAction.Correct ||
                                channelSetting.Action == ChannelAction.Keep)
                            {
                                channelSetting.OutputChannel = outputChannel++;
                            }
                            else
                            {
                                channelSetting.OutputChannel = -1;
                            }
                        }

                        break;
                    }

                case BackgroundSubtractionOutputMode.NewChannel:
                    // add to the output
                    {
                        // Only corrected channels are appended after the existing ones. For
                        // example, with 3 input channels and actions Correct, Keep, Correct, the
                        // outputs are 3, -1, 4.
                        int outputChannel = input.Scope.Bounds.SizeC;
                        foreach (var channelSetting in m_settings.Channels)
                        {
                            if (channelSetting.Action == ChannelAction.Correct)
                            {
                                channelSetting.OutputChannel = outputChannel++;
                            }
                            else
                            {
                                channelSetting.OutputChannel = -1;
                            }
                        }

                        break;
                    }

                case BackgroundSubtractionOutputMode.Inplace:
                    {
                        // In place, a corrected channel overwrites its own input index. Kept
                        // channels need no writing here, so they get -1 like skipped ones.
                        foreach (var channelSetting in m_settings.Channels)
                        {
                            if (channelSetting.Action == ChannelAction.Correct)
                            {
                                channelSetting.OutputChannel = channelSetting.InputChannel;
                            }
                            else
                            {
                                channelSetting.OutputChannel = -1;
                            }
                        }

                        break;
                    }
            }

            // create the target storage
            VoxelStorage storage = null;
            switch (m_settings.Mode)
            {
                // The storage writes into the default image of the already prepared output
                // document. No revision is recorded, since the open document does not change.
                case BackgroundSubtractionOutputMode.NewFile:
                {
                    storage = StorageFactory.CreateReadWriteVoxelStorage(
                        m_settings.OutputDocument,
                        m_settings.OutputDocument.ImageContainer.DefaultImage.Id,
                        null);

                    break;
                }

                case BackgroundSubtractionOutputMode.NewScope:
                {
                    // The revision taken before the scope is added is the one undo rolls back to.
                    m_revisionBefore = document.TryGetImageStack().GetCurrentRevision();
                    m_revisionAfter  = document.TryGetImageStack().CreateNewRevision();

                    var scopePtr = new ScopeBasePtrReference();
                    var scopeDescription = GetTargetScopeDescription(m_settings, m_settings.Input);
                    // A unique ID keeps the new image set from colliding with existing scopes.
                    // AddScopeCommand hands the created scope back through scopePtr, which the
                    // storage below opens.
                    scopeDescription.Id = document.CreateUniqueScopeID("BackgroundCorrected");
                    var addCommand = new AddScopeCommand(document, scopePtr, scopeDescription);

                    if (!addCommand.canExecute() || !addCommand.execute()) return false;
                    
                    storage = StorageFactory.CreateReadWriteVoxelStorage(document, scopePtr.Scope.Id, null);
                    // This second revision is taken after the scope exists and overwrites the
                    // earlier value, so redo returns to a state that includes the new scope.
                    m_revisionAfter = document.TryGetImageStack().CreateNewRevision();
                    break;
                }

                case BackgroundSubtractionOutputMode.ExistingScope:
                {
                    m_revisionBefore = document.TryGetImageStack().GetCurrentRevision();
                    m_revisionAfter  = document.TryGetImageStack().CreateNewRevision();
                    
                    // The old scope's name is stored in the settings before deletion, so
                    // GetTargetScopeDescription gives the replacement the same name. Reusing
                    // ExistingTargetScopeId below gives it the same ID as well.
                    var oldScope = document.ImageContainer.GetImage(m_settings.ExistingTargetScopeId);
                    m_settings.NewTargetScopeName = oldScope.Name;
                    var deleteCommand            = CommandFactory.getDeleteScopeCommand(document, oldScope);
                    // The old scope is deleted first and then a fresh scope with the new channel
                    // count is added. If the deletion fails, nothing is added and execute returns
                    // false.
                    if (!deleteCommand.canExecute() || !deleteCommand.execute()) return false;

                    var scopePtr = new ScopeBasePtrReference();
                    var scopeDescription = GetTargetScopeDescription(m_settings, m_settings.Input);
                    scopeDescription.Id = m_settings.ExistingTargetScopeId;
                    var addCommand = new AddScopeCommand(document, scopePtr, scopeDescription);
                    
                    if (!addCommand.canExecute() || !addCommand.execute()) return false;
                    
                    storage = StorageFactory.CreateReadWriteVoxelStorage(document, scopePtr.Scope.Id, null);
                    m_revisionAfter = document.TryGetImageStack().CreateNewRevision();
                    break;
                }

                case BackgroundSubtractionOutputMode.NewChannel:
                {
                    m_revisionBefore = document.TryGetImageStack().GetCurrentRevision();
                    m_revisionAfter  = document.TryGetImageStack().CreateNewRevision();
                    
                    // Inserts CorrectedChannelCount channels starting at index SizeC, after the
                    // last existing channel, which matches the indices assigned in the NewChannel
                    // branch above.
                    var insertChannelsCommand = new InsertChannelsCommand(
                        document,
                        m_settings.Input.Scope,
                        m_settings.Input.Scope.Bounds.SizeC,
                        m_settings.CorrectedChannelCount
                    );
                    
                    if (!insertChannelsCommand.canExecute() || !insertChannelsCommand.execute()) return false;
                    
                    var insertedChannels = new List<int>();
                    // The storage receives the OutputChannel of every channel setting, in settings
                    // order, as its channel list.
                    foreach (var channelSetting in m_settings.Channels) insertedChannels.Add(channelSetting.OutputChannel);
                    storage = StorageFactory.CreateReadWriteVoxelStorage(
                        document, m_settings.Input.Scope.Id, insertedChannels.ToArray());
                    
                    m_revisionAfter = document.TryGetImageStack().CreateNewRevision();
                    break;
                }
                
                case BackgroundSubtractionOutputMode.Inplace:
                {
                    // In place, the storage writes back into the input scope. The revisions are
                    // taken after opening it but before the job runs, so undo restores the voxel
                    // values from before the correction.
                    storage = StorageFactory.CreateReadWriteVoxelStorage(
                        m_settings.Input.Document, m_settings.Input.Scope.Id, null);
                    
                    m_revisionBefore = ((Document)storage.Document).TryGetImageStack().GetCurrentRevision();
                    m_revisionAfter  = ((Document)storage.Document).TryGetImageStack().CreateNewRevision();
                    break;
                }
                default: return false;
            }

            // In place, channels keep their own settings and names, so copying is skipped. In
            // every other mode, each output channel takes its settings and label from its input
            // channel.
            if (m_settings.Mode != BackgroundSubtractionOutputMode.Inplace)
            {
                CopyChannelSettings(
                    m_settings.Input.Scope, 
                    (Document)storage.Document, 
                    storage.Scope, 
                    m_settings.Channels);
            }
            
            // create job
            m_outputScopeId = storage.Scope.Id;
            // The job keeps the settings and the storage. SaveDocument is set only for a new file,
            // which OnJobFinished saves once the job succeeds.
            m_job = new BackgroundCorrectionJob();
            m_job.SetInputOutput(m_settings, storage);
            m_job.SaveDocument = m_settings.Mode == BackgroundSubtractionOutputMode.NewFile;
            // The handler is attached before scheduling, so it is in place however quickly the job
            // ends.
            m_job.JobFinished += OnJobFinished;

            // start execution
            JobManager.schedule(m_job);
            return true;
        }

        /// <summary>
        /// Color range commands are undone first, in reverse order of execution, so each one
        /// restores the range its own command replaced. The image stack is then rolled back and
        /// document events tell listeners about the removal or change. Any exception is logged and
        /// reported as false.
        /// </summary>
        public override bool undo()
        {
            try
            {
                // first undo color changes
                if (m_job.ColorMappingCommands != null)
                {
                    for (int i = m_job.ColorMappingCommands.Count - 1; i >= 0; i--)
                    {
                        m_job.ColorMappingCommands[i].undo();
                    }
                }

                // The output image is looked up by the scope ID recorded in execute, before the
                // rollback removes or replaces it.
                var document = ExecutionContext.getDocument();
                var undoStack = document.TryGetImageStack();
                var image = document.ImageContainer.GetImage(m_outputScopeId);

                switch (m_settings.Mode)
                {
                    case BackgroundSubtractionOutputMode.NewFile:
                    {
                        // nothing to do here
                        break;
                    }

                    case BackgroundSubtractionOutputMode.NewScope:
                    {
                        // Listeners are told both before and after the rollback, so they can let
                        // go of the scope while it still exists.
                        document.fireScopeRemoving(image);
                        undoStack.Undo(m_revisionBefore);
                        document.fireScopeRemoved(image);
                        break;
                    }

                    case BackgroundSubtractionOutputMode.ExistingScope:
                    {
                        document.fireScopeRemoving(image);
                        undoStack.Undo(m_revisionBefore);
                        document.fireScopeRemoved(image);
                        
                        image = document.ImageContainer.GetImage(m_outputScopeId); // image object got recreated in perform Undo!
                        document.fireScopeAdded(image);
                        break;
                    }

                    case BackgroundSubtractionOutputMode.NewChannel:
                    {
                        // The rollback removes the inserted channels. The event reports them
                        // starting at the first corrected channel's output index and spanning
                        // CorrectedChannelCount channels; if FirstCorrectedChannel gives null, no
                        // event is fired.
                        undoStack.Undo(m_revisionBefore);
                        var setting = m_settings.FirstCorrectedChannel;
                        if (setting != null)
                        {
                            document.fireStructureChanged(
                                new DocumentStructureChangedEventArgs(
                                    image,
                                    DocumentStructureChangedType.ChannelsDeleted,
                                    setting.OutputChannel,
                                    m_settings.CorrectedChannelCount));
                        }

                        break;
                    }

                    case BackgroundSubtractionOutputMode.Inplace:
                    {
                        undoStack.Undo(m_revisionBefore);
                        // In place only voxel values changed, so a global region modification
                        // event is enough.
                        document.fireGlobalRegionModified(image);
                        break;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                var logger = LogManager.GetLogger(nameof(BackgroundSubtractionOutputMode));
                logger.Error("Exception in BackgroundSubtractionCommand.undo", e);
                return false;
            }
        }

        /// <summary>
        /// Mirrors undo. The image stack goes forward to m_revisionAfter, and events announce the
        /// restored scope or channels. Only afterwards are the color commands redone in their
        /// original order, because they apply to the restored image. Any exception is logged and
        /// reported as false.
        /// </summary>
        public override bool redo()
        {
            try
            {
                var document = ExecutionContext.getDocument();
                var container = document.ImageContainer;
                var undoStack = document.TryGetImageStack();
                IImage5D image;
                switch (m_settings.Mode)
                {
                    case BackgroundSubtractionOutputMode.NewFile:
                    {
                        // nothing to do here
                        break;
                    }

                    case BackgroundSubtractionOutputMode.NewScope:
                    {
                        undoStack.Redo(m_revisionAfter);
                        image = container.GetImage(m_outputScopeId);
                        document.fireScopeAdded(image);
                        break;
                    }

                    case BackgroundSubtractionOutputMode.ExistingScope:
                    {
                        // The current image is fetched before the redo, so the removing and
                        // removed events refer to the object that the redo replaces.
                        image = container.GetImage(m_outputScopeId);
                        document.fireScopeRemoving(image);
                        
                        undoStack.Redo(m_revisionAfter);
                        document.fireScopeRemoved(image);

                        image = container.GetImage(m_outputScopeId); // image object got recreated in perform Redo!
                        document.fireScopeAdded(image);
                        break;
                    }

                    case BackgroundSubtractionOutputMode.NewChannel:
                    {
                        undoStack.Redo(m_revisionAfter);
                        image = container.GetImage(m_outputScopeId);
                        var setting = m_settings.FirstCorrectedChannel;
                        if (setting != null)
                        {
                            // Channel settings and labels are reapplied with the restored image as
                            // both source and destination. Each setting's InputChannel is read and
                            // its OutputChannel is written.
                            CopyChannelSettings(image, document, image, m_settings.Channels);
                            document.fireStructureChanged(
                                new DocumentStructureChangedEventArgs(
                                    image, 
                                    DocumentStructureChangedType.ChannelsInserted,
                                    setting.OutputChannel, 
                                    m_settings.CorrectedChannelCount));
                        }
                        break;
                    }

                    case BackgroundSubtractionOutputMode.Inplace:
                    {
                        undoStack.Redo(m_revisionAfter);
                        image = container.GetImage(m_outputScopeId);
                        document.fireGlobalRegionModified(image);
                        break;
                    }
                }

                if (m_job.ColorMappingCommands != null)
                {
                    foreach (var command in m_job.ColorMappingCommands)
                    {
                        command.redo();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                var logger = LogManager.GetLogger(nameof(BackgroundSubtractionOutputMode));
                logger.Error("Exception in BackgroundSubtractionCommand.redo", e);
                return false;
            }
        }

        /// <summary>
        /// Undo needs both a job and a recorded revision. A NewFile command, or one whose execute
        /// stopped before creating its job, cannot be undone.
        /// </summary>
        public override bool canUndo()
        {
            return (m_job != null) && (m_revisionBefore != uint.MaxValue);
        }

        public override bool hasUndoSupport() => true;

        public override string getDescription()
        {
            return "Background Correction";
        }

        /// <summary>
        /// Describes the target scope using the extent, pixel type and pixel size of the given
        /// storage, with the channel count derived from the channel actions. For example, actions
        /// Correct, Keep, other give 2 channels outside Inplace mode but only 1 in Inplace mode,
        /// where kept channels are not counted.
        /// </summary>
        public static ScopeDescription GetTargetScopeDescription(
            BackgroundSubtractionDialogSettings settings, VoxelStorage storage)
        {
            var channels = 0;
            foreach (var setting in settings.Channels)
            {
                if (setting.Action == ChannelAction.Correct) channels++;
                if (setting.Action == ChannelAction.Keep &&
                    settings.Mode != BackgroundSubtractionOutputMode.Inplace) channels++;
            }

            var scopeDescription = new ScopeDescription
            {
                Bounds     = storage.Extent.CompleteBounds.Bounds2D,
                Channels   = channels,
                Frames     = storage.Extent.CompleteBounds.SizeT,
                Planes     = storage.Extent.CompleteBounds.SizeZ,
                Name       = settings.NewTargetScopeName,
                PixelType  = storage.GetPixelType(),
                PixelSize  = storage.GetPixelSize()
            };
            return scopeDescription;
        }

        /// <summary>
        /// For each channel that has an output, copies the input channel's settings to the output
        /// channel and renames the output after the input label, adding " (Background Corrected)"
        /// for corrected channels. A rename whose canExecute fails is skipped without notice. A
        /// single color settings event for all channels is fired at the end rather than one per
        /// channel.
        /// </summary>
        private void CopyChannelSettings(
            IImage5D inputScope, Document outputDocument, IImage5D outputScope,
            IEnumerable<ChannelSettings> channels)
        {
            foreach (var setting in channels)
            {
                if (setting.OutputChannel == -1) continue;

                int srcChannel = setting.InputChannel;
                int dstChannel = setting.OutputChannel;
                outputScope.SetChannelSettings(dstChannel, inputScope.GetChannelSettings(srcChannel));
                string channelName = ChannelLabelProvider.GetLabel(inputScope, srcChannel);
                if (setting.Action == ChannelAction.Correct)
                {
                    channelName += " (Background Corrected)";
                }
                var command = new RenameChannelCommand(outputDocument, outputScope, dstChannel, channelName);
                if (command.canExecute())
                {
                    command.execute();
                }
            }

            outputDocument.fireColorSettingsChanged(
                outputScope,
                ColorSettingsEventArgs.ALL_CHANNELS,
                ColorSettingsEventArgs.ChangedSettings.ALL, true);
        }

        /// <summary>
        /// Handler for the job's JobFinished event. operationFinished runs first, the output
        /// document is saved only when a NewFile run ends with JOB_FINISHED, and then the output
        /// and input storages are closed.
        /// </summary>
        private void OnJobFinished(Job job)
        {
            operationFinished();

            // success callback?
            if (job.Result == JobResult.JOB_FINISHED && m_job.SaveDocument)
            {
                // do save
                CommandFactory.getSaveFileCommand((Document)m_job.Output.Document).execute();
            }

            // close output and storage after job has finished
            if (job is BackgroundCorrectionJob correctionJob)
            {
                // Both storages are closed here, after any save, because the job needed them open
                // until it ended. The null-conditional calls skip a storage that is missing.
                correctionJob.Output?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
                correctionJob.Settings.Input?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        /// <summary>
        /// Records source, output mode, target, method and per-channel settings as name/value
        /// properties. It reads m_job, so it depends on execute having created the job.
        /// </summary>
        protected override AuditTrailEntry CreateAuditTrailEntry()
        {
            var output = new AuditTrailEntry();
            var input  = m_job.Settings.Input;
            var target = m_job.Output;

            if (input != null)
            {
                output.AddProperty("Source document name", ((Document)input.Document).getFileName());
                output.AddProperty("Source image set name", ScopeLabelProvider.GetLabelUndecorated(input.Scope));
            }

            // "Unknown" remains only for a mode not listed below.
            var savedAs = "Unknown";
            switch (m_settings.Mode)
            {
                case BackgroundSubtractionOutputMode.ExistingScope:
                    savedAs = "Existing Image Set";
                    break;

                case BackgroundSubtractionOutputMode.Inplace:
                    savedAs = "Replace Original";
                    break;
                
                case BackgroundSubtractionOutputMode.NewChannel:
                    savedAs = "New Channel(s)";
                    break;
                
                case BackgroundSubtractionOutputMode.NewFile:
                    savedAs = "New File";
                    break;
                
                case BackgroundSubtractionOutputMode.NewScope:
                    savedAs = "New Image Set";
                    break;
                
                default:
                    break;
            }

            output.AddProperty("Saved as", savedAs);

            if (target != null)
            {
                output.AddProperty("Target image set name", ScopeLabelProvider.GetLabelUndecorated(target.Scope));
                output.AddProperty("Target image set id", m_outputScopeId);
            }

            var extractionMethod = string.Empty;
            var sourceMethod     = string.Empty;

            // The averaging mode describes which planes or time points form the background source.
            // An unlisted mode leaves sourceMethod empty, and then no "Background source" property
            // is written.
            switch (m_settings.MethodSettings.BackgroundCorrectionAveragingMode)
            {
                case BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames:
                    sourceMethod = "Mean over Planes and Time Points";
                    break;
                case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                    sourceMethod = "Mean over Planes";
                    break;
                case BackgroundCorrectionAveragingMode.MeanOverFrames:
                    sourceMethod = "Mean over Time Points";
                    break;
                case BackgroundCorrectionAveragingMode.SinglePlane:
                    sourceMethod = "No Mean";
                    break;
                default:
                    break;
            }

            // The extraction method follows from two settings: manual or automatic correction, and
            // whether constant input is used. For example, automatic with constant input reports
            // the chosen thresholder, while automatic without constant input reports a
            // Gaussian-denoised background and logs the blur diameter as sigma.
            if (m_settings.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual &&
                m_settings.MethodSettings.ConstantInput)
            {
                extractionMethod = "Custom threshold";
            }
            else if (m_settings.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic &&
                     m_settings.MethodSettings.ConstantInput)
            {
                string thresholderMethod = string.Empty;
                // Only the histogram-based thresholders name a thresholder. Mean leaves the name
                // empty, but the "Histogram thresholder" property is still added.
                switch (m_settings.MethodSettings.ThresholdType)
                {
                    case Thresholder.Mean:
                        extractionMethod = "Mean threshold";
                        break;
                    case Thresholder.Huang:
                        extractionMethod = "Histogram based theshold";
                        thresholderMethod = "Huang";
                        break;
                    case Thresholder.Li:
                        extractionMethod = "Histogram based theshold";
                        thresholderMethod = "Li";
                        break;
                    case Thresholder.Otsu:
                        extractionMethod = "Histogram based theshold";
                        thresholderMethod = "Otsu";
                        break;
                    case Thresholder.Yen:
                        extractionMethod = "Histogram based theshold";
                        thresholderMethod = "Yen";
                        break;
                    default:
                        break;
                }

                output.AddProperty("Histogram thresholder", thresholderMethod);
            }
            else if (m_settings.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual &&
                     !m_settings.MethodSettings.ConstantInput)
            {
                extractionMethod = "Image set based";
                output.AddProperty("Background image set id", m_settings.MethodSettings.ImageSetStrId);
            }
            else if (m_settings.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic &&
                     !m_settings.MethodSettings.ConstantInput)
            {
                extractionMethod = "Denoised background";
                var denoiseType = "Gaussian";
                output.AddProperty("Denoising method", denoiseType);
                output.AddProperty("Sigma", m_settings.MethodSettings.BlurDiameter.ToString());
            }

            output.AddProperty("Extraction method", extractionMethod);
            if(!string.IsNullOrWhiteSpace(sourceMethod)) output.AddProperty("Background source", sourceMethod);

            var subtractionType = string.Empty;
            switch (m_settings.MethodSettings.SubtractionMethod)
            {
                case calnera.processing.settings.SubtractionType.PreserveBrightAndDark:
                    subtractionType = "Preserve both";
                    break;

                case calnera.processing.settings.SubtractionType.PreserveBright:
                    subtractionType = "Preserve bright";
                    break;

                case calnera.processing.settings.SubtractionType.PreserveDark:
                    subtractionType = "Preserve dark";
                    break;
                
                case calnera.processing.settings.SubtractionType.WrapDark:
                    subtractionType = "Wrap dark";
                    break;
                
                default:
                    break;
            }
            
            output.AddProperty("Correction type", subtractionType);

            // write settings for each channel in a dedicated section
            foreach (var channelSetting in m_settings.Channels)
            {
                // Each channel's key names its input and output index, so channels without output
                // appear with -1. Only the manual-constant and automatic-non-constant cases put a
                // value into the setting string.
                var channelString = $"Channel {channelSetting.InputChannel}, Output Channel {channelSetting.OutputChannel}";
                var channelSettingString = string.Empty;
                // build channel setting string
                if (m_settings.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual &&
                    m_settings.MethodSettings.ConstantInput)
                {
                    if (string.IsNullOrWhiteSpace(channelSettingString))
                    {
                        channelSettingString = $"Threshold: {m_settings.MethodSettings.Threshold}";
                    }
                    else
                    {
                        channelSettingString = $"{channelSettingString}, Threshold: {m_settings.MethodSettings.Threshold}";
                    }
                }
                else if (m_settings.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic
                         && !m_settings.MethodSettings.ConstantInput)
                {
                    if (string.IsNullOrWhiteSpace(channelSettingString))
                    {
                        channelSettingString = $"Blur Diameter: {m_settings.MethodSettings.BlurDiameter}";
                    }
                    else
                    {
                        channelSettingString =
                            $"{channelSettingString}, Blur Diameter: {m_settings.MethodSettings.BlurDiameter}";
                    }
                }
                output.AddProperty(channelString, channelSettingString);
                
                if(!string.IsNullOrWhiteSpace(channelSettingString)) output.AddProperty(channelString, channelSettingString);
            }


            return output;
        }
    }
}
