namespace calnera.browser.jobs
{
    /// <summary>
    /// Marks a job the program runs for itself (cleaning up, for instance); its progress is not
    /// shown to the user.
    /// </summary>
    public interface ISystemJob
    {
    }
}
