/*
 * Splits a region of interest of a 5D image into DataPackages, one for each sampled frame, plane,
 * channel and tile, and can thin that set to fit a memory budget. Setting MaxMbToAnalyze runs
 * ReduceData, which doubles the XY, Z and T zoom levels until ScaledPixelCount fits the budget.
 * GetPackages reads those levels to downscale rectangles and to sample frames and planes through
 * GetDistributedValues. Tile dimensions are whole multiples of the image's native tile size, grown
 * by GetOptimumTileSize up to a cap on pixels per buffer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;

namespace calnera.shareui.controls.histogram
{
    public class TileIterator
    {
        /// <summary>
        /// Byte cap for one tile buffer. Dividing it by the element size gives
        /// m_maxPixelsPerBuffer, for example 16,777,215 pixels for 2-byte elements.
        /// </summary>
        const Int32 MaxBufSizeBytes = 33554432 - 1; // 32 MByte


        private Roi m_region;
        private Int32 m_elementSize;
        private IEnumerable<Int32> m_channels;

        private Int32 m_maxPixelsPerBuffer;
        /// <summary>
        /// Sampling factors: the XY level divides both image axes, and the Z and T levels keep
        /// every nth plane or frame. Only ReduceData changes them, always by doubling, and they are
        /// never reset.
        /// </summary>
        private Int32 m_zoomLevelXY = 1;
        private Int32 m_zoomLevelZ = 1;
        private Int32 m_zoomLevelT = 1;

        private Int32 m_maxMbToAnalyze;

        private Int64 m_totalPixelCount;

        public TileIterator(Roi region, IEnumerable<Int32> channels)
        {
            m_region = region;
            m_channels = channels;
            m_elementSize = region.Image.PixelType.Info().SizeInBytes;
            // Runs while every zoom level is still 1, so this is the unreduced pixel count and
            // ReduceData's starting estimate.
            m_totalPixelCount = ScaledPixelCount;            
            m_maxPixelsPerBuffer = MaxBufSizeBytes / m_elementSize;
        }
        public Int32 MaxMbToAnalyze
        {
            get
            {
                return m_maxMbToAnalyze;
            }
            set
            {
                m_maxMbToAnalyze = value;
                // The zoom levels only ever grow, so each later set starts from the levels left by
                // earlier ones.
                ReduceData();
            }
        }

        
        /// <summary>
        /// Steps from min to max by modulo, or yields only the middle value when modulo exceeds
        /// half the count. Example: 0..9 with modulo 2 gives 0, 2, 4, 6, 8; with modulo 6, which is
        /// greater than 5, it gives 5; the single value 3..3 gives 3.
        /// </summary>
        public IEnumerable<Int32> GetDistributedValues(Int32 min, Int32 max, Int32 modulo)
        {
            if (min > max) throw new ArgumentException("max must not be smaller than min.");
            if (modulo <= 0) throw new ArgumentOutOfRangeException("modulo", "modulo must be positive.");

            Int32 count = max - min + 1;

            // if modulo is large, return middle
            if (modulo > count / 2)
            {
                yield return min + count / 2;
            }
            else
            {
                for (Int32 i = min; i <= max; i = i + modulo)
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// Reduces the data to analyze according to the given memory...
        /// </summary>
        private void ReduceData()
        {
            // A value of zero means there is no budget, and a region without an image, frames or
            // planes is left unchanged.
            if (MaxMbToAnalyze == 0) return;

            if (m_region.Image == null || m_region.FrameCount == 0 || m_region.PlaneCount == 0) return;

            // The budget in pixels; for example, 64 MB of 2-byte pixels is 33,554,432 pixels.
            Int64 maxPixelsToAnalyze = ((Int64)MaxMbToAnalyze * 1024 * 1024) / m_elementSize;
            Int64 actPixelsToAnalyze = m_totalPixelCount;

            // Determine tile sizes.
            Size tileSize = new Size();
            // Native tile size of plane 0 in the first frame that has planes; it bounds how far
            // the XY zoom may go.
            for (Int32 t = 0; t < m_region.Image.Bounds.SizeT; t++)
            {
                if (m_region.Image.GetSizeZ(t) > 0)
                {
                    tileSize = m_region.Image.GetTileSize(t, 0);
                    break;
                }
            }

            // Set zoom levels fit analyze within maximum...
            while (actPixelsToAnalyze > maxPixelsToAnalyze)
            {
                Int64 oldPixCount = actPixelsToAnalyze;

                // The XY level doubles only while the downscaled image is wider or taller than one
                // tile. For example, a 4096-pixel width with 512-wide tiles lets the level double
                // from 1, 2 and 4, then stop at 8. Dividing by four is an estimate, not a recount.
                if ((m_region.Image.Bounds.SizeX / m_zoomLevelXY > tileSize.Width) || (m_region.Image.Bounds.SizeY / m_zoomLevelXY > tileSize.Height))
                {
                    m_zoomLevelXY *= 2;
                    actPixelsToAnalyze = actPixelsToAnalyze / 4;

                    if (actPixelsToAnalyze <= maxPixelsToAnalyze) break;
                }
                
                // Z and then T are doubled, and each doubling is followed by an exact recount over
                // the packages.
                m_zoomLevelZ *= 2;
                actPixelsToAnalyze = ScaledPixelCount;
                if (actPixelsToAnalyze <= maxPixelsToAnalyze) break;
                
                m_zoomLevelT *= 2;
                actPixelsToAnalyze = ScaledPixelCount;
                // If the count is unchanged since the start of the pass, sampling can reduce
                // nothing further, so the loop ends even above the budget.
                if (actPixelsToAnalyze == oldPixCount) break;
                
            }


        }


        public Int64 TotalPixelCount
        {
            get 
            {
                return m_totalPixelCount;
            }
        }

        public Int64 ScaledPixelCount
        {
            get
            {
                // Enumerates every package with the current zoom levels on each access; nothing is
                // cached.
                return GetPackages().Sum(p => p.PixelCount);
            }
        }

        public IEnumerable<DataPackage> GetPackages()
        {
            IImage5D img = m_region.Image;

            // With no image or no frames, no packages are yielded.
            if (img == null || img.Bounds.SizeT == 0) yield break;

            // Zoom receives the reciprocal of the level, for example 0.25 at XY level 4.
            // markedRect is the whole image plane and picked1Rect is the region.
            Double zoomXY = 1.0 / m_zoomLevelXY;

            Rectangle markedRect = img.Bounds.Bounds2D;
            markedRect.Zoom(zoomXY);

            Rectangle picked1Rect = m_region.Bounds;
            picked1Rect.Zoom(zoomXY);

            // Clamping the start to the end keeps min <= max for GetDistributedValues, which would
            // otherwise throw when the region starts past the image's last frame.
            int endFrame = Math.Min(img.Bounds.SizeT - 1, m_region.LastFrame);
            int startFrame = Math.Min(endFrame, m_region.FirstFrame);
            foreach (int t in GetDistributedValues(startFrame, endFrame, m_zoomLevelT))
            {
                Int32 z = img.GetSizeZ(t);

                // Frames without planes produce no packages.
                if (z == 0) continue;

                Int32 endPlane = Math.Min(z - 1, m_region.LastPlane);
                Int32 startPlane = Math.Min(endPlane, m_region.FirstPlane);
                foreach (Int32 subPlane in GetDistributedValues(startPlane, endPlane, m_zoomLevelZ))
                {
                    Rectangle zoomed = img.GetPlaneRectangle(t, subPlane);
                    zoomed.Zoom(zoomXY);

                    // Limits each plane's rectangle to the region.
                    zoomed.Intersect(picked1Rect);

                    Size tileSize = GetOptimumTileSize(zoomed, img.GetTileSize(t, subPlane), m_maxPixelsPerBuffer);
                    foreach (Int32 c in m_channels)
                    {
                        // Tiles run column by column within each channel, and the last column and
                        // row are trimmed. For example, a width of 1000 with 384-wide tiles gives
                        // 384, 384 and 232.
                        for (Int32 x = zoomed.Left; x < zoomed.Right; x = x + tileSize.Width)
                        {
                            Int32 w = (x + tileSize.Width <= zoomed.Right) ? tileSize.Width : zoomed.Right - x;
                            for (Int32 y = zoomed.Top; y < zoomed.Bottom; y = y + tileSize.Height)
                            {
                                Int32 h = (y + tileSize.Height <= zoomed.Bottom) ? tileSize.Height : zoomed.Bottom - y;
                                
                                // Every package carries markedRect alongside its own tile
                                // rectangle.
                                yield return new DataPackage(t, subPlane, c, markedRect, new Rectangle(x, y, w, h));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grows the native tile in whole tile steps while a dimension is still below the rect's.
        /// It widens when the width is not larger than the height or the height cannot grow, and
        /// otherwise grows the height. It stops before the area reaches maxPixelCount. Example:
        /// 256x256 tiles in a 2000x1000 rect with a cap of 1,000,000 end at 1024x768, because
        /// 1024x1024 would reach the cap. The result is never smaller than the native tile.
        /// </summary>
        private static Size GetOptimumTileSize(Rectangle rect, Size tileSize, Int32 maxPixelCount)
        {
            Int32 w = tileSize.Width;
            Int32 h = tileSize.Height;
            while (true)
            {
                var newW = w;
                var newH = h;
                var newWidth = w < rect.Width;
                var newHeight = h < rect.Height;
                if (newWidth && (w <= h || !newHeight))
                {
                    newW = newW + tileSize.Width;
                }
                else if (newHeight && (h < w || !newWidth))
                {
                    newH = newH + tileSize.Height;
                }
                else
                {
                    break;
                }
                
                if (newW * newH >= maxPixelCount) break;

                w = newW;
                h = newH;
            }

            return new Size(w, h);
        }
    }
}
