using System;

namespace Zenrelio.AiModel.Store
{
    /// <summary>
    /// One entry of the array returned by GetVersionAsync.
    /// </summary>
    public class ApiVersionInfo
    {
        /// <summary>
        ///     The version of the Zenrelio AI Model store API, reported in the service itself.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        ///     Time of end of life, if any, in UTC.
        /// </summary>
        public DateTime? EndOfLife { get; set; }
    }
}
