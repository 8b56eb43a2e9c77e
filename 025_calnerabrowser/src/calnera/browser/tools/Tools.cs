using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// A viewer tool a plug-in contributes. Running it makes it the active tool of the viewer
    /// context.
    /// </summary>
    public abstract class ToolInfo : UIContributionInfo
    {
        /// <summary>The cursor the tool shows in the viewer.</summary>
        public Cursor toolDefaultCursor;

        /// <summary>Whether the tool may be suspended while another tool is active for a while.</summary>
        public bool CanSuspend { get; set; }

        /// <summary>
        /// Called when the tool becomes active (resume: after a suspension); false refuses the
        /// activation.
        /// </summary>
        public virtual bool onActivateTool(Tool tool, bool resume, object userState)
        {
            return true;
        }

        /// <summary>Called when the tool stops being active (suspend: for a while).</summary>
        public virtual bool onDeactivateTool(Tool tool, bool suspend)
        {
            return true;
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            BrowserUI.ToolManager.activateTool(this, viewerContext, userData);
        }
    }

    /// <summary>
    /// An active tool: a tool in one viewer context.
    /// </summary>
    public partial class Tool
    {
        private readonly ViewerContext m_viewerContext;
        private Cursor m_cursor;

        public Tool(ToolInfo info, ViewerContext viewerContext)
        {
            Info = info;
            m_viewerContext = viewerContext;
            m_cursor = info.toolDefaultCursor;
            OptionsBar = new OptionsBar();
        }

        public ToolInfo Info { get; }

        /// <summary>The bar the tool puts its options into while it is active.</summary>
        public OptionsBar OptionsBar { get; }

        public ViewerContext getViewerContext()
        {
            return m_viewerContext;
        }

        public Cursor getDefaultToolCursor()
        {
            return Info.toolDefaultCursor;
        }

        /// <summary>The cursor the tool shows now.</summary>
        public Cursor getToolCursor()
        {
            return m_cursor;
        }

        public void setToolCursor(Cursor cursor)
        {
            m_cursor = cursor;
        }
    }

    /// <summary>
    /// The bar above the viewer that shows the options of the active tool.
    /// </summary>
    public class OptionsBar
    {
        /// <summary>The control the tool adds its option controls to.</summary>
        public Control Container { get; } = new Panel { Dock = DockStyle.Fill };
    }

    /// <summary>
    /// A view model that takes mouse input for a tool itself (3D views): activating a tool gives
    /// the adapter the tool listens to.
    /// </summary>
    public interface IToolAware
    {
        IToolAdapter ActivateTool(Tool tool);

        void DeactivateTool(Tool tool);
    }

    /// <summary>Passes a view model's input on to an active tool.</summary>
    public interface IToolAdapter
    {
    }

    /// <summary>The mouse input of a 3D view for an active tool.</summary>
    public partial interface IToolAdapter3d : IToolAdapter
    {
        event MouseEventHandler MouseMove;

        event MouseEventHandler MouseDown;

        event MouseEventHandler MouseUp;
    }

    /// <summary>
    /// A plug-in's extension object that contributes tools.
    /// </summary>
    public interface IToolProvider
    {
        void registerTools(ToolManager toolManager);
    }

    /// <summary>
    /// The tools the plug-ins registered, and the one active tool.
    /// </summary>
    public partial class ToolManager
    {
        private readonly ActionManager m_tools = new ActionManager();
        private Tool m_activeTool;

        /// <summary>Registers the tool; a later tool with the id of an earlier one replaces it.</summary>
        public void addTool(ToolInfo info, UIContributionValidator validator = null, UIContributionEnabler enabler = null)
        {
            m_tools.addAction(info, enabler, validator);
        }

        public ToolInfo getTool(string id)
        {
            return m_tools.getAction(id) as ToolInfo;
        }

        public IList<ToolInfo> getAllTools()
        {
            return m_tools.getAllActions().Cast<ToolInfo>().ToList();
        }

        public UIContributionValidator getValidator(ToolInfo info) => m_tools.getValidator(info);

        public UIContributionEnabler getEnabler(ToolInfo info) => m_tools.getEnabler(info);

        /// <summary>Id of the tool <see cref="activateDefaultTool"/> activates; none: no tool.</summary>
        public string DefaultToolId { get; set; }

        public Tool getActiveTool()
        {
            return m_activeTool;
        }

        /// <summary>
        /// Deactivates the active tool and activates the given one in the viewer context when it
        /// is valid and enabled there and accepts; returns whether it became active.
        /// </summary>
        public bool activateTool(ToolInfo info, ViewerContext viewerContext, object userState)
        {
            if (!m_tools.isValid(info, viewerContext) || !m_tools.isEnabled(info, viewerContext))
                return false;
            deactivateTool();
            Tool tool = new Tool(info, viewerContext);
            if (!info.onActivateTool(tool, false, userState))
                return false;
            m_activeTool = tool;
            viewerContext?.fireToolChanged(info.id);
            return true;
        }

        /// <summary>Deactivates the active tool, if any.</summary>
        public void deactivateTool()
        {
            Tool active = m_activeTool;
            m_activeTool = null;
            active?.Info.onDeactivateTool(active, false);
            active?.getViewerContext()?.fireToolChanged(null);
        }

        /// <summary>
        /// Makes the default tool active in the viewer context of the active tool; with no default
        /// tool, only deactivates the active one.
        /// </summary>
        public void activateDefaultTool()
        {
            ViewerContext viewerContext = m_activeTool?.getViewerContext();
            ToolInfo defaultTool = DefaultToolId == null ? null : getTool(DefaultToolId);
            if (defaultTool == null)
                deactivateTool();
            else
                activateTool(defaultTool, viewerContext, null);
        }
    }
}
