/*
 * Carries one edit to one group row. The factory methods fix which of start, end or name changed,
 * and set Value for start and end or GroupName for a rename; the other payload keeps its default.
 */
using System;

namespace analysis.operations.ui.grouping
{
  public class GroupChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Private, so every instance comes from a factory with a payload that matches its ChangeType.
    /// </summary>
    private GroupChangedEventArgs (int index, Type changeType)
    {
      ChangeType = changeType;
      Index = index;
    }

    public static GroupChangedEventArgs CreateGroupChange (int index, string groupName)
    {
      return new GroupChangedEventArgs( index, Type.Name ) {GroupName = groupName};
    }

    public static GroupChangedEventArgs CreateStartChange (int index, double value)
    {
      return new GroupChangedEventArgs( index, Type.Start ) {Value = value};
    }

    public static GroupChangedEventArgs CreateEndChange (int index, double value)
    {
      return new GroupChangedEventArgs( index, Type.End ) {Value = value};
    }

    public Type ChangeType { get; }

    public int Index { get; }

    public double Value { get; private set; }

    public string GroupName { get; private set; }

    public enum Type
    {
      None = 0,
      Start = 1,
      End = 2,
      Name = 3,
    }
  }
}
