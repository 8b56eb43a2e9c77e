/*
 * Filters objects by tag names in all-tags, any-tag or no-tag mode, passing each name to the query
 * as a command parameter.
 */
using System.Globalization;

namespace calnera.objectstore.sqlite.queries
{
  internal class TagNamesCondition : IQueryPart
  {
    private TagSelectionMode m_tagMode;
    private string[] m_tagNames;

    public TagNamesCondition(TagSelectionMode tagMode, string[] tagNames)
    {
      m_tagMode = tagMode;
      m_tagNames = tagNames;
    }

    public static bool IsValid(TagSelectionMode mode, string[] tagNames)
    {
      // Follows the same validity rule as TagIdsCondition: NoTag accepts null or empty names, and
      // the other modes need at least one name.
      return (mode == TagSelectionMode.NoTag) || ((tagNames != null) && (tagNames.Length != 0));
    }

    public void Build(IQueryBuilder builder)
    {
      string table = builder.ObjectsTableAlias;
      // Both aliases are reserved on every call, even when NoTag leaves them unused, so later
      // parts asking for the same names get numbered aliases such as o2t2.
      string o2tTable = builder.AddAlias("o2t");
      string tagsTable = builder.AddAlias("t");
      if (m_tagNames != null)
      {
        if ((m_tagMode == TagSelectionMode.AndTag) && (m_tagNames.Length == 1))
        {
          // With a single name, all-tags and any-tag select the same objects, so the join form is
          // used instead. The field itself is overwritten, so later Build calls also see OrTag.
          m_tagMode = TagSelectionMode.OrTag;
        }

        // Using IN clause generates simpler SQL that's easier to optimize
        string[] paramNames = new string[m_tagNames.Length];
        for (int i = 0; i < m_tagNames.Length; i++)
        {
          // Names are numbered from the command's current parameter count, so with no earlier
          // parameters, {"a", "b"} become @p0,@p1.
          paramNames[i] = builder.AddParameter(m_tagNames[i]).ParameterName;
        }

        string tagList = string.Join(",", paramNames);

        if (m_tagMode == TagSelectionMode.AndTag)
        {
          string tagCountStr = m_tagNames.Length.ToString(CultureInfo.InvariantCulture);
          // IN subquery with GROUP BY/HAVING counts the distinct matching tags per object
          string tagAnds = $@"{table}.Id IN (
    SELECT {o2tTable}.Object_Id
    FROM Objects2Tags {o2tTable}
    JOIN Tags {tagsTable} ON {o2tTable}.Tag_Id={tagsTable}.Id
    WHERE {tagsTable}.Name IN ({tagList})
    GROUP BY {o2tTable}.Object_Id
    HAVING COUNT(DISTINCT {tagsTable}.Id)={tagCountStr}
)";
          builder.AddWhere(tagAnds);
        }
        else if (m_tagMode == TagSelectionMode.OrTag)
        {
          builder.AddJoin($"JOIN [Objects2Tags] {o2tTable} ON {table}.Id={o2tTable}.Object_Id");
          builder.AddJoin($"JOIN [Tags] {tagsTable} ON {o2tTable}.Tag_Id={tagsTable}.Id");
          string cond = tagsTable + ".Name IN (" + tagList + ")";
          builder.AddWhere(cond);
        }
      }

      if (m_tagMode == TagSelectionMode.NoTag)
      {
        string cond = "(NOT EXISTS(SELECT 0 FROM [Objects2Tags] WHERE Object_Id=" + table + ".Id))";
        builder.AddWhere(cond);
      }
    }
  }
}
