using System.Drawing;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// An action a plug-in contributes: its id, its label and where it goes in the menu bar
    /// ("Menu/Group") and the tool bar ("Toolbar:Group").
    /// </summary>
    public abstract class UIContributionInfo
    {
        /// <summary>Unique id under which the action is found and run.</summary>
        public string id;

        public string label;

        /// <summary>"Menu/Group" (or "Menu/Submenu/Group"): where the action shows in the menu bar; null for none.</summary>
        public string menubarPath;

        /// <summary>"Toolbar:Group": where the action shows in the tool bar; null for none.</summary>
        public string toolbarPath;

        /// <summary>Sorts the action within its group; the label where null.</summary>
        public string sortLabel;

        public string tooltip;

        public Image image;

        public Keys ShortcutKeys { get; set; }

        /// <summary>Runs the action for the viewer context (null when no viewer is active).</summary>
        public abstract void Run(ViewerContext viewerContext, object userData);

        public virtual string getDescription()
        {
            return tooltip ?? label;
        }

        public override string ToString()
        {
            return label ?? id;
        }
    }

    /// <summary>
    /// Says whether an action applies to a viewer context at all (it is hidden otherwise).
    /// </summary>
    public abstract partial class UIContributionValidator
    {
        public virtual bool isValid(ViewerContext viewerContext)
        {
            return true;
        }
    }

    /// <summary>
    /// Says whether an action can run in a viewer context now, and whether it shows as checked.
    /// </summary>
    public abstract partial class UIContributionEnabler
    {
        public virtual bool isEnabled(ViewerContext viewerContext)
        {
            return true;
        }

        public virtual bool isActive(ViewerContext viewerContext)
        {
            return false;
        }
    }

    /// <summary>Valid in every context.</summary>
    public class DummyUIContributionValidator : UIContributionValidator
    {
        public static readonly DummyUIContributionValidator Instance = new DummyUIContributionValidator();
    }

    /// <summary>Valid only in viewers made by one of the given viewer factories.</summary>
    public class ViewerTypeUIContributionValidator : UIContributionValidator
    {
        private readonly string[] m_viewerFactoryIds;

        public ViewerTypeUIContributionValidator(params string[] viewerFactoryIds)
        {
            m_viewerFactoryIds = viewerFactoryIds;
        }

        public override bool isValid(ViewerContext viewerContext)
        {
            if (viewerContext == null)
                return false;
            return System.Array.IndexOf(m_viewerFactoryIds, viewerContext.getViewerFactoryId()) >= 0;
        }
    }

    /// <summary>Enabled while the viewer context shows a document.</summary>
    public class DocumentAvailableActionEnabler : UIContributionEnabler
    {
        public override bool isEnabled(ViewerContext viewerContext)
        {
            return viewerContext?.getDocument() != null;
        }
    }

    /// <summary>Enabled while the viewer context shows a scope with image data.</summary>
    public partial class DataAvailableActionEnabler : UIContributionEnabler
    {
        public override bool isEnabled(ViewerContext viewerContext)
        {
            return viewerContext?.getStackViewModel()?.getScope() != null && AllowsModifications(viewerContext);
        }
    }

    /// <summary>
    /// A plug-in's extension object that contributes actions.
    /// </summary>
    public interface IActionProvider
    {
        void registerActions(ActionManager actionManager);
    }
}
