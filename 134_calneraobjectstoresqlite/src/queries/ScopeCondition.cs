/*
 * Restricts the objects query to one scope by writing the scope id's numeric value, formatted with
 * invariant culture, into an equality test on Scope_Id.
 */
using System.Globalization;

namespace calnera.objectstore.sqlite.queries
{
  internal class ScopeCondition : IQueryPart
  {
    private ScopeID m_scopeId;

    public ScopeCondition(ScopeID scopeId)
    {
      m_scopeId = scopeId;
    }

    public void Build(IQueryBuilder builder)
    {
      string table = builder.ObjectsTableAlias;
      string scopeID = m_scopeId.Value.ToString(CultureInfo.InvariantCulture);
      builder.AddWhere(table + ".Scope_Id = " + scopeID);
    }
  }
}
