/*
 * Tool model for UnitSettingAnalysisTool, bound to a unit-setting property, with the
 * measuring-tool icon and description.
 */
namespace calnera.analysis.ui.wpf.tools {
    public class UnitSettingToolModel : AnalysisToolModelBase<UnitSettingAnalysisTool, UnitSettingToolModel> {

        public static string ToolId = "calnera.analysis.tools.UnitSettingPropertyTool";
        /// <summary>
        /// Null when the base property is not a UnitSettingPropertyModelBase.
        /// </summary>
        public UnitSettingPropertyModelBase Property => m_property as UnitSettingPropertyModelBase;

        public UnitSettingToolModel(UnitSettingPropertyModelBase property) : base(property, ToolId) {
            Image = "/AnalysisGenericUI;component/Resources/measure_tool_icon_16.png";
            Description = "A tool for measuring object sizes.";
        }
    }
}
