using System;

namespace calnera.browser.jobs
{
    /// <summary>
    /// Conflicts with the rules of the same document, so jobs that change one document run one
    /// after another.
    /// </summary>
    public class DocumentSchedulingRule : ISchedulingRule, IDisposable
    {
        public DocumentSchedulingRule(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public virtual bool isConflicting(ISchedulingRule rule)
        {
            return rule is DocumentSchedulingRule other && other.Document == Document;
        }

        public virtual void Dispose()
        {
        }
    }
}
