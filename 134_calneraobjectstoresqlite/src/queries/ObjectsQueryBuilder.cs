using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace calnera.objectstore.sqlite.queries
{
  /// <summary>
  /// Collects select, join and where fragments from query parts, then joins them into one prepared
  /// command; all where fragments are combined with AND.
  /// </summary>
  internal class ObjectsQueryBuilder : IQueryBuilder
  {
    /// <summary>
    /// Builds a SQL command for querying objects from the database.
    /// </summary>
    /// <param name="connection">The database connection to use for building the query.</param>
    /// <param name="selectClause">The part of the SQL query that defines what fields should be retrieved (e.g., SELECT Id or SELECT Id, Name).</param>
    /// <param name="queryParts">Additional parts of the SQL query that will be used to customize the search conditions (e.g., WHERE statements).</param>
    /// <returns>A DbCommand object that represents a constructed SQL query.</returns>
    public static DbCommand Build(DbConnection connection, IQueryPart selectClause, IEnumerable<IQueryPart> queryParts)
    {
      DbCommand dbCommand = connection.CreateCommand();
      ObjectsQueryBuilder builder = new ObjectsQueryBuilder(dbCommand);
      builder.Build(selectClause, queryParts);
      return dbCommand;
    }

    private readonly DbCommand m_dbCommand;
    /// <summary>
    /// "o" is reserved up front because it is the fixed objects table alias, so AddAlias never
    /// hands it out again.
    /// </summary>
    private readonly HashSet<string> m_aliasses = new HashSet<string>() { "o" };
    private string m_select = string.Empty;
    private readonly List<string> m_joins = new List<string>();
    private readonly List<string> m_wheres = new List<string>();

    private ObjectsQueryBuilder(DbCommand dbCommand)
    {
      m_dbCommand = dbCommand;
    }

    string IQueryBuilder.ObjectsTableAlias => "o";

    string IQueryBuilder.AddAlias(string name)
    {
      string newName = name;
      // find a free alias
      int counter = 1;
      // The counter starts at 1 and is pre-incremented, so the first clash yields name2, then
      // name3; asking for "o2t" three times gives o2t, o2t2, o2t3.
      while (m_aliasses.Contains(newName))
      {
        newName = name + (++counter).ToString(CultureInfo.InvariantCulture);
      }
      m_aliasses.Add(newName);
      return newName;
    }

    void IQueryBuilder.SetSelect(string select)
    {
      m_select = select;
    }

    void IQueryBuilder.AddJoin(string join)
    {
      m_joins.Add(join);
    }

    void IQueryBuilder.AddWhere(string where)
    {
      m_wheres.Add(where);
    }

    DbParameter IQueryBuilder.AddParameter(object value)
    {
      DbParameter dbParamter = m_dbCommand.CreateParameter();
      // Names follow the current parameter count, so they stay unique only while every parameter
      // on this command is added through this method: the first is @p0, the next @p1.
      dbParamter.ParameterName = $"@p{m_dbCommand.Parameters.Count}";
      // A null value is stored as DBNull because a provider parameter does not accept a CLR null.
      dbParamter.Value = value ?? DBNull.Value;
      m_dbCommand.Parameters.Add(dbParamter);
      return dbParamter;
    }

    /// <summary>
    /// Builds the sql command
    /// </summary>
    /// <param name="selectClause">selectClause is used throughout this function as the place where the fields to select are configured</param>
    /// <param name="queryParts">queryParts contain the conditions to filter the query</param>
    private void Build(IQueryPart selectClause, IEnumerable<IQueryPart> queryParts)
    {
      // The select part runs first so that it sets m_select before any condition adds joins or
      // wheres; a later SetSelect call would replace the earlier one.
      selectClause.Build(this);
      foreach (var part in queryParts)
      {
        part.Build(this);
      }

      StringBuilder sb = new StringBuilder();
      sb.AppendLine(m_select);
      foreach (string join in m_joins)
      {
        sb.AppendLine(join);
      }

      // With no conditions the WHERE keyword is left out entirely, so the query returns every row
      // of the select.
      if (m_wheres.Count > 0)
      {
        sb.AppendLine("WHERE ");
        bool first = true;
        foreach (string where in m_wheres)
        {
          if (!first)
          {
            sb.AppendLine("AND ");
          }

          sb.AppendLine(where);
          first = false;
        }
      }

      m_dbCommand.CommandText = sb.ToString();
      // Prepare runs only after the full text is set, because the command text is final only after
      // every part has been built.
      m_dbCommand.Prepare();
    }
  }
}
