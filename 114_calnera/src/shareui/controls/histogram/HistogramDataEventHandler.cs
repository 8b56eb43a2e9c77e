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
        /// <summary>The rows (channels) may have changed: raised as the Reset that ends an update.</summary>
        Rows = Reset,
    }


    public delegate void HistogramDataEventHandler(Object sender, HistogramDataEventArgs e);

}
