/*
 * Turns a duration in a TimeUnit into a TimeSpan by multiplying it by the tick count of one unit.
 */
using System;

namespace com.quararex.java
{
	public static class TimeUnitExtensions
	{
		public static TimeSpan Duration(Int64 duration, TimeUnit timeUnit)
		{
			Int64 multiplier = 0;
	
			switch (timeUnit)
			{
				case TimeUnit.DAYS:
					multiplier = TimeSpan.TicksPerDay;
					break;

				case TimeUnit.HOURS:
					multiplier = TimeSpan.TicksPerHour;
					break;

				case TimeUnit.MICROSECONDS:
					// A tick is 100 ns, so a microsecond is exactly ten ticks.
					multiplier = TimeSpan.TicksPerMillisecond / 1000;
					break;

				case TimeUnit.MILLISECONDS:
					multiplier = TimeSpan.TicksPerMillisecond;
					break;

				case TimeUnit.MINUTES:
					multiplier = TimeSpan.TicksPerMinute;
					break;

				// Throws, since one nanosecond is less than one 100 ns tick.
				case TimeUnit.NANOSECONDS:
					throw new NotSupportedException();

				case TimeUnit.SECONDS:
					multiplier = TimeSpan.TicksPerSecond;
					break;
			}

			// For example, 3 SECONDS gives 3 × 10,000,000 = 30,000,000 ticks; a unit that matches
			// no case keeps multiplier 0.
			return new TimeSpan(duration * multiplier);
		}
	}
}
