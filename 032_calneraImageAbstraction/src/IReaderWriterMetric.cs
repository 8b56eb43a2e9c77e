/*
 * Declares a sink for the byte counts and durations of individual reads and writes.
 */
using System;

namespace calnera.ImageAbstraction
{

	public interface IReaderWriterMetric
	{
		void TrackRead(long bytes, TimeSpan duration);
		void TrackWrite(long bytes, TimeSpan duration);
	}
}
