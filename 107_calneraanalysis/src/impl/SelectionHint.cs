using calnera.ImageAbstraction;

namespace calnera.analysis.impl
{
    /// <summary>
    /// Value 4 is unassigned; keep Custom at 5 because stored values rely on it.
    /// </summary>
    public enum SelectionHint
    {
        CurrentView = 0,

        CurrentPlane = 1,

        CurrentTimePoint = 2,

        CurrentImageSet = 3,

        Custom = 5,

        Slice = CurrentPlane, // alias

        Volume = CurrentTimePoint // alias: the whole z-stack of the current time point
    }
}
