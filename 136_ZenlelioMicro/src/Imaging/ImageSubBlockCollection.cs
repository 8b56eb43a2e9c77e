/*
 * Holds a list of image sub-blocks (tiles with multi-dimension bounds and a scale) and answers
 * spatial and scale queries over it. An optional reader-writer lock guards access. Derived data is
 * built lazily on first demand: the union bounds, the total stored size, the distinct scale list
 * and a lookup of blocks by T index. Mutations through the collection clear that data via
 * InvalidateCaches. Every query starts by filtering blocks that intersect the requested bounds.
 * One path then picks one scale per scene and hands the choice to a ScaleSelectionStrategy. The
 * other sorts indices by scene, channel and scale, splits them into scene/channel groups, picks a
 * pyramid level and streams tiles to a callback, dropping tiles already covered by
 * lower-resolution ones. CompactAndAlign and AlignBoundsToZero rewrite block bounds in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.SharedPatterns.Collections;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Locking is opt-in through UseAccessLockInternally; caches are guarded separately by
    /// cacheLock. Mutations reach InsertItem, SetItem, RemoveItem or ClearItems, and each of these
    /// invalidates the caches.
    /// </summary>
    public class ImageSubBlockCollection : Collection<ImageSubBlock>, IImage, IDisposable
    {
        #region Public Types

        /// <summary>
        /// Used by the callback-based GetSubsetCoveringBoundsAndTopLevelPyramidTile. Closest snaps
        /// the requested scale to the nearest scale present in the group via InterpolationSearch.
        /// HigherResolution passes the requested scale unchanged to FindEndAccordingToScale.
        /// </summary>
        public enum SelectPyramidLevelFromZoomMode
        {
            Closest,
            HigherResolution
        }

        /// <summary>
        /// Read by DetermineTopLevelTile. The tiles it returns are emitted as TopLevelPyramidTile
        /// results and are kept out of the Standard results.
        /// </summary>
        public enum TopLevelTileMode
        {
            /// <summary>
            /// No top level tile. 
            /// </summary>
            NoTopLevelTile,

            /// <summary>
            /// Restrict top level tile to one.
            /// Tile of lowest x and then lowest y will be chosen.
            /// </summary>
            OnlyOneTopLevelTile,

            /// <summary>
            /// All top level tiles.
            /// </summary>
            AllTilesOfTopLevelPyramid
        }

        /// <summary>
        /// Groups blocks by scene and channel, and keys the dictionaries in SubsetResult. Ordering
        /// is by scene first, then channel, which matches the grouping order used when sorting
        /// block indices.
        /// </summary>
        public struct SceneAndChannel : IComparable<SceneAndChannel>, IEquatable<SceneAndChannel>
        {
            public int Scene { get; set; }
            public int Channel { get; set; }

            /// <summary>
            /// Every comparison operator routes through Compare, so == and != agree with Equals for
            /// any pair of values.
            /// </summary>
            public static bool operator ==(SceneAndChannel left, SceneAndChannel right)
            {
                return Compare(left, right) == 0;
            }

            public static bool operator !=(SceneAndChannel left, SceneAndChannel right)
            {
                return Compare(left, right) != 0;
            }

            public static bool operator <(SceneAndChannel left, SceneAndChannel right)
            {
                return Compare(left, right) < 0;
            }

            public static bool operator <=(SceneAndChannel left, SceneAndChannel right)
            {
                return Compare(left, right) <= 0;
            }

            public static bool operator >(SceneAndChannel left, SceneAndChannel right)
            {
                return Compare(left, right) > 0;
            }

            public static bool operator >=(SceneAndChannel left, SceneAndChannel right)
            {
                return Compare(left, right) >= 0;
            }

            public int CompareTo(SceneAndChannel other)
            {
                return Compare(this, other);
            }

            /// <summary>
            /// A boxed value of another type, or null, is never equal; a boxed SceneAndChannel is
            /// compared field by field.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is SceneAndChannel)
                {
                    var sc = (SceneAndChannel)obj;
                    return Equals(sc);
                }

                return false;
            }

            public bool Equals(SceneAndChannel other)
            {
                return Scene == other.Scene && Channel == other.Channel;
            }

            /// <summary>
            /// The hash depends only on Scene and Channel, so values that are equal under Equals
            /// always produce equal hashes, as the HashSet and Dictionary in SubsetResult require.
            /// </summary>
            public override int GetHashCode()
            {
                return ((Channel << 16) | (Channel & 0xFFFF)) ^ Scene;
            }

            /// <summary>
            /// Lexicographic order: for example (Scene 1, Channel 5) sorts before (Scene 2, Channel
            /// 0), because the scenes differ and channel is never consulted.
            /// </summary>
            private static int Compare(SceneAndChannel first, SceneAndChannel second)
            {
                // Compare the scene first.
                if (first.Scene != second.Scene)
                {
                    return first.Scene.CompareTo(second.Scene);
                }

                // Compare the channel second.
                return first.Channel.CompareTo(second.Channel);
            }
        }

        /// <summary>
        /// Collects query results per scene/channel key, split into high-resolution (standard)
        /// tiles and low-resolution (top-level pyramid) tiles. The list for a key is created on the
        /// first add for that key. Later adds append in call order.
        /// </summary>
        public class SubsetResult : ISubsetResult
        {
            #region fields

            /// <summary>
            /// Every key ever passed to an add method, whichever dictionary it went to. The HashSet
            /// keeps each key once, and its enumeration order is not defined.
            /// </summary>
            private HashSet<SceneAndChannel> scenesAndChannels;
            /// <summary>
            /// Filled with Standard result tiles by the adapter in
            /// GetSubsetCoveringBoundsAndTopLevelPyramidTile.
            /// </summary>
            private Dictionary<SceneAndChannel, List<ImageSubBlock>> highResblocks;
            /// <summary>
            /// Filled with TopLevelPyramidTile result tiles by the same adapter.
            /// </summary>
            private Dictionary<SceneAndChannel, List<ImageSubBlock>> lowResblocks;

            #endregion fields

            #region constructors

            public SubsetResult()
            {
                this.scenesAndChannels = new HashSet<SceneAndChannel>();
                this.highResblocks = new Dictionary<SceneAndChannel, List<ImageSubBlock>>();
                this.lowResblocks = new Dictionary<SceneAndChannel, List<ImageSubBlock>>();
            }

            #endregion constructors

            #region properties

            public IEnumerable<SceneAndChannel> ScenesAndChannels
            {
                get { return scenesAndChannels; }
            }

            #endregion properties

            #region methods

            public void AddLowResSubBlock(SceneAndChannel sceneAndChannel, ImageSubBlock subBlock)
            {
                scenesAndChannels.Add(sceneAndChannel);
                AddOrCreate(lowResblocks, sceneAndChannel, subBlock);
            }

            public void AddHighResSubBlock(SceneAndChannel sceneAndChannel, ImageSubBlock subBlock)
            {
                scenesAndChannels.Add(sceneAndChannel);
                AddOrCreate(highResblocks, sceneAndChannel, subBlock);
            }

            public void AddHighResSubBlocks(SceneAndChannel sceneAndChannel, IEnumerable<ImageSubBlock> subBlocks)
            {
                scenesAndChannels.Add(sceneAndChannel);
                AddOrCreate(highResblocks, sceneAndChannel, subBlocks);
            }

            /// <summary>
            /// Returns null, not an empty list, for a key with no low-resolution tiles. A key can
            /// appear in ScenesAndChannels with only high-resolution tiles, so callers must check.
            /// </summary>
            public IReadOnlyList<ImageSubBlock> GetLowResBlocks(SceneAndChannel sceneAndChannel)
            {
                if (lowResblocks.TryGetValue(sceneAndChannel, out List<ImageSubBlock> list))
                {
                    return list;
                }

                return null;
            }

            /// <summary>
            /// Same null-for-absent rule as GetLowResBlocks; the returned object is the internal
            /// list itself, exposed read-only.
            /// </summary>
            public IReadOnlyList<ImageSubBlock> GetHighResBlocks(SceneAndChannel sceneAndChannel)
            {
                if (highResblocks.TryGetValue(sceneAndChannel, out List<ImageSubBlock> list))
                {
                    return list;
                }

                return null;
            }

            /// <summary>
            /// Appends to the existing list or creates a one-element list, so the insertion order
            /// of tiles for a key is preserved.
            /// </summary>
            private void AddOrCreate(Dictionary<SceneAndChannel, List<ImageSubBlock>> ds, SceneAndChannel sceneAndChannel, ImageSubBlock subBlock)
            {
                if (ds.TryGetValue(sceneAndChannel, out List<ImageSubBlock> list))
                {
                    list.Add(subBlock);
                    return;
                }

                ds.Add(sceneAndChannel, new List<ImageSubBlock> { subBlock });
            }

            /// <summary>
            /// Bulk variant: the new List constructor copies the enumerable immediately, so a lazy
            /// sequence is evaluated once here.
            /// </summary>
            private void AddOrCreate(Dictionary<SceneAndChannel, List<ImageSubBlock>> ds, SceneAndChannel sceneAndChannel, IEnumerable<ImageSubBlock> subBlocks)
            {
                if (ds.TryGetValue(sceneAndChannel, out List<ImageSubBlock> list))
                {
                    list.AddRange(subBlocks);
                    return;
                }

                ds.Add(sceneAndChannel, new List<ImageSubBlock>(subBlocks));
            }

            #endregion methods
        }

        /// <summary>
        /// Read-only view that callers receive from the dictionary-building overload of
        /// GetSubsetCoveringBoundsAndTopLevelPyramidTile.
        /// </summary>
        public interface ISubsetResult
        {
            IEnumerable<SceneAndChannel> ScenesAndChannels
            {
                get;
            }

            IReadOnlyList<ImageSubBlock> GetLowResBlocks(SceneAndChannel sceneAndChannel);

            IReadOnlyList<ImageSubBlock> GetHighResBlocks(SceneAndChannel sceneAndChannel);
        }

        /// <summary>
        /// Identity comparison for the top-level tile check in the streaming query. A block is
        /// skipped from the Standard output only if it is the very same instance as a top-level
        /// tile. Hashing by UniqueId keeps equal references on equal hashes.
        /// </summary>
        private class ObjectReferenceEqualityComparer : IEqualityComparer<ImageSubBlock>
        {
            public bool Equals(ImageSubBlock x, ImageSubBlock y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(ImageSubBlock obj)
            {
                return obj.UniqueId;
            }
        }

        /// <summary>
        /// Comparer for List.BinarySearch over a scale-ascending range of indices. It ignores the
        /// searched value y and compares the element at index x against the fixed target scale. For
        /// example, with target 0.5 an element of scale 0.25 yields -1 so the search moves right,
        /// 1.0 yields 1 so it moves left, and 0.5 yields 0.
        /// </summary>
        private class ScaleComparer : IComparer<int>
        {
            #region fields

            private double scale;
            private ImageSubBlockCollection collection;

            #endregion fields

            #region constructors

            public ScaleComparer(ImageSubBlockCollection coll, double scale)
            {
                this.scale = scale;
                this.collection = coll;
            }

            #endregion constructors

            #region methods

            public int Compare(int x, int y)
            {
                // Negating scale.CompareTo(element) turns "target greater than element" into
                // "element less than target", which is the sign BinarySearch expects.
                return -scale.CompareTo(collection[x].Scale);
            }

            #endregion methods
        }

        /// <summary>
        /// Comparer for List.BinarySearch that never returns 0. Elements with the fixed
        /// scene/channel report -1 (less than the sought value) and any other key reports 1. So on
        /// a range where matching keys come first, the search always fails and its complement is
        /// the first index with a different key.
        /// </summary>
        class Comparer : IComparer<int>
        {
            #region fields

            private ImageSubBlockCollection collection;
            private SceneAndChannel sc;

            #endregion fields

            #region constructors

            public Comparer(ImageSubBlockCollection coll, SceneAndChannel sc)
            {
                this.collection = coll;
                this.sc = sc;
            }

            #endregion constructors

            #region methods

            public int Compare(int x, int y)
            {
                SceneAndChannel sc2 = ImageSubBlockCollection.SceneAndChannelFromImageSubBlock(collection[x]);
                // b is 2 for a matching key and 0 otherwise, so 1.CompareTo(b) gives -1 or 1
                // respectively.
                int b = sc2.CompareTo(sc) == 0 ? 2 : 0;
                return 1.CompareTo(b);
            }

            #endregion methods
        }

        /// <summary>
        /// Immutable settings for the streaming covering query. The constructor supplies the
        /// top-level mode, the level selection mode and the main discard coverage. The threshold
        /// and the increased coverage come from fixed constants and are read by CheckCoverage.
        /// </summary>
        public class GetSubsetCoveringBoundsOptions
        {
            #region private fields

            /// <summary>
            /// A tile is discarded when more than this fraction of its visible area is already
            /// covered by tiles emitted before it.
            /// </summary>
            private const double DefaultMinCoverage = 0.995d;
            /// <summary>
            /// When the upper layer covers more than this fraction of the region of interest, the
            /// lower DefaultIncreasedMinCoverage applies to the tiles below it.
            /// </summary>
            private const double DefaultThresholdForUsingIncreasedMinCoverage = 0.9d;
            private const double DefaultIncreasedMinCoverage = 0.9d;

            private readonly TopLevelTileMode topLevelTileMode;
            private readonly SelectPyramidLevelFromZoomMode selectPyramidLevelFromZoomMode;
            private readonly double minCoverageOfTileForDiscardingIt;

            #endregion private fields

            #region ctors

            public GetSubsetCoveringBoundsOptions(TopLevelTileMode topLevelTileMode, SelectPyramidLevelFromZoomMode selectPyramidLevelFromZoomMode, double minCoverageOfTileForDiscardingIt)
            {
                this.topLevelTileMode = topLevelTileMode;
                this.selectPyramidLevelFromZoomMode = selectPyramidLevelFromZoomMode;
                this.minCoverageOfTileForDiscardingIt = minCoverageOfTileForDiscardingIt;
            }

            public GetSubsetCoveringBoundsOptions(TopLevelTileMode topLevelTileMode, SelectPyramidLevelFromZoomMode selectPyramidLevelFromZoomMode) : this(topLevelTileMode, selectPyramidLevelFromZoomMode, DefaultMinCoverage)
            { }

            /// <summary>
            /// Defaults: all top-level tiles, Closest level selection and a minimum coverage of
            /// 0.995.
            /// </summary>
            public GetSubsetCoveringBoundsOptions() : this(TopLevelTileMode.AllTilesOfTopLevelPyramid, SelectPyramidLevelFromZoomMode.Closest, DefaultMinCoverage)
            { }

            #endregion ctors

            #region public properties

            public TopLevelTileMode TopLevelTileMode => topLevelTileMode;

            public SelectPyramidLevelFromZoomMode SelectPyramidLevelFromZoomMode => selectPyramidLevelFromZoomMode;

            public double MinCoverageOfTileForDiscardingIt => minCoverageOfTileForDiscardingIt;

            public double ThresholdForUsingIncreasedMinCoverage => DefaultThresholdForUsingIncreasedMinCoverage;

            public double IncreasedMinCoverageForDiscardingIt => DefaultIncreasedMinCoverage;

            #endregion public properties
        }

        /// <summary>
        /// One tile handed to the streaming callback, with the scene and channel of its group and
        /// whether it is a standard or a top-level pyramid tile.
        /// </summary>
        public class ResultItem
        {
            public ImageSubBlock SubBlock { get; set; }

            public ResultTileType TileType { get; set; }

            public enum ResultTileType
            {
                Standard,
                TopLevelPyramidTile
            }

            public int SceneNo { get; set; }

            public int ChannelNo { get; set; }
        }

        #endregion Public Types

        #region private fields and constants

        /// <summary>
        /// The T lookup is built only when the collection holds more than this many blocks.
        /// </summary>
        private const int CacheThreshold = 200;
        /// <summary>
        /// Number of T buckets; blocks are keyed by StartT modulo this value.
        /// </summary>
        private const int MaxCacheEntries = 500;
        /// <summary>
        /// The T lookup also requires the union bounds to span more than this many T indices.
        /// </summary>
        private const int CacheLevelT = 10;

        // Used to get same log file for all ImageSubBlockCollection instances
        private static readonly ILogger Log = new Logger(typeof(ImageSubBlockCollection));

        /// <summary>
        /// Maps StartT modulo MaxCacheEntries to the blocks with that key. A query for a single T
        /// index then scans one bucket instead of the whole list. T indices 3 and 503 share bucket
        /// 3, so results from a bucket are still filtered by intersection.
        /// </summary>
        private Dictionary<int, ImageSubBlockCollection> dictionaryT; // Caching Dictionary for t dimension speedup
        /// <summary>
        /// Distinct scales in ascending order, built lazily by the Scales getter and cleared by
        /// InvalidateCaches.
        /// </summary>
        private double[] scales;
        /// <summary>
        /// Sum of GetStoredSizeInBytes over all blocks, computed in InternalFinishCaching.
        /// </summary>
        private long totalMemorySize; // stored bytes
        /// <summary>
        /// Union of block bounds, trimmed in X/Y to the extent of unscaled blocks. It is computed
        /// in InternalFinishCaching and served by Bounds, GetBounds and CreateAccessor.
        /// </summary>
        private SubsetBounds bounds;
        /// <summary>
        /// Set only after bounds, totalMemorySize and the T lookup are computed. It is read without
        /// a lock as a fast path and written with Volatile.Write.
        /// </summary>
        private bool cachingDone;
        /// <summary>
        /// Serialises cache rebuilds, invalidation and T-lookup reads against each other,
        /// independently of the access lock.
        /// </summary>
        private readonly object cacheLock = new object();
        /// <summary>
        /// Created on first use. Recursion support lets a thread holding this lock enter it again,
        /// as when InternalGetSubsetCoveringBounds calls InternalGetSubset, or Remove(predicate)
        /// calls RemoveAt. It also lets a write-lock holder take the read lock inside
        /// InternalFinishCaching.
        /// </summary>
        private readonly Lazy<ReaderWriterLockSlim> accessLock = new Lazy<ReaderWriterLockSlim>(() => new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion));

        private static readonly LiveInfoItem numSubBlockCollectionCachingCounter = null;
        private static readonly LiveInfoItem subBlockCollectionCachingTicksCounter = null;
        private static readonly LiveInfoItem numSubsetRetrievalCounter = null;
        private static readonly LiveInfoItem subsetRetrievalTicksCounter = null;

        #endregion private fields and constants

        #region Constructors

        public ImageSubBlockCollection() : base()
        {
        }

        /// <summary>
        /// Wrapping a capacity-sized List keeps Items a List&lt;ImageSubBlock&gt;, which
        /// GetEnumerator casts to. The parameterless base constructor also creates a List.
        /// </summary>
        public ImageSubBlockCollection(int capacity) : base(new List<ImageSubBlock>(capacity))
        {
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Lazily computed and not guarded by cacheLock, so concurrent first reads may each compute
        /// the array. Near-equal scales are merged as described in GetScales.
        /// </summary>
        public double[] Scales
        {
            get
            {
                if (scales == null)
                {
                    scales = GetScales();
                }
                return scales;
            }
        }

        /// <summary>
        /// Reading this forces InternalFinishCaching, so the first access after a mutation pays for
        /// a full pass over the blocks.
        /// </summary>
        public long TotalMemorySize
        {
            get
            {
                InternalFinishCaching();
                return totalMemorySize;
            }
        }

        public SubsetBounds Bounds
        {
            get
            {
                // Returns the cached instance itself; GetBounds returns a clone for callers that
                // modify it.
                InternalFinishCaching();
                return bounds;
            }
        }

        /// <summary>
        /// When false, every internal Enter*Lock call returns false without locking. Callers must
        /// then synchronise themselves, for example through the public AccessLock.
        /// </summary>
        public bool UseAccessLockInternally { get; set; }

        public PixelType PixelType
        {
            // Taken from the first block; LINQ First throws InvalidOperationException on an empty
            // collection.
            get { return this.First().PixelType; }
        }

        public ReaderWriterLockSlim AccessLock
        {
            get
            {
                return accessLock.Value;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Sorts blocks by ascending scale; OrderBy is stable, so blocks of equal scale keep their
        /// relative order. The sorted copy is built under the read lock, which is released before
        /// Clear and Add. Those two take the write lock themselves, and ReaderWriterLockSlim cannot
        /// upgrade a held read lock. Nothing happens when there is at most one distinct scale.
        /// </summary>
        public void SortByScale()
        {
            if (Scales.Length > 1)
            {
                ImageSubBlock[] dummy;
                bool result = EnterReadLock();
                try
                {
                    dummy = this.OrderBy(b => b.Scale).ToArray();
                }
                finally
                {
                    ExitReadLock(result);
                }
                Clear();
                Add(dummy);
            }
        }

        /// <summary>
        /// Passes the live Bounds objects to the static CompactAndAlign, so blocks are edited in
        /// place under the write lock. Caches are invalidated afterwards because bounds, scales and
        /// T keys may have changed. The returned flags are indexed by channel start.
        /// </summary>
        public bool[] CompactAndAlign(Func<ImageDimension, bool> shouldAlign)
        {
            bool result = EnterWriteLock();
            try
            {
                return CompactAndAlign(this.Select(b => b.Bounds), shouldAlign);
            }
            finally
            {
                ExitWriteLock(result);
                InvalidateCaches();
            }
        }

        /// <summary>
        /// Convenience form: align every dimension except X/Y (controlled by alignXY) and S
        /// (controlled by alignS), as decided by ShouldAlign.
        /// </summary>
        public bool[] CompactAndAlign(bool alignXY, bool alignS = true)
        {
            return CompactAndAlign(d => ShouldAlign(d, alignXY, alignS));
        }

        /// <summary>
        /// Sets StartX and StartY to 0 on every block where that dimension is valid; sizes are
        /// untouched. Caches are invalidated because the union bounds change.
        /// </summary>
        public void ResetXYStartIndex()
        {
            int num = Count;
            bool result = EnterWriteLock();
            try
            {
                for (int i = 0; i < num; i++)
                {
                    var sb = base[i];
                    if (sb.Bounds.ValidX)
                    {
                        sb.Bounds.StartX = 0;
                    }
                    if (sb.Bounds.ValidY)
                    {
                        sb.Bounds.StartY = 0;
                    }
                }
            }
            finally
            {
                ExitWriteLock(result);
                InvalidateCaches();
            }
        }

        /// <summary>
        /// Rebuilds the collection with only the blocks that are valid in the dimension and start
        /// before start, or whose range lies wholly outside [start, start + size). For example,
        /// with start 5 and size 3, blocks starting at 2 and at 8 are kept, and a block starting at
        /// 6 is removed. Blocks not valid in the dimension are not copied, so they disappear too.
        /// </summary>
        public void RemoveItems(ImageDimension dimension, int start, int size)
        {
            var bocol = new ImageSubBlockCollection();

            bool result = EnterReadLock();
            try
            {
                for (int i = 0, j = Count; i < j; i++)
                {
                    var sb = base[i];
                    if (sb.Bounds.GetValid(dimension))
                    {
                        int sbstart = sb.Bounds.GetStart(dimension);
                        if (sbstart < start)
                        {
                            bocol.Add(sb);
                            continue;
                        }

                        int sbsize = sb.Bounds.GetSize(dimension);
                        if ((sbstart + sbsize < start) || (sbstart >= start + size))
                        {
                            bocol.Add(sb);
                        }
                    }
                }
            }
            finally
            {
                ExitReadLock(result);
            }
            // Clear and Add take the write lock separately after the read lock is released.
            Clear();
            Add(bocol);
        }

        /// <summary>
        /// Fewer than two matches are returned as found; otherwise a new collection is ordered by
        /// scale, then by StartM, both ascending.
        /// </summary>
        public ImageSubBlockCollection GetSortedSubset(SubsetBounds bounds)
        {
            var bl = InternalGetSubset(bounds);

            if (bl.Count < 2)
            {
                return bl;
            }

            var sortedcol = new ImageSubBlockCollection();
            bool result = EnterReadLock();
            try
            {
                sortedcol.Add(bl.OrderBy(b => b.Scale).ThenBy(b => b.Bounds.StartM));
            }
            finally
            {
                ExitReadLock(result);
            }
            return sortedcol;
        }

        /// <summary>
        /// Selects blocks whose bounds match rather than merely intersect, within a scale window.
        /// ExcludeInvalidDimensions is always added to the comparison mode. The window is
        /// inclusive: scale 0.5 with epsilon 0.01 accepts any block scale from 0.49 to 0.51.
        /// </summary>
        public ImageSubBlockCollection GetExactSubset(SubsetBounds bounds, bool withoutM, double scale, double epsilon)
        {
            var resultCol = new ImageSubBlockCollection();

            var compMode = withoutM ? SubsetComparisonMode.ExcludeM : SubsetComparisonMode.None;
            compMode |= SubsetComparisonMode.ExcludeInvalidDimensions;

            bool result = EnterReadLock();
            try
            {
                for (int i = 0, j = Count; i < j; i++)
                {
                    var subBlock = base[i];
                    if (subBlock.Bounds.Matches(bounds, compMode))
                    {
                        if (subBlock.Scale <= scale + epsilon && subBlock.Scale >= scale - epsilon)
                        {
                            resultCol.Add(subBlock);
                        }
                    }
                }
            }
            finally
            {
                ExitReadLock(result);
            }

            return resultCol;
        }

        /// <summary>
        /// Intersection query restricted to the same inclusive scale window as GetExactSubset.
        /// </summary>
        public ImageSubBlockCollection GetSubset(SubsetBounds bounds, double scale, double epsilon)
        {
            return InternalGetSubset(bounds,
                b => (b.Scale <= scale + epsilon && b.Scale >= scale - epsilon));
        }

        /// <summary>
        /// Returns subset covering bounds which mets following conditions: Input scale is inside interval (bs / epsilon, bs * epsilon) with factor 3.1.
        /// The value epsilon is scales[knei + 1]
        /// </summary>
        /// <param name="bounds">Bounds</param>
        /// <param name="scale">Scale in 'percent' as double [0,inf[</param>
        /// <param name="includeLowerScales">whether to use lower scales as well</param>
        public ImageSubBlockCollection GetSubsetCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match, bool includeLowerScales = false)
        {
            return InternalGetSubsetCoveringBounds(bounds, scale, match, includeLowerScales);
        }

        /// <summary>
        /// The strategy decides which blocks per scene enter the result and how the final result is
        /// assembled.
        /// </summary>
        public ImageSubBlockCollection GetSubsetCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match, ScaleSelectionStrategy scaleSelectionStrategy)
        {
            return InternalGetSubsetCoveringBounds(bounds, scale, match, scaleSelectionStrategy);
        }

        public ImageSubBlockCollection GetSubset(SubsetBounds bounds)
        {
            return InternalGetSubset(bounds);
        }

        public ImageSubBlockCollection GetSubset(SubsetBounds bounds, Predicate<ImageSubBlock> match)
        {
            return InternalGetSubset(bounds, match);
        }

        /// <summary>
        /// Returns a clone, so callers can modify it without altering the cached bounds.
        /// </summary>
        public SubsetBounds GetBounds()
        {
            InternalFinishCaching();
            return bounds.Clone();
        }

        /// <summary>
        /// A null argument makes the accessor span the cached union bounds.
        /// </summary>
        public ImageAccessor CreateAccessor(SubsetBounds bounds)
        {
            InternalFinishCaching();
            if (bounds == null)
            {
                bounds = this.bounds;
            }
            return new ImageAccessor(this, bounds);
        }

        public void AlignBoundsToZero(bool includeXY)
        {
            AlignBoundsToZero(includeXY, onlyXY: false);
        }

        public void AlignBoundsToZero(bool includeXY, bool onlyXY)
        {
            AlignBoundsToZero(includeXY, onlyXY, false);
        }

        /// <summary>
        /// onlyXY without includeXY is contradictory and throws. onlyXY shifts only X and Y.
        /// Otherwise M is never shifted, and the other dimensions follow ShouldAlign with includeXY
        /// and includeS.
        /// </summary>
        public void AlignBoundsToZero(bool includeXY, bool onlyXY, bool includeS)
        {
            if (!includeXY & onlyXY)
            {
                throw new ArgumentException("Parameters do not match.");
            }

            if (onlyXY)
            {
                AlignBoundsToZero(d => d == ImageDimension.X || d == ImageDimension.Y);
            }
            else
            {
                AlignBoundsToZero(d => d != ImageDimension.M && ShouldAlign(d, includeXY, includeS));
            }
        }

        /// <summary>
        /// Builds an offset from the union bounds in which only dimensions to be aligned that have
        /// a nonzero start stay valid. It then hands that offset to each block's OffsetNegative.
        /// For example, a union starting at T=5 and Z=0 with everything to be aligned leaves only T
        /// valid, with start 5.
        /// </summary>
        public void AlignBoundsToZero(Func<ImageDimension, bool> shouldAlign)
        {
            if (shouldAlign == null)
            {
                throw new ArgumentNullException(nameof(shouldAlign));
            }

            bool result = EnterWriteLock();
            try
            {
                InternalFinishCaching(); // needed for speed optimization
                SubsetBounds bounds = Bounds.Clone();

                // Stays false when no selected dimension has an offset; in that case no block is
                // touched.
                bool offsetsZero = false;
                foreach (var d in bounds.GetContainedDimensions(true))
                {
                    var hasOffset = shouldAlign(d) && (bounds.GetStart(d) != 0);
                    bounds.SetValid(d, hasOffset);
                    offsetsZero |= hasOffset;
                }

                if (offsetsZero)
                {
                    foreach (var img in this)
                    {
                        img.Bounds.OffsetNegative(bounds);
                    }
                }
            }
            finally
            {
                ExitWriteLock(result);
                InvalidateCaches();
            }
        }

        /// <summary>
        /// Each base.Add goes through InsertItem and invalidates the caches, and the final call
        /// invalidates once more after the lock is released. Enumerating blocks happens while the
        /// write lock is held.
        /// </summary>
        public void Add(IEnumerable<ImageSubBlock> blocks)
        {
            bool result = EnterWriteLock();
            try
            {
                foreach (var block in blocks)
                {
                    base.Add(block);
                }
            }
            finally
            {
                ExitWriteLock(result);
            }

            InvalidateCaches();
        }

        /// <summary>
        /// This hides Collection.Add, so it applies only when the static type is
        /// ImageSubBlockCollection. Calls through Collection or ICollection skip the access lock
        /// but still reach InsertItem and invalidate the caches.
        /// </summary>
        public new void Add(ImageSubBlock subBlock)
        {
            bool result = EnterWriteLock();
            try
            {
                base.Add(subBlock);
            }
            finally
            {
                ExitWriteLock(result);
            }
        }

        /// <summary>
        /// Same hiding rule as Add; base.Remove reaches RemoveItem, which invalidates the caches.
        /// </summary>
        public new void Remove(ImageSubBlock subBlock)
        {
            bool result = EnterWriteLock();
            try
            {
                base.Remove(subBlock);
            }
            finally
            {
                ExitWriteLock(result);
            }
        }

        public new void RemoveAt(int index)
        {
            bool result = EnterWriteLock();
            try
            {
                base.RemoveAt(index);
            }
            finally
            {
                ExitWriteLock(result);
            }
        }

        public new void Clear()
        {
            bool result = EnterWriteLock();
            try
            {
                base.Clear();
            }
            finally
            {
                ExitWriteLock(result);
            }
        }

        /// <summary>
        /// Walks backwards so that each RemoveAt shifts only indices already visited. Each RemoveAt
        /// re-enters the write lock recursively.
        /// </summary>
        public void Remove(Predicate<ImageSubBlock> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            bool result = EnterWriteLock();
            try
            {
                var list = this;
                int lastIndex = list.Count - 1;

                for (int i = lastIndex; i >= 0; --i)
                {
                    var item = list[i];
                    if (match(item))
                    {
                        list.RemoveAt(i);
                    }
                }
            }
            finally
            {
                ExitWriteLock(result);
                InvalidateCaches();
            }
        }

        /// <summary>
        /// Resets the flag, the T lookup and the scale list under cacheLock. bounds and
        /// totalMemorySize keep stale values until the next InternalFinishCaching recomputes them.
        /// </summary>
        public void InvalidateCaches()
        {
            lock (cacheLock)
            {
                cachingDone = false;
                dictionaryT = null;
                scales = null;
            }
        }

        /// <summary>
        /// Returns array of all elements. Use only if performance is not critical.
        /// </summary>
        public ImageSubBlock[] GetArray()
        {
            bool result = EnterReadLock();
            try
            {
                return this.ToArray();
            }
            finally
            {
                ExitReadLock(result);
            }
        }

        /// <summary>
        /// Returns a collection of all blocks of AcquisitionType Preview.
        /// </summary>
        public ImageSubBlockCollection GetPreviewBlocks()
        {
            bool result = EnterReadLock();
            try
            {
                // The collection initializer calls the Add(IEnumerable) overload with the filtered
                // sequence, evaluated while the read lock is held.
                return new ImageSubBlockCollection { this.Where(sb => sb.AcquisitionStatus == ImageSubBlockAcquisitionStatus.Preview) };
            }
            finally
            {
                ExitReadLock(result);
            }
        }

        /// <summary>
        /// Returns a collection of all blocks of AcquisitionType Final.
        /// </summary>
        public ImageSubBlockCollection GetFinalBlocks()
        {
            bool result = EnterReadLock();
            try
            {
                return new ImageSubBlockCollection { this.Where(sb => sb.AcquisitionStatus == ImageSubBlockAcquisitionStatus.Final) };
            }
            finally
            {
                ExitReadLock(result);
            }
        }

        /// <summary>
        /// Returns first match or null
        /// </summary>
        public ImageSubBlock GetFirstMatch(SubsetBounds bounds, Predicate<ImageSubBlock> match)
        {
            bool result = EnterReadLock();
            try
            {
                var s = InternalGetSubset(bounds, match, firstMatchOnly: true);
                return s.FirstOrDefault();
            }
            finally
            {
                ExitReadLock(result);
            }
        }

        /// <summary>
        /// Returns the List struct enumerator, so foreach over this type does not allocate.
        /// Changing the list during enumeration throws, as for any List.
        /// </summary>
        public new List<ImageSubBlock>.Enumerator GetEnumerator()
        {
            var bla = (List<ImageSubBlock>)Items;
            return bla.GetEnumerator();
        }

        /// <summary>
        /// Disposes the access lock only if it was ever created; the Lazy is not forced just to be
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Removes unused index gaps per dimension and shifts X/Y to the union start, editing the
        /// given bounds in place. For each aligned non-X/Y dimension it marks which indices,
        /// relative to the union start, are used and gives each used index its rank. For example,
        /// channels {0, 2, 5} become {0, 1, 2}. Multi-scene M is ranked per scene. Returns flags
        /// indexed by original channel start.
        /// </summary>
        internal static bool[] CompactAndAlign(IEnumerable<SubsetBounds> boundses, Func<ImageDimension, bool> shouldAlign)
        {
            if (shouldAlign == null)
            {
                throw new ArgumentNullException(nameof(shouldAlign));
            }

            // The union starts empty and grows to cover every input bounds.
            var minBounds = new SubsetBounds();
            foreach (var bounds in boundses)
            {
                minBounds.Union(bounds, false);
            }

            // Only dimensions present in the union are listed; later lookups assume every range of
            // every input appears here.
            var alignDimensions = minBounds.GetContainedDimensions(true).ToDictionary(x => x, x => shouldAlign(x));
            // Sized StartC + SizeC so that any original channel start can index it directly.
            var alignC = new bool[minBounds.StartC + minBounds.SizeC];

            bool doMbug;
            // In multi-scene data with M extents, M is ranked separately per scene instead of
            // globally. Global M alignment is therefore switched off here.
            bool hasMExtents = alignDimensions.TryGetValue(ImageDimension.M, out doMbug) && doMbug && minBounds.SizeM > 1 && minBounds.IsMultiScene;
            if (hasMExtents)
            {
                alignDimensions[ImageDimension.M] = false;
            }

            // Per dimension: the union range, a used flag per index relative to the union start,
            // and the new rank per index.
            var validBoolLookups = new Dictionary<ImageDimension, Tuple<ImageDimensionRange, bool[], int[]>>();
            foreach (var range in minBounds)
            {
                if (range.Dimension != ImageDimension.X && range.Dimension != ImageDimension.Y)
                {
                    if (alignDimensions[range.Dimension])
                    {
                        int end = range.Start + range.Size - minBounds.GetStart(range.Dimension);
                        var valid = new bool[end];
                        var lookup = new int[end];
                        validBoolLookups[range.Dimension] = Tuple.Create(range, valid, lookup);
                    }
                }
            }

            // Keyed by absolute scene index; each scene has its own M flags and ranks, all sized
            // to the union M extent.
            var validBoolLookupsMVi = new Dictionary<int, Tuple<ImageDimensionRange, bool[], int[]>>();
            if (hasMExtents)
            {
                var rangeM = minBounds.GetRange(ImageDimension.M);
                var sizeM = rangeM.Start + rangeM.Size - minBounds.GetStart(rangeM.Dimension);
                for (int s = 0; s < minBounds.SizeS; s++)
                {
                    var valid = new bool[sizeM];
                    var lookup = new int[sizeM];
                    validBoolLookupsMVi[s + minBounds.StartS] = Tuple.Create(rangeM, valid, lookup);
                }
            }

            // Determine associated empty spaces
            foreach (var bounds in boundses)
            {
                foreach (var range in bounds)
                {
                    if (range.Dimension != ImageDimension.X && range.Dimension != ImageDimension.Y)
                    {
                        if (alignDimensions[range.Dimension])
                        {
                            var valids = validBoolLookups[range.Dimension];
                            // Converts the block's start to an offset from the union start, so the
                            // flags array starts at index 0.
                            int start = range.Start - valids.Item1.Start;
                            int end = start + range.Size;
                            for (int i = start; i < end; i++)
                            {
                                valids.Item2[i] = true;
                            }
                        }
                    }
                }

                if (hasMExtents)
                {
                    int sceneNo = bounds.StartS;
                    // Each block is treated as belonging to the scene given by its StartS.
                    var valids = validBoolLookupsMVi[sceneNo]; // single scene
                    int startM = bounds.StartM - valids.Item1.Start;
                    int endM = startM + bounds.SizeM;
                    for (int i = startM; i < endM; i++)
                    {
                        valids.Item2[i] = true;
                    }
                }
            }

            // Create lookup array for new positions
            foreach (var pair in validBoolLookups)
            {
                // Ranks used indices in ascending order. Unused indices keep rank 0, but no block
                // refers to them.
                int track = 0;
                for (int i = 0; i < pair.Value.Item2.Length; i++)
                {
                    if (pair.Value.Item2[i])
                    {
                        pair.Value.Item3[i] = track++;
                    }
                }
            }

            if (hasMExtents)
            {
                foreach (var pair in validBoolLookupsMVi)
                {
                    int track = 0;
                    for (int i = 0; i < pair.Value.Item2.Length; i++)
                    {
                        if (pair.Value.Item2[i])
                        {
                            pair.Value.Item3[i] = track++;
                        }
                    }
                }
            }

            // Align
            foreach (var bounds in boundses)
            {
                if (hasMExtents)
                {
                    var valids = validBoolLookupsMVi[bounds.StartS];
                    // The M start is replaced by its rank within the block's own scene.
                    bounds.StartM = valids.Item3[bounds.StartM - minBounds.StartM];
                }

                foreach (var range in bounds)
                {
                    if (range.Dimension == ImageDimension.C)
                    {
                        // The channel flag is recorded with the original start, before the
                        // remapping below in the same iteration changes it.
                        alignC[range.Start] = true;
                    }
                    else if (range.Dimension == ImageDimension.X || range.Dimension == ImageDimension.Y)
                    {
                        continue;
                    }

                    if (alignDimensions[range.Dimension])
                    {
                        var valids = validBoolLookups[range.Dimension];
                        bounds.SetStart(range.Dimension, valids.Item3[range.Start - minBounds.GetStart(range.Dimension)]);
                    }
                }

                // X and Y are not compacted, only shifted so that the union starts at 0.
                if (bounds.ValidX && alignDimensions[ImageDimension.X])
                {
                    bounds.StartX -= minBounds.StartX;
                }

                if (bounds.ValidY && alignDimensions[ImageDimension.Y])
                {
                    bounds.StartY -= minBounds.StartY;
                }
            }
            return alignC;
        }

        /// <summary>
        /// S follows alignS, X and Y follow alignXY, and every other dimension always aligns.
        /// &amp;&amp; binds tighter than ||, and ?: binds loosest.
        /// </summary>
        internal static bool ShouldAlign(ImageDimension dimension, bool alignXY, bool alignS)
        {
            return dimension == ImageDimension.S ? alignS : dimension != ImageDimension.X && dimension != ImageDimension.Y || alignXY;
        }

        internal ImageSubBlockCollection InternalGetSubsetCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match, bool includeLowerScales)
        {
            return InternalGetSubsetCoveringBounds(bounds, scale, match, new IncludeHigherScalesSelectionStrategy());
        }

        /// <summary>
        /// Picks, per scene, the existing scale closest to the requested one by ratio. It steps one
        /// level up when the pick is below the request and the next level is within a factor of
        /// 3.1. The strategy then collects the blocks. Any exception is logged and yields an empty
        /// collection, which callers cannot tell apart from no match.
        /// </summary>
        internal ImageSubBlockCollection InternalGetSubsetCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match, ScaleSelectionStrategy scaleSelectionStrategy)
        {
            bool result = EnterReadLock();
            try
            {
                ImageSubBlockCollection bl = InternalGetSubset(bounds, match);
                // These are the scales of the intersecting subset; the checks below also test the
                // whole collection's Scales.
                var scales = bl.Scales;
                if (bl.Count < 2)
                {
                    return bl;
                }

                if (Scales.Length < 2)
                {
                    return bl;
                }

                if (bl.Scales.Length < 2)
                {
                    return bl;
                }

                var timing = TraceSettings.GetSubset ? new TimingSection(this, 1, "GetSubsetCoveringBounds", "Imaging") : null;
                var filteredCollection = new ImageSubBlockCollection();
                var images = new ImageSubBlockCollection();
                var col = bl;
                // For multi-scene data each scene is re-queried alone, so its own scale list is
                // used. Otherwise the whole subset and its scales serve each pass.
                bool multiscene = bl.Bounds.IsMultiScene;
                for (int i = bl.Bounds.StartS; i < bl.Bounds.StartS + bl.Bounds.SizeS; i++)
                {
                    if (multiscene)
                    {
                        var bounds2 = bounds.Clone();
                        bounds2.StartS = i;
                        bounds2.SizeS = 1;
                        // This nested query re-enters the read lock recursively, which the lock's
                        // recursion policy allows.
                        col = InternalGetSubset(bounds2, match);
                        if (col.Count == 0)
                        {
                            continue;
                        }

                        scales = col.Scales;
                    }

                    // dd is the ratio below or equal to 1 between candidate and request, so the
                    // largest dd is the closest scale. For scales [0.25, 0.5, 1] and request 0.4
                    // the ratios are 0.625, 0.8 and 0.4, so 0.5 wins.
                    int candidate = 0;
                    double d = double.MinValue;
                    for (int j = 0; j < scales.Length; j++)
                    {
                        double dd = ((scales[j] / scale));
                        if (dd > 1)
                        {
                            dd = 1 / dd;
                        }
                        if (dd > d)
                        {
                            candidate = j;
                            d = dd;
                        }
                    }

                    double neededScale = scales[candidate];
                    // With request 0.3 the pick above is 0.25 (ratio 0.833 against 0.6). The next
                    // scale 0.5 is 2 times larger, which is under 3.1, and 0.5 is below 0.99, so
                    // neededScale becomes 0.5.
                    if (neededScale < scale)
                    {
                        if (candidate < scales.Length - 1)
                        {
                            double val = scales[candidate + 1] / scales[candidate];
                            if (val < 3.1)
                            {
                                double val2 = scales[candidate + 1];

                                if (col.Count < 20 || val2 < 0.99)
                                {
                                    neededScale = val2;
                                }
                            }
                        }
                    }

                    // The strategy adds the chosen blocks of this scene to filteredCollection and
                    // images; both accumulate across scenes.
                    scaleSelectionStrategy.IncludeFilteredSubBlocksMatchingScale(col, filteredCollection, images, scale, neededScale);
                }

                if (timing != null)
                {
                    timing.Stop($"GetSubsetCoveringBounds {filteredCollection.Count} of {bl.Count}");
                }

                // A second strategy pass produces the final collection, after which preview blocks
                // with pixels from col that are not yet present are appended.
                filteredCollection = scaleSelectionStrategy.InternalGetSubsetCoveringBounds(filteredCollection, images, bounds, scale, match);
                EnsurePreviewItems(col, filteredCollection);
                return filteredCollection;
            }
            catch (Exception e)
            {
                Log.WarnFormat(
                    "InternalGetSubsetCoveringBounds(): Unexpected exception in SubBlockCollection retrieval, returning empty collection: {0}",
                    e);
                return new ImageSubBlockCollection();
            }
            finally
            {
                ExitReadLock(result);
            }
        }

        #endregion Internal Methods

        #region Protected Methods

        /// <summary>
        /// Because this is a caching collection, use this protected method to reset cache.
        /// </summary>
        protected override void SetItem(int index, ImageSubBlock item)
        {
            base.SetItem(index, item);
            InvalidateCaches();
        }

        /// <summary>
        /// Because this is a caching collection, use this protected method to reset cache.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            InvalidateCaches();
        }

        /// <summary>
        /// Because this is a caching collection, use this protected method to reset cache.
        /// </summary>
        protected override void InsertItem(int index, ImageSubBlock item)
        {
            // Also reached from the hiding Add, so a single added block invalidates the caches
            // while the write lock is held.
            base.InsertItem(index, item);
            InvalidateCaches();
        }

        /// <summary>
        /// Because this is a caching collection, use this protected method to reset cache.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            InvalidateCaches();
        }

        /// <summary>
        /// Standard dispose pattern; only the lock is owned here, and the blocks themselves are not
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (accessLock.IsValueCreated)
                {
                    accessLock.Value.Dispose();
                }
            }
        }

        #endregion Protected Methods

        #region Private Methods

        private static void EnsurePreviewItems(IEnumerable<ImageSubBlock> source, ICollection<ImageSubBlock> target)
        {
            // Contains on the target uses the block type's own equality; ToArray materialises the
            // list before the target is modified.
            var previewItems = source.Where(x => x.AcquisitionStatus == ImageSubBlockAcquisitionStatus.Preview && x.HasPixels && !target.Contains(x)).ToArray();
            target.AddRange(previewItems);
        }

        /// <summary>
        /// Collects distinct scales in a fixed buffer of 100 entries. A scale is merged into an
        /// earlier one when their ratio lies strictly between 0.95 and 1.05, and the first value
        /// seen is kept. For blocks scaled 1.0, 0.98 and 0.5 the result is [0.5, 1.0]. An empty
        /// collection yields a single element 0.
        /// </summary>
        private double[] GetScales()
        {
            bool result = EnterReadLock();
            try
            {
                double[] scalesTemp = new double[100];
                int j = 0;

                for (int i = 0, l = Count; i < l; i++)
                {
                    var el = base[i];
                    bool found = false;
                    double compF = el.Scale;

                    for (int k = 0; k < j; k++)
                    {
                        var dummy = (scalesTemp[k] / compF);
                        if (dummy > 0.95 && dummy < 1.05)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (j < scalesTemp.Length)
                        {
                            scalesTemp[j++] = compF;
                        }
                        else
                        {
                            // Distinct scales beyond the 100-entry buffer are only logged and are
                            // left out of the result.
                            Log.Debug($"Unexpected scale array overflow");
                        }
                    }
                }
                // Sorting
                if (j > 1)
                {
                    return scalesTemp.Take(j).OrderBy(scale => scale).ToArray();
                }

                return new[] { scalesTemp[0] };
            }
            finally
            {
                ExitReadLock(result);
            }
        }

        /// <summary>
        /// Returns the blocks whose bounds intersect the query and that pass match, in collection
        /// order. The outer call finishes caching and takes the read lock with a 1000 ms timeout.
        /// The recursive call made on a T bucket skips both, because the outer call already holds
        /// them. Exceptions are logged at debug level and give an empty result.
        /// </summary>
        private ImageSubBlockCollection InternalGetSubset(SubsetBounds bounds, Predicate<ImageSubBlock> match = null, bool firstMatchOnly = false, bool recursion = false)
        {
            if (bounds == null)
            {
                return new ImageSubBlockCollection();
            }

            bool result = false;
            if (!recursion)
            {
                InternalFinishCaching();
                result = EnterReadLock(1000);
            }

            Stopwatch stopwatch = null;
            if (subsetRetrievalTicksCounter != null)
            {
                // Performance counters only
                stopwatch = Stopwatch.StartNew();
            }

            var colT = new ImageSubBlockCollection();
            try
            {
                ImageSubBlockCollection col = null;
                lock (cacheLock)
                {
                    // The T lookup applies only when it exists and the query is restricted to a
                    // single valid T index.
                    bool dummy = dictionaryT != null && (bounds != null && bounds.ValidT && bounds.SizeT == 1);

                    if (dummy)
                    {
                        // Same modulo keying as when the lookup is filled; an empty bucket means
                        // no block can match, so the empty result returns at once.
                        int key = bounds.StartT % MaxCacheEntries;
                        dictionaryT.TryGetValue(key, out col);
                        if (col == null)
                        {
                            return colT;
                        }

                        var bounds2 = bounds.Clone();
                        // The bucket is filtered by the recursive call, and its result is then
                        // scanned again by the loop below, which keeps the same blocks.
                        col = col.InternalGetSubset(bounds2, match, firstMatchOnly, true);
                    }
                }

                if (col == null)
                {
                    col = this;
                }

                for (int i = 0; i < col.Count; i++)
                {
                    var element = col[i];
                    // Null blocks and blocks without bounds are skipped rather than failing the
                    // whole query.
                    if (element != null && element.Bounds != null && element.Bounds.IntersectsWith(bounds))
                    {
                        if (match == null || match(element))
                        {
                            colT.Add(element);
                            if (firstMatchOnly)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.DebugFormat(
                    "Unexpected exception in InternalGetSubset retrieval: {0}, returning empty collection",
                    e);
                return new ImageSubBlockCollection();
            }
            finally
            {
                ExitReadLock(result);

                stopwatch?.Stop();

                if (numSubsetRetrievalCounter != null)
                {
                    numSubsetRetrievalCounter.Increment();
                }

                if (subsetRetrievalTicksCounter != null)
                {
                    subsetRetrievalTicksCounter.IncrementBy(stopwatch.Elapsed.Ticks);
                }
            }
            return colT;
        }

        private void InternalFinishCaching()
        {
            // This check is made without a lock, so two threads can both rebuild the caches. The
            // flag is set inside cacheLock once the work is done.
            if (cachingDone)
            {
                return;
            }

            bool readLockTaken = EnterReadLock();
            try
            {
                lock (cacheLock)
                {

                    if (Count == 1)
                    {
                        // Needed for immediate preview
                        bounds = base[0].Bounds.Clone();
                        // A single block skips the union pass and the T lookup entirely.
                        totalMemorySize = base[0].GetStoredSizeInBytes();
                        Volatile.Write(ref cachingDone, true);
                        return;
                    }

                    // Performance counters only
                    Stopwatch stopwatch = null;
                    if (subBlockCollectionCachingTicksCounter != null)
                    {
                        stopwatch = Stopwatch.StartNew();
                    }

                    SubsetBounds minBounds = new SubsetBounds();
                    SubsetBounds boundingBounds = new SubsetBounds();
                    totalMemorySize = 0;
                    bool multiTime = false;

                    for (int i = 0; i < Count; i++)
                    {
                        ImageSubBlock b = base[i];
                        totalMemorySize += b.GetStoredSizeInBytes();

                        // boundingBounds covers every block. minBounds covers only blocks that are
                        // not pyramid tiles or not scaled, that is, full-resolution data.
                        boundingBounds.Union(b.Bounds, false);
                        if ((b.PyramidType == PyramidType.None) || !b.IsScaled)
                        {
                            minBounds.Union(b.Bounds, false);
                        }

                        // Any block spanning several T indices disables the T lookup, since one
                        // modulo key cannot hold it.
                        if ((b.Bounds.ValidT && b.Bounds.SizeT > 1))
                        {
                            multiTime = true;
                        }
                    }

                    // When full-resolution data has a real X/Y extent, the reported bounds are cut
                    // to it, so pyramid tiles reaching past the data do not widen the bounds.
                    if (minBounds.SizeX > 1 || minBounds.SizeY > 1)
                    {
                        boundingBounds.Intersect(minBounds);
                    }

                    bounds = boundingBounds;

                    // The lookup is built only for large collections (over 200 blocks) of single-T
                    // blocks whose union spans more than 10 T indices.
                    if (Count > CacheThreshold && !multiTime && bounds.SizeT > CacheLevelT && dictionaryT == null)
                    {
                        dictionaryT = new Dictionary<int, ImageSubBlockCollection>(MaxCacheEntries);
                        // Initial bucket capacity is Count divided by the bucket count, rounded
                        // up: 1201 blocks give (1201 + 499) / 500 = 3.
                        int average = ((Count + MaxCacheEntries) - 1) / MaxCacheEntries;
                        int dicSize = 0;

                        // fill cache
                        for (int i = 0; i < Count; i++)
                        {
                            var dummy = base[i];
                            int key = dummy.Bounds.StartT % MaxCacheEntries;
                            ImageSubBlockCollection val;
                            if (dicSize < MaxCacheEntries)
                            {
                                if (!dictionaryT.TryGetValue(key, out val))
                                {
                                    dicSize++;
                                    dictionaryT[key] = new ImageSubBlockCollection(average);
                                }
                            }
                            dictionaryT[key].Add(dummy);
                        }
                    }
                    // Performance counters only
                    if (stopwatch != null)
                    {
                        stopwatch.Stop();
                    }

                    if (numSubBlockCollectionCachingCounter != null)
                    {
                        numSubBlockCollectionCachingCounter.Increment();
                    }

                    if (subBlockCollectionCachingTicksCounter != null)
                    {
                        subBlockCollectionCachingTicksCounter.IncrementBy(stopwatch.Elapsed.Ticks);
                    }

                    Volatile.Write(ref cachingDone, true);
                }
            }
            finally
            {
                ExitReadLock(readLockTaken);
            }
        }

        /// <summary>
        /// The returned flag records whether a lock was actually taken; it must be passed to
        /// ExitReadLock, which releases only in that case.
        /// </summary>
        private bool EnterReadLock()
        {
            if (!UseAccessLockInternally)
            {
                return false;
            }

            AccessLock.EnterReadLock();
            return true;
        }

        /// <summary>
        /// Returns false when locking is off or the timeout elapses; a timeout is logged at debug
        /// level.
        /// </summary>
        private bool EnterReadLock(int millisecondsTimeout)
        {
            if (!UseAccessLockInternally)
            {
                return false;
            }

            bool lockTaken = AccessLock.TryEnterReadLock(millisecondsTimeout);
            if (!lockTaken)
            {
                Log.Debug("Lock Timeout");
            }

            return lockTaken;
        }

        /// <summary>
        /// Also requires the Lazy to be created, so a false flag or an unused lock never touches
        /// ReaderWriterLockSlim.
        /// </summary>
        private void ExitReadLock(bool lockTaken)
        {
            if (lockTaken && accessLock.IsValueCreated)
            {
                AccessLock.ExitReadLock();
            }
        }

        private bool EnterWriteLock()
        {
            if (!UseAccessLockInternally)
            {
                return false;
            }

            AccessLock.EnterWriteLock();
            return true;
        }

        private void ExitWriteLock(bool lockTaken)
        {
            if (lockTaken && accessLock.IsValueCreated)
            {
                AccessLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Streams tiles for the region, grouped by scene and channel. Each group starts at the
        /// level chosen from scale and keeps coverage-filtered tiles of finer levels, followed by
        /// that group's top-level tiles. The callback receives true for the first item of each
        /// group. Returning false from it stops all processing and makes this method return false.
        /// </summary>
        public bool GetSubsetCoveringBoundsAndTopLevelPyramidTile(SubsetBounds bounds, double scale, GetSubsetCoveringBoundsOptions options, Func<bool, ResultItem, bool> outputResultItem, Predicate<ImageSubBlock> match = null)
        {
            bool result = EnterReadLock();

            bool success = true;
            try
            {
                ImageSubBlockCollection items = InternalGetSubset(bounds, match);
                // Indices are sorted instead of the blocks, so the subset itself keeps its order.
                // Segment starts are positions in indicesSorted.
                List<int> indicesSorted = GetIndicesSortedBySceneChannelScale(items);
                List<int> segmentsStart = GetListOfIndicesWithDifferentSceneChannel(items, indicesSorted);

                for (int no = 0; no < segmentsStart.Count; no++)
                {
                    int start = segmentsStart[no];
                    // A segment runs up to the next segment's start, or to the end for the last
                    // one.
                    int end =
                        no < (segmentsStart.Count - 1)
                            ? segmentsStart[no + 1]
                            : items.Count;

                    // Top-level tiles are the lowest-scale tiles of the group, found before start
                    // is moved to the chosen level.
                    List<ImageSubBlock> topLevelTiles = DetermineTopLevelTile(items, indicesSorted, start, end, options.TopLevelTileMode);

                    // Select item from starting level
                    double desiredScale = scale;

                    if (options.SelectPyramidLevelFromZoomMode == SelectPyramidLevelFromZoomMode.Closest)
                    {
                        // The group is scale-ascending, so the distinct scales taken by GroupBy in
                        // first-occurrence order are ascending too, as InterpolationSearch
                        // requires.
                        var uniqueSortedScales = Enumerable.Range(start, end - start)
                            .Select(idx => items[indicesSorted[idx]].Scale)
                            .ToList()
                            .GroupBy(x => x)
                            .Select(g => g.First())
                            .ToList();

                        desiredScale = InterpolationSearch(uniqueSortedScales, scale);
                    }

                    int iEnd = FindEndAccordingToScale(items, indicesSorted, start, end, desiredScale);
                    // start now points at the first tile of the chosen level. Coarser tiles before
                    // it are not emitted as standard tiles.
                    start += iEnd;

                    var sc = SceneAndChannelFromImageSubBlock(items[indicesSorted[start]]);
                    bool firstCallInGroup = true;
                    if (!FilterFromTopAccordingToCoverage2(
                        startIdx: start,
                        endIdx: end,
                        coll: items,
                        sortIdx: indicesSorted,
                        roi: new Rectangle(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY),
                        scale: scale,
                        options,
                        add: (subBlock) =>
                        {
                            // Top-level tiles are skipped here so that they are emitted only once,
                            // as TopLevelPyramidTile after the standard tiles. Returning true for
                            // them lets the filtering continue.
                            bool blockFiltered = !topLevelTiles.Contains(subBlock, new ObjectReferenceEqualityComparer());
                            if (blockFiltered)
                            {
                                var v = outputResultItem(firstCallInGroup, new ResultItem()
                                {
                                    SubBlock = subBlock,
                                    TileType = ResultItem.ResultTileType.Standard,
                                    SceneNo = sc.Scene,
                                    ChannelNo = sc.Channel
                                });
                                firstCallInGroup = false;
                                return v;
                            }

                            return true;
                        }))
                    {
                        success = false;
                        break;
                    }

                    // Emitted after the group's standard tiles. If the group emitted nothing yet,
                    // the first of these is flagged as the start of the group.
                    if (topLevelTiles.Count > 0)
                    {
                        bool abort = false;
                        foreach (var topLevelTile in topLevelTiles)
                        {
                            bool cont = outputResultItem(firstCallInGroup, new ResultItem()
                            {
                                SubBlock = topLevelTile,
                                TileType = ResultItem.ResultTileType.TopLevelPyramidTile,
                                SceneNo = sc.Scene,
                                ChannelNo = sc.Channel
                            });
                            firstCallInGroup = false;

                            if (!cont)
                            {
                                abort = true;
                                break;
                            }
                        }

                        if (abort)
                        {
                            success = false;
                            break;
                        }
                    }
                }

                return success;
            }
            finally
            {
                ExitReadLock(result);
            }
        }

        /// <summary>
        /// Get sub block (tiles) for a certain section inside the image.
        /// Will be sorted by scene and channel.
        /// Level of details will be beginning with the best and value will increase for each next tile.
        /// blocks, which can be filteres will be filtered according to scale parameter
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="scale"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public ISubsetResult GetSubsetCoveringBoundsAndTopLevelPyramidTile(SubsetBounds bounds, double scale, GetSubsetCoveringBoundsOptions options)
        {
            // Adapter that collects every callback item into a SubsetResult: Standard tiles become
            // high-res, top-level tiles become low-res. The callback always returns true, so the
            // whole region is processed.
            var result = new SubsetResult();

            this.GetSubsetCoveringBoundsAndTopLevelPyramidTile(bounds, scale, options, (bool newGroupDummy, ResultItem item) =>
            {
                switch (item.TileType)
                {
                    case ResultItem.ResultTileType.Standard:
                        result.AddHighResSubBlock(new SceneAndChannel() { Scene = item.SceneNo, Channel = item.ChannelNo }, item.SubBlock);
                        break;
                    case ResultItem.ResultTileType.TopLevelPyramidTile:
                        result.AddLowResSubBlock(new SceneAndChannel() { Scene = item.SceneNo, Channel = item.ChannelNo }, item.SubBlock);
                        break;
                    default: throw new NotImplementedException("Unknown TileType encountered.");
                }
                return true;
            });

            return result;
        }

        /// <summary>
        /// Produces block indices ordered by scene, channel, ascending scale and then descending M.
        /// </summary>
        private static List<int> GetIndicesSortedBySceneChannelScale(ImageSubBlockCollection coll)
        {
            var indicesSorted = Enumerable.Range(0, coll.Count).ToList();

            indicesSorted.Sort((x, y) =>
            {
                var result = CompareSubBlocksForSceneThenChannelThenScale(coll, x, y);
                return result;
            });

            return indicesSorted;
        }

        /// <summary>
        /// Finds the element nearest to value in an ascending list of distinct values by
        /// interpolation search. A value outside the list range skips the loop and returns the
        /// nearer end. For [0.25, 0.5, 1] and value 0.6 the probe lands on index 1 and the next
        /// bounds collapse on 1.0. The final comparison then returns 0.5, which is 0.1 away against
        /// 0.4.
        /// </summary>
        private static double InterpolationSearch(List<double> list, double value)
        {
            int iMin = 0;
            int iMid = -1;
            int iMax = list.Count - 1;
            int j = -1;

            while ((list[iMin] != list[iMax]) && ((value > list[iMin]) && (value < list[iMax])))
            {
                // Estimates the position by linear interpolation between the bounds and rounds it
                // by adding 0.5 before truncation.
                iMid = (int)(iMin + (iMax - iMin) / (list[iMax] - list[iMin]) * (value - list[iMin]) + 0.5d);

                if (list[iMid] == value)
                {
                    j = iMid;
                    break;
                }

                if (list[iMid] < value)
                {
                    iMin = iMid + 1;
                }
                else
                {
                    iMax = iMid - 1;
                }
            }

            if (j == -1)
            {
                // The nearer of the two remaining bounds, used when no exact hit was found.
                var graterSearchVal =
                    Math.Abs(list[iMax] - value) < Math.Abs(list[iMin] - value)
                    ? list[iMax]
                    : list[iMin];

                return
                    (iMid != -1) && (Math.Abs(list[iMid] - value) < Math.Abs(graterSearchVal - value))
                    ? list[iMid]
                    : graterSearchVal;
            }
            return list[j];
        }

        /// <summary>
        /// Ties in scene and channel fall to scale; ties in scale fall to M as explained below.
        /// </summary>
        private static int CompareSubBlocksForSceneThenChannelThenScale(ImageSubBlockCollection coll, int x, int y)
        {
            ImageSubBlock sbX = coll[x];
            ImageSubBlock sbY = coll[y];

            SceneAndChannel scX = SceneAndChannelFromImageSubBlock(sbX);
            SceneAndChannel scY = SceneAndChannelFromImageSubBlock(sbY);
            int cr = scX.CompareTo(scY);
            if (cr == 0)
            {
                int resultCompareScale = sbX.Scale.CompareTo(sbY.Scale);

                //important. order by M. if we do not have M, then this is very unclear, but we place M with value zero till we have nothing else, so it is ok.
                //descending
                if (resultCompareScale == 0)
                {
                    int mX = sbX.Bounds.ValidM ? sbX.Bounds.StartM : 0;
                    int mY = sbY.Bounds.ValidM ? sbY.Bounds.StartM : 0;
                    return -mX.CompareTo(mY);
                }

                return resultCompareScale;
            }

            return cr;
        }

        /// <summary>
        /// Returns the positions in indicesSorted where a new scene/channel group begins; the first
        /// is always 0. For keys [A, A, B, B, B, C] the searches find 2, then 5, and then the
        /// complement 6 equals Count, so the result is [0, 2, 5]. An empty collection gives an
        /// empty list.
        /// </summary>
        private static List<int> GetListOfIndicesWithDifferentSceneChannel(ImageSubBlockCollection coll, List<int> indicesSorted)
        {
            if ((coll.Count == 0) || (indicesSorted.Count == 0))
            {
                return new List<int>();
            }
            // use binary search to find neighbouring index with different channel and scene
            var res = new List<int>() { 0 };

            int iStartSc = 0; // start orders for scene incl. channel
            while (true)
            {
                // for next try search, use Comparer to find index of next sb which has higher scene or channel
                // channel or scene properties must be greater;
                var sc = SceneAndChannelFromImageSubBlock(coll[indicesSorted[iStartSc]]);
                var cmp = new Comparer(coll, sc);

                int length = coll.Count - iStartSc;

                // Comparer never reports equality, so BinarySearch returns the complement of the
                // first position in the range whose key differs from sc.
                int idxNextScWith0 = indicesSorted.BinarySearch(iStartSc, length, 1, cmp);
                int idxNextSc = ~idxNextScWith0;
                if (idxNextSc == coll.Count) // no next gapless lower scene or channel index found
                {
                    break;
                }

                res.Add(idxNextSc);
                iStartSc = idxNextSc;
            }

            return res;
        }

        /// <summary>
        /// Scene or channel that is not valid in the bounds counts as 0, so such blocks share a
        /// group with scene 0 or channel 0.
        /// </summary>
        private static SceneAndChannel SceneAndChannelFromImageSubBlock(ImageSubBlock sb)
        {
            return new SceneAndChannel()
            {
                Channel = sb.Bounds.ValidC ? sb.Bounds.StartC : 0,
                Scene = sb.Bounds.ValidS ? sb.Bounds.StartS : 0
            };
        }

        /// <summary>
        /// Maps a scale to a bucket number from 0 to 11, with larger scales getting smaller
        /// numbers, using fixed thresholds. For example 0.5 and 0.6 both exceed 0.29166666 but not
        /// 0.75, so both map to bucket 2. Tiles of the same bucket are treated as one level by the
        /// filtering.
        /// </summary>
        private static int ZoomToPyramidBucketId(float zoom)
        {
            if (zoom > 1)
            {
                return 0;
            }
            if (zoom > 0.75f)
            {
                return 1;
            }
            if (zoom > 0.29166666f)
            {
                return 2;
            }
            if (zoom > 0.1875f)
            {
                return 3;
            }
            if (zoom > 0.11805555f)
            {
                return 4;
            }
            if (zoom > 0.04976852f)
            {
                return 5;
            }
            if (zoom > 0.0234375f)
            {
                return 6;
            }
            if (zoom > 0.01007909f)
            {
                return 7;
            }
            if (zoom > 0.0040107383f)
            {
                return 8;
            }
            if (zoom > 0.0029296875f)
            {
                return 9;
            }
            if (zoom > 0.0011741524f)
            {
                return CacheLevelT;
            }
            return 11;
        }

        /// <summary>
        /// Returns true when a tile must be kept. It is dropped when more than MinCoverage of its
        /// visible rectangle is already covered. It is also dropped when the uncovered area times
        /// zoom squared is below 1. Finally it is dropped when the upper layer covers over 90% of
        /// the region and the tile is over 90% covered.
        /// </summary>
        private static bool CheckCoverage(CoverageCalculatorRectangle coverage, Rectangle rect, double queryZoom, double areaCoveredByUpperLayer, GetSubsetCoveringBoundsOptions options)
        {
            var coveredRatio = coverage.CalcRatioOfAreaCoveredAndIntersectionArea(rect);
            if (coveredRatio.Item1 > options.MinCoverageOfTileForDiscardingIt)
            {
                return false;
            }

            // Item2 is the covered area, so this is the uncovered area of the rectangle; the long
            // cast keeps Width times Height from overflowing int. For example, 3 uncovered pixels
            // at zoom 0.5 give 0.75, which is below 1, so the tile is dropped.
            double missingAreaPx = (long)rect.Width * rect.Height - coveredRatio.Item2;
            if ((missingAreaPx * (queryZoom * queryZoom)) < 1)
            {
                //the tile is so small that ignoring the missing area is good.
                return false;
            }

            if ((areaCoveredByUpperLayer > options.ThresholdForUsingIncreasedMinCoverage) && coveredRatio.Item1 > options.IncreasedMinCoverageForDiscardingIt)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Treats the first index of a group, the lowest scale, as the top pyramid level, but only
        /// if that scale is below 1 and the group has at least two tiles. OnlyOneTopLevelTile
        /// returns that tile. AllTilesOfTopLevelPyramid returns every leading tile with exactly the
        /// same scale. NoTopLevelTile and single-tile groups return an empty list.
        /// </summary>
        private List<ImageSubBlock> DetermineTopLevelTile(
            ImageSubBlockCollection items,
            List<int> indicesSorted,
            int start,
            int end,
            TopLevelTileMode topLevelTileMode = TopLevelTileMode.OnlyOneTopLevelTile)
        {
            if (topLevelTileMode == TopLevelTileMode.NoTopLevelTile)
            {
                return new List<ImageSubBlock>();
            }
            else
            {
                if ((end - start) > 1) // are top level tiles in index range?
                {
                    // Hypothesis: first item is top level pyramid.
                    // Advantage: First item usually is not a preview since these are allocated more often by demand.
                    ImageSubBlock first = items[indicesSorted[start]];
                    double topPyramidLevelScale = first.Scale;

                    int firstNotTopLevel = -1;
                    if (topLevelTileMode == TopLevelTileMode.OnlyOneTopLevelTile)
                    {
                        if (topPyramidLevelScale < 1d) // item is in top level pyramid?
                        {
                            return new List<ImageSubBlock> { first };
                        }
                    }
                    else
                    {
                        // Determine the first index whose scale differs from the top level scale
                        for (int idx = start; idx < end; idx++)
                        {
                            var compScale = items[indicesSorted[idx]].Scale;
                            if (compScale != topPyramidLevelScale)
                            {
                                firstNotTopLevel = idx;
                                break;
                            }
                        }

                        if (topPyramidLevelScale < 1d) // item is in top level pyramid?
                        {
                            // Without a differing scale the whole group shares the top scale and
                            // is returned in full.
                            return Enumerable.Range(start, firstNotTopLevel != -1 ? firstNotTopLevel - start : end - start)
                                .Select(no => items[indicesSorted[no]])
                                .ToList();
                        }
                    }

                }
            }

            return new List<ImageSubBlock>();
        }

        /// <summary>
        /// Finds the end of the group of elements with same scale.
        /// </summary>
        private int FindEndAccordingToScale(ImageSubBlockCollection coll, List<int> indicesSorted, int start, int end, double scale)
        {
            var cmp = new ScaleComparer(coll, scale);
            int idx0 = indicesSorted.BinarySearch(start, end - start, 0, cmp);
            if (idx0 >= 0)
            {
                // search backwards lowest index with same pyramid bucket id
                //optimization: instead of converting scale to pyramid id each loop cycle store lastScaleBucketId
                int lastScaleBucketId = ZoomToPyramidBucketId((float)coll[indicesSorted[idx0]].Scale); // use original scale as sort criterion
                // BinarySearch may land on any equal element. For [0.25, 0.5, 0.5, 1] and target
                // 0.5 a hit at 2 backs up to 1, and stops there because 0.25 lies in bucket 3, not
                // 2.
                for (; idx0 > start; idx0--)
                {
                    int bucketId = ZoomToPyramidBucketId((float)coll[indicesSorted[idx0 - 1]].Scale);
                    if (bucketId != lastScaleBucketId)
                    {
                        break;
                    }
                }

                return idx0 - start;
            }
            else
            {
                //found mark for range with different scale
                int idxStartNextScale = (~idx0);

                // The target exceeds every scale in the group. For [0.25, 0.5, 1, 1] and target 2,
                // the walk stops when 0.5 differs from 1 and returns 2.
                if (idxStartNextScale - start > (end - start) - 1)
                {
                    // use the higher resolution of the both nearest pyramid bucket ids if distance to scale is same
                    int range = (end - start) - 1;
                    double scaleLocal = coll[indicesSorted[start + (range) ]].Scale;

                    for (; range > 0; range--)
                    {
                        if (coll[indicesSorted[range + (start - 1)]].Scale != scaleLocal)
                        {
                            break;
                        }
                    }
                    //value currently contains notInRangeIdxGreaterScale
                    return range;
                }
                else
                {
                    return idxStartNextScale - start;
                }
            }
        }

        /// <summary>
        /// Emits the first tile and every following tile in the same bucket unconditionally. It
        /// then builds a coverage map from those tiles clipped to roi. Each remaining, finer tile
        /// is emitted only if it is a preview with pixels or CheckCoverage keeps it. Each kept tile
        /// then adds its area to the map. Returns false as soon as add returns false.
        /// </summary>
        private bool FilterFromTopAccordingToCoverage2(
            int startIdx,
            int endIdx,
            ImageSubBlockCollection coll,
            List<int> sortIdx,
            Rectangle roi,
            double scale,
            GetSubsetCoveringBoundsOptions options,
            Func<ImageSubBlock, bool> add)
        {
            if (endIdx <= startIdx)
            {
                return true;
            }
            var first = coll[sortIdx[startIdx]];

            int lastScaleBucketId = ZoomToPyramidBucketId((float)first.Scale); // use original scale as sort criterion

            // add first
            if (!add(first))
            {
                return false;
            }

            //optimization: instead of converting scale to pyramid id each loop cycle store lastScaleBucketId
            int indexFirstNotUsedNPpl = -1;

            // Add the blocks which can be definitively returned. For this it needs to have the same scale bucket Id,
            // which is retrieved by "ZoomToPyramidBucketId". Also see GetSubsetCoveringBoundsOptions for explanation.
            for (int i = (startIdx + 1); i < endIdx; i++)
            {
                ImageSubBlock sbCur = coll[sortIdx[i]];
                var pyramidBucket = ZoomToPyramidBucketId((float)sbCur.Scale);

                if (pyramidBucket == lastScaleBucketId)
                {
                    if (!add(sbCur))
                    {
                        return false;
                    }
                }
                else
                {
                    indexFirstNotUsedNPpl = i;
                    break;
                }
            }

            // from here on: blocks with a different scale bucket id exist. Add the most appropriate ones, but check if they need to be added by using
            // data from the already existing "upper"-layer.
            if (indexFirstNotUsedNPpl >= 0)
            {
                // first create filter
                CoverageCalculatorRectangle covrect = new CoverageCalculatorRectangle();
                // Only the unconditionally emitted upper-level tiles seed the map; each is clipped
                // to roi so that area outside the region does not count.
                for (int i = startIdx; i < indexFirstNotUsedNPpl; i++)
                {
                    ImageSubBlock sb = coll[sortIdx[i]];
                    SubsetBounds bsub = sb.Bounds;
                    var r = new Rectangle(bsub.StartX, bsub.StartY, bsub.SizeX, bsub.SizeY);
                    r.Intersect(roi);
                    covrect.AddRectangle(r);
                }

                // Fraction of roi covered by the upper level; CheckCoverage uses it to decide
                // whether the relaxed coverage rule applies.
                var areaCoveredByUpperLayer = (double)covrect.CalcArea() / roi.Area();

                // second iterate over blocks and filter with created filter
                for (int i = indexFirstNotUsedNPpl; i < endIdx; i++)
                {
                    ImageSubBlock sb = coll[sortIdx[i]];
                    SubsetBounds r = sb.Bounds;
                    var rRoiIs = new Rectangle(r.StartX, r.StartY, r.SizeX, r.SizeY);
                    rRoiIs.Intersect(roi);
                    // Preview tiles with pixels bypass the coverage test and are always emitted.
                    if ((sb.AcquisitionStatus == ImageSubBlockAcquisitionStatus.Preview && sb.HasPixels)
                        || CheckCoverage(covrect, rRoiIs, scale, areaCoveredByUpperLayer, options))
                    {
                        if (!add(sb))
                        {
                            return false;
                        }

                        if (i != (endIdx - 1)) //add only if not last element (since we don't need it anymore)
                        {
                            covrect.AddRectangle(rRoiIs);
                        }
                    }
                }
            }

            return true;
        }

        #endregion Private Methods
    }
}
