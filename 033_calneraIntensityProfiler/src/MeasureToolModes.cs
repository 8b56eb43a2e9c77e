/*
 * Enumerates measure tool modes: none, intensity with distance, intensity alone, and distance
 * alone.
 */
namespace calnera.IntensityProfiler;

internal enum MeasureToolModes
{
    None,
    IntensityDistance,
    Intensity,
    Distance
}
