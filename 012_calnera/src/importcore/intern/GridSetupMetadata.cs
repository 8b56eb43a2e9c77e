/*
 * Holds public fields that describe a tile grid: its size, starting corner, scan order, meander
 * scanning, row and column displacement, and whether the first tile is centered. It has no
 * behaviour.
 */
using System.Reflection;

namespace importcore.intern
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class GridSetupMetadata
    {
        public int Rows;
        public int Columns;
        public bool StartFromTop;
        public bool StartFromLeft;
        public bool IterateColumnsFirst;
        public bool UseMeanderScan;
        public int RowDisplacement;
        public int ColumnDisplacement;
        public bool FirstTileCentered;
    }
}
