/*
 * Plugin that registers the measure tool, limited to the 2D stack viewer. It returns itself for
 * every extension point id.
 */
using calnera.browser;
using calnera.browser.runtime;
using calnera.objectstoreui.tools;

namespace calnera.objectstoreui
{
    public class MeasureToolsPlugin : IPlugin, IToolProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        void IToolProvider.registerTools(ToolManager toolManager)
        {
            var vt = new ViewerTypeUIContributionValidator("stackviewmodule.viewer.2D");
            toolManager.addTool(new MeasureToolInfo(), vt);
        }
    }
}
