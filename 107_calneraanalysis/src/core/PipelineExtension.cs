/*
 * Derives the scope description of the storage that a pipeline writes to. The first
 * VoxelResultOperation decides the case. As an object target, its own output extent is used
 * directly. In new-channels mode, the source scope is widened to hold the highest output channel.
 * Otherwise, or when there is no such operation, the source scope is used as is. The source scope
 * is read by opening the selection operation's image read-only just long enough to copy its
 * metadata.
 */
using calnera.analysis.impl;
using calnera.ImageAbstraction;
using System;
using System.Linq;

namespace calnera.analysis.core
{
    public static class PipelineExtension
    {
        /// <summary>
        /// Provides a <see cref="ScopeDescription"/> containing most of the actual
        /// image properties for the storage the pipeline will write its outputs to.
        /// This is not limited to the case when there is a voxel output.
        /// </summary>
        /// <param name="pipeline">the pipeline to inspect</param>
        /// <returns>the scope description, or null if it cannot be determined</returns>
        public static ScopeDescription? GetResultStorageScopeDescription(this Pipeline? pipeline)
        {
            if (pipeline == null || pipeline.Count == 0)
            {
                return null;
            }

            // Find primary voxel output
            var voxelResultOp = pipeline.Items.FirstOrDefault(op => op.Operation is VoxelResultOperation)?.Operation as VoxelResultOperation;
            if (voxelResultOp != null)
            {
                if (voxelResultOp.UseAsObjectTarget)
                {
                    var extent = voxelResultOp.GetPrimaryOutputPort().Extent;
                    if (extent == null)
                    {
                        // A missing extent returns null here instead of falling back to the source
                        // scope.
                        return null;
                    }
                    // The description's name is left empty, and a null channel array counts as
                    // zero channels.
                    var channelCount = extent.Channels == null ? 0 : extent.Channels.Length;
                    
                    return new ScopeDescription(
                        "", 
                        channelCount, 
                        extent.PixelType, 
                        extent.CroppedBounds.SizeT, 
                        extent.CroppedBounds.SizeZ, 
                        extent.CroppedBounds.Bounds2D
                    ) {
                        PixelSize = extent.PixelSize
                    };
                }
                else if (voxelResultOp.Mode == VoxelResultMode.NewChannels)
                {
                    var extent = voxelResultOp.GetPrimaryOutputPort().Extent;
                    if (extent?.Channels == null || extent.Channels.Length == 0)
                    {
                        // With no known output channels, the source scope is used with its own
                        // channel count.
                        return pipeline.FromSourceScope();
                    }

                    var maxChannelIndex = extent.Channels.Max(chIn => chIn.ChannelIndex);
                    // Channel indices are zero-based, so output channels with indices 2 and 5 need
                    // 6 channels.
                    return pipeline.FromSourceScope(maxChannelIndex + 1);
                }
            }

            return pipeline.FromSourceScope();
        }

        /// <summary>
        /// Find the source scope information from the pipeline but with editable pixel properties.
        /// </summary>
        /// <param name="pipeline">the pipeline to inspect</param>
        /// <param name="channelCount">optional channel count</param>
        /// <returns>the scope description, or null if it cannot be determined</returns>
        private static ScopeDescription? FromSourceScope(this Pipeline pipeline, int channelCount = -1)
        {
            // Without a selection operation there is no source image to describe, so the result is
            // null.
            var selectionOperation = Compatibility.GetSelectionOperation(pipeline);
            if (selectionOperation == null)
            {
                return null;
            }

            VoxelStorageCreateParams storageCreateParams = new VoxelStorageCreateParams
            {
                DocumentName = selectionOperation.FilePath,
                SourceScopeID = selectionOperation.ImageSetId,
                Mode = VoxelStorageCreateMode.OpenReadonly
            };
            VoxelStorage storageForMetadataExtraction = null;
            try
            {
                // The extent of the selection's second output port, or null when that port is
                // null, is passed to the factory together with the read-only parameters.
                storageForMetadataExtraction = StorageFactory.InternalCreateVoxelStorage(storageCreateParams, selectionOperation.OutputPorts[1]?.Extent, null);
                var sourceScope = storageForMetadataExtraction.Scope;

                if (sourceScope == null)
                {
                    return null;
                }

                // Non-positive counts, including the default -1, mean the count is derived from
                // the source scope and the selected channels.
                if (channelCount <= 0)
                {
                    var selectedChannels = selectionOperation.Channels;
                    if (selectedChannels.Any())
                    {
                        // Makes every selected channel index fit: a source with 3 channels and
                        // selected channels 0 and 4 gives max(3, 5) = 5.
                        channelCount = Math.Max(sourceScope.Bounds.SizeC, selectedChannels.Max() + 1);
                    }
                    else
                    {
                        channelCount = sourceScope.Bounds.SizeC;
                    }
                }

                return new ScopeDescription(
                    "",
                    channelCount,
                    sourceScope.PixelType,
                    sourceScope.Bounds.SizeT,
                    sourceScope.Bounds.SizeZ,
                    sourceScope.Bounds.Bounds2D
                )
                {
                    PixelSize = sourceScope.PixelSize
                };
            }
            finally
            {
                if (storageForMetadataExtraction != null)
                {
                    // The storage is opened only to read metadata, and it is closed on every path,
                    // including the early null return and exceptions.
                    storageForMetadataExtraction.Close(new NullErrorHandler(), true, false, new NullProgressMonitor());
                }
            }
        }
    }
}
