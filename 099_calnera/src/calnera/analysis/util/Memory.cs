using System;

namespace calnera.analysis.util
{
	public class Memory
	{
        public static int AvailableProcessors()
        {
            return Environment.ProcessorCount;
        }


        public static Int64 MaxInternalBlockSize()
        {
            // Single managed arrays are limited to about Int32.MaxValue elements, so blocks are
            // kept at or below this size.
            return Int32.MaxValue; // limit to maximum chunk size in c# to avoid OutOfMemory exception
        }

        /// <summary>
        /// Physical memory in bytes that is free for new allocations: MemAvailable of
        /// /proc/meminfo where the system has it, else what Windows reports.
        /// </summary>
        public static long AvailableMemory()
        {
            const string meminfo = "/proc/meminfo";
            if (System.IO.File.Exists(meminfo))
            {
                foreach (string line in System.IO.File.ReadAllLines(meminfo))
                {
                    if (line.StartsWith("MemAvailable:", StringComparison.Ordinal))
                    {
                        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        long kb;
                        if (parts.Length >= 2 && long.TryParse(parts[1], out kb))
                            return kb * 1024;
                    }
                }
            }
            return (long)new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;
        }

	}
}
