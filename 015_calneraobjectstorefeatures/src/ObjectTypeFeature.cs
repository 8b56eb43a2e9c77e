using System;
using System.CodeDom.Compiler;

namespace calnera.objectstore.features
{
    /// <summary>
    /// The ObjectTypesFeature describes the media specific type of the object.
    /// </summary>
    [GenerateIndexAccessor]
    public record ObjectTypeFeature : IFeature
    {
        /// <summary>
        /// Numeric type of the object. See ObjectStore.Types.
        /// </summary>
        public byte TypeValue { get; init;}

        /// <summary>
        /// Gets the name of the object type.
        /// </summary>
        [UnitlessFeatureMember("Type", 0, ValueDataType.String)]
        public string Type => ObjectTypes.GetName(TypeValue);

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
            0 => Type,
            _ => throw new ArgumentOutOfRangeException(nameof(index)),
        };
    }
}
