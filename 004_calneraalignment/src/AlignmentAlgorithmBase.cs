using Microsoft.Extensions.Logging;
using calnera.alignment.core;
using calnera.ImageAbstraction;
using System;
using System.Drawing;

namespace calnera.alignment {
    /// <summary>
    /// Base for algorithms that align by comparing two image buffers. Result logging is off by
    /// default.
    /// </summary>
    public abstract class AlignmentAlgorithmBase : AlignmentAlgorithm {

        private bool m_logResults;

        private Object m_lock;

        public bool IsResultLoggingEnabled {
            get { return m_logResults; }
            set { m_logResults = value; }
        }

        public AlignmentAlgorithmBase(AlgorithmDescriptor descriptor) : base(descriptor) {
            this.IsResultLoggingEnabled = false;
            this.m_lock = new Object();
        }

        protected abstract AlignmentCorrection CalculateAlignmentCorrectionForImages(
            ImageBuffer fixedImage, Rectangle fixedBounds,
            ImageBuffer movingImage, Rectangle movingBounds);

        protected ILogger Log {
            get {
                var log = AlignmentCore.Log;
                GC.KeepAlive(this);
                return log;
            }
        }
    }
}
