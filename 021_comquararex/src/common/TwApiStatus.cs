namespace com.quararex.common
{
	/// <summary>Return codes of the native SDK (twCSdk) calls; 0 is success.</summary>
	public enum TwApiStatus
	{
		TW_OK = 0,
		TW_UNKNOWN_ERROR = 100,
		TW_INVALID_PARAM = 101,
		TW_ERROR_ALLOCATING_MEMORY = 102,
		TW_NOT_CONNECTED = 205,
		TW_TIMEOUT = 206
	}
}
