/*
 * Tag entity stored in the Tags table and linked to storage objects through the Objects
 * collection.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore
{
    [Table("Tags")]
    public class ObjectTag
    {
        public ObjectTag()
        {
            // Starts with scope -1, the same as StorageObject. InternalScopeId is the mapped
            // Scope_Id column and only rewrites the unmapped ScopeID value.
            InternalScopeId = -1;
        }

        [Key]
        public long Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Column("Scope_Id")]
        public long InternalScopeId
        {
            get { return ScopeID.Value; }
            set { ScopeID = new ScopeID(value); }
        }

        [NotMapped]
        public ScopeID ScopeID { get; set; }
        public string Data { get; set; }

        public virtual ICollection<StorageObject> Objects { get; set; }
    }
}
