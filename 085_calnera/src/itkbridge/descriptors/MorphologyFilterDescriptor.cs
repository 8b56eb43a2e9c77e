/*
 * Describes the erode/dilate filter. createProperties offers a morphology type that defaults to
 * Erode and a radius that defaults to 4. createFilter copies both by position onto a new filter.
 */
using System;
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
namespace calnera.itkbridge.descriptors;

internal class MorphologyFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// The type
    /// </summary>
    private static int TYPE = 0;
    /// <summary>
    /// The radius
    /// </summary>
    private static int RADIUS = 1;
    /// <summary>
    /// Initializes a new instance of the <see cref="MorphologyFilterDescriptor"/> class.
    /// </summary>
    public MorphologyFilterDescriptor()
        : base("calnera.itkbridge.filters.MorphologyFilter", "Basic Morphology Filter", "Morphology")
    {
        Description = "Erode or Dilate an image using grayscale morphology.\n";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        return new Property[] {
                new MorphologyTypeProperty(TYPE, "Type", MorphologyType.Erode) {
                    Description = ResourceStrings.GetString("MorphologyFilter_Type_Description")
                },
                new IntegerProperty(RADIUS, "Radius", 4) {
                    Description = ResourceStrings.GetString("MorphologyFilter_Radius_Description")
                }
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new MorphologyFilter();
        // Type is read through MorphologyTypeProperty, which holds the enum directly and saves it
        // as an int. The filter validates only Radius, accepting 1 to 128, so the type is passed
        // on without a check.
        filter.Type = (properties[0] as MorphologyTypeProperty).MorphologyTypeValue;
        filter.Radius = (properties[1] as IntegerProperty).IntValue;
        return filter;
    }
}
