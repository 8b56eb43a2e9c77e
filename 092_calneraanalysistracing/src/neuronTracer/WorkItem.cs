/*
 * Plain property bag for one unit of tiled work: an index, an ipl image, the region with and
 * without its border, and a border offset, with no behaviour of its own.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.processing.execution;
using Microsoft.Extensions.Logging;
using System;

namespace calnera.analysis.tracing.neuronTracer
{
    public class WorkItem
    {
        public int Index { get; set; }
        public ipl.Image Image { get; set; }
        public ImageRegion Region { get; set; }
        public ImageRegion RegionWithBorder { get; set; }
        public Point3DF BorderOffset { get; set; }
    }
}
