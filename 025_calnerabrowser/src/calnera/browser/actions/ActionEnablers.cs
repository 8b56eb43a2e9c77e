using System;
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser
{
    /// <summary>Enabled while the viewer's document file allows the given modification.</summary>
    public class WritableSisDocumentAvailableActionEnabler : UIContributionEnabler
    {
        private readonly OpenMode m_modification;

        public WritableSisDocumentAvailableActionEnabler(OpenMode modification)
        {
            m_modification = modification;
        }

        public override bool isEnabled(ViewerContext viewerContext)
        {
            ImageStackPtr imageStack = viewerContext?.getDocument()?.TryGetImageStack() ?? ImageStackPtr.Zero;
            return imageStack.NotNull && imageStack.IsModificationAllowed(m_modification);
        }
    }

    /// <summary>
    /// Enabled while the viewer shows an image of a document that allows the given modifications.
    /// </summary>
    public class WritableDocumentAndDataAvailableActionEnabler : DataAvailableActionEnabler
    {
        private readonly Modifications m_modifications;

        public WritableDocumentAndDataAvailableActionEnabler(Modifications modifications)
        {
            m_modifications = modifications;
        }

        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (!base.isEnabled(viewerContext))
                return false;
            Document document = viewerContext.getDocument();
            if (document == null || document.IsReadOnly)
                return false;
            return document.ImageContainer == null || document.ImageContainer.IsModificationAllowed(m_modifications);
        }
    }

    /// <summary>Enabled while the viewer shows a document whose objects may be changed.</summary>
    public class WritableObjectsActionEnabler : UIContributionEnabler
    {
        public override bool isEnabled(ViewerContext viewerContext)
        {
            Document document = viewerContext?.getDocument();
            if (document == null || document.IsReadOnly)
                return false;
            if (document.ImageContainer != null)
                return document.ImageContainer.IsModificationAllowed(Modifications.Objects);
            return document.TryGetImageStack().IsModificationAllowed(OpenMode.ModifyAnnotations);
        }
    }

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
