/*
 * Writes a masked copy of voxel channels. For each frame it loads the selected objects from an
 * object store into a 3D region mask and maps that mask onto the output grid. Then, for each
 * plane, it walks tiles of the plane: it reads each input channel, clears pixels by the mask and
 * writes the result to the paired output channel. Run picks the object store (the document's
 * store, or one opened from ObjectFilePath) and owns only the second kind. RunCore does the work,
 * and MaskRegion and CreateBoolMask handle one tile through a shared MaskParam.
 */
using System;
using System.Drawing;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.runner;
using calnera.analysis;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.sqlite;
using calnera.analysisoperations.util;

namespace calnera.analysisoperations.voxel
{
    internal class ObjectMaskImpl
    {
        #region Member variables
        /// <summary>
        /// Tag patterns that choose objects; unless they already cover all tags, RunCore resolves
        /// them to the names of matching tags in the store.
        /// </summary>
        private readonly string[] m_objectTags;

        /// <summary>
        /// Image that identifies the object store scope when no ObjectScopeId is given; it also
        /// supplies the pixel size used to build region masks.
        /// </summary>
        private IImage5D m_scope;
        private IDocument m_document;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document">IDocument</param>
        /// <param name="image">IImage5D</param>
        public ObjectMaskImpl(IDocument document, IImage5D image, string[]  objectTags)
        {
            // Document and image are required; objectTags is stored as given.
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            m_document = document;
            m_scope = image;
            m_objectTags = objectTags;
        }
        #endregion

        #region Properties
        /// <summary>
        /// When set, objects come from this SQLite file instead of the document's object store;
        /// empty or null means the document's store is used.
        /// </summary>
        public string ObjectFilePath { get; set; }
        /// <summary>
        /// Scope inside the ObjectFilePath store; it is read only when ObjectFilePath is set,
        /// otherwise the scope comes from the image.
        /// </summary>
        public long? ObjectScopeId { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Perforn the filtering
        /// </summary>
        /// <param name="inputStorage">VoxelStorage of the image</param>
        /// <param name="inputChannels">ChannelIdentifiers of the input channels</param>
        /// <param name="outputStorage">VoxelStorage of the output image</param>
        /// <param name="outputChannels">ChannelIdentifiers of the output channels</param>
        /// <param name="invertMask">If mask should be infverted</param>
        /// <param name="monitor">IProgressMonitor</param>
        /// <returns>OperationResult</returns>
        public OperationResult Run(
            VoxelStorage inputStorage,
            ChannelIdentifier[] inputChannels,
            VoxelStorage outputStorage,
            ChannelIdentifier[] outputChannels,
            bool invertMask,
            bool useChildren,
            IProgressMonitor monitor)
        {
            IObjectStoreFactory objectStoreFactory;
            ScopeID objectStoreScopeId;
            if (string.IsNullOrEmpty(ObjectFilePath))
            {
                // The document's own factory; the finally block below does not close it, since
                // this class did not open it.
                objectStoreFactory = AnalysisCore.Site.GetObjectStoreFactory(m_document, false);
                objectStoreScopeId = objectStoreFactory.GetScopeID(m_scope);
            }
            else
            {
                objectStoreFactory = ObjectStoreFactory.FromSQLiteFile(ObjectFilePath, CreateFactoryFlags.None);
                // An explicit scope ID wins; without one, the image's scope is looked up in the
                // file store.
                objectStoreScopeId = ObjectScopeId.HasValue
                    ? new ScopeID((long)ObjectScopeId) : objectStoreFactory.GetScopeID(m_scope);
            }

            try
            {
                return RunCore(objectStoreFactory, objectStoreScopeId, inputStorage, inputChannels, outputStorage,
                    outputChannels, invertMask, useChildren, monitor);
            }
            finally
            {
                // Only a factory opened from a file here is closed and disposed, even when RunCore
                // throws or returns early.
                if (!string.IsNullOrEmpty(ObjectFilePath))
                {
                    objectStoreFactory.Close(false);
                    objectStoreFactory.Dispose();
                }
            }
        }

        private OperationResult RunCore(IObjectStoreFactory objectStoreFactory, ScopeID objectStoreScopeId,
            VoxelStorage inputStorage,
            ChannelIdentifier[] inputChannels,
            VoxelStorage outputStorage,
            ChannelIdentifier[] outputChannels,
            bool invertMask,
            bool useChildren,
            IProgressMonitor monitor)
        {
            Extent outInfo = outputStorage.Extent;
            Bounds4D outOrigBounds = outputStorage.Extent.Original.CroppedBounds;
            Bounds4D inOrigBounds = inputStorage.Extent.CroppedBounds;
            Bounds4D outExtent = outInfo.CroppedBounds;
            // Progress units per frame are one for loading objects plus one per plane, so SizeT ×
            // (SizeZ + 1); for example, 3 frames of 10 planes give 33 units.
            monitor.BeginTask("Mask selected objects", outExtent.SizeT * (outExtent.SizeZ + 1));

            // One MaskParam is reused for every tile; the fields set here stay fixed, while frame,
            // plane, bounds and mask are rewritten for each tile.
            MaskParam param = new MaskParam();
            param.input = inputStorage;
            param.inputChannels = inputChannels;
            param.output = outputStorage;
            param.outputChannels = outputChannels;
            param.invert = invertMask;

            // Objects are selected within the output's original, unzoomed bounds and restricted to
            // the chosen scope.
            Selection selection = outOrigBounds.ToSelection();
            var enableMask = true;
            selection.SetScope(objectStoreScopeId);
            // Tags are looked up only when the patterns do not already cover every tag; otherwise
            // SetTags is never called on the selection.
            if (!ObjectStoreRegexHelper.ContainsAllTags(m_objectTags))
            {
                using (IObjectStore store = objectStoreFactory.CreateStore())
                {
                    if (!ObjectStoreRegexHelper.ContainsAllTags(m_objectTags))
                    {
                        var tags = ObjectStoreRegexHelper.GetTagsMatching(store, m_objectTags, objectStoreScopeId)
                                                         .Select(tag => tag.Name)
                                                         .ToArray();
                        // If no tag matched, there are two cases. With inversion, an empty mask
                        // keeps every pixel, so loading is skipped. Without inversion, the method
                        // returns Ok at once and writes no voxel.
                        if (tags.Length == 0)
                        {
                            if (invertMask)
                            {
                                enableMask = false;
                            }
                            else
                            {
                                monitor.Done();
                                return OperationResult.Ok();
                            }
                        }
                        selection.SetTags(tags);
                    }
                }
            }

            // Only the geometry part of each object is requested.
            selection.SetParts(ObjectParts.Geometry);

            Rectangle outerBounds = new Rectangle(0, 0,
                outExtent.SizeX,
                outExtent.SizeY);

            // Tiles are about 1024 pixels per side. A 3000×500 plane requests 2 × 1 = 2 tiles, and
            // even a 512×512 plane ends up with two tiles, because the splitter splits at least
            // once.
            var splitFactor = Math.Max(1, outerBounds.Width / 1024);
            var splitFactorY = Math.Max(1, outerBounds.Height / 1024);

            ObjectMaskRegionSplitter splitter = new ObjectMaskRegionSplitter(
                outerBounds, splitFactor * splitFactorY
                );

            // outT and inT step together with t, so each output frame reads the matching frame of
            // the input's original bounds.
            int outT = outOrigBounds.T1;
            int inT = inOrigBounds.T1;
            for (int t = outExtent.T1; t <= outExtent.T2; t++)
            {
                // Restricts the object selection to the single time point of this frame.
                selection.Bounds.T1 = selection.Bounds.T2 = outT;

                RegionMask3D regionMask3D = null;
                if (enableMask)
                {
                    // A new loader per frame starts from an empty mask, so objects from one frame
                    // never end up in the mask of another.
                    using (RegionMask3DLoader objectLoader =
                        new RegionMask3DLoader(objectStoreFactory, m_scope.PixelSize))
                    {
                        objectLoader.Selection = selection;
                        objectLoader.UseChildren = useChildren;
                        Action<StorageObject> action = objectLoader.LoadObject;
                        // Feeds every selected object to LoadObject, which unions that object's
                        // mask into the loader.
                        ObjectStorageHelper.PerformActionOnObjects(
                            new SubProgressMonitor(monitor), objectStoreFactory, -1, selection, action, string.Empty, -1);
                        regionMask3D = objectLoader.GetRegionMask();
                    }
                }
                else
                {
                    // For an inverted run with no matching tags, an empty mask is used, and an
                    // inverted empty mask clears nothing.
                    regionMask3D = new RegionMask3D();
                }

                // Maps the mask from the original output coordinates onto the output extent's
                // grid, scaling each axis by the reciprocal of its zoom.
                regionMask3D = RegionMaskOperations3D.Zoom(
                    regionMask3D, 
                    outOrigBounds.X1, outOrigBounds.Y1, outOrigBounds.Z1,
                    outExtent.X1, outExtent.Y1, outExtent.Z1,
                    1.0 / outInfo.ZoomX, 1.0 / outInfo.ZoomY, 1.0 / outInfo.ZoomZ);

                param.inputFrame = inT;
                param.outputFrame = t;


                // Input planes advance in step with output planes, starting from the input's
                // original first plane.
                int inZ = inOrigBounds.Z1;
                for (int z = outExtent.Z1; z <= outExtent.Z2; z++)
                {
                    // Cancellation is checked before each plane and after each tile; a cancel
                    // returns without touching the remaining planes and frames.
                    if (monitor.IsCanceled)
                    {
                        return OperationResult.Canceled();
                    }

                    param.inputPlane = inZ;
                    param.outputPlane = z;

                    // One sub-monitor per plane, with one unit per tile.
                    SubProgressMonitor subMonitorForZ = new SubProgressMonitor(monitor);
                    subMonitorForZ.BeginTask(splitter.SplitCount);


                    for (int i = 0; i < splitter.SplitCount; i++)
                    {
                        Rectangle b = splitter.GetSplit(i);

                        // Input and output tiles have the same size; only the origin differs (the
                        // input's original bounds versus the output extent).
                        param.inputBounds = new Rectangle(inOrigBounds.X1 + b.X, inOrigBounds.Y1 + b.Y, b.Width, b.Height);
                        param.outputBounds = new Rectangle(outExtent.X1 + b.X, outExtent.Y1 + b.Y, b.Width, b.Height);
                        // The mask covers exactly this tile of plane z in output coordinates,
                        // which matches the buffer that MaskRegion fills.
                        param.mask = CreateBoolMask(regionMask3D.GetRegionMask(z), param.outputBounds);

                        MaskRegion(param);

                        if (subMonitorForZ.IsCanceled)
                        {
                            return OperationResult.Canceled();
                        }
                        subMonitorForZ.Worked();
                    }

                    inZ++;
                }

                outT++;
                inT++;
            }

            monitor.Done();
            // Done is called first, and the result still reflects any cancel the monitor has seen.
            if (!monitor.IsCanceled)
            {
                return OperationResult.Ok();
            }

            return OperationResult.Canceled();
        }


        /// <summary>
        /// Handles one tile: reads each input channel into a native buffer sized to the tile,
        /// clears pixels by param.mask, and writes the buffer to the paired output channel. One
        /// buffer is reused for all channels.
        /// </summary>
        private static void MaskRegion(MaskParam param)
        {
            if (param == null)
            {
                return;
            }
            var inputStorage = param.input;
            using (var buffer = ImageBuffer.CreateNative(inputStorage.Scope.PixelType, param.outputBounds.Width, param.outputBounds.Height))
            {
                buffer.Allocate();

                // Builds the ImageMasker for the input's pixel type, so the buffer is handled as
                // an array of that pixel.
                var masker = inputStorage.Scope.PixelType.Info().CreateNativeInstance<IImageMasker>(typeof(ImageMasker<>));
                // Channels are paired by position; if the two arrays differ in length, the extra
                // channels are ignored.
                foreach (var pair in param.inputChannels.Zip(param.outputChannels, (i, o) => new { In = i, Out = o }))
                {
                    inputStorage.ReadChannel(buffer.DataPtr, buffer.BufferSize, param.inputBounds, param.inputFrame, param.inputPlane, pair.In);
                    masker.MaskBuffer(buffer, param.mask, param.invert);
                    param.output.WriteChannelData(buffer.DataPtr, buffer.BufferSize, param.outputBounds, param.outputFrame,
                        param.outputPlane, pair.Out);
                }
            }
        }

        /// <summary>
        /// Returns one row-major flag per tile pixel, true where the region mask covers it. A null
        /// or empty region gives all false, which clears the whole tile unless the mask is
        /// inverted.
        /// </summary>
        private static bool[] CreateBoolMask(RegionMask regionMask, Rectangle bounds)
        {
            var newMask = new bool[bounds.Width * bounds.Height];
            if (regionMask != null && !regionMask.IsEmpty)
            {
                // Bounds2D takes inclusive corners: a 1024×500 tile at (1024, 0) becomes (1024,
                // 0)–(2047, 499), which fills 512,000 flags.
                RegionMaskOperations.FillInBuffer(regionMask, new Bounds2D(
                    bounds.X, bounds.Y,
                    bounds.X + bounds.Width - 1, bounds.Y + bounds.Height - 1),
                    newMask, 0, true);
            }
            return newMask;
        }
        #endregion
    }
}
