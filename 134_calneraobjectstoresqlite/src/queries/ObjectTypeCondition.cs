/*
 * Restricts the objects query to the given type ids, using equality for a single id and an IN list
 * otherwise.
 */
using System.Globalization;
using System.Linq;

namespace calnera.objectstore.sqlite.queries
{
  internal class ObjectTypeCondition : IQueryPart
  {
    private readonly int[] m_typeIds;

    public ObjectTypeCondition(int[] typeIds)
    {
      m_typeIds = typeIds;
    }

    public void Build(IQueryBuilder builder)
    {
      string table = builder.ObjectsTableAlias;
      if (m_typeIds.Length == 1)
      {
        string typeId = m_typeIds[0].ToString(CultureInfo.InvariantCulture);
        builder.AddWhere(table + ".Type_Id = " + typeId);
      }
      else
      {
        // Example: {3, 7} gives o.Type_Id IN (3,7). Invariant culture keeps the digits free of
        // locale-specific formatting.
        string typeIds = string.Join(",", m_typeIds.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        builder.AddWhere(table + ".Type_Id IN (" + typeIds + ")");
      }
    }
  }
}
