using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Diagnostics;
using System.Text.Json;

namespace Zenlelio.Micro.Imaging.Diagnostics
{
    /// <summary>
    /// Provides statistical information about images
    /// <remarks>
    /// This service allows user tools (e.g. the image statistics tool) to get information about all the image documents
    /// that are currently alive unbeknownst to the image document itself like the snapshot time it took to retrieve information
    /// about an image document etc. It does that by various means like memory mapped file based shared memory etc.
    /// </remarks>
    /// </summary>
    [RegisterService(typeof(IImageStatisticProviderService))]
    public class ImageStatisticProvider : IImageStatisticProviderService
    {
        /// <summary>
        /// a entry takes 192 16 bit value. so one entry take up 192 characters in the memory mapped file.
        /// </summary>
        private const int EntrySize = 192;
        /// <summary>
        /// a entry takes 16 bit values and we have MaxEntryCount entries.
        /// </summary>
        private const int MaxEntryCount = 1000;
        /// <summary>
        /// Size in bytes: 2 bytes per char times 192 chars times 1000 entries, which is 384000.
        /// </summary>
        private const int MemorySize = sizeof(char) * EntrySize * MaxEntryCount;
        /// <summary>
        /// used to terminate the thread that does the main work in this object
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private int entrycounter = 0;
        private MemoryMappedViewAccessor memoryAccessor;
        private MemoryMappedFile memoryMappedFile;
        /// <summary>
        /// the worker thread does the main work. it waits for an event to finish before it does its work
        /// </summary>
        private Task observerTask;
        private EventWaitHandle updateDoneWaitHandle;
        private EventWaitHandle updateRequestedWaitHandle;
        /// <inheritdoc/>
        public void Install()
        {
            // A second call does nothing, so the file, the task and the handlers are created only
            // once.
            if (memoryMappedFile != null) { return; }
            // Named memory and events are shared with other processes; a reader opens the same
            // names.
            memoryMappedFile = MemoryMappedFile.CreateOrOpen("ImageObserverSnapshot", MemorySize);
            memoryAccessor = memoryMappedFile.CreateViewAccessor();
            cancellationTokenSource = new CancellationTokenSource(); 
            // The token is also passed as state, because DoObserve reads it from there to wait on
            // its handle.
            observerTask = new Task(DoObserve, cancellationTokenSource.Token, cancellationTokenSource.Token, TaskCreationOptions.LongRunning | TaskCreationOptions.PreferFairness);
            Application.Current.Exit += ApplicationExit;
            updateRequestedWaitHandle = OpenOrCreateEventHandle("UpdateRequested");
            updateDoneWaitHandle = OpenOrCreateEventHandle("UpdateDone");
            observerTask.Start();
            ObjectObserver.Instance.TrackImages = true;
        }

        private void AddEndOfListMarker()
        {
            // The end marker is written at the current counter with no limit check; AddEntry stops
            // at MaxEntryCount - 1 to leave room for it.
            int currentPosition = entrycounter * EntrySize;
            string entryString = $"-|-|-";
            // The slot is first cleared with zeros so no chars from an earlier, longer entry
            // remain after the new text.
            memoryAccessor.WriteArray(currentPosition, EmptyEntry, 0, EntrySize);
            memoryAccessor.WriteArray(currentPosition, entryString.ToCharArray(), 0, Math.Min(entryString.Length, EntrySize));
            entrycounter++;
        }

        private void AddEntry(ImageDocument imageDocument, string key, object value)
        {
            if (imageDocument == null) { return; }
            // The last slot is kept for the end-of-list marker.
            if (entrycounter >= MaxEntryCount - 1) { return; }
            int currentPosition = entrycounter * EntrySize;
            // Format is hash|key|value; text longer than 192 chars is cut off.
            string entryString = $"{imageDocument.GetHashCode()}|{key}|{value}";
            memoryAccessor.WriteArray(currentPosition, EmptyEntry, 0, EntrySize);
            memoryAccessor.WriteArray(currentPosition, entryString.ToCharArray(), 0, Math.Min(entryString.Length, EntrySize));
            entrycounter++;
        }

        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            cancellationTokenSource.Cancel();
        }

        private void DoObserve(object state)
        {
            CancellationToken token = (CancellationToken)state;
            while (true)
            {
                // Index 0 is cancellation and ends the loop; anything else means a reader asked
                // for an update.
                int index = WaitHandle.WaitAny(new WaitHandle[] { token.WaitHandle, updateRequestedWaitHandle });
                //task might have been flagged for termination
                if (index == 0) { break; }
                Snapshot();
            }
        }

        private EventWaitHandle OpenOrCreateEventHandle(string suffix)
        {
            string eventName = "ImageObserverSnapshot" + "_" + suffix;
            if (!EventWaitHandle.TryOpenExisting(eventName, out EventWaitHandle waitHandle))
            {
                // Manual reset, so a Set stays signalled until it is explicitly reset.
                waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
            }
            return waitHandle;
        }

        private void Snapshot()
        {
            // Every snapshot rewrites the table from the first slot.
            entrycounter = 0;
            var stopWatch = new System.Diagnostics.Stopwatch();
            var entries = ObjectObserver.Instance.TakeSnapshot();
            foreach(var entry in entries)
            {
                ImageDocument imageDocument = entry.Reference?.Target as ImageDocument;
                if(imageDocument != null && imageDocument.IsLoading){
                    stopWatch.Restart();
                }
                if(imageDocument != null && !imageDocument.IsLoading)
                {
                    bool isLocked = false;
                    try
                    {
                        stopWatch.Restart();
                        // Waits at most 10 ms for the read lock; documents that stay busy are
                        // skipped in this snapshot.
                        if(imageDocument.TryLock(Access.Read, 10)) {
                            isLocked = true;
                            AddData(imageDocument);
                            stopWatch.Stop();
                            AddEntry(imageDocument, "snapshot_time", stopWatch.Elapsed.TotalMilliseconds);
                        }
                    }
                    finally
                    {
                        // Unlocks only when the lock was taken, so a failed TryLock never leads to
                        // an unlock.
                        if(isLocked) { imageDocument.Unlock(Access.Read); }
                    }
                }
            }
            // The marker tells a reader where the current list ends, because older entries may
            // still lie after it.
            AddEndOfListMarker();
            // UpdateDone stays set for about 10 ms so that waiting readers can notice it before it
            // is reset.
            updateDoneWaitHandle.Set();
            Thread.Sleep(10);
            updateDoneWaitHandle.Reset();
        }

        public void AddData(ImageDocument imageDocument)
        {
            // Any failure while reading document properties is swallowed, and entries written
            // before it stay in the table.
            try
            {
                AddEntry(imageDocument, "#subblocks", imageDocument.SubBlocks.Count);
                AddEntry(imageDocument, "name", imageDocument.Name);
                AddEntry(imageDocument, "width", imageDocument.Bounds.SizeX);
                AddEntry(imageDocument, "height", imageDocument.Bounds.SizeY);
                AddEntry(imageDocument, "name", imageDocument.Name);
                AddEntry(imageDocument, "bounds", imageDocument.Bounds.ToString());
                AddEntry(imageDocument, "data set size", imageDocument.DataSize);
                AddEntry(imageDocument, "memused", imageDocument.GetMemoryUsage());
                AddEntry(imageDocument, "disposed", imageDocument.IsDisposed);
            }
            catch { }
        }
        private static readonly char[] EmptyEntry = new char[EntrySize];
    }
}
