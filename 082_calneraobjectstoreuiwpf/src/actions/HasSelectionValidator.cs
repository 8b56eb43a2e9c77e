/*
 * Enables a contribution only while the stack view has a non-empty selection.
 */
using calnera.browser;

namespace calnera.objectstoreui.wpf.actions
{
	internal class HasSelectionValidator : UIContributionValidator
	{
		public override bool isValid(ViewerContext viewerContext)
		{
			return !viewerContext.getStackViewModel().getViewSelection().IsEmpty;
		}
	}
}
