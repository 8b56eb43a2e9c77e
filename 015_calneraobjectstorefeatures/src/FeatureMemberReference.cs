/*
 * Names one member of a feature descriptor by descriptor id and member name.
 */
namespace calnera.objectstore.features;

public record FeatureMemberReference(string FeatureDescriptorId, string FeatureMemberName);
