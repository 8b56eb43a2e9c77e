/*
 * Adds a WHERE condition that drops every object having a non-deleted parent with type id 40
 * through the Parent2Children relation.
 */
using System.Globalization;

namespace calnera.objectstore.sqlite.queries
{
  internal class NoTrackParentCondition : IQueryPart
  {
    public void Build(IQueryBuilder builder)
    {
      string table = builder.ObjectsTableAlias;
      string relationTable = builder.AddAlias("p2c");
      string parentTable = builder.AddAlias("parent");
      string trackTypeId = 40.ToString(CultureInfo.InvariantCulture);
      // Parents whose IsDeleted is not 0 are ignored, so an object whose only such parent is
      // deleted still passes.
      string where = $@"NOT EXISTS ( SELECT 1 FROM [Parent2Children] {relationTable}
    INNER JOIN [Objects] {parentTable} ON {relationTable}.[Parent_Id] = {parentTable}.[Id]
    WHERE {relationTable}.[Child_Id] = {table}.[Id] AND {parentTable}.[Type_Id] = {trackTypeId} AND {parentTable}.[IsDeleted] = 0
)";
      builder.AddWhere(where);
    }
  }
}
