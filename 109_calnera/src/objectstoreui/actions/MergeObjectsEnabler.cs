/*
 * Enables the merge action only when a document is open and at least two objects are selected; the
 * check runs again on document and viewport changes.
 */
using calnera.browser;
using calnera.browser.actions;

namespace calnera.objectstoreui.actions
{
    class MergeObjectsEnabler : ViewerContextActionEnabler
    {
        public MergeObjectsEnabler() : base(ViewerContextHooks.Document | ViewerContextHooks.ViewPortChanged) { }

        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (viewerContext == null || !viewerContext.hasDocument())
			{
				return false;
			}

			return viewerContext.getViewModel().getViewSelection().Count >= 2;
        }
    }
}
