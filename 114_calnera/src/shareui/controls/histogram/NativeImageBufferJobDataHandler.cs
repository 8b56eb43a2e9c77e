/*
 * Internal contracts for histogram jobs. A core runner takes one native buffer with an element
 * count, a channel and a shared sync object. A job data handler reports whether bins must be
 * calculated, can prepare bins for data rows from a set of tiles, and processes buffers into
 * simple rows.
 */
using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace calnera.shareui.controls.histogram
{
    internal interface ICoreRunner
    {
        void Run(NativeImageBuffer buffer, int elementCount, int channel, object syncObject);
    }

    internal interface IHistogramJobDataHandler
    {
        bool NeedsBinCalculation { get; }
        void PrepareBins(IProgressMonitor monitor, HistogramDataRow[] dataRows, IEnumerable<DataPackage> tiles);
        void ProcessBuffer(SimpleHistogramDataRow[] simpleRows, NativeImageBuffer buffer, int elementCount);
    }
}
