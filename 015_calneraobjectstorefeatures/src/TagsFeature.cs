using System;
using System.CodeDom.Compiler;

namespace calnera.objectstore.features
{
    /// <summary>
    /// The TagsFeature describes object tags.
    /// </summary>
    [GenerateIndexAccessor]
    public record TagsFeature : IFeature
    {
        /// <summary>
        /// Gets the raw tag values.
        /// </summary>
        public string[] TagsValues { get; init; }

        /// <summary>
        /// Gets the tags joined to a list.
        /// </summary>
        [UnitlessFeatureMember("Tags", 0, ValueDataType.Other)]
        public string Tags => string.Join(", ", TagsValues);

        /// <summary>
        /// Returns the 64-bit signed integer value for the requested member.
        /// </summary>
        /// <param name="index">Index of the value to return, it must be 0.</param>
        /// <returns>Always throws.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Index is not 0.</exception>
        public long? GetInt64Value(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>
        /// Returns the double value for the requested member.
        /// </summary>
        /// <param name="index">Index of the value to return, it must be 0.</param>
        /// <returns>Always throws.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Index is not 0.</exception>
        public double GetDoubleValue(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>
        /// Returns the string value for the requested member.
        /// </summary>
        /// <param name="index">Index of the value to return, it must be 0.</param>
        /// <returns>The string value for the member index.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Index is not 0.</exception>
        public string GetStringValue(int index) => index switch
        {
            0 => Tags,
            _ => throw new ArgumentOutOfRangeException(nameof(index)),
        };
    }
}
