/*
 * Assigns a fixed integer identifier to each help topic, grouped into numeric blocks by the name
 * prefix. Analysis starts at 1000, EveViewer at 2000, DataTransformation at 3000, Exporter at
 * 3200, Importer at 3300, FilterImages at 3400, Preferences at 4000, ObjectStoreUI at 5000,
 * RightPanel at 6000, LeftPanel at 7000, Dialog at 8000, Viewer at 9000, Tools at 10000, General
 * at 11000, VR at 12000, Converter at 13000, and CalneraSystemCheck at 14000. Every value in the
 * listing is distinct, and the blocks do not overlap. IsValid is the only logic here, and it only
 * checks the sign of an ID.
 */
namespace calnera.analysis
{
    /// <summary>
    /// The members are const, so other assemblies copy the numbers into their own code when
    /// compiled. Renumbering an entry therefore only reaches a caller after that caller is rebuilt.
    /// </summary>
    public static class HelpIds
    {
        /// <summary>
        /// Zero is the boundary used by IsValid: this value and anything below it count as invalid.
        /// </summary>
        public const int Undefined = 0;

        /// <summary>
        /// This value is 1, so IsValid reports it as valid even though it sits below every block.
        /// </summary>
        public const int Deprecated_MatlabAnalysisAPI = 1;

        /// <summary>
        /// The Analysis block runs from 1000 to 1096 with no gaps. The next unused number in it is
        /// 1097; the block has room up to 1999 before reaching EveViewer.
        /// </summary>
        public const int Analysis_BatchAnalysis = 1000;

        public const int Analysis_BatchAnalysis_Dialog2 = 1001;

        public const int Analysis_BatchAnalysis_SelectPipelineDialog = 1002;

        public const int Analysis_BatchAnalysis_AddScopesDialog = 1003;

        public const int Analysis_BatchAnalysis_AddRegionsDialog = 1004;

        public const int Analysis_BatchAnalysis_BatchProgressDialog = 1005;

        public const int Analysis_Dynamics = 1006;

        public const int Analysis_Dynamics_Result = 1007;

        public const int Analysis_Filter_Ilastik = 1008;

        public const int Analysis_Filter_Matlab2d = 1009;

        public const int Analysis_Filter_MatlabVoxelFilter = 1010;

        public const int Analysis_Fret = 1011;

        public const int Analysis_Fret_BleedThrough = 1012;

        public const int Analysis_Import_DocumentObjects = 1013;

        public const int Analysis_CreateMeasureFrame = 1014;

        public const int Analysis_ModelStore = 1015;

        public const int Analysis_GroupByFeatureWindow = 1016;

        public const int Analysis_GroupByFeatureWindow_InitForm = 1017;

        public const int Analysis_ObjectNameDialog = 1018;

        public const int Analysis_Operations_Voxel = 1019;

        /// <summary>
        /// The Pipeline entries 1020 to 1031 are numbered by nesting: Input, Operation and Output
        /// are each followed by their own sub-entries.
        /// </summary>
        public const int Analysis_Pipeline = 1020;

        public const int Analysis_Pipeline_Input = 1021;

        public const int Analysis_Pipeline_Input_RematchChannelDialog = 1022;

        public const int Analysis_Pipeline_Management = 1023;

        public const int Analysis_Pipeline_Operation = 1024;

        public const int Analysis_Pipeline_Operation_Add = 1025;

        public const int Analysis_Pipeline_Operation_InputOutput = 1026;

        public const int Analysis_Pipeline_Operation_InputOutput_RenameChannelDialog = 1027;

        public const int Analysis_Pipeline_Operation_InputOutput_ConfigureObjectOutputs = 1028;

        public const int Analysis_Pipeline_Output = 1029;

        public const int Analysis_Pipeline_Output_ResultStorages = 1030;

        public const int Analysis_Pipeline_Output_StoreObjects = 1031;

        /// <summary>
        /// From here on, Analysis entries are grouped by the second name segment, such as
        /// Segmentation, Store, Volume and Voxel, rather than in one sorted order.
        /// </summary>
        public const int Analysis_Ratio = 1032;

        public const int Analysis_Segmentation_RGBThreshold = 1033;

        public const int Analysis_Segmentation_LabelImage = 1034;

        public const int Analysis_Segmentation_BlobFinder = 1035;

        public const int Analysis_Segmentation_IntensityThreshold = 1036;

        public const int Analysis_Segmentation_MembraneWatershed = 1037;

        public const int Analysis_Segmentation_MatlabSegmentation = 1038;

        public const int Analysis_Segmentation_CellposeSegmentationOperation = 1039;

        public const int Analysis_Segmentation_DLSegmentationOperation = 1040;

        public const int Analysis_Segmentation_PythonSegmentationScriptingOperation = 1041;

        public const int Analysis_Segmentation_Ilastik = 1042;

        public const int Analysis_Segmentation_RegionGrowing = 1043;

        public const int Analysis_Segmentation_SimpleWatershed = 1044;

        public const int Analysis_Segmentation_SeededRegionGrowing = 1045;

        public const int Analysis_Segmentation_NeuronTracer = 1046;

        public const int Analysis_SimpleDynamics = 1047;

        public const int Analysis_Store_ExportObjectFeatures = 1048;

        public const int Analysis_Store_VolumeMeshExport = 1049;

        public const int Analysis_Store_StoreObjects = 1050;

        public const int Analysis_Store_PersistentFeatures = 1051;

        public const int Analysis_Store_ExportLabelImages = 1052;

        public const int Analysis_Tracking = 1053;

        public const int Analysis_Volume_Texture2D = 1054;

        public const int Analysis_Volume_Compartmentalization = 1055;

        public const int Analysis_Volume_Compartmentalization_InputDefinition = 1056;

        public const int Analysis_Volume_Compartmentalization_OutputDefinition = 1057;

        public const int Analysis_Volume_Distance = 1058;

        public const int Analysis_Volume_Distance_DeprecatedDistancesFilter = 1059;

        public const int Analysis_Volume_FeatureFilter = 1060;

        public const int Analysis_Volume_TouchingEdgeFilter = 1061;

        public const int Analysis_Volume_GroupObjectsByFeature = 1062;

        public const int Analysis_Volume_ObjectGrouping = 1063;

        public const int Analysis_Volume_ObjectMaskOperation = 1064;

        public const int Analysis_Volume_Morphology = 1065;

        public const int Analysis_Volume_CombineOutputs = 1066;

        public const int Analysis_Volume_APP2Tracing = 1067;

        public const int Analysis_Volume_AdvantraTracing = 1068;

        public const int Analysis_Volume_ObjectClassification = 1069;

        public const int Analysis_Volume_ObjectMath = 1070;

        public const int Analysis_Volume_PythonSegmentModificationScriptingOperation = 1071;

        public const int Analysis_Volume_ObjectSplit = 1072;

        public const int Analysis_Volume_NeuronTracerFromCellBody = 1073;

        public const int Analysis_Volume_SpineTrace = 1074;

        public const int Analysis_Volume_TraceToSegmentOperation = 1075;

        public const int Analysis_Voxel_BackgroundCorrection = 1076;

        public const int Analysis_Voxel_ImageMath = 1077;

        public const int Analysis_Voxel_Denoising = 1078;

        public const int Analysis_Voxel_EdgeDetection = 1079;

        public const int Analysis_Voxel_Invert = 1080;

        public const int Analysis_Voxel_MembraneDetection = 1081;

        public const int Analysis_Voxel_Normalization = 1082;

        public const int Analysis_Voxel_Morphology = 1083;

        public const int Analysis_Voxel_ShapeDetection = 1084;

        public const int Analysis_Voxel_Threshold = 1085;

        public const int Analysis_Voxel_BackgroundCorrectionDialog = 1086;

        public const int Analysis_Voxel_DLReconstructionOnnxVoxelOperation = 1087;

        public const int Analysis_Voxel_PythonVoxelScriptingOperation = 1088;

        public const int Analysis_Voxel_RestrictedDistanceMap = 1089;

        /// <summary>
        /// Entries from 1090 to 1096 follow the Voxel group regardless of their second segment, so
        /// the position of an entry in the list does not show where its group's numbers lie.
        /// </summary>
        public const int Analysis_Framework = 1090;

        public const int Analysis_Store_AggregateFeatures = 1091;

        public const int Analysis_MultiRun = 1092;

        public const int Analysis_Pipeline_Export_Local = 1093;

        public const int Analysis_Pipeline_Export_Hub = 1094;

        public const int Analysis_Segmentation_Scikit = 1095;

        public const int Analysis_Filter_Scikit = 1096;

        /// <summary>
        /// The EveViewer block runs from 2000 to 2024 without gaps.
        /// </summary>
        public const int EveViewer = 2000;

        public const int EveViewer_Bookmarks = 2001;

        public const int EveViewer_ExtractIsosurface = 2002;

        public const int EveViewer_Gpu = 2003;

        public const int EveViewer_Hrr = 2004;

        public const int EveViewer_Palettes = 2005;

        /// <summary>
        /// The Palettes sub-entries run from 2006 to 2012, directly after the Palettes entry at
        /// 2005.
        /// </summary>
        public const int EveViewer_Palettes_4DViewControl = 2006;

        public const int EveViewer_Palettes_Opacity = 2007;

        public const int EveViewer_Palettes_ChannelSettings = 2008;

        public const int EveViewer_Palettes_Clipping = 2009;

        public const int EveViewer_Palettes_RenderSettings = 2010;

        public const int EveViewer_Palettes_LightingProjection = 2011;

        public const int EveViewer_Palettes_Geometry = 2012;

        public const int EveViewer_Preferences = 2013;

        public const int EveViewer_Preferences_PageDataSettings = 2014;

        public const int EveViewer_Preferences_PageGeneralSettings = 2015;

        public const int EveViewer_Preferences_PageRenderSettings = 2016;

        public const int EveViewer_RoiEditor = 2017;

        public const int EveViewer_SplitTool = 2018;

        /// <summary>
        /// The Storyboard entries 2019 to 2024 come last in this block, so the next free EveViewer
        /// number is 2025.
        /// </summary>
        public const int EveViewer_Storyboard = 2019;

        public const int EveViewer_Storyboard_KeyFrameSequence = 2020;

        public const int EveViewer_Storyboard_ExportMovie = 2021;

        public const int EveViewer_Storyboard_MovieExportTroubleshooting = 2022;

        public const int EveViewer_Storyboard_QuickExportMovie = 2023;

        public const int EveViewer_Storyboard_FullExportMovie = 2024;

        /// <summary>
        /// DataTransformation uses 3000 to 3011. The block is bounded by Exporter at 3200, which
        /// leaves 3012 to 3199 unused.
        /// </summary>
        public const int DataTransformation = 3000;

        public const int DataTransformation_DriftCorrection = 3001;

        public const int DataTransformation_ColorTransfer = 3002;

        public const int DataTransformation_CropTransformation = 3003;

        public const int DataTransformation_ExchangeTransformation = 3004;

        public const int DataTransformation_ResamplingTransformation = 3005;

        public const int DataTransformation_ChannelShift = 3006;

        public const int DataTransformation_FlippingTransformation = 3007;

        public const int DataTransformation_RotationTransformation = 3008;

        public const int DataTransformation_ShearingTransformation = 3009;

        public const int DataTransformation_PerspectiveTransformation = 3010;

        public const int DataTransformation_SphericalCorrection = 3011;

        /// <summary>
        /// The 3000 range is split into sub-blocks with bases of 3000, 3200, 3300 and 3400, not
        /// separate thousands.
        /// </summary>
        public const int Exporter = 3200;

        public const int Exporter_SisStackExporter = 3201;

        public const int Exporter_TiffExporter = 3202;

        public const int Exporter_CziExporter = 3203;

        /// <summary>
        /// Importer uses 3300 to 3306; its next free value would be 3307, below FilterImages at
        /// 3400.
        /// </summary>
        public const int Importer = 3300;

        public const int Importer_FileInformation = 3301;

        public const int Importer_DetectChannelNames = 3302;

        public const int Importer_ApplyTemplate = 3303;

        public const int Importer_CustomImport = 3304;

        public const int Importer_PatternMatching = 3305;

        public const int Importer_ScenarioSelectionDialog = 3306;

        /// <summary>
        /// FilterImages uses 3400 to 3405.
        /// </summary>
        public const int FilterImages_Enhancement = 3400;

        public const int FilterImages_BackgroundCorrection = 3401;

        public const int FilterImages_EdgeDetection = 3402;

        public const int FilterImages_Intensity = 3403;

        public const int FilterImages_Morphology = 3404;

        public const int FilterImages_Denoising = 3405;

        /// <summary>
        /// FilterGallery has a different prefix but continues the FilterImages numbering at 3406.
        /// </summary>
        public const int FilterGallery = 3406;

        /// <summary>
        /// Preferences runs contiguously from 4000 to 4017.
        /// </summary>
        public const int Preferences = 4000;

        public const int Preferences_Analysis = 4001;

        public const int Preferences_AnalysisOperations = 4002;

        public const int Preferences_CalneraCloud = 4003;

        public const int Preferences_General = 4004;

        public const int Preferences_Keys = 4005;

        public const int Preferences_Scripting = 4006;

        public const int Preferences_Viewers2d = 4007;

        public const int Preferences_DLTPreferences = 4008;

        public const int Preferences_MLPreferences = 4009;

        public const int Preferences_ObjectStyles = 4010;

        public const int Preferences_Tracing = 4011;

        public const int Preferences_NewFilesAndImport = 4012;

        public const int Preferences_Viewers = 4013;

        public const int Preferences_ColorGradients = 4014;

        public const int Preferences_ObneRo = 4015;

        public const int Preferences_MediaReader = 4016;

        public const int Preferences_Cellpose = 4017;

        /// <summary>
        /// ObjectStoreUI spans 5000 to 5039. Its sub-groups are Dialog, ModifyObjects,
        /// ShareObjects, SelectedFeatures and CustomFeatures, numbered in that order with no gaps.
        /// </summary>
        public const int ObjectStoreUI_Dialog = 5000;

        public const int ObjectStoreUI_Dialog_Top = 5001;

        public const int ObjectStoreUI_Dialog_Filter = 5002;

        public const int ObjectStoreUI_Dialog_ExcelExport = 5003;

        public const int ObjectStoreUI_Dialog_Charts = 5004;

        public const int ObjectStoreUI_Dialog_FeaturesCustom = 5005;

        public const int ObjectStoreUI_Dialog_Styles = 5006;

        public const int ObjectStoreUI_Dialog_Styles_ApplyResetStyles = 5007;

        public const int ObjectStoreUI_Dialog_Styles_MergeStyles = 5008;

        /// <summary>
        /// ModifyObjects covers 5009 to 5032, the largest sub-group in this block.
        /// </summary>
        public const int ObjectStoreUI_ModifyObjects = 5009;

        public const int ObjectStoreUI_ModifyObjects_AddTag = 5010;

        public const int ObjectStoreUI_ModifyObjects_AddToGroup = 5011;

        public const int ObjectStoreUI_ModifyObjects_AdvancedModification = 5012;

        public const int ObjectStoreUI_ModifyObjects_CloneOverTime = 5013;

        public const int ObjectStoreUI_ModifyObjects_ConvertTraces = 5014;

        public const int ObjectStoreUI_ModifyObjects_CopyMove = 5015;

        public const int ObjectStoreUI_ModifyObjects_CreateCompartment = 5016;

        public const int ObjectStoreUI_ModifyObjects_Delete = 5017;

        public const int ObjectStoreUI_ModifyObjects_EditRegion = 5018;

        public const int ObjectStoreUI_ModifyObjects_GroupObjects = 5019;

        public const int ObjectStoreUI_ModifyObjects_Merge = 5020;

        public const int ObjectStoreUI_ModifyObjects_RemoveFromGroup = 5021;

        public const int ObjectStoreUI_ModifyObjects_RemoveTag = 5022;

        public const int ObjectStoreUI_ModifyObjects_Rename = 5023;

        public const int ObjectStoreUI_ModifyObjects_SetColor = 5024;

        public const int ObjectStoreUI_ModifyObjects_Split = 5025;

        public const int ObjectStoreUI_ModifyObjects_SplitIntoComponents = 5026;

        public const int ObjectStoreUI_ModifyObjects_DeleteAllObjects = 5027;

        public const int ObjectStoreUI_ModifyObjects_ImportSurface = 5028;

        public const int ObjectStoreUI_ModifyObjects_ExportSurface = 5029;

        public const int ObjectStoreUI_ModifyObjects_TransformSurface = 5030;

        public const int ObjectStoreUI_ModifyObjects_TraceConversion = 5031;

        public const int ObjectStoreUI_ModifyObjects_Settings = 5032;

        public const int ObjectStoreUI_ShareObjects_ExportLabeledImage = 5033;

        public const int ObjectStoreUI_ShareObjects_ExportObjects = 5034;

        public const int ObjectStoreUI_ShareObjects_ImportObjects = 5035;

        public const int ObjectStoreUI_SelectedFeatures = 5036;

        public const int ObjectStoreUI_CustomFeatures_GroupFeature = 5037;

        public const int ObjectStoreUI_CustomFeatures_SegmentFeature = 5038;

        public const int ObjectStoreUI_CustomFeatures_CommonFeature = 5039;

        /// <summary>
        /// RightPanel starts at 6000, with the Colocalization sub-entries at 6001 to 6004.
        /// </summary>
        public const int RightPanel_Colocalization = 6000;

        public const int RightPanel_Colocalization_ExportStatistics = 6001;

        public const int RightPanel_Colocalization_CreateColocChannel = 6002;

        public const int RightPanel_Colocalization_DefineColocalizedVoxels = 6003;

        public const int RightPanel_Colocalization_BackgroundCorrection = 6004;

        public const int RightPanel_ColorPalette = 6005;

        public const int RightPanel_Histogram = 6006;

        public const int RightPanel_History = 6007;

        public const int RightPanel_Info = 6008;

        /// <summary>
        /// This entry is 6010 while Info is 6008, so 6009 has no name in this class. IsValid still
        /// reports 6009 as valid.
        /// </summary>
        public const int RightPanel_Navigator = 6010;

        public const int RightPanel_Palettes = 6011;

        public const int RightPanel_Wellpicker = 6012;

        public const int RightPanel_ZoomSlider = 6013;

        /// <summary>
        /// The last two ColorPalette entries, at 6015 and 6016, come after ZoomSlider, away from
        /// ColorPalette at 6005.
        /// </summary>
        public const int RightPanel_ColorChannelVisible = 6014;

        public const int RightPanel_ColorPalette_ImportExport = 6015;

        public const int RightPanel_ColorPalette_TransferToAll = 6016;

        /// <summary>
        /// LeftPanel uses 7000 to 7009, with the DLTrainer sub-entries at 7001 to 7006.
        /// </summary>
        public const int LeftPanel_DLTrainer = 7000;

        public const int LeftPanel_DLTrainer_DrawingOverlapExplanation = 7001;

        public const int LeftPanel_DLTrainer_MenuPanel = 7002;

        public const int LeftPanel_DLTrainer_Classes = 7003;

        public const int LeftPanel_DLTrainer_RunCoreTraining = 7004;

        public const int LeftPanel_DLTrainer_Summary = 7005;

        public const int LeftPanel_DLTrainer_RunTraining = 7006;

        public const int LeftPanel_ObjectClassification = 7007;

        public const int LeftPanel_ObjectClassificationFeatureSets = 7008;

        public const int LeftPanel_MachineLearningPalette = 7009;

        /// <summary>
        /// The Dialog block runs from 8000 to 8035 with no gaps. The next free value in it is 8036.
        /// </summary>
        public const int Dialog_AuditTrail = 8000;

        public const int Dialog_AviExporterDialog = 8001;

        public const int Dialog_BleachCorrection = 8002;

        public const int Dialog_BleachCorrection_ExponentialFittingParameter = 8003;

        public const int Dialog_CustomMultiSelectionDialog = 8004;

        public const int Dialog_Defragmentation = 8005;

        public const int Dialog_ScopeFusion = 8006;

        public const int Dialog_EditStructure = 8007;

        public const int Dialog_ExtendedFocusDialog = 8008;

        public const int Dialog_FileBrowser = 8009;

        public const int Dialog_GradientEditor = 8010;

        public const int Dialog_GradientManager = 8011;

        public const int Dialog_Inventory = 8012;

        public const int Dialog_IntensityProfiler = 8013;

        public const int Dialog_Pixelsize = 8014;

        public const int Dialog_TaskMonitor = 8015;

        public const int Dialog_TrackEditor = 8016;

        public const int Dialog_WorkspaceEditor = 8017;

        public const int Dialog_TileSorter = 8018;

        public const int Dialog_PluginManager = 8019;

        public const int Dialog_ScriptingEditor = 8020;

        public const int Dialog_MultiformatExporterDialog = 8021;

        public const int Dialog_WellplateEditor = 8022;

        public const int Dialog_PersonalWebView = 8023;

        public const int Dialog_GalraTra = 8024;

        public const int Dialog_Snapshots = 8025;

        public const int Dialog_ColorAutoExposureAutoColorConfig = 8026;

        public const int Dialog_AutoColorForAllImageSets = 8027;

        public const int Dialog_AutoColorAcrossAllImageSets = 8028;

        /// <summary>
        /// This sub-entry of WorkspaceEditor is 8029, far from its parent at 8017, because new
        /// entries take the next free number in the block.
        /// </summary>
        public const int Dialog_WorkspaceEditor_NewWorkspace = 8029;

        public const int Dialog_Aggregation_Window = 8030;

        public const int Dialog_Aggregation_Window_Export = 8031;

        public const int Dialog_CopilotIntegration = 8032;

        public const int Dialog_AITraining = 8033;

        public const int Dialog_UploadDLDataToCloud = 8034;

        public const int Dialog_UploadDLDataToCloudSucceeded = 8035;

        /// <summary>
        /// Viewer uses 9000 to 9006. The InfoViewer entries 9003 and 9004 follow ProjectionViewer
        /// at 9002 instead of sitting next to MetadataViewer at 9001.
        /// </summary>
        public const int Viewer_ImageStackViewer = 9000;

        public const int Viewer_MetadataViewer = 9001;

        public const int Viewer_ProjectionViewer = 9002;

        public const int Viewer_MetadataViewer_InfoViewer = 9003;

        public const int Viewer_MetadataViewer_InfoViewer_Scopes = 9004;

        public const int Viewer_GalleryViewer = 9005;

        public const int Viewer_WellViewer = 9006;

        /// <summary>
        /// From here on, the block size grows to 1000 per prefix past 9999, with Tools at 10000 to
        /// 10008.
        /// </summary>
        public const int Tools_DrawObject = 10000;

        public const int Tools_Loupe = 10001;

        public const int Tools_MagicWand = 10002;

        public const int Tools_Measure = 10003;

        public const int Tools_MoveObject = 10004;

        public const int Tools_PlaceObject = 10005;

        public const int Tools_Track = 10006;

        public const int Tools_TraceTool = 10007;

        public const int Tools_SelectTool = 10008;

        /// <summary>
        /// General uses 11000 to 11006.
        /// </summary>
        public const int General_Ui = 11000;

        public const int General_Scalebar = 11001;

        public const int General_Colorbar = 11002;

        public const int General_IntroductionLicense = 11003;

        public const int General_OnlineUpdate = 11004;

        public const int General_Info_CZI = 11005;

        public const int General_StartPage = 11006;

        /// <summary>
        /// VR uses 12000 to 12015, with Panels sub-entries at 12004 to 12013 and Preferences
        /// sub-entries after them.
        /// </summary>
        public const int VR_StartPage = 12000;

        public const int VR_Viewer = 12001;

        public const int VR_Viewer_ExportScreenshots = 12002;

        public const int VR_Panels = 12003;

        public const int VR_Panels_Collaboration = 12004;

        public const int VR_Panels_Collaboration_SessionWizzard = 12005;

        public const int VR_Panels_Bookmarks = 12006;

        public const int VR_Panels_Lighting = 12007;

        public const int VR_Panels_OpacitySettings = 12008;

        public const int VR_Panels_Settings = 12009;

        public const int VR_Panels_Speech = 12010;

        public const int VR_Panels_Movie = 12011;

        public const int VR_Panels_MovieExport = 12012;

        public const int VR_Panels_Surface = 12013;

        public const int VR_Preferences = 12014;

        public const int VR_Preferences_Collaboration = 12015;

        /// <summary>
        /// Converter uses 13000 and 13001.
        /// </summary>
        public const int Converter_Introduction = 13000;

        public const int Converter_ImportExport_AutomaticImport = 13001;

        /// <summary>
        /// This is the single entry of the 14000 block and the highest value in the class.
        /// </summary>
        public const int CalneraSystemCheck = 14000;

        /// <summary>
        /// Any positive integer passes, including numbers not named here. For example, 6009 and
        /// 99999 return true, while 0 and -5 return false.
        /// </summary>
        public static bool IsValid(int helpId)
        {
            return helpId > Undefined;
        }
    }
}
