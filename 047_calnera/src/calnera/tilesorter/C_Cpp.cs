/*
 * Declares the shared types of tile sorting: the sorter and tile-source mode enums, a grid-change
 * callback, factory and disposal interfaces for tile sources, a value bundle of stitching
 * parameters, an alignment job holding its problem, handler and range, and the TileSortHandler
 * interface. No member here has a body. TileSortHandler is the contract through which other code
 * reads and writes per-tile position, rotation and plane-shift data, addressed by frame and plane,
 * and saves or restores whole position sets under a storage tag.
 */
using System;
using System.Drawing;

using calnera.ImageAbstraction;
using calnera.alignment;
using calnera.browser.gallery;
using calnera.browser.jobs;

internal enum TileSorterMode
{
    Manual,
    Grid,
    Alignment
}

internal enum TileSourceMode
{
    Default,
    ContinousTilesInPlanes,
    TilesInFrames,
    TilesInPlanesOfFrame,
    TilesInScopes
}

namespace calnera.tilesorter
{
    public delegate void GridParameterChangedEventHandler(GridDescriptor sender);
}

namespace calnera.browser
{
    public interface TileItemFactory
    {
        TileItem createTileItem(GalleryItemReference iref);
    }

    public interface DisposableTileSourceAdapter
    {
        void dispose();
    }

    /// <summary>
    /// Plain value type, so each assignment or argument pass copies every field.
    /// </summary>
    internal struct StitchTileParameters
    {
        public Document workingDocument;

        public FramePlaneRange range;

        public string targetFilePath;

        public string targetScopeId;

        public string targetScopeName;

        public bool newFile;

        public bool overwriteScope;

        public bool autoDeleteSourceFile;

        public int targetFrameOffset;

        public int targetPlaneOffset;

        public bool removeXyOffset;

        public bool usePreprocessedData;

        public double targetPixelSizeX;

        public double targetPixelSizeY;

        public double targetPixelSizeZ;

        public PixelType targetPixelType;
    }

    internal class AlignPlanesJob : DocumentJob
    {
        private AlignmentProblem m_alignmentProblem;

        private TileSortHandler m_tileSortHandler;

        private FramePlaneRange m_range;
    }
}
namespace calnera.browser
{
    internal interface TileSortHandler
    {
        uint CurrentPlaneTileCount { get; }

        GalleryItemCollection CurrentPlaneTiles { get; }

        uint CurrentFrame { get; }

        uint CurrentPlane { get; }

        FramePlaneRange CurrentPlaneRange { get; }

        FramePlaneRange CurrentFrameRange { get; }

        FramePlaneRange AllPlanesRange { get; }

        bool PlaneProjectionActive { get; }

        GalleryItemCollection getPlaneTiles(uint frame, uint plane);

        /// <summary>
        /// Declared alongside endBulkTilePositionUpdate; the interface itself does not enforce that
        /// the two calls are paired.
        /// </summary>
        void startBulkTilePositionUpdate();

        void endBulkTilePositionUpdate();

        void removeTilePositions();

        void setTilePosition(GalleryItemReference item, Point pos);

        Point getTilePosition(GalleryItemReference item);

        int getTileRotation(GalleryItemReference item);

        void setTileRotation(GalleryItemReference item, int angle);

        int getTilePlaneShiftCorrection(GalleryItemReference item);

        void setTilePlaneShiftCorrection(GalleryItemReference item, int shift);

        /// <summary>
        /// Saved position sets are keyed by storage tag, frame and plane; the removeSavedPositions
        /// overloads drop key parts from the right, down to no key at all.
        /// </summary>
        void savePositions(string storageTag, uint frame, uint plane);

        void restorePositions(string storageTag, uint frame, uint plane);

        void removeSavedPositions(string storageTag, uint frame, uint plane);

        void removeSavedPositions(string storageTag);

        void removeSavedPositions();

        bool existsSavedPositions(string storageTag, uint frame, uint plane);

        bool preprocessTileData(FramePlaneRange framePlaneRange);

        Document getDocument();

        event EventHandler CurrentVisiblePlaneChanged;
    }
}
