#pragma warning disable SA1512 // Single-line comments should not be followed by blank line
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;

#pragma warning disable SA1512 // SA1512SingleLineCommentsMustNotBeFollowedByBlankLine

namespace Zenlelio.Micro.Imaging.Sharing
{
  /// <summary>
  /// Provides a means to read shared image information.
  /// </summary>
  /// <remarks>
  /// To establish another communication layer, one can use the abstract base class <see cref="CommunicationChannel"/>.
  /// <para>
  /// <b>This class is threadsafe.</b></para>
  /// </remarks>
  public sealed class SharedImageInfoReader : IDisposable
  {
    /// <summary>
    /// A diagnostics item measuring the number of bounds updates.
    /// </summary>
    private static readonly LiveInfoItem NumberOfBoundsUpdates;

    /// <summary>
    /// A diagnostics item measuring the number of dirty bounds updates.
    /// </summary>
    private static readonly LiveInfoItem NumberOfDirtyBoundsUpdates;

    /// <summary>
    /// A diagnostics item measuring the number of incremental structure changes.
    /// </summary>
    private static readonly LiveInfoItem NumberOfIncrementalStructureChanges;

    /// <summary>
    /// A diagnostics item measuring the number of metadata changes.
    /// </summary>
    private static readonly LiveInfoItem NumberOfMetadataChanges;

    /// <summary>
    /// A diagnostics item measuring the number of preview structure changes.
    /// </summary>
    private static readonly LiveInfoItem NumberOfPreviewStructureChanges;

    /// <summary>
    /// A diagnostics item measuring the number of full structure changes.
    /// </summary>
    private static readonly LiveInfoItem NumberOfStructureChanges;

    /// <summary>
    /// A diagnostics item measuring the number of sub-block metadata changes.
    /// </summary>
    private static readonly LiveInfoItem NumberOfSubBlockMetadataChanges;

    /// <summary>
    /// The current active bounds.
    /// </summary>
    private SubsetBounds activeBounds;

    /// <summary>
    /// The current spatial bounds.
    /// </summary>
    private SubsetBounds bounds;

    /// <summary>
    /// The underlying communication channel.
    /// </summary>
    private CommunicationChannel communicationChannel;

    /// <summary>
    /// The current dirty spatial bounds.
    /// </summary>
    private SubsetBounds dirtyBounds;

    /// <summary>
    /// Is all communication completely stopped indication flag.
    /// </summary>
    private bool isSuspended;

    /// <summary>
    /// The last updated number of bounds updates.
    /// </summary>
    private int lastBoundsUpdateCounter;

    /// <summary>
    /// The last updated number of dirty bounds updates.
    /// </summary>
    private int lastDirtyBoundsUpdateCounter;

    /// <summary>
    /// The last updated number of incremental structure changes.
    /// </summary>
    private int lastIncrementalStructureChangedCounter;

    /// <summary>
    /// The last updated number of metadata changes.
    /// </summary>
    private int lastMetadataChangedCounter;

    /// <summary>
    /// The last updated number of preview bounds updates.
    /// </summary>
    private int lastPreviewBoundsUpdateCounter;

    /// <summary>
    /// The last updated number of preview structure changes.
    /// </summary>
    private int lastPreviewStructureChangedCounter;

    /// <summary>
    /// The last updated number of structure changes.
    /// </summary>
    private int lastStructureChangedCounter;

    /// <summary>
    /// The last updated number of active sub-block metadata changes.
    /// </summary>
    private int lastActiveBlockMetadataChangedCounter;

    /// <summary>
    /// The current preview bounds if there's a preview.
    /// </summary>
    private SubsetBounds previewBounds;

    /// <summary>
    /// The preview bounds at the time the last event has been raised.
    /// </summary>
    private SubsetBounds lastDirtyBoundsFrame = new SubsetBounds();

    /// <summary>
    /// The dirty bounds of the last raised event.
    /// </summary>
    private SubsetBounds lastRaisedDirtyBounds = new SubsetBounds();

    /// <summary>
    /// Gets or sets a value indicating whether support parallel acquisition in <see cref="ImageDimension.H" /> image dimension.
    /// </summary>
    /// <value>Value indicating whether support parallel acquisition.</value>
    public bool SupportParallelAcquisitionInH { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedImageInfoReader"/> class.
    /// </summary>
    /// <param name="communicationChannel">The underlying communication channel.</param>
    public SharedImageInfoReader(CommunicationChannel communicationChannel)
    {
      this.communicationChannel = communicationChannel;
    }

    /// <summary>
    /// Occurs when the image data (or requested explicitly) has been changed.
    /// </summary>
    public event EventHandler<ImageDataChangedEventArgs> DataChanged;

    /// <summary>
    /// Gets the current spatial bounds.
    /// </summary>
    public SubsetBounds Bounds
    {
      // Created lazily so callers never see null before the first read; InternalRead later
      // replaces this with whatever the channel holds.
      get { return bounds ?? (bounds = new SubsetBounds()); }
    }

    /// <summary>
    /// Gets the current active bounds.
    /// </summary>
    public SubsetBounds ActiveBounds
    {
      get { return activeBounds ?? (activeBounds = new SubsetBounds()); }
    }

    /// <summary>
    /// Gets the number of spatial bounds updates.
    /// </summary>
    public int BoundsUpdateCounter { get; private set; }

    /// <summary>
    /// Gets the number of active bounds updates.
    /// </summary>
    public int ActiveBoundsUpdateCounter { get; private set; }

    /// <summary>
    /// Gets the current dirty spatial bounds.
    /// </summary>
    public SubsetBounds DirtyBounds
    {
      get { return dirtyBounds ?? (dirtyBounds = new SubsetBounds()); }
    }

    /// <summary>
    /// Gets the number of dirty spatial bounds updates.
    /// </summary>
    public int DirtyBoundsUpdateCounter { get; private set; }

    /// <summary>
    /// Gets the number of incremental structure changes.
    /// </summary>
    public int IncrementalStructureChangedCounter { get; private set; }

    /// <summary>
    /// Gets the number of metadata changes.
    /// </summary>
    public int MetadataChangedCounter { get; private set; }

    /// <summary>
    /// Gets the current preview bounds if there's a preview.
    /// </summary>
    public SubsetBounds PreviewBounds
    {
      get { return previewBounds ?? (previewBounds = new SubsetBounds()); }
    }

    /// <summary>
    /// Gets the number of preview bounds updates.
    /// </summary>
    public int PreviewBoundsUpdateCounter { get; private set; }

    /// <summary>
    /// Gets the number of preview structure changes.
    /// </summary>
    public int PreviewStructureChangedCounter { get; private set; }

    /// <summary>
    /// Gets the number of structure changes.
    /// </summary>
    public int StructureChangedCounter { get; private set; }

    /// <summary>
    /// Gets the number of sub-block metadata changes.
    /// </summary>
    public int SubBlockMetadataChangedCounter { get; private set; }

    /// <summary>
    /// Gets the number of active sub-block metadata changes.
    /// </summary>
    public int ActiveSubBlockMetadataChangedCounter { get; private set; }

    /// <summary>
    /// Closes this instance.
    /// </summary>
    public void Close()
    {
      if (communicationChannel != null)
      {
        communicationChannel.DataChanged -= CommunicationChannelDataChanged;
        communicationChannel.Close();
      }
    }

    /// <summary>
    /// Creates and returns the access mutex.
    /// </summary>
    /// <returns>The access mutex.</returns>
    public Mutex CreateAccessMutex()
    {
      // The "Global\" prefix puts the mutex in the machine-wide namespace, so reader and writer
      // processes in different sessions share one mutex per channel name.
      string name = string.Format("Global\\{0}_Mutex", communicationChannel.ChannelName);
      Mutex result;

      // Opens the mutex if the other side already created it, otherwise creates it unowned; either
      // way the caller must dispose it.
      if (!Mutex.TryOpenExisting(name, out result))
      {
        result = new Mutex(false, name);
      }

      return result;
    }

    /// <summary>
    /// Performs the cleanup/disposal action.
    /// </summary>
    public void Dispose()
    {
      // After this call the channel field is null, so any later call other than Close or
      // Resynchronize throws a NullReferenceException; InternalRead checks for null and does
      // nothing.
      communicationChannel.Dispose();
      communicationChannel.DataChanged -= CommunicationChannelDataChanged;
      communicationChannel = null;
    }

    /// <summary>
    /// Determines whether another communication channel is available with the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>
    ///   <c>true</c> if another communication channel is available with the specified name; otherwise, <c>false</c>.
    /// </returns>
    public bool IsCommunicationChannelAvailable(string name)
    {
      return communicationChannel.IsChannelAvailable(name);
    }

    /// <summary>
    /// Opens this instance.
    /// </summary>
    /// <param name="name">The name.</param>
    public void Open(string name)
    {
      // Opened as the reading side (true). The handler is removed before it is added so that
      // calling Open twice never subscribes twice and never raises every event twice.
      communicationChannel.Open(name, true);
      communicationChannel.DataChanged -= CommunicationChannelDataChanged;
      communicationChannel.DataChanged += CommunicationChannelDataChanged;
    }

    /// <summary>
    /// Resumes all communication.
    /// </summary>
    public void Resume()
    {
      // Only clears the flag; changes that arrived while suspended are reported by the next
      // channel notification, because the last-seen counters were not advanced for them.
      isSuspended = false;
    }

    /// <summary>
    /// Resynchronize with the current data from the communication channel.
    /// </summary>
    public void Resynchronize()
    {
      // Refreshes the bounds and counters only; it raises no event and leaves the last-seen
      // counters alone, so the next notification still reports the differences.
      InternalRead();
    }

    /// <summary>
    /// Suspends all communication.
    /// </summary>
    public void Suspend()
    {
      isSuspended = true;
    }

    /// <summary>
    /// Creates and returns the corner of last raised dirty bounds.
    /// </summary>
    /// <param name="subsetBounds">The frame from the last <see cref="DataChanged"/> event with <see cref="ImageDataChangeHints.DirtyBounds"/> notification.</param>
    /// <returns>A <see cref="SubsetBounds"/> object describing the corner of last raised dirty bounds.</returns>
    private static SubsetBounds CreateCornerOfLastRaisedDirtyBounds(SubsetBounds subsetBounds)
    {
      // Collapses every contained dimension to its last index. For example, start 10 and size 5
      // become start 14 and size 1.
      var result = subsetBounds.Clone();

      foreach (ImageDimension dimension in result.GetContainedDimensions(true))
      {
        result.SetStart(dimension, result.GetStart(dimension) + result.GetSize(dimension) - 1);
        result.SetSize(dimension, 1);
      }

      return result;
    }

    /// <summary>
    /// Is a vertical wrap around between the images between the frame synchronization events occurred?
    /// </summary>
    /// <param name="newDirtyBounds">The current dirty bounds.</param>
    /// <param name="oldDirtyBounds">The dirty bounds since the last event has been raised.</param>
    /// <param name="supportParallelAcquisitionInH">Flag indicating whether to support moving start position along <see cref="ImageDimension.H" /> dimension.</param>
    /// <returns><c>true</c> if a vertical wrap around has occurred otherwise <c>false</c>.</returns>
    private static bool WrapAroundHasOccurred(SubsetBounds newDirtyBounds, SubsetBounds oldDirtyBounds, bool supportParallelAcquisitionInH)
    {
      // Dimensions other than C (and H when parallel acquisition in H is supported) must match
      // exactly; any change in them means the acquisition has moved on to a new plane or frame.
      foreach (ImageDimension dimension in newDirtyBounds.GetContainedDimensions(false, true))
      {
        if (dimension != ImageDimension.C && !(dimension == ImageDimension.H && supportParallelAcquisitionInH))
        {
          if (newDirtyBounds.GetStart(dimension) != oldDirtyBounds.GetStart(dimension) || newDirtyBounds.GetSize(dimension) != oldDirtyBounds.GetSize(dimension))
          {
            return true;
          }
        }
      }

      // Within one plane the dirty region only grows forward, so a start in X or Y that moves
      // backwards marks the beginning of a new frame.
      if (oldDirtyBounds.StartX > newDirtyBounds.StartX || oldDirtyBounds.StartY > newDirtyBounds.StartY)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Handles the DataChanged event of the communication channel.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void CommunicationChannelDataChanged(object sender, EventArgs e)
    {
      bool isFullFrame;

      // Reads until no differences remain, so notifications that pile up while a handler runs are
      // combined into the following pass instead of being lost; while suspended, nothing is raised
      // and the loop ends after one read.
      this.InternalRead();
      if (this.isSuspended)
      {
        return;
      }

      ImageDataChangeHints hints = this.FindOutWhatChanged(out isFullFrame);

      while (!this.isSuspended && hints != ImageDataChangeHints.None)
      {
        this.RaiseDataChangedEvent(hints, isFullFrame);
        this.InternalRead();
        hints = this.isSuspended ? ImageDataChangeHints.None : this.FindOutWhatChanged(out isFullFrame);
      }
    }

    /// <summary>
    /// Finds out what actually has been changed.
    /// </summary>
    /// <param name="isFullFrame">An indiciation of whether the new lines have been received a full frame
    /// (indicated by the different PreviewBounds). If there's no preview image, it is set to false.</param>
    /// <returns>The determined change hints.</returns>
    private ImageDataChangeHints FindOutWhatChanged(out bool isFullFrame)
    {
      var result = ImageDataChangeHints.None;

      // Each check compares the counter with its last-seen copy and then updates that copy.
      // Because only inequality is tested, integer wrap-around of the counters still counts as a
      // change.
      if (this.lastStructureChangedCounter != this.StructureChangedCounter)
      {
        this.lastStructureChangedCounter = this.StructureChangedCounter;
        // A structure change sets every hint. RaiseDataChangedEvent then clears the dirty bounds,
        // because they no longer refer to a valid layout.
        result = ImageDataChangeHints.All;

        if (NumberOfStructureChanges != null)
        {
          NumberOfStructureChanges.Increment();
        }
      }

      if (this.lastPreviewStructureChangedCounter != this.PreviewStructureChangedCounter)
      {
        this.lastPreviewStructureChangedCounter = this.PreviewStructureChangedCounter;
        result |= ImageDataChangeHints.PreviewFileContent;

        if (NumberOfPreviewStructureChanges != null)
        {
          NumberOfPreviewStructureChanges.Increment();
        }
      }

      if (this.lastMetadataChangedCounter != this.MetadataChangedCounter)
      {
        this.lastMetadataChangedCounter = this.MetadataChangedCounter;
        result |= ImageDataChangeHints.Metadata;

        if (NumberOfMetadataChanges != null)
        {
          NumberOfMetadataChanges.Increment();
        }
      }

      if (this.lastBoundsUpdateCounter != this.BoundsUpdateCounter)
      {
        this.lastBoundsUpdateCounter = this.BoundsUpdateCounter;
        result |= ImageDataChangeHints.Bounds;

        if (NumberOfBoundsUpdates != null)
        {
          NumberOfBoundsUpdates.Increment();
        }
      }

      if (this.lastIncrementalStructureChangedCounter != this.IncrementalStructureChangedCounter)
      {
        this.lastIncrementalStructureChangedCounter = this.IncrementalStructureChangedCounter;
        // An incremental structure change is reported to listeners as a bounds change; there is no
        // hint of its own for it.
        result |= ImageDataChangeHints.Bounds;

        if (NumberOfIncrementalStructureChanges != null)
        {
          NumberOfIncrementalStructureChanges.Increment();
        }
      }

      isFullFrame = false;
      if (this.lastDirtyBoundsUpdateCounter != this.DirtyBoundsUpdateCounter)
      {
        this.lastDirtyBoundsUpdateCounter = this.DirtyBoundsUpdateCounter;

        // A total size of 1 or less is treated as no pixel change. The counter is still marked as
        // seen, so such an update is dropped rather than retried.
        if (this.DirtyBounds.GetTotalSize() > 1)
        {
          result |= ImageDataChangeHints.Pixels;

          if (NumberOfDirtyBoundsUpdates != null)
          {
            NumberOfDirtyBoundsUpdates.Increment();
          }

          if (!this.PreviewBounds.IsEmpty)
          {
            // The frame counts as full when the bottom edge of the dirty region reaches the bottom
            // edge of the preview. For example, preview start Y 0 and size 512, dirty start Y 480
            // and size 32 give 512 = 512.
            if (this.DirtyBounds.StartY + this.DirtyBounds.SizeY == this.PreviewBounds.StartY + this.PreviewBounds.SizeY)
            {
              isFullFrame = true;
            }
          }
        }
      }

      if (this.lastPreviewBoundsUpdateCounter != this.PreviewBoundsUpdateCounter)
      {
        this.lastPreviewBoundsUpdateCounter = this.PreviewBoundsUpdateCounter;
        result |= ImageDataChangeHints.PreviewBounds;

        // Preview bounds updates are counted in the same diagnostics item as preview structure
        // changes.
        if (NumberOfPreviewStructureChanges != null)
        {
          NumberOfPreviewStructureChanges.Increment();
        }
      }

      if (this.lastActiveBlockMetadataChangedCounter != this.ActiveSubBlockMetadataChangedCounter)
      {
        this.lastActiveBlockMetadataChangedCounter = this.ActiveSubBlockMetadataChangedCounter;
        result |= ImageDataChangeHints.ActiveSubBlockMetadata;

        if (NumberOfSubBlockMetadataChanges != null)
        {
          NumberOfSubBlockMetadataChanges.Increment();
        }
      }

      return result;
    }

    /// <summary>
    /// Handles the internal read from the <see cref="communicationChannel"/>.
    /// </summary>
    private void InternalRead()
    {
      // The field is copied to a local so that a concurrent Dispose, which sets it to null, cannot
      // cause a null dereference between the check and its use.
      var cc = this.communicationChannel;
      if (cc != null)
      {
        cc.Read();
        this.bounds = cc.Bounds;
        this.previewBounds = cc.PreviewBounds;
        this.dirtyBounds = cc.DirtyBounds;
        this.BoundsUpdateCounter = cc.BoundsUpdateCounter;
        this.PreviewBoundsUpdateCounter = cc.PreviewBoundsUpdateCounter;
        this.DirtyBoundsUpdateCounter = cc.DirtyBoundsUpdateCounter;
        this.StructureChangedCounter = cc.StructureChangedCounter;
        this.IncrementalStructureChangedCounter = cc.IncrementalStructureChangedCounter;
        this.PreviewStructureChangedCounter = cc.PreviewStructureChangedCounter;
        this.MetadataChangedCounter = cc.MetadataChangedCounter;
        this.activeBounds = cc.ActiveBounds;
        this.ActiveBoundsUpdateCounter = cc.ActiveBoundsUpdateCounter;
        this.ActiveSubBlockMetadataChangedCounter = cc.ActiveSubBlockMetadataChangedCounter;
      }
    }

    /// <summary>
    /// Raises the <see cref="DataChanged" /> event with the specified hints.
    /// </summary>
    /// <param name="hints">The change hints.</param>
    /// <param name="isFullFrame">An indication of whether the new lines have been received a full frame
    /// (indicated by the different PreviewBounds). If there's no preview image, it is set to false.</param>
    private void RaiseDataChangedEvent(ImageDataChangeHints hints, bool isFullFrame)
    {
      // The check needs every bit of All to be set, which only a full structure change produces.
      if ((hints & ImageDataChangeHints.All) == ImageDataChangeHints.All)
      {
        this.DirtyBounds.Clear();
      }

      var ddc = this.DataChanged;
      if (ddc != null && hints != ImageDataChangeHints.None)
      {
        // Handlers receive clones, so they cannot change the reader's state, and later reads
        // cannot change what a handler is looking at.
        SubsetBounds thisBounds = this.Bounds.Clone();
        SubsetBounds thisPreviewBounds = this.PreviewBounds.Clone();
        SubsetBounds thisActiveBounds = this.ActiveBounds.Clone();
        SubsetBounds thisDirtyBounds = this.DirtyBounds.Clone();

        if (thisDirtyBounds.IsEmpty)
        {
          ddc(this, new ImageDataChangedEventArgs(hints, thisBounds, thisPreviewBounds, thisDirtyBounds, isFullFrame, thisActiveBounds));
        }
        else
        {
          // When a wrap-around happens, the strip to the right of and the strip below the last
          // raised region are raised first, so the end of the old frame is not skipped. After that
          // the new region is stretched back to the preview origin.
          if (!this.lastRaisedDirtyBounds.IsEmpty && WrapAroundHasOccurred(thisDirtyBounds, this.lastRaisedDirtyBounds, this.SupportParallelAcquisitionInH))
          {
            if (!this.lastDirtyBoundsFrame.IsEmpty)
            {
              SubsetBounds rightDirtyBounds = this.lastRaisedDirtyBounds.Clone();
              rightDirtyBounds.StartX = rightDirtyBounds.StartX + rightDirtyBounds.SizeX;
              // For example, a frame with start X 0 and size 512 and a last region with start X
              // 100 and size 300 give a right strip starting at 400 with size 112.
              rightDirtyBounds.SizeX = this.lastDirtyBoundsFrame.StartX + this.lastDirtyBoundsFrame.SizeX - rightDirtyBounds.StartX;

              if (rightDirtyBounds.SizeX > 0)
              {
                ddc(this, new ImageDataChangedEventArgs(ImageDataChangeHints.Pixels, thisBounds, thisPreviewBounds, rightDirtyBounds, isFullFrame, thisActiveBounds));
              }

              SubsetBounds bottomDirtyBounds = this.lastRaisedDirtyBounds.Clone();
              bottomDirtyBounds.StartY = bottomDirtyBounds.StartY + bottomDirtyBounds.SizeY;
              bottomDirtyBounds.SizeY = this.lastDirtyBoundsFrame.StartY + this.lastDirtyBoundsFrame.SizeY - bottomDirtyBounds.StartY;

              if (bottomDirtyBounds.SizeY > 0)
              {
                ddc(this, new ImageDataChangedEventArgs(ImageDataChangeHints.Pixels, thisBounds, thisPreviewBounds, bottomDirtyBounds, isFullFrame, thisActiveBounds));
              }
            }

            if (!thisPreviewBounds.IsEmpty)
            {
              // The size grows by the same amount the start moves back, so the far edge stays
              // where it was. For example, start Y 40 and size 10 with preview start Y 0 become
              // start 0 and size 50.
              thisDirtyBounds.SizeX = thisDirtyBounds.SizeX + thisDirtyBounds.StartX - thisPreviewBounds.StartX;
              thisDirtyBounds.SizeY = thisDirtyBounds.SizeY + thisDirtyBounds.StartY - thisPreviewBounds.StartY;
              thisDirtyBounds.StartX = thisPreviewBounds.StartX;
              thisDirtyBounds.StartY = thisPreviewBounds.StartY;
            }

            // Unlike the other branches, this event is raised without the active bounds.
            ddc(this, new ImageDataChangedEventArgs(hints, thisBounds, thisPreviewBounds, thisDirtyBounds, isFullFrame));
          }
          else if (this.lastRaisedDirtyBounds.IsEmpty || this.lastRaisedDirtyBounds.Matches(thisDirtyBounds))
          {
            ddc(this, new ImageDataChangedEventArgs(hints, thisBounds, thisPreviewBounds, thisDirtyBounds, isFullFrame, thisActiveBounds));
          }
          else
          {
            // This builds the region just beyond the far corner of the last raised region. It is
            // merged into the new region only when the new region reaches past that corner, so
            // that no area is left between two consecutive notifications.
            SubsetBounds next = CreateCornerOfLastRaisedDirtyBounds(this.lastRaisedDirtyBounds);
            next.StartX += 1;
            next.SizeX -= 1;
            next.StartY += 1;
            next.SizeY -= 1;

            if (thisDirtyBounds.StartX + thisDirtyBounds.SizeX >= next.StartX + next.SizeX
              && thisDirtyBounds.StartY + thisDirtyBounds.SizeY >= next.StartY + next.SizeY)
            {
              thisDirtyBounds.Union(next);
            }

            ddc(this, new ImageDataChangedEventArgs(hints, thisBounds, thisPreviewBounds, thisDirtyBounds, isFullFrame, thisActiveBounds));
          }
        }

        // These are updated only when a handler is attached, so wrap-around detection starts again
        // from whatever was raised most recently.
        this.lastDirtyBoundsFrame = thisPreviewBounds;
        this.lastRaisedDirtyBounds = thisDirtyBounds;
      }
    }
  }
}
