/*
 * A transfer rate given as an amount of data per time span, e.g. 512 KB per 1 second.
 * TimeoutCalculator divides file sizes by Size and scales the result by TimeSpan.
 */
using System;
using System.Diagnostics;
using ByteSizeLib;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    [DebuggerDisplay("{Size.KiloBytes}KB/{TimeSpan.TotalSeconds}s")]
    public struct NetworkTransmissionSpeed
    {
        public NetworkTransmissionSpeed(TimeSpan timeSpan, ByteSize size)
        {
            TimeSpan = timeSpan;
            Size = size;
        }

        public TimeSpan TimeSpan { get; set; }
        public ByteSize Size { get; set; }
    }
}
