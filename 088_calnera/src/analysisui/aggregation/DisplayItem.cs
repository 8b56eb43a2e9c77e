/*
 * Pairs a value with its display name. ToString shows the name, and implicit conversions unwrap
 * the value or build an item from a (value, label) tuple.
 */
namespace calnera.analysisui.aggregation;

public record DisplayItem<T>(T Value, string DisplayName)
{
    public override string ToString()
    {
        return DisplayName;
    }

    public static implicit operator T(DisplayItem<T> item)
    {
        return item.Value;
    }

    public static implicit operator DisplayItem<T>((T value, string label) valueAndName)
    {
        return new DisplayItem<T>(valueAndName.value, valueAndName.label);
    }
}
