/*
 * Builds an array of count elements, each filled with a newly constructed T instead of the type's
 * default value.
 */
namespace calnera.objectstore.regionmask
{
    internal static class ArrayHelper
    {
        public static T[] Create<T>(int count) where T : new()
        {
            T[] array = new T[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = new T();
            }
            return array;
        }
    }
}
