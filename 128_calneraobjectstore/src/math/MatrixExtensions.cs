namespace calnera.objectstore.math
{
    public static class MatrixExtensions
    {
        /// <summary>
        /// Swaps rows i and j in place.
        /// </summary>
        public static void Swap<T>(this T[,] matrix, int i, int j)
        {
            for (int c = 0; c < matrix.GetLength(1); c++)
            {
                var z = matrix[i, c]; matrix[i, c] = matrix[j, c]; matrix[j, c] = z;
            }
        }
    }
}
