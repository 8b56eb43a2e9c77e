/*
 * Shares the channel state between processes through a named memory-mapped file that holds one
 * SharedDataStruct, plus a named auto-reset event that a writer sets after each write. OpenCore
 * creates or opens both under the normalized channel name and, if requested, starts a background
 * task that waits on the event and raises DataChanged; CloseCore stops that task and releases the
 * handles. WriteCore copies the properties into the struct, stamps it with a consistency value and
 * writes it whole at offset 0. ReadCore reads the struct back, retrying while the two stamp fields
 * disagree, and copies it into the properties.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zenlelio.Micro.Imaging.Sharing;

public sealed class MemoryMappedCommunicationChannel : CommunicationChannel
{
    /// <summary>
    /// The constructor puts this value into the local record, so it is written along with that
    /// record.
    /// </summary>
    private const int Magic = 0x12345678;
    private const int MaxRetries = 5;

    /// <summary>
    /// This lock is separate from the base class lock. Read and Write take the base lock first and
    /// then this one inside the core methods, while OpenCore and CloseCore take only this one.
    /// </summary>
    private readonly object accessLock = new object();

    /// <summary>
    /// The mapping is sized to exactly one marshalled SharedDataStruct, and every read and write
    /// uses offset 0.
    /// </summary>
    private readonly int size = Marshal.SizeOf(typeof(SharedDataStruct));
    /// <summary>
    /// A per-instance stamp that goes up by one on each write made while the channel is open. Other
    /// writers do not share it.
    /// </summary>
    private int consistencyCounter;

    /// <summary>
    /// The local copy of the shared record. It keeps the last values written or read, and ReadCore
    /// falls back on it when no view is open.
    /// </summary>
    private SharedDataStruct sharedData;
    private MemoryMappedFile mappedFile;
    private MemoryMappedViewAccessor viewAccessor;
    private EventWaitHandle eventWaitHandle;
    private CancellationTokenSource cancellationTokenSource;
    private Task watcher;

    public MemoryMappedCommunicationChannel()
    {
        sharedData.Magic = Magic;
    }

    public long ConsistencyErrorRetryCounter { get; private set; }
    public long ConsistencyErrorCounter { get; private set; }

    #region Creators

    /// <summary>
    /// Opens the event if another process has already created it under the same name; otherwise
    /// creates it initially signaled and auto-reset. An initially signaled event lets the first
    /// wait return at once.
    /// </summary>
    public EventWaitHandle CreateEventHandle()
    {
        string name = MakeEventHandleName(ChannelName);
            
        if (EventWaitHandle.TryOpenExisting(name, out var eventWaitHandle))
        {
            return eventWaitHandle;
        }

        return new EventWaitHandle(true, EventResetMode.AutoReset, name);
    }

    #endregion

    #region Overrides

    /// <summary>
    /// The channel counts as available when the named event exists. The probe handle is closed
    /// straight away so that it does not itself keep the event alive.
    /// </summary>
    protected override bool IsChannelAvailableCore(string channelName)
    {
        var name = MakeEventHandleName(channelName);

        if (EventWaitHandle.TryOpenExisting(name, out var eventWaitHandle))
        {
            eventWaitHandle.Close();
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The cancellation source and the event must exist before StartWatcher runs, because DoObserve
    /// captures both when it starts. When the watcher is disabled, StopWatcher cancels and drops
    /// the fresh token source.
    /// </summary>
    protected override void OpenCore()
    {
        lock (this.accessLock)
        {
            mappedFile = MemoryMappedFile.CreateOrOpen(ChannelName, size);
            viewAccessor = mappedFile.CreateViewAccessor();

            cancellationTokenSource = new CancellationTokenSource();
            eventWaitHandle = CreateEventHandle();

            if (IsWatcherEnabled)
            {
                StartWatcher();
            }
            else
            {
                StopWatcher();
            }
        }
    }

    /// <summary>
    /// The watcher is stopped before the lock is taken and before any handle is disposed, so its
    /// cancel signal arrives while the handles are still valid.
    /// </summary>
    protected override void CloseCore()
    {
        StopWatcher();

        lock (this.accessLock)
        {
            // Disable waits
            if (eventWaitHandle != null)
            {
                eventWaitHandle.Reset();
                eventWaitHandle.Dispose();
                eventWaitHandle = null;
            }

            if (viewAccessor != null)
            {
                viewAccessor.Dispose();
                viewAccessor = null;
            }

            if (mappedFile != null)
            {
                mappedFile.Dispose();
                mappedFile = null;
            }
        }
    }

    protected override void ReadCore()
    {
        lock (this.accessLock)
        {
            // If the channel is not open, nothing is read and the properties are filled from the
            // last local record.
            if (viewAccessor != null)
            {
                int errorCounter = 0;
                while (true)
                {
                    viewAccessor.Read(0, out sharedData);

                    // WriteCore gives both stamp fields the same value in one record, so unequal
                    // fields mean this read overlapped a write from another process. Each mismatch
                    // sleeps 5 ms while errorCounter climbs from 0 to 6, and the seventh
                    // mismatching read ends the loop. That makes at most seven reads and about 35
                    // ms of sleeping.
                    if (sharedData.ConsistencyCounterLow == sharedData.ConsistencyCounterHigh)
                    {
                        break;
                    }
                    Thread.Sleep(5);

                    this.ConsistencyErrorRetryCounter++;
                    if (errorCounter > MaxRetries)
                    {
                        this.ConsistencyErrorCounter++;
                        // Ok. Use the last data that we got and update the counter copy.
                        // That way judgement for changes of data based on the counters takes place only once.
                        break;
                    }

                    errorCounter++;
                }
            }

            // Assigning through the setters replaces the property instances with the converted
            // values; it does not fill the instances that callers already hold.
            Bounds = sharedData.Bounds.ToSubsetBounds();
            PreviewBounds = sharedData.PreviewBounds.ToSubsetBounds();
            DirtyBounds = sharedData.DirtyBounds.ToSubsetBounds();

            BoundsUpdateCounter = sharedData.BoundsUpdateCounter;
            PreviewBoundsUpdateCounter = sharedData.PreviewBoundsUpdateCounter;
            DirtyBoundsUpdateCounter = sharedData.DirtyBoundsUpdateCounter;
            StructureChangedCounter = sharedData.StructureChangedCounter;
            IncrementalStructureChangedCounter = sharedData.IncrementalStructureChangedCounter;
            MetadataChangedCounter = sharedData.MetadataChangedCounter;
            PreviewStructureChangedCounter = sharedData.PreviewStructureChangedCounter;

            ActiveBounds = sharedData.ActiveBounds.ToSubsetBounds();
            ActiveBoundsUpdateCounter = sharedData.ActiveBoundsUpdateCounter;
            ActiveSubBlockMetadataChangedCounter = sharedData.ActiveSubBlockMetadataChangedCounter;
        }
    }

    protected override void WriteCore()
    {
        lock (this.accessLock)
        {
            // The struct is filled even when the channel is not open, so the values are held
            // locally until a later write made while it is open.
            sharedData.Bounds.Initialize(Bounds);
            sharedData.PreviewBounds.Initialize(PreviewBounds);
            sharedData.DirtyBounds.Initialize(DirtyBounds);

            sharedData.BoundsUpdateCounter = BoundsUpdateCounter;
            sharedData.PreviewBoundsUpdateCounter = PreviewBoundsUpdateCounter;
            sharedData.DirtyBoundsUpdateCounter = DirtyBoundsUpdateCounter;
            sharedData.StructureChangedCounter = StructureChangedCounter;
            sharedData.IncrementalStructureChangedCounter = IncrementalStructureChangedCounter;
            sharedData.MetadataChangedCounter = MetadataChangedCounter;
            sharedData.PreviewStructureChangedCounter = PreviewStructureChangedCounter;

            sharedData.ActiveBounds.Initialize(this.ActiveBounds);
            sharedData.ActiveBoundsUpdateCounter = this.ActiveBoundsUpdateCounter;
            sharedData.ActiveSubBlockMetadataChangedCounter = this.ActiveSubBlockMetadataChangedCounter;

            if (viewAccessor != null)
            {
                // Only writes that reach the view use up a stamp. At 2147483637 the increment
                // gives 2147483638, which is above Int32.MaxValue - 10, so the stamp restarts at
                // 0.
                consistencyCounter++;
                // Reset to 0 before this becomes negative.
                if (consistencyCounter > Int32.MaxValue - 10)
                {
                    consistencyCounter = 0;
                    
                }
                sharedData.ConsistencyCounterLow = sharedData.ConsistencyCounterHigh = consistencyCounter;

                // The whole struct is written before the event is set, so a handler woken by the
                // event reads a finished record.
                viewAccessor.Write(0, ref sharedData);
                eventWaitHandle.Set();
            }
        }
    }

    /// <summary>
    /// CloseCore runs only on explicit disposal; when called from the finalizer, this method
    /// releases nothing.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
        if (disposing)
        {
            CloseCore();
        }
        base.Dispose(disposing);
    }

    #endregion

    #region Private helpers

    /// <summary>
    /// Adds six characters to the channel name, so with MaxChannelPath at 254 the event name stays
    /// within 260.
    /// </summary>
    private static string MakeEventHandleName(string channelName) => channelName + "_Event";

    #endregion

    #region Watcher

    /// <summary>
    /// A finished task is discarded and replaced. While a watcher is still running, no second one
    /// is started.
    /// </summary>
    private void StartWatcher()
    {
        if (watcher != null && watcher.IsCompleted)
        {
            watcher = null;
        }

        if (watcher == null || (watcher != null && watcher.IsCompleted))
        {
            watcher = new Task(DoObserve);
            watcher.Start();
        }
    }

    /// <summary>
    /// Cancelling sets the token's wait handle, which DoObserve waits on as its second handle. A
    /// task that is still running gets at most 10 ms and is then forgotten whether or not it has
    /// ended. The token source is dropped so that the next OpenCore creates a new one.
    /// </summary>
    private void StopWatcher()
    {
        if (cancellationTokenSource != null)
        {
            cancellationTokenSource.Cancel();
        }

        if ((watcher != null) && !watcher.IsCompleted && !watcher.IsFaulted)
        {
            _ = watcher.Wait(10);
            watcher = null;
        }

        cancellationTokenSource = null;
    }

    /// <summary>
    /// Both handles are captured once, when the task starts. WaitAny returns 0 for the channel
    /// event and 1 for cancellation.
    /// </summary>
    private void DoObserve()
    {
        var waitHandles = new WaitHandle[2];
        waitHandles[0] = eventWaitHandle;
        waitHandles[1] = cancellationTokenSource?.Token.WaitHandle;

        bool waitForever = true;
        while (true)
        {
            // This check runs before every wait. CloseCore nulls the field and disposes the
            // handles, which ends the loop even if the cancel signal was missed.
            if (eventWaitHandle == null
                || waitHandles[0].SafeWaitHandle.IsClosed
                || waitHandles[1].SafeWaitHandle.IsClosed)
            {
                break;
            }

            // A signal ends the wait at once; the timeout bounds how often closed handles are
            // noticed and writes whose signal another watcher took are picked up. It is 100 ms
            // until the first quiet period, then 1000 ms.
            int result = WaitHandle.WaitAny(
                waitHandles,
                waitForever ? 100 : 1000);
            if (result == 1) // cancel operation
            {
                break;
            }
            else if (result == WaitHandle.WaitTimeout)
            {
                if (waitForever)
                {
                    // Reduce load, if we can assume that things will stay the same. Faster when
                    // starting up.
                    waitForever = false;
                }

                // One Set of the auto-reset event wakes only one watcher of all processes, so a
                // quiet period raises DataChanged too; readers compare the counters.
                RaiseDataChanged();
            }
            else
            {
                // Index 0 means a write from some process set the event, and the auto-reset woke
                // this watcher and cleared the signal. Handlers run on the task's thread-pool
                // thread.
                RaiseDataChanged();
            }
        }
    }

    #endregion
}
