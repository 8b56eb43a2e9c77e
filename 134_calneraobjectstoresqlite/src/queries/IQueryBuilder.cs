/*
 * Contract that query parts use to add the select text, joins, where clauses, aliases and
 * parameters of a single SQL query.
 */
using System.Data.Common;

namespace calnera.objectstore.sqlite.queries
{
    internal interface IQueryBuilder
    {
        string ObjectsTableAlias { get; }
        string AddAlias(string name = "t");

        void SetSelect(string select);
        void AddJoin(string join);
        void AddWhere(string where);

        DbParameter AddParameter(object value);
    }
}
