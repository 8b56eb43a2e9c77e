/*
 * Rebuilds the metadata of one image after a subset so that it matches the retained part of
 * another image's metadata. FilterSubsetMetadata is the entry point: for each requested dimension
 * whose bounds differ between the two images, it turns the SubsetInfo restriction into an
 * ascending, duplicate-free index list. It then calls Filter, which sends channels to FilterC and
 * every other supported dimension through the DimensionFilters table. Each per-dimension filter
 * clears the target collection and refills it from the source, either by copying entries at the
 * kept indices or by recomputing positions relative to the first kept index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Metadata;
using Zenlelio.Micro.Imaging.View;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Provides extension methods for filtering and subsetting imaging metadata in response to changes in image subsetting or dimension selection.
    /// </summary>
    public static class MetadataSubset
    {
        /// <summary>
        /// The signature shared by the non-channel filters: the target dimensions, the source
        /// dimensions and the source indices to keep.
        /// </summary>
        private delegate void FilterDimensionMetadata(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indicesKept);
        /// <summary>
        /// Dimensions missing from this table, and C, which is handled separately, are ignored by
        /// Filter.
        /// </summary>
        private static readonly IDictionary<ImageDimension, FilterDimensionMetadata> DimensionFilters = new Dictionary<ImageDimension, FilterDimensionMetadata>
        {
            { ImageDimension.V, FilterV },
            { ImageDimension.Z, FilterZ },
            { ImageDimension.T, FilterT },
            { ImageDimension.R, FilterR },
            { ImageDimension.H, FilterH },
            { ImageDimension.S, FilterS },
        };

        /////////////////////
        // Dimension Reindex
        /////////////////////
        public static void Filter(this ImageMetadataStore thisMetadata, ImageMetadataStore otherMetadata, ImageDimension dimension, int[] indicesKept)
        {
            DimensionsMetadata thisDimensions = thisMetadata.Information.Image.Dimensions;
            DimensionsMetadata otherDimensions = otherMetadata.Information.Image.Dimensions;
            // Channels need the whole stores rather than just the dimensions, because processing,
            // track and display-setting metadata are indexed per channel too.
            if (dimension == ImageDimension.C)
            {
                FilterC(thisMetadata, otherMetadata, thisDimensions, otherDimensions, indicesKept);
                return;
            }
            // Dimensions without an entry here leave the metadata untouched, with no error.
            if (DimensionFilters.TryGetValue(dimension, out var filterDimensionMetadata))
            {
                filterDimensionMetadata(thisDimensions, otherDimensions, indicesKept);
            }
        }

        private static void FilterV(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            // Without views in the source, the target views are kept as they are.
            if (otherDimensions.HasV && otherDimensions.V.HasViews)
            {
                var views = thisDimensions.V.Views;
                var otherViews = otherDimensions.V.Views;
                // The list is rebuilt from scratch, so its order follows the order of indices.
                views.Clear();
                foreach (int index in indices)
                {
                    // Indices outside the source list are skipped without an error, so the result
                    // can be shorter than indices.
                    if (index >= 0 && index < otherViews.Count)
                    {
                        var view = otherViews[index].Clone();
                        // Views are renumbered densely from zero; for example, indices [1, 3]
                        // yield two views with Index 0 and 1.
                        view.Index = views.Count;
                        views.Add(view);
                    }
                }
            }
        }

        private static void FilterC(ImageMetadataStore thisMetadata, ImageMetadataStore otherMetadata, DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            // Image Channels
            if (otherMetadata.Information.HasProcessing)
            {
                ProcessingMetadata processing = thisMetadata.Information.Processing;
                ProcessingMetadata otherProcessing = otherMetadata.Information.Processing;

                // PSF channels are copied at the kept indices; if the source has none, the
                // target's are cleared so that stale entries cannot outnumber the image channels.
                if (otherProcessing.HasPSF && otherProcessing.PSF.HasChannels)
                {
                    var channels = processing.PSF.Channels;
                    var otherChannels = otherProcessing.PSF.Channels;

                    channels.Clear();
                    foreach (int index in indices)
                    {
                        if (index >= 0 && index < otherChannels.Count)
                        {
                            var channel = otherChannels[index].Clone();
                            channels.Add(channel);
                        }
                    }
                }
                else if (processing.HasPSF && processing.PSF.HasChannels)
                {
                    processing.PSF.Channels.Clear();
                }
                // Unlike PSF, a source without structured illumination leaves the target's
                // structured-illumination channels unchanged.
                if (otherProcessing.HasStructuredIllumination)
                {
                    var structuredIllumination = processing.StructuredIllumination;
                    var otherStructuredIllumination = otherProcessing.StructuredIllumination;

                    structuredIllumination.Channels.Clear();

                    foreach (int index in indices)
                    {
                        if (index >= 0 && index < otherStructuredIllumination.Channels.Count)
                        {
                            // The clone is cast back to the channel type before being added to the
                            // typed collection.
                            var channel = (ProcessingStructuredIlluminationChannelMetadata)otherStructuredIllumination.Channels[index].Clone();
                            structuredIllumination.Channels.Add(channel);
                        }
                    }
                }
            }

            // Dimension channels are copied in index order without renumbering, and out-of-range
            // indices are dropped.
            if (otherDimensions.HasChannels)
            {
                var channels = thisDimensions.Channels;
                var otherChannels = otherDimensions.Channels;
                channels.Clear();
                foreach (int index in indices)
                {
                    if (index >= 0 && index < otherChannels.Count)
                    {
                        var channel = otherChannels[index].Clone();
                        channels.Add(channel);
                    }
                }
            }
            else if (thisDimensions.HasChannels)
            {
                thisDimensions.Channels.Clear();
            }

            // Tracks
            if (otherDimensions.HasTracks)
            {
                // This block must run after the dimension channels have been rebuilt, because each
                // track's channel references are cleaned against thisDimensions.
                var tracks = thisDimensions.Tracks;
                var otherTracks = otherDimensions.Tracks;
                tracks.Clear();
                // Every source track is considered, not only those at the kept indices, since
                // tracks are matched through their channel references.
                foreach (var track in otherTracks)
                {
                    var clonedTrack = track.Clone();
                    clonedTrack.CleanChannelRefs(thisDimensions);
                    // A track whose channels were all removed by the subset is dropped entirely.
                    if (clonedTrack.HasChannelRefs) //only include tracks that have some channels left
                    {
                        tracks.Add(clonedTrack);
                    }
                }
            }
            else if (thisDimensions.HasTracks)
            {
                thisDimensions.Tracks.Clear();
            }

            // Display Setting
            if (otherMetadata.HasDisplaySetting)
            {
                // Display channels are filtered with the same indices as the dimension channels,
                // which keeps the two lists aligned position by position.
                var channels = thisMetadata.DisplaySetting.Channels;
                var otherChannels = otherMetadata.DisplaySetting.Channels;
                channels.Clear();
                foreach (int index in indices)
                {
                    if (index >= 0 && index < otherChannels.Count)
                    {
                        var channel = otherChannels[index].Clone();
                        channels.Add(channel);
                    }
                }
            }
            else
            {
                // Without source display settings, the target's display channels are emptied
                // rather than left stale.
                if (thisMetadata.HasDisplaySetting)
                {
                    thisMetadata.DisplaySetting.Channels.Clear();
                }
            }
        }

        private static void FilterS(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasS && otherDimensions.S.HasScenes)
            {
                var thisS = thisDimensions.S;
                var otherS = otherDimensions.S;
                thisS.Clear();
                // Indices for which Find returns null are skipped; the scene objects found are
                // re-indexed and added without a Clone call.
                foreach (var scene in indices.Select(i => otherS.Scenes.Find(i)))
                {
                    if (scene != null)
                    {
                        // Scenes are renumbered densely in the order of indices.
                        scene.Index = thisS.Scenes.Count;
                        thisS.Scenes.Add(scene);
                    }
                }
            }
        }

        private static void FilterH(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasH && otherDimensions.H.HasValidData)
            {
                var thisH = thisDimensions.H;
                var otherH = otherDimensions.H;

                // If any phase comes back NaN, the target H data is left completely unchanged
                // rather than partly updated.
                var positions = indices.Select(otherH.GetPhase).ToList();
                if (!positions.Any(double.IsNaN))
                {
                    thisH.Clear();
                    thisH.Positions.List.SetValues(positions);
                }
            }
        }

        private static void FilterR(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasR && otherDimensions.R.HasValidData)
            {
                var thisR = thisDimensions.R;
                var otherR = otherDimensions.R;

                if (indices.Length > 0)
                {
                    // Positions are stored relative to the first kept index. For example, absolute
                    // positions 10.0 and 14.0 at indices [2, 4] give a StartPosition of 10.0 and
                    // positions [0, 4].
                    double firstPosition = otherR.GetAbsolutePosition(indices[0]);
                    var positions = indices.Select(z => otherR.GetAbsolutePosition(z) - firstPosition).ToList();

                    // A NaN start or NaN position leaves the target R data untouched.
                    if (!double.IsNaN(firstPosition) && !positions.Any(double.IsNaN))
                    {
                        thisR.Clear();
                        // The target is cleared first, so the start position and the relative list
                        // are written into an empty dimension.
                        thisR.StartPosition = firstPosition;
                        thisR.Positions.List.SetValues(positions);
                    }
                }
            }
        }

        private static void FilterT(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasT && otherDimensions.T.HasValidData)
            {
                var thisT = thisDimensions.T;
                var otherT = otherDimensions.T;
                
                if (indices.Length > 0)
                {
                    // DateTime.MinValue is treated as a missing timestamp; in that case the target
                    // T data is not modified.
                    DateTime firstPosition = otherT.GetDateTime(indices[0]);
                    if (firstPosition != DateTime.MinValue)
                    {
                        thisT.Clear();
                        // Offsets are in seconds from the first kept time point; times t and t +
                        // 30 s give positions [0, 30].
                        var positions = indices.Select(z => (otherT.GetDateTime(z) - firstPosition).TotalSeconds).ToList();
                        thisT.StartTime = firstPosition;
                        thisT.Positions.List.SetValues(positions);
                    }
                }
            }
        }

        private static void FilterZ(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasZ && otherDimensions.Z.HasValidData)
            {
                var thisZ = thisDimensions.Z;
                var otherZ = otherDimensions.Z;


                // Multi-view Z positions are not subset here, so the target Z data stays as it
                // was.
                if (indices.Length > 0 && !otherZ.Positions.HasMultiView)
                {
                    double firstPosition = otherZ.GetAbsolutePosition(indices[0]);
                    var positions = indices.Select(z => otherZ.GetAbsolutePosition(z) - firstPosition).ToList();

                    if (!double.IsNaN(firstPosition) && !positions.Any(double.IsNaN))
                    {
                        thisZ.Clear();
                        thisZ.StartPosition = firstPosition;
                        // Handedness and axis direction are copied because Clear resets the
                        // target.
                        thisZ.XyzHandedness = otherZ.XyzHandedness;
                        thisZ.ZAxisDirection = otherZ.ZAxisDirection;
                        // Shear is copied only when the source defines it.
                        if (otherZ.HasZAxisShear)
                        {
                            thisZ.ZAxisShear = otherZ.ZAxisShear;
                        }
                        // The relative list is set last, after the start position and axis
                        // settings.
                        thisZ.Positions.List.SetValues(positions);
                    }
                }
            }
        }


        /////////////////////
        // Subset Reindex
        /////////////////////

        private static ImageMetadataStore InternalGetMetadata(this IImage thisIImage)
        {
            // Only ImageDocument and ImageAccessor carry a metadata store; any other IImage throws
            // InvalidOperationException.
            if (thisIImage is ImageDocument)
            {
                return ((ImageDocument)thisIImage).Metadata;
            }
            else if (thisIImage is ImageAccessor)
            {
                return ((ImageAccessor)thisIImage).Metadata;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Removes duplicates in first-seen order, then sorts ascending; for example, {3, 1, 3, 0}
        /// becomes [0, 1, 3].
        /// </summary>
        private static int[] RemoveRedundantIndices(ICollection<int> indices)
        {
            var list = new List<int>();
            foreach (var index in indices)
            {
                if (!list.Contains(index))
                {
                    list.Add(index);
                }
            }
            list.Sort();
            return list.ToArray();
        }

        /// <summary>
        /// Filters and subsets imaging metadata based on the specified subset information and dimensions, updating this document's metadata to match the subset of another document.
        /// </summary>
        /// <remarks>This method synchronizes this document's metadata with that of another document when a subset is applied, ensuring consistency across filtered images. Only the specified dimensions are considered during the subsetting process. The method updates relevant channel, dimension and display metadata to reflect the subset operation.</remarks>
        /// <param name="subsetInfo">Information about the subset, including the mapping of dimension indices to retain during filtering. Cannot be null.</param>
        /// <param name="dimensions">An array of image dimensions for which subsetting should be applied. Only metadata for these dimensions will be updated. Cannot be null.</param>
        public static void FilterSubsetMetadata(this IImage thisIImage, IImage otherIImage, SubsetInfo subsetInfo, ImageDimension[] dimensions)
        {
            SubsetBounds bounds = thisIImage.Bounds.Clone();
            ImageMetadataStore metadata = InternalGetMetadata(thisIImage);

            SubsetBounds otherBounds = otherIImage.Bounds.Clone();
            // The filters read from this clone, while metadata is the live store of thisIImage and
            // is modified in place.
            ImageMetadataStore otherMetadata = InternalGetMetadata(otherIImage).Clone();
            foreach (var dimension in dimensions)
            {
                // A dimension whose size and start are equal in both bounds was not subset, so its
                // metadata is skipped.
                if (bounds.GetSize(dimension) != otherBounds.GetSize(dimension) ||
                    bounds.GetStart(dimension) != otherBounds.GetStart(dimension)) //only filter if this wasn't the case before
                {
                    // Dimensions with no restriction in subsetInfo are left unchanged.
                    var dimensionIndexRestriction = subsetInfo.FindIndexInfo(dimension);
                    if (dimensionIndexRestriction != null)
                    {
                        // Distinct indexes take precedence; intervals are used only when no
                        // distinct indexes are given.
                        if (dimensionIndexRestriction.DistinctIndexes.Count > 0)
                        {
                            metadata.Filter(otherMetadata, dimension, RemoveRedundantIndices(dimensionIndexRestriction.DistinctIndexes));
                        }
                        else if (dimensionIndexRestriction.Intervals.Count > 0)
                        {
                            List<int> list = new List<int>();
                            foreach (var interval in dimensionIndexRestriction.Intervals)
                            {
                                // Intervals are inclusive of End and step by Increment; Start 0,
                                // End 6 and Increment 3 yield 0, 3 and 6.
                                for (int idx = interval.Start; idx <= interval.End; idx += interval.Increment)
                                {
                                    list.Add(idx);
                                }
                            }
                            // Overlapping intervals may produce repeats, which are removed before
                            // filtering.
                            metadata.Filter(otherMetadata, dimension, RemoveRedundantIndices(list));
                        }
                    }
                }
            }
        }

    }
}
