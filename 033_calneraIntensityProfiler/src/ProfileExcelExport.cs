/*
 * Bundles exported profile series with channel and geometry counts, axis flags, a float flag and a
 * unit symbol.
 */
using System.Collections.Generic;

namespace calnera.IntensityProfiler;

internal struct ProfileExcelExport
{
    public List<SeriesExcelExport> series;

    public int numberOfChannels;
    public int numberOfGeometries;

    public bool xDisplayed;
    public bool yDisplayed;
    public bool floatValues;
    public string unitSymbol;
}
