using System;

using calnera.eve.opengl.geometry;

namespace calnera.eve.opengl.geometry
{
    /// <summary>
    /// Wrapper around a native triangle mesh
    /// </summary>
    public class Mesh : IDisposable
    {
        private unsafe void* m_internalMesh = null; // pointer to the original OpenMesh object

        private unsafe Mesh(void *internalMesh)
        {
            this.m_internalMesh = internalMesh;
        }

        /// <summary>
        /// Instantiates a copy of the given Mesh
        /// </summary>
        /// <param name="mesh">the mesh to copy</param>
        public unsafe Mesh(Mesh mesh)
        {
            // The clone is owned by this instance and freed in Dispose, separately from the source
            // mesh.
            this.m_internalMesh = NativeMethods.MESH_cloneMesh(mesh.m_internalMesh);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Instantiates an empty Mesh
        /// </summary>
        public Mesh()
        {
        }

        // Finalizer
        ~Mesh()
        {
            // The finalizer also deletes the native mesh, since Dispose(bool) ignores its
            // argument.
            Dispose(false);
        }

        public unsafe void Clear()
        {
            // A default-constructed Mesh holds a null pointer, which is passed through unchanged.
            NativeMethods.MESH_clear(this.m_internalMesh);
            GC.KeepAlive(this);
        }

        public unsafe int n_faces()
        {
            int r = NativeMethods.MESH_n_faces(this.m_internalMesh);
            GC.KeepAlive(this);
            return r;
        }


        /************
         * Private *
         ************/

        /// <summary>
        /// Dispose both managed/unmanaged mesh 
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual unsafe void Dispose(bool disposing)
        {
            // get rid of unmanaged resources
            {
                // Runs for both disposing values; setting the pointer to null afterwards makes a
                // second Dispose pass null instead of a freed pointer.
                NativeMethods.MESH_delMesh(this.m_internalMesh);
                this.m_internalMesh = null;
            };
        }

        /// <summary>
        /// Use C# Dispose pattern to dispose a Mesh
        /// </summary>
        public void Dispose()
        {
            // Call destructor when disposed
            Dispose(true);
            // Advice GC that Mesh has been disposed
            GC.SuppressFinalize(this);
            // Keeps this instance reachable until after the native delete, so the finalizer cannot
            // run in parallel.
            GC.KeepAlive(this);
        }

    }
}
