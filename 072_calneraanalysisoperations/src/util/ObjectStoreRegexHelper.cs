/*
 * Turns wildcard tag names into anchored regular expressions and selects the tags of a store scope
 * whose names match any of them. Further helpers recognise the all-tags pattern.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using calnera.objectstore;

namespace calnera.analysisoperations.util
{
  public static class ObjectStoreRegexHelper
  {
    public static ObjectTag[] GetTagsMatching(this IObjectStore store, string[] includePatterns,
      ScopeID scope)
    {
      // An empty or null pattern list selects no tags here.
      if (includePatterns == null || includePatterns.Length == 0)
      {
        return new ObjectTag[0];
      }

      includePatterns = TransformToRegexPatterns(includePatterns);

      using (var cmds = store.CreateCommands())
      {
        // A tag is kept when any one pattern matches its whole name.
        return cmds.GetTagsForScope(scope)
          .ToArray()
          .Where(tag => includePatterns.Any(name => Regex.IsMatch(tag.Name, name)))
          .ToArray();
      }
    }

    public static bool ContainsPattern(string pattern)
    {
      return pattern.Contains("*");
    }

    public static bool IsAllTagsPattern(string pattern)
    {
      return String.IsNullOrEmpty(pattern) || pattern == "*";
    }

    public static bool ContainsAllTags(string[] patterns)
    {
      if (patterns == null)
      {
        return true; // null means all tags
      }

      return patterns.Any(IsAllTagsPattern);
    }

    public static string[] TransformToRegexPatterns(string[] patterns)
    {
      return patterns.Select((pattern) => TransformToRegexPattern(pattern)).ToArray();
    }

    public static string TransformToRegexPattern(string pattern)
    {
      if (pattern == null)
      {
        // A null pattern matches only an empty name.
        return "^$";
      }

      // Only * is a wildcard and everything else is escaped, so "cell_*" becomes "^cell_.*$",
      // which matches "cell_" and "cell_A" but not "xcell_".
      return "^" + Regex.Escape(pattern).Replace(Regex.Escape("*"), ".*") + "$";
    }
  }
}
