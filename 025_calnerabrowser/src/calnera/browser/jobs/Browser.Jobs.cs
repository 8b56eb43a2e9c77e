using calnera.browser.jobs;

namespace calnera
{
    public static partial class Browser
    {
        /// <summary>Runs the program's jobs.</summary>
        public static IJobManager JobManager { get; } = new JobScheduler();
    }
}
