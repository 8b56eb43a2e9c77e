/*
 * Maps one style rule row in the StyleRules table: a style string applied to a tag within a scope,
 * with an order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore;

[Table("StyleRules")]
public class StyleRule
{
    [Key]
    public long Id { get; set; }

    public ObjectTag Tag { get; set; }

    public int Order { get; set; }

    [NotMapped]
    public ScopeID ScopeID { get; set; }

    [Column("Scope")]
    public long InternalScopeId
    {
        get { return ScopeID!.Value; }
        // The stored long is wrapped in a new ScopeID, so the mapped column and the unmapped
        // property stay in step.
        set { ScopeID = new ScopeID(value); }
    }

    [Column("Value")]
    public string Style { get; set; }

}
