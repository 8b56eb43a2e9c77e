/*
 * Turns a tile relation into pixel data and hands it to an image-based measurement.
 * CalculateAlignmentCorrectionForRelation allocates one 16-bit buffer for each tile and fills both
 * through the tiles' input regions under a per-instance lock. It then passes the two buffers and
 * their nominal bounds to the abstract CalculateAlignmentCorrectionForImages, and optionally logs
 * the result. Any missing tile, missing input or unallocated buffer yields
 * AlignmentCorrection.Empty, which AlignTile later treats as still unmeasured.
 */
using Microsoft.Extensions.Logging;
using calnera.alignment.core;
using calnera.ImageAbstraction;
using System;
using System.Drawing;

namespace calnera.alignment {
    public abstract class AlignmentAlgorithmBase : AlignmentAlgorithm {

        private bool m_logResults;

        /// <summary>
        /// Guards the pair of input reads; it is per instance, so two separate algorithm objects
        /// reading the same input are not serialized against each other.
        /// </summary>
        private Object m_lock;

        public bool IsResultLoggingEnabled {
            get { return m_logResults; }
            set { m_logResults = value; }
        }

        /// <summary>
        /// Result logging is off until a caller enables it.
        /// </summary>
        public AlignmentAlgorithmBase(AlgorithmDescriptor descriptor) : base(descriptor) {
            this.IsResultLoggingEnabled = false;
            this.m_lock = new Object();
        }

        /// <summary>
        /// Reads the first channel of the relation's two tiles and measures how far the source
        /// (moving) tile lies from where its bounds put it next to the neighbour (fixed) tile.
        /// </summary>
        public override AlignmentCorrection CalculateAlignmentCorrectionForRelation(TileRelation tileRelation) {
            Tile moving = tileRelation.Source;
            Tile fixedTile = tileRelation.Neighbor;
            // Returning Empty here leaves the relation looking uncomputed, so the inverse relation
            // will not copy it.
            if(moving == null || fixedTile == null || moving.Input == null || fixedTile.Input == null) {
                return AlignmentCorrection.Empty;
            }
            using(ImageBuffer fixedImage = ImageBuffer.CreateNative(PixelType.UInt16))
            using(ImageBuffer movingImage = ImageBuffer.CreateNative(PixelType.UInt16)) {
                // Sized to the tiles as 16 bit gray values; an input that knows its pixel type
                // sizes the buffer anew.
                fixedImage.Reset(PixelType.UInt16, fixedTile.Bounds.Width, fixedTile.Bounds.Height, 1, 1);
                fixedImage.Allocate();
                movingImage.Reset(PixelType.UInt16, moving.Bounds.Width, moving.Bounds.Height, 1, 1);
                movingImage.Allocate();
                // Both reads happen inside one lock, so the fixed and moving images are read as a
                // pair before another thread on this instance can start reading.
                lock(m_lock) {
                    // Channel 0 is read for both tiles, so only the first channel takes part in
                    // alignment.
                    fixedTile.Input.ReadImageData(fixedTile, fixedImage, 0);
                    moving.Input.ReadImageData(moving, movingImage, 0);
                }
                // An input that gave up on reading can leave a buffer unallocated; in that case no
                // measurement is attempted.
                if(!fixedImage.IsAllocated || !movingImage.IsAllocated) {
                    return AlignmentCorrection.Empty;
                }
                // The nominal bounds are passed along so the subclass can compare the measured
                // offset with the placement the bounds imply.
                AlignmentCorrection correction = this.CalculateAlignmentCorrectionForImages(fixedImage, fixedTile.Bounds, movingImage, moving.Bounds);
                if(IsResultLoggingEnabled) {
                    Log.LogInformation("Correction of tile {0} next to {1}: {2}", moving.Bounds, fixedTile.Bounds, correction);
                }
                return correction;
            }
        }

        protected abstract AlignmentCorrection CalculateAlignmentCorrectionForImages(
            ImageBuffer fixedImage, Rectangle fixedBounds,
            ImageBuffer movingImage, Rectangle movingBounds);

        /// <summary>
        /// Fetched from AlignmentCore on every access instead of being cached.
        /// </summary>
        protected ILogger Log {
            get {
                var log = AlignmentCore.Log;
                GC.KeepAlive(this);
                return log;
            }
        }
    }
}
