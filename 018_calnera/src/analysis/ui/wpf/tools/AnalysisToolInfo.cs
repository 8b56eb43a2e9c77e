/*
 * Keeps one tool object per viewer context, created on first activation, and forwards tool
 * activations and deactivations to it. The tool model arrives as the activation's user state, and
 * a disposing context drops its entry.
 */
using static calnera.BrowserUI;
using calnera.browser;
using System.Collections.Generic;

namespace calnera.analysis.ui.wpf.tools
{
    /// <summary>
    /// Allocates instances of AnalysisToolBase derivations per ViewerContext and forwards
    /// activations and deactivations to the instances.
    /// </summary>
    /// <typeparam name="ToolType"></typeparam>
    public class AnalysisToolInfo<ToolType, ToolModelType> : calnera.browser.ToolInfo where ToolType : AnalysisToolBase<ToolModelType>, new() where ToolModelType: ToolModelBase
    {
        /// <summary>
        /// Entries outlive deactivation, so the same object is reused when the tool is activated
        /// again in that context.
        /// </summary>
        private Dictionary<calnera.browser.ViewerContext, ToolType> m_toolInstanceMap = new Dictionary<calnera.browser.ViewerContext, ToolType>();

        public AnalysisToolInfo()
        {
            calnera.BrowserUI.ViewerManager.ViewerContextDisposing += new ViewerContextEvent(OnViewerContextDisposing);
        }

        ~AnalysisToolInfo()
        {
            calnera.BrowserUI.ViewerManager.ViewerContextDisposing -= new ViewerContextEvent(OnViewerContextDisposing);
            m_toolInstanceMap.Clear();
            m_toolInstanceMap = null;
        }

        public ToolType Find(ViewerContext viewerContext)
        {
            ToolType toolInstance;
            if (m_toolInstanceMap.TryGetValue(viewerContext, out toolInstance))
                return toolInstance;

            return null;
        }

        #region overrides

        public override bool onActivateTool(Tool tool, bool resume, object userState)
        {
            // Without a model of the expected type the activation is refused by returning false.
            var model = userState as ToolModelType;
            if (model == null) return false;

            var toolInstance = Find(tool.getViewerContext());
            // Creates the tool object lazily the first time this viewer context activates the
            // tool.
            if (toolInstance == null)
            {
                toolInstance = new ToolType();
                m_toolInstanceMap[tool.getViewerContext()] = toolInstance;
            }

            toolInstance.Activate(tool, model);
            return true;
        }

        /// <summary>
        /// Returns false when this context never activated the tool; otherwise the object is
        /// deactivated but stays in the map.
        /// </summary>
        public override bool onDeactivateTool(Tool tool, bool suspend)
        {
            var toolInstance = Find(tool.getViewerContext());
            if (toolInstance == null)
                return false;

            toolInstance.Deactivate(tool);
            return true;
        }

        #endregion

        private void OnViewerContextDisposing(ViewerContext viewerContext)
        {
            // Only removes the entry; the tool object is not deactivated here.
            m_toolInstanceMap.Remove(viewerContext);
        }
    }
}
