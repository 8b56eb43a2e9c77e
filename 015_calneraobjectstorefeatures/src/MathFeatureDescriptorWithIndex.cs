/*
 * Pairs a formula parameter name with a feature descriptor and a member index.
 */
namespace calnera.objectstore.features
{
    public record MathFeatureDescriptorWithIndex<TFeature> (string Parameter, IFeatureDescriptor<TFeature> Feature, int Index) 
        where TFeature : IFeature;
}
