using System;

namespace calnera.shareui.controls.histogram
{
    /// <summary>
    /// BeginOperation and EndOperation come as a pair around an operation.
    /// </summary>
    public enum HistogramDataChangedTypes
    {
        RangeChanged,
        DataChanged,
        Reset,
        BeginOperation,
        EndOperation,
        Invalidate,
    }


    public delegate void HistogramDataEventHandler(Object sender, HistogramDataEventArgs e);

}
