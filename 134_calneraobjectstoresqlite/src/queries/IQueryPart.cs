/*
 * A piece of a query that writes itself into a builder.
 */
namespace calnera.objectstore.sqlite.queries
{
    internal interface IQueryPart
    {
        void Build(IQueryBuilder builder);
    }
}
