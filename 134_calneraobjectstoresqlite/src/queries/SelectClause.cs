/*
 * Produces the SELECT ... FROM [Objects] head of the query and prefixes every column with the
 * objects alias, so later condition parts can refer to the same alias.
 */
using System.Linq;
using System.Text;

namespace calnera.objectstore.sqlite.queries
{
  internal class SelectClause : IQueryPart
  {
    private string[] m_columns;
    private bool m_distinct;

    public SelectClause(string[] columns, bool distinct = false)
    {
      m_columns = columns;
      m_distinct = distinct;
    }

    public void Build(IQueryBuilder builder)
    {
      string table = builder.ObjectsTableAlias;
      System.Text.StringBuilder sb = new StringBuilder();
      sb.Append(m_distinct ? "SELECT DISTINCT " : "SELECT ");
      for (int i = 0; i < m_columns.Length; i++)
      {
        if (i > 0)
        {
          sb.Append(',');
        }

        // Example: columns {"Id", "Name"} with distinct set give SELECT DISTINCT o.Id,o.Name FROM
        // [Objects] as o.
        sb.Append($"{table}.{m_columns[i]}");
      }
      sb.Append($" FROM [Objects] as {table}");
      builder.SetSelect(sb.ToString());
    }
  }
}
