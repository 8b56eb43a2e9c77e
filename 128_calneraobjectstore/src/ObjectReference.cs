using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore
{
    /// <summary>
    /// References another object or is a NULL reference.
    /// </summary>
    public class ObjectReference
    {
        /// <summary>
        /// Id of the referenced object.
        /// </summary>
        public long RefId { get; set; }
    }
}
