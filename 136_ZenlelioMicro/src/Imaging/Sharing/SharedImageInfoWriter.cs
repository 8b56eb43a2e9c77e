#pragma warning disable SA1512 // Single-line comments should not be followed by blank line
using System;
using System.Threading;

#pragma warning disable SA1512 // SA1512SingleLineCommentsMustNotBeFollowedByBlankLine

namespace Zenlelio.Micro.Imaging.Sharing
{
  /// <summary>
  /// Provides a means to write shared image information.
  /// </summary>
  /// <remarks>
  /// To establish another communication layer, one can use the abstract base class <see cref="CommunicationChannel"/>.
  /// <para>
  /// <b>This class is threadsafe.</b></para>
  /// </remarks>
  public sealed class SharedImageInfoWriter : IDisposable
  {
    /// <summary>
    /// The communication channel.
    /// </summary>
    private CommunicationChannel communicationChannel;

    /// <summary>
    /// The object used to synchronize threads calling <see cref="RaiseDataChanged"/>.
    /// </summary>
    private readonly object syncObject = new object();

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedImageInfoWriter"/> class.
    /// </summary>
    /// <param name="communicationChannel">The underlying communication channel.</param>
    public SharedImageInfoWriter(CommunicationChannel communicationChannel)
    {
      this.communicationChannel = communicationChannel;
    }

    /// <summary>
    /// Opens this instance.
    /// </summary>
    /// <param name="name">The name.</param>
    public void Open(string name)
    {
      // Opened as the writing side (false), as opposed to the reader's Open(name, true).
      this.communicationChannel.Open(name, false);
    }

    /// <summary>
    /// Closes this instance.
    /// </summary>
    public void Close()
    {
      if (this.communicationChannel != null)
      {
        this.communicationChannel.Close();
      }
    }

    /// <summary>
    /// Performs the cleanup/disposal action.
    /// </summary>
    public void Dispose()
    {
      if (this.communicationChannel != null)
      {
        this.communicationChannel.Dispose();
        this.communicationChannel = null;
      }
    }

    /// <summary>
    /// Creates and returns the access mutex.
    /// </summary>
    /// <returns>The access mutex.</returns>
    public Mutex CreateAccessMutex()
    {
      // The mutex name must match the one the reader builds from the same channel name, so both
      // sides end up sharing one mutex.
      string name = string.Format("Global\\{0}_Mutex", this.communicationChannel.ChannelName);
      Mutex result;

      if (!Mutex.TryOpenExisting(name, out result))
      {
        result = new Mutex(false, name);
      }

      return result;
    }

    /// <summary>
    /// Sets the active spatial bounds.
    /// </summary>
    /// <param name="bounds">The spatial bounds.</param>
    public void SetActiveBounds(SubsetBounds bounds)
    {
      // The bounds are cloned so that later changes the caller makes are not published without a
      // matching counter increment. The value is set before the counter is bumped, so a reader
      // that sees the new count also finds the new value.
      this.communicationChannel.ActiveBounds = bounds.Clone();
      this.communicationChannel.ActiveBoundsUpdateCounter++;
    }

    /// <summary>
    /// Sets the spatial bounds.
    /// </summary>
    /// <param name="bounds">The spatial bounds.</param>
    public void SetBounds(SubsetBounds bounds)
    {
      this.communicationChannel.Bounds = bounds.Clone();
      this.communicationChannel.BoundsUpdateCounter++;
    }

    /// <summary>
    /// Sets the preview spatial bounds.
    /// </summary>
    /// <param name="bounds">The spatial preview bounds.</param>
    public void SetPreviewBounds(SubsetBounds bounds)
    {
      this.communicationChannel.PreviewBounds = bounds.Clone();
      this.communicationChannel.PreviewBoundsUpdateCounter++;
    }

    /// <summary>
    /// Sets the dirty spatial bounds.
    /// </summary>
    /// <param name="bounds">The spatial bounds.</param>
    public void SetDirtyBounds(SubsetBounds bounds)
    {
      this.communicationChannel.DirtyBounds = bounds.Clone();
      this.communicationChannel.DirtyBoundsUpdateCounter++;
    }

    /// <summary>
    /// Indicates a structure change of the image.
    /// </summary>
    public void SetStructureChanged()
    {
      // Only the counter is raised here; readers find the change by comparing it with their
      // last-seen value, and nothing is sent until Write is called.
      this.communicationChannel.StructureChangedCounter++;
    }

    /// <summary>
    /// Indicates a incremental structure change of the image.
    /// </summary>
    public void SetIncrementalStructureChanged()
    {
      this.communicationChannel.IncrementalStructureChangedCounter++;
    }

    /// <summary>
    /// Indicates a metadata change of the image.
    /// </summary>
    public void SetMetadataChanged()
    {
      this.communicationChannel.MetadataChangedCounter++;
    }

    /// <summary>
    /// Sets the preview structure changed.
    /// </summary>
    public void SetPreviewStructureChanged()
    {
      this.communicationChannel.PreviewStructureChangedCounter++;
    }

    /// <summary>
    /// Indicates the active sub-block has metadata change of the image.
    /// </summary>
    public void SetActiveSubBlockMetadataChanged()
    {
      this.communicationChannel.ActiveSubBlockMetadataChangedCounter++;
    }

    /// <summary>
    /// Raises the <see cref="SharedImageInfoReader.DataChanged" /> event and sleeps.
    /// </summary>
    /// <param name="milliseconds">The sleep time in milliseconds. If -1, no sleep is performed. 0 will cause the thread to yield.</param>
    public void RaiseDataChangedAndSleep(int milliseconds)
    {
      // The sleep happens while the lock is held, so other threads cannot write during it; this
      // limits how often writes can happen.
      lock (this.syncObject)
      {
        this.communicationChannel.Write();
        if (milliseconds >= 0)
        {
          Thread.Sleep(milliseconds);
        }
      }
    }

    /// <summary>
    /// Raises the <see cref="SharedImageInfoReader.DataChanged" /> event.
    /// </summary>
    public void RaiseDataChanged()
    {
      lock (this.syncObject)
      {
        this.communicationChannel.Write();
      }
    }
  }
}
