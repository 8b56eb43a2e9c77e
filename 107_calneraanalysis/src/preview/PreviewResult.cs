/*
 * Holds the output of a preview run: the layer descriptions, the extent they cover, one float
 * volume per channel and voxel layer, and one list of storage objects per object layer. The
 * constructors create these containers up front. Callers then fill or replace volumes with
 * SetData, read them with TryGetData, zero them with ClearLayers and add objects to the lists in
 * LayerObjects. Warnings and Errors collect messages, which MissingChannelInput uses to return a
 * result that carries only an error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.analysis.preview
{
    /// <summary>
    /// Defines the type of computation to produce previews. <see cref="ImageToImage"/> will forward pass an input volume
    /// <see cref="ImageToObject"/> will produce objects as a final output
    /// </summary>
    public enum PreviewType
    {
        ExtentFilter,
        ChannelFilter,
        ImageToImage,
        ImageToObject,
        ObjectToObject
    }

    public class PreviewResult
    {
        // just for tagging the analysis-preview-filter-layers 
        public static string FilteredPreviewTag = "Preview-Filter";

        public PreviewResult(PreviewLayerDescription[] layers, Extent extent, PreviewType type, bool initVoxelLayers)
        {
            Extent = extent;
            Type = type;
            // A null layer array becomes empty, so the layer loops below run zero times and no
            // buffers or object lists are created.
            LayerDescriptions = layers ?? Array.Empty<PreviewLayerDescription>();
            var buffers =
                new Dictionary<InputId, Dictionary<string, float[,,]>>();
            this.LayerObjects = new Dictionary<string, List<StorageObject>>();
            if (initVoxelLayers)
            {
                // Each channel of the extent gets its own set of zero-filled volumes, one per
                // voxel layer, sized from the cropped bounds; a 64×64×10 crop gives 40,960 floats
                // per volume.
                foreach (ChannelIdentifier channel in extent.Channels)
                {
                    
                    var previewBuffers = new Dictionary<string, float[,,]>();
                    foreach (var layer in LayerDescriptions.Where(layer => layer.Type.IsVoxelLayer()))
                    {
                        previewBuffers[layer.Id] = new float[extent.CroppedBounds.SizeX, extent.CroppedBounds.SizeY,
                            extent.CroppedBounds.SizeZ];
                    }

                    buffers[channel] = previewBuffers;
                }
            }
            // Object lists are keyed by layer id alone, so all channels share one list per object
            // layer, and the lists are created even when initVoxelLayers is false.
            foreach (var objectLayer in LayerDescriptions.Where(layer => layer.Type.IsObjectLayer()))
            {
                LayerObjects[objectLayer.Id] = new List<StorageObject>();
            }
            // When initVoxelLayers is false this dictionary stays empty, so TryGetData returns
            // false until SetData adds a buffer.
            ChannelLayerData = buffers;
        }

        // for analysis operation which does provide the channels already
        public PreviewResult(PreviewLayerDescription[] layers, Extent extent, int channelCount, PreviewType type, bool initVoxelLayers)
        {
            Extent = extent;
            Type = type;
            LayerDescriptions = layers ?? Array.Empty<PreviewLayerDescription>();
            var buffers =
                new Dictionary<InputId, Dictionary<string, float[,,]>>();
            this.LayerObjects = new Dictionary<string, List<StorageObject>>();
            if (initVoxelLayers)
            {
                // Channels are named by index, as "Channel 0", "Channel 1" and so on, the same
                // text the int overload of TryGetData builds, so TryGetData(1, ...) looks for
                // "Channel 1".
                for (int channel = 0; channel < channelCount; channel++)
                {
                    var previewBuffers = new Dictionary<string, float[,,]>();
                    foreach (var layer in LayerDescriptions.Where(layer => layer.Type.IsVoxelLayer()))
                    {
                        previewBuffers[layer.Id] = new float[extent.CroppedBounds.SizeX, extent.CroppedBounds.SizeY,
                            extent.CroppedBounds.SizeZ];
                    }

                    buffers[new InputId($"Channel {channel}")] = previewBuffers;
                }
            }

            foreach (var objectLayer in LayerDescriptions.Where(layer => layer.Type.IsObjectLayer()))
            {
                LayerObjects[objectLayer.Id] = new List<StorageObject>();
            }

            ChannelLayerData = buffers;
        }
        public Extent Extent { get; }

        public PreviewType Type { get; }

        public List<string> Warnings { get; } = new List<string>();

        public List<string> Errors { get; } = new List<string>();

        public IEnumerable<InputId> Channels => ChannelLayerData.Keys;

        public PreviewLayerDescription[] LayerDescriptions { get; }

        private Dictionary<InputId, Dictionary<string, float[,,]>> ChannelLayerData { get; }

        public Dictionary<string, List<StorageObject>> LayerObjects { get; }
        

        public bool TryGetData(InputId channel, string layerId, out float[,,] buffer)
        {
            buffer = null;
            if (ChannelLayerData == null)
            {
                return false;
            }

            if (!ChannelLayerData.TryGetValue(channel, out var layers))
            {
                return false;
            }

            return layers.TryGetValue(layerId, out buffer);
        }

        public bool TryGetData(int channel, string layerId, out float[,,] buffer)
        {
            return TryGetData(new InputId("Channel " + channel), layerId, out buffer);
        }

        public void SetData(InputId channel, string layerId, float[,,] buffer)
        {
            // An unknown channel gets a new layer map, so channels beyond those made by a
            // constructor can be added; an existing buffer under the same layer id is replaced,
            // not copied into.
            if (!ChannelLayerData.TryGetValue(channel, out var layerBuffers))
            {
                layerBuffers = new Dictionary<string, float[,,]>();
                ChannelLayerData[channel] = layerBuffers;
            }

            layerBuffers[layerId] = buffer;
        }

        public void ClearLayers(params string[] layerIds)
        {
            foreach (var layerId in layerIds)
            {
                foreach (var layers in ChannelLayerData.Values)
                {
                    if (layers.TryGetValue(layerId, out var data))
                    {
                        // Zeroes the existing arrays in place and keeps their size and references;
                        // ids that a channel lacks are skipped, and object layer lists are left as
                        // they are.
                        Array.Clear(data, 0, data.Length);
                    }
                }
            }
        }

        public static PreviewResult MissingChannelInput(IPreviewAwareOperation operation)
        {
            // Passing false skips voxel allocation, so the result has descriptions and an extent
            // but no data, and the collection initializer adds the message to the get-only Errors
            // list.
            return new PreviewResult(operation.PreviewLayers(),
                    operation.GetPreviewInputPort().Extent, PreviewType.ImageToImage, false)
            {
                Errors = { "The operation providing input channels must be executed." }
            };
        }
    }
}
