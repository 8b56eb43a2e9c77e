using calnera.browser;
using calnera.browser.jobs;

namespace calnera.eveviewer.geometry.Objects.Jobs
{
    /// <summary>
    /// Dataset-based singleton rule for object jobs:
    /// At most one object job per dataset can be scheduled at any one time.
    /// Jobs must run in sequence.
    /// </summary>
    public class SingletonObjectsJobRule : ISchedulingRule
    {
        #region fields

        private readonly Document document;

        #endregion

        public SingletonObjectsJobRule(Document document)
        {
            this.document = document;
        }

        #region ISchedulingRule 

        public bool isConflicting(ISchedulingRule rule)
        {
            // Only rules of this type bound to the same Document instance conflict. The comparison
            // is by reference, so jobs on different documents can run in parallel.
            return rule is SingletonObjectsJobRule objectsRule && objectsRule.document == document;
        }

        #endregion
    }
}
