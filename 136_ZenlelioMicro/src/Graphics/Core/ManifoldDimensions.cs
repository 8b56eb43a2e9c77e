namespace Zenlelio.Micro.Graphics
{
    /// <summary>The dimensions of <see cref="SimplyConnectedManifoldAttribute"/> by the name of the space.</summary>
    public static class TopologicalDimension
    {
        public const int OnedimensionalSpace = 1;

        public const int TwodimensionalSpace = 2;

        public const int ThreedimensionalSpace = 3;
    }

    /// <summary>The dimensions of <see cref="SimplyConnectedManifoldAttribute"/> by the shape.</summary>
    public static class ManifoldTopology
    {
        /// <summary>An open line: a curve, dimension 1.</summary>
        public const int OpenLine = 1;
    }
}
