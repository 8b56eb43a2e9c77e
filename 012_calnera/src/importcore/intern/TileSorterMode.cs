/*
 * Declares two internal enumerations naming tile sorting choices and tile source arrangements,
 * numbered from zero in declaration order.
 */
using System.Reflection;

namespace importcore.intern
{
    [Obfuscation]
    internal enum TileSorterMode
    {
        Manual,
        Grid,
        Alignment
    };

    [Obfuscation]
    internal enum TileSourceMode
    {
        Default,
        ContinousTilesInPlanes,
        TilesInFrames,
        TilesInPlanesOfFrame,
        TilesInScopes
    }
}
