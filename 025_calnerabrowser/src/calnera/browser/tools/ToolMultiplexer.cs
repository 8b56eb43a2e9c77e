using System.Collections.Generic;
using calnera.browser;

namespace calnera.visionui.tools
{
    /// <summary>
    /// One instance of a multiplexed tool: it is the tool in one viewer context.
    /// </summary>
    public interface IMultiplexerToolInstance
    {
        void ActivateInstance(Tool tool);

        void DeactivateInstance(Tool tool);
    }

    /// <summary>
    /// A tool that keeps one instance of <typeparamref name="T"/> per viewer context: activating
    /// the tool in a context activates that context's instance (created on first use).
    /// </summary>
    public class ToolMultiplexer<T> : ToolInfo where T : IMultiplexerToolInstance, new()
    {
        private readonly Dictionary<ViewerContext, T> m_instances = new Dictionary<ViewerContext, T>();

        /// <summary>The instance of the viewer context, or the default when it has none.</summary>
        public T Find(ViewerContext viewerContext)
        {
            if (viewerContext == null)
                return default(T);
            m_instances.TryGetValue(viewerContext, out T instance);
            return instance;
        }

        public override bool onActivateTool(Tool tool, bool resume, object userState)
        {
            ViewerContext viewerContext = tool.getViewerContext();
            T instance = Find(viewerContext);
            if (instance == null)
            {
                instance = new T();
                if (viewerContext != null)
                    m_instances[viewerContext] = instance;
            }
            instance.ActivateInstance(tool);
            return true;
        }

        public override bool onDeactivateTool(Tool tool, bool suspend)
        {
            T instance = Find(tool.getViewerContext());
            if (instance != null)
                instance.DeactivateInstance(tool);
            return true;
        }
    }
}
