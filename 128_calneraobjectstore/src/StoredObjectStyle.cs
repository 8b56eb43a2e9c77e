/*
 * Stores one style string per object, keyed by the object id in the Id column with the text in
 * Value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace calnera.objectstore
{
    [Table("ObjectStyles")]
    public class StoredObjectStyle
    {
        [Key]
        [Column("Id")]
        public long ObjectId { get; set; }

        [Column("Value")]
        public string Style { get; set; }
    }
}
