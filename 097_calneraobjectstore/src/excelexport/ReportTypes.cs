/*
 * Lists the report layouts that ObjectExportJobHelper dispatches on. The extra names on the last
 * lines are aliases that share a main member's value, so a switch treats each alias exactly like
 * that member.
 */
namespace calnera.objectstore.excelexport
{
    public enum ReportTypes
    {
        Undefined = 0,
        Simple = 1,
        SimpleWithSummary = 2,
        SummaryOnly = 3,
        Track = 4,
        TrackInSeconds = 5,
        MasterDetails = 6,
        MasterSingleDetails = 7,
        SingleTable = Simple, SingleTableWithSummary = SimpleWithSummary, StatisticPerTrack = Track, StatisticPerTrackAsTime = TrackInSeconds, MasterDetailsCombined = MasterSingleDetails,
        MainAndDetailFeatures = MasterDetails, DetailFeaturesWithMainFeatures = MasterDetails, DetailFeaturesFlat = MasterSingleDetails
    }
}
