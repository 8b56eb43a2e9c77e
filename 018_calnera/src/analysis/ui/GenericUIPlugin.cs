/*
 * Registers five analysis tools with a tool manager and builds the two mouse cursors they use from
 * embedded cursor bytes. registerTools loads each cursor once through LoadCursor and hands the
 * same Cursor object to every tool that uses it. LoadCursor goes through a temporary file because
 * the Win32 loader it calls reads cursors from a path. getExtensionObject hands back this same
 * object for any extension point id.
 */
using calnera.analysis.ui.wpf.tools;
using calnera.browser;
using calnera.browser.runtime;
using System;
using System.Windows.Forms;
// using calnera.analysis.ui.wpf.utils; (no such namespace; nothing of it is used here)
// using calnera.ClrRuntime; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.viewmodels; (no such namespace; nothing of it is used here)
using System.Runtime.InteropServices;
using System.IO;

namespace calnera.analysis.ui
{
    public class GenericUIPlugin : IPlugin, IAnalysisUIExtension, IToolProvider
    {
        /// <summary>
        /// Win32 entry point that loads a cursor from a file path and returns its handle, which is
        /// why LoadCursor has to write the bytes to disk first.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LoadCursorFromFile")]
        static extern IntPtr LoadCursorFromFile(string lpFileName);

        /// <summary>
        /// The id is ignored, so every extension point receives this plugin instance.
        /// </summary>
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public void RegisterAnalysisUIExtension(AnalysisUIRegistry registry)
        {
        }

        /// <summary>
        /// Writes the bytes to a fresh temporary file, loads the cursor from it, and wraps the
        /// handle. Any exception along the way yields Cursors.Default. The finally block deletes
        /// the temporary file after the return value has been built, on success and on failure
        /// alike.
        /// </summary>
        public static System.Windows.Forms.Cursor LoadCursor(byte[] cursor)
        {
            var file = Path.GetTempFileName();

            try
            {
                File.WriteAllBytes(file, cursor);

                return new Cursor(LoadCursorFromFile(file));
            }
            catch (Exception)
            {
                return Cursors.Default;
            }
            finally
            {
                File.Delete(file);
            }
        }

        public void registerTools(ToolManager toolManager)
        {
            // Both cursors are built once and shared. Pipette goes to the intensity, intensity
            // difference and preview tools; measuretool goes to the kernel and size tools. Each
            // ToolInfo pairs a tool type with its model type, takes its id from the model's
            // ToolId, and sets CanSuspend to false.
            Cursor pipette = GenericUIPlugin.LoadCursor(Resources.PropertyUIResources.ColorPicker);
            Cursor measuretool = GenericUIPlugin.LoadCursor(analysis.ui.Resources.PropertyUIResources.measure_tool_cursor);

            ToolInfo intensityToolInfo = new AnalysisToolInfo<IntensityAnalysisTool, IntensityToolModel>()
            {
                id = IntensityToolModel.ToolId,
                label = "Intensity Threshold Tool",
                toolDefaultCursor = pipette,
                CanSuspend = false
            };
            toolManager.addTool(intensityToolInfo);

            ToolInfo kernelToolInfo = new AnalysisToolInfo<KernelAnalysisTool, KernelToolModel>()
            {
                id = KernelToolModel.ToolId,
                label = "Kernel Size Tool",
                toolDefaultCursor = measuretool,
                CanSuspend = false
            };
            toolManager.addTool(kernelToolInfo);

            ToolInfo intensityDifferenceToolInfo = new AnalysisToolInfo<IntensityDifferenceAnalysisTool, IntensityDifferenceToolModel>()
            {
                id = IntensityDifferenceToolModel.ToolId,
                label = "Intensity Difference Threshold Tool",
                toolDefaultCursor = pipette,
                CanSuspend = false,
            };
            toolManager.addTool(intensityDifferenceToolInfo);

            ToolInfo previewToolInfo = new AnalysisToolInfo<PreviewDataBasedAnalysisTool, PreviewDataBasedPropertyToolModel>()
            {
                id = PreviewDataBasedPropertyToolModel.ToolId,
                label = "Preview Picker Tool",
                toolDefaultCursor = pipette,
                CanSuspend = false
            };
            toolManager.addTool(previewToolInfo);

            ToolInfo unitSettingToolInfo = new AnalysisToolInfo<UnitSettingAnalysisTool, UnitSettingToolModel>()
            {
                id = UnitSettingToolModel.ToolId,
                label = "Size Tool",
                toolDefaultCursor = measuretool,
                CanSuspend = false
            };
            toolManager.addTool(unitSettingToolInfo);
        }
    }
}
