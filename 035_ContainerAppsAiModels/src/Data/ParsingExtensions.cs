/*
 * Reads typed settings from the string-keyed maps of a model version and of an input/output
 * specification. Each public method looks up one well-known key and parses its text by replacing
 * and splitting. The two channel-structure methods share ParseChannelStructure, which strips
 * brackets with RemoveSeparators. Except in GetFormatsInfo, a missing key or a parse exception
 * gives a neutral default instead of an error: false, an empty array, ChannelStructure.Empty, or a
 * 1 by 1 size.
 */
using Zenrelio.AiModel;
using Zenrelio.AiModel.Models.V100;
using ContainerApps.Model.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ContainerApps.AiModels.Data
{
    /// <summary>
    /// Contains extension methods for parsing AI model version.
    /// </summary>
    public static class ParsingExtensions
    {
        /// <summary>
        /// Check if the model requires a gpu.
        /// </summary>
        /// <param name="modelVersion">Model version to check.</param>
        /// <returns>True or false.</returns>
        public static bool RequiresGpu(this global::Zenrelio.AiModel.Models.V100.AiModelVersion modelVersion)
        {
            // Without a property map there is nothing to read, so no GPU requirement is reported.
            if (modelVersion.Properties == null)
            {
                return false;
            }

            if (modelVersion.Properties.TryGetValue(WellKnownConstants.GpuRequiredKey, out string gpuRequiredString))
            {
                try
                {
                    // bool.Parse accepts True or False in any letter case, with surrounding
                    // whitespace. Any other text, or a null value, throws here and falls through
                    // to false, so "yes" or "1" reads as no GPU.
                    return bool.Parse(gpuRequiredString);
                }
                catch
                { }
            }

            return false;
        }

        /// <summary>
        /// Gets the class names.
        /// </summary>
        /// <param name="inputOutput">Input or output specification.</param>
        /// <returns>List of class names.</returns>
        public static string[] GetClassNames(this InputOutputSpecification inputOutput)
        {
            var classNames = Array.Empty<string>();
            if (inputOutput.Specification.TryGetValue(WellKnownConstants.ClassNamesKey, out var classNamesString))
            {
                try
                {
                    // Split keeps spaces, so "cat, dog" yields "cat" and " dog". A null stored
                    // value throws here and leaves the empty default.
                    classNames = classNamesString.Split(',');
                }
                catch
                { }
            }
            // Empty entries from doubled or trailing commas are dropped, so "a,,b," becomes ["a",
            // "b"].
            return classNames?.Where(c => !string.IsNullOrEmpty(c)).ToArray();
        }

        /// <summary>
        /// Gets the supported channel structure.
        /// </summary>
        /// <param name="inputOutput">Input or output specification.</param>
        /// <returns>Channel structure object.</returns>
        public static ChannelStructure GetSupportedChannelStructure(this InputOutputSpecification inputOutput)
        {
            return ParseChannelStructure(inputOutput, WellKnownConstants.SupportedChannelStructureCZI);
        }

        /// <summary>
        /// Gets the trained channel structure.
        /// </summary>
        /// <param name="inputOutput">Input or output specification.</param>
        /// <returns>Channel structure object.</returns>
        public static ChannelStructure GetTrainedChannelStructure(this InputOutputSpecification inputOutput)
        {
            return ParseChannelStructure(inputOutput, WellKnownConstants.TrainedDataChannelStructureCZI);
        }

        /// <summary>
        /// A missing key and any exception during parsing both give ChannelStructure.Empty, never
        /// null.
        /// </summary>
        private static ChannelStructure ParseChannelStructure(InputOutputSpecification inputOutput, string channelStructureKey)
        {
            if (!inputOutput.Specification.TryGetValue(channelStructureKey, out var value))
            {
                return ChannelStructure.Empty;
            }

            try
            {
                var channelInfos = new List<ChannelInfo>();
                // Spaces are removed first so the "),(" delimiter below also matches text written
                // as "), (".
                value = value.Replace(" ", "");
                // Splitting at the boundary between groups turns "(a,b),(c)" into "(a,b" and "c)".
                // Only the first and last pieces keep an outer bracket.
                var channelInfoStrings = value.Split(new[] { "),(" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var channelInfoString in channelInfoStrings)
                {
                    // Each piece loses its round or curly brackets and edge commas, then is split
                    // again, so "(a,b" gives a channel with pixel types ["a", "b"]. A value
                    // without "),(" becomes a single channel.
                    var pixelTypes = RemoveSeparators(channelInfoString).Trim(',').Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    channelInfos.Add(new ChannelInfo(pixelTypes));
                }

                return new ChannelStructure(channelInfos);
            }
            catch
            { }

            return ChannelStructure.Empty;
        }

        /// <summary>
        /// Gets the supported pixel type SIS.
        /// </summary>
        /// <param name="inputOutput">Input or output specification.</param>
        /// <returns>List of pixel types.</returns>
        public static string[] GetSupportedPixelTypeSIS(this InputOutputSpecification inputOutput)
        {
            if (!inputOutput.Specification.TryGetValue(WellKnownConstants.SupportedPixelTypeSIS, out var value))
            {
                return Array.Empty<string>();
            }

            try
            {
                // Brackets are dropped, but spaces and empty entries are kept, so "(a, b)" returns
                // ["a", " b"].
                return value.Replace("(", "").Replace(")", "").Split(',');
            }
            catch
            { }

            return Array.Empty<string>();
        }

        private static string RemoveSeparators(string input)
        {
            return input.Replace("(", "").Replace(")", "").Replace("{", "").Replace("}", "");
        }

        /// <summary>
        /// Gets dictionary containing the file format information.
        /// </summary>
        /// <param name="inputOutput">Input or output specification.</param>
        /// <returns>Dictionary of format name and extension.</returns>
        public static IDictionary<string, string> GetFormatsInfo(this InputOutputSpecification inputOutput)
        {
            // The value alternates format names and extensions: "N1,e1,N2,e2" maps N1 to e1 and N2
            // to e2. A null value gives an empty dictionary.
            var formatInfo = new Dictionary<string, string>();

            if (inputOutput.Specification.TryGetValue(WellKnownConstants.FileFormatKey, out var value))
            {
                var values = value?.Split(',') ?? Array.Empty<string>();

                // An odd count would leave a name without an extension. The ArgumentException
                // reaches the caller, because this method catches nothing.
                if (values.Length % 2 != 0)
                {
                    throw new ArgumentException("Specification has invalid format information.");
                }

                for (var i = 0; i < values.Length; i += 2)
                {
                    // Dictionary.Add also throws ArgumentException when a format name repeats.
                    formatInfo.Add(values[i], values[i + 1]);
                }
            }

            return formatInfo;
        }

        /// <summary>
        /// Gets minimum image size.
        /// </summary>
        /// <param name="inputOutput">Input or output specification.</param>
        /// <returns>Minimum image width and height.</returns>
        public static MinimumImageSize GetMinimumImageSize(this InputOutputSpecification inputOutput)
        {
            // Each dimension keeps 1 unless a segment naming it parses.
            uint[] imageSizes = { 1, 1 };

            if (inputOutput.Specification.TryGetValue(WellKnownConstants.MinimumImageSize, out var value))
            {
                try
                {
                    // "Width: 512, Height: 256" becomes "Width:512" and "Height:256".
                    var sizes = value.Replace(" ", "").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var size in sizes)
                    {
                        if (size.Contains("Width"))
                        {
                            // The pattern takes the first digit and the word characters after it.
                            // "Width:512" yields 512, but "Width:512px" yields "512px", which
                            // TryParse rejects, so the default stays.
                            if (uint.TryParse(Regex.Match(size, @"([0-9])\w*").Value, out uint width))
                            {
                                imageSizes[0] = width;
                            }
                        }
                        else if (size.Contains("Height") && uint.TryParse(Regex.Match(size, @"([0-9])\w*").Value, out uint height))
                        {
                            // Only reached for segments without "Width", so a segment naming both
                            // words sets just the width.
                            imageSizes[1] = height;
                        }
                    }
                }
                catch
                { }
            }
            return new MinimumImageSize(imageSizes[0], imageSizes[1]);
        }
    }
}
