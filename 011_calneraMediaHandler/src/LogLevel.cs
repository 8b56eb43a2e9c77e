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
        fatal = 5
    }
}
