using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Nito.Comparers;
using System.Globalization;



namespace Zenlelio.Micro.Imaging
{
    #region Extensions

    /// <summary>
    /// This static class contains all extension methods for the SubsetBounds
    /// </summary>
    public static class SubsetBoundsExtensions
    {
        /// <summary>
        /// This extension method exposes a fluid interface for the channel (C) dimension.
        /// </summary>
        /// <param name="bounds"> the subset being extended</param>
        /// <param name="start"> the start position in the channel dimension</param>
        /// <param name="size"> the strictly positive number of positions in the channel dimension</param>
        /// <returns></returns>
        public static SubsetBounds WithC(this SubsetBounds bounds, int start = 0, int size = 1)
        {
            // Validates before cloning, so invalid arguments leave the original bounds untouched.
            // Each With call returns a new instance.
            ValidateDimension(start, size);
            var newBounds = bounds.Clone();
            newBounds.StartC = start;
            newBounds.SizeC = size;
            return newBounds;
        }

        /// <summary>
        /// This extension method exposes a fluid interface for the height (H) dimension.
        /// </summary>
        /// <param name="bounds"> the subset being extended</param>
        /// <param name="start"> the start position in the height dimension</param>
        /// <param name="size"> the strictly positive number of positions in the height dimension</param>
        /// <returns></returns>
        public static SubsetBounds WithH(this SubsetBounds bounds, int start = 0, int size = 1)
        {
            return WithImageDimension(bounds, ImageDimension.H, start, size);
        }

        /// <summary>
        /// This extension method exposes a fluid interface for the z (Z) dimension.
        /// </summary>
        /// <param name="bounds"> the subset being extended</param>
        /// <param name="start"> the start position in the z dimension</param>
        /// <param name="size"> the strictly positive number of positions in the z dimension</param>
        /// <returns></returns>
        public static SubsetBounds WithZ(this SubsetBounds bounds, int start = 0, int size = 1)
        {
            return WithImageDimension(bounds, ImageDimension.Z, start, size);
        }

        /// <summary>
        /// This extension method exposes a fluid interface for the time (T) dimension.
        /// </summary>
        /// <param name="bounds"> the subset being extended</param>
        /// <param name="start"> the start position in the time dimension</param>
        /// <param name="size"> the strictly positive number of positions in the time dimension</param>
        /// <returns></returns>
        public static SubsetBounds WithT(this SubsetBounds bounds, int start = 0, int size = 1)
        {
            return WithImageDimension(bounds, ImageDimension.T, start, size);
        }

        /// <summary>
        /// This extension method exposes a fluid interface for a given dimension
        /// </summary>
        /// <param name="bounds"> the subset being extended</param>
        /// <param name="dim"> the dimension being extended</param>
        /// <param name="start"> the start position in the given dimension</param>
        /// <param name="size"> the strictly positive number of positions in the given dimension</param>
        /// <returns></returns>
        public static SubsetBounds WithImageDimension(this SubsetBounds bounds, ImageDimension dim, int start, int size)
        {
            ValidateDimension(start, size);
            var newBounds = bounds.Clone();
            newBounds.SetStart(dim, start);
            newBounds.SetSize(dim, size);
            return newBounds;
        }

        /// <summary>
        /// This method provides basic dimensionsion validation
        /// </summary>
        /// <param name="start"> Dimension start</param>
        /// <param name="size"> Dimension size</param>
        public static void ValidateDimension(int start, int size)
        {
            // Start must be zero or more and size at least one. A zero size is rejected here even
            // though the type's other methods never check it.
            if (start < 0)
            {
                throw new ArgumentOutOfRangeException("start", "Has to be non-negative.");
            }
            if (size < 1)
            {
                throw new ArgumentOutOfRangeException("size", "Has to be strictly positive.");
            }
        }
    }


    #endregion Extensions

    #region  Imaging Information


    /// <summary>
    /// This class represents subset information for a given image. For each dimension
    /// a sorted list of used indexes is provided that exactly describes which images
    /// are present in the file
    /// A subset information has to be created with one of the overloaded constructors.
    /// The information is parsed and can be retrieved from the object.
    /// </summary>
    [DebuggerDisplay( "SubsetString = {SubsetString} ≘ {HullQuader}" )]
    public partial class SubsetInfo
    {
        /// <summary> the size used in the hull for dimensions with an open end </summary>
        private const int InfiniteSize = 1073741824;

        /// <summary> This constructor initializes an empty instance of SubsetInfo with one-based indexing </summary>
        public SubsetInfo() : this(string.Empty, IndexingMode.OneBased)
        {
        }

        /// <summary>
        /// This member holds information on the indices used in a file 
        /// for every dimension
        /// </summary>
        private readonly List<DimensionSubset> dimSubsetList = new List<DimensionSubset>();

        #region Construction

        /// <summary>
        /// This constructor parses the given subset string and constructs the description of this image subset.
        /// </summary>
        /// <param name="subsetString"> a string describing the subset </param>
        /// <param name="indexingMode"> the indexing mode of indices in the subset string </param>
        public SubsetInfo( string subsetString, IndexingMode indexingMode = IndexingMode.OneBased)
        {
            ParseSubsetString(subsetString, indexingMode);
        }

        /// <summary> This constuctor creates an instance of SubsetInfo using a collection of dimension subsets
        /// The indexing mode is always assumed to be zero-based. </summary>
        public SubsetInfo( IEnumerable<DimensionSubset> dimSubsets)
        {
            if (null != dimSubsets)
            {
                foreach (var ds in dimSubsets)
                {
                    // DimensionSubset is a struct, so ds2 is a copy. Its index subset is cloned so
                    // that later changes through this instance do not reach the caller's objects.
                    var ds2 = ds;
                    ds2.IndexSubset = (DimensionIndexSubset)ds2.IndexSubset.Clone();
                    dimSubsetList.Add(ds2);
                }
            }

        }

        #endregion Construction

        #region Properties

        /// <summary> returns all available dimensions and their subset information </summary>
        public IList<DimensionSubset> DimensionSubsets
        {
            get
            {
                return new ReadOnlyCollection<DimensionSubset>( dimSubsetList );
            }
        }

        /// <summary> A string representing the image subset described by this instance of SubsetInfo </summary>
        public string SubsetString
        {
            get
            {
                return GetStringRepresentation( IndexingMode.OneBased );
            }
        }

        /// <summary>
        /// Returns the quader the subset is contained in.
        /// </summary>
        public SubsetBounds HullQuader
        {
            get
            {
                var hull = new SubsetBounds();

                foreach (var subsetInfo in DimensionSubsets)
                {
                    var min = subsetInfo.IndexSubset.GetMinValidIndex();
                    var max = subsetInfo.IndexSubset.GetMaxValidIndex();

                    // Both ends are int.MinValue only when the dimension holds no index at all, so
                    // the dimension is marked invalid in the hull rather than given a start and
                    // size.
                    if ((min == max) && ((int.MinValue == min)))
                    {
                        // No indices here
                        hull.SetValid(subsetInfo.Dimension, false);
                    }
                    else
                    {
                        hull.SetStart(subsetInfo.Dimension, min);
                        // An interval ending in "*" stores int.MaxValue as its end, so its size is
                        // set to InfiniteSize instead of being computed from max.
                        if (int.MaxValue == max)
                        {
                            hull.SetSize(subsetInfo.Dimension, InfiniteSize);
                        }
                        else
                        {
                            // Written as max - (min - 1) rather than max - min + 1. Example: min
                            // 2, max 8 gives size 7. The hull spans min to max whole, so indices
                            // skipped by an increment or between single indices still count inside
                            // it.
                            hull.SetSize(subsetInfo.Dimension, max - (min - 1));
                        }
                        hull.SetValid(subsetInfo.Dimension, true);
                    }

                }
                return hull;
            }
        }


        #endregion Properties


        #region Indexer
        /// <summary>
        /// Returns the list of all indices associated with the interval
        /// identified by the passed image ImageDimension.
        /// If Imagedimension does not exist, empty list is returned
        /// </summary>
        /// <param name="idim">
        /// Image dimension
        /// </param>
        /// <returns> </returns>
        public DimensionIndexSubset this[ImageDimension idim]
        {
            get
            {
                DimensionIndexSubset indexInfo = FindIndexInfo( idim );
                if (null == indexInfo)
                {
                    var dimSubset = new DimensionSubset
                    {
                        IndexSubset = new DimensionIndexSubset(),
                        Dimension = idim
                    };

                    // Reading an absent dimension adds an empty entry for it. After that,
                    // IsIndexValid for that dimension returns false where it used to return true.
                    AddDimIndexSubset(dimSubset);
                    return dimSubset.IndexSubset;
                }

                return indexInfo;
            }
        }
        #endregion Indexer

        #region Construction from existing SubsetBounds

        /// <summary>
        /// This static method creates a subset description from the given SubsetBounds.
        /// This is the inverse operation to the HullQuader operation on the SubsetInfo
        /// class
        /// </summary>
        /// <param name="reference"> the bounds storing the subset information </param>
        /// <returns></returns>
        public static SubsetInfo FromSubsetBounds(SubsetBounds reference)
        {
            // Every range in the bounds becomes a contiguous interval. Validity flags are not
            // consulted here.
            var dimSubsets = reference.Select(range => new DimensionSubset( range.Dimension, range.Start, range.Size ));
            return new SubsetInfo(dimSubsets);
        }

        #endregion Construction from existing SubsetBounds

        #region Interface

        /// <summary>
        /// Returns the minimum and the maximum valid index contained in the specified
        /// dimension
        /// </summary>
        /// <param name="imgDim"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public bool GetMinMax(ImageDimension imgDim, out int min, out int max)
        {
            DimensionIndexSubset idimSubset = FindIndexInfo(imgDim);
            if (null == idimSubset)
            {
                min = max = 0;
                return false;
            }

            min = idimSubset.GetMinValidIndex();
            max = idimSubset.GetMaxValidIndex();
            return true;
        }

        /// <summary>
        /// This method tells it the passed dimension is present in the image
        /// </summary>
        /// <param name="imgDim"></param>
        /// <returns> If passed dimension exists, a DimensionInfo class object is returned
        /// else null is returned</returns>
        [return: MaybeNull]
        public DimensionIndexSubset FindIndexInfo(ImageDimension imgDim)
        {
            if (null == dimSubsetList)
            {
                return null;
            }

            // Only the first entry for a dimension is found. Parsing the same dimension twice adds
            // a second entry that lookups never reach.
            int index = dimSubsetList.FindIndex((dimSubset => dimSubset.Dimension == imgDim));
            if (index >= 0)
            {
                return dimSubsetList[index].IndexSubset;
            }
            return null;
        }

        /// <summary>
        /// This method checks whether the given index is valid in the given dimension.
        /// </summary>
        /// <returns> TRUE if the dimension is not restricted by this subset or the index is contained in it. </returns>
        public bool IsIndexValid(ImageDimension dimension, int index)
        {
            DimensionIndexSubset idx = FindIndexInfo(dimension);
            // A dimension with no entry is not restricted, so every index in it counts as valid.
            return null == idx || idx.IsValidIndex(index);
        }
        #endregion Interface

        #region Internal implementation

        /// <summary>
        /// This method parses the SubsetInfo given in the string parameter and fills
        /// the SubsetInfo class
        /// </summary>
        /// <param name="subsetInfo"> A string describing the subset </param>
        /// <param name="indexingMode"> the indexing mode used in the subsetInfo string </param>
        public void ParseSubsetString(string subsetInfo, IndexingMode indexingMode)
        {
            // Each "|"-separated part adds one dimension entry. Existing entries are kept, so
            // calling this again appends.
            var parts = subsetInfo.Split('|');
            foreach (var part in parts)
            {
                ParsePart(part, SubsetRegex(), SubsetOldFormatRegex(), indexingMode);
            }
        }

        /// <summary>
        /// This method simply returns the string the SubsetInfo object is representing.
        /// </summary> 
        [return: NotNull]
        public string GetStringRepresentation(IndexingMode indexMode)
        {
            if (null == dimSubsetList)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();

            foreach (var dimSubset in dimSubsetList)
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }

                // Dimensions are written in the order they were added. Each is shown with its enum
                // name and the one-based list in parentheses.
                sb.AppendFormat("{0}({1})", dimSubset.Dimension, dimSubset.IndexSubset.ToString(indexMode));
            }

            return sb.ToString();
        }

        public bool AreAllIndexesValid(SubsetBounds bounds)
        {
            foreach (var dimRange in bounds)
            {
                // X and Y are skipped here. Only the image-stack dimensions are checked index by
                // index.
                if (ImageDimension.X != dimRange.Dimension && ImageDimension.Y != dimRange.Dimension)
                {
                    // start to end
                    var start = dimRange.Start;
                    // The end is exclusive. A huge size such as InfiniteSize makes this loop very
                    // long, and start + Size can overflow int.
                    var end = start + dimRange.Size;
                    for (int i = start; i < end; i++)
                    {
                        if (!IsIndexValid(dimRange.Dimension, i))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public bool CoversFully(SubsetBounds subsetBounds)
        {
            var dims = subsetBounds.GetContainedDimensions(true);
            foreach (var currentDim in dims)
            {
                bool hasValidIndex = false;
                bool thisDimFound = false;
                foreach (var dimSubset in DimensionSubsets)
                {
                    if (dimSubset.Dimension == currentDim)
                    {
                        thisDimFound = true;
                        int min = subsetBounds.GetStart(dimSubset.Dimension);
                        // Inclusive end of the bounds range. Example: start 2, size 3 gives 2 to
                        // 4.
                        int max = min + subsetBounds.GetSize(dimSubset.Dimension) - 1;

                        if (dimSubset.IndexSubset.IsValidRange(min, max))
                        {
                            hasValidIndex = true;
                            break;
                        }
                    }
                }
                // A dimension with no entry does not stop full coverage. Only a present dimension
                // whose entries all fail the range makes the result false.
                if (!hasValidIndex && thisDimFound)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This method simply calls GetStringRepresentation 
        /// </summary>
        /// <returns> The subset string. Same as this.SubsetString </returns>
        public override string ToString()
        {
            return GetStringRepresentation(IndexingMode.OneBased);
        }
        #endregion Internal implementation

        #region Helper

        /// <summary>
        /// This method parses the image dimension from the passed
        /// string "" and stores in the SubsetDimensionInfo.
        /// </summary>
        /// <param name="strDim"></param>
        /// <param name="imgDim"></param>
        /// <returns> </returns>
        private static bool ParseDimension(string strDim, ref ImageDimension imgDim)
        {
            if (string.IsNullOrEmpty(strDim))
            {
                return false;
            }
            // Only the first letter after trimming is used, case-insensitively.
            var trimmed = strDim.Trim().ToUpper(CultureInfo.InvariantCulture);
            if (0 == trimmed.Length)
            {
                return false;
            }
            char cDim = trimmed[0];
            imgDim = ImageDimensionHelper.FromChar(cDim);
            if (ImageDimension.None == imgDim)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method decompose the string SubsetInfo into parts
        /// where in the string holds one ImageDimension and its SubsetInfo
        /// </summary>
        /// <param name="part"> a single subset information for a dimension.
        /// The ImageDimension and the value pair matching the regex </param>
        /// <param name="regex"> This regex evaluates the  ImageDimension and in which pattern
        /// the SubsetInfo is reside.
        /// </param>
        /// <param name="regexOldFormat"> This regex evaluates the  ImageDimension and in which pattern
        /// the SubsetInfo is reside with slightly different syntax.
        /// </param>
        /// <param name="indexingMode"> the indexing mode used in the part string </param>
        private void ParsePart(string part, Regex regex, Regex regexOldFormat, IndexingMode indexingMode)
        {
            // The old-format pattern is tried first because the newer pattern also matches such
            // text. With a greedy Val group it would swallow the ":increment" tail or misread it.
            if (regexOldFormat.IsMatch(part))
            {
                ParseOldFormat(part, regexOldFormat);
                return;
            }

            Match m = regex.Match(part);
            // A part that matches neither pattern, or whose dimension letter is unknown, is
            // skipped silently rather than raising an error.
            if (m.Groups["DimId"].Success && m.Groups["Val"].Success)
            {
                DimensionSubset dimSubset;

                dimSubset = new DimensionSubset();

                if (ParseDimension(m.Groups["DimId"].Value, ref dimSubset.Dimension)){
                      // Parse raises ArgumentException for a malformed index list, so one bad part
                      // aborts the whole subset string.
                      dimSubset.IndexSubset = DimensionIndexSubset.Parse( m.Groups["Val"].Value, indexingMode );
                      AddDimIndexSubset(dimSubset);
                }
            }
        }
        private void ParseOldFormat(string part, Regex regexOldFormat)
        {
            Match m = regexOldFormat.Match(part);
            if (m.Groups["DimId"].Success && m.Groups["Val"].Success && m.Groups["Inc"].Success)
            {
                DimensionSubset dimSubset;

                dimSubset = new DimensionSubset();
                if (ParseDimension(m.Groups["DimId"].Value, ref dimSubset.Dimension))
                {
                    dimSubset.IndexSubset = new DimensionIndexSubset();
                    var strIndexInfo = new StringBuilder();
                    // Rebuilds the old "D(start-end):inc" form as "start-end:inc" so the normal
                    // interval parser handles it. The old format is always read as one-based,
                    // whatever indexing mode the caller asked for.
                    strIndexInfo.AppendFormat("{0}:{1}", m.Groups["Val"].Value, m.Groups["Inc"].Value);
                    dimSubset.IndexSubset = DimensionIndexSubset.Parse(strIndexInfo.ToString(), IndexingMode.OneBased);
                    AddDimIndexSubset(dimSubset);
                }
            }
        }

        private void AddDimIndexSubset(DimensionSubset dimSubset)
        {
            dimSubsetList.Add(dimSubset);
        }

        /// <summary>
        /// This method returns the compiled regular expression for a dimension subset, e.g. "C(1-3)"
        /// </summary>
        [GeneratedRegex("(?<DimId>[a-zA-Z])\\((?<Val>.*)\\)")]
        private static partial Regex SubsetRegex();

        /// <summary>
        /// This method returns the compiled regular expression for a dimension subset in the old format with a trailing increment
        /// </summary>
        [GeneratedRegex("(?<DimId>[a-zA-Z])\\((?<Val>.*)\\):(?<Inc>.*)")]
        private static partial Regex SubsetOldFormatRegex();

        #endregion Helper

        #region Static constants

        /// <summary> This class defines a subset of valid indices along one dimension. This is
        /// indicated by an image dimension and an index subset defining all valid values
        /// of this dimension </summary>
        public struct DimensionSubset
        {
            /// <summary> the dimension for which this subset applies </summary>
            public ImageDimension Dimension;

            /// <summary> the information regarding which indices for the given dimension are contained in this subset </summary>
            public DimensionIndexSubset IndexSubset;

            /// <summary> initializing constructor </summary>
            public DimensionSubset(ImageDimension dim, DimensionIndexSubset indexSubset)
            {
                Dimension = dim;
                IndexSubset = indexSubset;
            }

            /// <summary> initializing constructor for contiguous range of indices </summary>
            public DimensionSubset(ImageDimension dim, int start, int size)
            {
                Dimension = dim;
                IndexSubset = new DimensionIndexSubset();
                // The range covers start through start + size - 1. Example: start 3, size 4 gives
                // 3 to 6. A size of 0 or less makes the end smaller than start, and AddInterval
                // then swaps the two ends.
                IndexSubset.AddInterval( start, start + size - 1 );
            }
        }

        /// <summary>
        /// This class defines subsets of single indices or interval based indices.
        /// Both types can be mixed in these instances and therefore 
        /// provide a complete subset of indices within a dimension
        /// </summary>
        public partial class DimensionIndexSubset : ICloneable
        {
            #region Fields

            /// <summary>
            /// This member holds a list of distinct indexes for a given dimension.
            /// </summary>
            /// <seealso cref="AddDistinctIndex" />
            private List< int > distinctIndices = new List< int >(); 


            /// <summary>
            /// This member holds a list of intervals for a given dimension.
            /// </summary>
            /// <seealso cref="AddInterval" />
            private List< IntervalInfo > intervals = new List< IntervalInfo >();

     
            #endregion Fields

            #region Construction

            /// <summary> initializing constructor </summary>
            public DimensionIndexSubset()
            {
            }

            /// <summary> constructor initializing to a single index </summary>
            public DimensionIndexSubset(int index)
            {
                distinctIndices.Add(index);
            }

            #endregion Construction

            #region Properties

            /// <summary>  a string representation of the subset Information </summary>
            public string IndexSubsetString
            {
                get
                {
                    return ToString();
                }
            }

            /// <summary> the number of intervals in this subset </summary>
            public int Count
            {
                get
                {
                    return intervals.Count;
                }
            }

            /// <summary> the number of indexes in this subset </summary>
            public int IndexCount
            {
                get
                {
                    int count = 0;

                    foreach (var interval in Intervals)
                    {
                        count +=  interval.IndexCount;
                    }

                    return DistinctIndexes.Count + count;
                }
            }

            /// <summary> returns whether this subset is empty, i.e. there are no indexes in this subset </summary>
            public bool IsEmpty
            {
                get
                {
                    if (distinctIndices != null && distinctIndices.Count > 0)
                    {
                        return false;
                    }
                    if (intervals != null && intervals.Count > 0)
                    {
                        return false;
                    }
                    return true;
                }
            }


            /// <summary> all intervals contained in this subset </summary>
            public ReadOnlyCollection< IntervalInfo > Intervals
            {
                get
                {
                    return new ReadOnlyCollection< IntervalInfo >( intervals );
                }
            }

            /// <summary> all distinct indexes contained in this subset </summary>
            public ReadOnlyCollection< int > DistinctIndexes
            {
                get
                {
                    return new ReadOnlyCollection< int >(distinctIndices);
                }
            }

            #endregion Properties

            #region Creators

            /// <summary>
            /// This method parses the string representation of the 
            /// DimensionIndexSubset object and returns the actual
            /// object of it type.
            /// </summary>
            /// <param name="str">
            /// DimensionIndexSubset object in a string format.
            /// </param>
            /// <param name="indexingMode"> the indexing mode of the indices in str </param>
            /// <returns>
            /// Actual DimensionIndexSubset object is returned
            /// </returns>
            public static DimensionIndexSubset Parse(string str, IndexingMode indexingMode)
            {
                var parts = str.Split(',');
                string part = null;
                try
                {
                    var dimIndexSubset = new DimensionIndexSubset();

                    foreach (string p in parts)
                    {
                        part = p;
                        // Text split by commas. Each piece is either a single index or a
                        // "start-end[:inc]" interval. A piece the regex does not match adds
                        // nothing.
                        dimIndexSubset.ParsePart(p, ImageDimensionDefinitionRegex(), indexingMode);
                    }
                    return dimIndexSubset;
                }
                catch (Exception)
                {
                    // Any failure is rethrown as ArgumentException naming the last part attempted.
                    // The original exception is not kept as an inner exception.
                    throw new ArgumentException("Error in part at:" + part, "str");
                }
            }

            #endregion Creators

            #region Interface

            /// <summary> clear all information held by this subset </summary>
            public void Clear()
            {
                intervals.Clear();
                distinctIndices.Clear();
            }

            /// <summary>
            /// This method returns a copy of one DimensionIndexSubset object
            /// restricted to the given boundaries.
            /// If a restricted Subset doesn't exist, an empty
            /// DimensionIndexSubset object is returned.
            /// </summary>
            /// <returns> </returns>
            public DimensionIndexSubset Restrict(int min, int max)
            {
                 var subset = new DimensionIndexSubset();
                    
                    //distinct indices
                    if( null != DistinctIndexes )
                    {
                        foreach( int ind in DistinctIndexes )
                        {
                            if( ind >= min && ind <= max )
                            {
                                subset.AddDistinctIndex( ind );
                            }
                        }
                    }


                    //interval
                    if( null != Intervals )
                    {
                        foreach( IntervalInfo iInfo in Intervals )
                        {
                            // Clips the interval to [min, max]. Example: interval 0 to 20
                            // restricted to 5 to 10 becomes 5 to 10 with the same increment.
                            int newEnd = Math.Min( iInfo.End, max );
                            int newStart = Math.Max( iInfo.Start, min );
                            // An interval shrunk to a single point becomes a distinct index. An
                            // empty one, where newEnd < newStart, is dropped. Increment alignment
                            // is kept relative to the new start, so clipping a stepped interval at
                            // min can move which indices are valid.
                            if( newEnd > newStart )
                            {
                                subset.AddInterval( newStart,
                                                    newEnd, iInfo.Increment );
                            }
                            else if( newStart == newEnd )
                            {
                                subset.AddDistinctIndex( newStart );
                            }
                        }
                    }
                    
                return subset;
            }

            /// <summary>
            /// This method simply calls  ToString 
            /// </summary>
            /// <returns> Subset String. </returns>
            public override string ToString()
            {
                return ToString(IndexingMode.OneBased );
            }

            public bool IsSingleIndexSelectionType()
            {
                return distinctIndices.Count == 1 && intervals.Count == 0;
            }
            public bool IsSingleIntervalSelectionType()
            {
                return distinctIndices.Count == 0 && intervals.Count == 1;
            }

            /// <summary>
            /// This method returns the min valid index from the 
            /// DimensionIndexSubset object
            /// </summary>
            /// <returns> Returns the min valid index from the DimensionIndexSubset object.
            /// If no value exists then returns int.MinValue
            /// </returns>
            public int GetMinValidIndex()
            {
                if (distinctIndices.Count != 0 && intervals.Count == 0)
                {
                    // only single indices
                    return distinctIndices.Min();
                }
                if (distinctIndices.Count == 0 && intervals.Count != 0)
                {
                    // only intervals
                    return intervals.Min( i => i.Start );
                }
                if (distinctIndices.Count != 0 && intervals.Count != 0)
                {
                    // both
                    var mInter = intervals.Min( i => i.Start );
                    var mDist = distinctIndices.Min();
                    return Math.Min( mDist, mInter );
                }
                // int.MinValue signals an empty subset. HullQuader depends on this sentinel.
                return int.MinValue;
            }

            /// <summary>
            /// This method returns the max valid index from the 
            /// DimensionIndexSubset object
            /// </summary>
            /// <returns> Returns the max valid index from the DimensionIndexSubset object</returns>
            public int GetMaxValidIndex()
            {
                // Intervals add their last stepped index (RealEnd), not End. Example: 2-10:3
                // contributes 8. An open interval yields a value near int.MaxValue, which
                // HullQuader checks for.
                var x = distinctIndices.Concat(intervals.Select(i => i.RealEnd));
                if(!x.Any( ) )
                {
                    return int.MinValue;
                }
                return x.Max();
                
            }


            /// <summary>
            /// This method returns TRUE if the passed index is valid
            /// with in the DimensionIndexSubset object. i.e. lies in the 
            /// interval described by the subset info
            /// </summary>
            /// <values>
            /// Returns TRUE if the passed index is valid, else
            /// FALSE is returned.
            /// </values>
            public bool IsValidIndex(int index)
            {
                if (distinctIndices.Exists( i => i == index ))
                {
                    return true;
                }

                foreach (var interval in intervals)
                {
                    if (CheckInterval(interval, index))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// This method returns TRUE if every index between and including minIndex
            /// and maxIndex is valid. This check is done based on intervals and distinct indices being
            /// used in this subset
            /// </summary>
            /// <values>
            /// Returns TRUE if every index between and including minIndex
            /// and maxIndex is valid. This check is done based on intervals and distinct indices being
            /// used in this subset
            /// </values>
            public bool IsValidRange(int minIndex, int maxIndex)
            {
                // Checks each index one by one, so the cost grows with the width of the range. An
                // empty range (max < min) returns true.
                for (int index = minIndex; index <= maxIndex; index++)
                {
                    if (!distinctIndices.Contains(index))
                    {
                        if (!intervals.Any(i => CheckInterval(i, index)))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            ///  This method adds a distinct index to this subset.
            /// </summary>

            public DimensionIndexSubset AddDistinctIndex(int index)
            {
                if (distinctIndices == null)
                {
                    distinctIndices = new List<int>();
                }
                distinctIndices.Add(index);
                return this;
            }

            /// <summary>
            ///  This method adds an interval to this subset.
            /// </summary>

            public DimensionIndexSubset AddInterval(int start, int end, int increment = 1)
            {
                var intervalInfo = new IntervalInfo();
                // Start and end are ordered here, so every stored interval has Start <= End. The
                // increment is not checked here, and an increment of 0 or less would break the
                // modulo in CheckInterval and RealEnd.
                intervalInfo.Start = Math.Min( start, end );
                intervalInfo.End = Math.Max( start, end );
                intervalInfo.Increment = increment;

                intervals.Add(intervalInfo);

                return this;
            }

            /// <summary>
            /// This method returns the amount of valid indices in the given range
            /// </summary>
            /// <values>
            /// The amount of valid indices in the given range
            /// </values>
            public int CountItemsInRange(int start, int end)
            {
                if (end < start)
                {
                    return 0;
                }
                int count = 0;
                // Counts one index at a time across the range. The i <= end test alone never fails
                // when end is int.MaxValue, so the loop stops after checking end.
                for (int i = start; i <= end; i++)
                {
                    if (IsValidIndex(i))
                    {
                        count++;
                    }
                    if (i == end)
                    {
                        break;
                    }
                }
                return count;
            }

            /// <summary>
            /// This method returns an IEnumerable iterator for pairs of subset index and file index
            /// </summary>
            public IEnumerable<Tuple<int,int>> SubsetInfoIterator()
            {
                int subsetIndex = 0;
                int min = GetMinValidIndex();
                int max = GetMaxValidIndex();

                // Walks every index from min to max one at a time. The loop is unbounded in
                // practice for open-ended intervals, and stops after max because index <= max
                // alone always holds when max is int.MaxValue. The first value paired is the subset
                // position, and it counts only valid indices.
                for (int index = min; index <= max; index++)
                {
                    if( IsValidIndex( index ) )
                    {
                        yield return Tuple.Create( subsetIndex++, index );  
                    }
                    if (index == max)
                    {
                        break;
                    }
                }
            }

            /// <summary>
            /// This method converts the DimensionIndexSubset object to its equivalent
            /// string representation.
            /// </summary>
            /// <returns> String representation of the DimensionIndexSubset object
            /// </returns>
            public string ToString(IndexingMode indexingMode)
            {
                // Internal indices are zero-based. One-based output adds 1, so internal 0 prints
                // as "1".
                int offSet = indexingMode == IndexingMode.OneBased ? 1 : 0;

                var indInfo = new StringBuilder();

                foreach (var distinctIndex in distinctIndices)
                {
                    if (indInfo.Length > 0)
                    {
                        indInfo.Append(',');
                    }
                    // Distinct indices are always written before intervals, whatever order they
                    // were added in.
                    indInfo.AppendFormat(CultureInfo.InvariantCulture, "{0}", distinctIndex + offSet);
                }

                foreach (var interval in intervals)
                {
                    if (indInfo.Length > 0)
                    {
                        indInfo.Append(',');
                    }
                    // Sample interval info : 1-46:2
                    if (interval.Increment != 1)
                    {
                        // The end written out is RealEnd, so "2-10:3" (zero-based) comes back as
                        // "3-9:3" in one-based form. An open end is written as "*".
                        indInfo.AppendFormat(CultureInfo.InvariantCulture, "{0}-{1}:{2}"
                            , interval.Start + offSet
                            , (interval.End == int.MaxValue) 
                                ? "*" 
                                : (interval.RealEnd + offSet).ToString(CultureInfo.InvariantCulture)
                            , interval.Increment);
                    }

                    // Sample interval info : 1-46
                    else
                    {
                        // With increment 1, End equals RealEnd and is written directly.
                        indInfo.AppendFormat(CultureInfo.InvariantCulture, "{0}-{1}", interval.Start + offSet
                            , (interval.End == int.MaxValue) ? "*" : (interval.End + offSet).ToString(CultureInfo.InvariantCulture));
                    }
                }
                return indInfo.ToString();
            }

            public object Clone()
            {
                var obj = new DimensionIndexSubset();
                if (intervals != null)
                {
                    // Copying the lists is enough for a deep copy because IntervalInfo is a struct
                    // and the indices are ints.
                    obj.intervals = new List<IntervalInfo>(intervals);


                }
                if (distinctIndices != null)
                {
                    obj.distinctIndices = new List<int>(distinctIndices);
                }

                return obj;
            }

            #endregion Interface

            #region Helper

            /// <summary> This method parses the given single subset string into its values and adds
            /// it to the subset object.
            /// The string can either describe a single index or an interval. This is
            /// indicated by the syntax:
            /// value or start-end:increment
            /// </summary>
            /// <param name="str"></param>
            /// <param name="regex"> regex which evaluates if the string is valid SubsetInfo 
            /// syntax </param>
            ///  <param name="indexingMode"> the indexing mode used in the constructed strings </param>
            protected void ParsePart(string str, Regex regex, IndexingMode indexingMode)
            {
                int offset = indexingMode == IndexingMode.OneBased ? 1 : 0;

                Match m = regex.Match(str);
                // A Value match is a single index. The interval branch below runs only when no
                // single value matched on its own.
                if (m.Groups["Value"].Success)
                {
                    // fill values
                    int val = int.Parse(m.Groups["Value"].Value, CultureInfo.InvariantCulture);
                    // Values are stored zero-based internally. With one-based input, "1" is kept
                    // as 0.
                    AddDistinctIndex(val - offset);
                    return;
                }

                if (m.Groups["Start"].Success && m.Groups["End"].Success)
                {
                    var intervalInfo = new IntervalInfo();

                    // fill interval
                    intervalInfo.Start = int.Parse(m.Groups["Start"].Value, CultureInfo.InvariantCulture) - offset;

                    string endStr = m.Groups["End"].Value;
                    // "*" marks an open end. It is stored as int.MaxValue and written back as "*"
                    // by ToString.
                    if (0 == string.Compare( endStr, "*", StringComparison.Ordinal ))
                    {
                        intervalInfo.End = Int32.MaxValue;
                    }
                    else
                    {
                        // Only a concrete end is shifted by the offset. The open end keeps
                        // int.MaxValue exactly, so the open-end checks elsewhere still find it.
                        intervalInfo.End = int.Parse(m.Groups["End"].Value, CultureInfo.InvariantCulture) - offset;
                    }

                    if (m.Groups["Inc"].Success)
                    {
                        // int.Parse throws on an increment that overflows int. Parse turns that
                        // into an ArgumentException naming the failing part.
                        intervalInfo.Increment = int.Parse(m.Groups["Inc"].Value, CultureInfo.InvariantCulture);
                        // an increment below 1, e.g. "2-10:0", does not make sense
                        intervalInfo.Increment = Math.Max(intervalInfo.Increment, 1);
                    }
                    else
                    {
                        intervalInfo.Increment = 1;
                    }
                    // AddInterval swaps start and end when they are reversed, so "8-2" is kept as
                    // the interval 2 to 8.
                    AddInterval(intervalInfo.Start, intervalInfo.End, intervalInfo.Increment);
                }
            }

            /// <summary>
            /// This method checks if the index is valid in interval described in the passed
            /// interval info
            /// </summary>
            protected bool CheckInterval(IntervalInfo intervalInfo, int index)
            {
                if (index < intervalInfo.Start || index > intervalInfo.End)
                {
                    return false;
                }
                // An index is inside the interval only if it is a whole number of steps from
                // Start. Example: Start 2, Increment 3 accepts 5 and 8 but rejects 6.
                int val = index - intervalInfo.Start;
                if (val % intervalInfo.Increment == 0)
                {
                    return true;
                }
                return false;
            }

            #endregion Helper

            #region Reg expressions

            /// <summary>
            /// This method returns the compiled ImageDimensionDefinitionRegex regular expression
            /// </summary>
            /// <returns>
            /// Returns the compiled ImageDimensionDefinitionRegex regular expression 
            /// </returns>
            [GeneratedRegex("(?<Start>[+-]?\\d+)-(?<End>[+-]?\\d+|\\*)(:(?<Inc>\\d+))?|(?<Value>[+]?\\d+)")]
            private static partial Regex ImageDimensionDefinitionRegex();

            #endregion Reg expressions

            #region IndexInterval

            /// <summary>
            /// This structure holds subset index subset interval infos such as start, end and increment
            /// </summary>
            public struct IntervalInfo
            {
                /// <summary> first valid index within this subset interval </summary>
                public int Start;

                /// <summary> last valid index within this subset interval </summary>
                public int End;

                /// <summary> step with which indices advance within an interval </summary>
                public int Increment;

                /// <summary> last valid index for this interval </summary>
                public int RealEnd
                {
                    get
                    {
                        // Last index actually reached from Start in steps of Increment, at most
                        // End. Example: Start 2, End 10, Increment 3 gives 10 - (8 % 3) = 8, so
                        // the indices are 2, 5, 8. With an open end (End = int.MaxValue) and a
                        // negative Start, End - Start overflows.
                        return End - (End - Start) % Increment;
                    }
                }

                /// <summary> the number of indices contained in this subset index interval, i.e. end end interval determined by increment. </summary>
                public int IndexCount
                {
                    get
                    {
                        // Number of stepped indices from Start to RealEnd inclusive. Example:
                        // Start 2, RealEnd 8, Increment 3 gives 6 / 3 + 1 = 3.
                        return (RealEnd - Start) / Increment + 1;
                    }
                }
            }
            #endregion IndexInterval
        }
        #endregion Static constants
    }


    /// <summary>
    /// Plain settable holder for a transparency color and threshold direction. No ranges are
    /// enforced on the color values.
    /// </summary>
    public class TransparencyInfo
    {
        /// <summary>
        /// Gets or sets the transparency Red value of the color.
        /// </summary>
        public int Red { get; set; }

        /// <summary>
        /// Gets or sets the transparency Green value of the color.
        /// </summary>
        public int Green { get; set; }

        /// <summary>
        /// Gets or sets the transparency Blue value of the color.
        /// </summary>
        public int Blue { get; set; }

        /// <summary>
        /// Gets or sets whether the transparency is low threshold type or high
        /// </summary>
        public bool IsLowerThreshold { get; set; }
    }
    #endregion
}
