/*
 * Collects the feature descriptors an NCalc expression refers to. Identifiers whose names match a
 * descriptor's parameter name yield that feature, and each compound node returns the union of its
 * children's sets, so a feature used twice appears once. Parent and Child skip their first
 * parameter, Reference scans only its first, and other functions visit every parameter.
 */
using NCalc;
using NCalc.Visitors;

namespace calnera.objectstore.features.impl.visitors;

internal class RequiredFeaturesVisitor : ILogicalExpressionVisitor<ISet<IFeatureDescriptor<IFeature>>>
{
    /// <summary>
    /// Keyed by parameter name. ToDictionary throws ArgumentException if two descriptors share a
    /// name.
    /// </summary>
    private Dictionary<string, IFeatureDescriptor<IFeature>> features;

    public RequiredFeaturesVisitor(MathFeatureDescriptorWithIndex<IFeature>[] features)
    {
        this.features = features.ToDictionary(f => f.Parameter, f => f.Feature);
    }

    public ISet<IFeatureDescriptor<IFeature>> Visit(TernaryExpression expression)
    {
        var map = new HashSet<IFeatureDescriptor<IFeature>>();

        var left = expression.LeftExpression.Accept(this);
        var middle = expression.MiddleExpression.Accept(this);
        var right = expression.RightExpression.Accept(this);

        map.UnionWith(left);
        map.UnionWith(middle);
        map.UnionWith(right);

        return map;
    }

    public ISet<IFeatureDescriptor<IFeature>> Visit(BinaryExpression expression)
    {
        var map = new HashSet<IFeatureDescriptor<IFeature>>();

        var left = expression.LeftExpression.Accept(this);
        var right = expression.RightExpression.Accept(this);

        map.UnionWith(left);
        map.UnionWith(right);

        return map;
    }

    /// <summary>
    /// Returns the child's set itself rather than a copy; every caller only unions it into a fresh
    /// set.
    /// </summary>
    public ISet<IFeatureDescriptor<IFeature>> Visit(UnaryExpression expression)
    {
        return expression.Expression.Accept(this);
    }

    /// <summary>
    /// Literals never refer to a feature.
    /// </summary>
    public ISet<IFeatureDescriptor<IFeature>> Visit(ValueExpression expression)
    {
        return new HashSet<IFeatureDescriptor<IFeature>>();
    }

    public ISet<IFeatureDescriptor<IFeature>> Visit(Function function)
    {
        var map = new HashSet<IFeatureDescriptor<IFeature>>();

        switch (function.Identifier.Name)
        {
            case "Parent":
            case "Child":
                // The loop starts at index 1, so an identifier given as the first parameter of
                // Parent or Child is not collected.
                for (int i = 1; i < function.Parameters.Count; i++)
                {
                    var value = function.Parameters[i].Accept(this);

                    map.UnionWith(value);
                }

                break;

            case "Reference":
                // Only the first parameter is scanned, so features named in the second are not
                // collected.
                var value1 = function.Parameters[0].Accept(this);

                map.UnionWith(value1);
                break;

            default:
                foreach (var parameter in function.Parameters)
                {
                    var value = parameter.Accept(this);

                    map.UnionWith(value);
                }

                break;
        }

        return map;
    }

    /// <summary>
    /// Names with no matching descriptor give an empty set rather than an error.
    /// </summary>
    public ISet<IFeatureDescriptor<IFeature>> Visit(Identifier identifier)
    {
        if (features.TryGetValue(identifier.Name, out var feature))
        {
            return new HashSet<IFeatureDescriptor<IFeature>>() { feature };
        }

        return new HashSet<IFeatureDescriptor<IFeature>>();
    }

    public ISet<IFeatureDescriptor<IFeature>> Visit(LogicalExpressionList list)
    {
        var map = new HashSet<IFeatureDescriptor<IFeature>>();

        foreach (var expression in list)
        {
            var value = expression.Accept(this);

            map.UnionWith(value);
        }

        return map;
    }
}
