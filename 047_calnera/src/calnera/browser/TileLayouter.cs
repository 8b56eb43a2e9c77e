/*
 * Gallery layouter that keeps each item's free position in a native coordinate system tied to a
 * fixed native tile size, while the base layouter holds positions at the current tile size. The
 * ratio between the two is m_nativeScaleFactor, recomputed whenever the tile size or the native
 * tile size changes. setPosition and setNativePosition write both views, dividing or multiplying
 * by that factor. processScaleChange re-derives the base positions from the stored native ones
 * rather than from the previous base positions.
 */
using System;
using System.Collections.Generic;
using calnera.browser.gallery;
using System.Drawing;


using gal = calnera.browser.gallery;
using grp = System.Drawing;
using grpd = System.Drawing.Drawing2D;
using drs = System.Diagnostics;

namespace calnera.browser
{
    public class TileLayouter : gal.FreePositionLayouter
    {
        /// <summary>
        /// A null position storage is replaced by an empty one. Setting CacheExtendFactor changes
        /// the instance returned by getInstance, not a setting of this layouter alone.
        /// </summary>
        public TileLayouter (Size nativeTileSize,
                             PositionStorage positionStorage)
        {
            m_nativeScaleFactor = 1;
            m_namedPositionStorage = positionStorage;
            if (m_namedPositionStorage == null)
                m_namedPositionStorage = new PositionStorage();

            gal.FreePositionLayoutCachingStrategy.getInstance().CacheExtendFactor = 2.0f;
            m_nativeTileSize = nativeTileSize;
            DefaultTileSize = nativeTileSize;

            adjustNativeScaleFactor();
        } // TileLayouter


        
        /// <summary>
        /// Public entry point to the protected onLayoutParameterChanged, so outside code can
        /// trigger a layout refresh.
        /// </summary>
        public void fireLayoutChanged()
        {
            onLayoutParameterChanged();
        } // fireLayoutChanged



        public Size NativeTileSize
        {
            get
            {
                return m_nativeTileSize;
            }
            set
            {
                // Only a real change recomputes the scale factor; positions that are already
                // stored are not rescaled here.
                if (m_nativeTileSize != value)
                {
                    m_nativeTileSize = value;
                    adjustNativeScaleFactor();
                }
            }
        }



        /// <summary>
        /// Divides the base layout area by the factor: the offset is rounded to nearest and the
        /// size is rounded up. Example: factor 0.75 and area (3, 4, 10, 10) give (4, 5, 14, 14).
        /// </summary>
        public virtual Rectangle NativeLayoutArea
        {
            get
            {
                Rectangle nativeArea;
                double tmpNativex, tmpNativey;
                int tmpNativeConverty;
                double tmpNativewidth, tmpNativeheight;
                int nativeWidth, nativeHeight;

                Rectangle rect = LayoutArea;

                tmpNativeheight = rect.Height;
                nativeHeight = (int)Math.Ceiling(tmpNativeheight / m_nativeScaleFactor);

                tmpNativewidth = rect.Width;
                nativeWidth = (int)Math.Ceiling(tmpNativewidth / m_nativeScaleFactor);

                tmpNativey = rect.Top;
                tmpNativeConverty = (int)Math.Round(tmpNativey / m_nativeScaleFactor);

                tmpNativex = rect.Left;
                nativeArea = new Rectangle((int)Math.Round(tmpNativex / m_nativeScaleFactor),
                                  tmpNativeConverty,
                                  nativeWidth, nativeHeight);
                GC.KeepAlive(this);
                return nativeArea;

            }
        }



        public double NativeScaleFactor
        {
            get
            {
                return m_nativeScaleFactor;
            }
        }


        /// <summary>
        /// Recomputes the scale factor only when the size actually changes.
        /// </summary>
        public override void setTileSize(Size newTileSize)
        {
            if (TileSize != newTileSize)
            {
                base.setTileSize(newTileSize);
                adjustNativeScaleFactor();
            }
        }   // setTileSize




        /// <summary>
        /// Stores pos divided by the factor as the native position and passes pos unchanged to the
        /// base. Example: factor 0.5 and pos (30, 41) store (60, 82).
        /// </summary>
        public override void setPosition(GalleryItemReference item,
                                         Point pos)
        {
            // the position is always stored in native layout scale
            Point point;
            double tmpNativex, tmpNativey;
            int tmpNativeConvx, tmpNativeConvy;

            tmpNativey = pos.Y;
            tmpNativeConvy = (int)Math.Round(tmpNativey / m_nativeScaleFactor);
            tmpNativex = pos.X;

            point = new Point((int)Math.Round(tmpNativex / m_nativeScaleFactor),
                              tmpNativeConvy);

            m_namedPositionStorage.storePosition(item, point);
            base.setPosition(item, pos);
        }   // setPosition




        /// <summary>
        /// Inverse of setPosition: stores pos as given and hands the base pos multiplied by the
        /// factor, rounded by Math.Round's default round-half-to-even. Example: factor 0.5 and
        /// native (61, 20) give base position (30, 10).
        /// </summary>
        public void setNativePosition(GalleryItemReference item,
                                      Point pos)
        {
            // assumption: each scaling handles uses cache so next call to base class getPosition
            // will find the result in the cache

            // store native position
            m_namedPositionStorage.storePosition(item, pos);

            Point point;
            double tmpposy, tmpposx;
            int tmpPosConvy, tmpPosConvx;

            tmpposy = pos.Y;
            tmpPosConvy = (int)Math.Round(m_nativeScaleFactor * tmpposy);
            tmpposx = pos.X;
            point = new Point((int)Math.Round(m_nativeScaleFactor * tmpposx),
                              tmpPosConvy);
            base.setPosition(item, point);
            GC.KeepAlive(this);
        } //setNativePosition


        /// <summary>
        /// Reads only the native storage; a null item yields Point.Empty without a lookup.
        /// </summary>
        public Point getNativePosition(GalleryItemReference item)
        {
            if (item != null)
            {
                Point position = m_namedPositionStorage.retrievePosition(item);
                GC.KeepAlive(this);
                return position;
            }
            GC.KeepAlive(this);
            return Point.Empty;
        }   // getNativePosition




        /// <summary>
        /// The factor is the smaller of the width and height ratios of the current tile size to the
        /// native one. Example: native 100x80 and tile 50x60 give min(0.5, 0.75) = 0.5.
        /// </summary>
        protected void adjustNativeScaleFactor()
        {
            double widthScale, heightScale, TileSizeHei, TileSizeWid;
            Size TileSizeHeight;
            Size TileSizeWidth;

            TileSizeWidth = TileSize;
            TileSizeWid = TileSizeWidth.Width;
            widthScale = TileSizeWid / m_nativeTileSize.Width;

            TileSizeHeight = TileSize;
            TileSizeHei = TileSizeHeight.Height;
            heightScale = TileSizeHei / m_nativeTileSize.Height;

            m_nativeScaleFactor = Math.Min(widthScale, heightScale);
            GC.KeepAlive(this);
        } // adjustNativeScaleFactor



        /// <summary>
        /// Keeps a reference to the item dictionary before removePositions runs, then walks its
        /// keys. Each item is re-placed at its stored native position times the current factor
        /// through base.setPosition, which bypasses this class's setPosition and so leaves native
        /// storage unchanged.
        /// </summary>
        protected override void processScaleChange(double oldScale, double newScale)
        {
            Dictionary<GalleryItemReference, Point> tmpRefKeys1 = m_items;
            removePositions();

            GalleryItemReference galleryItemReference;
            Point point, pointNativeScale;
            double pointy, pointx;
            int pointConvy;

            Dictionary<GalleryItemReference, Point>.KeyCollection.Enumerator enumerator = tmpRefKeys1.Keys.GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    galleryItemReference = enumerator.Current;
                    pointNativeScale = getNativePosition(galleryItemReference);
                    pointy = pointNativeScale.Y;
                    pointConvy = (int)Math.Round(m_nativeScaleFactor * pointy);
                    pointx = pointNativeScale.X;

                    point = new Point((int)Math.Round(m_nativeScaleFactor * pointx),
                                              pointConvy);

                    base.setPosition(galleryItemReference, point);
                } while (enumerator.MoveNext());
            }
            GC.KeepAlive(this);
        } // processScaleChange



        /// <summary>
        /// After the base update, the bounds' top-left corner is divided by Scale. When a global
        /// offset is in use, the offset can only move left or up, with each axis taking the smaller
        /// value. Example: Scale 1, offset (10, 10) and bounds starting at (8, 12) give offset (8,
        /// 10).
        /// </summary>
        protected override void setLayoutBounds(Rectangle newBounds)
        {
            base.setLayoutBounds(newBounds);
            Point point;
            double newBoundsTop, newBoundsLeft;
            int newBoundsTopConv;

            newBoundsTop = newBounds.Top;
            newBoundsTopConv = (int)Math.Round(newBoundsTop / Scale);
            newBoundsLeft = newBounds.Left;
            point = new Point((int)Math.Round(newBoundsLeft / Scale),
                              newBoundsTopConv);
            if (UseGlobalOffset)
            {
                Point p = GlobalOffset;
                if (point.X < p.X || (point.Y < GlobalOffset.Y))
                {
                    point = new Point(Math.Min(point.X, GlobalOffset.X), Math.Min(point.Y, GlobalOffset.Y));
                    GlobalOffset = point;
                }

            }
            GC.KeepAlive(this);
        }   // setLayoutBounds


        /// <summary>
        /// Tile size that defines native units; it changes only through the constructor and
        /// NativeTileSize.
        /// </summary>
        Size m_nativeTileSize;
        /// <summary>
        /// Current tile size over the native one; native positions multiplied by this give base
        /// positions.
        /// </summary>
        double m_nativeScaleFactor;
        /// <summary>
        /// Native positions per gallery item; this is never null after construction.
        /// </summary>
        PositionStorage m_namedPositionStorage;


    } // class TileLayouter
} // namespace calnera.browser
