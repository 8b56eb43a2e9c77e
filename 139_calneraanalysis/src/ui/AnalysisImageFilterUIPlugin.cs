/*
 * Plugs image-filter editing into the analysis UI through four host-facing entry points, each
 * called by the host and none sharing state with another. The host asks getExtensionObject for an
 * extension object and receives the plugin itself. Through it, the host registers a
 * background-subtraction action, pairs each filter, segmentation and object operation type with a
 * factory that builds its settings view model, and registers an RGB threshold tool. The tool's
 * cursor comes from embedded bytes that LoadCursor turns into a Windows cursor by way of a
 * temporary file.
 */
using CalneraLogin.I;
using calnera.analysis.imagefilter.ui.actions;
using calnera.analysis.imagefilter.ui.background;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.seededsegmentation.operations;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.generic;
using calnera.analysis.ui.generic.objects;
using calnera.analysis.ui.generic.segmentation;
using calnera.analysis.ui.generic.voxel;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.Resources;
using calnera.analysis.ui.wpf.tools;
using calnera.analysisoperations.distance;
using calnera.analysisoperations.filter;
using calnera.analysisoperations.grouping;
using calnera.analysisoperations.import;
using calnera.analysisoperations.merge;
using calnera.analysisoperations.voxel;
using calnera.browser;
using calnera.browser.runtime;
using System;
using System.IO;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using System.Runtime.InteropServices;

namespace calnera.analysis.ui
{
    [PluginFeature("ffe16dfb-e695-43d5-b3c8-3448b05effa2",
    UserType = [CalneraLoginUserType.endUser, CalneraLoginUserType.technology],
    Version = "4.6.0",
    ImageReference = "calnera.analysis.uics;component/Resources/AnalysisUIResources.dll",
    ImageKey = "package_tools_3")]
    public class AnalysisImageFilterUIPlugin : IPlugin, IActionProvider, IToolProvider, IAnalysisUIExtension
    {
        /// <summary>
        /// The Win32 loader accepts only a file path, not bytes in memory, which is why LoadCursor
        /// writes the resource to disk first. It returns a zero handle on failure; because
        /// SetLastError is false, the Win32 error code is not kept for that case.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false)]
        static extern IntPtr LoadCursorFromFile(string lpFileName);

        /// <summary>
        /// Ignores the id and returns this same instance for every extension point, so one object
        /// serves as the action, tool and analysis UI provider.
        /// </summary>
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public void registerActions(ActionManager actionManager)
        {
            // The action is added together with this enabler, which is what ties the action's
            // availability to the enabler rather than leaving it always enabled.
            var backgroundEnabler = new DocumentAvailableActionEnabler();
            actionManager.addAction(new ShowBackgroundSubtractionAction(), backgroundEnabler);
        }

        /// <summary>
        /// Each call pairs one operation type with a lambda that takes (ex, op) and builds that
        /// operation's view model, so an editor exists only for operation types listed here. The
        /// //Voxel, //Segmentation and //Object headings only group the lines visually.
        /// </summary>
        public void RegisterAnalysisUIExtension(AnalysisUIRegistry registry)
        {
            //Voxel
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<BackgroundCorrectionOperation>((ex, op) => { return new BackgroundCorrectionViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<DenoisingImageToImageOperation>((ex, op) => { return new DenoisingViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<EdgeDetectionImageToImageOperation>((ex, op) => { return new EdgeDetectionViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ImageMathOperation>((ex, op) => { return new ImageMathViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<InvertImageToImageOperation>((ex, op) => { return new InvertViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<MembraneEnhancementOperation>((ex, op) => { return new MembraneEnhancementViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<MorphologyOperation>((ex, op) => { return new MorphologyViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<NormalizationImageToImageOperation>((ex, op) => { return new NormalizationViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ObjectMaskOperation>((ex, op) => { return new ObjectMaskViewModel(ex, op); }));
            // The view model name does not follow the operation name here, so this pairing must be
            // kept as written when either type is renamed.
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ObjectnessMeasureOperation>((ex, op) => { return new ShapeDetectionViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<RestrictedDistanceMapOperation>((ex, op) => { return new RestrictedDistanceMapViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ThresholdImageToImageOperation>((ex, op) => { return new ThresholdViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<Texture2DOperation>((ex, op) => { return new Texture2DViewModel(ex, op); }));

            //Segmentation
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<BlobFinderSegmentationOperationBase>((ex, op) => { return new BlobFinderViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ImportAnnotationOperation>((ex, op) => { return new ImportDocumentAnnotationsViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ImportObjectOperation>((ex, op) => { return new ImportDocumentObjectsViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<IntensityThresholdSegmentationOperation>((ex, op) => { return new IntensityThresholdViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<LabelImageSegmentationOperation>((ex, op) => { return new LabelImageSegmentationViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<MembraneWatershedSegmentationOperation>((ex, op) => { return new MembraneWatershedViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<SeededSegmentationOperation>((ex, op) => { return new SeededRegionGrowingViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<SimpleWatershedSegmentationOperation>((ex, op) => { return new SimpleWatershedViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<RGBThresholdSegmentationOperation>((ex, op) => { return new RGBThresholdViewModel(ex, op); }));

            //Object               
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<DistancesOperation>((ex, op) => { return new DistancesViewModel(ex, op); }));
            // The deprecated distances operation keeps its own view model next to the current one,
            // so an operation of either type still gets an editor.
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<DistancesOperationDeprecated>((ex, op) => { return new DistancesDeprecatedViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<CombineOutputsOperation>((ex, op) => { return new CombineOutputsViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<GroupingOperation>((ex, op) => { return new GroupingViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ObjectMathModificationOperation>((ex, op) => { return new ObjectMathViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ObjectMorphologyOperation>((ex, op) => { return new ObjectMorphologyViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ObjectSplitOperation>((ex, op) => { return new ObjectSplitViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<RegionGrowingOperation>((ex, op) => { return new RegionGrowingViewModel(ex, op); }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<TouchingEdgeFilterOperation>((ex, op) => { return new TouchingEdgeFilterViewModel(ex, op); }));

        }

        /// <summary>
        /// Returns a usable cursor in every case reached inside the try: the loaded one on success,
        /// or the default arrow if writing or loading throws. The temporary file is deleted
        /// whichever path is taken.
        /// </summary>
        public static Cursor LoadCursor(byte[] cursor)
        {

            // path to custom cursor
            var path = Path.GetTempFileName();

            try
            {
                // A null byte array throws here and falls through to the default cursor.
                File.WriteAllBytes(path, cursor);
                // If loading fails, the zero handle makes the Cursor constructor throw
                // ArgumentException, which the catch turns into the default cursor. The return
                // value is computed before the finally block deletes the file.
                return new Cursor(LoadCursorFromFile(path));
            }
            catch (Exception)
            {
                return Cursors.Default;
            }
            finally
            {
                // remove custom cursor
                File.Delete(path);
            }
        }

        public void registerTools(ToolManager toolManager)
        {
            // Loaded once, when the host registers the tool, and then held by the tool
            // description.
            var customCursor = LoadCursor(PropertyUIResources.ColorPicker);

            // Links the tool class with its model under the id taken from RGBToolModel.ToolId, and
            // gives it the color-picker cursor as its default.
            var rgbTool = new AnalysisToolInfo<RGBAnalysisTool, RGBToolModel>
            {
                id = RGBToolModel.ToolId,
                label = "RGB Threshold Tool",
                toolDefaultCursor = customCursor,
                CanSuspend = false
            };
            toolManager.addTool(rgbTool);
        }

    }


}
