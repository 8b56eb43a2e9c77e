/*
 * Estimates how long an upload may take: maxFileSize divided by the rate's Size gives the number
 * of rate periods per file, which is multiplied by the period in seconds and by fileCount.
 * Example: 500 MB at 1 MB per 2 s for 3 files gives 500 × 2 × 3 = 3000 s.
 */
using System;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class TimeoutCalculator
    {
        public TimeoutCalculator(NetworkTransmissionSpeed networkTransmissionSpeed)
        {
            NetworkTransmissionSpeed = networkTransmissionSpeed;
        }

        public NetworkTransmissionSpeed NetworkTransmissionSpeed { get; }

        public TimeSpan GetTimeout(int fileCount, ByteSizeLib.ByteSize maxFileSize)
        {
            return TimeSpan.FromSeconds(maxFileSize.Bytes / NetworkTransmissionSpeed.Size.Bytes *
                                        NetworkTransmissionSpeed.TimeSpan.TotalSeconds * fileCount);
        }
    }
}
