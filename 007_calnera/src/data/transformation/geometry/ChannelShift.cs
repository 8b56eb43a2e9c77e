/*
 * Shifts each channel of a stack by its own integer x, y and z offset, taken from ChannelShifts by
 * channel. The shifted tiled base uses the per-axis extremes from determineShifts and the
 * per-channel value from determineShift, with EXPAND boundary handling by default.
 */
using System;
using System.Linq;
using System.Text;
using calnera.alignment;
using calnera.browser.filter;
using calnera.data.transformation.util;
using calnera.geometry.transformation;
using calnera.ImageAbstraction;
// using calnera.Units; (not in this code base; nothing of it is used here)

namespace calnera.data.transformation.geometry
{
  internal class ChannelShift : ShiftedTiledDataTransformation
  {
    /// <summary>
    /// One shift per channel. validateParameters rejects null, and fillAuditTrailEntry and
    /// determineShift index this array by channel, so it needs at least as many entries as the
    /// source range has channels.
    /// </summary>
    public TripletInt[] ChannelShifts { get; set; }
    
    public ChannelShift()
    {
      Description = "Shifting Data";
      BoundaryHandling = ShiftBoundaryHandling.EXPAND;
    }

    public override bool equalsTransformation(DataTransformation transformation)
    {
      if (null == transformation) return false;
      if (!(transformation is ChannelShift)) return false;
      ChannelShift t = (ChannelShift) transformation;

      // Two shifts are equal only when their boundary handling matches and each shift matches at
      // the same position.
      if (BoundaryHandling != t.BoundaryHandling) return false;
      if (ChannelShifts.Length != t.ChannelShifts.Length) return false;
      for (int i = 0; i < ChannelShifts.Length; i++)
      {
        if (!ChannelShifts[i].EqualsTriplet(t.ChannelShifts[i])) return false;
      }

      return true;
    }

    public override bool validateParameters(StringBuilder error)
    {
      if (null == ChannelShifts)
      {
        error.AppendLine("No shifts for the individual channels defined.");
        return false;
      }
      return base.validateParameters(error);
    }
    
    public override void fillAuditTrailEntry(imagecore.interop.AuditTrailEntry entry)
    {
      entry.AddProperty("Boundary handling", new ShiftBoundaryHandlingEnumConverter().ConvertToInvariantString(BoundaryHandling));
      for (int i = 0; i < m_sourceRange.Channels.Count; i++)
        entry.AddProperty(string.Format("Channel {0} shift", i + 1),  ChannelShifts[i].ToString());
    }
    
    internal override void determineShifts(out int minXShift, out int minYShift, out int minZShift, out int maxXShift, out int maxYShift, out int maxZShift)
    {
      // Starting at the opposite extremes lets the first shift set every bound; with an empty
      // array they stay at int.MaxValue and int.MinValue. Shifts (1,0,-2) and (3,-1,0) give x
      // 1..3, y -1..0 and z -2..0.
      minXShift = int.MaxValue; maxXShift = int.MinValue;
      minYShift = int.MaxValue; maxYShift = int.MinValue;
      minZShift = int.MaxValue; maxZShift = int.MinValue;

      foreach (TripletInt shift in ChannelShifts)
      {
        minXShift = Math.Min(minXShift, shift.X);
        maxXShift = Math.Max(maxXShift, shift.X);
        minYShift = Math.Min(minYShift, shift.Y);
        maxYShift = Math.Max(maxYShift, shift.Y);
        minZShift = Math.Min(minZShift, shift.Z);
        maxZShift = Math.Max(maxZShift, shift.Z);
      }
    }

    internal override TripletInt determineShift(int frame, int plane, int channel)
    {
      // Frame and plane are ignored, so a channel moves by the same offset throughout the stack.
      return ChannelShifts[channel];
    }
  }
}
