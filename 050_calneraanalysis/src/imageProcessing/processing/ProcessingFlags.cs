/*
 * Bit flags for processing; each value is a distinct power of two, so flags combine, for example
 * SinglePlane | Tiled gives 9.
 */
using System;

namespace calnera.analysis.imageProcessing.processing
{
    [Flags]
    public enum ProcessingFlags
    {
        None = 0,
        SinglePlane = 1,
        SingleFrame = 2,
        PlaneWise = 4,
        Tiled = 8,
        Preview = 16
    }
}
