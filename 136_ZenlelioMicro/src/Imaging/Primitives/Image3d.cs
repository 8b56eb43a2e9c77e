/*
 * Holds a volume image as a list of Image2d slices, ordered front border slices, then inner
 * planes, then back border slices. Pointer code reaches them through an unmanaged table that
 * stores one line-pointer array per slice. Geometry changes only clear two validity flags;
 * AllocateSlices later rebuilds the slices and EnsureDataSlices rebuilds the table, both reached
 * through BeginAccess, Clear or the resize methods. Raw pointer work must sit between BeginAccess
 * and EndAccess, and the state-changing paths lock syncObject. Proxy factories build volumes whose
 * slices view memory held elsewhere, and Dispose releases owned slices, the table, those views and
 * any locked sub-block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Runtime;

using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.SharedPatterns;
using Zenlelio.Micro.SharedPatterns.Disposable;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Imaging.Primitives
{
    /// <summary>
    /// Serves as its own ISupportsUnsafeAccess: AcquirePointer starts an access and returns the
    /// whole pointer table, border entries included, and ReleasePointer ends that access.
    /// </summary>
    public class Image3d : IImage3dUnsafe, ISupportsUnsafeAccess, IDisposable
    {
        /// <summary>
        /// Views a byte range of another ISupportsUnsafeAccess as if it were its own memory, so one
        /// large buffer can back several slices. The parent pointer is acquired once in the
        /// constructor and held until Dispose.
        /// </summary>
        sealed class UnsafeSubAccess : ISupportsUnsafeAccess, IDisposable
        {

            /// <summary>
            /// The caller must keep offset plus size inside the parent's memory; nothing here
            /// compares them with the parent's length. A null parent throws ArgumentNullException
            /// before anything is acquired.
            /// </summary>
            public UnsafeSubAccess(ISupportsUnsafeAccess memory,
                                   ulong offset,
                                   ulong size)
            {
                this.memory = memory ?? throw new ArgumentNullException(nameof(memory));
                this.offset = offset;
                this.size = size;

                unsafe
                {
                    // The parent's pointer is taken here and released only in Dispose, so every
                    // AcquirePointer on this view reuses the stored base address instead of asking
                    // the parent again.
                    byte* ptr = null;
                    this.memory.AcquirePointer(ref ptr);
                    globalPtr = new IntPtr(ptr);
                }
            }

            /// <summary>
            /// Reports the size given to the constructor, not the parent's length, and throws
            /// ObjectDisposedException once the view is disposed.
            /// </summary>
            public ulong ByteLength
            {
                get
                {
                    ThrowIfDisposed();
                    return this.size;
                }
            }

            /// <summary>
            /// Dispose nulls memory, so a null parent is the only marker of a disposed view.
            /// </summary>
            bool IsDisposed
                => this.memory == null;

            /// <summary>
            /// Returns base plus offset on every call without counting calls; with an offset of
            /// 30000 the caller gets the parent's address moved 30000 bytes. The offset is cast to
            /// nint for the IntPtr addition.
            /// </summary>
            public unsafe void AcquirePointer(ref byte* ptr)
            {
                ThrowIfDisposed();
                ptr = (byte*)(this.globalPtr + (nint)this.offset);
            }

            /// <summary>
            /// Acquiring from a view takes no new parent pointer, so releasing has nothing to give
            /// back; the single parent release happens in Dispose.
            /// </summary>
            void ISupportsUnsafeAccess.ReleasePointer()
            {
              // nothing to do here
            }

            /// <summary>
            /// Runs its body at most once: the parent pointer is released, the cached address
            /// cleared and memory nulled, after which ByteLength and AcquirePointer throw.
            /// </summary>
            public void Dispose()
            {
                if (!this.IsDisposed)
                {
                    this.memory.ReleasePointer();
                    this.globalPtr = IntPtr.Zero;
                    this.memory = null;
                }
            }

            void ThrowIfDisposed()
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().ToString());
                }
            }

            /// <summary>
            /// Parent memory, start of this view inside it, view length, and the parent base
            /// address cached while the view is live.
            /// </summary>
            ISupportsUnsafeAccess memory;
            ulong offset;
            ulong size;
            IntPtr globalPtr;
        }


        // ***** Class constructor, destructor
        //
        public Image3d()
        {
            // Leaves geometry at the data defaults and no initial pixel, so a later Clear() passes
            // null to each slice.
            initPixel = null;
        }

        /// <summary>
        /// Only records the fill value; Initialize must still be called before the volume has any
        /// size.
        /// </summary>
        public Image3d(object initPixel)
        {
            this.initPixel = initPixel;
        }

        /// <summary>
        /// Stores geometry only; pixel memory is created later by AllocateSlices, on the first
        /// BeginAccess, Clear or resize, and the new slices are filled with initPixel.
        /// </summary>
        public Image3d(int width,
                       int height,
                       int depth,
                       PixelType pixelType,
                       Image3dBorder border,
                       object initPixel = null)
        {
            this.initPixel = initPixel;
            Initialize(width, height, depth, pixelType, border);
        }

        /// <summary>
        /// Copies the reference image's size, pixel type and border but none of its pixels. Setting
        /// initPixel after Initialize still works because Initialize itself allocates nothing, so
        /// slices built later see this value.
        /// </summary>
        public Image3d(Image3d imageRef, object initPixel = null)
        {
            Initialize(imageRef.Width, imageRef.Height, imageRef.Depth, imageRef.PixelType, imageRef.Border);
            this.initPixel = initPixel;
        }

        /// <summary>
        /// Finalizer path: Dispose(false) still runs the full release under the lock, including
        /// slice and proxy cleanup.
        /// </summary>
        ~Image3d()
        {
            Dispose(false);
        }
        //
        // ***** Class constructor, destructor


        // ***** Public properties and indexers
        //
        public static bool ThrowOnAccessInconsistency { get; set; }

        /// <summary>
        /// The dataSlices field inside is refreshed only by EnsureDataSlices or SetDataSlices, so
        /// read it after BeginAccess.
        /// </summary>
        public Image3dData Data
        {
            get { return data; }
        }

        /// <summary>
        /// Initialize sets this to the new pixel type, InitializeFrom(Image3d) to the source's type
        /// and the accessor overload to the accessor's type, so it can differ from PixelType after
        /// a conversion.
        /// </summary>
        public PixelType PixelTypeOrg
        {
            get { return pixelTypeOrg; }
            set { pixelTypeOrg = value; }
        }

        /// <summary>
        /// Both initializers reset this to -1; this class never reads it.
        /// </summary>
        public int PixelPlane
        {
            get { return pixelPlane; }
            set { pixelPlane = value; }
        }

        public PixelType PixelType
        {
            get { return data.PixelType; }
        }

        /// <summary>
        /// Width, Height and Depth count inner pixels only; the Total properties add the border on
        /// both sides.
        /// </summary>
        public int Width
        {
            get { return data.width; }
        }

        public int Height
        {
            get { return data.height; }
        }

        public int Depth
        {
            get { return data.depth; }
        }

        public int TotalWidth
        {
            get { return data.TotalWidth; }
        }

        public int TotalHeight
        {
            get { return data.TotalHeight; }
        }

        public int TotalDepth
        {
            get { return data.TotalDepth; }
        }

        /// <summary>
        /// Org setters write into data. AllocateSlices copies LeftOrg, TopOrg, WidthOrg and
        /// HeightOrg into the slices it creates, so later changes do not reach slices that already
        /// exist.
        /// </summary>
        public int LeftOrg
        {
            get { return data.leftOrg; }
            set { data.leftOrg = value; }
        }

        public int TopOrg
        {
            get { return data.topOrg; }
            set { data.topOrg = value; }
        }

        public int FrontOrg
        {
            get { return data.frontOrg; }
            set { data.frontOrg = value; }
        }

        public int WidthOrg
        {
            get { return data.widthOrg; }
            set { data.widthOrg = value; }
        }

        public int HeightOrg
        {
            get { return data.heightOrg; }
            set { data.heightOrg = value; }
        }

        public int DepthOrg
        {
            get { return data.depthOrg; }
            set { data.depthOrg = value; }
        }

        public bool LeftValid
        {
            get { return data.LeftValid; }
        }

        public bool TopValid
        {
            get { return data.TopValid; }
        }

        public bool FrontValid
        {
            get { return data.FrontValid; }
        }

        public bool RightValid
        {
            get { return data.RightValid; }
        }

        public bool BottomValid
        {
            get { return data.BottomValid; }
        }

        public bool BackValid
        {
            get { return data.BackValid; }
        }

        public Image3dBorder Border
        {
            get { return data.border; }
        }

        /// <summary>
        /// Returns the left border only, which equals the whole border just when all sides are
        /// equal.
        /// </summary>
        public int BorderSize
        {
            get { return data.border.Left; }
        }

        /// <summary>
        /// Number of open BeginAccess calls; EndAccess lets it go below zero and only logs.
        /// </summary>
        public int AccessCounter
        {
            get
            {
                return this.accessCounter;
            }
        }

        /// <summary>
        /// The raw list including border slices, front first; null until slices are allocated or
        /// set, and shared with other owners when the volume was built from external slices.
        /// </summary>
        public IEnumerable<Image2d> Slices => this.slices;

        /// <summary>
        /// Reflects only the allocation flag, which the invalidation paths clear before any memory
        /// is freed; slices are actually rebuilt on the next AllocateSlices.
        /// </summary>
        public bool IsMemoryAllocated => this.isSliceAllocationValid;

        /// <summary>
        /// Size of the pointer table block, allocated with TotalDepth * IntPtr.Size bytes, not of
        /// the pixels; 12 slices in a 64-bit process give 96.
        /// </summary>
        public ulong ByteLength
        {
            get
            {
                if (this.dataLinesBlockMemory != null)
                {
                    return this.dataLinesBlockMemory.ByteLength;
                }
                return 0;
            }
        }
        //
        // ***** Public properties and indexers


        // ***** Public methods
        //
        public static Image3d CreateProxy(ImageSubBlockCollection imageSubBlocks, ImageDimension dim3rd)
        {
            // Wraps existing sub-blocks as a volume without copying pixels, with dim3rd choosing
            // which bounds dimension becomes depth. Bounds of more than three dimensions return
            // null instead of throwing.
            if (imageSubBlocks.Bounds.Dimensionality > 3)
            {
                return null;
            }

            try
            {
                // Width and height always come from X and Y; the casts expect the bounds sizes to
                // fit in int.
                int width = (int)imageSubBlocks.Bounds.SizeX;
                int height = (int)imageSubBlocks.Bounds.SizeY;
                int depth = (int)imageSubBlocks.Bounds.GetSize(dim3rd);

                // This throw is inside the try, so the catch below runs over the empty collection
                // and rethrows it.
                if (imageSubBlocks.Count == 0)
                {
                    throw new ArgumentException("CreateProxy: imageSubBlocks.Count is 0, but expected > 0");
                }

                // An empty border makes TotalDepth equal depth, so the slice list built below
                // fills the pointer table exactly.
                var image = new Image3d(width, height, depth, imageSubBlocks.PixelType, Image3dBorder.Empty);

                // does any subblock span more than one plane?
                bool z2heckAccessInconsistency = imageSubBlocks.Any(x => x.Bounds.GetSize(dim3rd) > 1);
                // A single sub-block deeper than one plane sends the whole volume down the
                // shared-buffer path; otherwise each sub-block must supply exactly one plane.
                if (z2heckAccessInconsistency)
                {
                    // There can be only _one_ element in imageSubBlocks, representing the _entire_
                    // image. If this is not the case, the operation is not possible.
                    const int z = 0;

                    ImageSubBlock subBlk = imageSubBlocks[z];
                    // On success the sub-block stays locked for the lifetime of the returned
                    // image; each failure path below unlocks it.
                    subBlk.Lock();
                    var binaryData = subBlk.BeginImageDataAccess();
                    // A null data handle means the sub-block's data is gone, so the lock is
                    // dropped before throwing.
                    if (binaryData == null)
                    {
                        subBlk.Unlock();
                        throw new ArgumentException("Image data has been disposed");
                    }

                    // The previous PreventSwapOut value is saved so the finally block can put it
                    // back if building the views fails.
                    bool bValue = binaryData.PreventSwapOut;
                    try
                    {
                        // Stays true while the views hold raw addresses into this memory; Dispose
                        // sets it back to false.
                        binaryData.PreventSwapOut = true;
                        // Only memory that hands out raw pointers can be split into per-plane
                        // views.
                        ISupportsUnsafeAccess sua = binaryData.Memory as ISupportsUnsafeAccess;
                        if (sua == null)
                        {
                            throw new ArgumentException("MemoryUnit does not implement ISupportsUnsafeAccess");
                        }

                        image.proxyAccess = new List<UnsafeSubAccess>();

                        var pixSlices = new List<Image2d>();
                        // Planes are packed back to back with no padding. If GetBytesPerPixel
                        // returns 2 for a 100 x 50 block, each plane is 10000 bytes and plane 3
                        // starts at byte 30000.
                        ulong totalPixelByteLen =
                            (ulong)PixelHelper.GetBytesPerPixel(subBlk.PixelType) *
                            (ulong)width * (ulong)height;
                        for (int i = 0; i < depth; ++i)
                        {
                            // Each view takes its own parent pointer in its constructor, so depth
                            // views mean depth acquisitions, each released when that view is
                            // disposed.
                            var access = new UnsafeSubAccess(sua,
                                                             totalPixelByteLen * (ulong)i,
                                                             totalPixelByteLen);

                            // The slice has no border, matching the packed layout, and reads its
                            // pixels through the view instead of allocating its own.
                            var slice = new Image2d(width, height, subBlk.PixelType, Image2dBorder.Empty);

                            slice.AttachExternalMemory(access);

                            // need to keep the reference, since the Image2 does not own
                            // the access object.
                            image.proxyAccess.Add(access);
                            pixSlices.Add(slice);
                        }
                        image.SetDataSlices(pixSlices);
                        // Assigned only after every view exists, so an exception earlier leaves it
                        // null.
                        image.proxySubblock = subBlk;
                    }
                    finally
                    {
                        // Once the image holds the sub-block, Dispose releases it instead.
                        if (image.proxySubblock == null)
                        {
                            subBlk.Unlock();
                            binaryData.PreventSwapOut = bValue;
                        }
                    }
                    return image;
                }

                // If we have separate subblocks for every z, sort
                // and create 2d pixels
                List<ImageSubBlock> allSubBlks = new List<ImageSubBlock>();
                // Per-plane path: the blocks are copied into an array so they can be ordered by
                // their start along dim3rd.
                foreach (var subBlk in imageSubBlocks)
                {
                    allSubBlks.Add(subBlk);
                }
                var blocks = allSubBlks.ToArray();

                // Ordered by subtracting start positions, so starts 7, 2, 4 become 2, 4, 7; gaps
                // between starts are not filled.
                Array.Sort(blocks, (x, y) => x.Bounds.GetStart(dim3rd) - y.Bounds.GetStart(dim3rd));

                var pix2d = new List<Image2d>();
                // Slice i is the i-th block in that order; with fewer blocks than depth, blocks[i]
                // throws and the catch below rethrows.
                for (int i = 0; i < depth; ++i)
                {
                    pix2d.Add(Image2d.CreateProxy(blocks[i]));
                }
                image.SetDataSlices(pix2d);

                return image;
            }
            catch
            {
                // On any failure every sub-block's PreventSwapOut is set to false; this runs after
                // the finally above, so a value it restored is overwritten.
                foreach (var sub in imageSubBlocks)
                {
                    sub.Data.PreventSwapOut = false;
                }
                throw;
            }
        }

        public static Image3d CreateFrom2dSliceReferences(List<Image2d> slices, int frontBorder, int backBorder)
        {
            // The list must hold the border slices too, frontBorder slices first and backBorder
            // slices last. With 10 slices, front 2 and back 1, the volume gets depth 7.
            var frontAndBackBorderSum = frontBorder + backBorder;
            // At least one inner slice is required, so a count equal to the border sum is
            // rejected.
            if (slices == null || slices.Count <= frontAndBackBorderSum)
            {
                throw new ArgumentException("Cannot create Image3D with given parameters");
            }

            var firstImage = slices[0];
            var sliceBorder = firstImage.Border;
            // Left, top, right, bottom and mode come from the first slice's border; the other
            // slices are not checked against its size, type or border.
            var imageBorder = new Image3dBorder(sliceBorder.Left, sliceBorder.Top, frontBorder, sliceBorder.Right, sliceBorder.Bottom, backBorder, sliceBorder.Mode);
            var image3d = new Image3d(firstImage.Width, firstImage.Height, slices.Count - frontAndBackBorderSum, firstImage.PixelType, imageBorder);
            image3d.SetDataSlices(slices);
            // The slices stay owned by the caller: Dispose will neither end their access nor
            // dispose them.
            image3d.preventDisposingShallowClonedSlices = true;
            return image3d;
        }

        /// <summary>
        /// Describes each slice as a sub-block proxy whose start along dim3rd is its plane index,
        /// so the volume can be handed on as a sub-block collection.
        /// </summary>
        public ImageSubBlockCollection CreateSubblockCollectionProxy(ImageDimension dim3rd = ImageDimension.Z)
        {
            var result = new ImageSubBlockCollection();

            using (new ImageDataLock(this))
            {
                // Slices and table are made current before any slice is asked for a proxy.
                EnsureDataSlices();
                // Indexes the raw slice list, so with a front border the first entries are border
                // slices.
                for (int z = 0; z < this.Depth; ++z)
                {
                    var subBlk = this.slices[z].CreateSubblockProxy();
                    if (subBlk == null)
                    {
                        // One slice without a proxy makes the whole result null; proxies already
                        // made are dropped with the collection.
                        return null;
                    }
                    subBlk.Bounds.SetStart(dim3rd, z);
                    result.Add(subBlk);
                }
            }
            return result;
        }


        /// <summary>
        /// Create a non-owning Image3d consisting of the image slices from front to front+depth (exclusively).
        /// </summary>
        /// <param name="front">first slice</param>
        /// <param name="depth">number of slices</param>
        public Image3d ShallowPartialClone(int front, int depth)
        {
            // dstImage takes this image's border, so its TotalDepth is depth plus the border
            // planes it will share with this image.
            var dstImage = new Image3d(this.Width, this.Height, depth, this.PixelType, this.Border);
            // front indexes the raw slice list and is moved back to take in the front border
            // planes. With border front 1 and back 1, a call with front 5 and depth 3 copies
            // slices 4 through 8.
            front = Math.Max(0, front - dstImage.Border.front);
            depth = Math.Min(this.slices.Count, depth + dstImage.Border.TotalDepth);

            var clonedSlices = new List<Image2d>();
            for (var i = front; i < front + depth; ++i)
            {
                clonedSlices.Add(this.slices[i]);
            }

            // The same Image2d objects are shared, not copied, so pixel writes through the clone
            // change this image.
            dstImage.SetDataSlices(clonedSlices);
            // Marks the slices as borrowed so disposing the clone leaves them alive.
            dstImage.preventDisposingShallowClonedSlices = true;
            return dstImage;
        }

        /// <summary>
        /// For volumes whose slices belong elsewhere: Dispose then skips ending and disposing them,
        /// though the pointer table is still freed.
        /// </summary>
        public void SetSlicesExternallyOwned()
        {
            this.preventDisposingShallowClonedSlices = true;
        }

        /// <summary>
        /// Moves deltaBorder out of the border and into the inner extent: width, height and depth
        /// grow by the delta totals and the border is deflated by it, so a width of 10 with a delta
        /// of 1 per side becomes 12. Each slice is resized in place through Image2d.InflateSize.
        /// </summary>
        public void InflateSize(Image3dBorder deltaBorder)
        {
            lock (this.syncObject)
            {
                // Slices must exist before the geometry changes, since only existing slices are
                // resized here; the allocation flag stays true so they are not rebuilt afterwards.
                AllocateSlices();
                this.data.width += deltaBorder.TotalWidth;
                this.data.height += deltaBorder.TotalHeight;
                this.data.depth += deltaBorder.TotalDepth;
                this.data.border.Deflate(deltaBorder);

                var borderSlice = deltaBorder.BorderSlice;

                // Visits every slice through the indexer, from -Front up to depth+Back-1, using
                // the border and depth just updated.
                for (int i = -this.data.border.Front; i < this.data.depth + this.data.border.Back; ++i)
                {
                    this[i].InflateSize(borderSlice);
                }
                // Slice line pointers may have moved, so only the table is marked stale.
                InvalidateDataSlices();
            }
        }

        /// <summary>
        /// Reverse of InflateSize: the inner extent shrinks by deltaBorder totals and the border is
        /// inflated by it, with each slice deflated in place.
        /// </summary>
        public void DeflateSize(Image3dBorder deltaBorder)
        {
            lock (this.syncObject)
            {
                AllocateSlices();

                this.data.width -= deltaBorder.TotalWidth;
                this.data.height -= deltaBorder.TotalHeight;
                this.data.depth -= deltaBorder.TotalDepth;
                this.data.border.Inflate(deltaBorder);

                Image2dBorder borderSlice = deltaBorder.BorderSlice;

                for (int i = -this.data.border.Front; i < this.data.depth + this.data.border.Back; ++i)
                {
                    this[i].DeflateSize(borderSlice);
                }
                InvalidateDataSlices();
            }
        }

        /// <summary>
        /// Index 0 is the first inner plane: with Front 2, this[-2] is slices[0] and this[0] is
        /// slices[2]. Out-of-range indexes return null instead of throwing.
        /// </summary>
        public Image2d this[int index]
        {
            get
            {
                int i = this.data.border.Front + index;
                if (i < 0 || i >= this.slices.Count)
                {
                    return null;
                }
                return this.slices[i];
            }
        }

        /// <summary>
        /// Counts the access, makes sure slices and table exist, and pins the table address. The
        /// address is pinned once, not per call, because LockDataLinesBlock does nothing while an
        /// address is held.
        /// </summary>
        public void BeginAccess()
        {
            lock (this.syncObject)
            {
                this.accessCounter++;
                EnsureDataSlices();
                LockDataLinesBlock();
            }
        }

        /// <summary>
        /// Any EndAccess releases the table address even while other BeginAccess calls are still
        /// open, since UnlockDataLinesBlock does not look at accessCounter; a negative counter is
        /// only logged.
        /// </summary>
        public void EndAccess()
        {
            lock (this.syncObject)
            {
                this.accessCounter--;
                if (this.accessCounter < 0)
                {
                    log.DebugFormat("EndAccess: RefCounter is {0} - expected 0", this.accessCounter);
                }
                UnlockDataLinesBlock();
            }
        }

        /// <summary>
        /// Returns the table position of the first inner plane, so code indexing it from 0 skips
        /// the front border. Without a prior BeginAccess it logs, throws only when
        /// ThrowOnAccessInconsistency is set, and otherwise carries on.
        /// </summary>
        public IntPtr GetDataSlices()
        {
            lock (this.syncObject)
            {
                if (this.accessCounter < 1)
                {
                    log.DebugFormat("GetDataSlices: AccessCounter is {0}, expected to be > 0", this.accessCounter);
                    if (ThrowOnAccessInconsistency)
                    {
                        throw new InvalidOperationException("BeginAccess was not called");
                    }
                }
                EnsureDataSlices();
                return this.data.dataSlices;
            }
        }

        /// <summary>
        /// Places the volume at the origin; the private overload does the work.
        /// </summary>
        public void Initialize(int width,
                               int height,
                               int depth,
                               PixelType pixelType,
                               Image3dBorder border)
        {
            Initialize(new Int32Box(0, 0, 0, width, height, depth), pixelType, border);
        }

        /// <summary>
        /// Keeps the source's pixel type.
        /// </summary>
        public void InitializeFrom(Image3d image,
                                   Image3dInitializeModes modes)
        {
            InitializeFrom(image, modes, image.PixelType);
        }

        /// <summary>
        /// Copies geometry and origin from image, optionally converting the type and then clearing
        /// or copying pixels as modes request.
        /// </summary>
        public void InitializeFrom(Image3d image,
                                   Image3dInitializeModes modes,
                                   PixelType pixelType)
        {
            // With CopyBorders the source border is adopted and the buffer kept only if all three
            // totals match; a 10 x 10 x 10 source with border 1 on every side needs totals of 12.
            if ((modes & Image3dInitializeModes.CopyBorders) != 0)
            {
                if (TotalWidth != image.TotalWidth || TotalHeight != image.TotalHeight || TotalDepth != image.TotalDepth)
                {
                    InvalidateDataBuffer();
                }
                this.data.border = image.Border;
            }
            else
            {
                // Without CopyBorders this volume gets no border, so its totals must equal the
                // source's inner sizes for the buffer to be kept.
                if (TotalWidth != image.Width || TotalHeight != image.Height || TotalDepth != image.Depth)
                {
                    InvalidateDataBuffer();
                }
                // Only the border mode survives the reset.
                var mode = this.data.border.Mode;
                this.data.border = Image3dBorder.Empty;
                this.data.border.Mode = mode;
            }

            this.data.width = image.Width;
            this.data.height = image.Height;
            this.data.depth = image.Depth;

            LeftOrg = image.LeftOrg;
            TopOrg = image.TopOrg;
            FrontOrg = image.FrontOrg;

            WidthOrg = image.WidthOrg;
            HeightOrg = image.HeightOrg;
            DepthOrg = image.DepthOrg;

            // A type change discards the slices whatever the sizes are.
            if (this.data.PixelType != pixelType)
            {
                InvalidateDataBuffer();
                this.data.PixelType = pixelType;
            }
            // Records the source's type even when a different pixelType was requested.
            this.pixelTypeOrg = image.PixelType;
            this.pixelPlane = -1;

            // Slices are rebuilt here if they were invalidated, and the table is marked stale so
            // the next access rebuilds it for them.
            AllocateSlices();
            InvalidateDataSlices();

            if ((modes & Image3dInitializeModes.DataInit) != 0)
            {
                Clear();
            }

            // Both images stay in access for the whole copy.
            if ((modes & Image3dInitializeModes.CopyContent) != 0)
            {
                BeginAccess();
                image.BeginAccess();
                if ((modes & Image3dInitializeModes.CopyBorders) != 0)
                {
                    // Copies whole planes, borders included, row by row; that routine uses this
                    // image's border and bytes per pixel for both images.
                    CopyPixelsWithBordersFrom(image);
                }
                else
                {
                    // Only inner planes are copied, each through the slices' own CopyTo.
                    for (int z = 0; z < this.data.depth; ++z)
                    {
                        this[z].BeginAccess();
                        image[z].BeginAccess();
                        image[z].Data.CopyTo(this[z].Data);
                        this[z].EndAccess();
                        image[z].EndAccess();
                    }
                }
                EndAccess();
                image.EndAccess();
            }
        }

        /// <summary>
        /// Builds the volume from a region of an accessor, with thirdDimension as depth. The region
        /// is read plane by plane through Split2d; planes the accessor lacks are initialized from
        /// plane validMin, and border planes are filled at the end.
        /// </summary>
        public void InitializeFrom(ImageAccessor imageAccessor,
                                   Int32Box sourceBox,
                                   Image3dBorder border,
                                   Image3dInitializeModes modes,
                                   ImageDimension thirdDimension,
                                   PixelType pixelType)
        {
            // An empty box means the whole accessor.
            if (sourceBox.IsEmpty)
            {
                sourceBox = new Int32Box(0, 0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY, imageAccessor.Bounds.GetSize(thirdDimension));
            }
            // Full accessor extent at the origin; it bounds the valid planes and is recorded in
            // the Org sizes.
            var extenedImageBox = new Int32Box(0, 0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY, imageAccessor.Bounds.GetSize(thirdDimension));

            // Sets the origin to the box position before the Org sizes are overwritten below.
            Initialize(sourceBox, pixelType, border);
            WidthOrg = extenedImageBox.Width;
            HeightOrg = extenedImageBox.Height;
            DepthOrg = extenedImageBox.Depth;
            PixelTypeOrg = imageAccessor.PixelType;

            // Zero-size volumes stop here with geometry set and no pixels touched.
            if (Width == 0 || Height == 0 || Depth == 0)
            {
                return;
            }

            if ((modes & Image3dInitializeModes.DataInit) != 0)
            {
                Clear();
            }

            if ((modes & Image3dInitializeModes.CopyContent) != 0)
            {
                // With a border, StripBorder and GetModifiedBorder decide the border actually
                // stored; a change from the requested one discards slices and table.
                if (!border.IsEmpty)
                {
                    Image3dBorder borderOrg = border;
                    border = FillBorders.StripBorder(border, sourceBox, extenedImageBox);

                    data.border = FillBorders.GetModifiedBorder(border, sourceBox, extenedImageBox, true);
                    if (this.data.border != borderOrg)
                    {
                        InvalidateDataBuffer();
                        InvalidateDataSlices();
                    }
                    // sourceBox is widened along Z to take in the stored front and back border
                    // planes: Z 5 and depth 10 with a border of 2 in front and 2 behind become Z 3
                    // and depth 14.
                    sourceBox = new Int32Box(sourceBox.X, sourceBox.Y, sourceBox.Z - this.data.border.front, sourceBox.Width, sourceBox.Height, sourceBox.Depth + this.data.border.TotalDepth);
                }

                // Planes k with validMin <= k < validMax exist in both the widened box and the
                // accessor. For accessor depth 20 and a box from Z -1 with depth 14, that is 0 up
                // to 13, exclusive.
                int validMin = Math.Max(extenedImageBox.Z, sourceBox.Z);
                int validMax = Math.Min(sourceBox.Z + sourceBox.Depth, extenedImageBox.Z + extenedImageBox.Depth);
                // copiedBox starts at 0, so slice i equals the loop index z.
                var copiedBox = new Int32Box(0, 0, 0, sourceBox.Width, sourceBox.Height, sourceBox.Depth);

                // Split2d yields one accessor per plane; null ends the copy with the slices left
                // unfilled.
                var imageAccessorPlanes = imageAccessor.Split2d();
                if (imageAccessorPlanes == null)
                {
                  return;
                }

                // Allocating here makes the slice count follow any border change made above.
                AllocateSlices();

                // Clamped to the number of planes returned so k always indexes imageAccessorPlanes
                // within range.
                validMin = Math.Min(validMin, imageAccessorPlanes.Count - 1);
                validMax = Math.Min(validMax, imageAccessorPlanes.Count);
                validMin = Math.Max(0, validMin);
                validMax = Math.Max(0, validMax);
                // Walks every slice of the widened box, border planes included.
                for (int z = 0; z < copiedBox.Depth; ++z)
                {
                    int i = z + copiedBox.Z;
                    int k = z + sourceBox.Z;
                    // The 3D modes are passed to the slice by casting them to
                    // Image2dInitializeModes by value.
                    if (k >= validMin && k < validMax)
                    {
                        this.slices[i].InitializeFrom(imageAccessorPlanes[k], sourceBox.BoxSlice, border.BorderSlice, (Image2dInitializeModes)modes, pixelType);
                    }
                    else
                    {
                        // Planes outside the accessor take plane validMin's extent with
                        // ExtentWithBorder, plus DataInit when requested, but no content;
                        // InternalFillBorders below deals with them.
                        Image2dInitializeModes mode = Image2dInitializeModes.ExtentWithBorder;
                        if ((modes & Image3dInitializeModes.DataInit) != 0)
                        {
                            mode |= Image2dInitializeModes.DataInit;
                        }
                        this.slices[i].InitializeFrom(imageAccessorPlanes[validMin], sourceBox.BoxSlice, border.BorderSlice, mode, pixelType);
                    }
                }

                // border is now the stripped border, which InternalFillBorders treats as the
                // border to keep.
                if (!border.IsEmpty)
                {
                    InternalFillBorders(border, sourceBox, extenedImageBox);
                }
            }
        }

        /// <summary>
        /// Writes inner planes into an accessor starting at plane destinationBox.Z, and returns
        /// without writing when no slices exist.
        /// </summary>
        public void CopyPixelsTo(ImageAccessor imageAccessor, Int32Box destinationBox)
        {
            lock (this.syncObject)
            {
                if (this.slices == null)
                {
                    return;
                }

                var imageAccessorPlanes = imageAccessor.Split2d();
                int i = 0;
                int z = destinationBox.Z;
                // Copies min(destinationBox.Depth, slice count) planes; this[i] starts at the
                // first inner plane, so front border planes are never written.
                while (i < Math.Min(destinationBox.Depth, this.slices.Count))
                {
                    this[i].CopyPixelsTo(imageAccessorPlanes[z], destinationBox.BoxSlice);
                    ++i;
                    ++z;
                }
            }
        }

        /// <summary>
        /// Later calls find isDisposed set and do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Fills every slice, border planes included, allocating first when slices are missing or
        /// stale.
        /// </summary>
        public void Clear(int val)
        {
            lock (this.syncObject)
            {
                if (this.slices == null || !this.isSliceAllocationValid)
                {
                    AllocateSlices();
                }

                if (this.slices == null)
                {
                    return;
                }

                for (int z = 0; z < this.slices.Count; ++z)
                {
                    this.slices[z].Clear(val);
                }
            }
        }

        /// <summary>
        /// Same as the int overload, with a float value.
        /// </summary>
        public void Clear(float val)
        {
            lock (this.syncObject)
            {
                if (this.slices == null || !this.isSliceAllocationValid)
                {
                    AllocateSlices();
                }

                if (this.slices == null)
                {
                    return;
                }

                for (int z = 0; z < this.slices.Count; ++z)
                {
                    this.slices[z].Clear(val);
                }
            }
        }

        /// <summary>
        /// Same as the int overload, passing the pixel object to each slice.
        /// </summary>
        public void Clear(object pixel)
        {
            lock (this.syncObject)
            {
                if (this.slices == null || !this.isSliceAllocationValid)
                {
                    AllocateSlices();
                }

                if (this.slices == null)
                {
                    return;
                }

                for (int z = 0; z < this.slices.Count; ++z)
                {
                    this.slices[z].Clear(pixel);
                }
            }
        }

        /// <summary>
        /// Fills with the constructor's initPixel, which is null when none was given.
        /// </summary>
        public void Clear()
        {
            Clear(this.initPixel);
        }

        public override string ToString()
        {
            string classAndTypeName = this.GetType()?.ToString() + " " + this.data.ToString();
            return classAndTypeName;
        }

        /// <summary>
        /// Starts an access and hands out the whole pointer table, front border entries included,
        /// unlike GetDataSlices. Each call must be paired with ReleasePointer.
        /// </summary>
        public unsafe void AcquirePointer(ref byte* ptr)
        {
            BeginAccess();
            ptr =  (byte*)this.dataLinesBlock;
        }

        /// <summary>
        /// Ends the access started by AcquirePointer.
        /// </summary>
        public void ReleasePointer()
        {
            EndAccess();
        }
        //
        // ***** Public methods



        // ***** Protected methods
        //
        protected void InternalFillBorders(Image3dBorder borderOrg, Int32Box copiedBox, Int32Box validBox)
        {
            // Nothing is filled when no border is stored.
            if (!this.data.border.IsEmpty)
            {
                // Counts planes between the copied and valid ranges at each end, capped at
                // TotalDepth - 1. With copiedBox Z -2 and depth 14 against validBox Z 0 and depth
                // 10, two planes are missing in front and two behind.
                int numFrontPixelsToFill = Math.Min(TotalDepth - 1, validBox.Z - copiedBox.Z);
                int numBackPixelsToFill = Math.Min(TotalDepth - 1, (copiedBox.Z + copiedBox.Depth) - (validBox.Z + validBox.Depth));
                if (numFrontPixelsToFill > 0 || numBackPixelsToFill > 0)
                {
                    // FillBorders.Execute works on data's pointer table, so the table is made
                    // current and pinned around the call.
                    BeginAccess();
                    FillBorders.Execute(this.data, copiedBox, validBox, true);
                    EndAccess();
                    // When the stored border differs from borderOrg, the extra planes are trimmed
                    // so the volume ends with borderOrg; a stored front of 3 against 1 drops the
                    // first two slices.
                    if (this.data.border != borderOrg)
                    {
                        int deltaFront = this.data.border.front - borderOrg.front;
                        int deltaBack = this.data.border.back - borderOrg.back;
                        // Back planes go first, since removing from the end leaves front indexes
                        // unchanged; each slice's access is ended before it is disposed, matching
                        // how AllocateSlices began it.
                        for (int i = 0, j = this.slices.Count - deltaBack; i < deltaBack; ++i, ++j)
                        {
                            this.slices[j].EndAccess();
                            this.slices[j].Dispose();
                        }
                        this.slices.RemoveRange(this.slices.Count - deltaBack, deltaBack);
                        for (int z = 0; z < deltaFront; ++z)
                        {
                            this.slices[z].EndAccess();
                            this.slices[z].Dispose();
                        }
                        this.slices.RemoveRange(0, deltaFront);
                        // Slice positions changed, so the table is marked stale.
                        this.data.border = borderOrg;
                        InvalidateDataSlices();
                    }
                }
            }
        }

        /// <summary>
        /// Releases in order: owned slices, leftover accesses, the pointer table, slice views and
        /// the locked sub-block. The body runs once, guarded by isDisposed under the lock.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                lock (this.syncObject)
                {
                    // Slices begin access when allocated or set, so that access is ended before
                    // disposal; borrowed slices are left alone.
                    if (this.slices != null && !this.preventDisposingShallowClonedSlices)
                    {
                        EndSliceAccess(this.slices);
                        this.slices.DisposeAll();
                        this.slices.Clear();
                    }
                    // Unbalanced accesses are logged and, with ThrowOnAccessInconsistency, end
                    // Dispose with an exception before anything below is released.
                    if (this.accessCounter > 0)
                    {
                        log.DebugFormat("Dispose: RefCount = {0}", accessCounter);
                        if (ThrowOnAccessInconsistency)
                        {
                            throw new InvalidOperationException("Begin/EndAccess not in sync");
                        }
                        // Each pass decrements the counter and calls EndAccess, which decrements
                        // it again and releases the table address.
                        while (Interlocked.Decrement(ref this.accessCounter) > 0)
                        {
                            EndAccess();
                        }
                    }
                    // The table address is released before its memory is disposed.
                    if (this.dataLinesBlockMemory != null)
                    {
                        UnlockDataLinesBlock();
                        this.dataLinesBlockMemory.Dispose();
                    }

                    // Disposing the views releases their parent pointers, one per view.
                    if (this.proxyAccess != null)
                    {
                        this.proxyAccess.ForEach(x => x.Dispose());
                        this.proxyAccess.Clear();
                        this.proxyAccess = null;
                    }
                    // Undoes what CreateProxy set up: PreventSwapOut back to false and the
                    // sub-block unlocked.
                    if (this.proxySubblock != null)
                    {
                        this.proxySubblock.Data.PreventSwapOut = false;
                        this.proxySubblock.Unlock();
                        this.proxySubblock = null;
                    }
                    isDisposed = true;
                }
            }

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        // this dataLinesBlock now contains in the first TotalDepth*IntPtr.Size bytes the pixel pointers for all 2D slices
        unsafe protected void SetDataSlices(List<Image2d> externalSlices)
        {
            // A null list leaves an empty list and stale flags, so the next AllocateSlices builds
            // owned slices.
            if (externalSlices == null)
            {
                this.slices = new List<Image2d>();
                InvalidateDataBuffer();
            }
            else
            {
                // The previous slices are ended and disposed before the new list is adopted.
                if (this.slices != null)
                {
                  EndSliceAccess(this.slices);
                  this.slices.DisposeAll();
                }
                // The list must hold at least TotalDepth slices in raw order, front border first,
                // since the loop below reads that many.
                this.slices = externalSlices;
                // Both flags are set because these slices now define the allocation and the table
                // is built right here.
                this.isSliceAllocationValid = true;
                this.isDataLinesBlockValid = true;
                int ptrSize = IntPtr.Size;

                // The old table address is released before a new table block replaces it.
                UnlockDataLinesBlock();
                this.dataLinesBlockMemory = new GlobalUnmanagedMemory(TotalDepth * ptrSize);
                LockDataLinesBlock();
                // Each slice is put in access before its line table is read into the block.
                BeginSliceAccess(this.slices);

                // Entry z receives slice z's line-pointer array.
                byte*** blockSliceArray = (byte***)this.dataLinesBlock;
                for (int z = 0; z < TotalDepth; ++z)
                {
                    Image2d image = this.slices[z];
                    *(blockSliceArray + z) = (byte**)image.GetDataLines();
                }
                // dataSlices skips the front border entries: with Front 2 in a 64-bit process it
                // sits 16 bytes into the table.
                this.data.dataSlices = new IntPtr(this.dataLinesBlock.ToInt64() + this.data.border.Front * ptrSize);
            }
        }
        //
        // ***** Protected methods


        // ***** Private methods
        //
        void InvalidateDataBuffer()
        {
            // Marks slices and table stale; nothing is freed until AllocateSlices or
            // EnsureDataSlices runs.
            lock (this.syncObject)
            {
                this.isSliceAllocationValid = false;
                InvalidateDataSlices();
            }
        }

        /// <summary>
        /// Marks only the table stale; slices are kept and re-read on the next EnsureDataSlices.
        /// </summary>
        void InvalidateDataSlices()
        {
            lock (this.syncObject)
            {
                this.isDataLinesBlockValid = false;
            }
        }

        /// <summary>
        /// Rebuilds the table only when it is marked stale, after making sure slices exist;
        /// BeginAccess and GetDataSlices call it under syncObject.
        /// </summary>
        unsafe void EnsureDataSlices()
        {
            AllocateSlices();
            if (!this.isDataLinesBlockValid)
            {
                this.isDataLinesBlockValid = true;
                int ptrSize = IntPtr.Size;

                UnlockDataLinesBlock();
                // A fresh block of TotalDepth pointers replaces the old one.
                this.dataLinesBlockMemory = new GlobalUnmanagedMemory(TotalDepth * ptrSize);
                LockDataLinesBlock();
                // Ending and then restarting access on every slice leaves each slice's count where
                // it was before its line table is read.
                EndSliceAccess(this.slices);
                BeginSliceAccess(this.slices);

                byte*** blockSliceArray = (byte***)this.dataLinesBlock;
                for (int z = 0; z < TotalDepth; ++z)
                {
                    Image2d image = this.slices[z];
                    *(blockSliceArray + z) = (byte**)image.GetDataLines();
                }
                // Same front-border offset as in SetDataSlices.
                this.data.dataSlices = new IntPtr(this.dataLinesBlock.ToInt64() + this.data.border.Front * ptrSize);
            }
        }

        /// <summary>
        /// Builds TotalDepth owned slices when allocation is marked stale, disposing any previous
        /// ones. Depth 5 with one border plane front and back gives 7 slices, each with the inner
        /// width and height and the slice part of the border.
        /// </summary>
        void AllocateSlices()
        {
            if (!this.isSliceAllocationValid)
            {
                this.isSliceAllocationValid = true;
                if (this.slices == null)
                {
                    this.slices = new List<Image2d>(this.data.TotalDepth);
                }
                else if (this.slices.Any())
                {
                  EndSliceAccess(this.slices);
                  this.slices.DisposeAll();
                  this.slices.Clear();
                }
                for (int z = 0; z < this.data.TotalDepth; ++z)
                {
                    // Each slice is filled with initPixel, and only the x and y origin fields are
                    // copied to it.
                    var image = new Image2d(this.data.width, this.data.height, this.data.PixelType, Border.BorderSlice, this.initPixel);
                    image.LeftOrg = LeftOrg;
                    image.TopOrg = TopOrg;
                    image.WidthOrg = WidthOrg;
                    image.HeightOrg = HeightOrg;
                    this.slices.Add(image);
                }
                // Slices stay in access until they are disposed.
                BeginSliceAccess(this.slices);
            }
        }

        /// <summary>
        /// Copies whole planes, borders included, from image into this volume row by row. Both
        /// images must share totals and border; this image's border and bytes per pixel are used
        /// for both.
        /// </summary>
        unsafe void CopyPixelsWithBordersFrom(Image3d image)
        {
            Image3dBorder border = this.Data.border;
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(this.PixelType);
            int copiedBytes = bytesPerPixel * TotalWidth;
            // Line pointers point at the first inner pixel of each row, so the copy starts Left
            // pixels before it: with 2 bytes per pixel, Left 3 and TotalWidth 20, it starts 6
            // bytes back and copies 40 bytes.
            int bytesBeforeBorder = bytesPerPixel * border.Left;
            // Rows and planes run from minus the border up to the far border, using negative
            // indexes into the line table and the slice indexer.
            int copyFirstRow = -border.Top;
            int copyLastRow = copyFirstRow + TotalHeight;
            int copyFirstPlane = -border.Front;
            int copyLastPlane = copyFirstPlane + TotalDepth;
            for (int j = copyFirstPlane; j < copyLastPlane; ++j)
            {
                this[j].BeginAccess();
                image[j].BeginAccess();
                Image2dData dataSrcImage = image[j].Data;
                Image2dData dataDstImage = this[j].Data;
                byte** linesSrc = (byte**)dataSrcImage.dataLines;
                byte** linesDst = (byte**)dataDstImage.dataLines;
                for (int row = copyFirstRow; row < copyLastRow; ++row)
                {
                    CopyPrimitives.Copy((byte*)(*(linesSrc + row)) - bytesBeforeBorder, (byte*)(*(linesDst + row)) - bytesBeforeBorder, copiedBytes);
                }
                this[j].EndAccess();
                image[j].EndAccess();
            }
        }

        /// <summary>
        /// Applies a new box, type and border. If any total or the type changes, slices are
        /// discarded for a later rebuild; if totals and type stay but the border changes, each
        /// existing slice is re-initialized in place.
        /// </summary>
        void Initialize(Int32Box sourceBox,
                        PixelType pixelType,
                        Image3dBorder border)
        {
            bool value1 = TotalWidth != sourceBox.Width + border.TotalWidth;
            bool value2 = TotalHeight != sourceBox.Height + border.TotalHeight;
            bool value3 = TotalDepth != sourceBox.Depth + border.TotalDepth;
            if (value1 || value2 || value3 || this.PixelType != pixelType)
            {
                InvalidateDataBuffer();
            }
            else
            {
                if (this.data.border != border)
                {
                    // Existing slices are reshaped to the new inner size and slice border.
                    for (int z = 0; z < this.data.TotalDepth; ++z)
                    {
                        this.slices[z].Initialize(sourceBox.Width, sourceBox.Height, this.PixelType, border.BorderSlice);
                    }
                }
            }
            this.data.width = sourceBox.Width;
            this.data.height = sourceBox.Height;
            this.data.depth = sourceBox.Depth;
            this.data.PixelType = pixelType;
            // Both the enum and its int copy in data are set.
            this.data.pixelType = (int)pixelType;
            this.data.border = border;
            // The table is marked stale in every case.
            InvalidateDataSlices();

            // Origin comes from the box position; the Org sizes are left to the caller.
            LeftOrg = sourceBox.X;
            TopOrg = sourceBox.Y;
            FrontOrg = sourceBox.Z;
            this.pixelTypeOrg = pixelType;
            this.pixelPlane = -1;
        }

        /// <summary>
        /// A null list is ignored, so callers may pass slices before allocation.
        /// </summary>
        void BeginSliceAccess(IEnumerable<Image2d> slices)
        {
            if (slices == null)
            {
                return;
            }

            foreach (Image2d slice in slices)
            {
              slice.BeginAccess();
            }
        }

        /// <summary>
        /// Mirror of BeginSliceAccess, also ignoring a null list.
        /// </summary>
        void EndSliceAccess(IEnumerable<Image2d> slices)
        {
            if (slices == null)
            {
                return;
            }

            foreach (Image2d slice in slices)
            {
              slice.EndAccess();
            }
        }

        /// <summary>
        /// Takes the table address once; repeated calls while it is held do nothing. testRefCount
        /// counts the outstanding acquisitions.
        /// </summary>
        unsafe void LockDataLinesBlock()
        {
            if (this.dataLinesBlockMemory != null && this.dataLinesBlock == IntPtr.Zero)
            {
                byte* ptr = null;
                this.dataLinesBlockMemory.AcquirePointer(ref ptr);
                Interlocked.Increment(ref this.testRefCount);
                this.dataLinesBlock = (IntPtr)ptr;
            }
        }

        /// <summary>
        /// Releases the table address if held and clears it so the next lock takes it again; a
        /// negative testRefCount is only logged.
        /// </summary>
        void UnlockDataLinesBlock()
        {
            if (this.dataLinesBlockMemory != null && this.dataLinesBlock != IntPtr.Zero)
            {
                if (Interlocked.Decrement(ref this.testRefCount) < 0)
                {
                    log.DebugFormat("UnlockDataLinesBlock:RefCount = {0}", testRefCount);
                }

                this.dataLinesBlockMemory.ReleasePointer();
                this.dataLinesBlock = IntPtr.Zero;
            }
        }
        //
        // ***** Private methods
        #region Image3d

        [System.Diagnostics.Conditional("CHECKACCESS")]
        private void CheckAccess()
        {
        }

        /// <summary>
        /// as GetValueInt but with doubles (also for gray16 and float images)
        /// </summary>
        public unsafe double GetValueDouble(int x, int y, int z)
        {
            // Reads one inner voxel as double. Out-of-range coordinates assert in debug builds and
            // return 0 otherwise; pixel types other than Gray8, Gray16 and Gray32Float also return
            // 0.
            var image = this;
            if (null == image)
                return 0;

            Debug.Assert(x >= 0);
            Debug.Assert(x < image.Width);
            Debug.Assert(y >= 0);
            Debug.Assert(y < image.Height);
            Debug.Assert(z >= 0);
            Debug.Assert(z < image.Depth);
            if (x < 0 || x >= image.Width || y < 0 || y >= image.Height || z < 0 || z >= image.Depth)
                return 0;

            image.BeginAccess();
            try
            {
                // The slice table starts at the first inner plane, so z indexes it directly; y
                // then picks the row pointer and x the pixel.
                void*** pptrslice = (void***)image.GetDataSlices();
                void** ptrslice = (void**)*(pptrslice + z);
                switch (image.PixelType)
                {
                    case PixelType.Gray8:
                        byte** ptrByteLines = (byte**)ptrslice;
                        return *((*(ptrByteLines + y)) + x);
                    case PixelType.Gray16:
                        ushort** ptrShortLines = (ushort**)ptrslice;
                        return *((*(ptrShortLines + y)) + x);
                    case PixelType.Gray32Float:
                        float** ptrFloatLines = (float**)ptrslice;
                        return *((*(ptrFloatLines + y)) + x);
                }
            }
            finally
            {
                image.EndAccess();
            }
            return 0;
        }

        /// <summary>
        /// Truncates toward zero: 3.9 gives 3 and -2.7 gives -2.
        /// </summary>
        public int GetValueInt(int x, int y, int z)
        {
            return (int)GetValueDouble(x, y, z);
        }

        /// <summary>
        /// as SetValue but as double (also for gray16 and float images)
        /// </summary>
        public unsafe void SetValue(int x, int y, int z, double value)
        {
            // Writes one inner voxel, converting the double with a plain cast, so 12.7 stores 12.
            // Out-of-range coordinates and other pixel types write nothing.
            var image = this;
            if (null == image)
                return;

            Debug.Assert(x >= 0);
            Debug.Assert(x < image.Width);
            Debug.Assert(y >= 0);
            Debug.Assert(y < image.Height);
            Debug.Assert(z >= 0);
            Debug.Assert(z < image.Depth);
            if (x < 0 || x >= image.Width || y < 0 || y >= image.Height || z < 0 || z >= image.Depth)
                return;

            image.BeginAccess();
            try
            {
                void*** pptrslice = (void***)image.GetDataSlices();
                void** ptrslice = (void**)*(pptrslice + z);
                switch (image.PixelType)
                {
                    case PixelType.Gray8:
                        byte** ptrByteLines = (byte**)ptrslice;
                        *((*(ptrByteLines + y)) + x) = (byte)value;
                        break;
                    case PixelType.Gray16:
                        ushort** ptrShortLines = (ushort**)ptrslice;
                        *((*(ptrShortLines + y)) + x) = (ushort)value;
                        break;
                    case PixelType.Gray32Float:
                        float** ptrFloatLines = (float**)ptrslice;
                        *((*(ptrFloatLines + y)) + x) = (float)value;
                        break;
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        /// <summary>
        /// Widens to double and reuses the double overload.
        /// </summary>
        public void SetValue(int x, int y, int z, int value)
        {
            SetValue(x, y, z, (double)value);
        }

        public unsafe void SetArray(int[,,] array)
        {
            // Array order is [z, y, x]: dimension 0 is depth and dimension 2 is width. A size
            // mismatch returns without writing.
            int depth = array.GetLength(0);
            int height2 = array.GetLength(1);
            int width = array.GetLength(2);

            int width1 = this.Width;
            int height1 = this.Height;
            int depth1 = this.Depth;

            if (width != width1 || height1 != height2 || depth1 != depth)
                return;

            var image = this;
            if (null == image)
                return;

            image.BeginAccess();
            try
            {
                // Fills inner planes row by row through the row pointers; borders are untouched
                // and other pixel types are skipped.
                void*** pptrslice = (void***)image.GetDataSlices();
                for (int i = 0; i < depth1; i++)
                {
                    void** ptrslice = (void**)*(pptrslice + i);
                    switch (this.PixelType)
                    {
                        case PixelType.Gray8:
                            // Values are converted by cast; in an unchecked context 300 written to
                            // a Gray8 image becomes 44.
                            byte** ptrByteLines = (byte**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                byte* ptrByteLine = (byte*)*(ptrByteLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrByteLine++ = (byte)array[i, j, k];
                                }
                            }
                            break;
                        case PixelType.Gray16:
                            ushort** ptrUShortLines = (ushort**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                ushort* ptrUShortLine = (ushort*)*(ptrUShortLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrUShortLine++ = (ushort)array[i, j, k];
                                }
                            }
                            break;
                        case PixelType.Gray32Float:
                            float** ptrFloatLines = (float**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                float* ptrFloatLine = (float*)*(ptrFloatLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrFloatLine++ = (float)array[i, j, k];
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        public unsafe void SetArray(byte[,,] array)
        {
            // Same layout and checks as the int overload; bytes widen without loss to every
            // supported type.
            int depth = array.GetLength(0);
            int height2 = array.GetLength(1);
            int width = array.GetLength(2);

            int width1 = this.Width;
            int height1 = this.Height;
            int depth1 = this.Depth;

            if (width != width1 || height1 != height2 || depth1 != depth)
                return;

            var image = this;
            if (null == image)
                return;

            image.BeginAccess();
            try
            {
                void*** pptrslice = (void***)image.GetDataSlices();
                for (int i = 0; i < depth1; i++)
                {
                    void** ptrslice = (void**)*(pptrslice + i);
                    switch (this.PixelType)
                    {
                        case PixelType.Gray8:
                            byte** ptrByteLines = (byte**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                byte* ptrByteLine = (byte*)*(ptrByteLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrByteLine++ = array[i, j, k];
                                }
                            }
                            break;
                        case PixelType.Gray16:
                            ushort** ptrUShortLines = (ushort**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                ushort* ptrUShortLine = (ushort*)*(ptrUShortLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrUShortLine++ = array[i, j, k];
                                }
                            }
                            break;
                        case PixelType.Gray32Float:
                            float** ptrFloatLines = (float**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                float* ptrFloatLine = (float*)*(ptrFloatLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrFloatLine++ = array[i, j, k];
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        public unsafe void SetArray(ushort[,,] array)
        {
            // Same layout and checks as the int overload; Gray8 keeps what the byte cast leaves of
            // each value.
            int depth = array.GetLength(0);
            int height2 = array.GetLength(1);
            int width = array.GetLength(2);

            int width1 = this.Width;
            int height1 = this.Height;
            int depth1 = this.Depth;

            if (width != width1 || height1 != height2 || depth1 != depth)
                return;

            var image = this;
            if (null == image)
                return;

            image.BeginAccess();
            try
            {
                void*** pptrslice = (void***)image.GetDataSlices();
                for (int i = 0; i < depth1; i++)
                {
                    void** ptrslice = (void**)*(pptrslice + i);
                    switch (this.PixelType)
                    {
                        case PixelType.Gray8:
                            byte** ptrByteLines = (byte**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                byte* ptrByteLine = (byte*)*(ptrByteLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrByteLine++ = (byte)array[i, j, k];
                                }
                            }
                            break;
                        case PixelType.Gray16:
                            ushort** ptrUShortLines = (ushort**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                ushort* ptrUShortLine = (ushort*)*(ptrUShortLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrUShortLine++ = array[i, j, k];
                                }
                            }
                            break;
                        case PixelType.Gray32Float:
                            float** ptrFloatLines = (float**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                float* ptrFloatLine = (float*)*(ptrFloatLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrFloatLine++ = (float)array[i, j, k];
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        public unsafe void SetArray(float[,,] array)
        {
            // Same layout and checks as the int overload; float values are cast per pixel, so
            // integer types lose the fraction.
            int depth = array.GetLength(0);
            int height2 = array.GetLength(1);
            int width = array.GetLength(2);

            int width1 = this.Width;
            int height1 = this.Height;
            int depth1 = this.Depth;

            if (width != width1 || height1 != height2 || depth1 != depth)
                return;

            var image = this;
            if (null == image)
                return;

            image.BeginAccess();
            try
            {
                void*** pptrslice = (void***)image.GetDataSlices();
                for (int i = 0; i < depth1; i++)
                {
                    void** ptrslice = (void**)*(pptrslice + i);
                    switch (this.PixelType)
                    {
                        case PixelType.Gray8:
                            byte** ptrByteLines = (byte**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                byte* ptrByteLine = (byte*)*(ptrByteLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrByteLine++ = (byte)array[i, j, k];
                                }
                            }
                            break;
                        case PixelType.Gray16:
                            ushort** ptrUShortLines = (ushort**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                ushort* ptrUShortLine = (ushort*)*(ptrUShortLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrUShortLine++ = (ushort)array[i, j, k];
                                }
                            }
                            break;
                        case PixelType.Gray32Float:
                            float** ptrFloatLines = (float**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                float* ptrFloatLine = (float*)*(ptrFloatLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    *ptrFloatLine++ = (float)array[i, j, k];
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        public unsafe void GetArray(int[,,] array)
        {
            // Copies inner voxels into an array laid out [z, y, x]; a size mismatch returns with
            // the array untouched. Float pixels are truncated toward zero.
            int depth = array.GetLength(0);
            int height2 = array.GetLength(1);
            int width = array.GetLength(2);

            int width1 = this.Width;
            int height1 = this.Height;
            int depth1 = this.Depth;

            if (width != width1 || height1 != height2 || depth1 != depth)
                return;

            var image = this;
            if (null == image)
                return;

            image.BeginAccess();
            {
                void*** pptrslice = (void***)image.GetDataSlices();
                for (int i = 0; i < depth1; i++)
                {
                    void** ptrslice = (void**)*(pptrslice + i);
                    switch (this.PixelType)
                    {
                        case PixelType.Gray8:
                            byte** ptrByteLines = (byte**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                byte* ptrByteLine = (byte*)*(ptrByteLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = *ptrByteLine++;
                                }
                            }
                            break;
                        case PixelType.Gray16:
                            ushort** ptrUShortLines = (ushort**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                ushort* ptrUShortLine = (ushort*)*(ptrUShortLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = *ptrUShortLine++;
                                }
                            }
                            break;
                        case PixelType.Gray32Float:
                            float** ptrFloatLines = (float**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                float* ptrFloatLine = (float*)*(ptrFloatLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = (int)(*ptrFloatLine++);
                                }
                            }
                            break;
                    }
                }
            }

            image.EndAccess();
        }

        public unsafe void GetArray(byte[,,] array)
        {
            // Gray16 and float pixels are narrowed by the byte cast.
            int depth = array.GetLength(0);
            int height2 = array.GetLength(1);
            int width = array.GetLength(2);

            int width1 = this.Width;
            int height1 = this.Height;
            int depth1 = this.Depth;

            if (width != width1 || height1 != height2 || depth1 != depth)
                return;

            var image = this;
            if (null == image)
                return;

            image.BeginAccess();
            try
            {
                void*** pptrslice = (void***)image.GetDataSlices();
                for (int i = 0; i < depth1; i++)
                {
                    void** ptrslice = (void**)*(pptrslice + i);
                    switch (this.PixelType)
                    {
                        case PixelType.Gray8:
                            byte** ptrByteLines = (byte**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                byte* ptrByteLine = (byte*)*(ptrByteLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = *ptrByteLine++;
                                }
                            }
                            break;
                        case PixelType.Gray16:
                            ushort** ptrUShortLines = (ushort**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                ushort* ptrUShortLine = (ushort*)*(ptrUShortLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = (byte)(*ptrUShortLine++);
                                }
                            }
                            break;
                        case PixelType.Gray32Float:
                            float** ptrFloatLines = (float**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                float* ptrFloatLine = (float*)*(ptrFloatLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = (byte)(*ptrFloatLine++);
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        public unsafe void GetArray(ushort[,,] array)
        {
            // Float pixels are narrowed by the ushort cast; Gray8 widens without loss.
            int depth = array.GetLength(0);
            int height2 = array.GetLength(1);
            int width = array.GetLength(2);

            int width1 = this.Width;
            int height1 = this.Height;
            int depth1 = this.Depth;

            if (width != width1 || height1 != height2 || depth1 != depth)
                return;

            var image = this;
            if (null == image)
                return;

            image.BeginAccess();
            try
            {
                void*** pptrslice = (void***)image.GetDataSlices();
                for (int i = 0; i < depth1; i++)
                {
                    void** ptrslice = (void**)*(pptrslice + i);
                    switch (this.PixelType)
                    {
                        case PixelType.Gray8:
                            byte** ptrByteLines = (byte**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                byte* ptrByteLine = (byte*)*(ptrByteLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = *ptrByteLine++;
                                }
                            }
                            break;
                        case PixelType.Gray16:
                            ushort** ptrUShortLines = (ushort**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                ushort* ptrUShortLine = (ushort*)*(ptrUShortLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = *ptrUShortLine++;
                                }
                            }
                            break;
                        case PixelType.Gray32Float:
                            float** ptrFloatLines = (float**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                float* ptrFloatLine = (float*)*(ptrFloatLines + j);
                                for (int k = 0; k < width1; k++)
                                {
                                    array[i, j, k] = (ushort)(*ptrFloatLine++);
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        public unsafe void GetArray(float[,,] array)
        {
            // Each row is pinned with fixed; a [z, y, x] array is stored row after row, so p[k] is
            // array[i, j, k].
            int depth = array.GetLength(0);
            int height2 = array.GetLength(1);
            int width = array.GetLength(2);

            int width1 = this.Width;
            int height1 = this.Height;
            int depth1 = this.Depth;

            if (width != width1 || height1 != height2 || depth1 != depth)
                return;

            var image = this;
            if (null == image)
                return;

            image.BeginAccess();
            try
            {
                void*** pptrslice = (void***)image.GetDataSlices();
                for (int i = 0; i < depth1; i++)
                {
                    void** ptrslice = (void**)*(pptrslice + i);
                    switch (this.PixelType)
                    {
                        case PixelType.Gray8:
                            byte** ptrByteLines = (byte**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                byte* ptrByteLine = (byte*)*(ptrByteLines + j);
                                fixed (float* p = &array[i, j, 0])
                                {
                                    for (int k = 0; k < width1; k++)
                                    {
                                        p[k] = *ptrByteLine++;
                                    }
                                }
                            }
                            break;
                        case PixelType.Gray16:
                            ushort** ptrUShortLines = (ushort**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                ushort* ptrUShortLine = (ushort*)*(ptrUShortLines + j);
                                fixed (float* p = &array[i, j, 0])
                                {
                                    for (int k = 0; k < width1; k++)
                                    {
                                        p[k] = *ptrUShortLine++;
                                    }
                                }
                            }
                            break;
                        case PixelType.Gray32Float:
                            float** ptrFloatLines = (float**)ptrslice;
                            for (int j = 0; j < height1; j++)
                            {
                                float* ptrFloatLine = (float*)*(ptrFloatLines + j);
                                fixed (float* p = &array[i, j, 0])
                                {
                                    for (int k = 0; k < width1; k++)
                                    {
                                        p[k] = *ptrFloatLine++;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        /// <summary>
        /// Allocates [Depth, Height, Width], which always passes the size check, so GetArray fills
        /// it.
        /// </summary>
        public int[,,] GetArrayInt()
        {
            int[,,] array = new int[Depth, Height, Width];

            GetArray(array);

            return array;
        }

        /// <summary>
        /// Same as GetArrayInt with byte conversion.
        /// </summary>
        public byte[,,] GetArrayByte()
        {
            byte[,,] array = new byte[Depth, Height, Width];

            GetArray(array);

            return array;
        }

        public ushort[,,] GetArrayUShort()
        {
            ushort[,,] array = new ushort[Depth, Height, Width];

            GetArray(array);

            return array;
        }

        public float[,,] GetArrayFloat()
        {
            float[,,] array = new float[Depth, Height, Width];

            GetArray(array);

            return array;
        }
        #endregion

        /// <summary>
        /// A named empty volume; geometry must still be set through Initialize.
        /// </summary>
        public Image3d(string name) : this()
        {
            this.name = name;
        }

        public string Name => this.name;

        /// <summary>
        /// The interface can also rename the image, while the public Name is read-only.
        /// </summary>
        string IImage3dUnsafe.Name
        {
          get => this.name;
          set => this.name = value;
        }

        static readonly Microsoft.Extensions.Logging.ILogger log = new Logger(typeof(Image3d));
        /// <summary>
        /// Guards geometry, slice list, table and counters in the methods that lock it.
        /// </summary>
        object syncObject = new();

        /// <summary>
        /// Geometry, border, origin and the dataSlices pointer read by pointer code.
        /// </summary>
        Image3dData data;
        /// <summary>
        /// All slices in raw order: front border, inner planes, back border.
        /// </summary>
        List<Image2d> slices;
        /// <summary>
        /// Unmanaged table holding one pointer per slice; dataLinesBlock is its address while
        /// pinned and zero otherwise.
        /// </summary>
        GlobalUnmanagedMemory dataLinesBlockMemory;
        IntPtr dataLinesBlock;
        PixelType pixelTypeOrg;
        int pixelPlane;
        /// <summary>
        /// A false isSliceAllocationValid means slices must be rebuilt; a false
        /// isDataLinesBlockValid means only the table must be.
        /// </summary>
        bool isSliceAllocationValid;
        bool isDataLinesBlockValid;
        bool isDisposed;
        /// <summary>
        /// Set for volumes built over borrowed slices so Dispose leaves them alone.
        /// </summary>
        bool preventDisposingShallowClonedSlices;
        /// <summary>
        /// Value handed to new slices and to Clear().
        /// </summary>
        object initPixel;
        int accessCounter;

        /// <summary>
        /// Sub-block locked by CreateProxy and released by Dispose; proxyAccess holds the views
        /// into its memory.
        /// </summary>
        ImageSubBlock proxySubblock;
        List<UnsafeSubAccess> proxyAccess;
        /// <summary>
        /// Counts table acquisitions, used only for logging.
        /// </summary>
        int testRefCount;

        string name;
    }
}
