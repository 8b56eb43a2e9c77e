namespace calnera.eve.meshing
{
    /// <summary>A triangle mesh made by the mesher or by the shape builders (Sphere, TubeStrip).</summary>
    public class MesherResult
    {
        public Vertex[] Vertices { get; set; } = new Vertex[0];
        public Face[] Faces { get; set; } = new Face[0];

        public bool IsEmpty => Vertices == null || Faces == null || Vertices.Length == 0 || Faces.Length == 0;

        /// <summary>
        /// Bi-Laplacian smoothing of the mesh in place (see BiLaplacian.Smooth); a pass that grows
        /// the surface area metric by more than maxSurfaceAreaMetricRatio stops the smoothing.
        /// </summary>
        public void HighOrderSmooth(SmoothType type, int iterations, float lambda, float maxSurfaceAreaMetricRatio)
        {
            if (IsEmpty) return;
            BiLaplacian.Smooth(type, Vertices, Faces, iterations, lambda, maxSurfaceAreaMetricRatio);
        }
    }
}
