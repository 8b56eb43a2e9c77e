/*
 * Filters the query to objects that no undeleted parent links to, using a correlated NOT EXISTS
 * subquery.
 */
namespace calnera.objectstore.sqlite.queries
{
    internal class HasNoParentsCondition : IQueryPart
    {
        public void Build(IQueryBuilder builder)
        {
            var cAlias = builder.ObjectsTableAlias;

            string p2cAlias = builder.AddAlias("p2c");
            string pAlias = builder.AddAlias("p");

            // Parents flagged IsDeleted are ignored, so an object whose only parents are deleted
            // still matches.
            builder.AddWhere($"NOT EXISTS(SELECT 1 FROM [Parent2Children] {p2cAlias} INNER JOIN [Objects] {pAlias} ON {p2cAlias}.Parent_Id = {pAlias}.Id WHERE {p2cAlias}.Child_Id={cAlias}.Id AND {pAlias}.IsDeleted = 0)");
        }
    }
}
