/*
 * Treats any other PreviewFiguresSchedulingRule as conflicting, whatever its document, and leaves
 * all other rules to the base document-based check.
 */
using calnera.browser;
using calnera.browser.jobs;

namespace calnera.analysis.ui.preview
{
    public class PreviewFiguresSchedulingRule : DocumentSchedulingRule
    {
        public PreviewFiguresSchedulingRule(Document document) : base(document)
        {
        }

        public override bool isConflicting(ISchedulingRule rule)
        {
            if (rule is PreviewFiguresSchedulingRule)
            {
                return true;
            }
            return base.isConflicting(rule);
        }
    }
}
