/*
 * Turns a property model into its matching view. GenerateView first looks up the model's exact
 * runtime type in a table of constructors. It then handles generic options models by closing the
 * matching generic view type over the model's type arguments through reflection. Any other model
 * falls back to FallbackPropertyView.
 */
using calnera.analysis.ui.wpf;
using System;
using System.Collections.Generic;

namespace calnera.vision.ui.wpf.deprecated;

public class DefaultPropertyViewGenerator : IPropertyViewGenerator
{
    /// <summary>
    /// Keys are exact runtime types, so a subclass of a listed model is not found here, and each
    /// lambda's as-cast therefore always succeeds. IntensityPropertyModel chooses between two
    /// views: with exactly two Tools it gets the variant with an extra button.
    /// </summary>
    private readonly Dictionary<Type, Func<PropertyModelBase, PropertyView>> m_propertyGenerators = new()
    {
        { typeof(BooleanPropertyModel), prop => new BooleanPropertyView(prop as BooleanPropertyModel)},
        { typeof(DoublePropertyModel), prop => new DoublePropertyView(prop as DoublePropertyModel)},
        { typeof(DoubleRangePropertyModel), prop => new DoubleRangePropertyView(prop as DoubleRangePropertyModel)},
        { typeof(FilePropertyModel), prop => new FilePropertyView(prop as FilePropertyModel)},
        { typeof(IntegerPropertyModel), prop => new IntegerPropertyView(prop as IntegerPropertyModel)},
        { typeof(IntensityDifferencePropertyModel), prop => new IntensityDifferencePropertyView(prop as IntensityDifferencePropertyModel)},
        { typeof(IntensityDifferenceRangePropertyModel), prop => new IntensityDifferenceRangePropertyView(prop as IntensityDifferenceRangePropertyModel)},
        { typeof(IntensityPropertyModel), prop => (prop.Tools?.Length == 2) ? new IntensityPropertyWithExButtonView(prop as IntensityPropertyModel) : new IntensityPropertyView(prop as IntensityPropertyModel)},
        { typeof(IntensityRangePropertyModel), prop => new IntensityRangePropertyView(prop as IntensityRangePropertyModel)},
        { typeof(KernelPropertyModel), prop => new KernelPropertyView(prop as KernelPropertyModel)},
        { typeof(KernelRangePropertyModel), prop => new KernelRangePropertyView(prop as KernelRangePropertyModel)},
        { typeof(PercentagePropertyModel), prop => new PercentagePropertyView(prop as PercentagePropertyModel)},
        { typeof(PercentageRangePropertyModel), prop => new PercentageRangePropertyView(prop as PercentageRangePropertyModel)},
        { typeof(SeparatorModel), prop => new SeparatorView(prop as SeparatorModel)},
        { typeof(TagsPropertyModel), prop => new TagInputPropertyView(prop as TagsPropertyModel)},
        { typeof(UnitSettingPropertyModel), prop => new UnitSettingPropertyView(prop as UnitSettingPropertyModel)},
        { typeof(UnitRangeSettingPropertyModel), prop => new UnitRangeSettingPropertyView(prop as UnitRangeSettingPropertyModel)}
    };

    /// <summary>
    /// Only generic model types reach the options branches, so a non-generic model missing from the
    /// table ends in FallbackPropertyView. Among options models, GroupOptions takes precedence over
    /// the two-tool check.
    /// </summary>
    public PropertyView GenerateView(PropertyModelBase property)
    {
        var type = property.GetType();
        if (m_propertyGenerators.TryGetValue(type, out var generator))
        {
            return generator(property);
        }
        else if (type.IsGenericType)
        {
            // This test comes before the OptionsPropertyModel check, so a
            // MultipleOptionsPropertyModel keeps its own view even if it also derives from
            // OptionsPropertyModel.
            if (type.GetGenericTypeDefinition() == typeof(MultipleOptionsPropertyModel<>))
            {
                return CreateInstance(property, typeof(MultipleOptionsPropertyView<>));
            }
            else if (property is OptionsPropertyModel propOptions)
            {
                if (propOptions.GroupOptions)
                {
                    return CreateInstance(property, typeof(GroupedOptionsPropertyView<>));
                }
                else if (property.Tools?.Length == 2)
                {
                    return CreateInstance(property, typeof(OptionsPropertyWithExButtonView<>));
                }
                return CreateInstance(property, typeof(OptionsPropertyView<>));
            }
        }
        return new FallbackPropertyView(property);
    }

    /// <summary>
    /// Closes the open generic view type with the model's own type arguments, so
    /// OptionsPropertyView&lt;&gt; for a model over T becomes OptionsPropertyView&lt;T&gt;, then
    /// calls a constructor taking the model. The view needs the same number of type parameters and
    /// such a constructor, otherwise MakeGenericType or Activator.CreateInstance throws.
    /// </summary>
    private static PropertyView CreateInstance(PropertyModelBase property, Type genericViewType)
    {
        var viewType = genericViewType.MakeGenericType(property.GetType().GetGenericArguments());
        return (PropertyView)Activator.CreateInstance(viewType, property);
    }
}
