using System.ComponentModel.DataAnnotations;

namespace calnera.objectstore
{
    /// <summary>
    /// Geometry stored as binary blobs; Flags tell which vertex properties are in Data.
    /// </summary>
    public class Mesh
    {
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// Contains the vertex data of the mesh.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Transformation for the mesh vertices relative to the absolute world system (so relative to the other meshes).
        /// </summary>
        public byte[] Transformation { get; set; }

        /// <summary>
        /// Material properties of the mesh for display. Can be empty which means just use the default.
        /// </summary>
        public byte[] Materials { get; set; }

        /// <summary>
        /// Arbitrary additional data. Can be empty.
        /// </summary>
        public byte[] Metadata { get; set; }

        /// <summary>
        /// Contains flags that describe which mesh property is contained in Data.
        /// </summary>
        public int Flags { get; set; }
    }
}
