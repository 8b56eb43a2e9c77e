/*
 * Classifies ValueDataType values and maps them to byte codes.
 */
namespace calnera.objectstore.features;

public static class ValueDataTypeUtil
{
    /// <summary>
    /// DateTime, TimeSpan, Id and Boolean count as non-numeric, although they are stored as
    /// integers.
    /// </summary>
    public static bool IsNumeric(this ValueDataType type)
    {
        return type == ValueDataType.Double
               || type == ValueDataType.Integer
               || type == ValueDataType.Int32;
    }

    /// <summary>
    /// Id, Undefined and Other are not well known.
    /// </summary>
    public static bool IsWellKnown(ValueDataType type)
    {
        return type == ValueDataType.Double
               || type == ValueDataType.Integer
               || type == ValueDataType.String
               || type == ValueDataType.DateTime
               || type == ValueDataType.TimeSpan

               || type == ValueDataType.Int32
               || type == ValueDataType.Color
               || type == ValueDataType.Boolean;
    }

    /// <summary>
    /// Groups match the long, int, double and string groups in
    /// FeatureExtensions.FillIndexToValueMap. Undefined and Other both yield 0, so this code alone
    /// cannot tell them apart.
    /// </summary>
    public static byte GetDbValueType(ValueDataType type)
    {
        switch (type)
        {
            case ValueDataType.Undefined:
                return 0;

            case ValueDataType.Integer:
            case ValueDataType.Id:
            case ValueDataType.DateTime:
            case ValueDataType.TimeSpan:
                return 2;

            case ValueDataType.Int32:
            case ValueDataType.Boolean:
                return 1;

            case ValueDataType.Double:
                return 3;

            case ValueDataType.String:
            case ValueDataType.Color:
                return 4;
        }

        return 0;
    }
}
