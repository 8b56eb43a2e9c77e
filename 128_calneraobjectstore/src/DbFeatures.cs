/*
 * Maps feature definitions, their value descriptors and per-object feature values to database
 * tables through data annotation attributes. A DbFeature owns DbFeatureValueInfo rows, which point
 * back to it through the Feature_Id column. Each stored value references one value info and one
 * StorageObject, and the concrete subclass chooses both the table and the CLR type of its Value
 * column.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore
{
    [Table("Features")]
    public class DbFeature
    {
        [Key]
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string FactoryId { get; set; }
        public string Name { get; set; }
        public string Parameter { get; set; }

        // Navigation property
        public ICollection<DbFeatureValueInfo> Values { get; set; }
    }

    [Table("FeatureValues")]
    public class DbFeatureValueInfo
    {
        [Key]
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        [Column("Type")]
        public byte FeatureValueType { get; set; }

        [Column("Feature_Id")]
        public int FeatureId { get; set; }
    }

    public abstract class DbFeatureValue
    {
        /// <summary>
        /// Info_Id and Object_Id form a composite key in the given Order, so each value table holds
        /// at most one value per value info and object.
        /// </summary>
        [Key]
        [Column("Info_Id", Order = 0)]
        public int ValueInfoId { get; set; }

        [Key]
        [Column("Object_Id", Order = 1)]
        public long ObjectId { get; set; }

        /// <summary>
        /// The named foreign key ties this navigation to the ValueInfoId key column rather than to
        /// a separate column.
        /// </summary>
        [ForeignKey("ValueInfoId"), Required]
        public virtual DbFeatureValueInfo ValueInfo { get; set; }

        [ForeignKey("ObjectId"), Required]
        public virtual StorageObject Object { get; set; }
    }

    [Table("Features_Int32")]
    public class IntDbFeatureValue : DbFeatureValue
    {
        public int Value { get; set; }
    }

    [Table("Features_Int64")]
    public class LongDbFeatureValue : DbFeatureValue
    {
        public long Value { get; set; }
    }

    [Table("Features_Double")]
    public class DoubleDbFeatureValue : DbFeatureValue
    {
        public double Value { get; set; }
    }

    [Table("Features_String")]
    public class StringDbFeatureValue : DbFeatureValue
    {
        public string Value { get; set; }
    }
}
