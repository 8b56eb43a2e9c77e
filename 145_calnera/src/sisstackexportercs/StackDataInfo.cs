/*
 * Bundles one export's settings: the region to copy, the target file and pixel format, which
 * source channels to read, compression, zoom and the document the result is written into. Its size
 * properties derive counts from the region's inclusive bounds. CopyTo gives the copy its own
 * region and channel set, while the image and document references are shared.
 */
using System.Collections.Generic;

using calnera.ImageAbstraction;
using calnera.browser;

namespace sisstackexportercs
{
    /// <summary>
    /// Defines the region, channels and target settings of one export.
    /// </summary>
    public class StackDataInfo
    {
        public ExportRegion region;
        public string fileName;
        public PixelType pixeltype;
        public int destChannels;
        /// <summary>
        /// A sorted set, so channels are later read in ascending index order whatever order they
        /// were added in.
        /// </summary>
        public SortedSet<uint> sourceChannelSet;
        public string compression;
        public int scopeNum;

        public Document result_document;

        public double zoomfactor;

        public bool CopyObjects;

        /// <summary>
        /// .ctor
        /// </summary>
        public StackDataInfo()
        {
            region = new ExportRegion();
            fileName = string.Empty;
            pixeltype = PixelType.UInt8;
            destChannels = 0;
            sourceChannelSet = new SortedSet<uint>();
            compression = string.Empty;
            scopeNum = 0;
            zoomfactor = 1.0;

            result_document = null;
            CopyObjects = true;
        }

        #region Convenience properties

        /// <summary>
        /// Returns the stack width.
        /// </summary>
        public int width
        {
            // Bounds are inclusive, so MinX 0 and MaxX 511 give a width of 512; height, ticks and
            // planes are derived the same way.
            get { return region.MaxX - region.MinX + 1; }
        }

        /// <summary>
        /// Returns the stack height.
        /// </summary>
        public int height
        {
            get { return region.MaxY - region.MinY + 1; }
        }

        /// <summary>
        /// Returns the stack ticks.
        /// </summary>
        public int ticks
        {
            get { return region.MaxT - region.MinT + 1; }
        }

        /// <summary>
        /// Returns the stack planes.
        /// </summary>
        public int planes
        {
            get { return region.MaxZ - region.MinZ + 1; }
        }

        /// <summary>
        /// Returns the source image scope.
        /// </summary>
        public IImage5D scope_base
        {
            get { return region.Scope; }
        }

        #endregion

        #region Duplication.

        public void CopyTo(StackDataInfo info)
        {
            // The region is copied so that later edits to either instance's bounds stay separate;
            // its Scope is still shared.
            info.region = region.Copy();
            info.fileName = fileName;
            info.pixeltype = pixeltype;
            info.destChannels = destChannels;
            // A new set, so adding or removing channels on the copy leaves this instance's set
            // unchanged.
            info.sourceChannelSet = new SortedSet<uint>(sourceChannelSet);
            info.compression = compression;
            info.scopeNum = scopeNum;
            info.result_document = result_document;

            info.zoomfactor = zoomfactor;
            info.CopyObjects = CopyObjects;
        }

        #endregion
    }
}
