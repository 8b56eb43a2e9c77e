/*
 * Wraps another tile source and shows each tile as a maximum intensity projection over a range of
 * planes, while passing plane, frame and tile counts through to the wrapped source. Projections
 * are stored in a temporary document, which createMipScope builds from the wrapped source's scope
 * and replaces whenever the plane order changes. Display, mouse-over and selection requests look
 * up a cached projection in MaximumIntensityCalc and start a background job when it is missing.
 * Finished jobs report back through JobStateEventWrapper, which raises a tile change so views ask
 * again. Changing the plane range, the plane order or a tile's shift correction cancels running
 * jobs or drops cached data, so stale projections are not shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using calnera.browser.gallery;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using calnera.browser.jobs;
using calnera.browser.operations;
using Math = System.Math;

namespace calnera.browser
{
    internal partial class MaximumIntensityTileSourceWrapper : AdjustableTileSourceAdapter
        , DisposableTileSourceAdapter
    {
        /// <summary>
        /// Builds the default plane range, subscribes to the wrapped source's events and creates
        /// the projection document. The range is centred on the middle plane and spans at most 5
        /// planes on each side, clipped to the stack. For 20 planes, middle = 10 and the range is
        /// 5..15. For 11 planes, middle = 5, which is not above 5, so the start stays 0 and the end
        /// is 10. Stacks of up to 10 planes use all of them, for example 0..7 for 8 planes. With 0
        /// planes the range is 0..0.
        /// </summary>
        public MaximumIntensityTileSourceWrapper(TileSourceAdapter wrappedTileSource)
        {
            m_wrappedTileSource = wrappedTileSource;
            if (m_wrappedTileSource == null)
                throw new ArgumentNullException("Given TileSource must be not null");

            // Null when the wrapped source is not adjustable; every adjustable setting below then
            // reads false or is ignored.
            m_wrappedAdjustableTileSource = m_wrappedTileSource as AdjustableTileSourceAdapter;

            // initialize maximum intensity plane range:
            uint startPlane = 0;
            uint endPlane = 0;
            int planes = (int)wrappedTileSource.Planes;
            if (planes > 0)
            {
                const int delta = 5;
                if (planes <= delta * 2)
                {
                    startPlane = 0;
                    endPlane = (uint)(planes - 1);
                }
                else
                {
                    int middlePlane = planes / 2;

                    if (middlePlane > delta)
                        startPlane = (uint)(middlePlane - delta);

                    if (middlePlane + delta < planes)
                        endPlane = (uint)(middlePlane + delta);
                    else
                        endPlane = (uint)(planes - 1);
                }
            }
            // This goes through the property setter, not the field, so the setter's cancel and
            // change notification also run when the range differs from the field's initial value.
            MaximumIntensityPlaneRange = new PlaneRange(startPlane, endPlane);

            m_wrappedTileSource.StructureChangedEvent += handleWrappedTileSourceStructureChanged;
            m_wrappedTileSource.TileItemChangedEvent += handleWrappedTileItemChanged;

            createMipScope();

            m_jobList = new Dictionary<GalleryItemReference, MaximumIntensityJob>();
        }

        /// <summary>
        /// Cancels the projection jobs before the temporary document they write into is released,
        /// and only then disposes the wrapped source if it supports disposal.
        /// </summary>
        public virtual void dispose()
        {
            cancelBackgroundActivity();

            m_wrappedTileSource.StructureChangedEvent -= handleWrappedTileSourceStructureChanged;
            m_wrappedTileSource.TileItemChangedEvent -= handleWrappedTileItemChanged;

            releaseMipScope(ref m_mipScopeDescriptor);

            var dts = m_wrappedTileSource as DisposableTileSourceAdapter;
            dts?.dispose();
        }

        public TileSourceAdapter WrappedTileSource => m_wrappedTileSource;

        public PlaneRange MaximumIntensityPlaneRange
        {
            get => m_planeRange;
            // Assigning an equal range does nothing. A new range cancels running projection jobs
            // and notifies listeners. Cached data for the old range is not removed here; lookups
            // pass the range to MaximumIntensityCalc.ContainsMaximumIntensityData.
            set
            {
                if (!value.Equals(m_planeRange))
                {
                    m_planeRange = value;
                    cancelBackgroundActivity();
                    onTileItemsChanged();
                }
            }
        }

        public ScopeDescriptor MaximumIntensityTempScope => m_mipScopeDescriptor;

        public override bool PlanesAdjustable => m_wrappedAdjustableTileSource?.PlanesAdjustable ?? false;

        public override uint Planes
        {
            get => m_wrappedTileSource.Planes;  // use wrapped tile source
            set
            {
                if (m_wrappedAdjustableTileSource != null)
                {
                    m_wrappedAdjustableTileSource.Planes = value;
                }
            }
        }

        public override bool PlaneInterleavedTiles
        {
            get => m_wrappedAdjustableTileSource?.PlaneInterleavedTiles ?? false;
            set
            {
                if (m_wrappedAdjustableTileSource != null)
                {
                    m_wrappedAdjustableTileSource.PlaneInterleavedTiles = value;
                }
            }
        }

        public override bool InvertPlaneOrder
        {
            // The getter is not side-effect free: verifyPlaneOrder may recreate the projection
            // document.
            get => verifyPlaneOrder();
            // The base flag is always updated. Work is done only when the wrapped source's flag
            // differs: it is changed there, and the projection document is rebuilt because
            // projections in the old one were computed with the old plane order.
            set
            {
                base.InvertPlaneOrder = value;
                if (m_wrappedAdjustableTileSource != null && m_wrappedAdjustableTileSource.InvertPlaneOrder != value)
                {
                    m_wrappedAdjustableTileSource.InvertPlaneOrder = value;
                    cancelBackgroundActivity();
                    createMipScope();   // (re-)initialize the temporary scope:
                    cancelBackgroundActivity();
                    onTileItemsChanged();
                }
            }
        }

        public override bool FramesAdjustable => m_wrappedAdjustableTileSource?.FramesAdjustable ?? false;

        public override uint Frames
        {
            get => m_wrappedTileSource.Frames;  // use wrapped tile source
            set
            {
                if (m_wrappedAdjustableTileSource != null)
                {
                    m_wrappedAdjustableTileSource.Frames = value;
                }
            }
        }

        public override bool IterateFramesFirst
        {
            get => m_wrappedAdjustableTileSource?.IterateFramesFirst ?? false;
            set
            {
                if (m_wrappedAdjustableTileSource != null)
                {
                    m_wrappedAdjustableTileSource.IterateFramesFirst = value;
                }
            }
        }

        public override uint TileCount => m_wrappedTileSource.TileCount;  // use wrapped tile source

        public override uint TilesPerPlane => m_wrappedTileSource.TilesPerPlane;   // use wrapped tile source

        public override uint TilesLeft => m_wrappedTileSource.TilesLeft;   // use wrapped tile source

        /// <summary>
        /// Only Display, MouseOver and Selection return projections, created asynchronously when
        /// missing, so these purposes can return null while a job is still running. Every other
        /// purpose reads the wrapped source's raw data and rebuilds the descriptor through
        /// createTileSourceDescriptor.
        /// </summary>
        public override TileSourceDescriptor sourceForTile(GalleryItemReference iref,
            TileSourceDescriptorPurpose purpose)
        {
            switch (purpose)
            {
                case TileSourceDescriptorPurpose.Display:   // get maximum intensity projection
                case TileSourceDescriptorPurpose.MouseOver: // get maximum intensity projection
                case TileSourceDescriptorPurpose.Selection: // get maximum intensity projection
                    return getMaximumIntensityProjectionTile(iref, true, true);

                default:
                {
                    var tsd = m_wrappedTileSource.sourceForTile(iref, TileSourceDescriptorPurpose.DataAccess);
                    return tsd != null ? createTileSourceDescriptor(tsd.TileIdx, tsd.Document, tsd.Scope, tsd.Frame, tsd.Plane) : null;
                }
            }
        }

        /// <summary>
        /// Raw data lookup for one frame, plane and tile, re-created through
        /// createTileSourceDescriptor from the wrapped source's descriptor.
        /// </summary>
        public override TileSourceDescriptor sourceForTileDataAccess(uint frame,
            uint plane,
            uint tileIdx)
        {
            {
                var tsd = m_wrappedTileSource.sourceForTileDataAccess(frame, plane, tileIdx);
                return tsd != null ? createTileSourceDescriptor(tsd.TileIdx, tsd.Document, tsd.Scope, tsd.Frame,tsd.Plane) : null;
            }
        }

        /// <summary>
        /// The projection document is the job family key, so this cancels every projection job
        /// started for the current document.
        /// </summary>
        public void cancelBackgroundActivity()
        {
            Browser.JobManager.cancelFamily(m_mipScopeDescriptor.Document);
        }

        public void updateProjection()
        {
            cancelBackgroundActivity();
            onTileItemsChanged();
        }

        /// <summary>
        /// Removing the cached data means the next display request fails the
        /// ContainsMaximumIntensityData check and computes the projection again.
        /// </summary>
        public void invalidateProjection(uint frame, uint tileIdx)
        {
            MaximumIntensityCalc.RemoveMaximumIntensityData(m_mipScopeDescriptor, frame, tileIdx);
        }

        /// <summary>
        /// Same as the overload above, with frame and tile index taken from the item's group and
        /// index; a null item is ignored.
        /// </summary>
        public void invalidateProjection(GalleryItemReference iref)
        {
            if (iref == null)
                return;

            var group = (TileItemGroup)iref.ItemGroup;
            var tileIdx = (uint)iref.Index;
            var frame = group.Frame;
            MaximumIntensityCalc.RemoveMaximumIntensityData(m_mipScopeDescriptor, frame, tileIdx);
        }

        /// <summary>
        /// Copies each channel's settings from the wrapped scope into the projection scope. The
        /// channel count comes from the projection scope, which createMipScope builds with the
        /// wrapped scope's SizeC.
        /// </summary>
        public void updateMaximumIntensityScopeSettings()
        {
            if (m_wrappedTileSource != null && m_mipScopeDescriptor.Document != null)
            {
                var scope = m_wrappedTileSource.sourceForTiles(TileSourceDescriptorPurpose.DataAccess).Scope;
                var projectionScope = m_mipScopeDescriptor.Scope;

                for (var c = 0; c < projectionScope.Bounds.SizeC; c++)
                {
                    var channelSettings = scope.GetChannelSettings(c);
                    projectionScope.SetChannelSettings(c, channelSettings);
                }
            }
        }

        /// <summary>
        /// Returns the wrapped source's InvertPlaneOrder, or false when it is not adjustable. When
        /// that value differs from this adapter's base flag, jobs are cancelled and the projection
        /// document is recreated.
        /// </summary>
        public bool verifyPlaneOrder()
        {
            var wrapped = base.InvertPlaneOrder;
            if (m_wrappedAdjustableTileSource != null)
            {
                var @inverted = m_wrappedAdjustableTileSource.InvertPlaneOrder;
                if (inverted != wrapped)
                {
                    cancelBackgroundActivity();
                    createMipScope();
                }
                return inverted;
            }
            return false;
        }

        /// <summary>
        /// Returns a descriptor into the projection document, or null when there is no projection.
        /// The first lookup uses DataAccess, which sourceForTile handles in its default branch, so
        /// it does not recurse back here. If that finds nothing, planes Start+1 up to End are tried
        /// in order until one exists. Empty tiles give null. A missing projection is computed only
        /// when createIfMissing is set. The asynchronous path returns null at once, and the
        /// synchronous path checks the cache again.
        /// </summary>
        public TileSourceDescriptor getMaximumIntensityProjectionTile(GalleryItemReference iref, bool createIfMissing, bool createAsync)
        {
            TileSourceDescriptor scope = null;

            if (iref != null && m_mipScopeDescriptor.Scope != null)
            {
                var group = (TileItemGroup)iref.ItemGroup;
                var tileIdx = (uint)iref.Index;
                var frame = group.Frame;

                uint plane = m_planeRange.Start;
                var endPlane = m_planeRange.End;

                var tsd = sourceForTile(iref, TileSourceDescriptorPurpose.DataAccess);

                if (tsd == null)
                {
                    while (plane < endPlane)
                    {
                        plane++;
                        tsd = sourceForTileDataAccess(frame, plane, tileIdx);
                        
                        if (tsd != null)
                            break;
                    }
                }

                if (tsd != null)
                {
                    if (!tsd.IsEmpty)
                    {
                        var bounds = tsd.Scope.Bounds.Bounds2D;

                        // The cache key is frame, tile, 2D bounds and plane range, so a different
                        // range or tile size counts as missing.
                        if (!MaximumIntensityCalc.ContainsMaximumIntensityData(m_mipScopeDescriptor, frame, tileIdx, bounds, m_planeRange))
                        {
                            if (!createIfMissing)
                                return scope;

                            var doc = new ScopeDescriptor(tsd.Document, tsd.Scope);

                            // create a tile source descriptor that will be used to describe the maximum intensity projection:
                            var projectionTSD = new MaximumIntensityTileSourceDescriptor(doc, this, frame, m_planeRange, tileIdx);

                            // create a maximum intensity projection using the given tile source descriptor:
                            createMaximumIntensityProjection(iref, projectionTSD, m_mipScopeDescriptor, bounds, bounds, createAsync);

                            // a projection created asynchronously is not available yet
                            if (createAsync)
                                return scope;

                            if (!MaximumIntensityCalc.ContainsMaximumIntensityData(m_mipScopeDescriptor, frame, tileIdx, bounds, m_planeRange))
                                return scope;
                        }

                        scope = createTileSourceDescriptor(tileIdx, m_mipScopeDescriptor.Document,
                            m_mipScopeDescriptor.Scope, frame, tileIdx);
                    }
                }
            }

            return scope;
        }

        //
        // public interface
        //
        public bool checkForMaximumIntensityProjection(
            GalleryItemReference iref,
            bool createIfMissing,
            bool createAsync)
        {
            return getMaximumIntensityProjectionTile(iref, createIfMissing, createAsync) != null;
        }

        //
        // reimplementation of base class methods
        //
        public override void setPlaneShiftCorrectionForTile(uint frame, uint tileIdx, int offset)
        {
            // The cached projection is dropped before the offset is changed, so the next request
            // recomputes with the new shift. When the wrapped source is not adjustable, nothing
            // happens.
            if (m_wrappedTileSource is AdjustableTileSourceAdapter adjustableTileSource)
            {
                MaximumIntensityCalc.RemoveMaximumIntensityData(m_mipScopeDescriptor, frame, tileIdx);
                adjustableTileSource.setPlaneShiftCorrectionForTile(frame, tileIdx, offset);
            }
        }

        //
        // reimplementation of base class methods
        //
        public override int planeShiftCorrectionForTile(uint frame, uint tileIdx)
        {
            // Returns 0 when the wrapped source is not adjustable.
            if (m_wrappedTileSource is AdjustableTileSourceAdapter adjustableTileSource)
            {
                return adjustableTileSource.planeShiftCorrectionForTile(frame, tileIdx);
            }
            return 0;
        }

        //
        // event handlers
        //
        protected void handleWrappedTileSourceStructureChanged(TileSourceAdapter sender)
        {
            onStructureChanged();
        }

        //
        // event handlers
        //
        protected void handleWrappedTileItemChanged(TileSourceAdapter sender, GalleryItemReference iref)
        {
            onTileItemChanged(iref);
        }

        //
        // event handlers
        //
        protected void handleMaximumIntensityJobFinished(MaximumIntensityJob job, GalleryItemReference iref)
        {
            if (job.Result == JobResult.success)
            {
                onTileItemChanged(iref);
            }

            lock (m_jobList)
            {
                m_jobList.Remove(iref);
            }
        }

        //
        // event handlers
        //
        protected void handleMaximumIntensityJobStarted(MaximumIntensityJob job, GalleryItemReference iref)
        {
        }

        //
        // protected/private methods
        //
        protected void createMipScope()
        {
            if (m_wrappedTileSource != null)
            {
                var oldMipScopeDescriptor = m_mipScopeDescriptor;

                try
                {
                    var tsd = m_wrappedTileSource.sourceForTiles(TileSourceDescriptorPurpose.DataAccess);
                    var scope = tsd.Scope;

                    ScopeDescription scopeDesc;
                    scopeDesc = new ScopeDescription(
                        "MaxIntProjection",
                        scope.Bounds.SizeC,
                        scope.PixelType,
                        scope.Bounds.SizeT,
                        0,
                        Rectangle.Empty);

                    var doc = Browser.DocumentHandler.createTemporaryDocument(scopeDesc);
                    var projectionScope = doc.ImageContainer.DefaultImage;
                    m_mipScopeDescriptor = new ScopeDescriptor(doc, projectionScope);

                    updateMaximumIntensityScopeSettings();
                }
                catch (Exception ex)
                {
                    m_mipScopeDescriptor.clear();
                    String msg = "Maximum Intensity Failed";
                    Microsoft.Extensions.Logging.Log4NetCompatibility.Error(GetType(), msg, ex);
                }

                releaseMipScope(ref oldMipScopeDescriptor);
            }
        }

        /// <summary>
        /// Releases the temporary document if there is one, then clears the descriptor passed by
        /// ref, so the caller's copy is cleared too.
        /// </summary>
        protected void releaseMipScope(ref ScopeDescriptor mipScopeDescriptor)
        {
            if (mipScopeDescriptor.Document != null)
            {
                Browser.DocumentHandler.releaseTemporaryDocument(mipScopeDescriptor.Document);
            }

            mipScopeDescriptor.clear();
        }

        /// <summary>
        /// Clearing here means replacing the projection document with a fresh one, which discards
        /// all cached projections.
        /// </summary>
        protected void clearMipScope()
        {
            createMipScope();
        }

        /// <summary>
        /// Binds one gallery item to job-state callbacks, so that a finished projection job can be
        /// reported for the item it computed.
        /// </summary>
        class JobStateEventWrapper
        {
            public JobStateEventWrapper(MaximumIntensityTileSourceWrapper handler, GalleryItemReference iref)
            {
                m_handler = handler;
                m_iref = iref;
            }

            public void onJobStateChanged(JobChangedEventArgs args)
            {
                if (args.Job is MaximumIntensityJob job)
                {
                    // Only the Finished state is forwarded; other state changes are ignored.
                    if (args.State != JobState.Running  && args.State == JobState.Finished)
                    {
                        m_handler.handleMaximumIntensityJobFinished(job, m_iref);
                    }
                }
            }

            private MaximumIntensityTileSourceWrapper m_handler;
            private GalleryItemReference m_iref;
        }

        //////////////////////////////  private members  ////////////////////////////////////////////////////////////

        private PlaneRange m_planeRange;

        private TileSourceAdapter m_wrappedTileSource;
        private AdjustableTileSourceAdapter m_wrappedAdjustableTileSource;

        /// <summary>
        /// The temporary projection document and its default image. It is replaced by
        /// createMipScope and released in dispose.
        /// </summary>
        private ScopeDescriptor m_mipScopeDescriptor;

        /// <summary>
        /// Projection jobs keyed by the gallery item they compute. Access is guarded by a lock on
        /// the dictionary itself.
        /// </summary>
        private Dictionary<GalleryItemReference, MaximumIntensityJob> m_jobList;
    }
}
