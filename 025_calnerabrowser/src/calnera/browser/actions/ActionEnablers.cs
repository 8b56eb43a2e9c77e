using System;

namespace calnera.browser
{
    /// <summary>Enabled while the viewer shows a document with a selection.</summary>
    public class SelectionAvailableActionEnabler : UIContributionEnabler
    {
        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (viewerContext == null || !viewerContext.hasDocument())
                return false;
            ViewSelection selection = viewerContext.getViewModel()?.getViewSelection();
            return selection != null && !selection.IsEmpty;
        }
    }
}

namespace calnera.browser.actions
{
    /// <summary>The viewer context changes after which an enabler is asked again.</summary>
    [Flags]
    public enum ViewerContextHooks
    {
        None = 0,
        Document = 1,
        Scope = 2,
        Frame = 4,
        Plane = 8,
        ViewPortChanged = 16,
    }

    /// <summary>
    /// An enabler whose state depends on the viewer context; it names the changes after which
    /// it is asked again.
    /// </summary>
    public abstract class ViewerContextActionEnabler : UIContributionEnabler
    {
        protected ViewerContextActionEnabler(ViewerContextHooks hooks)
        {
            Hooks = hooks;
        }

        public ViewerContextHooks Hooks { get; }
    }
}
