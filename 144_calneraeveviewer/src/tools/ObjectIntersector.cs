/*
 * Finds which stored objects lie under a screen selection. It reads the renderer's picking buffer,
 * where each pixel carries geometry ids, and maps those ids to object ids through an ObjectIdCache
 * built from the same viewer model. Brush and freehand selections are first turned into a
 * one-byte-per-pixel mask, either from an RGBA brush image or by rasterising the freehand outline
 * with WPF. All three entry points then meet in the rectangle overload. That overload scans the
 * buffer once for ids inside the selection and, when only whole objects are wanted, a second time
 * for ids outside it, dropping every object seen in both scans.
 */
using calnera.eve;
using calnera.eve.Overlays;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Brushes = System.Windows.Media.Brushes;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.eveviewer.tools
{
    internal class ObjectIntersector
    {
        private EveViewerModel viewerModel;
        /// <summary>
        /// Resolves geometry ids read from the picking buffer to object ids; ConvertToObjectIds
        /// queries it from several threads at once.
        /// </summary>
        private ObjectIdCache objectIdCache;

        public ObjectIntersector(EveViewerModel viewerModel)
        {
            this.viewerModel = viewerModel;
            objectIdCache = new ObjectIdCache(viewerModel);
        }

        internal HashSet<long> GetIntersectedObjects(byte[] brushMask, bool includePartiallyIntersectedObjects)
        {
            var width = viewerModel.InternalModel.RenderSettings.RenderWidth;
            var height = viewerModel.InternalModel.RenderSettings.RenderHeight;

            // brushMask is an RGBA image at render size, so it must hold at least 4 * width *
            // height bytes; only its alpha byte per pixel is kept.
            byte[] alphaMask = ExtractAlphaChannel(brushMask, width, height);
            Rectangle screenRect = new Rectangle(0, 0, width, height);

            // The whole screen is the bounding rectangle, so the mask alone decides the area; true
            // is passed here, so any object with a pixel under a painted brush pixel is returned
            // whatever includePartiallyIntersectedObjects holds.
            return GetIntersectedObjects(screenRect, true, alphaMask);
        }

        internal HashSet<long> GetIntersectedObjects(PathOverlayShape freedrawPath, bool includePartiallyIntersectedObjects)
        {
            System.Windows.Shapes.Path uiPath = GeneratePathShape(freedrawPath);
            var width = viewerModel.InternalModel.RenderSettings.RenderWidth;
            var height = viewerModel.InternalModel.RenderSettings.RenderHeight;

            // The mask is sized from the render settings, while CollectGeoIdsForRect indexes it
            // with the picking buffer's width, so both sizes have to match for mask pixels to line
            // up with picking pixels.
            var maskBuffer = GenerateMaskBuffer(uiPath, width, height);
            Rectangle screenRect = new Rectangle(0, 0, width, height);

            return GetIntersectedObjects(screenRect, includePartiallyIntersectedObjects, maskBuffer);
        }

        internal HashSet<long> GetIntersectedObjects(Rectangle rectangle, bool includePartiallyIntersectedObjects, byte[]? maskBuffer = null)
        {
            // The buffer is fetched once and both scans below read the same data.
            viewerModel.EveCore.Controller.RetrievePickingBuffer(out var data, out var width, out var height);

            // First scan: ids of all pixels inside the rectangle, or under a nonzero mask pixel.
            var geoIds = CollectGeoIdsForRect(data, width, height, rectangle, true, maskBuffer);
            var completlyIntersectedStorageObjectIds = ConvertToObjectIds(geoIds);

            if (!includePartiallyIntersectedObjects)
            {
                // Second scan: ids of pixels outside the selection, taken over the whole buffer.
                var geoIds1 = CollectGeoIdsForRect(data, width, height, rectangle, false, maskBuffer);
                var completlyOrPartiallyIntersectedStorageObjectIds = ConvertToObjectIds(geoIds1);

                // An object seen both inside and outside is removed, so only objects lying wholly
                // inside remain; e.g. object A drawn only inside stays, object B straddling the
                // edge is dropped.
                completlyIntersectedStorageObjectIds.ExceptWith(completlyOrPartiallyIntersectedStorageObjectIds);
            }

            return completlyIntersectedStorageObjectIds;
        }

        internal static byte[] ExtractAlphaChannel(byte[] rgbaBuffer, int bufWidth, int bufHeight)
        {
            // One byte per pixel, taken from the fourth byte of each 4-byte pixel; e.g. pixel 2's
            // value comes from index 2 * 4 + 3 = 11.
            var alphaMask = new byte[bufWidth * bufHeight];
            for (int i = 0; i < alphaMask.Length; i++)
            {
                alphaMask[i] = rgbaBuffer[i * 4 + 3];
            }

            return alphaMask;
        }

        /// <summary>
        /// Encodes the bitmap as a single-frame PNG; FileMode.Create replaces any existing file at
        /// the path.
        /// </summary>
        private static void WriteToDisk(RenderTargetBitmap maskBmp, String path)
        {
            using var stream1 = new FileStream(path, FileMode.Create);
            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(maskBmp));
            enc.Save(stream1);
        }

        private byte[] GenerateMaskBuffer(System.Windows.Shapes.Path uiPath, int width, int height)
        {
            var dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Both a fill and a pen of the path's stroke width are drawn, so pixels under the
                // outline's stroke count as well as the enclosed area; anti-aliased edge pixels
                // get partial alpha, and any alpha above 0 counts as selected later.
                dc.DrawGeometry(Brushes.White, new System.Windows.Media.Pen(Brushes.White, uiPath.StrokeThickness), uiPath.Data);
            }
            // At 96 DPI one device-independent unit is one pixel, so path coordinates map straight
            // onto buffer pixels; Pbgra32 stores B, G, R, A, which puts alpha at byte 3 as
            // ExtractAlphaChannel expects.
            var rtb = new RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(dv);

            byte[] buffer = new byte[width * height * 4];

            // A row stride of width * 4 bytes gives a tightly packed, top-down copy.
            rtb.CopyPixels(buffer, width * 4, 0);

            var maskBuffer = ExtractAlphaChannel(buffer, width, height);

            return maskBuffer;
        }

        /// <summary>
        /// Returns the distinct geometry ids whose pixels fall inside the selection when inside is
        /// true, or outside it when inside is false. The selection is the rectangle, or the nonzero
        /// pixels of maskBuffer when one is given. A zero-sized buffer yields an empty set.
        /// </summary>
        private HashSet<int> CollectGeoIdsForRect(uint[] values, int width, int height, Rectangle rectangle, bool inside, byte[] maskBuffer)
        {
            if (width <= 0 || height <= 0)
            {
                return new HashSet<Int32>();
            }

            // Rows run in parallel, so a concurrent dictionary serves as a thread-safe set; the
            // byte value is never read.
            var geoIds = new ConcurrentDictionary<Int32, byte>();

            var nCells = width * height;
            // Number of uint entries per pixel; e.g. 3 entries per pixel means values.Length = 3 *
            // nCells. FindFirstNonSliceId reads three entries from each pixel start, so this must
            // be at least 3.
            var stride = values.Length / nCells;

            // Clamps the rectangle to the buffer so indexing stays in range.
            var startX = Math.Max(0, rectangle.Left);
            var endX = Math.Min(width - 1, rectangle.Right);
            var startY = Math.Max(0, rectangle.Top);
            var endY = Math.Min(height - 1, rectangle.Bottom);

            // The outside scan covers every row and column, since outside pixels can be anywhere
            // on screen.
            var loopStartY = inside ? startY : 0;
            var loopEndY = inside ? endY : height;

            // Dadurch, dass im Fall von Inside nur die Auswahl-Rect-Bounds iteriert werden, fängt man den äußeren Bereich ab
            var loopStartX = inside ? startX : 0;
            var loopEndX = inside ? endX : width;

            // Each row runs as its own task with its own previousGeoId, so runs of equal ids are
            // tracked per row.
            Parallel.For(loopStartY, loopEndY, y =>
            {
                // Picking-buffer rows are read bottom-up while the rectangle and mask are
                // top-down; e.g. with height 600, screen row 0 reads buffer row 599.
                var y0 = height - 1 - y;

                var previousGeoId = -1;

                for (int x = loopStartX; x < loopEndX; x++)
                {
                    // cellI addresses the flipped picking row, while maskI uses the unflipped
                    // screen row.
                    var cellI = (y0 * width + x) * stride;
                    var maskI = y * width + x;

                    // For faster iteration skip all the empty values at the start
                    int geoId = FindFirstNonSliceId(values, cellI);

                    // The picking buffer also contains slice values (< 4), so skip them
                    if (geoId >= 4)
                    {
                        // Rectangle case: pixel position alone decides the side.
                        if (maskBuffer == null)
                        {
                            // Case: Checking for not completly intersected (fully inside rect)
                            bool mask = inside || x >= startX && x <= endX && y >= startY && y <= endY;

                            // Incrementally tracking the previously read geoId not only speeds up iteration but is absolutely required for the intersection mode.
                            // Making sure that the intersection is actually returning a transition from globally outside in to inside is achieved through this additional tracking and the mask bool.
                            if (previousGeoId != geoId && inside == mask)
                            {
                                // previousGeoId only skips rewriting the same id along a run of
                                // pixels in a row; repeats across rows or runs are merged by the
                                // dictionary.
                                geoIds[geoId] = 0;
                                previousGeoId = geoId;
                            }
                        }
                        else
                        {
                            // Case: Mask drawn by a freehand or brush drawn selection
                            var maskValue = maskBuffer[maskI];

                            // Incrementally tracking the previously read geoId not only speeds up iteration but is absolutely required for the intersection mode.
                            // Making sure that the intersection is actually returning a transition from globally outside in to inside is achieved through this additional tracking.
                            bool partialAreaMask = maskValue > 0;
                            // Mask case: a pixel counts as selected when its mask value is above
                            // 0, and its id is recorded when that side matches the scan.
                            if (previousGeoId != geoId && partialAreaMask == inside)
                            {
                                geoIds[geoId] = 0;
                                previousGeoId = geoId;
                            }
                        }
                    }
                }
            });

            // Snapshot taken after Parallel.For has finished, so every row's writes are included.
            return geoIds.Keys.ToHashSet();
        }

        /// <summary>
        /// Returns the first of the three entries at i that is 4 or more, else 0, which callers
        /// treat as empty; e.g. entries 2, 0, 17 give 17.
        /// </summary>
        internal static int FindFirstNonSliceId(uint[] values, int i)
        {
            for (int j = 0; j < 3; j++)
            {
                uint val = values[i + j];
                if (val >= 4)
                {
                    return (int)val;
                }
            }
            return 0;
        }

        /// <summary>
        /// Looks up each geometry id in parallel and drops those that map to object id 0.
        /// </summary>
        private HashSet<Int64> ConvertToObjectIds(HashSet<Int32> uniqueGeoIds)
        {
            var storageObjectIds = new ConcurrentBag<Int64>();

            Parallel.ForEach(uniqueGeoIds, geoId =>
            {
                var objectId = objectIdCache.GetObjectId(geoId);

                if (objectId != 0)
                {
                    storageObjectIds.Add(objectId);
                }
            });

            // Several geometry ids can share one object id; the set keeps each object once.
            var hashSetStorageObjectIds = storageObjectIds.ToHashSet();

            return hashSetStorageObjectIds;
        }

        /// <summary>
        /// Builds a closed, filled WPF Path from the freehand points; LineSegments[0] needs at
        /// least one point, so an empty list throws.
        /// </summary>
        internal static System.Windows.Shapes.Path GeneratePathShape(PathOverlayShape path)
        {
            PathFigure figure = new PathFigure();

            // Set the starting point
            figure.StartPoint = path.LineSegments[0].Point;

            // Close and fill the path
            figure.IsClosed = true;
            // Closing joins the last point back to the first, so an open stroke still encloses an
            // area to fill.
            figure.IsFilled = true;

            foreach (var segment in path.LineSegments.Skip(1))
            {
                figure.Segments.Add(new System.Windows.Media.LineSegment(segment.Point, true));
            }

            // Create a PathGeometry to hold the figure
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);

            // Create a Path and assign the geometry to it
            System.Windows.Shapes.Path uiPath = new System.Windows.Shapes.Path();
            uiPath.Data = geometry;
            // GenerateMaskBuffer uses this thickness for its pen, so it widens the selected area.
            uiPath.StrokeThickness = path.StrokeThickness;
            uiPath.Stroke = new SolidColorBrush(Colors.White);
            uiPath.Fill = new SolidColorBrush(Colors.White);
            uiPath.Visibility = Visibility.Visible;

            return uiPath;
        }
    }
}
