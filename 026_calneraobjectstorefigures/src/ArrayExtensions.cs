/*
 * Makes shallow copies of one-level and jagged arrays, so a caller can change the copy's elements
 * without touching the source. A null source gives null.
 */
namespace calnera.objectstore.figures
{
    internal static class ArrayExtensions
    {
        public static T[] CopyArray<T>(this T[] source)
        {
			if (source == null) 
			{
				return null;
			}

			T[] copy = new T[source.Length];
            source.CopyTo(copy, 0);
            return copy;
        }

		public static T[][] CopyArrays<T>(this T[][] source)
		{
			if (source == null)
			{
				return null;
			}

			T[][] copy = new T[source.Length][];

			for (int i = 0; i < copy.Length; i++)
			{
				// A null inner array comes back as null, because the extension method returns null
				// for a null receiver.
				copy[i] = source[i].CopyArray();
			}

			return copy;
		}
	}
}
