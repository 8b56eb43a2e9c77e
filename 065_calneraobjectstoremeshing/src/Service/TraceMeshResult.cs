/*
 * Pairs a trace mesh request with its resulting geometry instances. The base part is built from
 * the request, and the request itself is kept in a field.
 */
using calnera.eve;
using System.Collections.Generic;

namespace calnera.objectstore.meshing.Service
{
    public record TraceMeshResult(TraceMeshRequest Request, List<GeometryInstance> Surfaces) : TraceMeshRequest(Request)
    {
        private readonly TraceMeshRequest _Request = Request;
        private readonly List<GeometryInstance> _Surfaces = Surfaces;

        /// <summary>
        /// Hides the inherited member named Request and returns the stored request.
        /// </summary>
        public new TraceMeshRequest Request
        {
            get => _Request;
            init => _Request = value;
        }

        public List<GeometryInstance> Surfaces
        {
            get => _Surfaces;
            init => _Surfaces = value;
        }
    }
}
