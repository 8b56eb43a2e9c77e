/*
 * Swaps two array elements in place; an out-of-range index throws.
 */
namespace calnera.objectstore.math
{
    public static class VectorExtensions
    {
        public static void Swap<T>(this T[] vector, int i, int j)
        {
            var z = vector[i]; vector[i] = vector[j]; vector[j] = z;
        }
    }
}
