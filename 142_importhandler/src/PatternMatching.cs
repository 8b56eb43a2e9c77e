/*
 * Turns filename patterns into regular expressions and maps matched numbers onto manual mapping
 * rows. A pattern is literal text with %-selectors (%c, %p, %f, %s, %x, %y, %gx, %gy, %gc, and %i
 * for ignored numbers). CreateRegex makes each selector a named digit group, and ApplyRegex reads
 * the groups into a PatternResult. Apply then adds PatternOffsets and writes the results to the
 * row's out_ columns. DetectPattern proposes a pattern from one sample filename.
 */
#region Using directives

using System;
using System.IO;

using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Linq;

using System.Data;

#endregion

namespace importhandler
{
  class PatternValue
  {
    /// <summary>
    /// Value is the parsed number, or 0 when parsing fails. Index and Length give where the digits
    /// sat in the matched string.
    /// </summary>
    public int Value;
    public int Index;
    public int Length;
  }

  /// <summary>
  /// Offsets are added to matched values before they are written. GridWidth and GridHeight scale
  /// grid cell numbers into pixel positions.
  /// </summary>
  class PatternOffsets
  {
    public int Channel = 0;
    public int Plane = 0;
    public int Frame = 0;
    public int Scope = 0;
    public int X = 0;
    public int Y = 0;

    public int GridX = 0;
    public int GridY = 0;
    public int GridWidth;
    public int GridHeight;
  }

  class PatternResult
  {
    public PatternValue Plane;
    public PatternValue Frame;
    public PatternValue Channel;
    public PatternValue ChannelGroup;
    public PatternValue Scope;
    public PatternValue X;
    public PatternValue Y;

    public PatternValue GridX;
    public PatternValue GridY;

    public DataRow Row;

    /// <summary>
    /// Nothing happens without a row. Z, T, channel and scope are only written when the
    /// offset-adjusted value is 0 or more. X and Y are written whatever their sign, and grid values
    /// are written last, so they win over plain x/y.
    /// </summary>
    public void Apply(PatternOffsets offsets)
    {
      if (Row == null)
      {
        return;
      }

      DataRow row = Row;
      if (Plane != null)
      {
        if (GetPlane(offsets) > -1)
        {
          row[ManualMapperColumnNames.OutZ] = GetPlane(offsets);
        }
      }
      if (Frame != null)
      {
        if (GetFrame(offsets) > -1)
        {
          row[ManualMapperColumnNames.OutT] = GetFrame(offsets);
        }
      }
      // Channel groups take priority over a single channel. Each source channel is shifted by
      // group times channel count. For example, with in_c {0,1} and group 2, out_c becomes {4,5}.
      // This reads in_c as a ChannelArray.
      if (ChannelGroup != null && GetChannelGroup(offsets) > -1)
      {
        ChannelArray channels = row[ManualMapperColumnNames.InC] as ChannelArray;
        ChannelArray outChannels = new ChannelArray(new int[channels.Channels.Length]);
        int chgroup = GetChannelGroup(offsets);
        for (int i = 0; i < channels.Channels.Length; i++)
        {
          outChannels.Channels[i] = chgroup * channels.Channels.Length + channels.Channels[i];
        }

        row[ManualMapperColumnNames.OutC] = outChannels;
      }
      else if (Channel != null && GetChannel(offsets) > -1)
      {
        row[ManualMapperColumnNames.OutC] = new ChannelArray(GetChannel(offsets));
      }
      if (Scope != null)
      {
        if (GetScope(offsets) > -1)
        {
          row[ManualMapperColumnNames.OutScope] = GetScope(offsets);
        }
      }
      if (X != null)
      {
        row[ManualMapperColumnNames.OutX] = GetX(offsets);
      }
      if (Y != null)
      {
        row[ManualMapperColumnNames.OutY] = GetY(offsets);
      }
      if (GridX != null)
      {
        row[ManualMapperColumnNames.OutX] = GetGridX(offsets);
      }
      if (GridY != null)
      {
        row[ManualMapperColumnNames.OutY] = GetGridY(offsets);
      }
    }

    public int GetPlane(PatternOffsets offsets)
    {
      return Plane.Value + offsets.Plane;
    }

    public int GetFrame(PatternOffsets offsets)
    {
      return Frame.Value + offsets.Frame;
    }

    public int GetChannel(PatternOffsets offsets)
    {
      return Channel.Value + offsets.Channel;
    }

    /// <summary>
    /// Channel groups share the channel offset rather than having their own.
    /// </summary>
    public int GetChannelGroup(PatternOffsets offsets)
    {
      return ChannelGroup.Value + offsets.Channel;
    }

    public int GetScope(PatternOffsets offsets)
    {
      return Scope.Value + offsets.Scope;
    }

    public int GetX(PatternOffsets offsets)
    {
      return X.Value + offsets.X;
    }

    public int GetY(PatternOffsets offsets)
    {
      return Y.Value + offsets.Y;
    }

    public int GetGridX(PatternOffsets offsets)
    {
      // Cell index times cell width, plus the X offset. For example, gx 2, GridX offset 0,
      // GridWidth 512 and X offset 10 give 1034.
      return (GridX.Value + offsets.GridX) * offsets.GridWidth + offsets.X;
    }

    public int GetGridY(PatternOffsets offsets)
    {
      return (GridY.Value + offsets.GridY) * offsets.GridHeight + offsets.Y;
    }
  }

  static class PatternMatching
  {
    public static readonly string[] Selectors = new string[] { "c", "p", "f", "s", "x", "y", "gx", "gy", "gc" };

    #region Match Path

    /// <summary>
    /// Returns null for an empty pattern, otherwise adds each found selector name to
    /// foundSelectors. For example, "img_%c_%p.tif" becomes
    /// ".*?img_(?&lt;c&gt;\d+)_(?&lt;p&gt;\d+)\.tif.*$" and records c and p.
    /// </summary>
    public static Regex CreateRegex(string pattern, StringCollection foundSelectors)
    {
      if (string.IsNullOrEmpty(pattern))
      {
        return null;
      }

      // attention! it matters in which order the replacements are made:
      // 1. escape all non '*" and '?' characters occurring in pattern 
      pattern = EscapeRegex(pattern);

      // 2. replace the escaped known selectors (order between selectors doesn't matter)
      foreach (string s in Selectors)
      {
        // "%" is never escaped, so selectors survive step 1. The leading "%" keeps "%c" from
        // matching inside "%gc", and Replace turns every occurrence into the group.
        if (pattern.Contains("%" + s))
        {
          foundSelectors.Add(s);
          pattern = pattern.Replace("%" + s, "(?<" + s + ">\\d+)");
        }
      }

      // 3. replace the integer selectors "%i"
      pattern = pattern.Replace("%i", @"(\d+)");

      // expand the pattern to everything before and everything after
      pattern = ".*?" + pattern;
      // The lazy prefix and trailing ".*" let the pattern match anywhere in a longer path.
      pattern += ".*$";

      // create new regular expression for the given pattern
      return new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Returns null for empty input. Backslashes are doubled first, so the backslashes added by
    /// later replacements are not doubled again.
    /// </summary>
    public static string EscapeRegex(string pattern)
    {
      if (string.IsNullOrEmpty(pattern))
      {
        return null;
      }

      // escape everything that might occur in a path name
      // the last 2 replaced characters are used by the regex so don't escape them
      pattern = pattern.Replace("\\", "\\\\");
      pattern = pattern.Replace(".", "\\.");
      pattern = pattern.Replace("$", "\\$");
      pattern = pattern.Replace("^", "\\^");
      pattern = pattern.Replace("{", "\\{");
      pattern = pattern.Replace("[", "\\[");
      pattern = pattern.Replace("(", "\\(");
      pattern = pattern.Replace("|", "\\|");
      pattern = pattern.Replace(")", "\\)");
      pattern = pattern.Replace("+", "\\+");
      // Wildcards become regex: "?" matches any single character and "*" matches a lazy run.
      pattern = pattern.Replace("?", ".");
      pattern = pattern.Replace("*", ".*?");

      return pattern;
    }
    #endregion

    /// <summary>
    /// Replaces each run of digits with a selector in Selectors order, and uses %i once the nine
    /// selectors are used up. The extension is dropped. For example, "img12_c3.tif" gives
    /// "img%c_c%p". Errors give an empty or partial result.
    /// </summary>
    public static string DetectPattern(string filename)
    {
      string result = string.Empty;

      if (string.IsNullOrEmpty(filename))
      {
        return result;
      }
      try
      {
        filename = Path.GetFileNameWithoutExtension(filename);
        // Without the leading "_", a name that starts with digits, such as "12abc", would have no
        // non-digit run before its number and would stay literal. With it, the result is "%cabc"
        // once the "_" is cut off below.
        filename = "_" + filename; // this is dummy added to handle filenames without number
        // Each repetition captures a non-digit run followed by a digit run. Only the non-digit
        // parts are kept as "pre" captures, and "post" is the rest after the last number.
        Regex regex = new Regex(@"((?<pre>\D+)\d+)*(?<post>.*)$");
        Match match = regex.Match(filename);
        if (match.Success)
        {
          Group preGroup = match.Groups["pre"];
          if (preGroup.Success)
          {
            int maxSel = Math.Min(preGroup.Captures.Count, Selectors.Length);
            int i = 0;
            for (; i < maxSel; i++)
            {
              result += preGroup.Captures[i].Value + "%" + Selectors[i];
            }
            maxSel = preGroup.Captures.Count;
            for (; i < maxSel; i++)
            {
              result += preGroup.Captures[i].Value + "%" + "i";
            }
          }
          Group postGroup = match.Groups["post"];
          if (postGroup.Success)
          {
            result += postGroup.Value;
          }
        }
      }
      catch
      {
      }

      if (result.Length > 0)
      {
        // Removes the "_" that was added above.
        result = result.Substring(1);
      }

      return result;
    }



    /// <summary>
    /// Returns null on null input, on no match, or on any exception. Selectors absent from the
    /// pattern stay null in the result.
    /// </summary>
    public static PatternResult ApplyRegex(string sourceString, Regex regex)
    {
      if (sourceString == null || regex == null)
      {
        return null;
      }

      try
      {
        Match match = regex.Match(sourceString);
        if (match.Success)
        {
          return new PatternResult
          {
            Channel = GetPatternValue(match, "c"),
            Plane = GetPatternValue(match, "p"),
            Frame = GetPatternValue(match, "f"),
            Scope = GetPatternValue(match, "s"),
            X = GetPatternValue(match, "x"),
            Y = GetPatternValue(match, "y"),
            GridX = GetPatternValue(match, "gx"),
            GridY = GetPatternValue(match, "gy"),
            ChannelGroup = GetPatternValue(match, "gc"),
          };
        }
        return null;
      }
      catch
      {
        return null;
      }
    }

    private static PatternValue GetPatternValue(Match match, string valueName)
    {
      Group group = match.Groups[valueName];
      if (group.Success)
      {
        PatternValue result = new PatternValue();
        // If parsing fails, for example on a number too large for int, the value is left at 0.
        int.TryParse(group.Value, out result.Value);
        result.Index = group.Index;
        result.Length = group.Length;

        return result;
      }
      return null;
    }
  }
}
