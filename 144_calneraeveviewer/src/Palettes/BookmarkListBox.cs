using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

using calnera.common.extensions;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.bookmarks.impl;
using calnera.eveviewer.core;

using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.eveviewer.palettes {
	/// <summary>
	/// Control for displaying and selecting bookmarks. Uses the separation between bookmarks and bookmark metadata in order
	/// to ensure a faster display and selection process and shorter loading times.
	/// </summary>
	[DesignerCategory("Generic")]
    class BookmarkListBox : ListBox {
        #region constructor/destructor

        public BookmarkListBox()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        #endregion

        public BookmarkMetadata SelectedBookmark {
            get { return SelectedItem as BookmarkMetadata; }
            set { SelectedItem = value; }
        }

        protected override void OnDrawItem( DrawItemEventArgs e ) {
            if ( DesignMode ) {
                return;
            }

            // Abort if there are no items at all
            if ( e.Index == -1 ) {
                return;
            }

            // A selected item in an unfocused list is painted with the control color instead of
            // the highlight.
            if ( ( e.State & DrawItemState.Selected ) == DrawItemState.Selected && !Focused ) {
				SolidBrush unselectPen = new SolidBrush( SystemColors.Control );
				e.Graphics.FillRectangle( unselectPen, e.Bounds );
				unselectPen.Dispose();
            } else {
                e.DrawBackground();
            }


            // Get the bookmark corresponding to the list box item
            BookmarkMetadata bookmark = Items[e.Index] as BookmarkMetadata;
            if ( bookmark == null ) {
                return;
            }


            // Take the cached thumbnail or abort if there's none
            Bitmap bookmarkThumbnail = bookmark.CachedThumbnail;
            if ( bookmarkThumbnail == null ) {
                DrawPlaceHolder( e );
                return;
            }


            // Calculate the aspect-ratio-aware rectangle
            // in which to draw the bookmark's thumbnail
            Size imageSize = bookmarkThumbnail.Size;

            Rectangle drawBounds = e.Bounds;
            // Leaves a 3 px margin so the selection background stays visible around the image.
            drawBounds.Inflate( -3, -3 );

            double xScale = ( double )drawBounds.Width / ( double )imageSize.Width;
            double yScale = ( double )drawBounds.Height / ( double )imageSize.Height;
            // The smaller scale wins so the image fits, for example 100x50 in 60x60 gives scale
            // 0.6, height 30, centered 15 px down.
            if ( xScale < yScale ) {
                int newHeight = ( int )Math.Round( imageSize.Height * xScale );
                drawBounds.Y += ( drawBounds.Height - newHeight ) / 2;
                drawBounds.Height = newHeight;
            } else {
                int newWidth = ( int )Math.Round( imageSize.Width * yScale );
                drawBounds.X += ( drawBounds.Width - newWidth ) / 2;
                drawBounds.Width = newWidth;
            }


            // Draw the bitmap
            e.Graphics.DrawImage( bookmarkThumbnail, drawBounds );
        }

        private static void DrawPlaceHolder( DrawItemEventArgs e ) {
            Rectangle drawBounds = e.Bounds;
            drawBounds.Inflate( -10, -3 );

			SolidBrush clearPen = new SolidBrush( SystemColors.Control );
			Pen crossPen = new Pen( Color.Red );

			e.Graphics.FillRectangle( clearPen, drawBounds );
			e.Graphics.DrawLine( crossPen, drawBounds.Location, new Point( drawBounds.Right, drawBounds.Bottom ) );
			e.Graphics.DrawLine( crossPen, new Point( drawBounds.Right, drawBounds.Top ), new Point( drawBounds.Left, drawBounds.Bottom ) );

			clearPen.Dispose();
			crossPen.Dispose();
        }
    }

}
