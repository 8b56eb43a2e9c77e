using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.analysis.preview
{
    /// <summary>
    /// Utility methods for creating previews.
    /// </summary>
    public static class PreviewUtils
    {
        /// <summary>
        /// Creates a new PreviewResult that contains the results of multiple PreviewResults
        /// rearranged in a single result.
        /// </summary>
        /// <param name="results">The input results</param>
        /// <param name="idPrefixes">prefixes for the layer ids of each input result</param>
        /// <param name="namePrefixes">prefixes for the layer names of each input result</param>
        /// <returns></returns>
        public static PreviewResult JoinResults(PreviewResult[] results, string[] idPrefixes, string[] namePrefixes)
        {
            // Layers from all inputs are flattened in input order, so the joined result lists the
            // layers of results[0] first, then results[1], and so on.
            var descriptions = new List<PreviewLayerDescription>();

            // One map per input from its original layer id to the prefixed id. Data and objects
            // are looked up by the original id, so the map is needed to store them under the new
            // one.
            var idMapping = new Dictionary<string, string>[idPrefixes.Length];
            // idPrefixes decides how many inputs are joined. namePrefixes and results must have at
            // least that many entries, or indexing throws.
            for (int i = 0; i < idPrefixes.Length; ++i)
            {
                string idPrefix = idPrefixes[i];
                string namePrefix = namePrefixes[i];

                idMapping[i] = new Dictionary<string, string>();
                foreach (var description in results[i].LayerDescriptions)
                {
                    var newDescription = WithPrefix(description, idPrefix, namePrefix);
                    descriptions.Add(newDescription);
                    // If two layers of one input share an id, the later one wins in the map,
                    // though both descriptions are kept.
                    idMapping[i][description.Id] = newDescription.Id;
                }
            }

            // Extent and type come from results[0] alone, so every input is assumed to share them.
            // An empty results array throws here.
            var result = new PreviewResult(descriptions.ToArray(), results[0].Extent, results[0].Type, false);
            // Warnings and errors of every input are kept, not only those of the joined inputs.
            result.Warnings.AddRange(results.SelectMany(result => result.Warnings));
            result.Errors.AddRange(results.SelectMany(result => result.Errors));

            for (int i = 0; i < idPrefixes.Length; ++i)
            {
                foreach (InputId channel in results[i].Channels)
                {
                    foreach (var description in results[i].LayerDescriptions)
                    {
                        float[,,] data;
                        // Only channel and layer pairs that actually hold data are copied. Missing
                        // combinations stay unset in the joined result.
                        if (results[i].TryGetData(channel, description.Id, out data))
                            result.SetData(channel, idMapping[i][description.Id], data);
                    }
                }

                foreach (PreviewLayerDescription description in results[i].LayerDescriptions)
                {
                    List<StorageObject> objects;
                    if (results[i].LayerObjects.TryGetValue(description.Id, out objects))
                    {
                        // The object list is shared by reference with the input result, not
                        // copied.
                        result.LayerObjects[idMapping[i][description.Id]] = objects;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Joins layer descriptions of multiple results into a single array, with modified Ids and Names.
        /// </summary>
        /// <param name="previewLayers">The per-result layer descriptions</param>
        /// <param name="idPrefixes">prefixes for the layer ids of each input result</param>
        /// <param name="namePrefixes">prefixes for the layer names of each input result</param>
        /// <returns></returns>
        public static PreviewLayerDescription[] JoinDescriptions(PreviewLayerDescription[][] previewLayers, string[] idPrefixes, string[] namePrefixes)
        {
            var descriptions = new List<PreviewLayerDescription>();
            for (int i = 0; i < idPrefixes.Length; ++i)
            {
                string prefix = idPrefixes[i];
                string name = namePrefixes[i];
                foreach (PreviewLayerDescription description in previewLayers[i])
                {
                    descriptions.Add(WithPrefix(description, prefix, name));
                }
            }

            return descriptions.ToArray();
        }

        /// <summary>
        /// Id and name get their prefixes; the other fields are passed through unchanged. Distinct
        /// prefixes keep ids from colliding across inputs.
        /// </summary>
        static PreviewLayerDescription WithPrefix(PreviewLayerDescription layer, string idPrefix, string namePrefix)
        {
            return new PreviewLayerDescription
            {
                Id = idPrefix + layer.Id,
                Name = namePrefix + layer.Name,
                Description = layer.Description,
                Type = layer.Type,
                AdditionalInformation = layer.AdditionalInformation
            };
        }

        /// <summary>
        /// Create two Extent objects that cover the extent represented by the inputExtent object and conform to the requested preview, where
        /// the result keeps the pixel dimensions that are smaller or equal to the PreviewResolution specified in the previewRequest.
        /// An Extent's CroppedBounds represents the bounds from which to get input data for the preview.
        /// The first output extent is zoomed according to the previewRequest's PreviewResolution and does not (!) correctly represent the size or the pixel size
        /// of the preview.
        /// The second output extent is as small or larger than the first one, but does represent the size and resolution of the preview.
        /// The zoomedExtent can be used to perform actual pixel-wise operations on an zoomed input storage.
        /// The previewExtent only represents the extent of the preview and does not allow actual performance of pixel-wise-operations.
        /// </summary>
        /// <param name="inputExtent">Extent of the preview's input</param>
        /// <param name="previewRequest">preview request</param>
        /// <param name="zoomedExtent">Extent that describes the input extent, but zoomed according for the requested preview</param>
        /// <param name="previewExtent">Extent that describes the preview region as input extent with a different PixelSize and CroppedBounds</param>
        public static void CreateZoomedPreviewExtents(Extent inputExtent, PreviewRequest previewRequest, out Extent zoomedExtent, out Extent previewExtent)
        {
            zoomedExtent = inputExtent.Clone();

            Bounds4D completeBounds = inputExtent.CompleteBounds;
            Bounds4D croppedBounds = inputExtent.CroppedBounds;

            Bounds4D resolutionBounds = previewRequest.DesiredResolution;
            Bounds4D outputBounds = previewRequest.PreviewBounds;

            // Any AccuracyInZ in (0, 0.5] caps the xy scale at 0.5. Zero, negatives and values
            // above 0.5 leave it at 1.
            double accuracyInZ = previewRequest.AccuracyInZ > 0 && previewRequest.AccuracyInZ <= 0.5 ? 0.5 : 1;

            // The larger of the two ratios is taken so that neither axis falls below the desired
            // resolution. For example, resolution 256x128 over bounds 1024x1024 gives 0.25.
            double minScaleXY = System.Math.Max((double)resolutionBounds.SizeX / outputBounds.SizeX, (double)resolutionBounds.SizeY / outputBounds.SizeY);
            // z is only ever shrunk, never enlarged. With a 0.5 cap, xy 0.8 becomes 0.5, while 2.5
            // times 0.5 is at least 1, so it becomes 1.
            double minScaleZ = System.Math.Min(1.0, (double)resolutionBounds.SizeZ / outputBounds.SizeZ);

            // if x-y-upscaling with maximum factor 1 -> scale with minimum factor (upscaling for smaller scaleXY)
            if (minScaleXY * accuracyInZ >= 1)
                minScaleXY = 1;
            else
                minScaleXY = System.Math.Min(minScaleXY, accuracyInZ);

            // With no reduction on any axis, both output extents keep the input's bounds and pixel
            // size.
            if (minScaleXY < 1 || minScaleZ < 1)
            {
                completeBounds = Bounds4D.Scale(completeBounds, minScaleXY, minScaleXY, minScaleZ);
                croppedBounds = Bounds4D.Scale(croppedBounds, minScaleXY, minScaleXY, minScaleZ);

                outputBounds = Bounds4D.Scale(outputBounds, minScaleXY, minScaleXY, minScaleZ);

                // Factors are taken from the sizes after scaling rather than from minScaleXY, so
                // rounding in Bounds4D.Scale is reflected in the pixel size. minScaleZ is reused
                // to hold the real z factor.
                var zoomFactorX = (double)completeBounds.SizeX / inputExtent.CompleteBounds.SizeX;
                var zoomFactorY = (double)completeBounds.SizeY / inputExtent.CompleteBounds.SizeY;
                minScaleZ = (double)completeBounds.SizeZ / inputExtent.CompleteBounds.SizeZ;

                zoomedExtent.CompleteBounds = completeBounds;
                zoomedExtent.CroppedBounds = croppedBounds;
                // Pixel size grows by the inverse factor. For example, 0.2 at a factor of 0.5
                // becomes 0.4, so the physical size stays the same.
                zoomedExtent.PixelSize = new PixelSize(inputExtent.PixelSize.X / zoomFactorX,
                                                       inputExtent.PixelSize.Y / zoomFactorY,
                                                       inputExtent.PixelSize.Z / minScaleZ);
            }

            // Cloned after the zoom, so the preview extent shares the zoomed pixel size, with only
            // its cropped bounds replaced by the scaled preview bounds.
            previewExtent = zoomedExtent.Clone();
            previewExtent.CroppedBounds = outputBounds;
        }

        /// <summary>
        /// Creates a new zoomed voxel storage for the preview input from the inputStorage and the previewRequest. See <see cref="CreateZoomedPreviewExtents"/> for details.
        /// </summary>
        /// <param name="inputStorage">the input storage</param>
        /// <param name="previewRequest">preview request</param>
        /// <param name="zoomedStorage">the created new zoomed voxel storage</param>
        /// <param name="previewExtent">Extent that describes the preview region</param>
        public static void CreateZoomedPreviewInput(VoxelStorage inputStorage, PreviewRequest previewRequest, out ZoomedVoxelStorage zoomedStorage, out Extent previewExtent)
        {
            Extent zoomedExtent;
            CreateZoomedPreviewExtents(inputStorage.Extent, previewRequest, out zoomedExtent, out previewExtent);

            zoomedStorage = StorageFactory.CreateZoomedVoxelStorage(inputStorage, zoomedExtent);
        }

        public static Bounds4D GetBoundsToPreview(VoxelStorage storage, IEnumerable<ChannelIdentifierWithComponent> channels)
        {
            return GetBoundsToPreview(storage, channels.Select(c => c.Channel));
        }

        /// <summary>
        /// Returns the bounds that should be used for the calculation of a preview.
        /// </summary>
        /// <param name="channels">Input channels</param>
        /// <returns>Bounds as described</returns>
        public static Bounds4D GetBoundsToPreview(VoxelStorage storage, IEnumerable<ChannelIdentifier> channels)
        {
            // Reads global preferences on each call, so a change applies to the next preview.
            if (AnalysisPreferences.Get().PreviewCropToInputRoI)
                return storage.Extent.CroppedBounds;
            else
                return VoxelStorageUtil.GetUsableDataBoundsForChannels(storage, channels);
        }

        /// <summary>
        /// Checks that the given preview bounds are not too small. If the bounds are too small, adds errors to the previewResult and returns false.
        /// </summary>
        /// <param name="bounds">Bounds to check</param>
        /// <param name="previewResult">previewResult -> The function may write errors to the errors property</param>
        /// <returns>True if previewResults safe to calculate,
        /// false if previewResult not safe to calculate (See previewResult.Errors for more information).</returns>
        public static bool SafeToCalculate(Bounds4D bounds, PreviewResult previewResult)
        {
            // assure that bounds is not too small
            if (bounds.SizeX < 4 || bounds.SizeY < 4)
            {
                previewResult.Errors.Add("Cannot calculate preview, enlarge preview bounds.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates an input voxel storage that can be used for performing pixel-wise operations and
        /// an extent that restricts the input region to the previewBounds.
        /// </summary>
        /// <param name="inputStorage">storage to preview</param>
        /// <param name="previewRequest">preview request</param>
        /// <param name="croppableStorage">croppable input storage</param>
        /// <param name="previewExtent">extent that describes the resolution of previews inputSource</param>
        public static void CreatePreviewInput(VoxelStorage inputStorage, PreviewRequest previewRequest, out ZoomedVoxelStorage croppableStorage, out Extent previewExtent)
        {
            previewExtent = inputStorage.Extent.Clone();
            previewExtent.CroppedBounds = previewRequest.PreviewBounds;

            // No zoom is applied; the storage is wrapped with a clone of the unchanged extent so
            // it can be cropped without touching the input's extent.
            croppableStorage = StorageFactory.CreateZoomedVoxelStorage(inputStorage, inputStorage.Extent.Clone());
        }

        public static void RestrictToAccuracy(ZoomedVoxelStorage zoomedStorage, PreviewRequest previewRequest, Extent previewExtent, System.Func<int> GetKernelSizeInZ)
        {
            // A 3D preview keeps the full z range.
            if (previewRequest.Provide3DPreview)
                return;

            var kernelSizeInZ = GetKernelSizeInZ();
            if (kernelSizeInZ <= 0)
                return;

            // The z margin is the kernel size scaled by accuracy and truncated. For example,
            // kernel 7 at accuracy 0.5 gives 3 planes on each side.
            int fillZ = (int)(kernelSizeInZ * previewRequest.AccuracyInZ);
            int minZ = previewExtent.CroppedBounds.Z1 - fillZ;
            int maxZ = previewExtent.CroppedBounds.Z2 + fillZ;

            Bounds4D usableZ = VoxelStorageUtil.GetUsableDataBoundsForChannels(zoomedStorage, zoomedStorage.Extent.Channels);
            // If the padded range misses the usable data entirely, the storage is left
            // unrestricted instead of being given empty bounds.
            if (maxZ < usableZ.Z1 || usableZ.Z2 < minZ)
                return;

            usableZ.Z1 = System.Math.Max(minZ, usableZ.Z1);
            usableZ.Z2 = System.Math.Min(maxZ, usableZ.Z2);
            zoomedStorage.MaxUsableBounds = usableZ;
        }
    }
}
