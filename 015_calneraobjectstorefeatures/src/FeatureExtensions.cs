namespace calnera.objectstore.features;

/// <summary>
/// Provides some additional commands for features.
/// </summary>
public static class FeatureExtensions
{
    /// <summary>
    /// Returns the given value or the default value if the feature is null or doesn't provide the given value.
    /// </summary>
    /// <param name="self">The feature.</param>
    /// <param name="index">The value index.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The value.</returns>
    public static long GetInt64Value(this IFeature self, int index, long defaultValue)
    {
        // A null feature and an out-of-range index both return the default. A null stored value
        // also maps to the default through the null-coalescing operator.
        if (self == null) return defaultValue;
        try
        {
            return self.GetInt64Value(index) ?? defaultValue;
        }
        catch (ArgumentOutOfRangeException)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns the given value or the default value if the feature is null or doesn't provide the given value.
    /// </summary>
    /// <param name="self">The feature.</param>
    /// <param name="index">The value index.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The value.</returns>
    public static double GetDoubleValue(this IFeature self, int index, double defaultValue)
    {
        if (self == null) return defaultValue;
        try
        {
            // Only ArgumentOutOfRangeException is caught, so other failures from the feature still
            // propagate.
            return self.GetDoubleValue(index);
        }
        catch (ArgumentOutOfRangeException)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns the given value or the default value if the feature is null or doesn't provide the given value.
    /// </summary>
    /// <param name="self">The feature.</param>
    /// <param name="index">The value index.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="useZeroIndexAsFallback">Use value 0 of the feature if the given is not found.</param>
    /// <returns>The value.</returns>
    public static string GetStringValue(this IFeature self, int index, string defaultValue, bool useZeroIndexAsFallback = true)
    {
        if (self == null) return defaultValue;
        try
        {
            return self.GetStringValue(index);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Retries once with index 0 and the fallback disabled, so the recursion stops after
            // one step. If index 0 is also missing, defaultValue is returned.
            return useZeroIndexAsFallback
                ? self.GetStringValue(0, defaultValue, false)
                : defaultValue;
        }
    }

    /// <summary>
    /// Reads each distinct (value index, data type) pair from the feature once, then writes the
    /// value into every target column listed for that pair. indexToValueMap is not null-checked;
    /// passing null causes a NullReferenceException.
    /// </summary>
    public static void FillIndexToValueMap(this IFeature self,
                                           IReadOnlyDictionary<(int, ValueDataType), IReadOnlyList<int>> featureMemberInfos,
                                           FeatureIndexToValueMap indexToValueMap)
    {
        if (self == null) throw new ArgumentNullException(nameof(self));
        if (featureMemberInfos == null) throw new ArgumentNullException(nameof(featureMemberInfos));

        foreach ((var featureValueIndex, ValueDataType valueDataType) in featureMemberInfos.Keys)
        {
            var valueIndices = featureMemberInfos[(featureValueIndex, valueDataType)];
            switch (valueDataType)
            {
                // Long mapped 1:1
                case ValueDataType.Integer:
                case ValueDataType.Id:
                case ValueDataType.DateTime:
                case ValueDataType.TimeSpan:
                    {
                        // The nullable long is stored as is, so a missing value stays null in
                        // LongFeatures.
                        var value = self.GetInt64Value(featureValueIndex);
                        foreach (var index in valueIndices)
                        {
                            indexToValueMap.LongFeatures[index] = value;
                        }
                        break;
                    }

                // Int32 mapped to long
                case ValueDataType.Int32:
                case ValueDataType.Boolean:
                    {
                        // Int32 and Boolean values are read as long and then narrowed. A null
                        // value throws, because IntFeatures cannot hold null.
                        var longValue = self.GetInt64Value(featureValueIndex);
                        if (!longValue.HasValue)
                        {
                            throw new InvalidOperationException($"The given value for data type {valueDataType} is null and cannot be converted to int.");
                        }

                        // This cast is unchecked, so a long outside the int range wraps silently.
                        int intValue = (int)longValue.Value;
                        foreach (var index in valueIndices)
                        {
                            indexToValueMap.IntFeatures[index] = intValue;
                        }
                        break;
                    }

                // Double mapped 1:1
                case ValueDataType.Double:
                    {
                        var value = self.GetDoubleValue(featureValueIndex);
                        foreach (var index in valueIndices)
                        {
                            indexToValueMap.DoubleFeatures[index] = value;
                        }
                        break;
                    }

                // String mapped 1:1
                case ValueDataType.Undefined:
                case ValueDataType.String:
                case ValueDataType.Color:
                case ValueDataType.Other:
                    {
                        var value = self.GetStringValue(featureValueIndex);
                        foreach (var index in valueIndices)
                        {
                            indexToValueMap.StringFeatures[index] = value;
                        }
                        break;
                    }

                // Any value type not handled above is rejected, so every new ValueDataType needs
                // its own case here.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown value data type '{valueDataType}'.");
            }
        }
    }
}

/// <summary>
/// Use to collect the different types of some features.
/// </summary>
public class FeatureIndexToValueMap
{
    public Dictionary<int, long?> LongFeatures { get; init; } = new Dictionary<int, long?>();

    public Dictionary<int, int> IntFeatures { get; init; } = new Dictionary<int, int>();

    public Dictionary<int, double> DoubleFeatures { get; init; } = new Dictionary<int, double>();

    public Dictionary<int, string> StringFeatures { get; init; } = new Dictionary<int, string>();
}
