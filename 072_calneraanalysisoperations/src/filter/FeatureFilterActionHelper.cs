/*
 * Evaluates an ordered list of filter parts against a storage object and reports whether the
 * object passes all of them. IsValid points the shared feature context at the object. For each
 * part it then reads tags, a type byte or a numeric value through the operand's descriptor and
 * tests it, and the first failing part ends the check. Comparators must line up by index with
 * FilterParts, because numeric part i is tested with Comparators[i].
 */
using calnera.objectstore;
using calnera.objectstore.features;
using System.Collections.Immutable;
using System.Text.RegularExpressions;

namespace calnera.analysisoperations.filter
{
    internal class FeatureFilterActionHelper : IDisposable
    {
        public required CancellationToken CancelToken { get; init; }

        public required IFeatureContext FeatureContext { get; init; }

        public required ImmutableArray<FeatureFilterPart> FilterParts { get; init; }

        public required ImmutableArray<FeatureComparator> Comparators { get; init; }

        /// <summary>
        /// Returns NaN when the descriptor does not support the object's type or yields no feature.
        /// NaN then fails every comparator except the disabled one.
        /// </summary>
        public double GetValue(FeatureFilterOperand operand, StorageObject obj)
        {
            if (!operand.Descriptor.IsObjectSupported(obj.NumericTypeId))
                return double.NaN;

            IFeature feature = operand.Descriptor.CreateInstance(FeatureContext, obj.Id, CancelToken);
            if (feature != null)
                return feature.GetDoubleValue(operand.ValueIndex);
            return double.NaN;
        }

        /// <summary>
        /// 255 is returned when the feature is not an ObjectTypeFeature. Such objects fail a Type
        /// part unless the compared value also casts to 255.
        /// </summary>
        public byte GetType(FeatureFilterOperand operand, StorageObject obj)
        {
            if (operand.Descriptor.CreateInstance(FeatureContext, obj.Id, CancelToken) is ObjectTypeFeature feature)
                return feature.TypeValue;
            return 255;
        }

        public string[] GetTags(FeatureFilterOperand operand, StorageObject obj)
        {
            // Loads the object's tag list once and stores it on the object before the tags feature
            // is created.
            if (obj.Tags == null)
            {
                obj.Tags = FeatureContext.GetCommands().GetTags(obj.Id).ToList();
            }


            if (operand.Descriptor.CreateInstance(FeatureContext, obj.Id, CancelToken) is TagsFeature feature)
                return feature.TagsValues;
            return [];
        }

        public bool IsValid(StorageObject obj)
        {
            FeatureContext.SetCurrentObject(obj);
            for (int i = 0; i < FilterParts.Length; i++)
            {
                FeatureFilterPart part = FilterParts[i];
                if (part.Mode == FeatureFilterMode.Tag)
                {
                    string[] tags = GetTags(part.Feature1, obj);
                    // InRange means at least one tag must match the regular expression, and any
                    // other mode means no tag may match. For example, with CompareString "^a" and
                    // tags {"ab"}, InRange passes and NotInRange fails.
                    bool negate = part.Comparison != ComparisonMode.InRange;
                    if (tags.Any(tag => Regex.IsMatch(tag, part.CompareString)) == negate)
                        return false;
                }
                else if (part.Mode == FeatureFilterMode.Type)
                {
                    byte type = GetType(part.Feature1, obj);
                    if (type != (byte)part.CompareValue1)
                        return false;
                }
                else
                {
                    double value = GetValue(part.Feature1, obj);
                    if (part.Mode == FeatureFilterMode.Ratio)
                    {
                        // Ratio parts divide the first operand by the second. A zero or NaN
                        // denominator yields infinity or NaN, which the comparator then judges.
                        value = value / GetValue(part.Feature2, obj);
                    }
                    if (!Comparators[i].IsValid(value))
                        return false;
                }
            }
            // An empty FilterParts list accepts every object.
            return true;
        }

        /// <summary>
        /// The context must implement IDisposable, or the cast throws InvalidCastException.
        /// Disposing the helper disposes the context it was given.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)FeatureContext).Dispose();
        }
    }
}
