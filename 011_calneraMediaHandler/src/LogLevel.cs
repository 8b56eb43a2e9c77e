namespace calnera.MediaHandler
{
    /// <summary>
    /// Severity rises with the number, from 1 to 5.
    /// </summary>
    public enum LogLevel
    {
        debug = 1,
        info = 2,
        warn = 3,
        error = 4,
        fatal = 5,
        // The names the import engine (012) uses for the values above.
        LEVEL_TRACE = debug,
        LEVEL_INFO = info,
        LEVEL_WARNING = warn,
        LEVEL_ERROR = error,
        LEVEL_FAILURE = fatal
    }
}
