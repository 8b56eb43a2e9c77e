using Microsoft.Extensions.Logging;

namespace calnera.analysisui;

/// <summary>
/// Tag-to-EventId mapping of the analysis UI's log events (as the analysis core's AnalysisEventIds).
/// </summary>
public static class UiEventIds
{
    public const string Prefix = "AUI";
    public const int Offset = 31000000;

    // Aggregation window
    public static EventId AnalysisUi_AggregationWindowOpen => Get("AUI1001");
    public static EventId AnalysisUi_AggregationWindowClose => Get("AUI1002");
    public static EventId AnalysisUi_AggregationWindowViewerChanged => Get("AUI1003");
    public static EventId AnalysisUi_AggregationWindowStoreChanged => Get("AUI1004");

    private static EventId Get(string name) => new EventId(int.Parse(name[Prefix.Length..]) + Offset, name);
}
