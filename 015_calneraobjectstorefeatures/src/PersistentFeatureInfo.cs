/*
 * Pairs a persistent feature descriptor with per-slot scaling factors and a store ID that is
 * filled in later. AsPersistentFeatureValue turns a list of raw values into a GenericFeature
 * created by the descriptor, converting each value to the type the descriptor reports for its
 * slot.
 */
using calnera.ImageAbstraction;

namespace calnera.objectstore.features;

public class PersistentFeatureInfo
{
    public PersistentFeatureInfo(
        IPersistentFeatureDescriptor descriptor,
        double?[] factors
    )
    {
        Descriptor = descriptor;
        Factors = factors;
    }

    public IPersistentFeatureDescriptor Descriptor { get; }

    /// <summary>
    /// This is null until assigned, and saving values requires it to be set.
    /// </summary>
    public long? ID { get; set; }

    /// <summary>
    /// Indexed by value slot; a null entry means no scaling, and only Double slots read it.
    /// </summary>
    public double?[] Factors { get; }

    public GenericFeature AsPersistentFeatureValue(
        IReadOnlyList< object > values
    )
    {
        var factors = this.Factors;
        var persistentFeatureDescriptor = this.Descriptor;
        var persistentFeature
            = persistentFeatureDescriptor.CreateFeature();
        // Slots are taken from the values list, so factors must have an entry at every Double slot
        // index reached here.
        for ( int index = 0; index < values.Count; index++ )
        {
            var value = values[ index ];
            var type
                = FeatureDescriptorExtensions.GetValueType(
                    persistentFeatureDescriptor,
                    index
                );
            switch ( type )
            {
                case ValueDataType.Double:
                    // For example, a factor of 1000 turns an input of 2.5 into a stored 2500.
                    double factor = factors[ index ] ?? 1.0;
                    var doubleValue = Convert.ToDouble(value);
                    doubleValue *= factor;
                    persistentFeature.SetValue(index, doubleValue);
                    break;

                case ValueDataType.Integer:
                case ValueDataType.Id:
                    // Integer and Id slots keep a null as a null long instead of converting it.
                    if ( value is null )
                    {
                        persistentFeature.SetValue( index, (long?)null );
                    }
                    else
                    {
                        persistentFeature.SetValue( index, (long?)Convert.ToInt64( value ) );
                    }

                    break;

                case ValueDataType.Int32:
                    persistentFeature.SetValue( index, Convert.ToInt32( value ) );
                    break;

                case ValueDataType.String:
                    persistentFeature.SetValue( index, Convert.ToString( value ) );
                    break;

                // DateTime and TimeSpan slots accept only values that already have that type; any
                // other value falls to the default case and throws.
                case ValueDataType.DateTime when value is DateTime time:
                    persistentFeature.SetValue( index, time );
                    break;

                case ValueDataType.TimeSpan when value is TimeSpan time2:
                    persistentFeature.SetValue( index, time2 );
                    break;

                case ValueDataType.Boolean:
                    persistentFeature.SetValue( index, Convert.ToBoolean( value ) );
                    break;

                default:
                    throw new InvalidOperationException(
                        $"Failed to serialize value {value} at index {index} of [{string.Join( ", ", values )}]. The descriptor returns data type {type} for that index, and I don't know how to serialize that data type."
                    );
            }
        }

        return persistentFeature;
    }
}
