namespace calnera.browser.jobs
{
    /// <summary>
    /// Decides which jobs may run at the same time: the job manager does not start a job while a
    /// running job holds a rule that conflicts with the new job's rule.
    /// </summary>
    public interface ISchedulingRule
    {
        bool isConflicting(ISchedulingRule rule);
    }
}
