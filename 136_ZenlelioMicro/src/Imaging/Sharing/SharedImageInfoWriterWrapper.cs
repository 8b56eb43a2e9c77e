#pragma warning disable SA1512 // Single-line comments should not be followed by blank line
using System;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;

#pragma warning disable SA1512 // SA1512SingleLineCommentsMustNotBeFollowedByBlankLine

namespace Zenlelio.Micro.Imaging.Sharing
{
  /// <summary>
  /// Provides means to set shared image information. Data is available within the share only when <see cref="Open(string)"/> is called and it is not using the Dispose pattern.
  /// </summary>
  public class SharedImageInfoWriterWrapper
  {
    /// <summary>
    /// The wait/yield time in milliseconds before raising the <see cref="SharedImageInfoReader.DataChanged" /> event again after data has been pushed or raised (50 Hz).
    /// </summary>
    private const int WaitTimeInMs = 20;

    /// <summary>
    /// The shared image information writer.
    /// </summary>
    private SharedImageInfoWriter sharedImageInfoWriter;

    /// <summary>
    /// The object to synchronize access to critical code.
    /// </summary>
    private readonly object syncObject = new object();

    /// <summary>
    /// The dirty bounds for this notification.
    /// </summary>
    private readonly SubsetBounds dirtyBounds = new SubsetBounds();

    /// <summary>
    /// The dirty bounds for the next notification.
    /// </summary>
    private readonly SubsetBounds dirtyBoundsBuffer = new SubsetBounds();

    /// <summary>
    /// Is the dirty bounds frame finished but not yet transmitted indication flag.
    /// </summary>
    private bool isDirtyBoundsFrameFinishedButNotTransmitted;

    /// <summary>
    /// The task that is used to push change notification.
    /// </summary>
    private PushNotificationTask raiseDataChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedImageInfoWriterWrapper"/> class.
    /// </summary>
    public SharedImageInfoWriterWrapper()
    {
      this.Log = new Logger(this.GetType());
    }

    /// <summary>
    /// Gets the logger to use for logging. The logger may be <c>null</c>.
    /// </summary>
    /// <value>The logger to use.</value>
    protected ILogger Log { get; }

    /// <summary>
    /// Gets the shared image information writer that has been opened with this instance.
    /// </summary>
    protected SharedImageInfoWriter SharedImageInfoWriter
    {
      get { return this.sharedImageInfoWriter; }
    }

    /// <summary>
    /// Opens the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    public void Open(string name)
    {
      // Setters only request a push; the task limits notifications to one every 20 ms (50 Hz),
      // however many changes arrive.
      this.raiseDataChanged = new PushNotificationTask(this.SetDirtyBoundsAndRaiseDataChanged) { UpdateInterval = TimeSpan.FromMilliseconds(WaitTimeInMs) };
      this.sharedImageInfoWriter = new SharedImageInfoWriter(new MemoryMappedCommunicationChannel());
      this.sharedImageInfoWriter.Open(name);
    }

    /// <summary>
    /// Closes this instance.
    /// </summary>
    public void Close()
    {
      this.sharedImageInfoWriter?.Close();
    }

    /// <summary>
    /// Sets the spatial bounds.
    /// </summary>
    /// <param name="bounds">The spatial bounds.</param>
    public void SetBounds(SubsetBounds bounds)
    {
      lock (this.syncObject)
      {
        if (this.sharedImageInfoWriter != null)
        {
          this.sharedImageInfoWriter.SetBounds(bounds);
          this.RaiseDataChangedInThrottledFrequency();
        }
      }
    }

    /// <summary>
    /// Sets the preview spatial bounds.
    /// </summary>
    /// <param name="bounds">The spatial preview bounds.</param>
    public void SetPreviewBounds(SubsetBounds bounds)
    {
      lock (this.syncObject)
      {
        if (this.sharedImageInfoWriter != null)
        {
          this.sharedImageInfoWriter.SetPreviewBounds(bounds);
          this.RaiseDataChangedInThrottledFrequency();
        }
      }
    }

    /// <summary>
    /// Adds the specified dirty bounds to the intermediately stored bounds.
    /// </summary>
    /// <param name="bounds">The spatial bounds.</param>
    public void AddDirtyBounds(SubsetBounds bounds)
    {
      lock (this.syncObject)
      {
        // Once the current frame is marked finished, new regions go into the buffer, so that
        // regions from the next frame are not merged with the finished frame before it has been
        // sent.
        if (this.isDirtyBoundsFrameFinishedButNotTransmitted)
        {
          this.dirtyBoundsBuffer.Union(bounds);
        }
        else
        {
          this.dirtyBounds.Union(bounds);
        }

        // This runs even before Open. If Open has not been called, raiseDataChanged is null and
        // this call throws.
        this.RaiseDataChangedInThrottledFrequency();
      }
    }

    /// <summary>
    /// Indicates a structure change of the image.
    /// </summary>
    public void SetStructureChanged()
    {
      lock (this.syncObject)
      {
        if (this.sharedImageInfoWriter != null)
        {
          this.sharedImageInfoWriter.SetStructureChanged();
          this.RaiseDataChangedInThrottledFrequency();
        }
      }
    }

    /// <summary>
    /// Indicates a incremental structure change of the image.
    /// </summary>
    public void SetIncrementalStructureChanged()
    {
      lock (this.syncObject)
      {
        if (this.sharedImageInfoWriter != null)
        {
          this.sharedImageInfoWriter.SetIncrementalStructureChanged();
          this.RaiseDataChangedInThrottledFrequency();
        }
      }
    }

    /// <summary>
    /// Indicates a metadata change of the image.
    /// </summary>
    public void SetMetadataChanged()
    {
      lock (this.syncObject)
      {
        if (this.sharedImageInfoWriter != null)
        {
          this.sharedImageInfoWriter.SetMetadataChanged();
          this.RaiseDataChangedInThrottledFrequency();
        }
      }
    }

    /// <summary>
    /// Indicates a preview structure change of the image.
    /// </summary>
    public void SetPreviewStructureChanged()
    {
      lock (this.syncObject)
      {
        if (this.sharedImageInfoWriter != null)
        {
          this.sharedImageInfoWriter.SetPreviewStructureChanged();
          this.RaiseDataChangedInThrottledFrequency();
        }
      }
    }

    /// <summary>
    /// Indicates the active sub-block has metadata change of the image.
    /// </summary>
    public void SetActiveSubBlockMetadataChanged()
    {
      lock (this.syncObject)
      {
        if (this.sharedImageInfoWriter != null)
        {
          this.sharedImageInfoWriter.SetActiveSubBlockMetadataChanged();
          this.RaiseDataChangedInThrottledFrequency();
        }
      }
    }

    /// <summary>
    /// Signals that a new frame of dirty bounds has been saved.
    /// </summary>
    public void SignalNewFrameForDirtyBounds()
    {
      lock (this.syncObject)
      {
        // This only sets a flag; the switch to the next frame happens in
        // SetDirtyBoundsAndRaiseDataChanged, after the finished frame has been sent.
        this.isDirtyBoundsFrameFinishedButNotTransmitted = true;
      }
    }

    /// <summary>
    /// Forces the data changed notification to be raised immediately.
    /// </summary>
    public void ForceDataChangedNow()
    {
      // This does not go through the throttle task, but it takes the same lock, so it cannot
      // overlap a throttled push.
      this.SetDirtyBoundsAndRaiseDataChanged();
    }

    /// <summary>
    /// Requests <see cref="SetDirtyBoundsAndRaiseDataChanged"/> to be called within fixed rates.
    /// </summary>
    protected void RaiseDataChangedInThrottledFrequency()
    {
      this.raiseDataChanged.Push();
    }

    /// <summary>
    /// Transmits the collected dirty bounds and raises the data changed notification.
    /// </summary>
    protected virtual void SetDirtyBoundsAndRaiseDataChanged()
    {
      lock (this.syncObject)
      {
        // A total size of 1 or less counts as nothing, which matches the reader, where such
        // regions are ignored.
        if (this.dirtyBounds.GetTotalSize() > 1 || this.dirtyBoundsBuffer.GetTotalSize() > 1)
        {
          // The finished frame is written first and cleared; only then is the buffered next frame
          // moved into the current set.
          this.sharedImageInfoWriter?.SetDirtyBounds(this.dirtyBounds);
          this.dirtyBounds.Clear();

          if (this.isDirtyBoundsFrameFinishedButNotTransmitted)
          {
            // Step to next dirty bounds frame
            this.dirtyBounds.Merge(this.dirtyBoundsBuffer);
            this.dirtyBoundsBuffer.Clear();
            this.isDirtyBoundsFrameFinishedButNotTransmitted = false;

            // Make sure reentrance happens again, so the new dirty bounds are also transmitted.
            this.raiseDataChanged.Push();
          }
        }

        // This is called even when nothing is dirty, so that counter-only changes such as
        // structure or metadata still reach readers.
        this.sharedImageInfoWriter?.RaiseDataChanged();
      }
    }
  }
}
