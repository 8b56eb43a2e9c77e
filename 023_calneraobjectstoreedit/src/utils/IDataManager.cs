/*
 * Read access to image data within bounds: pixel size and type, data bounds, sampling at a single
 * point, and the data blocks overlapping a bounding box, plus an estimate of how many blocks that
 * box spans.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.edit.trace;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.utils;
using SharpDX;
using System;
using System.Collections.Generic;

namespace calnera.objectstore.edit.utils
{
    public interface IDataManager : IDisposable
    {
        PixelSize PixelSize { get; }
        PixelType PixelType { get; }
        GeometryBounds DataBounds { get; }

        float Sample(Vector3 p);

        int EstimateBlockCount(BoundingBox box);

        IEnumerable<DataBlock> GetData(BoundingBox box);
    }
}
