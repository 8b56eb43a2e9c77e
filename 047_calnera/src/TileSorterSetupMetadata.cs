/*
 * Plain data classes for tile sorting settings: grid layout, overlap, per-tile plane shift
 * corrections and the tile item provider settings, with TileSorterSetupMetadata as the root
 * object.
 */
using System;

class PlaneShiftPair
{
    public int TileIdx;
    public int PlaneShiftCorrection;
}

class GridSetupMetadata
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

class TileSorterSetupMetadata
{
    public int Version;
    public TileItemProviderMetadata TileItemProviderMetadata;
    public GridSetupMetadata GridSetupMetadata;
    public TileSorterMode Mode;
    public bool DisableGridMode;
    public int OverlapX;
    public int OverlapY;
    public PlaneShiftPair[] PlaneShift;
    public bool TilesInFrames;

    public TileSorterSetupMetadata()
    {
        // TileItemProviderMetadata, GridSetupMetadata and PlaneShift stay null until a caller
        // assigns them.
        Version = 2;
        DisableGridMode = false;
        OverlapX = 0;
        OverlapY = 0;
        TilesInFrames = false;
    }
}
