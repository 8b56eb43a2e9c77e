/*
 * Reads a named entry of a ValueCollection as a bool: true only when the stored object is a boxed
 * bool; null or any other type gives false, with value false.
 */
using com.quararex.types.collections;

namespace Zenlelio.PA.TWX.Shared.Extensions
{
    public static class ValueCollectionExtensions
    {
        public static bool TryGetBoolean(this ValueCollection source, string name, out bool value)
        {
            value = false;
            object rawValue = source.getValue(name);
            if (rawValue == null)
            {
                return false;
            }

            if (rawValue is bool)
            {
                value = (bool)rawValue;
                return true;
            }

            return false;
        }
    }
}
