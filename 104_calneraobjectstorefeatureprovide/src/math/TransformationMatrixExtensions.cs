namespace calnera.objectstore.math
{
    /// <summary>
    /// The matrices of <see cref="TransformationMatrix"/> applied in the call form the oriented box descriptors use.
    /// </summary>
    internal static class TransformationMatrixExtensions
    {
        /// <summary>
        /// The direction turned by the matrix: its upper 3x3 part times the column vector, without the translation.
        /// </summary>
        public static Vector3D TransformVector(this double[,] matrix, Vector3D vector)
        {
            return new Vector3D(
                matrix[0, 0] * vector.X + matrix[0, 1] * vector.Y + matrix[0, 2] * vector.Z,
                matrix[1, 0] * vector.X + matrix[1, 1] * vector.Y + matrix[1, 2] * vector.Z,
                matrix[2, 0] * vector.X + matrix[2, 1] * vector.Y + matrix[2, 2] * vector.Z);
        }
    }
}
