/*
 * Restricts the objects query to rows whose IsDeleted flag is 0.
 */
namespace calnera.objectstore.sqlite.queries
{
  internal class NotDeletedCondition : IQueryPart
  {
    public void Build(IQueryBuilder builder)
    {
      string table = builder.ObjectsTableAlias;
      builder.AddWhere(table + ".IsDeleted = 0");
    }
  }
}
