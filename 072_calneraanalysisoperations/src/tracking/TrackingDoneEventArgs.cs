/*
 * Event arguments carrying a tracker operation, set once in the constructor and read-only to
 * handlers.
 */
using System;

namespace calnera.analysisoperations.tracking
{
  public class TrackingDoneEventArgs : EventArgs
  {
    public SegmentTrackerOperationBase Tracker { get; private set; }

    public TrackingDoneEventArgs(SegmentTrackerOperationBase tracker)
    {
      Tracker = tracker;
    }
  }
}
