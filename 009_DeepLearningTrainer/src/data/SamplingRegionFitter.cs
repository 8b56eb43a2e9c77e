/*
 * Chooses rectangular regions for training samples from the annotated objects in a document's
 * images. Fit walks every image, time point and plane. For each image it creates a disposable
 * fitter that owns an object store. For each plane, FitPlane collects the region masks of objects
 * of all class tags and groups them into clusters, unless the image fits in one region. FitCluster
 * then tiles each cluster's bounds, grown to at least region size, through RegionSplitter and
 * measures how much each tile is covered. Fit keeps the tiles whose coverage is above the
 * threshold and, if the preference is set, inserts all tiles as coloured region objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

using DeepLearningTrainer.util;
// using DeepLearningTrainer.DLTraining;
using DeepLearningTrainer.preferences;
using static DeepLearningTrainer.util.ObjectClusterFitter;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// A region for training sample extraction specified by coordinates referring to original dimensions. 
    /// </summary>
    public struct SamplingRegion
    {
        public required string ImageId { get; init; }

        public required ScopeID ScopeID { get; init; }

        public required int TimePoint { get;init; }

        public required int Plane { get; init; }

        /// <summary>
        /// Pixel rectangle of a tile from FitCluster; its size is the tile size used there.
        /// </summary>
        public required Rectangle Bounds { get; init; }

        /// <summary>
        /// Compared in Fit against the coverage threshold.
        /// </summary>
        public required double Coverage { get; init; }
    }


    /// <summary>
    /// Finds regions for a dense coverage of foreground objects.
    /// </summary>
    internal class SamplingRegionFitter : IDisposable
    {
        #region constructors

        /// <summary>
        /// Opens an object store for the document's analysis storage. This fitter owns the store
        /// and releases it in Dispose, so callers must dispose the fitter, as Fit does with using.
        /// </summary>
        public SamplingRegionFitter(
            Document document, IImage5D image, string[] classTags, Size regionSize)
        {
            m_image = image;
            m_classTags = classTags;
            m_regionSize = regionSize;
            ObjectStoreFactory = DocumentObjectStore.GetStore(document, DocumentStorageType.Analysis);
            ObjectStore = ObjectStoreFactory.CreateStore();
            m_scopeID = ObjectStore.GetScopeID(image);
        }

        IObjectStoreFactory ObjectStoreFactory { get; }
        IObjectStore ObjectStore { get;  }
        #endregion constructors

        #region public properties

        public bool IsDisposed { get; private set; }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Standard dispose pattern; the IsDisposed flag in Dispose(bool) makes repeated calls
        /// harmless.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the candidate regions of one time point and plane, before any coverage
        /// filtering; returns an empty array when the plane has no qualifying objects.
        /// </summary>
        public SamplingRegion[] FitPlane(int timePoint, int plane, bool useAllPossiblePlanes, bool UseSimpleSampling, ICancelMonitor monitor)
        {
            var bounds = m_image.Bounds;

            // Selects the whole XY extent of the image, restricted to the single time point and
            // plane.
            var selectionBounds = new SelectionBounds
            {
                T1 = timePoint,
                T2 = timePoint,
                X1 = bounds.X,
                X2 = bounds.MaxX,
                Y1 = bounds.Y,
                Y2 = bounds.MaxY,
                Z1 = plane,
                Z2 = plane
            };
            {
                var parts = ObjectParts.Contour | ObjectParts.RegionMask;

                var scopeId = ObjectStore.GetScopeID(m_image);

                // Unless all planes are requested, a plane is used only if it holds at least one
                // object of the first class tag.
                if (!useAllPossiblePlanes && !ObjectsHelper.GetObjectsForClass(ObjectStore, scopeId, m_classTags[0], parts, selectionBounds).Any())
                    return new SamplingRegion[0]; // no objects in plane at first parts selection

                // Getting all objects of all classes and getting selected plane region
                var planeMasks = m_classTags
                     .SelectMany(
                         classTag => ObjectsHelper.GetObjectsForClass(ObjectStore, scopeId, classTag, parts, selectionBounds))
                     .Select(x => x.GetRegionMask(plane, plane).GetRegionMask(plane))
                     .ToArray();

                // Guarantees a non-empty array, so the Aggregate below has at least one element.
                if (planeMasks.Length == 0)
                    return new SamplingRegion[0]; // no objects in second parts selection

                ObjectCluster[] clusters;
                // When the whole image fits inside one region, clustering is skipped and all masks
                // form one cluster bounded by their union.
                if (bounds.SizeX <= m_regionSize.Width && bounds.SizeY <= m_regionSize.Height)
                {
                    var bounds2d = planeMasks.Select(m => m.Bounds).Aggregate(Bounds2D.Union);
                    clusters = new[] { new ObjectCluster { Masks = planeMasks, Bounds = bounds2d } };
                }
                else
                {
                    // The flag chooses between the Simple and BVH clustering methods.
                    var clusterMethod = UseSimpleSampling ? ObjectClusterMethod.Simple : ObjectClusterMethod.BVH;
                    clusters = ObjectClusterFitter.Fit(planeMasks, monitor, clusterMethod);
                }

                if (clusters == null || clusters.Length == 0)
                    return new SamplingRegion[0];

                var regions = new List<SamplingRegion>();
                foreach (var cluster in clusters)
                {
                    // On cancellation, the regions of the clusters already processed are returned.
                    if (monitor.IsCanceled)
                        break;

                    var localRegions = FitCluster(cluster, plane, timePoint, bounds.Bounds2D).ToArray();
                    if (localRegions != null && localRegions.Length > 0)
                        regions.AddRange(localRegions);
                }

                return regions.ToArray();
            }
        }

        /// <summary>
        /// Finds a number of non-overlapping regions for the image dataset that sufficiently cover the foreground objects.
        /// </summary>
        public static SamplingRegion[] Fit(
            Document document,
            IImage5D[] sourceImages, bool useAllPossiblePlanes, string[] classTags,
            Size regionSize, 
            double coverageThreshold, bool useSimpleSampling,
            IProgressMonitor monitor)
        {
            // The preference is read once, so one run either shows all of its regions or none.
            var showRegions = DLTrainerPreferences.ShowSampledRegions;
            var totalCount = 0.0;
            // Progress units: one per plane of each time point. Two images of 3 time points by 5
            // planes give 30, and each plane adds one unit through monitor.Worked().
            for (int k = 0; k < sourceImages.Length; k++) 
                totalCount += sourceImages[k].Bounds.SizeT * sourceImages[k].Bounds.SizeZ;

            monitor.BeginTask("Select regions for sampling.", totalCount);


            var regions = new List<SamplingRegion>();
            var regionIds = new List<long>();
            // The command is always created but runs only when regions are shown; the finally
            // block completes it with the inserted ids.
            var createCommand = new AsyncCreateMultipleObjectsCommand(document);
            if (showRegions)
                calnera.Browser.ExecuteCommand(createCommand);
            try
            {
                // Disposed at the end of the try block, before the finally block completes the
                // command.
                using var backgroundStoreUpdater = new ObjectStoreUpdater(document.GetObjectStoreFactory(false));
                foreach (var image in sourceImages)
                {
                    // Each image gets its own fitter, disposed at the end of its loop iteration.
                    using var fitter = new SamplingRegionFitter(document, image, classTags, regionSize);
                    for (int t = 0; t < image.Bounds.SizeT; t++)
                    {
                        // Once canceled, later images are still visited but no plane is fitted,
                        // and the regions kept so far are returned.
                        if (monitor.IsCanceled)
                            break;

                        for (var plane = 0; plane < image.Bounds.SizeZ; plane++)
                        {
                            if (monitor.IsCanceled)
                                break;

                            var localFits = fitter.FitPlane(t, plane, useAllPossiblePlanes, useSimpleSampling, new CancelMonitor(monitor));
                            foreach (var fit in localFits)
                            {
                                var color = Color.Red.ToArgb();
                                // The comparison is strict, so with the threshold at 0 a region
                                // with zero coverage is still dropped. Kept regions are drawn
                                // green, dropped ones red.
                                if (fit.Coverage > coverageThreshold)
                                {
                                    color = Color.Green.ToArgb();
                                    regions.Add(fit);
                                }

                                if (showRegions)
                                {
                                    // The display object has no geometry; only its bounds mark the
                                    // region's pixels, plane and time point.
                                    var rn = new RegionObject()
                                    {
                                        Name = $"Region (Coverage: {fit.Coverage})",
                                        Color = color,
                                        ScopeID = fit.ScopeID,
                                        Geometries = Array.Empty<Geometry>(),
                                        Bounds = new ObjectBounds(fit.Bounds.Left, fit.Bounds.Right, fit.Bounds.Top, fit.Bounds.Bottom, fit.Plane, fit.Plane, fit.TimePoint, fit.TimePoint),
                                    };
                                    backgroundStoreUpdater.InsertObject(rn);
                                    regionIds.Add(rn.Id);
                                }
                            }
                            monitor.Worked();
                        }
                    }
                }
            }
            finally
            {
                // Runs even when fitting throws, so the command receives the ids of the regions
                // inserted so far.
                if (showRegions)
                {
                    createCommand.Finish(regionIds.ToArray());
                }
            }
            return regions.ToArray();
        }

        #endregion public methods

        #region protected methods

        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Only the store is disposed here; IsDisposed is set afterwards in every case
                    // so this runs only once.
                    ObjectStore?.Dispose();
                }

                IsDisposed = true;
            }
        }

        #endregion protected methods

        #region private methods

        private IEnumerable<SamplingRegion> FitCluster(ObjectCluster cluster, int plane, int timePoint, Rectangle scopeBounds)
        {
            // Grows a small cluster to region size and moves it inside the image before tiling.
            var clusterBounds = AdjustClusterBounds(cluster.Bounds, scopeBounds);

            // Tiles never exceed the image, so an image smaller than the region size gives tiles
            // of the image's size.
            var tileWidth = Math.Min(m_regionSize.Width, scopeBounds.Width);
            var tileHeight = Math.Min(m_regionSize.Height, scopeBounds.Height);

            var splitter = new RegionSplitter(clusterBounds, tileWidth, tileHeight);
            for (int i = 0; i < splitter.Count; i++)
            {
                var bounds = splitter[i];
                // Coverage is measured from the cluster's own masks only, within this tile.
                var coverage = CoverageHelper.CoverageFromMasks(cluster.Masks, bounds);
                yield return new SamplingRegion
                {
                    ImageId = m_image.Id,
                    ScopeID = m_scopeID,
                    Plane = plane,
                    TimePoint = timePoint,
                    Bounds = new Rectangle(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY),
                    Coverage = coverage
                };
            }
        }

        /// <summary>
        /// Centres a too-small dimension on the cluster and widens it to the region size. It then
        /// moves the box back inside the image and clips it to the image bounds.
        /// </summary>
        private Bounds2D AdjustClusterBounds(Bounds2D bounds, Rectangle scopeBounds)
        {
            var x = bounds.X1;
            var y = bounds.Y1;
            var sizeX = bounds.SizeX;
            var sizeY = bounds.SizeY;

            if (bounds.SizeX < m_regionSize.Width)
            {
                // Example: X1 = 10 and size 40 with region width 100 give x = 10 - 30 = -20 and
                // size 100.
                x = bounds.X1 - (m_regionSize.Width - sizeX) / 2;
                sizeX = m_regionSize.Width;
            }

            if (bounds.SizeY < m_regionSize.Height)
            {
                y = bounds.Y1 - (m_regionSize.Height - sizeY) / 2;
                sizeY = m_regionSize.Height;
            }

            // Pulls a box that runs past the image width back inside. Example: x = 450 and size
            // 100 in a width of 500 move x back by 50 to 400, covering 400 to 499.
            if (x + sizeX > scopeBounds.Width)
                x -= x + sizeX - scopeBounds.Width;

            if (y + sizeY > scopeBounds.Height)
                y -= y + sizeY - scopeBounds.Height;

            // Pushes a box that starts before the image's left or top edge onto that edge; in the
            // -20 example above, x becomes 0 when Left is 0.
            x = Math.Max(scopeBounds.Left, x);
            y = Math.Max(scopeBounds.Top, y);

            var preliminaryBounds = new Bounds2D(x, y, x + sizeX - 1, y + sizeY - 1);
            // A final clip to the image, for when the box is larger than the image; the Right and
            // Bottom edges are exclusive, hence the minus one.
            return new Bounds2D(
                Math.Max(preliminaryBounds.X1, scopeBounds.Left),
                Math.Max(preliminaryBounds.Y1, scopeBounds.Top),
                Math.Min(preliminaryBounds.X2, scopeBounds.Right - 1),
                Math.Min(preliminaryBounds.Y2, scopeBounds.Bottom - 1));
        }


        #endregion private methods

        #region private fields

        readonly IImage5D m_image;
        readonly string[] m_classTags;
        readonly Size m_regionSize;

        readonly ScopeID m_scopeID;

        #endregion private fields
    }
}
