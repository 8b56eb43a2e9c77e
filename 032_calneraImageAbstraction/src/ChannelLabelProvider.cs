using System;
using System.Collections.Generic;

namespace calnera.ImageAbstraction
{
    /// <summary>
    /// Helper utility for working with channel labels from IImage5D
    /// </summary>
    public static class ChannelLabelProvider
    {
        /// <summary>
        /// Gets a label for a specific channel
        /// </summary>
        public static string GetLabel(IImage5D image, int channel)
        {
            if (image == null)
            {
                return string.Empty;
            }

            // An index outside [0, SizeC - 1] yields an empty string instead of reaching
            // GetChannelSettings, which throws for it.
            if (channel < 0 || channel >= image.Bounds.SizeC)
            {
                return string.Empty;
            }

            return GetChannelNameCore(image, channel);
        }

        /// <summary>
        /// Gets labels for all channels in an image
        /// </summary>
        public static string[] GetAllChannelLabels(IImage5D image)
        {
            if (image == null)
            {
                return Array.Empty<string>();
            }

            var channelCount = image.Bounds.SizeC;
            // The result has one slot per channel; a SizeC of 0 gives an empty array.
            var labels = new string[channelCount];

            for (var i = 0; i < channelCount; i++)
            {
                labels[i] = GetChannelNameCore(image, i);
            }

            return labels;
        }

        /// <summary>
        /// Gets labels for specific channel indices
        /// </summary>
        public static string[] GetChannelLabels(IImage5D image, int[] channels)
        {
            if (image == null)
            {
                return Array.Empty<string>();
            }

            if (channels == null || channels.Length == 0)
            {
                return Array.Empty<string>();
            }

            // The output keeps the input's length and order, so labels[i] always matches
            // channels[i], duplicates included.
            var labels = new string[channels.Length];
            var maximumChannelIndex = image.Bounds.SizeC;

            for (var i = 0; i < channels.Length; i++)
            {
                var channelIndex = channels[i];

                if (channelIndex >= 0 && channelIndex < maximumChannelIndex)
                {
                    labels[i] = GetChannelNameCore(image, channelIndex);
                }
                else
                {
                    // Out-of-range indices get an empty label rather than being dropped, so the
                    // positions stay aligned.
                    labels[i] = string.Empty;
                }
            }

            return labels;
        }

        /// <summary>
        /// Gets channel descriptors with label and index for all channels
        /// </summary>
        /// <param name="image">The image containing channels</param>
        /// <returns>Array of ChannelDescriptor objects</returns>
        public static ChannelDescriptor[] GetChannelDescriptors(IImage5D image)
        {
            if (image == null)
            {
                return Array.Empty<ChannelDescriptor>();
            }

            var result = new List<ChannelDescriptor>();
            var channelCount = image.Bounds.SizeC;

            for (var i = 0; i < channelCount; i++)
            {
                string label = GetChannelNameCore(image, i);
                var desc = new ChannelDescriptor(i, label);
                result.Add(desc);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets channel descriptors for specific channel indices
        /// </summary>
        /// <param name="image">The image containing channels</param>
        /// <param name="channels">Array of channel indices to retrieve descriptors for</param>
        /// <returns>Array of ChannelDescriptor objects for the specified channels</returns>
        public static ChannelDescriptor[] GetChannelDescriptors(IImage5D image, int[] channels)
        {
            if (image == null)
            {
                return Array.Empty<ChannelDescriptor>();
            }

            if (channels == null || channels.Length == 0)
            {
                return Array.Empty<ChannelDescriptor>();
            }

            var result = new List<ChannelDescriptor>(channels.Length);
            var maximumChannelIndex = image.Bounds.SizeC;

            for (var i = 0; i < channels.Length; i++)
            {
                var channelIndex = channels[i];

                // Unlike GetChannelLabels, out-of-range indices are dropped here, so the result
                // can be shorter than the input; each descriptor carries its own index.
                if (channelIndex >= 0 && channelIndex < maximumChannelIndex)
                {
                    var label = GetChannelNameCore(image, channelIndex);

                    result.Add(new ChannelDescriptor(channelIndex, label));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Callers must pass an index in range, because GetChannelSettings throws otherwise.
        /// </summary>
        private static string GetChannelNameCore(IImage5D image, int index)
        {
            var label = image.GetChannelSettings(index).Name;

            if (string.IsNullOrEmpty(label))
            {
                // Unnamed channels are numbered from one for display. For example, index 0 becomes
                // "Channel #1".
                label = $"Channel #{index + 1}";
            }

            return label;
        }
    }
}
