
/*
 * Pairs a mesh request with the positive trace id that MeshService found for its segment, so the
 * request can go to the trace mesher and, if tracing fails, go back to the meshing worker as a
 * plain mesh request.
 */
namespace calnera.objectstore.meshing.Service
{
    /// <summary>
    /// Passing the wrapped request to the base record's copy constructor copies its fields, so this
    /// record also reads as that same mesh request.
    /// </summary>
    public record TraceMeshRequest(long TraceId, MeshRequest MeshRequest) : MeshRequest(MeshRequest);
}
