/*
 * Three color range adaptation choices; None is 0 and the default.
 */
namespace calnera.analysis.imageProcessing.filters
{
    public enum ColorRangeAdaptationMode { None, Custom, Maximized };
}
