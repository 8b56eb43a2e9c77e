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

	}
}
