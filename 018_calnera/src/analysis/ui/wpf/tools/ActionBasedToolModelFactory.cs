/*
 * Builds ActionBasedToolModel instances that always start enabled and differ only in icon, default
 * flat design and the 2D-only flag. Only the auto-calculation tool can be limited to 2D viewers,
 * and it is by default; the open-dialog and refresh tools are never 2D-only.
 */
using System;

namespace calnera.analysis.ui.wpf.tools
{
    public static class ActionBasedToolModelFactory
    {
        #region Private Constants

        /// <summary>
        /// Pack URI paths to icon resources in other assemblies, passed on as the tool image.
        /// </summary>
        private const string AutoCalculationImagePath = "/AnalysisGenericUI;component/Resources/auto_calc.png";
        private const string OpenDialogImagePath      = "/AnalysisUICS;component/Resources/icon_result_black_16.png";
        private const string RefreshUIImagePath       = "/AnalysisUICS;component/Resources/refresh_16.png";
        
        #endregion

        public static ActionBasedToolModel CreateAutoCalculationTool(Action activateAction, string description, bool useFlatDesign = false, bool supports2DOnly = true)
        {
            return new ActionBasedToolModel(activateAction, description, AutoCalculationImagePath, true, useFlatDesign, supports2DOnly);
        }

        public static ActionBasedToolModel CreateOpenDialogTool(Action activateAction, string description, bool useFlatDesign = true)
        {
            return new ActionBasedToolModel(activateAction, description, OpenDialogImagePath, true, useFlatDesign, false);
        }

        public static ActionBasedToolModel CreateRefreshTool(Action activateAction, string description, bool useFlatDesign = false)
        {
            return new ActionBasedToolModel(activateAction, description, RefreshUIImagePath, true, useFlatDesign, false);
        }
    }
}
