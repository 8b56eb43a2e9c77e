/*
 * Ties a formula parameter name to one feature member, given by descriptor id and member name,
 * through the base reference record.
 */
using calnera.objectstore.features.impl.visitors;
using NCalc.Visitors;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace calnera.objectstore.features;

public record MathFeatureMemberReference(string Parameter, string FeatureDescriptorId, string FeatureMemberName) : FeatureMemberReference(FeatureDescriptorId, FeatureMemberName);
