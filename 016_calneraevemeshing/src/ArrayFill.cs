namespace calnera.eve.meshing
{
    /// <summary>Array.Fill of newer frameworks, for net48.</summary>
    internal static class ArrayFill
    {
        extension(System.Array)
        {
            public static void Fill<T>(T[] array, T value)
            {
                for (int i = 0; i < array.Length; i++)
                    array[i] = value;
            }
        }
    }
}
