namespace TeltaTec.Scripting
{
    /// <summary>
    /// A copy clone of ImageAbstraction.Point3D that can be used in <see cref="ScriptingTypeAttribute"/>.
    /// </summary>
    public struct Point3D
    {
        /// <summary>
        /// Public fields in the same X, Y, Z order as the bounds structs.
        /// </summary>
        public int X;
        public int Y;
        public int Z;
    }
}
