/*
 * Restricts the query to objects that are children of any given parent id, by joining
 * Parent2Children and matching Parent_Id against an inline IN list.
 */
using System.Linq;

namespace calnera.objectstore.sqlite.queries
{
    internal class HasParentCondition : IQueryPart
    {
        private readonly long[] parentIds;

        public HasParentCondition(long[] parentIds)
        {
            this.parentIds = parentIds;
        }

        public void Build(IQueryBuilder builder)
        {
            var cAlias = builder.ObjectsTableAlias;

            var p2cAlias = builder.AddAlias("p2c");
            builder.AddJoin($"JOIN [Parent2Children] as {p2cAlias} ON {cAlias}.Id = {p2cAlias}.Child_Id");

            // Ids are written with invariant culture and joined with commas, so {3, 15} becomes
            // "3,15".
            var pid = string.Join(",", parentIds.Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            builder.AddWhere($"{p2cAlias}.Parent_Id IN ({pid})");
        }
    }
}
