using calnera.browser;
using calnera.browser.jobs;
// using calnera.objectstore.image.container;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// Specifies the scheduling rule for sampling jobs: two sampling jobs conflict
    /// when they work on the same document.
    /// </summary>
    class SamplingJobSchedulingRule : ISchedulingRule
    {

        /// <summary>
        /// Creates a new rule requesting that the document image containers must be exclusively available for the specific document.
        /// </summary>
        public SamplingJobSchedulingRule(Document document)
        {
            this.Document = document;
        }

        /// <summary>
        /// The document to which this rule applies.
        /// </summary>
        public Document Document { get; }

        /// <summary>Tests whether two scheduling rule conflict.</summary>
        ///
        /// <returns>True if the scheduling rules conflict.</returns>
        public bool isConflicting(ISchedulingRule rule)
        {
            var samplingRule = rule as SamplingJobSchedulingRule;
            // Only another sampling rule on the same document conflicts; rules of other types
            // never do.
            return samplingRule != null && samplingRule.Document == Document;
        }

    }

}
