/*
 * Background job that loads the window around a buffer's center from the data manager into the
 * shared device image, then sets that image on the buffer's finder and seeds the finder at the
 * source voxel. Progress runs in four units: one for reading blocks, one for SetImage and two for
 * SetSource. Cancellation is checked after every block and also through the token passed to the
 * finder. The job returns Ok only when it was not canceled.
 */
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore.edit.utils;
using PixelType = calnera.ImageAbstraction.PixelType;
using Int3 = calnera.ipl.Int3;
using Vector3 = SharpDX.Vector3; // the line tracer (023) works in SharpDX vectors; calnera.ipl has its own

using SharpDX;

namespace calnera.objectstoreui.traces
{
    class PathTracerCalculationJob : Job
    {
        /// <summary>
        /// Shared key for which belongsTo is true on every calculation job, so that cancelFamily
        /// reaches them all.
        /// </summary>
        public static object Family = new object();

        private IDataManager m_dataManager;
        private Image m_image;
        public PathTracerBuffer Buffer { get; }

        private Int3? m_searchRadius;
        private Vector3 m_pixelSize;
        private Int3 m_centerOffsetInStackSpace;
        private Vector3 m_centerOffsetInWorldSpace;

        private PathFinderMethod m_pathFinderMethod;

        public PathTracerCalculationJob(IDataManager dataManager, Image image, PathTracerBuffer buffer, Int3? searchRadius, Vector3 pixelSize, Int3 centerOffsetInStackSpace, Vector3 centerOffsetInWorldSpace, bool useVesselness = false)
        {
            // PathTracer passes its single image to every job, so the rules of all its calculation
            // jobs conflict with each other and with its final dispose job.
            Rule = new PathTracerJobSchedulingRule(image, buffer);

            Name = "Preparing data";

            m_dataManager = dataManager;
            m_image = image;
            Buffer = buffer;

            m_searchRadius = searchRadius;
            m_pixelSize = pixelSize;
            m_centerOffsetInStackSpace = centerOffsetInStackSpace;
            m_centerOffsetInWorldSpace = centerOffsetInWorldSpace;

            // Selects the finder's cost method; Threshold unless vesselness was requested.
            m_pathFinderMethod = useVesselness ? PathFinderMethod.Vesselness : PathFinderMethod.Threshold;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            monitor.BeginTask(4);

            // Stack index of the image origin: the rounded center in voxels minus the half window;
            // a center of 64 at pixel size 0.5 with half window 128 gives 128 − 128 = 0.
            var imageCenter = Buffer.ImageCenterInWorldSpace / m_pixelSize;
            var imageOffset = PathTracer.Round(imageCenter);
            imageOffset = PathTracer.Subtract(imageOffset, m_centerOffsetInStackSpace);

            PixelType pixelType = m_dataManager.PixelType;

            // World box of the window, center ± half window in world units, which selects the
            // blocks to read.
            var bounds = new SharpDX.BoundingBox(Buffer.ImageCenterInWorldSpace - m_centerOffsetInWorldSpace, Buffer.ImageCenterInWorldSpace + m_centerOffsetInWorldSpace);

            int blockCount = m_dataManager.EstimateBlockCount(bounds);

            var data = new SubProgressMonitor(monitor, 1);
            data.BeginTask(blockCount);

            // Each block is written at its own origin minus imageOffset, and the data array cast
            // must match the pixel type; blocks of other pixel types are not written.
            foreach (var block in m_dataManager.GetData(bounds))
            {
                switch (pixelType)
                {
                    case PixelType.Uint8:
                        m_image.Write(0, block.X1 - imageOffset.X, block.Y1 - imageOffset.Y, block.Z1 - imageOffset.Z, block.SizeX, block.SizeY, block.SizeZ, (byte[])block.Data);
                        break;

                    case PixelType.Uint16:
                        m_image.Write(0, block.X1 - imageOffset.X, block.Y1 - imageOffset.Y, block.Z1 - imageOffset.Z, block.SizeX, block.SizeY, block.SizeZ, (ushort[])block.Data);
                        break;

                    case PixelType.Uint32:
                        m_image.Write(0, block.X1 - imageOffset.X, block.Y1 - imageOffset.Y, block.Z1 - imageOffset.Z, block.SizeX, block.SizeY, block.SizeZ, (uint[])block.Data);
                        break;

                    case PixelType.Float32:
                        m_image.Write(0, block.X1 - imageOffset.X, block.Y1 - imageOffset.Y, block.Z1 - imageOffset.Z, block.SizeX, block.SizeY, block.SizeZ, (float[])block.Data);
                        break;
                }

                data.Worked();

                // Checked per block, so a cancel during loading stops before the finder is
                // touched.
                if (monitor.IsCanceled)
                {
                    return JobResult.Canceled;
                }
            }

            // A cancellation raised inside the finder is caught here; the result is then decided
            // by monitor.IsCanceled below.
            try
            {
                var image = new SubProgressMonitor(monitor, 1);
                image.BeginTask(1);
                Buffer.Finder.SetImage(m_image, m_pathFinderMethod, new Progress { Monitor = image }, monitor.Token);

                var source = new SubProgressMonitor(monitor, 2);
                source.BeginTask(1);
                Buffer.Finder.SetSource(Buffer.Source, m_searchRadius, new Progress { Monitor = source }, monitor.Token);
            }
            catch (System.OperationCanceledException)
            {
            }

            if (monitor.IsCanceled == false)
            {
                return JobResult.Ok;
            }

            return JobResult.Canceled;
        }

        /// <summary>
        /// Lets cancelFamily(Family) select this job.
        /// </summary>
        public override bool belongsTo(object family)
        {
            return family == Family;
        }
    }
}
