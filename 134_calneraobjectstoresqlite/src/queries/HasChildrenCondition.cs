/*
 * Adds a WHERE clause that keeps objects with at least one undeleted child, linked through
 * Parent2Children. Fresh aliases keep the subquery's tables apart from the outer query's objects
 * alias.
 */
namespace calnera.objectstore.sqlite.queries
{
    internal class HasChildrenCondition : IQueryPart
    {
        public void Build(IQueryBuilder builder)
        {
            var objectsTableAlias = builder.ObjectsTableAlias;
            var p2cAlias = builder.AddAlias("p2c");
            var childAlias = builder.AddAlias("c");

            builder.AddWhere($"EXISTS(SELECT 1 FROM [Parent2Children] {p2cAlias} INNER JOIN [Objects] {childAlias} ON {p2cAlias}.Child_Id = {childAlias}.Id" +
                $" WHERE {p2cAlias}.Parent_Id={objectsTableAlias}.Id AND {childAlias}.IsDeleted = 0)");
        }
    }
}
