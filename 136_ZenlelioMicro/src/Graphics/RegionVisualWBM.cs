/*
 * Renders collections of lines, circles, rectangles, polygons, points, texts and crack regions
 * into one reused WriteableBitmap, and hit-tests polygon and crack region shapes against a point.
 * InternalRender makes sure the bitmap exists, and RenderAll locks it and wraps its back buffer in
 * a polyline painter. GDIRenderShapes then walks the shape collections, culls each one against the
 * viewport and hands it to a per-type renderer that maps scene coordinates to bitmap pixels
 * through RenderScaleInfo. Crack regions become point polygons through a native converter when the
 * class factory supplies one, otherwise through a managed converter chosen by zoom level. A points
 * buffer sized from the previous render, the stack panel text position and a list of hilited boxes
 * are state carried between these calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Native.Interfaces;

using MediaColor = System.Windows.Media.Color;
using MediaPoint = System.Windows.Point;
using Point = System.Drawing.Point;

using Convert = System.Convert;
using HiliteInformation2 = Zenlelio.Micro.Graphics.Interfaces.HiliteInformation2;
using Math = System.Math;
using Stopwatch = System.Diagnostics.Stopwatch;
using StringBuilder = System.Text.StringBuilder;
using TimeSpan = System.TimeSpan;
using VariantTimePack = System.UInt16;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Keeps one WriteableBitmap per instance and draws into it through a polyline painter. The DPI
    /// values passed to the constructor go to the base class and are used both for creating the
    /// bitmap and for converting text point sizes to pixels.
    /// </summary>
    internal class RegionVisualWBM : RegionVisualBase
    {
        #region CracksToPolygon
        /// <summary>
        /// Contract for turning one crack region into a polygon in bitmap pixels, written into the
        /// shared buffer; pointsCnt is the number of leading buffer entries that are valid, and 0
        /// means nothing could be produced.
        /// </summary>
        private interface ICracksToPolygon
        {
            void GeneratePolygon(ICrackRegion crackRegion, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, MediaPoint point, out int pointsCnt);
        }
        /// <summary>
        /// Adapter over the native converter. The only way to get an instance is
        /// CreateCracksToPolygonNative, so the wrapped converter is never null once created.
        /// </summary>
        private class CracksToPolygonNative : ICracksToPolygon
        {
            private Zenlelio.Micro.Native.Interfaces.ICracksToPolygon cracks2PolygonNative;
            private CracksToPolygonNative() { }
            private CracksToPolygonNative(Zenlelio.Micro.Native.Interfaces.ICracksToPolygon cracks2Polygon) { cracks2PolygonNative = cracks2Polygon; }
            /// <summary>
            /// Returns null when the application service provider has no class factory or the
            /// factory yields no converter; InitCracksToPolygon then falls back to the managed
            /// implementation.
            /// </summary>
            public static ICracksToPolygon? CreateCracksToPolygonNative()
            {
                Zenlelio.Micro.Interfaces.IClassFactoryService? factory = ApplicationServiceProvider.Instance.TryGetService<Zenlelio.Micro.Interfaces.IClassFactoryService>();
                if (factory != null)
                {
                    Zenlelio.Micro.Native.Interfaces.ICracksToPolygon? cracks2Polygon = factory.CreateCracksToPolygon();
                    if (cracks2Polygon != null)
                    {
                        return new CracksToPolygonNative(cracks2Polygon);
                    }
                }
                return null;
            }

            /// <summary>
            /// Asks the region for its packed cracks limited to the viewport, then lets the native
            /// code convert them to bitmap points in one pass. On failure it grows the buffer and
            /// retries once, and a second failure yields an empty polygon.
            /// </summary>
            public void GeneratePolygon([DisallowNull] ICrackRegion crackRegion, [DisallowNull] RenderScaleInfo renderScaleInfo, [DisallowNull] PointsBufferHelper bufferHelper, MediaPoint offset, out int pointsCnt)
            {
                ushort[]? crackArray = null;
                int cracksCount = 0;
                int cracksCnt = 0;
                // The ViewPort is shifted into the coordinates of the crack region.
                Rect cracksViewPort = renderScaleInfo.ViewPort;
                // Subtracting the offset moves the viewport into the region's own coordinates,
                // which lack the collection offset. For example, viewport X 500 with offset X 100
                // queries cracks from X 400 onward.
                cracksViewPort.X -= offset.X;
                cracksViewPort.Y -= offset.Y;
                bool bRet = crackRegion.GetCracks(ref crackArray, ref cracksCount, cracksViewPort, new System.Windows.Size(renderScaleInfo.BmPixelWidthScale, renderScaleInfo.BmPixelHeightScale));
                if (!bRet || crackArray == null || cracksCount == 0)
                {
                    pointsCnt = 0;
                    return;
                }
                // The start is shifted by the offset, so the native conversion works in scene
                // coordinates before it subtracts the viewport origin and applies the scale passed
                // with it.
                PointDouble start = new PointDouble(crackRegion.StartPosition.X + offset.X, crackRegion.StartPosition.Y + offset.Y);
                // bufferHelper.PointsCount is the array length, which tells the native code how
                // much room it has, not how many points are valid.
                bRet = cracks2PolygonNative.CrackToPolygon(crackArray, cracksCount, ref start, renderScaleInfo.BmPixelWidthScale, renderScaleInfo.BmPixelHeightScale, renderScaleInfo.ViewPort.X, renderScaleInfo.ViewPort.Y, bufferHelper.PointsArray, bufferHelper.PointsCount, ref cracksCnt);
                if (!bRet)
                {
                    // Ensure buffer of correct size and try again.
                    bufferHelper.EnsureSize(cracksCnt);
                    bRet = cracks2PolygonNative.CrackToPolygon(crackArray, cracksCount, ref start, renderScaleInfo.BmPixelWidthScale, renderScaleInfo.BmPixelHeightScale, renderScaleInfo.ViewPort.X, renderScaleInfo.ViewPort.Y, bufferHelper.PointsArray, bufferHelper.PointsCount, ref cracksCnt);
                }
                // Both attempts failed, so the caller receives an empty polygon and skips drawing
                // or hit-testing it.
                if (!bRet)
                {
                    pointsCnt = 0;
                    return;
                }
                // Called again on success so that LargestSizeEnsured records this count for
                // presizing the next render's buffer. When the array is already large enough, the
                // call changes nothing else.
                bufferHelper.EnsureSize(cracksCnt);
                pointsCnt = cracksCnt;
            }
        }
        /// <summary>
        /// Managed converter used when no native one is available. It reads the region's cracks
        /// into a ContourInfo with the start shifted by the offset, then converts them at a
        /// resolution picked from the current scale.
        /// </summary>
        private sealed class CracksToPolygonStandard : ICracksToPolygon
        {
            public void GeneratePolygon(ICrackRegion crackRegion, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, MediaPoint offset, out int pointsCnt)
            {
                ContourInfo crackInfo = new ContourInfo();
                crackInfo.Start = crackRegion.StartPosition;
                crackInfo.Start.Offset(offset.X, offset.Y);
                crackRegion.GetCracks(ref crackInfo.PackedCracks, ref crackInfo.CracksCount, renderScaleInfo.ViewPort, new System.Windows.Size(renderScaleInfo.BmPixelWidthScale, renderScaleInfo.BmPixelHeightScale));
                CracksToPolygon(crackInfo, renderScaleInfo, bufferHelper, out pointsCnt);
            }
            #region Crack rendering thingys  ================================================================ //

            private static void CracksToPolygon(ContourInfo contourInfo, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, out int pointsCnt)
            {
                // The larger of the two scales decides the detail level. At 0.8 or more every
                // direction change becomes a point; below 0.2 cracks are read four at a time;
                // otherwise every crack is read but points that land on the same pixel are
                // dropped. For example, scale 0.5 selects CracksToPolygonSkip.
                double pixelworks = Math.Max(renderScaleInfo.BmPixelWidthScale, renderScaleInfo.BmPixelHeightScale);
                if (pixelworks >= 0.8)
                {
                    CracksToPolygonFullRes(contourInfo, renderScaleInfo, bufferHelper, out pointsCnt);
                }
                else if (pixelworks < 0.2)
                {
                    CracksToPolygonSkip4(contourInfo, renderScaleInfo, bufferHelper, out pointsCnt);
                }
                else
                {
                    CracksToPolygonSkip(contourInfo, renderScaleInfo, bufferHelper, out pointsCnt);
                }
            }
            /// <summary>
            /// Converts the cracks to a polygon crack by crack. A point is added wherever the crack direction changes.
            /// </summary>
            private static void CracksToPolygonFullRes(ContourInfo contourInfo, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, out int pointsCount)
            {
                // At most one point per crack plus the final end point is written, so CracksCount
                // + 1 entries always suffice.
                bufferHelper.EnsureSize(contourInfo.CracksCount + 1);
                Point[] pointsArray = bufferHelper.PointsArray;
                // The start is truncated to whole crack units because each crack moves the
                // position by exactly one unit.
                Point pos = new Point((int)contourInfo.Start.X, (int)contourInfo.Start.Y);
                // NoCrack as the initial previous code makes the first real crack emit the start
                // point.
                CrackCode crackCodeLast = CrackCode.NoCrack;
                int pointsIndex = 0;
                for (int i = 0; i < contourInfo.CracksCount; i++)
                {
                    CrackCode crackCode = RegionVisualBase.GetCrackNoFromPackedCrack(i, contourInfo.PackedCracks);
                    if (crackCode != crackCodeLast)
                    {
                        // The point is recorded before moving, so it marks the corner where the
                        // previous run ended. Trace: from (0,0) with cracks E, E, S, points are
                        // (0,0) at the first E and (2,0) at the S, and the end point (2,1) follows
                        // the loop.
                        pointsArray[pointsIndex++] = TransformToBitmapCoords(renderScaleInfo, pos);
                    }
                    // Codes other than the four directions leave the position unchanged but still
                    // count as a direction change for the next crack.
                    switch (crackCode)
                    {
                        case CrackCode.E:
                            pos.X += 1;
                            break;
                        case CrackCode.W:
                            pos.X -= 1;
                            break;
                        case CrackCode.N:
                            pos.Y -= 1;
                            break;
                        case CrackCode.S:
                            pos.Y += 1;
                            break;
                    }
                    crackCodeLast = crackCode;
                }
                // The position after the last crack is added so the last run is part of the
                // polygon; pointsCount is the number of points written.
                pointsArray[pointsIndex++] = TransformToBitmapCoords(renderScaleInfo, pos);
                pointsCount = pointsIndex;
            }
            /// <summary>
            /// Converts the cracks to a polygon four cracks at a time, using a lookup table for the movement of each crack byte.
            /// A point is added only where the position in the bitmap changes. The polygon is closed with the start point.
            /// </summary>
            private static void CracksToPolygonSkip4(ContourInfo contourInfo, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, out int pointsCount)
            {
                // One start point, at most one point per group of four cracks and one closing
                // point, hence CracksCount / 4 + 2.
                bufferHelper.EnsureSize(contourInfo.CracksCount / 4 + 2);
                Point[] pointsArray = bufferHelper.PointsArray;
                Point pos = new Point((int)contourInfo.Start.X, (int)contourInfo.Start.Y);
                // The sentinel int.MinValue does not match any transformed point, so the first
                // group's point is always stored, even when it equals the start point in
                // pointsArray[0].
                Point lastPos = new Point(int.MinValue, int.MinValue);
                pointsArray[0] = TransformToBitmapCoords(renderScaleInfo, pos);
                int pointsIndex = 1;
                // Only whole groups of four are read. With 10 cracks, two groups (8 cracks) move
                // the position, and the polygon is then closed back to the start point.
                for (int i = 0; i < contourInfo.CracksCount / 4; i++)
                {
                    byte crackByte = RegionVisualBase.GetCrackByteFromPackedCrack(i, contourInfo.PackedCracks);
                    // Each byte holds four cracks, and the table gives their summed movement, so
                    // one addition replaces four switch steps.
                    CracksToPolygonStandard.CrackMovement movement = lookupTable.GetMovementForCrackByte(crackByte);
                    pos.X += movement.X;
                    pos.Y += movement.Y;
                    Point onePosPoint = TransformToBitmapCoords(renderScaleInfo, pos);
                    // Points are added only when the transformed pixel changes, which removes runs
                    // of groups that fall on the same bitmap pixel at small scales.
                    if (onePosPoint != lastPos)
                    {
                        pointsArray[pointsIndex++] = lastPos = onePosPoint;
                    }
                }
                // Repeats the first point so the point list ends where it began.
                pointsArray[pointsIndex++] = pointsArray[0];
                pointsCount = pointsIndex;
            }
            /// <summary>
            /// Converts the cracks to a polygon crack by crack. A point is added where the crack direction changes
            /// and the position in the bitmap differs from the last added point.
            /// </summary>
            private static void CracksToPolygonSkip(ContourInfo contourInfo, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, out int pointsCount)
            {
                // Same bound as the full resolution variant, because deduplication can only lower
                // the count of points written.
                bufferHelper.EnsureSize(contourInfo.CracksCount + 1);
                Point[] pointsArray = bufferHelper.PointsArray;
                Point pos = new Point((int)contourInfo.Start.X, (int)contourInfo.Start.Y);
                Point lastPos = new Point(int.MinValue, int.MinValue);
                CrackCode crackCodeLast = CrackCode.NoCrack;
                int pointsIndex = 0;
                for (int i = 0; i < contourInfo.CracksCount; i++)
                {
                    CrackCode crackCode = RegionVisualBase.GetCrackNoFromPackedCrack(i, contourInfo.PackedCracks);
                    if (crackCode != crackCodeLast)
                    {
                        Point onePosPoint = TransformToBitmapCoords(renderScaleInfo, pos);
                        // Drops points that map to the same pixel as the last stored one. With
                        // viewport origin 0 and scale 0.5, positions (10,4) and (11,4) both become
                        // (5,2), so the second is skipped.
                        if (onePosPoint != lastPos)
                        {
                            pointsArray[pointsIndex++] = lastPos = onePosPoint;
                        }
                    }
                    switch (crackCode)
                    {
                        case CrackCode.E:
                            pos.X += 1;
                            break;
                        case CrackCode.W:
                            pos.X -= 1;
                            break;
                        case CrackCode.N:
                            pos.Y -= 1;
                            break;
                        case CrackCode.S:
                            pos.Y += 1;
                            break;
                    }
                    crackCodeLast = crackCode;
                }
                // The end position is appended without the duplicate check, so the last point can
                // repeat the previous one.
                pointsArray[pointsIndex++] = TransformToBitmapCoords(renderScaleInfo, pos);
                pointsCount = pointsIndex;
            }

            /// <summary>
            /// Static and built once, because the movement for a given crack byte never changes.
            /// </summary>
            private static CracksLookupTable lookupTable = new CracksLookupTable();
            private sealed class CracksLookupTable
            {
                /// <summary>
                /// The movement in X and Y for each possible crack byte (four cracks), calculated once.
                /// </summary>
                private CrackMovement[] lookupTable;
                /// <summary>
                /// For each of the 256 byte values, places the value in a one-element packed array
                /// and decodes its four cracks with the same GetCrackNoFromPackedCrack used for
                /// single cracks, summing their east/west and north/south steps.
                /// </summary>
                public CracksLookupTable()
                {
                    lookupTable = new CrackMovement[256];
                    VariantTimePack[] crackByteAsPacked = new VariantTimePack[1];
                    for (VariantTimePack i = 0; i < 256; i++)
                    {
                        crackByteAsPacked[0] = i;
                        CrackMovement cm = new CrackMovement();
                        for (int bitPatternOffset = 0; bitPatternOffset < 4; bitPatternOffset++)
                        {
                            CrackCode cc = RegionVisualBase.GetCrackNoFromPackedCrack(bitPatternOffset, crackByteAsPacked);
                            switch (cc)
                            {
                                case CrackCode.E:
                                    cm.X++;
                                    break;
                                case CrackCode.W:
                                    cm.X--;
                                    break;
                                case CrackCode.N:
                                    cm.Y--;
                                    break;
                                case CrackCode.S:
                                    cm.Y++;
                                    break;
                            }
                        }
                        lookupTable[i] = cm;
                    }
                }

                /// <summary>
                /// A byte is always 0 to 255, so the lookup is always within the 256-entry table.
                /// </summary>
                public CrackMovement GetMovementForCrackByte(byte b)
                {
                    return lookupTable[b];
                }
            }

            /// <summary>
            /// Summed movement of four cracks; each component lies between -4 and 4, so sbyte is
            /// wide enough.
            /// </summary>
            private struct CrackMovement
            {
                public sbyte X;
                public sbyte Y;
            }
            #endregion
        }
        #endregion

        #region RenderOptions
        /// <summary>
        /// Render options for the different elements. For crack regions, polygons and circles there are
        /// limits of the bounding box size in bitmap pixels below which an element is not rendered or only rendered as bounding box.
        /// </summary>
        public struct RenderOptions
        {
            /// <summary>
            /// Each limit is compared with the larger side of the offset bounding box in bitmap
            /// pixels. At or below DoNotRender nothing is drawn, and at or below RenderBoundingBox
            /// only the box is drawn.
            /// </summary>
            public double BoundingBoxSizeCrackRegionDoNotRender;
            public double BoundingBoxSizeCrackRegionRenderBoundingBox;
            public double BoundingBoxSizePolygonDoNotRender;
            public double BoundingBoxSizePolygonRenderBoundingBox;
            public double BoundingBoxSizeCircleDoNotRender;
            public double BoundingBoxSizeCircleRenderBoundingBox;
            /// <summary>
            /// Sets every hide limit to 2 and every box limit to 5. Without this call all limits
            /// are 0, so only boxes of zero size would be skipped and no element would be reduced
            /// to its box.
            /// </summary>
            public void SetDefault()
            {
                BoundingBoxSizeCrackRegionDoNotRender = 2;
                BoundingBoxSizeCrackRegionRenderBoundingBox = 5;
                BoundingBoxSizePolygonDoNotRender = 2;
                BoundingBoxSizePolygonRenderBoundingBox = 5;
                BoundingBoxSizeCircleDoNotRender = 2;
                BoundingBoxSizeCircleRenderBoundingBox = 5;
            }
        }
        #endregion

        #region SinglePixelBitmap
        private sealed class SinglePixelBitmap
        {
            private Bitmap pixelBitmap;
            private System.Drawing.Color color;

            public SinglePixelBitmap()
            {
                pixelBitmap = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
                pixelBitmap.SetPixel(0, 0, color);
            }
        }
        #endregion

        #region WBM
        /// <summary>
        /// Holds the target bitmap across renders so it is replaced only when it can't be reused.
        /// </summary>
        private sealed class WBM
        {
            private WriteableBitmap wb;
            public WriteableBitmap Bitmap => wb;
            public void EnsureBitmap(int width, int height, double dpiX, double dpiY, out bool newlyCreated)
            {
                // A new bitmap is needed when none exists yet, when the calling thread does not
                // own the existing bitmap's dispatcher, or when the requested pixel size differs.
                if (wb == null
                    || (wb.Dispatcher != null && !wb.Dispatcher.CheckAccess())
                    || (wb.PixelWidth != width || wb.PixelHeight != height))
                {
                    // Pbgra32 is premultiplied 32-bit BGRA; no palette is needed for that format.
                    wb = new WriteableBitmap(width, height, dpiX, dpiY, PixelFormats.Pbgra32, null);
                    newlyCreated = true;
                }
                else
                {
                    // A reused bitmap still holds the previous frame, which is why the caller
                    // clears it when newlyCreated is false.
                    newlyCreated = false;
                }
            }
        }
        #endregion

        #region PerformanceInfo
        /// <summary>
        /// Filled only when the caller requests performance data. Crack timings are added with +=,
        /// so they sum over all collections of one render.
        /// </summary>
        private sealed class PerformanceInfo
        {
            public TimeSpan TotalRenderTime { get; set; }
            public TimeSpan RenderTimeCracks { get; set; }
            public TimeSpan Cracks2PolygonTime { get; set; }
            public int PointsBufferSize { get; set; }
            public TimeSpan CracksRenderTime { get; set; }
        }
        #endregion
        #region PointsBufferHelper
        /// <summary>
        /// Growable point array shared by the polygon and crack renderers within one render. It
        /// never shrinks, and callers read only the count they just wrote.
        /// </summary>
        internal class PointsBufferHelper
        {
            private Point[] points;
            private int largestSizeEnsured;
            public PointsBufferHelper()
            {
            }
            public PointsBufferHelper(int pointsCount)
            {
                points = new Point[pointsCount];
            }
            public Point[] PointsArray => points;
            /// <summary>
            /// Returns the array length, or 0 before any array exists, for example after the
            /// parameterless constructor.
            /// </summary>
            public int PointsCount
            {
                get
                {
                    if (points == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return points.Length;
                    }
                }
            }
            public int LargestSizeEnsured => largestSizeEnsured;
            /// <summary>
            /// Records the largest size ever requested, even when no growth is needed, so
            /// LargestSizeEnsured reflects the real demand of this render.
            /// </summary>
            public void EnsureSize(int pointsCount)
            {
                largestSizeEnsured = Math.Max(largestSizeEnsured, pointsCount);
                int currentPointsCount = this.PointsCount;
                if (currentPointsCount >= pointsCount)
                    return;
                // Growing allocates a fresh array and drops the old contents, so callers must fill
                // the buffer only after calling EnsureSize.
                points = null;
                points = new Point[pointsCount];
            }
        }

        /// <summary>
        /// Converter chosen once for all instances and used by both rendering and hit-testing.
        /// </summary>
        private static ICracksToPolygon cracksToPolygon;
        /// <summary>
        /// Runs before the first use of the class, so cracksToPolygon is set before any render or
        /// hit test.
        /// </summary>
        static RegionVisualWBM()
        {
            InitCracksToPolygon();
        }

        private static void InitCracksToPolygon()
        {
            ICracksToPolygon? c2p = CracksToPolygonNative.CreateCracksToPolygonNative();
            // The managed converter is the fallback when no native converter can be obtained.
            cracksToPolygon = c2p ?? new CracksToPolygonStandard();
        }
        #endregion
        #region RenderScaleInfo
        /// <summary>
        /// Per-render mapping from scene units to bitmap pixels: bitmap pixel = (scene coordinate -
        /// viewport origin) * scale.
        /// </summary>
        internal struct RenderScaleInfo
        {
            public uint WidthBitmap;
            public uint HeightBitmap;
            public Rect ViewPort;
            public double BmPixelWidthScale;
            public double BmPixelHeightScale;
        }
        #endregion

        #region HiliteItemInfo
        /// <summary>
        /// Pairs a region's hilite settings with its offset bounding box so the box can be drawn
        /// after all shapes.
        /// </summary>
        private struct HiliteItemInfo
        {
            public HiliteInformation2 HiliteInformation2;
            public Rect BoundingBox;
        }
        #endregion

        #region RenderOptions
        /// <summary>
        /// Limits used by the bounding box checks of polygons, circles, ellipses and crack regions.
        /// </summary>
        private RenderOptions renderOptions;
        #endregion

        #region constructor
        /// <summary>
        /// Default limits are set at construction; renderOptions is not changed anywhere else in
        /// this class.
        /// </summary>
        public RegionVisualWBM(double dpiX, double dpiY) : base(dpiX, dpiY)
        {
            this.renderOptions.SetDefault();
        }
        #endregion
        private SinglePixelBitmap singlePixelHelper = new SinglePixelBitmap();
        private WBM wbm = new WBM();

        #region InternalRender
        /// <summary>
        /// Makes sure the bitmap fits the requested size, renders all shapes into it and returns it
        /// as the image source. Performance figures are collected only when the info object carries
        /// a dictionary.
        /// </summary>
        protected override void InternalRender(RegionRenderData renderData, RenderingPerformanceInfo info, out ImageSource bitmapSource, out bool sourceNewlyCreated)
        {
            // Reset each render so stack panel texts start again at their collection offset
            // instead of continuing below the last frame's text.
            oneStackPanelNextTextPositionY = 0;
            // The width and height are cast to int; the returned flag tells the caller whether the
            // image source object changed.
            wbm.EnsureBitmap((int)renderData.BitmapWidth, (int)renderData.BitmapHeight, DpiX, DpiY, out sourceNewlyCreated);

            if (IsValid(info))
            {
                /// Used for performance test builds
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}x{1}", renderData.BitmapWidth, renderData.BitmapHeight);
                info.InfoDictionary[RenderingPerformanceInfo.PerformanceInfoType.RenderedBmSize] = sb.ToString();
                PerformanceInfo perfInfo = new PerformanceInfo();
                // A reused bitmap needs clearing, so needToClear is the inverse of
                // sourceNewlyCreated.
                RenderAll(wbm.Bitmap, renderData, perfInfo, !sourceNewlyCreated);
                info.InfoDictionary[RenderingPerformanceInfo.PerformanceInfoType.TotalRenderTimeWBM] = perfInfo.TotalRenderTime.TotalMilliseconds.ToString() + "ms";
                info.InfoDictionary[RenderingPerformanceInfo.PerformanceInfoType.TotalRenderTimeCracksFilled] = perfInfo.RenderTimeCracks.TotalMilliseconds.ToString() + "ms";
                info.InfoDictionary[RenderingPerformanceInfo.PerformanceInfoType.TotalRenderTimeCracksCnv2Polygon] = perfInfo.Cracks2PolygonTime.TotalMilliseconds.ToString() + "ms";
                // The buffer size is stored as a number, while the times are stored as millisecond
                // strings.
                info.InfoDictionary[RenderingPerformanceInfo.PerformanceInfoType.PointsBufferSize] = perfInfo.PointsBufferSize;
                info.InfoDictionary[RenderingPerformanceInfo.PerformanceInfoType.TotalRenderTimeCracksRenderAll] = perfInfo.CracksRenderTime.TotalMilliseconds.ToString() + "ms";
                
            }
            else
            {
                /// Normal render without performance info
                RenderAll(wbm.Bitmap, renderData, null, !sourceNewlyCreated);
            }

            bitmapSource = wbm.Bitmap;
        }

        /// <summary>
        /// Performance data can be written only when both the info object and its dictionary exist.
        /// </summary>
        private static bool IsValid(RenderingPerformanceInfo? info)
        {
            if (info == null)
            {
                return false;
            }
            if (info.InfoDictionary == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Transforms a position into bitmap coordinates.
        /// The bitmap always starts with 0/0 in the upper left corner, so each position
        /// is translated by the ViewPort and scaled:
        /// targetPosition = (sourcePosition - ViewportLeftTop) * scale
        /// </summary>
        private static Point TransformToBitmapCoords(RenderScaleInfo renderScaleInfo, MediaPoint p)
        {
            // Example: viewport Left 100, scale 0.5 and X 120 give (int)(0.5 * 20) = 10. The cast
            // truncates toward zero, so -0.6 becomes 0, not -1.
            return new Point((int)(renderScaleInfo.BmPixelWidthScale * (p.X - renderScaleInfo.ViewPort.Left)), (int)(renderScaleInfo.BmPixelHeightScale * (p.Y - renderScaleInfo.ViewPort.Top)));
        }
        private static Point TransformToBitmapCoords(RenderScaleInfo renderScaleInfo, MediaPoint p, MediaPoint offset)
        {
            // Adds the collection offset before mapping, so callers can pass a shape's local point
            // unchanged.
            return new Point((int)(renderScaleInfo.BmPixelWidthScale * (p.X + offset.X - renderScaleInfo.ViewPort.Left)), (int)(renderScaleInfo.BmPixelHeightScale * (p.Y + offset.Y - renderScaleInfo.ViewPort.Top)));
        }
        private static Point TransformToBitmapCoords(RenderScaleInfo renderScaleInfo, Point p)
        {
            // Same mapping for integer points, used after scene coordinates have already been
            // rounded, as for circles and bounding boxes.
            return new Point((int)(renderScaleInfo.BmPixelWidthScale * (p.X - renderScaleInfo.ViewPort.Left)), (int)(renderScaleInfo.BmPixelHeightScale * (p.Y - renderScaleInfo.ViewPort.Top)));
        }

        private static int TransformWidthToBitmapPixels(RenderScaleInfo renderScaleInfo, int w)
        {
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
            // neighbour: a scaled width of 2.5 becomes 2 and 3.5 becomes 4.
            return Convert.ToInt32(renderScaleInfo.BmPixelWidthScale * w);
        }
        private static double TransformWidthToBitmapPixels(RenderScaleInfo renderScaleInfo, double w)
        {
            return renderScaleInfo.BmPixelWidthScale * w;
        }
        private static int TransformHeightToBitmapPixels(RenderScaleInfo renderScaleInfo, int h)
        {
            return Convert.ToInt32(renderScaleInfo.BmPixelHeightScale * h);
        }
        private static double TransformHeightToBitmapPixels(RenderScaleInfo renderScaleInfo, double h)
        {
            return renderScaleInfo.BmPixelHeightScale * h;
        }

        private static System.Drawing.PointF TransformToBitmapCoordsPointF(RenderScaleInfo renderScaleInfo, MediaPoint p)
        {
            // Keeps fractional pixels so text placement is not truncated.
            return new System.Drawing.PointF((float)(renderScaleInfo.BmPixelWidthScale * (p.X - renderScaleInfo.ViewPort.Left))
                                            , (float)(renderScaleInfo.BmPixelHeightScale * (p.Y - renderScaleInfo.ViewPort.Top)));
        }

        /// <summary>
        /// Locks the bitmap, wraps its back buffer in a GDI+ based painter, optionally clears it,
        /// computes the scale for this viewport, draws all shapes and then publishes the whole
        /// bitmap. The total time is measured only when perfInfo is given.
        /// </summary>
        private void RenderAll(WriteableBitmap wbm, RegionRenderData renderData, PerformanceInfo? perfInfo, bool needToClear)
        {
            Stopwatch? swTotalRenderTime = null;

            if (perfInfo != null)
            {
                // All the render code
                swTotalRenderTime = Stopwatch.StartNew();
            }

            // The back buffer may only be written between Lock and Unlock, so the painter is
            // created and disposed inside that span.
            wbm.Lock();
            using (IPolylinePainter polylinePainter = PolylinePainterFactory.CreatePainter(PolylinePainterFactory.PainterType.FASTGDIPlus, wbm.PixelWidth, wbm.PixelHeight, wbm.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, wbm.BackBuffer))
            {
                /// Check if the bitmap needs to be cleared.
                /// If the bitmap is not newly created but was used for previous rendering the entire bitmap
                /// has to be cleared.
                if (needToClear == true)
                {
                    // Clears to transparent so shapes from the previous frame do not remain on a
                    // reused bitmap.
                    polylinePainter.Clear(System.Drawing.Color.Transparent);
                }

                /// collect some data used for rendering
                RenderScaleInfo renderScaleInfo;
                renderScaleInfo.WidthBitmap = (uint)wbm.PixelWidth;
                renderScaleInfo.HeightBitmap = (uint)wbm.PixelHeight;
                renderScaleInfo.ViewPort = renderData.ViewPort;
                // Example: a 800 pixel bitmap showing a viewport 1600 units wide gives a width
                // scale of 0.5 pixels per unit.
                renderScaleInfo.BmPixelWidthScale = wbm.PixelWidth / renderData.ViewPort.Width;
                renderScaleInfo.BmPixelHeightScale = wbm.PixelHeight / renderData.ViewPort.Height;

                /// render all the shape collection [Texts, Polygons, Circles, CrackFiles, etc.]
                if (renderData.Shapes != null)
                {
                    GDIRenderShapes(polylinePainter, renderScaleInfo, perfInfo, renderData);
                }
                // Flush runs while the painter still exists, before the dirty rect is added and
                // the bitmap unlocked.
                polylinePainter.Flush();
            }

            // The whole bitmap is marked dirty because shapes can have been drawn anywhere in it;
            // WPF shows the change after Unlock.
            wbm.AddDirtyRect(new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight));
            wbm.Unlock();

            if (swTotalRenderTime != null)
            {
                swTotalRenderTime.Stop();
                // perfInfo is not null here, since the stopwatch is created only when it was
                // given.
                perfInfo.TotalRenderTime = swTotalRenderTime.Elapsed;
            }
        }

        /// <summary>
        /// Returns false only when the shape reports a bounding box that misses the viewport; a
        /// shape without a box is always treated as visible.
        /// </summary>
        private static bool CheckBoundingBox(IShape shape, RenderScaleInfo renderScaleInfo)
        {
            Rect boundingBox = new Rect();
            bool bRet = shape.GetBoundingBox(ref boundingBox);
            if (bRet == true)
            {
                if (!boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same test with the box shifted by the collection offset, because shape boxes are in
        /// local coordinates.
        /// </summary>
        private static bool CheckBoundingBox(IShape shape, RenderScaleInfo renderScaleInfo, MediaPoint offset)
        {
            Rect boundingBox = new Rect();
            bool bRet = shape.GetBoundingBox(ref boundingBox);
            if (bRet == true)
            {
                boundingBox.Offset(offset.X, offset.Y);
                if (!boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the box as five scene points, with the fifth repeating the first to close it,
        /// truncates them to integers and maps them to bitmap pixels. It then fills and/or
        /// outlines, depending on which of pen and brush are given.
        /// </summary>
        private static void GDIRenderBoundingBox(IPolylinePainter polylinePainter, [AllowNull] object pen, [AllowNull] object brush, RenderScaleInfo renderScaleInfo, Rect boundingBox)
        {
            Point[] points = new Point[5];
            int left;
            points[0].X = points[3].X = points[4].X = left = (int)boundingBox.Left;
            points[0].Y = points[1].Y = points[4].Y = left = (int)boundingBox.Top;
            points[1].X = points[2].X = left = (int)(boundingBox.Left + boundingBox.Width);
            points[2].Y = points[3].Y = left = (int)(boundingBox.Top + boundingBox.Height);

            for (int i = 0; i < points.Length; i++)
            {
                points[i] = TransformToBitmapCoords(renderScaleInfo, points[i]);
            }
            if (brush != null)
            {
                polylinePainter.FillPolygon(brush, points, points.Length);
            }
            if (pen != null)
            {
                polylinePainter.DrawPolygon(pen, points, points.Length);
            }
        }

        /// <summary>
        /// One pen and brush serve the whole collection. When the collection asks for neither
        /// outline nor fill, nothing is created and nothing is drawn.
        /// </summary>
        private static void GDIRenderRectangles(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, IRectangleShapes rectShapes, System.Windows.Point offset)
        {
            CreatePenAndBrush(polylinePainter, rectShapes, out object? pen, out object? brush);
            if (brush == null && pen == null)
                return;

            IAccessElements<IRectangleShape>? list = rectShapes.ShapeCollection;
            if (list != null)
            {
                // Advance with null yields the first element, and passing the current element
                // yields the next; null ends the walk.
                list.Advance(null, out IRectangleShape? rectShape);
                while (rectShape != null)
                {
                    GDIRenderRectangle(polylinePainter, pen, brush, renderScaleInfo, rectShape, offset);
                    list.Advance(rectShape, out rectShape);
                }
            }

            DestroyPenAndBrush(polylinePainter, ref pen, ref brush);
        }

        /// <summary>
        /// The pen uses the collection's DrawWidth and is destroyed after the walk, even when the
        /// collection has no elements.
        /// </summary>
        private static void GDIRenderLines(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ILineShapes lineShapes, System.Windows.Point offset)
        {
            object? oPen;
            polylinePainter.CreatePen(DrawingColorFromMediaColor(lineShapes.DrawColor), lineShapes.DrawWidth, out oPen);

            IAccessElements<ILineShape>? list = lineShapes.ShapeCollection;
            if (list != null)
            {
                list.Advance(null, out ILineShape? lineShape);
                while (lineShape != null)
                {
                    GDIRenderLine(polylinePainter, oPen, renderScaleInfo, lineShape, offset);
                    list.Advance(lineShape, out lineShape);
                }
            }

            polylinePainter.DestroyPen(ref oPen);
        }

        /// <summary>
        /// Each point shape is drawn with the collection pen; DrawWidth is also passed so the
        /// marker size grows with the line width.
        /// </summary>
        private static void GDIRenderPoints(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, IPointShapes pointShapes, System.Windows.Point offset)
        {
            object? oPen;
            polylinePainter.CreatePen(DrawingColorFromMediaColor(pointShapes.DrawColor), pointShapes.DrawWidth, out oPen);

            IAccessElements<IPointShape>? list = pointShapes.ShapeCollection;
            if (list != null)
            {
                list.Advance(null, out IPointShape? pointShape);
                while (pointShape != null)
                {
                    GDIRenderPoint(polylinePainter, oPen, renderScaleInfo, pointShape, offset, pointShapes.DrawWidth);
                    list.Advance(pointShape, out pointShape);
                }
            }

            polylinePainter.DestroyPen(ref oPen);
        }
        /// <summary>
        /// The brush decides the path: without a fill, each polygon is drawn as an outline only;
        /// with a fill, the filled renderer also draws the outline when a pen exists. The shared
        /// points buffer is passed by reference so a lazily created buffer is kept for later
        /// collections.
        /// </summary>
        private void GDIRenderPolygons(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper? pointsBufferHelper, IPolygonShapes polygonShapes, System.Windows.Point offset)
        {
            IAccessElements<IPolygonShape>? list = polygonShapes.ShapeCollection;
            if (list != null)
            {
                CreatePenAndBrush(polylinePainter, polygonShapes, out object? pen, out object? brush);
                if (brush == null && pen == null)
                    return;
                if (brush == null)
                {
                    list.Advance(null, out IPolygonShape? polyShape);
                    while (polyShape != null)
                    {
                        GDIRenderPolygonOutline(polylinePainter, pen, renderScaleInfo, ref pointsBufferHelper, polyShape, offset);
                        list.Advance(polyShape, out polyShape);
                    }
                }
                else
                {
                    list.Advance(null, out IPolygonShape? polyShape);
                    while (polyShape != null)
                    {
                        GDIRenderPolygonFilled(polylinePainter, pen, brush, renderScaleInfo, ref pointsBufferHelper, polyShape, offset);
                        list.Advance(polyShape, out polyShape);
                    }
                }

                DestroyPenAndBrush(polylinePainter, ref pen, ref brush);
            }
        }

        /// <summary>
        /// Circles share one pen and brush built from the collection's outline and fill settings.
        /// </summary>
        private void GDIRenderCircles(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ICircleShapes circleShapes, System.Windows.Point offset)
        {
            CreatePenAndBrush(polylinePainter, circleShapes, out object? pen, out object? brush);
            if (brush == null && pen == null)
                return;

            IAccessElements<ICircleShape>? list = circleShapes.ShapeCollection;
            if (list != null)
            {
                list.Advance(null, out ICircleShape? circleShape);
                while (circleShape != null)
                {
                    GDIRenderCircle(polylinePainter, pen, brush, renderScaleInfo, circleShape, offset);
                    list.Advance(circleShape, out circleShape);
                }
            }

            DestroyPenAndBrush(polylinePainter, ref pen, ref brush);
        }

        /// <summary>
        /// Draws all texts of a collection with one brush and one Arial font in pixel units. Texts
        /// are skipped when the computed size is 2 pixels or less, which makes them unreadably
        /// small.
        /// </summary>
        private void GDIRenderTexts(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ITextShapes textShapes, System.Windows.Point offset)
        {
            IAccessElements<ITextShape>? list = textShapes.ShapeCollection;
            if (list != null)
            {
                float size = DetermineTextSize(textShapes, renderScaleInfo);
                if (size > 2)
                {
                    /// One brush for all shapes.
                    polylinePainter.CreateSolidBrush(DrawingColorFromMediaColor(textShapes.DrawColor), out object? brush);
                    /// Create a haml renderer for the entire shape collection.
                    HamlRenderer hamlRenderer = new HamlRenderer(polylinePainter, textShapes.DrawColor);
                    /// One font for all text shapes.
                    polylinePainter.CreateFont("Arial", size, System.Drawing.GraphicsUnit.Pixel, out object? font);

                    /// remember that starting point because multiple texts may be added in one stack panel.
                    MediaPoint theOffset = offset;

                    // Counts lines over all stack panel texts of this collection, not only the
                    // current text.
                    int totalLines = 0;

                    /// loop the texts
                    list.Advance(null, out ITextShape? textShape);
                    while (textShape != null)
                    {
                        if (textShape.HasStackPanelBehaviour)
                        {
                            // Stack panel texts are stacked vertically: each is placed below the
                            // earlier ones using the running field oneStackPanelNextTextPositionY.
                            string[] msgLines = textShape.Text.Split('\n');
                            totalLines += msgLines.Length;
                            // The running height from earlier stack panel texts is added to the
                            // collection offset.
                            theOffset.Y = offset.Y + oneStackPanelNextTextPositionY;
                            GDIRenderText(polylinePainter, brush, font, renderScaleInfo, textShape, theOffset);
                            // The increment uses the cumulative line count, converted back to
                            // scene units. Example with size 10 pixels and scale 1: a 2-line text
                            // adds 1.5 * 2 * 10 = 30, then a 1-line text adds 1.5 * 3 * 10 = 45,
                            // giving 75.
                            oneStackPanelNextTextPositionY += 1.5 * totalLines * size / renderScaleInfo.BmPixelHeightScale;
                        }
                        else if (textShape.Text.Contains("<haml>"))
                        {
                            // Texts marked with <haml> go to the collection's HamlRenderer;
                            // theOffset may already include the vertical shift from a preceding
                            // stack panel text.
                            hamlRenderer.Render(this, font, renderScaleInfo, textShape, theOffset, false);
                        }
                        else
                        {
                            // Plain texts are drawn only when non-empty and when the width scale
                            // is at least 0.5, so zoomed-out views hide them.
                            if (textShape.Text.Length > 0 && renderScaleInfo.BmPixelWidthScale >= 0.5)
                            {
                                GDIRenderText(polylinePainter, brush, font, renderScaleInfo, textShape, theOffset);
                            }
                        }
                        list.Advance(textShape, out textShape);
                    }

                    // Font and brush were created once for the collection and are released after
                    // the last text.
                    polylinePainter.DestroyFont(ref font);
                    polylinePainter.DestroyBrush(ref brush);
                }
            }
        }
        /// <summary>
        /// Walks every shape collection, skips those whose offset bounding box misses the viewport
        /// and dispatches by type. Hilites collected while drawing crack regions are drawn last so
        /// they lie on top of all shapes.
        /// </summary>
        private void GDIRenderShapes(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, PerformanceInfo? perfInfo, RegionRenderData renderData)
        {
            // Created on first demand by the polygon or crack renderers and shared across
            // collections of this render.
            PointsBufferHelper? pointsBufferhelper = null;

            IAccessElements<IShapes>? shapesCollection = renderData.Shapes.ShapesCollection;
            if (shapesCollection != null)
            {
                // Only crack region rendering is timed here; the stopwatch exists only when
                // performance data is requested.
                Stopwatch? swShapesCollection = perfInfo == null ? null : Stopwatch.StartNew();
                Rect boundingBox = new Rect();

                shapesCollection.Advance(null, out IShapes? shapes);
                while (shapes != null)
                {
                    MediaPoint offset = shapes.Offset;
                    bool isVisible = true;
                    // A collection without a bounding box stays visible; otherwise its box is
                    // shifted by the collection offset before the viewport test.
                    if (shapes.GetBoundingBox(ref boundingBox))
                    {
                        boundingBox.Offset(offset.X, offset.Y);
                        isVisible = boundingBox.IntersectsWith(renderScaleInfo.ViewPort);
                    }

                    if (isVisible)
                    {
                        // The as-casts rely on Type matching the collection's interface; unknown
                        // types fall to default and draw nothing.
                        switch (shapes.Type)
                        {
                            default:
                                break;
                            case ShapeType.Line:
                                {
                                    GDIRenderLines(polylinePainter, renderScaleInfo, shapes as ILineShapes, offset);
                                    break;
                                }
                            case ShapeType.Circle:
                                {
                                    GDIRenderCircles(polylinePainter, renderScaleInfo, shapes as ICircleShapes, offset);
                                    break;
                                }
                            case ShapeType.Rectangle:
                                {
                                    GDIRenderRectangles(polylinePainter, renderScaleInfo, shapes as IRectangleShapes, offset);
                                    break;
                                }
                            case ShapeType.Polygon:
                                {
                                    GDIRenderPolygons(polylinePainter, renderScaleInfo, ref pointsBufferhelper, shapes as IPolygonShapes, offset);
                                    break;
                                }
                            case ShapeType.Point:
                                {
                                    GDIRenderPoints(polylinePainter, renderScaleInfo, shapes as IPointShapes, offset);
                                    break;
                                }
                            case ShapeType.CrackRegion:
                                {
                                    // Restart times each crack collection separately, and the
                                    // elapsed time is added to RenderTimeCracks.
                                    if (swShapesCollection != null)
                                    {
                                        swShapesCollection.Restart();
                                    }
                                    GDIRenderCrackRegions(polylinePainter, renderScaleInfo, ref pointsBufferhelper, shapes as ICrackRegionShapes, renderData, offset, perfInfo);
                                    if (swShapesCollection != null)
                                    {
                                        swShapesCollection.Stop();
                                        perfInfo.RenderTimeCracks += swShapesCollection.Elapsed;
                                    }
                                    break;
                                }
                            case ShapeType.Text:
                                {
                                    GDIRenderTexts(polylinePainter, renderScaleInfo, shapes as ITextShapes, offset);
                                    break;
                                }
                        }
                    }

                    shapesCollection.Advance(shapes, out shapes);
                }
            }

            // Stores this render's largest buffer demand so the next render starts with a buffer
            // of that size.
            UpdatePointsBufferSize(pointsBufferhelper);
            // Hilite boxes are drawn after every collection, and the list is then emptied so they
            // do not carry over to the next render.
            RenderHiliting(polylinePainter, renderScaleInfo);
            ClearHilitingInfo();

            if (perfInfo != null)
            {
                perfInfo.PointsBufferSize = lastTimePointsBufferSize;
            }
        }

        /// <summary>
        /// Without a buffer, no polygon or crack needed one, so the next render starts with an
        /// empty buffer.
        /// </summary>
        private void UpdatePointsBufferSize(PointsBufferHelper? bufferHelper)
        {
            if (bufferHelper != null)
            {
                this.lastTimePointsBufferSize = bufferHelper.LargestSizeEnsured;
            }
            else
            {
                this.lastTimePointsBufferSize = 0;
            }
        }

        /// <summary>
        /// Draws each ring of a polygon shape as an open polyline. The polygon bounding box rules
        /// apply first: shapes that are off-screen, too small or drawn as their box are not drawn
        /// point by point.
        /// </summary>
        internal void GDIRenderPolyline(IPolylinePainter polylinePainter, object pen, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper? pointsBufferHelper,
            IPolygonShape polyShape, System.Windows.Point offset)
        {
            if (GDIRenderPolygonBoundingBox(polylinePainter, pen, null, renderScaleInfo, polyShape, offset))
            {
                return;
            }
            IAccessElements<IPolygonPoints>? polylinePts = polyShape.PolygonPoints;
            if (polylinePts == null)
            {
                return;
            }
            MediaPoint[]? polypoints = null;
            int pointsCount = 0;


            // The buffer is created here when the caller has none yet, starting at the size needed
            // last render, and is returned through the ref parameter for reuse.
            if (pointsBufferHelper == null)
            {
                pointsBufferHelper = new PointsBufferHelper(this.lastTimePointsBufferSize);
            }

            polylinePts.Advance(null, out IPolygonPoints? polypoint);
            while (polypoint != null)
            {
                // Rings whose points can't be read or that are empty are skipped; the buffer is
                // reused for every ring.
                if (polypoint.GetPoints(ref polypoints, ref pointsCount))
                    if (pointsCount > 0 && polypoints != null)
                    {
                        pointsBufferHelper.EnsureSize(pointsCount);
                        TransformToBitmapCoords(polypoints, pointsBufferHelper.PointsArray, pointsCount, renderScaleInfo, offset);
                        polylinePainter.DrawPolyline(pen, pointsBufferHelper.PointsArray, pointsCount);
                    }
                polylinePts.Advance(polypoint, out polypoint);
            }
        }
        /// <summary>
        /// Like GDIRenderPolyline but draws each ring as a closed polygon outline with the given
        /// pen.
        /// </summary>
        internal void GDIRenderPolygonOutline(IPolylinePainter polylinePainter, object pen, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper? pointsBufferHelper,
                                              IPolygonShape polyShape, System.Windows.Point offset)
        {
            if (GDIRenderPolygonBoundingBox(polylinePainter, pen, null, renderScaleInfo, polyShape, offset))
            {
                return;
            }
            IAccessElements<IPolygonPoints>? polylinePts = polyShape.PolygonPoints;
            if (polylinePts == null)
            {
                return;
            }
            MediaPoint[]? polypoints = null;
            int pointsCount = 0;


            if (pointsBufferHelper == null)
            {
                pointsBufferHelper = new PointsBufferHelper(this.lastTimePointsBufferSize);
            }

            polylinePts.Advance(null, out IPolygonPoints? polypoint);
            while (polypoint != null)
            {
                if (polypoint.GetPoints(ref polypoints, ref pointsCount))
                    if (pointsCount > 0 && polypoints != null)
                    {
                        pointsBufferHelper.EnsureSize(pointsCount);
                        TransformToBitmapCoords(polypoints, pointsBufferHelper.PointsArray, pointsCount, renderScaleInfo, offset);
                        polylinePainter.DrawPolygon(pen, pointsBufferHelper.PointsArray, pointsCount);
                    }
                polylinePts.Advance(polypoint, out polypoint);
            }
        }
        /// <summary>
        /// Fills a polygon shape and outlines it when a pen is given. Shapes with holes go through
        /// a single path holding all rings; otherwise only the first ring is used.
        /// </summary>
        internal void GDIRenderPolygonFilled(IPolylinePainter polylinePainter, object? pen, object? brush, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper? pointsBufferHelper,
                                             IPolygonShape polyShape, System.Windows.Point offset)
        {
            if (GDIRenderPolygonBoundingBox(polylinePainter, pen, null, renderScaleInfo, polyShape, offset))
            {
                return;
            }
            IAccessElements<IPolygonPoints>? polylinePts = polyShape.PolygonPoints;
            if (polylinePts == null)
            {
                return;
            }
            if (pointsBufferHelper == null)
            {
                pointsBufferHelper = new PointsBufferHelper(this.lastTimePointsBufferSize);
            }

            if (polyShape.HasHoles == true)
            {
                // The buffer was created just above when it was missing, so it is not null here.
                GDIRenderPolygonFilledWithHoles(polylinePainter, pen, brush, renderScaleInfo, pointsBufferHelper!, polylinePts, offset);
            }
            else
            {
                MediaPoint[]? polypoints = null;
                int pointsCount = 0;

                // Without holes, only the first ring is read; the condition chain stops at the
                // first failing step, so no drawing happens for an empty or unreadable ring.
                if (polylinePts.Advance(null, out IPolygonPoints? polypoint)
                    && polypoint.GetPoints(ref polypoints, ref pointsCount)
                    && polypoints != null && pointsCount > 0)
                {
                    pointsBufferHelper.EnsureSize(pointsCount);
                    TransformToBitmapCoords(polypoints, pointsBufferHelper.PointsArray, pointsCount, renderScaleInfo, offset);
                    if (brush != null)
                    {
                        polylinePainter.FillPolygon(brush, pointsBufferHelper.PointsArray, pointsCount);
                    }
                    if (pen != null)
                    {
                        polylinePainter.DrawPolygon(pen, pointsBufferHelper.PointsArray, pointsCount);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the shape is fully handled: it is outside the viewport, too small to
        /// draw, or small enough to be drawn as its box. Example with defaults 2 and 5: a 40 by 10
        /// box at scale 0.1 measures max(4, 1) = 4 pixels and is drawn as a box. Shapes without a
        /// box return false.
        /// </summary>
        private bool GDIRenderPolygonBoundingBox(IPolylinePainter polylinePainter, object? pen, [AllowNull] object brush, RenderScaleInfo renderScaleInfo,
                                                 IPolygonShape polyShape, System.Windows.Point offset)
        {
            Rect boundingBox = new Rect();
            if (polyShape.GetBoundingBox(ref boundingBox))
            {
                boundingBox.Offset(offset.X, offset.Y);
                if (!boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
                {
                    return true;
                }
                double bbSize = Math.Max(boundingBox.Width * renderScaleInfo.BmPixelWidthScale, boundingBox.Height * renderScaleInfo.BmPixelHeightScale);
                if (this.renderOptions.BoundingBoxSizePolygonDoNotRender >= bbSize)
                {
                    return true;
                }
                else if (this.renderOptions.BoundingBoxSizePolygonRenderBoundingBox >= bbSize)
                {
                    GDIRenderBoundingBox(polylinePainter, pen, brush, renderScaleInfo, boundingBox);
                    return true;
                }
            }

            return false;
        }
        internal void GDIRenderCircle(IPolylinePainter polylinePainter, object pen, object brush, RenderScaleInfo renderScaleInfo, ICircleShape shape, System.Windows.Point offset)
        {
            // The offset is passed, so the circle's visibility and size tests use its
            // shifted bounding box.
            if (GDIRenderCircleBoundingBox(polylinePainter, pen, null, renderScaleInfo, shape, offset))
            {
                return;
            }

            /// build a rect for the circle...do some float rounding for the radius.
            int x = (int)(shape.Center.X + offset.X - shape.Radius + 0.5);
            int y = (int)(shape.Center.Y + offset.Y - shape.Radius + 0.5);
            int width = (int)(shape.Radius * 2 + 0.5);
            int height = (int)(shape.Radius * 2 + 0.5);
            /// do some coordinate transformation from samples/pixels to scene/measument sistem
            Point topLeftPoint = TransformToBitmapCoords(renderScaleInfo, new Point(x, y));
            // Width and height are scaled separately, so unequal scales turn the circle into an
            // ellipse on the bitmap.
            int widthDevice = TransformWidthToBitmapPixels(renderScaleInfo, width);
            int heightDevice = TransformHeightToBitmapPixels(renderScaleInfo, height);
            if (brush != null)
            {
                polylinePainter.FillEllipse(brush, topLeftPoint.X, topLeftPoint.Y, widthDevice, heightDevice);
            }
            if (pen != null)
            {
                polylinePainter.DrawEllipse(pen, topLeftPoint.X, topLeftPoint.Y, widthDevice, heightDevice);
            }
        }

        /// <summary>
        /// Same culling and size rules as for polygons but with the circle limits of renderOptions.
        /// </summary>
        private bool GDIRenderCircleBoundingBox(IPolylinePainter polylinePainter, [AllowNull] object pen, [AllowNull] object brush, RenderScaleInfo renderScaleInfo, ICircleShape polyShape, System.Windows.Point offset)
        {
            Rect boundingBox = new Rect();
            if (polyShape.GetBoundingBox(ref boundingBox))
            {
                boundingBox.Offset(offset.X, offset.Y);
                if (!boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
                {
                    return true;
                }
                double bbSize = Math.Max(boundingBox.Width * renderScaleInfo.BmPixelWidthScale, boundingBox.Height * renderScaleInfo.BmPixelHeightScale);
                if (this.renderOptions.BoundingBoxSizeCircleDoNotRender >= bbSize)
                {
                    return true;
                }
                else if (this.renderOptions.BoundingBoxSizeCircleRenderBoundingBox >= bbSize)
                {
                    GDIRenderBoundingBox(polylinePainter, pen, brush, renderScaleInfo, boundingBox);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Computes half the width and height as radii and then follows the same rounding and
        /// mapping steps as GDIRenderCircle.
        /// </summary>
        internal void GDIRenderEllipse(IPolylinePainter polylinePainter, object pen, object brush, RenderScaleInfo renderScaleInfo, IEllipseShape shape, System.Windows.Point offset)
        {
            if (GDIRenderEllipseBoundingBox(polylinePainter, pen, null, renderScaleInfo, shape, offset))
            {
                return;
            }

            /// build a rect for the ellipse...do some float rounding for the radii.
            double rx = shape.Width / 2;
            double ry = shape.Height / 2;
            int x = (int)(shape.Center.X + offset.X - rx + 0.5);
            int y = (int)(shape.Center.Y + offset.Y - ry + 0.5);
            int width = (int)(rx * 2 + 0.5);
            int height = (int)(ry * 2 + 0.5);
            /// do some coordinate transformation from samples/pixels to scene/measument sistem
            Point topLeftPoint = TransformToBitmapCoords(renderScaleInfo, new Point(x, y));
            int widthDevice = TransformWidthToBitmapPixels(renderScaleInfo, width);
            int heightDevice = TransformHeightToBitmapPixels(renderScaleInfo, height);
            if (brush != null)
            {
                polylinePainter.FillEllipse(brush, topLeftPoint.X, topLeftPoint.Y, widthDevice, heightDevice);
            }
            if (pen != null)
            {
                polylinePainter.DrawEllipse(pen, topLeftPoint.X, topLeftPoint.Y, widthDevice, heightDevice);
            }
        }

        /// <summary>
        /// Ellipses use the circle limits of renderOptions for hiding or drawing the box.
        /// </summary>
        private bool GDIRenderEllipseBoundingBox(IPolylinePainter polylinePainter, [AllowNull] object pen, [AllowNull] object brush, RenderScaleInfo renderScaleInfo, IEllipseShape polyShape, System.Windows.Point offset)
        {
            Rect boundingBox = new Rect();
            if (polyShape.GetBoundingBox(ref boundingBox))
            {
                boundingBox.Offset(offset.X, offset.Y);
                if (!boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
                {
                    return true;
                }
                double bbSize = Math.Max(boundingBox.Width * renderScaleInfo.BmPixelWidthScale, boundingBox.Height * renderScaleInfo.BmPixelHeightScale);
                if (this.renderOptions.BoundingBoxSizeCircleDoNotRender >= bbSize)
                {
                    return true;
                }
                else if (this.renderOptions.BoundingBoxSizeCircleRenderBoundingBox >= bbSize)
                {
                    GDIRenderBoundingBox(polylinePainter, pen, brush, renderScaleInfo, boundingBox);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds every readable ring to one path and then fills and outlines that path, so outer
        /// ring and holes are drawn in one fill call and one outline call. The path is destroyed at
        /// the end.
        /// </summary>
        internal static void GDIRenderPolygonFilledWithHoles(IPolylinePainter polylinePainter, [AllowNull] object? pen, [AllowNull] object? brush, RenderScaleInfo renderScaleInfo,
                                                    PointsBufferHelper pointsBufferHelper, IAccessElements<IPolygonPoints> polyPointsAccess, System.Windows.Point offset)
        {
            polylinePainter.CreatePath(out object path);

            MediaPoint[]? pointsArray = null;
            int pointsCount = 0;

            polyPointsAccess.Advance(null, out IPolygonPoints polyPointsShape);
            while (polyPointsShape != null)
            {
                if (polyPointsShape.GetPoints(ref pointsArray, ref pointsCount))
                    if (pointsCount > 0 && pointsArray != null)
                    {
                        // The shared buffer is overwritten for each ring right before AddPolygon
                        // consumes it.
                        pointsBufferHelper.EnsureSize(pointsCount);
                        TransformToBitmapCoords(pointsArray, pointsBufferHelper.PointsArray, pointsCount, renderScaleInfo, offset);
                        polylinePainter.AddPolygon(path, pointsBufferHelper.PointsArray, pointsCount);
                    }

                polyPointsAccess.Advance(polyPointsShape, out polyPointsShape);
            }

            if (brush != null)
            {
                polylinePainter.FillPath(path, brush);
            }
            if (pen != null)
            {
                polylinePainter.DrawPath(path, pen);
            }
            polylinePainter.DestroyPath(ref path);
        }

        /// <summary>
        /// Skips rectangles outside the viewport, maps the offset top-left corner and scales width
        /// and height, rounding non-negative values to the nearest pixel by adding 0.5.
        /// </summary>
        internal static void GDIRenderRectangle(IPolylinePainter polylinePainter, object? p, [AllowNull] object? brush, RenderScaleInfo renderScaleInfo, IRectangleShape rectShape, System.Windows.Point offset)
        {
            if (!CheckBoundingBox(rectShape, renderScaleInfo, offset))
                return;

            /// do some coordinate transformation from samples/pixels to scene/measument sistem
            System.Windows.Point points = new System.Windows.Point(rectShape.LeftTop.X + offset.X, rectShape.LeftTop.Y + offset.Y);
            Point topLeftPoint = TransformToBitmapCoords(renderScaleInfo, points);
            int widthDevice = (int)(TransformWidthToBitmapPixels(renderScaleInfo, rectShape.Width) + 0.5);
            int heightDevice = (int)(TransformHeightToBitmapPixels(renderScaleInfo, rectShape.Height) + 0.5);
            if (brush != null)
            {
                polylinePainter.FillRectangle(brush, topLeftPoint.X, topLeftPoint.Y, widthDevice, heightDevice);
            }
            if (p != null)
            {
                polylinePainter.DrawRectangle(p, topLeftPoint.X, topLeftPoint.Y, widthDevice, heightDevice);
            }
        }
        /// <summary>
        /// Both ends are shifted by the offset and mapped separately; the line is skipped when its
        /// offset box misses the viewport.
        /// </summary>
        internal static void GDIRenderLine(IPolylinePainter polylinePainter, [AllowNull] object p, RenderScaleInfo renderScaleInfo, ILineShape lineShape, System.Windows.Point offset)
        {
            if (!CheckBoundingBox(lineShape, renderScaleInfo, offset))
                return;

            System.Windows.Point start = new System.Windows.Point(lineShape.Start.X + offset.X, lineShape.Start.Y + offset.Y);
            System.Windows.Point end = new System.Windows.Point(lineShape.End.X + offset.X, lineShape.End.Y + offset.Y);

            Point startPoint = TransformToBitmapCoords(renderScaleInfo, start);
            Point endPoint = TransformToBitmapCoords(renderScaleInfo, end);
            polylinePainter.DrawLine(startPoint, endPoint, p);
        }
        /// <summary>
        /// Draws a marker centred on the offset position in one of four styles; any other style
        /// draws nothing. Only the pen is used, so markers are never filled.
        /// </summary>
        internal static void GDIRenderPoint(IPolylinePainter polylinePainter, [AllowNull] object pen, RenderScaleInfo renderScaleInfo, IPointShape shape, System.Windows.Point offset, int drawWidth = 1)
        {
            if (!CheckBoundingBox(shape, renderScaleInfo, offset))
                return;

            Point rectPoint;
            System.Windows.Point pPoint;
            // Example: Size 5 with drawWidth 3 gives a marker 7 scene units wide, so thicker lines
            // enlarge the marker instead of covering it.
            double size = shape.Size + drawWidth - 1;
            /// do some coordinate transformation from samples/pixels to scene/measument sistem
            switch (shape.Style)
            {
                default:
                    break;
                // A cross is two diagonals through the position, each spanning size in both X and
                // Y.
                case PointStyle.Cross:
                    // one line
                    System.Windows.Point pos = shape.Position;
                    pos.Offset(offset.X, offset.Y);
                    System.Windows.Point pos2 = pos;
                    pos.X -= size / 2;
                    pos.Y -= size / 2;
                    pos2.X += size / 2;
                    pos2.Y += size / 2;
                    polylinePainter.DrawLine(TransformToBitmapCoords(renderScaleInfo, pos), TransformToBitmapCoords(renderScaleInfo, pos2), pen);
                    // and the other line
                    pos = shape.Position;
                    pos.Offset(offset.X, offset.Y);
                    pos2 = pos;
                    pos.X -= size / 2;
                    pos.Y += size / 2;
                    pos2.X += size / 2;
                    pos2.Y -= size / 2;
                    polylinePainter.DrawLine(TransformToBitmapCoords(renderScaleInfo, pos), TransformToBitmapCoords(renderScaleInfo, pos2), pen);
                    break;
                case PointStyle.Rect:
                    {
                        pPoint = shape.Position;
                        pPoint.Offset(offset.X, offset.Y);
                        pPoint.X -= size / 2;
                        pPoint.Y -= size / 2;
                        rectPoint = TransformToBitmapCoords(renderScaleInfo, pPoint);
                        polylinePainter.DrawRectangle(pen, rectPoint.X, rectPoint.Y, (int)(TransformWidthToBitmapPixels(renderScaleInfo, size) + 0.5), (int)(TransformHeightToBitmapPixels(renderScaleInfo, size) + 0.5));
                    }
                    break;
                case PointStyle.Circle:
                    {
                        pPoint = shape.Position;
                        pPoint.Offset(offset.X, offset.Y);
                        pPoint.X -= size / 2;
                        pPoint.Y -= size / 2;
                        rectPoint = TransformToBitmapCoords(renderScaleInfo, pPoint);
                        polylinePainter.DrawEllipse(pen, rectPoint.X, rectPoint.Y, (int)(TransformWidthToBitmapPixels(renderScaleInfo, size) + 0.5), (int)(TransformHeightToBitmapPixels(renderScaleInfo, size) + 0.5));
                    }
                    break;
                // Apex at the top, base corners at the bottom right and bottom left, and a fourth
                // point repeating the apex to close the outline.
                case PointStyle.Triangle:
                    {
                        Point[] points = new Point[4];
                        pPoint = shape.Position;
                        pPoint.Offset(offset.X, offset.Y);
                        pPoint.Y -= size / 2;
                        points[0] = TransformToBitmapCoords(renderScaleInfo, pPoint);
                        pPoint = shape.Position;
                        pPoint.Offset(offset.X, offset.Y);
                        pPoint.Y += size / 2;
                        pPoint.X += size / 2;
                        points[1] = TransformToBitmapCoords(renderScaleInfo, pPoint);
                        pPoint = shape.Position;
                        pPoint.Offset(offset.X, offset.Y);
                        pPoint.Y += size / 2;
                        pPoint.X -= size / 2;
                        points[2] = TransformToBitmapCoords(renderScaleInfo, pPoint);
                        points[3] = points[0];
                        polylinePainter.DrawPolygon(pen, points, points.Length);
                    }
                    break;
            }
        }
        /// <summary>
        /// Shifts the text anchor by the offset and maps it with fractional precision before
        /// drawing.
        /// </summary>
        internal static void GDIRenderText(IPolylinePainter polylinePainter, object brush, object font, RenderScaleInfo renderScaleInfo, ITextShape textShape, System.Windows.Point offset)
        {
            /// do some coordinate transformation from samples/pixels to scene/measument sistem
            System.Windows.Point points = new System.Windows.Point(textShape.Position.X + offset.X, textShape.Position.Y + offset.Y);
            System.Drawing.PointF point = TransformToBitmapCoordsPointF(renderScaleInfo, points);
            polylinePainter.DrawString(textShape.Text, font, brush, point);
        }
        /// <summary>
        /// Only red, green and blue are taken over; Color.FromArgb with three arguments yields a
        /// fully opaque color.
        /// </summary>
        internal static System.Drawing.Color DrawingColorFromMediaColor(MediaColor mediaColor)
        {
            return System.Drawing.Color.FromArgb(mediaColor.R, mediaColor.G, mediaColor.B);
        }

        /// <summary>
        /// Maps the first count points with the offset; destPoints must hold at least count
        /// entries, which callers secure with EnsureSize.
        /// </summary>
        private static void TransformToBitmapCoords(System.Windows.Point[] sourcePoints, System.Drawing.Point[] destPoints, int count, RenderScaleInfo renderScaleInfo, System.Windows.Point offset)
        {
            for (int i = 0; i < count; i++)
            {
                destPoints[i] = TransformToBitmapCoords(renderScaleInfo, sourcePoints[i], offset);
            }
        }

        /// <summary>
        /// The pen is always 1 pixel wide; pen or brush stays null when the collection does not ask
        /// for outline or fill, and callers test those nulls.
        /// </summary>
        private static void CreatePenAndBrush(IPolylinePainter polylinePainter, IFilledOutlineShapes shapes, out object? pen, out object? brush)
        {
            if (shapes.DrawOutline)
            {
                polylinePainter.CreatePen(DrawingColorFromMediaColor(shapes.DrawColor), 1, out pen);
            }
            else
            {
                pen = null;
            }

            if (shapes.DrawFilled)
            {
                polylinePainter.CreateSolidBrush(DrawingColorFromMediaColor(shapes.FillColor), out brush);
            }
            else
            {
                brush = null;
            }
        }
        /// <summary>
        /// Releases only what was created; each null entry is skipped.
        /// </summary>
        private static void DestroyPenAndBrush(IPolylinePainter polylinePainter, ref object? pen, ref object? brush)
        {
            if (pen != null)
            {
                polylinePainter.DestroyPen(ref pen!);
            }
            if (brush != null)
            {
                polylinePainter.DestroyBrush(ref brush!);
            }
        }
        /// <summary>
        /// Converts the collection's point size to pixels and clamps it to the min and max limits,
        /// which are converted without the view scale. A NaN limit means no limit. The minimum is
        /// checked first, so it wins when min is above max.
        /// </summary>
        private float DetermineTextSize(ITextShapes textShapes, RenderScaleInfo scaleInfo)
        {
            // Example: 12 points at 96 DPI give 16 pixels; with scaling and a height scale of 0.5
            // that is 8, and a 10 point minimum (about 13.3 pixels) raises it to 13.3.
            float size = TextPointsToPixels(textShapes.ScaleTextSize, textShapes.Points, scaleInfo);
            float maxSize = 0;
            float minSize = 0;
            if (textShapes.GetMinMaxPoints(ref minSize, ref maxSize))
            {
                if (!Single.IsNaN(minSize))
                {
                    float minSizePx = TextPointsToPixels(false, minSize, scaleInfo);
                    if (size < minSizePx)//min px size check
                    {
                        return minSizePx;
                    }
                }
                if (!Single.IsNaN(maxSize))
                {
                    float maxSizePx = TextPointsToPixels(false, maxSize, scaleInfo);
                    if (size > maxSizePx)//max px size check
                    {
                        return maxSizePx;
                    }
                }
            }
            return size;
        }
        private float TextPointsToPixels(bool scaleTextSize, float points, RenderScaleInfo renderScaleInfo)
        {
            /// 72 points per inch => pixels = points / 72 * dpi
            double pixels = (double)points * (1D / 72D) * (double)this.DpiY;

            // With scaling on, text grows and shrinks with the zoom; without it, the pixel size
            // stays fixed.
            if (scaleTextSize)
            {
                pixels = pixels * renderScaleInfo.BmPixelHeightScale;
            }
            return (float)pixels;
        }

        /// <summary>
        /// Draws the bounding box of a hilited item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="polylinePainter"></param>
        /// <param name="renderScaleInfo"></param>
        private static void DrawHiliteItemInfo(HiliteItemInfo item, IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo)
        {
            // The stored box already includes the collection offset, so it is only mapped and
            // scaled. A missing bounding box setting falls back to a default
            // HiliteInfoBoundingBox, and one pen is created per item.
            Point topLeft = TransformToBitmapCoords(renderScaleInfo, item.BoundingBox.TopLeft);
            int width = Convert.ToInt32(TransformWidthToBitmapPixels(renderScaleInfo, item.BoundingBox.Width));
            int height = Convert.ToInt32(TransformHeightToBitmapPixels(renderScaleInfo, item.BoundingBox.Height));
            HiliteInfoBoundingBox info = item.HiliteInformation2.HiliteInfoBoundingBox ?? new HiliteInfoBoundingBox();

            polylinePainter.CreatePen(DrawingColorFromMediaColor(info.Color), info.LineWidth, out object? pen);
            polylinePainter.DrawRectangle(pen, topLeft.X, topLeft.Y, width, height);
            polylinePainter.DestroyPen(ref pen);
        }

        /// <summary>
        /// The list is created on the first hilite, so renders without hilites allocate nothing.
        /// </summary>
        private void AddHilitingInfo(HiliteInformation2 hiliteInformation2, Rect boundingBox)
        {
            if (hiliteItems == null)
            {
                hiliteItems = new List<HiliteItemInfo>();
            }

            HiliteItemInfo item = new HiliteItemInfo() { HiliteInformation2 = hiliteInformation2, BoundingBox = boundingBox };
            hiliteItems.Add(item);
        }

        /// <summary>
        /// Called after drawing so hilites from this render do not appear in the next.
        /// </summary>
        private void ClearHilitingInfo()
        {
            if (hiliteItems == null)
            {
                return;
            }

            hiliteItems.Clear();
        }

        private bool IsHilitingInfoEmpty()
        {
            if (hiliteItems == null || hiliteItems.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the list is null or empty, which also guarantees hiliteItems is not
        /// null in the loop.
        /// </summary>
        private void RenderHiliting(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo)
        {
            if (IsHilitingInfoEmpty())
            {
                return;
            }

            foreach (HiliteItemInfo item in hiliteItems!)
            {
                DrawHiliteItemInfo(item, polylinePainter, renderScaleInfo);
            }
        }

        /// <summary>
        /// Running vertical position for stack panel texts, reset in InternalRender and advanced by
        /// GDIRenderTexts.
        /// </summary>
        private double oneStackPanelNextTextPositionY;
        /// <summary>
        /// Largest buffer size needed in the last render; used to presize new buffers for rendering
        /// and hit-testing.
        /// </summary>
        private int lastTimePointsBufferSize;
        /// <summary>
        /// Hilite boxes collected while drawing crack regions, drawn and cleared at the end of
        /// GDIRenderShapes.
        /// </summary>
        private List<HiliteItemInfo>? hiliteItems;
        #endregion
        #region HitTest
        /// <summary>
        /// Nothing is tested without a delegate, since results are reported only through it;
        /// without a shapes collection the delegate is not called either.
        /// </summary>
        protected override void HitTestRegionsCore(MediaPoint pt, ShapeType[]? shapeTypesToConsider, Func<IShapes?, IShape?, bool>? hitDelegate)
        {
            if(hitDelegate != null)
            {
                GetShapesCollection(out IShapesData? collection);
                if(collection != null)
                {
                    HitTestShapes(collection, pt, shapeTypesToConsider, hitDelegate);
                }
            }
        }

        /// <summary>
        /// Ray casting algorithm for polygon hit testing.
        /// </summary>
        /// <param name="pt">point to check</param>
        /// <param name="points">the polygon points</param>
        /// <param name="pointsCount">the polygon points count</param>
        /// <returns>true if point inside polygon ,false otherwise</returns>
        private static bool IsInsidePolygon(MediaPoint pt, Point[] points, int pointsCount)
        {
            int i, j;
            bool hit = false;
            // Ray casting: each edge from j to i that straddles pt.Y and crosses to the right of
            // pt flips the result. Example: pt (1,1) in the square (0,0),(2,0),(2,2),(0,2) crosses
            // only the edge at X 2, so it is inside.
            for (i = 0, j = pointsCount - 1; i < pointsCount; j = i++)
            {
                // The division is reached only when the two Y values lie on different sides of
                // pt.Y, so they differ and the divisor is never zero.
                if (((points[i].Y > pt.Y) != (points[j].Y > pt.Y)) &&
                    (pt.X < (points[j].X - points[i].X) * (pt.Y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X))
                    hit = !hit;
            }
            return hit;
        }
        /// <summary>
        /// Same ray casting test for scene points, used for polygon shapes in local coordinates.
        /// </summary>
        private static bool IsInsidePolygon(MediaPoint pt, MediaPoint[] points, int pointsCount)
        {
            int i, j;
            bool hit = false;
            for (i = 0, j = pointsCount - 1; i < pointsCount; j = i++)
            {
                if (((points[i].Y > pt.Y) != (points[j].Y > pt.Y)) &&
                    (pt.X < (points[j].X - points[i].X) * (pt.Y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X))
                    hit = !hit;
            }
            return hit;
        }

        /// <summary>
        /// Accepts the point when the collection's offset box contains it; a collection without a
        /// box always passes so its shapes are tested in detail.
        /// </summary>
        private static bool HitTestBoundingBox(IShapes shapes, MediaPoint pt)
        {
            Rect boundingBox = new Rect();
            if (shapes.GetBoundingBox(ref boundingBox))
            {
                MediaPoint offset = shapes.Offset;
                boundingBox.Offset(offset.X, offset.Y);
                if (boundingBox.Contains(pt) == true)
                {
                    return true;
                }

                return false;
            }

            return true;
        }
        /// <summary>
        /// Shape-level variant: the shape's box is shifted by the collection offset before the
        /// containment test.
        /// </summary>
        private static bool HitTestBoundingBox(IShape shape, MediaPoint pt, MediaPoint offset)
        {
            Rect boundingBox = new Rect();
            if (shape.GetBoundingBox(ref boundingBox))
            {
                boundingBox.Offset(offset.X, offset.Y);
                if (boundingBox.Contains(pt) == true)
                {
                    return true;
                }

                return false;
            }

            return true;
        }
        /// <summary>
        /// HitFound_Done stops the whole test, HitFound_Continue moves on to the next collection,
        /// and NoHit means the collection had no hit.
        /// </summary>
        private enum HitTestResult
        {
            HitFound_Done,
            HitFound_Continue,
            NoHit
        }

        private void HitTestShapes(IShapesData shapesData, MediaPoint pt, ShapeType[]? shapeTypesToConsider, Func<IShapes?, IShape?, bool> hitDelegate)
        {
            // Set when a collection reports a hit and asks to continue; while it is still false at
            // the end, the delegate is called once with two nulls.
            bool nohit = false;
            IAccessElements<IShapes>? shapesCollection = shapesData.ShapesCollection;
            if (shapesCollection != null)
            {
                shapesCollection.Advance(null, out IShapes? shapes);
                while (shapes != null)
                {
                    // A null type filter includes every collection; only polygon and crack region
                    // collections are tested in detail, so other types never produce a hit.
                    bool bConsider = ((shapeTypesToConsider == null) || (shapeTypesToConsider.Contains(shapes.Type)));
                    if (bConsider && HitTestBoundingBox(shapes, pt))
                    {
                        HitTestResult result = HitTestResult.NoHit;
                        switch (shapes.Type)
                        {
                            case ShapeType.Polygon:
                                {
                                    result = HitTestPolygons(shapes as IPolygonShapes, pt, hitDelegate!);
                                    break;
                                }
                            case ShapeType.CrackRegion:
                                {
                                    result = HitTestCrackRegions(shapes as ICrackRegionShapes, pt, hitDelegate!);
                                    break;
                                }
                        }
                        // A Done result returns at once without the final null call.
                        switch(result)
                        {
                            
                            case HitTestResult.HitFound_Done:
                                return;
                            case HitTestResult.HitFound_Continue:
                                {
                                    nohit = true;
                                }
                                break;
                        }
                    }
                    shapesCollection.Advance(shapes, out shapes);
                }
            }

            /// No hit was found: the delegate is called without shapes.
            if (nohit == false)
            {
                hitDelegate?.Invoke(null, null);
            }
        }

        /// <summary>
        /// Tests the regions of one collection in order and reports only the first hit. The
        /// delegate's return value decides whether the caller goes on with further collections; the
        /// rest of this collection is not tested after a hit.
        /// </summary>
        private HitTestResult HitTestCrackRegions(ICrackRegionShapes crackShapes, MediaPoint pt, Func<IShapes, IShape, bool> hitDelegate)
        {
            IAccessElements<ICrackRegionShape>? crackRegionCollection = crackShapes.ShapeCollection;
            MediaPoint offset = crackShapes.Offset;
            if (crackRegionCollection != null)
            {
                crackRegionCollection.Advance(null, out ICrackRegionShape? crack);
                while (crack != null)
                {
                    /// check bounding box first
                    if (HitTestBoundingBox(crack, pt, offset))
                    {
                        /// iterate crack regions
                        bool bHit = HitTestCrackRegions(crack, pt, offset);
                        if (bHit == true)
                        {
                            /// a hit was found, invoke the callback...
                            bool bContinue = hitDelegate.Invoke(crackShapes, crack);
                            /// ... and return based on the info the delegate returned.
                            if (bContinue == false)
                            {
                                /// if the hit delegate returned false this reports to the caller-
                                /// that this method should not continue enumeration...
                                return HitTestResult.HitFound_Done;
                            }
                            /// ... otherwise the enumeration should continue...
                            return HitTestResult.HitFound_Continue;
                        }
                    }
                    crackRegionCollection.Advance(crack!, out crack);
                }
            }

            return HitTestResult.NoHit;
        }
        /// <summary>
        /// The first crack region is the outer contour and every later one a hole. The point hits
        /// when it lies inside the outer polygon and outside every hole. A region that yields no
        /// points is ignored, and a shape without regions never hits.
        /// </summary>
        private bool HitTestCrackRegions(ICrackRegionShape crackRegionShape, MediaPoint pt, MediaPoint offset)
        {
            IAccessElements<ICrackRegion>? crackRegionsCollection = crackRegionShape.CrackRegions;
            /// build a render scale info to use in GeneratePolygon.
            RenderScaleInfo renderScaleInfo = default;
            renderScaleInfo.BmPixelWidthScale = 1.0;
            renderScaleInfo.BmPixelHeightScale = 1.0;
            // Scale 1 and a viewport starting at 0 make the generated polygon use scene
            // coordinates including the offset, so pt can be compared without conversion.
            renderScaleInfo.ViewPort = new Rect(0.0, 0.0, 1000000, 1000000);

            if (crackRegionsCollection != null)
            {
                int i = 0;
                // A fresh buffer per call, presized from the last render, so hit tests do not
                // touch a render's buffer.
                PointsBufferHelper bufferHelper = new PointsBufferHelper(this.lastTimePointsBufferSize);
                crackRegionsCollection.Advance(null, out ICrackRegion? region);
                while (region != null)
                {
                    if (i == 0)//just check first one : base crack polygon
                    {
                        // Performance data is not collected for hit tests, so null is passed.
                        GeneratePolygon(region, renderScaleInfo, bufferHelper, null, offset, out int pointsCnt);
                        if (pointsCnt > 0)
                        {
                            bool bIn = IsInsidePolygon(pt, bufferHelper.PointsArray, pointsCnt);
                            if (bIn == false)
                            {
                                return false;//not in first crack region - so there is no hit
                            }
                        }
                    }
                    else//other crack regions : hole - no fill
                    {
                        GeneratePolygon(region, renderScaleInfo, bufferHelper, null, offset, out int pointsCnt);
                        if (pointsCnt > 0)
                        {
                            bool bIn = IsInsidePolygon(pt, bufferHelper.PointsArray, pointsCnt);
                            if (bIn == true)
                            {
                                return false;//in hole - so there is no hit
                            }
                        }
                    }

                    i++;
                    crackRegionsCollection.Advance(region, out region);
                }

                // i counts the regions visited; reaching here with i above 0 means the outer
                // region held the point and no hole did.
                if (i > 0)//hit in base crack region and at least not in a hole
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the polygons of one collection and reports only the first one that contains the
        /// point, returning Done or Continue based on the delegate's answer.
        /// </summary>
        private HitTestResult HitTestPolygons(IPolygonShapes polygonShapes, MediaPoint point, Func<IShapes, IShape, bool> hitDelegate)
        {
            IAccessElements<IPolygonShape>? polygonCollection = polygonShapes.ShapeCollection;
            if (polygonCollection == null)
            {
                return HitTestResult.NoHit;
            }
            // The offset shifts the bounding box for the prefilter and the test point for the ring
            // test.
            MediaPoint offset = polygonShapes.Offset;
            polygonCollection.Advance(null, out IPolygonShape? polygonShape);
            while (polygonShape != null)
            {
                /// check bounding box first
                if (HitTestBoundingBox(polygonShape, point, offset))
                {
                    /// iterate polygon points
                    bool hit = HitTestPolygonPoints(polygonShape, point, offset);
                    if (hit == true)
                    {
                        /// a hit was found, invoke the callback...
                        bool tempRetVal = hitDelegate.Invoke(polygonShapes, polygonShape);
                        /// ... and return based on the info the delegate returned.
                        if (tempRetVal == false)
                        {
                            /// if the hit delegate returned false this reports to the caller
                            /// that this method should not continue enumeration...
                            return HitTestResult.HitFound_Done;
                        }
                        /// ... otherwise the enumeration should continue...
                        return HitTestResult.HitFound_Continue;
                    }
                }
                polygonCollection.Advance(polygonShape, out polygonShape);
            }

            /// if we get here no hit was found in this collection of polygons

            return HitTestResult.NoHit;
        }

        /// <summary>
        /// Returns true as soon as any ring contains the point; rings are not treated as holes
        /// here.
        /// </summary>
        private bool HitTestPolygonPoints(IPolygonShape polygonShape, MediaPoint point, MediaPoint offset)
        {
            IAccessElements<IPolygonPoints>? polygonPointsAccess = polygonShape.PolygonPoints;
            if (polygonPointsAccess == null)
            {
                return false;
            }
            polygonPointsAccess.Advance(null, out IPolygonPoints? polygonPointsShape);
            while (polygonPointsShape != null)
            {
                int pointsCount = 0;
                System.Windows.Point[]? polygonPoints = null;
                polygonPointsShape.GetPoints(ref polygonPoints, ref pointsCount);
                if (pointsCount > 0)
                {
                    /// The polygon points are in local coordinates,
                    /// so the point for the hit test is moved into the local coordinate set.
                    System.Windows.Point newPoint = new System.Windows.Point(point.X - offset.X, point.Y - offset.Y);
                    /// call hit-test master...
                    bool bRes = IsInsidePolygon(newPoint, polygonPoints, pointsCount);
                    if (bRes == true)
                    {
                        return true;
                    }
                }

                polygonPointsAccess.Advance(polygonPointsShape, out polygonPointsShape);
            }
            return false;
        }
        #endregion HitTest
        #region RenderCracks
        /// <summary>
        /// used for internal rendering
        /// </summary>
        private struct RenderCracksInfo
        {
            /// <summary>
            /// Bundles everything one crack collection needs for drawing. The struct is copied into
            /// each call, but PointsBuffer and PerfInfo are references, so buffer growth and timing
            /// are shared.
            /// </summary>
            public IPolylinePainter PolylinePainter;
            public ICrackRegionShapes CrackShapes;
            public ICrackRegionShape CrackRegionShape;
            public RenderScaleInfo RenderScaleInfo;
            public PerformanceInfo? PerfInfo;
            public PointsBufferHelper PointsBuffer;
            public System.Windows.Point Offset;
        }
        /// <summary>
        /// With DrawSubClass set, the outline uses the collection's fill color instead of its draw
        /// color.
        /// </summary>
        private static void RenderPolylinesNotFilled(RenderCracksInfo renderInfo, PointsBufferHelper pointsBufferHelper, int count)
        {
            System.Windows.Media.Color extDrawColor;
            if (renderInfo.CrackShapes.DrawSubClass)
            {
                extDrawColor = renderInfo.CrackShapes.FillColor;
            }
            else
            {
                extDrawColor = renderInfo.CrackShapes.DrawColor;
            }
            renderInfo.PolylinePainter.DrawLines(RegionVisualWBM.DrawingColorFromMediaColor(extDrawColor), pointsBufferHelper.PointsArray, count);
        }
        /// <summary>
        /// Variants taking an explicit color, used by the filled renderer to choose fill and stroke
        /// itself.
        /// </summary>
        private static void RenderPolylinesNotFilled(RenderCracksInfo renderInfo, PointsBufferHelper pointsBufferHelper, int count, System.Windows.Media.Color extDrawColor)
        {
            renderInfo.PolylinePainter.DrawLines(RegionVisualWBM.DrawingColorFromMediaColor(extDrawColor), pointsBufferHelper.PointsArray, count);
        }
        private static void RenderPolylinesFilled(RenderCracksInfo renderInfo, PointsBufferHelper pointsBufferHelper, int count)
        {
            renderInfo.PolylinePainter.FillPolygon(RegionVisualWBM.DrawingColorFromMediaColor(renderInfo.CrackShapes.FillColor), pointsBufferHelper.PointsArray, count);
        }
        private static void RenderPolylinesFilled(RenderCracksInfo renderInfo, PointsBufferHelper pointsBufferHelper, int count, System.Windows.Media.Color extFillColor)
        {
            renderInfo.PolylinePainter.FillPolygon(RegionVisualWBM.DrawingColorFromMediaColor(extFillColor), pointsBufferHelper.PointsArray, count);
        }

        /// <summary>
        /// Runs the shared converter and, when performance data is requested, adds the conversion
        /// time to Cracks2PolygonTime.
        /// </summary>
        private static void GeneratePolygon(ICrackRegion crackRegion, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, PerformanceInfo? perfInfo
                                            , MediaPoint offset, out int pointsCnt)
        {
            Stopwatch? sw = null;
            /// measure elapsed time....
            /// for all detail-levels we have to build a polygon from cracks...
            if (perfInfo != null)
            {
                sw = new Stopwatch();
                sw.Start();
            }
            cracksToPolygon.GeneratePolygon(crackRegion, renderScaleInfo, bufferHelper, offset, out pointsCnt);
            if (perfInfo != null)
            {
                sw!.Stop();
                perfInfo.Cracks2PolygonTime += sw.Elapsed;
            }
        }
        /// <summary>
        /// Render all crack region shapes of one collection.
        /// </summary>
        private void GDIRenderCrackRegions(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper? pointsBuffer, ICrackRegionShapes crackShapes
                                           , RegionRenderData renderData, System.Windows.Point offset, PerformanceInfo? perfInfo)
        {
            // Creates the shared buffer on first use, starting at last render's largest size, and
            // returns it to GDIRenderShapes through the ref parameter.
            if (pointsBuffer == null)
            {
                pointsBuffer = new PointsBufferHelper(this.lastTimePointsBufferSize);
            }

            // One info value serves the whole collection; only CrackRegionShape changes per
            // element.
            RenderCracksInfo renderInfo = new RenderCracksInfo()
            {
                RenderScaleInfo = renderScaleInfo
                                                                                    ,CrackShapes = crackShapes
                                                                                    ,PolylinePainter = polylinePainter
                                                                                    ,PointsBuffer = pointsBuffer
                                                                                    ,Offset = offset
                                                                                    ,PerfInfo = perfInfo
            };

            IAccessElements<ICrackRegionShape>? crackShapeList = crackShapes.ShapeCollection;

            if (crackShapeList != null)
            {
                crackShapeList.Advance(null, out ICrackRegionShape? crackShape);
                while (crackShape != null)
                {
                    renderInfo.CrackRegionShape = crackShape;
                    GDIRenderCrackRegion(renderInfo, renderData);
                    crackShapeList.Advance(crackShape, out crackShape);
                }
            }
        }
        /// <summary>
        /// Skips disabled collections and regions outside the viewport, draws very small regions as
        /// their box, and otherwise draws them as outlines or filled with or without holes. Only
        /// fully drawn regions with a box can add a hilite.
        /// </summary>
        private void GDIRenderCrackRegion(RenderCracksInfo renderInfo, RegionRenderData renderData)
        {
            if (renderInfo.CrackShapes.DrawDisabled)
                return;

            //render check : do not render if bounding box is very small
            Rect boundingBox = new Rect();
            bool bBoundingBoxValid = renderInfo.CrackRegionShape.GetBoundingBox(ref boundingBox);
            if (bBoundingBoxValid)
            {
                boundingBox.Offset(renderInfo.Offset.X, renderInfo.Offset.Y);
                if (!boundingBox.IntersectsWith(renderInfo.RenderScaleInfo.ViewPort))
                {
                    return;
                }
            }
            // Example with defaults: a region whose larger side covers 1.5 pixels is not drawn,
            // and one covering 4 pixels is drawn as its box.
            if (bBoundingBoxValid)
            {
                double bbSize = Math.Max(boundingBox.Width * renderInfo.RenderScaleInfo.BmPixelWidthScale, boundingBox.Height * renderInfo.RenderScaleInfo.BmPixelHeightScale);
                if (this.renderOptions.BoundingBoxSizeCrackRegionDoNotRender >= bbSize)
                {
                    return;
                }
                else if (this.renderOptions.BoundingBoxSizeCrackRegionRenderBoundingBox >= bbSize)
                {
                    GDIRenderBoundingBox(renderInfo, boundingBox);
                    return;
                }
            }

            // With neither fill nor outline requested, a region is not drawn but can still be
            // hilited.
            if (!renderInfo.CrackShapes.DrawFilled)
            {
                if (renderInfo.CrackShapes.DrawOutline)
                {
                    GDIRenderCrackRegionNotFilled(renderInfo);
                }
            }
            else
            {
                if (renderInfo.CrackRegionShape.HasHoles == false)
                {
                    GDIRenderCrackRegionFilledNoHoles(renderInfo);
                }
                else
                {
                    GDIRenderCrackRegionFilled(renderInfo);
                }
            }

            if (bBoundingBoxValid)
            {
                // The hilite is looked up by the collection and shape IDs; the stored box already
                // includes the offset.
                HiliteInformation2? info = renderData.GetSingleHiliteInformation(renderInfo.CrackShapes.ShapesID, renderInfo.CrackRegionShape.ShapeID);
                if (info != null)
                {
                    AddHilitingInfo(info, boundingBox);
                }
            }
        }
        /// <summary>
        /// Draws a box for a tiny crack region, filled with the fill color and/or outlined with the
        /// draw color according to the collection's flags.
        /// </summary>
        private static void GDIRenderBoundingBox(RenderCracksInfo renderInfo, Rect boundingBox)
        {
            System.Drawing.Point[] points = new System.Drawing.Point[5];
            int left;
            points[0].X = points[3].X = points[4].X = left = (int)boundingBox.Left;
            points[0].Y = points[1].Y = points[4].Y = left = (int)boundingBox.Top;
            points[1].X = points[2].X = left = (int)(boundingBox.Left + boundingBox.Width);
            points[2].Y = points[3].Y = left = (int)(boundingBox.Top + boundingBox.Height);

            for (int i = 0; i < points.Length; i++)
            {
                points[i] = TransformToBitmapCoords(renderInfo.RenderScaleInfo, points[i]);
            }
            MediaColor drawColorAll = renderInfo.CrackShapes.FillColor;
            if (renderInfo.CrackShapes.DrawFilled)
            {
                renderInfo.PolylinePainter.FillPolygon(DrawingColorFromMediaColor(drawColorAll), points, points.Length);
            }
            if (renderInfo.CrackShapes.DrawOutline)
            {
                renderInfo.PolylinePainter.DrawLines(DrawingColorFromMediaColor(renderInfo.CrackShapes.DrawColor), points, points.Length);
            }
        }
        /// <summary>
        /// Render one crack region in outline mode.
        /// </summary>
        private static void GDIRenderCrackRegionNotFilled(RenderCracksInfo renderInfo)
        {
            // Each region, the outer contour and every hole, is drawn as its own line strip; the
            // stopwatch measures only the drawing and adds it to RenderTimeCracks.
            IAccessElements<ICrackRegion>? crackRegionsCollection = renderInfo.CrackRegionShape.CrackRegions;
            if (crackRegionsCollection == null)
            {
                return;
            }

            Stopwatch? crackPerf = null;
            if (renderInfo.PerfInfo != null)
            {
                crackPerf = new Stopwatch();
            }
            crackRegionsCollection.Advance(null, out ICrackRegion? region);
            while (region != null)
            {
                // Conversion time is recorded separately inside GeneratePolygon.
                GeneratePolygon(region, renderInfo.RenderScaleInfo, renderInfo.PointsBuffer, renderInfo.PerfInfo, renderInfo.Offset, out int pointsCnt);

                if (crackPerf != null)
                {
                    crackPerf.Start();
                }

                RenderPolylinesNotFilled(renderInfo, renderInfo.PointsBuffer, pointsCnt);

                if (crackPerf != null)
                {
                    crackPerf.Stop();
                }
                crackRegionsCollection.Advance(region, out region);
            }

            if (crackPerf != null)
            {
                renderInfo.PerfInfo.RenderTimeCracks += crackPerf.Elapsed;
            }
        }
        /// <summary>
        /// Render one crack region in filled mode.
        /// </summary>
        private static void GDIRenderCrackRegionFilled(RenderCracksInfo renderInfo)
        {
            // All regions are added to one path so the outer contour and holes are filled in one
            // FillPath call.
            IAccessElements<ICrackRegion>? crackRegionsCollection = renderInfo.CrackRegionShape.CrackRegions;
            if (crackRegionsCollection == null)
            {
                return;
            }

            // The path must be destroyed at the end; it is released after filling.
            renderInfo.PolylinePainter.CreatePath(out object path);

            Stopwatch? crackPerf = null;
            if (renderInfo.PerfInfo != null)
            {
                crackPerf = new Stopwatch();
            }

            /// do for each crack region ...
            crackRegionsCollection.Advance(null, out ICrackRegion? region);
            while (region != null)
            {
                GeneratePolygon(region, renderInfo.RenderScaleInfo, renderInfo.PointsBuffer, renderInfo.PerfInfo, renderInfo.Offset, out int pointsCnt);

                if (crackPerf != null)
                {
                    crackPerf.Start();
                }

                // The buffer is overwritten by the next region, so each polygon is added to the
                // path right after conversion.
                renderInfo.PolylinePainter.AddPolygon(path, renderInfo.PointsBuffer.PointsArray, pointsCnt);

                if (crackPerf != null)
                {
                    crackPerf.Stop();
                }
                crackRegionsCollection.Advance(region, out region);
            }

            if (crackPerf != null)
            {
                crackPerf.Start();
            }

            MediaColor strokeColor;
            MediaColor fillColor;
            // DrawSubClass selects the collection's fill color, otherwise its draw color is used.
            if (renderInfo.CrackShapes.DrawSubClass == true)
            {
                MediaColor tmp = renderInfo.CrackShapes.FillColor;
                fillColor = strokeColor = tmp;
            }
            else
            {
                MediaColor tmp = renderInfo.CrackShapes.DrawColor;
                fillColor = strokeColor = tmp;
            }

            renderInfo.PolylinePainter.FillPath(path, RegionVisualWBM.DrawingColorFromMediaColor(fillColor));
            if (renderInfo.CrackShapes.DrawOutline)
            {
                if (fillColor != strokeColor)
                {
                    renderInfo.PolylinePainter.DrawPath(path, RegionVisualWBM.DrawingColorFromMediaColor(strokeColor));
                }
            }
            renderInfo.PolylinePainter.DestroyPath(ref path);

            if (crackPerf != null)
            {
                crackPerf.Stop();
                renderInfo.PerfInfo.RenderTimeCracks += crackPerf.Elapsed;
            }
        }
        /// <summary>
        /// Render one crack region in filled mode if there are no holes.
        /// </summary>
        private static void GDIRenderCrackRegionFilledNoHoles(RenderCracksInfo renderInfo)
        {
            // Used when the shape has no holes, so only its first region is converted and filled.
            IAccessElements<ICrackRegion>? crackRegionsCollection = renderInfo.CrackRegionShape.CrackRegions;
            if (crackRegionsCollection == null)
            {
                return;
            }

            if (crackRegionsCollection.Advance(null, out ICrackRegion? region) == false || region == null)
            {
                return;
            }

            // The conversion is timed inside GeneratePolygon; the stopwatch below measures only
            // the fill and goes into CracksRenderTime.
            GeneratePolygon(region, renderInfo.RenderScaleInfo, renderInfo.PointsBuffer, renderInfo.PerfInfo, renderInfo.Offset, out int pointsCnt);

            Stopwatch? crackPerf = null;
            if (renderInfo.PerfInfo != null)
            {
                crackPerf = new Stopwatch();
                crackPerf.Start();
            }

            MediaColor strokeColor;
            MediaColor fillColor;
            if (renderInfo.CrackShapes.DrawSubClass == true)
            {
                MediaColor tmp = renderInfo.CrackShapes.FillColor;
                fillColor = strokeColor = tmp;
            }
            else
            {
                MediaColor tmp = renderInfo.CrackShapes.DrawColor;
                fillColor = strokeColor = tmp;
            }
            RenderPolylinesFilled(renderInfo, renderInfo.PointsBuffer, pointsCnt, fillColor);
            if (renderInfo.CrackShapes.DrawOutline)
            {
                if (fillColor != strokeColor)
                {
                    RenderPolylinesNotFilled(renderInfo, renderInfo.PointsBuffer, pointsCnt, strokeColor);
                }
            }

            if (crackPerf != null)
            {
                crackPerf.Stop();
                renderInfo.PerfInfo.CracksRenderTime += crackPerf.Elapsed;
            }
        }
        #endregion RenderCracks
    }
}
