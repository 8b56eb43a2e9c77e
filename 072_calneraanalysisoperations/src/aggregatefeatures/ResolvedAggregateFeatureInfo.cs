/*
 * Pairs a feature descriptor with one of its values, by name and index, plus a tag. It converts
 * this pair into the forms used for reading values and for the aggregation store.
 */
using System.Diagnostics.CodeAnalysis;
using calnera.objectstore.aggregation;
using calnera.objectstore.features;

namespace calnera.analysisoperations.aggregatefeatures;

record ResolvedAggregateFeatureInfo
{
    public required string TagName { get; init; }
    public required IFeatureDescriptor<IFeature> Descriptor { get; init; }
    public required string ValueName { get; init; }
    public required int ValueIndex { get; init; }

    public bool IsNumericFeature
    {
        get
        {
            return Descriptor.IsNumeric(ValueIndex);
        }
    }

    public bool IsCountFeature
    {
        get
        {
            // Only a descriptor whose id is exactly "id" counts as the count feature.
            return Descriptor.Id == "id";
        }
    }

    public (IFeatureDescriptor<IFeature> Descriptor, int ValueIndex) ToDescriptorWithIndex()
    {
        return (Descriptor, ValueIndex);
    }

    public AggregationFeature ToAggregationFeature()
    {
        // Copies only the identifier and value name. The REST storage's Prepare fills in Id later.
        return new AggregationFeature()
        {
            Identifier = Descriptor.Id,
            Value = ValueName,
        };
    }
}
