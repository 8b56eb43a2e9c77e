/*
 * Tool model that starts and stops an analysis tool through the browser's tool manager, passing
 * itself as the activation user state so AnalysisToolInfo hands it to the tool object for that
 * context.
 */
using static calnera.BrowserUI;
using calnera.browser;
using Microsoft.Extensions.Logging;
using System;

namespace calnera.analysis.ui.wpf.tools
{
    /// <summary>
    /// Base class of the UML tools that control the activations of the analysis tools i.e. AnalysisToolBase derivations.
    /// </summary>
    /// <typeparam name="ToolType"></typeparam>
    public abstract class AnalysisToolModelBase<ToolType, ToolModelType> : ViewerContextAwareToolModel where ToolType : AnalysisToolBase<ToolModelType>, new() where ToolModelType : ToolModelBase
    {
        protected PropertyModelBase m_property;

        protected AnalysisToolModelBase(PropertyModelBase property, string toolId)
        {
            m_property = property;
            ToolID = toolId;
        }

        protected string ToolID { get; private set; }

        /// <summary>
        /// If the active tool has this ID but is not bound to this model, switching to the default
        /// tool first makes activateTool start it again with this model; errors are logged, not
        /// thrown.
        /// </summary>
        protected override void Activate()
        {
            if (GetActiveTool() != null)
                return;

            try
            {
                if (BrowserUI.ToolManager.getActiveTool() is Tool tool && ToolID.Equals(tool.Info.id))
                    BrowserUI.ToolManager.activateDefaultTool();

                BrowserUI.ToolManager.activateTool(ToolID, this);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("Error while activating tool", ex);
            }
        }

        /// <summary>
        /// Returns to the default tool only when the active tool belongs to this model, so another
        /// model's session is left alone.
        /// </summary>
        protected override void Deactivate()
        {
            if (GetActiveTool() != null)
                BrowserUI.ToolManager.activateDefaultTool();
        }

        /// <summary>
        /// Null unless the active tool has this ID and a viewer context, its info is the matching
        /// AnalysisToolInfo, a tool object exists for that context, and that object's model is this
        /// very instance.
        /// </summary>
        protected ToolType GetActiveTool()
        {
            if (!(BrowserUI.ToolManager.getActiveTool() is Tool tool))
                return null;

            if (!ToolID.Equals(tool.Info.id))
                return null;

            if (tool.getViewerContext() == null)
                return null;

            if (!(tool.Info is AnalysisToolInfo<ToolType, ToolModelType> toolInfo))
                return null;

            var toolInstance = toolInfo.Find(tool.getViewerContext());
            if (toolInstance == null)
                return null;

            if (!ReferenceEquals(toolInstance.ToolModel, this))
                return null;

            return toolInstance;
        }
    }
}
