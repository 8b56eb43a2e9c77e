/*
 * Filters objects by tag ids in one of three modes: all listed tags, any listed tag, or no tag at
 * all.
 */
using System;
using System.Globalization;
using System.Linq;

namespace calnera.objectstore.sqlite.queries
{
  internal class TagIdsCondition : IQueryPart
  {
    private TagSelectionMode m_tagMode;
    private long[] m_tagIds;

    public TagIdsCondition(TagSelectionMode tagMode, long[] tagIds)
    {
      m_tagMode = tagMode;
      m_tagIds = tagIds;
    }

    /// <summary>
    /// NoTag needs no ids, while the other modes require a non-null, non-empty array.
    /// </summary>
    public static bool IsValid(TagSelectionMode mode, long[] tagIds)
    {
      return (mode == TagSelectionMode.NoTag) || ((tagIds != null) && (tagIds.Length != 0));
    }

    public void Build(IQueryBuilder builder)
    {
      string table = builder.ObjectsTableAlias;
      if (m_tagIds != null)
      {
        string tagIds = String.Join(",", m_tagIds.Select(id => id.ToString(CultureInfo.InvariantCulture)));

        if (m_tagMode == TagSelectionMode.AndTag)
        {
          // Use IN with GROUP BY/HAVING to count distinct tags per object
          // This counts how many of our tag IDs each object has
          string countAlias = builder.AddAlias("amount");
          string o2tAlias = builder.AddAlias("o2t");
          // The HAVING count is the number of ids given. Example: ids {4, 9} keep only objects
          // whose Objects2Tags rows include both tags, because COUNT(DISTINCT Tag_Id) must reach
          // 2.
          string tagCountStr = m_tagIds.Length.ToString(CultureInfo.InvariantCulture);
          string tagAnds = $@"{table}.Id IN ( SELECT Object_Id FROM ( SELECT Object_Id, COUNT(DISTINCT Tag_Id) {countAlias} FROM Objects2Tags {o2tAlias}
    WHERE {o2tAlias}.Tag_Id IN ({tagIds}) GROUP BY Object_Id HAVING {countAlias}={tagCountStr} ))";
          builder.AddWhere(tagAnds);
        }
        else if (m_tagMode == TagSelectionMode.OrTag)
        {
          string o2tTable = builder.AddAlias("o2t");
          // The join emits one row per matching tag, so an object carrying two of the listed tags
          // appears twice unless the select clause is distinct.
          builder.AddJoin($"JOIN [Objects2Tags] as {o2tTable} ON {table}.Id = {o2tTable}.Object_Id ");
          string tagIdFilter = $"{o2tTable}.Tag_Id IN ({tagIds})";
          builder.AddWhere(tagIdFilter);
        }
      }

      // NoTag ignores any ids that are given and keeps only objects with no Objects2Tags row.
      if (m_tagMode == TagSelectionMode.NoTag)
      {
        string cond = "(NOT EXISTS(SELECT 0 FROM [Objects2Tags] WHERE Object_Id=" + table + ".Id))";
        builder.AddWhere(cond);
      }
    }
  }
}
