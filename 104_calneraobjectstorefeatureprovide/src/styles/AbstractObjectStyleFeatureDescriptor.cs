/*
 * Base for features that expose object style attributes, grouped under "Attributes". It picks a
 * comparer from the data type of the requested value.
 */
using calnera.objectstore.features;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider.styles;

public abstract class AbstractObjectStyleFeatureDescriptor : FeatureDescriptor<ObjectStyleFeature>
{
    protected AbstractObjectStyleFeatureDescriptor (String id, String name) : base(id, name)
    {
    }

    public override String Group
    {
        get { return "Attributes"; }
    }

    /// <summary>
    /// Double and String values are compared by index. Any other data type gets no comparer and
    /// returns null.
    /// </summary>
    public override IComparer<IFeature> GetComparer (int valueIndex)
    {
        var dataType = this.GetValueType (valueIndex);
        switch (dataType)
        {
            case ValueDataType.Double:
                return new DoubleValueFeatureComparer (valueIndex);
            case ValueDataType.String:
                return new StringValueComparer(valueIndex);
            case ValueDataType.HSVColor:
                // The HSV comparer takes no index and always compares the feature's HSVColorValue.
                return new HSVColorComparer();
        }
        return null;
    }
}

/// <summary>
/// Orders style features by HSVColorValue and uses that same value as the hash. A null feature
/// hashes to 0.
/// </summary>
class HSVColorComparer : FeatureComparer<ObjectStyleFeature>
{
    protected override Int32 CompareFeatures (ObjectStyleFeature a, ObjectStyleFeature b)
    {
        return a.HSVColorValue.CompareTo (b.HSVColorValue);
    }

    protected override Int32 GetHashCodeForFeature (ObjectStyleFeature obj)
    {
        if (obj == null)
            return 0;

        return obj.HSVColorValue;
    }
}
