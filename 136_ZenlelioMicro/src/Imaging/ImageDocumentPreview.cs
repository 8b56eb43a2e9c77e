using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Imaging.Codecs;
using Zenlelio.Micro.Imaging.Sharing;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.SharedPatterns.Collections;
using Zenlelio.Micro.Storage;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging
{
    // This partial class contains the code for automatic (shared file based) update during acquisition.
    public partial class ImageDocument
    {
        private SharedImageInfoReader sharedImageInfoReader;
        private ImageDocument previewImage;
        private string previewFileName;
        private bool completeReopenHasHappened;

        /// <summary>
        /// Occurs, when the document automatically reopens itself because of updates.
        /// </summary>
        public event EventHandler<ImageAutoReopenEventArgs> AutoReopening;

        /// <summary>
        /// Gets or sets a value indicating whether a metadata change triggers a complete reopen
        /// instead of an incremental reopen that updates the metadata XML.
        /// </summary>
        public static bool MetadataChangeEnableOldCompleteReopenBehaviorFeatureToggle { get; set; }

        /// <summary>
        /// Occurs when a full frame is acquired, which means every pixel in the image has been written once again.
        /// </summary>
        public event EventHandler FullFrameAcquired;

        /// <summary>
        /// Gets a value indicating whether this instance has shared access to the image.
        /// Shared access means that the document is opened concurrently with a write access to the same bounds (for example for auto-update).
        /// </summary>
        public bool HasSharedAccess { get; private set; }

        /// <summary>
        /// Gets a value indicating whether auto-update is suspended (during acquisition)
        /// </summary>
        public bool? IsSuspended { get; private set; }

        /// <summary>
        /// Suspends or resumes the auto update during acquisition
        /// </summary>
        /// <param name="suspend">if set to <c>true</c> the auto update is suspended, otherwise, the auto update is resumed.</param>
        public void SuspendAutoUpdateDuringAcquisition(bool suspend)
        {
            // The reader is read into a local once, so a concurrent close cannot make it null
            // between the check and the call. Without a reader, the call does nothing and
            // IsSuspended is left unchanged.
            var reader = this.sharedImageInfoReader;
            if (reader != null)
            {
                // in manual mode we have to possibility to suspend or resume the reading loop
                // in manual mode we do not update the data during the acquisition because we receive no events from the image generator
                // instead, a manual update is triggered from the outside
                if (suspend)
                {
                    reader.Suspend();
                }
                else
                {
                    reader.Resume();
                }

                this.IsSuspended = suspend;
            }
        }

        /// <summary>
        /// Triggers an update in manual acquisition mode.
        /// </summary>
        public void TriggerManualUpdateDuringAcquisition()
        {
            ReopenImage(IncrementalReopenMode.IncrementalReopenWithMetadataXml, true);
        }

        /// <summary>
        /// Allows to manually open the preview image.
        /// </summary>
        public void TryOpenPreviewImage()
        {
            string filename = this.StorageItem.GetLocalFileNameOrThrowNotSupported(this);
            string previewFileName = AcquisitionPreviewFileNameHelper.GetPreviewFileName(filename);

            if (!File.Exists(previewFileName))
            {
                return;
            }

            this.OpenPreviewImage(previewFileName);
        }

        /// <summary>
        /// Rapidly updates (incrementally re-opens) the image without reading the preview file.
        /// </summary>
        /// <remarks>
        /// The method should be used only for re-opening of the very same file, e.g. for automatic updates during confocal scanning.
        /// </remarks>
        public void ReopenWithoutPreview()
        {
            // Until one complete reopen has happened, an incremental reopen has nothing to add to,
            // so a full reopen is done first.
            if (this.completeReopenHasHappened)
            {
                ReopenImage(IncrementalReopenMode.IncrementalReopenWithoutMetadataXml, false);
            }
            else
            {
                ReopenImage(IncrementalReopenMode.DoNot, false);
            }
        }

        /// <summary>
        /// Updates the file locking of the decoder, e.g. when only a single consumer of the file remains.
        /// </summary>
        public void RemoveFileLockingWhenSingleConsumerRemains()
        {
            sequencer.PerformActionWithoutDispatch(() =>
            {
                try
                {
                    decoder?.UpdateFileLocking();
                }
                catch (Exception ex)
                {
                    Log.DebugFormat("UpdateFileLocking(): Exception updating file locking '{0}': {1}", this.FileName, ex);
                }
            });
        }

        internal void OnSharedImageInfoReaderDataChanged(object sender, ImageDataChangedEventArgs e)
        {
            bool fireCompleteDataChangedEventOnly = false;
            var incrementalReopenMode = IncrementalReopenMode.DoNot;
            bool reOpenPreviewOnly = false;

            // Active sub block metadata is refreshed before any reopen decision so that the reopen
            // reads the current values.
            if ((e.Hints & ImageDataChangeHints.ActiveSubBlockMetadata) != 0)
            {
                var modifystitchingResult = e.ActiveBounds;

                IEnumerable<ImageSubBlock> activeSubBlocks;

                if (modifystitchingResult != null && !modifystitchingResult.IsEmpty)
                {
                    activeSubBlocks = CreateAccessor().GetSubBlocks(modifystitchingResult);
                }
                else
                {
                    // Without active bounds, only the first sub block is refreshed; with no sub
                    // blocks, none are.
                    activeSubBlocks = SubBlocks.Any() ? new[] { SubBlocks.First() } : Array.Empty<ImageSubBlock>();
                }

                // Update the metadata on subsequent tiles is needed as well
                foreach (var subBlock in activeSubBlocks)
                {
                    subBlock.UpdateMetadata(); // -> can be the cause of enumeration-was-modified
                }
            }

            // The checks run in order and later hints can raise the action. A full reopen always
            // wins over an incremental one, which wins over a preview-only reopen. Before the
            // first complete reopen, most hints force a full reopen.
            if ((e.Hints & ImageDataChangeHints.All) == ImageDataChangeHints.All)
            {
                fireCompleteDataChangedEventOnly = true;
            }

            if ((e.Hints & ImageDataChangeHints.Metadata) == ImageDataChangeHints.Metadata)
            {
                if (MetadataChangeEnableOldCompleteReopenBehaviorFeatureToggle)
                {
                    if (this.completeReopenHasHappened)
                    {
                        fireCompleteDataChangedEventOnly = true;
                    }
                }
                else
                {
                    if (this.completeReopenHasHappened)
                    {
                        incrementalReopenMode = IncrementalReopenMode.IncrementalReopenWithMetadataXml;
                    }
                }
            }

            if ((e.Hints & ImageDataChangeHints.PreviewFileContent) == ImageDataChangeHints.PreviewFileContent)
            {
                if (!this.completeReopenHasHappened)
                {
                    fireCompleteDataChangedEventOnly = true;
                }
                else
                {
                    reOpenPreviewOnly = true;
                }
            }

            if ((e.Hints & ImageDataChangeHints.Bounds) == ImageDataChangeHints.Bounds)
            {
                if (!this.completeReopenHasHappened)
                {
                    fireCompleteDataChangedEventOnly = true;
                }
                else if (incrementalReopenMode != IncrementalReopenMode.IncrementalReopenWithMetadataXml)
                {
                    incrementalReopenMode = IncrementalReopenMode.IncrementalReopenWithoutMetadataXml;
                }
            }

            if (fireCompleteDataChangedEventOnly)
            {
                ReopenImage(IncrementalReopenMode.DoNot, true);
            }
            else if (incrementalReopenMode != IncrementalReopenMode.DoNot)
            {
                ReopenImage(incrementalReopenMode, true);
            }
            else if (reOpenPreviewOnly)
            {
                sequencer.PerformActionWithoutDispatch(() =>
                {
                    ReopenPreviewImage(false);
                });

                this.RaiseDataChanged();

                if (previewImage != null)
                {
                    DispatchedAction.Invoke(() =>
                    {
                        Interlocked.Increment(ref this.reopenCounter);
                        Interlocked.Increment(ref this.dataChangedEventLockCounter);
                        this.ReopenDone(this.StorageItem, true, previewImage.Bounds);
                    });
                }
            }
            else
            {
                // special case, where the subblock positions are not "doc - local"
                if (this.AlignmentOffsetBounds.ValidX && this.AlignmentOffsetBounds.StartX != 0
                    || this.AlignmentOffsetBounds.ValidY && this.AlignmentOffsetBounds.StartY != 0)
                {
                    var newDirtyBounds = e.DirtyBounds.Clone();
                    newDirtyBounds.OffsetNegative(AlignmentOffsetBounds);

                    var newArgs = new ImageDataChangedEventArgs(e.Hints, e.Bounds, e.PreviewBounds, newDirtyBounds);
                    RaiseDataChanged(newArgs);
                }
                else
                {
                    RaiseDataChanged(e);
                }
            }

            if (e.IsFullFrame)
            {
                OnFullFrameAcquired(EventArgs.Empty);
            }
        }

        protected void OnFullFrameAcquired(EventArgs eventArgs)
        {
            FullFrameAcquired?.Invoke(this, eventArgs);
        }

        private void ClosePreviewImage()
        {
            if (this.previewImage != null)
            {
                this.previewImage.Close();
                this.previewImage = null;
                this.previewFileName = null;
            }
        }

        private bool IsSharedImageInfoChannelAvailable(string name)
        {
            // A temporary reader only probes whether the channel exists and is disposed right
            // away.
            using (var reader = new SharedImageInfoReader(new MemoryMappedCommunicationChannel()))
            {
                return reader.IsCommunicationChannelAvailable(name);
            }
        }

        private void OpenSharedImageInfoReader(string name, bool openPreviewImage)
        {
            this.sharedImageInfoReader = new SharedImageInfoReader(new MemoryMappedCommunicationChannel());
            sharedImageInfoReader.DataChanged += this.OnSharedImageInfoReaderDataChanged;

            // The preview is opened before the reader starts, so the first change notification
            // already finds it.
            if (openPreviewImage)
            {
                TryOpenPreviewImage();
            }

            sharedImageInfoReader.Open(name);

            this.IsSuspended = null;
        }

        private void CloseSharedImageInfoClient()
        {
            // Closing resets the flag, so the next live session starts with a full reopen again.
            this.completeReopenHasHappened = false;

            // shared memory is available again
            if (sharedImageInfoReader != null)
            {
                sharedImageInfoReader.Dispose();
                this.sharedImageInfoReader = null;
            }
        }

        private int reopenCounter;

        private void ReopenImage(IncrementalReopenMode incrementalReopenMode, bool useAdditionalPreviewFile)
        {
            System.Threading.Tasks.Task handleEndEventsTask = null;
            // Listeners are warned only before a full reopen, not before incremental ones.
            if (incrementalReopenMode == IncrementalReopenMode.DoNot)
            {
                RaiseBeforeReOpenDocument(EventArgs.Empty);
            }

            sequencer.PerformActionWithoutDispatch(() =>
            {
                //// already a reopen running
                if (this.reopenCounter > 0)
                {
                    return;
                }

                if (base.IsDisposed)
                {
                    return;
                }

                if (incrementalReopenMode == IncrementalReopenMode.DoNot)
                {
                    // this indicates that the first complete reopen has happened
                    completeReopenHasHappened = true;
                }

                handleEndEventsTask = InternalReopenImage(incrementalReopenMode, useAdditionalPreviewFile);
            });

            if (handleEndEventsTask != null)
            {
                // The caller blocks until the end-of-open events have been raised on the
                // dispatcher. When called from a thread other than the dispatcher, this relies on
                // the dispatcher not waiting on this thread.
                handleEndEventsTask.Wait();
            }
        }

        private System.Threading.Tasks.Task InternalReopenImage(IncrementalReopenMode incrementalReopenMode, bool useAdditionalPreviewFile)
        {
            System.Threading.Tasks.Task result = default;

            Interlocked.Increment(ref this.reopenCounter);
            // Events are frozen and the change counter raised for the whole reopen;
            // RaiseDataChangedOverride drops non-pixel changes until the finally block undoes
            // this.
            FreezeEvents(true);
            Interlocked.Increment(ref this.dataChangedEventLockCounter);

            SubsetBounds dirtyBounds = null;

            try
            {
                ImageOpeningOptions options =
                    new ImageOpeningOptions()
                    {
                        IsLoadOnDemand = true,
                        IsReadOnly = true,
                        IsConcurrentMode = true,
                        UseFileMapping = true,
                        IsReopenMode = false,
                        IsIncrementalReopenMode = incrementalReopenMode != IncrementalReopenMode.DoNot,
                        IsIncrementalReopenUpdatingMetadataXml = incrementalReopenMode == IncrementalReopenMode.IncrementalReopenWithMetadataXml,
                        UseSharedPixelAccess = true,
                        IsUpdateDisplaySettingLocked = true,
                        IsAutoUpdateBoundsLocked = true,
                        IsAlignXYLocked = this.isAlignXyLockedForReopen,
                        EnableFileWatcher = true,
                        EnableAutoReopen = true,
                        UseSystemPagingFile = this.usePageFileForReopenOfMainFile,
                        UseAdditionalPreviewFile = useAdditionalPreviewFile,
                    };

                // the client may want to veto opening now. This is necessary in certain situations in which vdoc should not be changed (e.g. fast file switching)
                if (AllowReopening(options, false))
                {
                    deferEndOpenHandling = true;
                    try
                    {
                        InternalOpen(this.StorageItem, options, out dirtyBounds);
                    }
                    finally
                    {
                        deferEndOpenHandling = false;
                    }
                }

                // The preview is refreshed even if the main reopen was vetoed or failed in the try
                // block, so preview blocks stay merged.
                this.ReopenPreviewImage(false);
            }
            catch (Exception ex)
            {
                Log.DebugFormat("InternalReopenImage(): Exception re-opening file '{0}': {1}", this.FileName, ex);
            }
            finally
            {
                Interlocked.Decrement(ref this.dataChangedEventLockCounter);
                Interlocked.Decrement(ref this.reopenCounter);
                base.SetEndOpenState(base.StorageItem);

                // On the dispatcher thread, events are raised at once; otherwise they are queued
                // at background priority and the task is returned so that the caller can wait.
                if (DispatchedAction.CheckDispatcherAccess())
                {
                    InternalRaiseDataChangedOnEndOpen(incrementalReopenMode != IncrementalReopenMode.DoNot, dirtyBounds);
                    result = System.Threading.Tasks.Task.CompletedTask;
                }
                else
                {
                    var dispatcherTask = DispatchedAction.Dispatcher.InvokeAsync(
                        () => { InternalRaiseDataChangedOnEndOpen(incrementalReopenMode != IncrementalReopenMode.DoNot, dirtyBounds); },
                        System.Windows.Threading.DispatcherPriority.Background);

                    result = dispatcherTask.Task;
                }
            }

            return result;
        }

        private void ReopenDone(IStorageItem storageItem, bool incrementalReopen, SubsetBounds boundsOfNewPart)
        {
            Interlocked.Decrement(ref this.dataChangedEventLockCounter);
            Interlocked.Decrement(ref this.reopenCounter);

            //// different code path
            this.InternalEndOpen(storageItem, incrementalReopen, boundsOfNewPart);
        }

        private void OpenPreviewImage(string previewFileName)
        {
            previewImage = new ImageDocument();
            this.previewFileName = previewFileName;
            // The preview always starts with a first, non-reopen open.
            this.usePageFileForReopenOfPreviewFile = ZisRawFile.AllowSystemPageFileForPreview;
            ReopenPreviewImage(true);
        }

        private void ReopenPreviewImage(bool firstOpen)
        {
            if (previewImage == null || string.IsNullOrEmpty(previewFileName))
            {
                return;
            }

            // The preview document raises no events of its own; its blocks are shown only through
            // the merge into this document.
            previewImage.SuppressAllEvents = true;

            try
            {
                ImageOpeningOptions options =
                    new ImageOpeningOptions()
                    {
                        IsReopenMode = !firstOpen,
                        IsAutoUpdateBoundsLocked = true,
                        IsAlignXYLocked = true, // we want to have the preview image to align with the main image
                        KeepBoundsOrigin = true, // this is important to maintain the relative co-ordinates
                        UseSharedPixelAccess = true,
                        IsConcurrentMode = true,
                        IsReadOnly = true,
                        IsLoadOnDemand = true,
                        EnableFileWatcher = false,
                        UseAdditionalPreviewFile = false,
                        UseSystemPagingFile = this.usePageFileForReopenOfPreviewFile // in order to speed things up
                    };

                // the client may want to veto opening now. This is necessary in certain situations in which vdoc should not be changed (e.g. fast file switching)
                if (AllowReopening(options, true))
                {
                    if (File.Exists(previewFileName))
                    {
                        previewImage.Open(new FileStorageItem(this.previewFileName), options);
                    }
                    else
                    {
                        // Error situation: We want to open the preview image, but the pyramid image does not exist.
                        // => So we have to remove all existing preview subBlocks
                        //    This can eg. happen during fast stitching if we missed the lock that signals "pyramid generation started"
                        previewImage?.SubBlocks.ForEach(sb => sb.Invalidate());

                        previewImage?.SubBlocks.Clear();
                    }
                }
            }
            catch (StorageComponentNotFoundException ex)
            {
                Log.DebugFormat("PreviewSynchronizer.ReopenPreviewDocument(): Exception during re-open of preview document: {0}", ex);

                // the preview image will not be shown anymore, but we have no means to inform the user
                previewImage?.SubBlocks.ForEach(sb => sb.Invalidate());

                previewImage?.SubBlocks.Clear();
            }
            catch (System.Exception ex)
            {
                Log.WarnFormat("PreviewSynchronizer.ReopenPreviewDocument(): Exception during re-open of preview document: {0}", ex);
            }

            if (!this.isAlignXyLockedForReopen)
            {
                // When XY alignment is not locked, the first offset is taken from the preview's
                // origin, and every preview block is shifted by it into main-image coordinates.
                if (this.AlignmentOffsetBounds.IsEmpty && previewImage.SubBlocks.Count > 0)
                {
                    this.AlignmentOffsetBounds = new SubsetBounds(previewImage.SubBlocks.Bounds.StartX, previewImage.SubBlocks.Bounds.StartY, 1, 1);
                }

                foreach (var subBlock in previewImage.SubBlocks)
                {
                    subBlock.Bounds.OffsetNegative(AlignmentOffsetBounds);
                }

                previewImage.RecalculateBounds();
            }

            foreach (var subBlock in previewImage.SubBlocks)
            {
                // Preview blocks are marked so that RemovePreviewSubBlocks can find them and drop
                // them again before the next merge.
                subBlock.AcquisitionStatus = ImageSubBlockAcquisitionStatus.Preview;
            }

            SubBlocks.RemovePreviewSubBlocks();
            SubBlocks.MergeWithPreviewSubBlocks(previewImage.SubBlocks, null);

            RecalculateBounds();
        }

        private bool usePageFileForReopenOfMainFile, usePageFileForReopenOfPreviewFile, isAlignXyLockedForReopen;

        private bool AllowReopening(ImageOpeningOptions options, bool isPreview)
        {
            // With events suppressed, nobody is asked and reopening is always allowed.
            if (SuppressAllEvents)
            {
                return true;
            }

            if (AutoReopening != null)
            {
                var reopenArgs = new ImageAutoReopenEventArgs(options, isPreview);
                AutoReopening(this, reopenArgs);

                // Any handler can veto the reopen by setting Cancel.
                return !reopenArgs.Cancel;
            }

            return true;
        }

        private enum IncrementalReopenMode
        {
            DoNot,
            IncrementalReopenWithoutMetadataXml,
            IncrementalReopenWithMetadataXml
        }
    }
}
