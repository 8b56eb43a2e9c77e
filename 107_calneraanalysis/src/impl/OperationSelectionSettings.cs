using calnera.analysis.core;

using calnera.ImageAbstraction;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace calnera.analysis.impl
{
    /// <summary>
    /// Lean, value-type projection of <see cref="PixelSize"/> that 
    /// serialises to a tiny JSON payload, contrary to the full
    /// <see cref="PixelSize"/> value type.
    /// </summary>
    public record struct SelectionPixelSize : IEquatable<SelectionPixelSize>
    {
        /// <summary>
        /// NaN in every axis marks an unknown pixel size; NaN never compares equal under ==, so
        /// test it with double.IsNaN.
        /// </summary>
        public static SelectionPixelSize Invalid
        {
            get { return new SelectionPixelSize() { X = double.NaN, Y = double.NaN, Z = double.NaN }; }
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// Copies only the three axis values; everything else in PixelSize is dropped from the
        /// serialised form.
        /// </summary>
        public static implicit operator SelectionPixelSize(PixelSize pixelSize)
        {
            var p = new SelectionPixelSize()
            {
                X = pixelSize.X,
                Y = pixelSize.Y,
                Z = pixelSize.Z
            };

            return p;
        }
    }

    /// <summary>
    /// Stores selection values and computes derived data
    /// based on a <see cref="IImage5D"/> instance.
    /// </summary>
    public record struct SelectionOperationSettings : IEquatable<SelectionOperationSettings>
    {
        /// <summary>
        /// Used within the Temporary Document and displayed in various grid views.
        /// Us this to differentiate selection from staring operations.
        /// </summary>
        public string FilePath { get; set; }

        public string ImageSetId { get; set; }

        public SelectionPixelSize PixelSize { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public PixelType PixelType { get; set; }

        public int ChannelCount { get; set; }

        public SelectionBounds Bounds { get; set; }

        public SelectionBounds FullBounds { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? ImageType { get; set; }

        /// <summary>
        /// Channels are specified by index, as the channel name is not guaranteed to be not color tinting, among other things.
        /// </summary>
        [JsonConverter(typeof(ChannelRangeJsonConverter))]
        public int[]? Channels { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SelectionHint SelectionHint { get; set; }

        public double Scaling { get; set; }

        public bool ScalingIncludeZ { get; set; }

        public bool CropInputData { get; set; }

        public bool LegacyMode { get; set; }

        /// <summary>
        /// Required for Arrow JS deserialisation.
        /// Default values in Arrow <i>C#</i> JSON deserialisation will fail.
        /// </summary>
        /// <returns></returns>
        public static SelectionOperationSettings CreateDefault()
        {
            // PixelType is set to -1, a value outside the named members, to mark an unset pixel
            // type, matching the value used when the scope is cleared.
            return new SelectionOperationSettings()
            {
                Scaling = 1,
                ScalingIncludeZ = true,
                SelectionHint = SelectionHint.CurrentImageSet,
                PixelSize = SelectionPixelSize.Invalid,
                PixelType = (PixelType)(-1),
            };
        }

        /// <summary>
        /// Update selection with image bounds.
        /// </summary>
        /// <param name="image"></param>
        public void UpdateFromScope(IImage5D image)
        {
            if (image != null)
            {
                // Replaces the selection with the full image, dropping any earlier region; use
                // SwitchToScope to keep the region.
                var bounds = image.Bounds;

                Bounds = new SelectionBounds(bounds);
                ChannelCount = bounds.SizeC;
                FullBounds = Bounds;
                PixelSize = image.PixelSize;
                PixelType = image.PixelType;
                ImageType = GetWellPlateImageType(image);
            }
            else
            {
                // With no image, the selection, channel list and scaling are cleared as well,
                // unlike the non-null branch, which leaves Channels and Scaling unchanged.
                ChannelCount = 0;
                FullBounds = default;
                PixelSize = SelectionPixelSize.Invalid;
                PixelType = (PixelType)(-1);
                ImageType = null;

                // Clear cached selection properties.
                ResetBoundsAndRanges();
            }
        }

        /// <summary>
        /// Switches data context mainly to support operation selection in drilldown context.
        /// </summary>
        /// <param name="image"></param>
        public void SwitchToScope(IImage5D image)
        {
            if (image != null)
            {
                var bounds = image.Bounds;

                //
                // Intersect the current selection with the new image bounds.
                //

                var x1 = Math.Max(Bounds.X1, bounds.X);
                // The intersection keeps the larger start and smaller end per axis; e.g. selection
                // X 100..600 on an image spanning X 0..511 yields 100..511.
                var x2 = Math.Min(Bounds.X2, bounds.MaxX);
                var y1 = Math.Max(Bounds.Y1, bounds.Y);
                var y2 = Math.Min(Bounds.Y2, bounds.MaxY);
                var z1 = Math.Max(Bounds.Z1, bounds.Z);
                var z2 = Math.Min(Bounds.Z2, bounds.MaxZ);
                var t1 = Math.Max(Bounds.T1, bounds.T);
                var t2 = Math.Min(Bounds.T2, bounds.MaxT);

                //
                // If the bounds do not intersect, use the entire image.
                //

                if (x2 <= x1 || y2 <= y1)
                {
                    x1 = bounds.X; x2 = bounds.X + bounds.SizeX - 1;
                    y1 = bounds.Y; y2 = bounds.Y + bounds.SizeY - 1;
                }

                // For planes and time points a disjoint range collapses to the single index z2
                // rather than the full range, so the selection stays non-empty but may point
                // outside the old selection.
                if (z2 < z1)
                {
                    z1 = z2;
                }

                if (t2 < t1)
                {
                    t1 = t2;
                }

                Bounds = new SelectionBounds() { X1 = x1, X2 = x2, Y1 = y1, Y2 = y2, Z1 = z1, Z2 = z2, T1 = t1, T2 = t2 };

                //
                // Cache off the current selection metadata.
                //

                if (Channels == null || Channels.Length == 0)
                {
                    // Channel indices start at bounds.C, so with C = 0 and SizeC = 3 this gives 0,
                    // 1, 2.
                    var c = Enumerable.Range(bounds.C, bounds.SizeC).ToArray();
                    Channels = c;
                }

                ChannelCount = bounds.SizeC;
                FullBounds = new SelectionBounds(bounds);
                PixelSize = image.PixelSize;
                PixelType = image.PixelType;
                ImageType = GetWellPlateImageType(image);
            }
            else
            {
                ChannelCount = 0;
                FullBounds = default;
                PixelSize = SelectionPixelSize.Invalid;
                PixelType = (PixelType)(-1);
                ImageType = null;

                // Clear cached selection properties.
                ResetBoundsAndRanges();
            }
        }

        public Extent TryCreateExtent(ICollection<OperationResult> results)
        {
            // X2 equal to X1 counts as invalid here, while Z2 equal to Z1 and T2 equal to T1 are
            // accepted as single plane and time point.
            if (Bounds.X2 <= Bounds.X1 || Bounds.Y2 <= Bounds.Y1)
            {
                results.Add(OperationResult.Error("The selection has invalid x/y bounds."));
            }

            if (Bounds.Z2 < Bounds.Z1 || Bounds.Z1 < 0)
            {
                results.Add(OperationResult.Error("The selection refers to invalid planes."));
            }

            if (Bounds.T2 < Bounds.T1 || Bounds.T1 < 0)
            {
                results.Add(OperationResult.Error("The selection refers to invalid time points."));
            }

            // The extent is built and returned even when errors were added, so callers must
            // inspect the results collection instead of relying on the return value.
            var extent = new Extent();

            extent.CroppedBounds = new Bounds4D(Bounds.X1, Bounds.X2, Bounds.Y1, Bounds.Y2, Bounds.Z1, Bounds.Z2, Bounds.T1, Bounds.T2);

            var indices = Channels;
            var hasIndices = false;

            //
            // Java's Integer[] comes across as null.
            //
            try
            {
                if (indices != null)
                {
                    extent.Channels = indices.Select(CreateChannelIdentifier).ToArray();
                    hasIndices = true;
                }
            }
            catch (Exception)
            {
                hasIndices = false;
            }

            // A non-null but empty index array counts as having indices, so it yields an empty
            // channel array without an error.
            if (!hasIndices)
            {
                extent.Channels = Array.Empty<ChannelIdentifier>();
                results.Add(OperationResult.Error("The selection refers to none, respectively an invalid channel in the image set."));
            }

            return extent;
        }

        /// <summary>
        /// Creates a channel identifier for the channel with the specified index.
        /// </summary>
        /// <param name="index">The zero-based channel index.</param>
        /// <returns>The channel identifier for the specified channel.</returns>
        private ChannelIdentifier CreateChannelIdentifier(int index)
        {
            // The index doubles as the identifier's name and index; the pixel type is taken from
            // this selection, so it is -1 while no image is in scope.
            return new ChannelIdentifier(index.ToString(), string.Empty, string.Empty, this.PixelType, null, index, null, null, false);
        }

        /// <summary>
        /// Resets all cached values to sensible defaults: zero channel indices and scaling defaults to 1;
        /// the color range will be reset the next time one drops the selection JS.
        /// </summary>
        private void ResetBoundsAndRanges()
        {
            Bounds = default;
            // An empty array rather than null, so SetChannels with null afterwards reports no
            // change.
            Channels = Array.Empty<int>();
            Scaling = 1.0;
        }

        /// <summary>
        /// Applies specified channel selection.
        /// </summary>
        /// <param name="channels">Selected channel indices.</param>
        /// <returns><c>true</c> in case of changes, <c>false</c> otherwise.</returns>
        public bool SetChannels(int[]? channels)
        {
            // Null is stored as an empty array, so Channels is never set to null through this
            // method.
            if (channels == null)
            {
                channels = Array.Empty<int>();
            }

            // Comparison is by order, so the same channels in a different order count as a change.
            if (Channels == null || (Channels.Length != channels.Length || !Enumerable.SequenceEqual(Channels, channels)))
            {
                Channels = channels;

                return true;
            }

            return false;
        }

        /// <summary>
        /// In a full well plate image, the image data is not sufficient to get
        /// the image type. We need to query the image container.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private static string? GetWellPlateImageType(IImage5D image)
        {
            // The well plate and the well may be absent; either yields a null image type, which is
            // then left out of the JSON.
            var wellPlate = image.Container.WellPlate;
            var well = wellPlate?.GetWell(image.Id);
            return well?.Position.ImageType;
        }
    }

    /// <summary>
    /// For now a place holder for
    /// <c>op_base_settings_voxel_result</c>
    /// from WebUI/src/app/configuration/operations/op_base_settings_voxel_result.js
    /// </summary>
    [Obfuscation]
    internal class VoxelResultOperationSettings
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public VoxelResultMode OutputMode;
        public bool UseAsObjectTarget;
        public bool AutoChannels;
        public bool UseCustomChannelNames;
        public string OutputFilePath;
        public string OutputImageSetName;

        /// <summary>
        /// Required for Arrow JS deserialisation.
        /// </summary>
        /// <returns></returns>
        public static VoxelResultOperationSettings CreateDefault()
        {
            // Output defaults to the temporary document with automatic channels, so empty path and
            // name strings are the expected starting state.
            return new VoxelResultOperationSettings()
            {
                OutputMode = VoxelResultMode.TempDocument,
                UseAsObjectTarget = false,
                AutoChannels = true,
                UseCustomChannelNames = false,
                OutputFilePath = string.Empty,
                OutputImageSetName = string.Empty,
            };
        }
    }
}
