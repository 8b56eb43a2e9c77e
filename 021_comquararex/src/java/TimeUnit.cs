namespace com.quararex.java
{
	/// <summary>Time units as in java.util.concurrent.TimeUnit (see TimeUnitExtensions.Duration).</summary>
	public enum TimeUnit
	{
		NANOSECONDS,
		MICROSECONDS,
		MILLISECONDS,
		SECONDS,
		MINUTES,
		HOURS,
		DAYS
	}
}
