/*
 * Holds one export request: the filters, a date range widened to whole days, a suggested file
 * name, and size and speed values with defaults.
 */
using System;
using System.Collections.Generic;
using ByteSizeLib;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class ExportSettings
    {
        public HashSet<Filter> Filters { get; } = new HashSet<Filter>();
        public DateTime From { get; }
        public DateTime To { get; }
        public string SuggestedFileName { get; }
        /// <summary>
        /// Defaults: zip parts are split at 500 MB, and the expected upload rate is 500 KB per
        /// second.
        /// </summary>
        public ByteSize ZipFileSplitSize { get; set; } = ByteSize.FromMegaBytes(500);
        public NetworkTransmissionSpeed ExpectedUploadSpeed { get; set; } =
            new NetworkTransmissionSpeed(TimeSpan.FromSeconds(1), ByteSize.FromKiloBytes(500));

        public ExportSettings(DateTime from, DateTime to, string suggestedFileName)
        {
            // Moves the end to the last second of its day, e.g. 10:30 becomes 23:59:59 the same
            // day, so the whole final day is covered.
            to = to.Date.AddHours(24).AddSeconds(-1);
            if (to.Ticks < from.Ticks)
            {
                throw new ArgumentException("from must be greater than to.");
            }

            // The start is truncated to midnight only after the check, so the check compares the
            // original start time with the widened end.
            From = from.Date;
            To = to;
            SuggestedFileName = suggestedFileName;
        }
    }
}
