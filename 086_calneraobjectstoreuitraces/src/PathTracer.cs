/*
 * Finds a path between two world-space points by copying a fixed-size window of the volume, around
 * a chosen center, into one device image and letting a PathFinder search it from the source voxel.
 * Each PathTracerBuffer pairs a finder with its window center and source voxel. Detect searches
 * m_currentBuffer, while m_nextBuffer is being prepared by a background PathTracerCalculationJob.
 * When that job ends with Ok, its handler on the UI thread promotes it to current and raises
 * CalculationStepFinished, so the caller can call Detect again. Detect rebuilds a finder only when
 * the window center or the source voxel changes; otherwise it just queries the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.browser;
using calnera.browser.jobs;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore.edit.utils;
using PixelType = calnera.ImageAbstraction.PixelType;
using Int3 = calnera.ipl.Int3;
using Vector3 = SharpDX.Vector3; // the line tracer (023) works in SharpDX vectors; calnera.ipl has its own

using Microsoft.Extensions.Logging;

using SharpDX;

namespace calnera.objectstoreui.traces
{
    public class PathTracer : ILineTracer, IDisposable
    {
        /// <summary>
        /// Device context on which the shared image and every buffer's PathFinder are created.
        /// </summary>
        private IplDeviceWrapper m_deviceWrapper;
        /// <summary>
        /// The single device image that every calculation job writes its window into; its size is
        /// fixed in the constructor.
        /// </summary>
        private Image m_image;

        private Vector3 m_pixelSize;

        /// <summary>
        /// Allowed range of window centers in world space, chosen so the window stays inside the
        /// data bounds; its derivation is traced in the constructor.
        /// </summary>
        private BoundingBox m_innerDataBoundsInWorldSpace;
        public IDataManager DataManager { get; private set; }

        /// <summary>
        /// Half the window size in voxels, which is the image index of the window center; adding a
        /// rounded world offset to it yields an image index.
        /// </summary>
        private Int3 m_centerOffsetInStackSpace;
        private Vector3 m_centerOffsetInWorldSpace;

        /// <summary>
        /// Read only in the constructor, where it becomes m_searchSpace, so setting it afterwards
        /// leaves the search extent unchanged.
        /// </summary>
        public float SearchRadius { get; set; } = 8;
        /// <summary>
        /// Per-axis search extent in voxels, handed to SetSource when detectStart is set and to
        /// Find when detectEnd is set.
        /// </summary>
        private Int3 m_searchSpace;

        private bool m_useVesselness;

        /// <summary>
        /// Buffer whose finder Detect queries; after a blocking Detect or a successful background
        /// job it holds a finder ready for Find.
        /// </summary>
        private PathTracerBuffer m_currentBuffer;
        /// <summary>
        /// Buffer being prepared in the background; while it is set, Detect returns no points.
        /// </summary>
        private PathTracerBuffer m_nextBuffer;

        public event EventHandler CalculationStepFinished;

        /// <summary>
        /// The expression reduces to m_nextBuffer != null: both inner cases require m_nextBuffer ==
        /// null, and together they cover every value of m_currentBuffer.
        /// </summary>
        public bool CalculationRunning => !(m_currentBuffer == null && m_nextBuffer == null || m_currentBuffer != null && m_nextBuffer == null);

        public bool IsPointInAvailableArea(Vector3 point)
        {
            // The pending buffer is preferred because its window is the one the next results will
            // come from.
            var buffer = m_nextBuffer ?? m_currentBuffer;

            if (buffer == null)
            {
                return false;
            }

            // Maps the point to an image index; for example, a point 3 world units right of the
            // center, with pixel size 0.5 and a 256-wide window, gives 128 + 6 = 134, which is
            // inside 0..255.
            var sourceOffset = PathTracer.Round((point - buffer.ImageCenterInWorldSpace) / m_pixelSize);
            var source = PathTracer.Add(m_centerOffsetInStackSpace, sourceOffset);

            if (source.X < 0 || source.X >= m_image.Width)
            {
                return false;
            }
            if (source.Y < 0 || source.Y >= m_image.Height)
            {
                return false;
            }
            if (source.Z < 0 || source.Z >= m_image.Depth)
            {
                return false;
            }

            return true;
        }

        public PathTracer(IDataManager dataManager, int maxBufferSize = 256, bool useVesselness = false)
        {
            IPixelTypeInformation pixelTypeInfo = dataManager.PixelType.Info();

            // For compound pixel types every field stays unset, so Detect returns nothing and
            // Dispose has nothing to release.
            if (pixelTypeInfo.IsCompound)
            {
                return; // Not supported yet
            }

            DataManager = dataManager;

            var pixelSize = dataManager.PixelSize;
            m_pixelSize = new Vector3((float)pixelSize.X, (float)pixelSize.Y, (float)pixelSize.Z);

            var bounds = dataManager.DataBounds;
            m_deviceWrapper = CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(new IplDeviceWrapperOptions(null, false));

            // The smallest pixel size sets the target step; Z is left out when the data has a
            // single slice.
            double maxPixelSize = (bounds.Z2 > bounds.Z1) ? pixelSize.Minimum : System.Math.Min(pixelSize.X, pixelSize.Y);
            // Each axis gets maxBufferSize scaled by how much finer the smallest pixel is, capped
            // by the data extent and kept at least 1, so the window spans about equal world length
            // per axis: pixel size (0.5, 0.5, 2), 256 and data 1000×1000×100 give 256, 256 and
            // min(100, 64) = 64 voxels, which is 128 world units each.
            int sizeX = (int)System.Math.Max(1, System.Math.Min(bounds.X2 - bounds.X1 + 1, System.Math.Floor(maxPixelSize / pixelSize.X * maxBufferSize)));
            int sizeY = (int)System.Math.Max(1, System.Math.Min(bounds.Y2 - bounds.Y1 + 1, System.Math.Floor(maxPixelSize / pixelSize.Y * maxBufferSize)));
            int sizeZ = (int)System.Math.Max(1, System.Math.Min(bounds.Z2 - bounds.Z1 + 1, System.Math.Floor(maxPixelSize / pixelSize.Z * maxBufferSize)));

            // Integer midpoints of the data bounds; the allowed center range collapses toward them
            // when the data is not wider than the window.
            int offsettingX = (bounds.X1 + bounds.X2) / 2;
            int offsettingY = (bounds.Y1 + bounds.Y2) / 2;
            int offsettingZ = (bounds.Z1 + bounds.Z2) / 2;

            m_image = new calnera.ipl.Image(m_deviceWrapper.DeviceInstance, (calnera.ipl.PixelType)((int)dataManager.PixelType + 1), sizeX, sizeY, sizeZ, 1, false);

            // Integer halves, so an odd size such as 65 puts the center at index 32.
            m_centerOffsetInStackSpace = new Int3(sizeX / 2, sizeY / 2, sizeZ / 2);
            m_centerOffsetInWorldSpace = new Vector3(m_centerOffsetInStackSpace.X * m_pixelSize.X, m_centerOffsetInStackSpace.Y * m_pixelSize.Y, m_centerOffsetInStackSpace.Z * m_pixelSize.Z);
            // A SearchRadius of 8 with pixel size 0.5 gives 16 voxels, capped at the half window.
            m_searchSpace = PathTracer.Min(m_centerOffsetInStackSpace, PathTracer.Round(SearchRadius / m_pixelSize));
            // Per axis, the center may range from data start plus half window to data end minus
            // half window plus 1, in voxels times pixel size; X bounds 0..999 with half 128 give
            // 128..872. If the data is not wider than the window, both ends fall near the
            // midpoint: Z 0..49 with a 50-voxel window gives 24..25.
            m_innerDataBoundsInWorldSpace = new BoundingBox(
                new Vector3((System.Math.Min(offsettingX, bounds.X1 + m_centerOffsetInStackSpace.X)) * m_pixelSize.X, (System.Math.Min(offsettingY, bounds.Y1 + m_centerOffsetInStackSpace.Y)) * m_pixelSize.Y, (System.Math.Min(offsettingZ, bounds.Z1 + m_centerOffsetInStackSpace.Z)) * m_pixelSize.Z),
                new Vector3((System.Math.Max(offsettingX, bounds.X2 - m_centerOffsetInStackSpace.X + 1)) * m_pixelSize.X, (System.Math.Max(offsettingY, bounds.Y2 - m_centerOffsetInStackSpace.Y + 1)) * m_pixelSize.Y, (System.Math.Max(offsettingZ, bounds.Z2 - m_centerOffsetInStackSpace.Z + 1)) * m_pixelSize.Z)
                );
            m_useVesselness = useVesselness;
        }

        /// <summary>
        /// Cancels background calculations, then hands every owned resource to one dispose job and
        /// clears the fields, so a second call only cancels again.
        /// </summary>
        public void Dispose()
        {
            Browser.JobManager.cancelFamily(PathTracerCalculationJob.Family);

            if (DataManager != null || m_image != null || m_deviceWrapper != null || m_currentBuffer != null || m_nextBuffer != null)
            {
                // Release is scheduled rather than done here; the job's rule conflicts with any
                // job using the same image or buffers.
                var job = new PathTracerDisposeJob(DataManager, m_deviceWrapper, m_image, m_currentBuffer, m_nextBuffer);
                Browser.JobManager.schedule(job);

                DataManager = null;
                m_currentBuffer = null;
                m_nextBuffer = null;
                m_deviceWrapper = null;
                m_image = null;
            }
        }

        /// <summary>
        /// Cancels background calculations and schedules disposal of the pending buffer's finder;
        /// m_currentBuffer is kept, so later Detect calls can still search it.
        /// </summary>
        public void StopCalculation()
        {
            Browser.JobManager.cancelFamily(PathTracerCalculationJob.Family);

            var job = new PathTracerDisposeJob(m_nextBuffer);
            Browser.JobManager.schedule(job);

            m_nextBuffer = null;
        }

        /// <summary>
        /// Returns the path from source to target as world points with a radius in W. It returns
        /// nothing when no data was loaded, when either point falls outside the window, while a
        /// background calculation is pending, or when the finder throws; pathFound is set only by a
        /// completed Find.
        /// </summary>
        public IEnumerable<Vector4> Detect(Vector3 source, Vector3 target, out bool pathFound, bool detectStart = false, bool detectEnd = true, bool useTimeOut = false, IProgressMonitor monitor = null)
        {
            pathFound = false;

            if (DataManager == null)
            {
                return Enumerable.Empty<Vector4>();
            }

            Vector3 sourceCenter;

            // useTimeOut selects the non-blocking mode, where the window is centered on the source
            // itself, clamped to m_innerDataBoundsInWorldSpace.
            if (useTimeOut)
            {
                sourceCenter = Vector3.Max(m_innerDataBoundsInWorldSpace.Minimum, Vector3.Min(m_innerDataBoundsInWorldSpace.Maximum, source));
            }
            else
            {
                // The blocking mode centers the window between both points so the target is more
                // likely to fit, and it reports progress in two units.
                sourceCenter = Vector3.Max(m_innerDataBoundsInWorldSpace.Minimum, Vector3.Min(m_innerDataBoundsInWorldSpace.Maximum, 0.5f * (source + target)));

                if (monitor == null)
                {
                    monitor = new NullProgressMonitor();
                }

                monitor.BeginTask(2);
            }

            // Source voxel inside the chosen window; a source beyond the data, or more than half a
            // window from the clamped center, lands outside and yields nothing.
            var sourceOffset = PathTracer.Round((source - sourceCenter) / m_pixelSize);
            var sourceLocal = PathTracer.Add(m_centerOffsetInStackSpace, sourceOffset);

            if (sourceLocal.X < 0 || sourceLocal.X >= m_image.Width)
            {
                return Enumerable.Empty<Vector4>();
            }
            if (sourceLocal.Y < 0 || sourceLocal.Y >= m_image.Height)
            {
                return Enumerable.Empty<Vector4>();
            }
            if (sourceLocal.Z < 0 || sourceLocal.Z >= m_image.Depth)
            {
                return Enumerable.Empty<Vector4>();
            }

            bool recalculate = false;

            // A new finder is needed when none exists yet, when the clamped center differs in any
            // component from that of the newest buffer, or when the source voxel changed.
            if (m_currentBuffer == null && m_nextBuffer == null)
            {
                recalculate = true;
            }
            else
            {
                var baseImageCenter = m_nextBuffer?.ImageCenterInWorldSpace ?? m_currentBuffer.ImageCenterInWorldSpace;

                var diff = (sourceCenter - baseImageCenter) / m_pixelSize;
                // Any nonzero difference counts, so the center must match exactly; in blocking
                // mode, moving only the target moves the midpoint and forces a rebuild.
                if (System.Math.Abs(diff.X) > 0 || System.Math.Abs(diff.Y) > 0 || System.Math.Abs(diff.Z) > 0)
                {
                    recalculate = true;
                }

                if (!Equals(m_nextBuffer?.Source ?? m_currentBuffer.Source, sourceLocal))
                {
                    recalculate = true;
                }
            }

            if (recalculate)
            {
                // Replaces any pending buffer with a fresh one and prepares it in the background;
                // the new finder is bound to the same device as the image.
                if (useTimeOut)
                {
                    Browser.JobManager.cancelFamily(PathTracerCalculationJob.Family);

                    var disposeJob = new PathTracerDisposeJob(m_nextBuffer);
                    Browser.JobManager.schedule(disposeJob);

                    m_nextBuffer = new PathTracerBuffer();
                    m_nextBuffer.Finder = new PathFinder(m_deviceWrapper.DeviceInstance);
                    m_nextBuffer.ImageCenterInWorldSpace = sourceCenter;
                    m_nextBuffer.Source = sourceLocal;

                    // With detectStart the finder searches m_searchSpace around the source; null
                    // passes no search extent.
                    var job = new PathTracerCalculationJob(DataManager, m_image, m_nextBuffer, detectStart ? m_searchSpace : (Int3?)null, m_pixelSize, m_centerOffsetInStackSpace, m_centerOffsetInWorldSpace, m_useVesselness);
                    job.JobFinished += PathTracerSetImageJobFinished;
                    Browser.JobManager.schedule(job);

                    return Enumerable.Empty<Vector4>(); // Do not block the UI; this method will be called by the viewer when the calculation is finished
                }
                else
                {
                    // The synchronous branch drops the pending buffer and disposes the old
                    // current buffer's finder before replacing m_currentBuffer.
                    StopCalculation();
                    // After StopCalculation, only m_currentBuffer is left to release before it is
                    // replaced.
                    Browser.JobManager.schedule(new PathTracerDisposeJob(m_currentBuffer));
                    m_currentBuffer = new PathTracerBuffer();
                    m_currentBuffer.Finder = new PathFinder(m_deviceWrapper.DeviceInstance);
                    m_currentBuffer.ImageCenterInWorldSpace = sourceCenter;
                    m_currentBuffer.Source = sourceLocal;

                    var job = new PathTracerCalculationJob(DataManager, m_image, m_currentBuffer, detectStart ? m_searchSpace : (Int3?)null, m_pixelSize, m_centerOffsetInStackSpace, m_centerOffsetInWorldSpace, m_useVesselness);
                    // Runs the job on the calling thread under the caller's monitor, so the finder
                    // is ready before the search below.
                    job.run(new SubProgressMonitor(monitor, 1));
                }
            }

            // Only the non-blocking mode leaves m_nextBuffer set here, either just scheduled or
            // still running from an earlier call.
            if (m_nextBuffer != null)
            {
                return Enumerable.Empty<Vector4>(); // The calculation is going on in background
            }

            // Search the path

            var destinationOffset = PathTracer.Round((target - m_currentBuffer.ImageCenterInWorldSpace) / m_pixelSize);
            // Reaching this point means there is no pending buffer and, because an empty state
            // forces a recalculation, m_currentBuffer is not null; the target is mapped into its
            // window the same way as the source.
            var destinationLocal = PathTracer.Add(m_centerOffsetInStackSpace, destinationOffset);

            if (destinationLocal.X < 0 || destinationLocal.X >= m_image.Width)
            {
                return Enumerable.Empty<Vector4>();
            }
            if (destinationLocal.Y < 0 || destinationLocal.Y >= m_image.Height)
            {
                return Enumerable.Empty<Vector4>();
            }
            if (destinationLocal.Z < 0 || destinationLocal.Z >= m_image.Depth)
            {
                return Enumerable.Empty<Vector4>();
            }

            PathFinder.Point[] path = null;

            try
            {
                // With detectEnd the finder may search m_searchSpace around the target.
                pathFound = m_currentBuffer.Finder.Find(destinationLocal, detectEnd ? m_searchSpace : (Int3?)null, out path);
            }
            catch (Exception e)
            {
                // Finder failures are logged and reported as no path, with pathFound left false.
                var logger = Microsoft.Extensions.Logging.LogManager.GetLogger(GetType());
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(logger, "Finding trace points failed.", e);
                return Enumerable.Empty<Vector4>();
            }

            if (path != null)
            {
                // Converts image indices back to world space as center + (index − half window) ×
                // pixel size; index 130 with half window 128, pixel size 0.5 and center 64 gives
                // 65. The radius is scaled by the X pixel size only. Select is deferred, so
                // m_currentBuffer is read when the result is enumerated.
                return path.Select(point => new Vector4(m_currentBuffer.ImageCenterInWorldSpace.X + (point.X - m_centerOffsetInStackSpace.X) * m_pixelSize.X, m_currentBuffer.ImageCenterInWorldSpace.Y + (point.Y - m_centerOffsetInStackSpace.Y) * m_pixelSize.Y, m_currentBuffer.ImageCenterInWorldSpace.Z + (point.Z - m_centerOffsetInStackSpace.Z) * m_pixelSize.Z, point.Radius * m_pixelSize.X));
            }

            return Enumerable.Empty<Vector4>();
        }

        /// <summary>
        /// Marshals to the UI thread and acts only if the finished job's buffer is still the
        /// pending one; a job replaced by a later Detect, StopCalculation or Dispose is ignored,
        /// since its buffer was already scheduled for disposal.
        /// </summary>
        private void PathTracerSetImageJobFinished(Job job)
        {
            BrowserUI.RunUI(() =>
            {
                if (job is PathTracerCalculationJob calculationJob)
                {
                    if (calculationJob.Buffer == m_nextBuffer)
                    {
                        // On success the pending buffer becomes current and the old current finder
                        // is released.
                        if (job.Result == JobResult.Ok)
                        {
                            var disposeJob = new PathTracerDisposeJob(m_currentBuffer);
                            Browser.JobManager.schedule(disposeJob);

                            m_currentBuffer = m_nextBuffer;
                            m_nextBuffer = null;

                            CalculationStepFinished?.Invoke(this, EventArgs.Empty);
                        }
                        else if (job.Result == JobResult.Error)
                        {
                            var disposeJob = new PathTracerDisposeJob(m_nextBuffer);
                            Browser.JobManager.schedule(disposeJob);

                            m_nextBuffer = null;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Component-wise equality, used by Detect to compare source voxels.
        /// </summary>
        internal static bool Equals(Int3 lhs, Int3 rhs)
        {
            return lhs.X == rhs.X && lhs.Y == rhs.Y && lhs.Z == rhs.Z;
        }

        /// <summary>
        /// Rounds each component with Math.Round's default round-half-to-even rule, so 2.5 becomes
        /// 2 and 3.5 becomes 4.
        /// </summary>
        internal static Int3 Round(Vector3 vector)
        {
            return new Int3((int)System.Math.Round(vector.X), (int)System.Math.Round(vector.Y), (int)System.Math.Round(vector.Z));
        }

        internal static Int3 Add(Int3 lhs, Int3 rhs)
        {
            return new Int3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
        }

        internal static Int3 Subtract(Int3 lhs, Int3 rhs)
        {
            return new Int3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
        }

        /// <summary>
        /// Component-wise minimum, used to cap the search extent at the half window.
        /// </summary>
        internal static Int3 Min(Int3 lhs, Int3 rhs)
        {
            return new Int3(System.Math.Min(lhs.X, rhs.X), System.Math.Min(lhs.Y, rhs.Y), System.Math.Min(lhs.Z, rhs.Z));
        }
    }
}
