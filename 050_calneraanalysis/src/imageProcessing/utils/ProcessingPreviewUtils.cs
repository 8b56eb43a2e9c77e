/*
 * Connects processing output to the preview. The description helpers map intermediate layer
 * descriptions to preview layer descriptions: they copy id, name and description and translate the
 * layer type. Two WriteIntoPreviewBlock overloads copy the part of a source block that overlaps
 * the result's cropped bounds into the preview data for one channel and layer. One reads per-layer
 * intermediate buffers; the other reads a processing block as average gray values.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using calnera.processing.data;
using System;
using System.Linq;

namespace calnera.analysis.imageProcessing.utils
{
    public static class ProcessingPreviewUtils
    {
        public static PreviewLayerDescription[] ToAnalysisDescriptions(this IntermediateLayerDescription[] descriptions)
        {
            // A null array stays null instead of becoming an empty array.
            if (descriptions is null)
                return null;

            return descriptions.Select(desc => ToAnalysisDescription(desc)).ToArray();
        }

        public static PreviewLayerDescription ToAnalysisDescription(IntermediateLayerDescription desc)
        {
            return new PreviewLayerDescription()
            {
                Id = desc.Id,
                Name = desc.Name,
                Description = desc.Description,
                Type = ToAnalysisType(desc.Type)
            };
        }

        /// <summary>
        /// Distance, converted distance and new intensity all map to Contrast, so the mapping
        /// cannot be reversed. A layer type without a case here throws.
        /// </summary>
        private static PreviewLayerType ToAnalysisType(IntermediateLayerType type)
        {
            switch (type)
            {
                case IntermediateLayerType.Intensity:
                    return PreviewLayerType.Z;
                case IntermediateLayerType.Binary:
                    return PreviewLayerType.Thresholded;
                case IntermediateLayerType.Distance:
                    return PreviewLayerType.Contrast;
                case IntermediateLayerType.Label:
                    return PreviewLayerType.Segments;
                case IntermediateLayerType.ConvertedDistance:
                    return PreviewLayerType.Contrast;
                case IntermediateLayerType.NewIntensity:
                    return PreviewLayerType.Contrast;
                default:
                    throw new NotImplementedException("Unknown preview type: " + type.ToString());
            }
        }

        public static void WriteIntoPreviewBlock(PreviewResult result, ChannelIdentifier channel,
            PreviewLayerDescription[] previewLayers,
            IntermediateBlock source, IProgressMonitor monitor)
        {
            // Layer i of previewLayers is paired with buffer row i of source.Buffers, so both must
            // be in the same order. Layers for which the result holds no data are skipped.
            for (int c = previewLayers.Length, i = 0; i < c; i++)
            {
                if (result.TryGetData(channel, previewLayers[i].Id, out var dest))
                {
                    // The loops run over the intersection of the cropped bounds and the source
                    // bounds in absolute coordinates, while zo, yo and xo are offsets from the
                    // cropped origin into dest. For example, cropped Z1 = 10 and source Z1 = 12
                    // start at z = 12, zo = 2. If the boxes do not overlap, the bodies never run.
                    for (int z = Math.Max(result.Extent.CroppedBounds.Z1, source.Bounds.Z1), zo = z - result.Extent.CroppedBounds.Z1; z <= Math.Min(result.Extent.CroppedBounds.Z2, source.Bounds.Z2); z++, zo++)
                    {
                        for (int y = Math.Max(result.Extent.CroppedBounds.Y1, source.Bounds.Y1), yo = y - result.Extent.CroppedBounds.Y1; y <= Math.Min(result.Extent.CroppedBounds.Y2, source.Bounds.Y2); y++, yo++)
                        {
                            // The source index is found once per row at the first overlapping x
                            // and then advanced with x, which assumes consecutive x values sit
                            // next to each other in the buffer.
                            int index = source.Bounds.Index(Math.Max(result.Extent.CroppedBounds.X1, source.Bounds.X1), y, z);

                            for (int x = Math.Max(result.Extent.CroppedBounds.X1, source.Bounds.X1), xo = x - result.Extent.CroppedBounds.X1; x <= Math.Min(result.Extent.CroppedBounds.X2, source.Bounds.X2); x++, index++, xo++)
                            {
                                dest[xo, yo, zo] = source.Buffers[i, index];
                            }
                        }
                    }
                }
            }
        }

        public static void WriteIntoPreviewBlock(PreviewResult result, ChannelIdentifier channel,
            PreviewLayerDescription previewLayer,
            ProcessingBlock source, IProgressMonitor monitor)
        {
            // If the result has no data for this channel and layer, there is nothing to write.
            if (!result.TryGetData(channel, previewLayer.Id, out var dest))
                return;


            // The accessor reads every pixel as an average gray value whatever the source pixel
            // type. Init must run before any GetValue, and the accessor is disposed when the copy
            // ends.
            using (var accessor = ManagedPixelDataAccessor.CreateAccessor(source.Type, PixelDataAccess.AverageGrayValue))
            {
                accessor.Init(source.Buffer);
                for (int z = Math.Max(result.Extent.CroppedBounds.Z1, source.Bounds.Z1), zo = z - result.Extent.CroppedBounds.Z1;
                    z <= Math.Min(result.Extent.CroppedBounds.Z2, source.Bounds.Z2); z++, zo++)
                {
                    for (int y = Math.Max(result.Extent.CroppedBounds.Y1, source.Bounds.Y1), yo = y - result.Extent.CroppedBounds.Y1; 
                        y <= Math.Min(result.Extent.CroppedBounds.Y2, source.Bounds.Y2); y++, yo++)
                    {
                        var si = source.Bounds.Index(Math.Max(result.Extent.CroppedBounds.X1, source.Bounds.X1), y, z);
                        for (int x = Math.Max(result.Extent.CroppedBounds.X1, source.Bounds.X1), xo = x - result.Extent.CroppedBounds.X1; 
                            x <= Math.Min(result.Extent.CroppedBounds.X2, source.Bounds.X2); x++, si++, xo++)
                        {                            
                            // Values are narrowed to float for the preview data.
                            dest[xo, yo, zo] = (float)accessor.GetValue(si);
                        }
                    }
                }
            }
        }
    }
}
