/*
 * Maps short text tags to logging EventIds, with one static property per logged situation, grouped
 * by area. Every property passes its tag to Get, which keeps the tag as the EventId name and
 * derives the numeric id from the digits after the prefix plus a fixed offset. The leading digit
 * of each tag number separates the groups, so ids of different areas stay apart as long as each
 * group stays below a thousand entries.
 */
using Microsoft.Extensions.Logging;

#nullable disable
#pragma warning restore CS1591
namespace calnera.analysis;

/// <summary>
/// Tag-to-EventId mapping for analysis AnalysisCore EventIds.
/// </summary>
public static class AnalysisEventIds
{
    /// <summary>
    /// Only its length is used: Get skips that many characters without comparing them, so each tag
    /// needs three leading characters followed by digits alone.
    /// </summary>
    public const string Prefix = "AAF";
    /// <summary>
    /// Added to each parsed tag number, placing every id of this class at or above thirty million;
    /// for example 1001 becomes 30001001.
    /// </summary>
    public const int Offset = 30000000;

    // AnalysisCore: 30 000 000 - 30 010 000
    public static EventId AnalysisCore_InvalidOperationState => Get("AAF1001");
    /// <summary>
    /// Each property builds a new EventId value on every read rather than caching one; the result
    /// depends only on the tag, so repeated reads give the same id and name.
    /// </summary>
    public static EventId AnalysisCore_OperationException => Get("AAF1002");
    public static EventId AnalysisCore_VoxelStorageRead64 => Get("AAF1003");
    public static EventId AnalysisCore_VoxelStorageReadArray => Get("AAF1004");
    public static EventId AnalysisCore_VoxelStorageReadRgb => Get("AAF1005");
    public static EventId AnalysisCore_OperationNameTooLong => Get("AAF1006");
    public static EventId AnalysisCore_ConfigOperationFailed => Get("AAF1007");
    public static EventId AnalysisCore_RunOperationFailed => Get("AAF1008");
    public static EventId AnalysisCore_CreateOutputStoragesError => Get("AAF1009");
    public static EventId AnalysisCore_OperationNoLongerInHistory => Get("AAF1010");
    public static EventId AnalysisCore_BatchAnalysisJobFailed => Get("AAF1011");
    public static EventId AnalysisCore_MultipleUndosRequired => Get("AAF1012");

    // AiSupport
    public static EventId AiSupport_InitFailed => Get("AAF2001");
    /// <summary>
    /// AiSupport tags begin with 2, giving ids from 30002001 upward.
    /// </summary>
    public static EventId AiSupport_InitTimeout => Get("AAF2002");
    public static EventId AiSupport_MetaDataDirectoryMissing => Get("AAF2003");
    public static EventId AiSupport_GetModelException => Get("AAF2004");
    public static EventId AiSupport_GetModelVersionFailed => Get("AAF2005");
    public static EventId AiSupport_DeleteModelFailed => Get("AAF2006");
    public static EventId AiSupport_AccessingModelFailed => Get("AAF2007");
    public static EventId AiSupport_DownloadingModelFailed => Get("AAF2008");
    public static EventId AiSupport_CleaningModelFailed => Get("AAF2009");
    public static EventId AiSupport_CreateContainerFailed => Get("AAF2010");
    public static EventId AiSupport_ClearContainerCacheFailed => Get("AAF2011");
    public static EventId AiSupport_InvalidRemoteDockerUrl => Get("AAF2012");
    public static EventId AiSupport_StopCachingFactoryFailed => Get("AAF2013");
    public static EventId AiSupport_StopQueueFailed => Get("AAF2014");
    public static EventId AiSupport_StopContainerFailed => Get("AAF2015");

    // Operations.Classifier
    public static EventId OperationsClassifier_NoTrainingFeatures => Get("AAF3001");
    public static EventId OperationsClassifier_TrainingJobFailed => Get("AAF3002");
    public static EventId OperationsClassifier_AutoTrainingJobFailed => Get("AAF3003");
    public static EventId OperationsClassifier_LoadFeatureSetFailed => Get("AAF3004");
    public static EventId OperationsClassifier_ClassifierBasedLabelerFailed => Get("AAF3005");
    public static EventId OperationsClassifier_IlastikFilterPreviewFailed => Get("AAF3006");
    public static EventId OperationsClassifier_IlastikSegmentationPreviewFailed => Get("AAF3007");
    public static EventId OperationsClassifier_IlastikTrainingFailed => Get("AAF3008");
    public static EventId OperationsClassifier_PredictProbabilitiesFailed => Get("AAF3009");

    // Operations.DeepLearning
    public static EventId OperationsDL_CellposeRunnerFailed => Get("AAF4001");
    public static EventId OperationsDL_CellposeSegmentationPreviewFailed => Get("AAF4002");
    public static EventId OperationsDL_CellposeSegmentationProcessorFailed => Get("AAF4003");
    public static EventId OperationsDL_RemoveTempModelFailed => Get("AAF4004");
    public static EventId OperationsDL_ImageToImageOperationFailed => Get("AAF4005");
    public static EventId OperationsDL_ImageToImageRunnerFailed => Get("AAF4006");
    public static EventId OperationsDL_SegmentationLabelerFailed => Get("AAF4007");
    public static EventId OperationsDL_ExtractModelFailed => Get("AAF4008");

    // Operations.Python
    public static EventId OperationsPython_PythonOperationFailed => Get("AAF5001");
    public static EventId OperationsPython_PythonOperationUnknownResult => Get("AAF5002");

    // Operations.RegionGrowing
    public static EventId OperationsRegionGrowing_RegionGrowingPreviewFailed => Get("AAF6001");
    public static EventId OperationsRegionGrowing_SeededIntensityBasedLabelerFailed => Get("AAF6002");
    public static EventId OperationsRegionGrowing_SeededSegmentationPreviewFailed => Get("AAF6003");

    // Operations.Tracing
    public static EventId OperationsTracing_SpineTracerPreviewFailed => Get("AAF7001");
    public static EventId OperationsTracing_App2BasedTracingFailed => Get("AAF7002");

    // Segmentations
    public static EventId Segmentations_SegmenterPreviewFailed => Get("AAF8001");
    public static EventId Segmentations_ImagePreviewFailed => Get("AAF8002");
    public static EventId Segmentations_IntensityBasedLabelerFailed => Get("AAF8003");
    public static EventId Segmentations_RgbBasedLabelerFailed => Get("AAF8004");
    public static EventId Segmentations_IntensityThresholdPreviewFailed => Get("AAF8005");
    public static EventId Segmentations_PerformanceAnalyzer => Get("AAF8006");

    // Operation.Objects.Features.Aggregation
    public static EventId OperationsObjects_AggregateFeatureConfigFailed => Get("AAF9001");

    #region private helpers

    /// <summary>
    /// Slices off the first Prefix.Length characters, parses the rest as an int and adds Offset:
    /// "AAF2012" gives 2012 + 30000000 = 30002012, with name "AAF2012". A tag whose remainder is
    /// not a plain integer makes int.Parse throw a FormatException when the property is read.
    /// </summary>
    private static EventId Get(string name) => new EventId(int.Parse(name[Prefix.Length..]) + Offset, name);

    #endregion
}
