/*
 * Describes an inclusive range of z planes from Start to End. It is serialised with
 * Newtonsoft.Json, except for the derived Size.
 */
using Newtonsoft.Json;

namespace calnera.browser
{
  /// <summary>
  /// Structure to describe multi z arrangemnts.
  /// </summary>
  public struct PlaneRange
  {
    public PlaneRange(uint start, uint end)
    {
      Start = start;
      End = end;
    }

    public uint Start { get; set; }

    public uint End { get; set; }

    /// <summary>
    /// Both ends count, so Start 2 and End 5 give Size 4. JsonIgnore keeps it out of JSON because
    /// it follows from the other two values.
    /// </summary>
    [JsonIgnore]
    public uint Size { get => End - Start + 1; }

    public bool Equals(PlaneRange other)
    {
      return Start == other.Start && End == other.End;
    }

    public bool Contains(uint plane)
    {
      // Both bounds are inclusive, so Contains(End) is true.
      return Start <= plane && plane <= End;
    }
  }
}
