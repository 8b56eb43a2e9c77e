   /*
    * Provides helpers for the filter gallery UI. One reads a source region of a scope into a
    * preview bitmap that fits a target size, two parse user-typed ranges and rectangles, and one
    * draws a preview or a black placeholder.
    */
   using System;
   using System.Drawing;
   using System.Drawing.Imaging;

   using static calnera.Browser;
   using calnera.browser;
   using calnera.browser.filter;
   using calnera.browser.image;
   using calnera.ImageAbstraction;

   internal static class FilterModuleFunctions
   {
      #region Methods

      /// <summary>
      /// Reads the region's frame and plane into a 32-bit ARGB bitmap no larger than w by h,
      /// keeping proportions, and returns null when the scaled read rectangle is empty.
      /// </summary>
      internal static Image ReadOrginalImage(
         FilterRegion region,
         int w,
         int h)
      {
         IImage5D scope;
         Bitmap bitmap;
         double zoom;
         double pixelAspect;
         Rectangle readRect;
         int top;
         double zoomY;
         double zoomX;
         Rectangle frameBounds;
         ScopeBasePtr scopePtr;
         Rectangle regionBounds;

         // The region's Source must be a ScopeFilterRegionSource; any other source makes the
         // as-cast yield null and the Scope access throw.
         scope = (region.Source as ScopeFilterRegionSource).Scope;
         pixelAspect = scope.PixelSize.X / scope.PixelSize.Y;
         regionBounds = region.Bounds;
         frameBounds = Image5DExtensions.GetFrameRectangle(scope, region.Frame);
         RectUtil.Zoom(ref regionBounds, pixelAspect, 1.0D);
         RectUtil.Zoom(ref frameBounds, pixelAspect, 1.0D);
         zoomX = ((double)w) / ((double)regionBounds.Width);
         zoomY = ((double)h) / ((double)regionBounds.Height);
         // Capping at 1.0 prevents enlargement. Example: a 400x200 region with w = h = 100 gives
         // zoomX 0.25 and zoomY 0.5, so zoom is 0.25 and the read size becomes 100x50.
         zoom = Math.Min(1.0D, Math.Min(zoomX, zoomY));
         RectUtil.Zoom(ref regionBounds, zoom, zoom);
         RectUtil.Zoom(ref frameBounds, zoom, zoom);
         // The read origin is the region offset inside the frame, both scaled by the same zoom,
         // while the size is the zoomed region size.
         top = frameBounds.Y + regionBounds.Y;
         readRect = new Rectangle(frameBounds.X + regionBounds.X, top, regionBounds.Width, regionBounds.Height);
         if (readRect.IsEmpty)
            return null;
         bitmap = new Bitmap(readRect.Width, readRect.Height, PixelFormat.Format32bppArgb);
         scopePtr = Image5DExtensions.TryGetScope(scope);
         scopePtr.readRegion(frameBounds, readRect, bitmap, region.Frame, region.Plane, BrowserSettings.ImageInterpolation, (int[])null);
         return bitmap;
      }

      /// <summary>
      /// Parses "n" into i1 = i2 = n, or "a-b" into i1 = a and i2 = b, with whitespace around
      /// numbers allowed. Null or empty text, more than one dash or a non-number returns false.
      /// Example: "2 - 7" yields 2 and 7, while "1-2-3" and "-3" return false. A failed TryParse
      /// still writes 0 into its ref argument.
      /// </summary>
      internal static bool FilterRangeEditor_ParseRange(
         string text,
         ref int i1,
         ref int i2)
      {
         string[] parts;
         bool secondOk;
         bool firstOk;

         if (string.IsNullOrEmpty(text))
            return false;
         if (text.IndexOf('-') == -1)
         {
            bool parsed = int.TryParse(text.Trim(), out i1);
            i2 = i1;
            return parsed;
         }
         parts = text.Split('-');
         if (parts.Length != 2)
            return false;
         firstOk = int.TryParse(parts[0].Trim(), out i1);
         secondOk = int.TryParse(parts[1].Trim(), out i2);
         return firstOk && secondOk;
      }

      /// <summary>
      /// Expects exactly four comma-separated integers "x,y,width,height", for example "10, 20,
      /// 300, 200". int.TryParse accepts surrounding whitespace, and rect is modified only when all
      /// four values parse.
      /// </summary>
      internal static bool FilterRangeEditor_ParseRectangle(
         string text,
         ref Rectangle rect)
      {
         string[] parts;
         int height;
         int width;
         int y;
         int x;

         parts = text.Split(',');
         if (parts.Length != 4)
            return false;
         if (!int.TryParse(parts[0], out x))
            return false;
         if (!int.TryParse(parts[1], out y))
            return false;
         if (!int.TryParse(parts[2], out width))
            return false;
         if (!int.TryParse(parts[3], out height))
            return false;
         rect.X = x;
         rect.Y = y;
         rect.Width = width;
         rect.Height = height;
         return true;
      }

      /// <summary>
      /// Draws the part of img selected by region at region's own position, so the image is treated
      /// as covering the same coordinate space; a null image fills that area with black.
      /// </summary>
      internal static void DrawImageOrBlack(
         Graphics g,
         Image img,
         ref Rectangle region)
      {
         if (img != null)
            g.DrawImage(img, region.X, region.Y, region, GraphicsUnit.Pixel);
         else
            g.FillRectangle(Brushes.Black, region);
      }

      #endregion
   }
