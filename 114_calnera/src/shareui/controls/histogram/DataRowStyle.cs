/*
 * Describes how one histogram data row is drawn: either a single colour, or a per-bin colour array
 * that leaves the single colour at DefaultColor. Both constructors turn curve filling on. Equality
 * and hashing compare colours by ARGB value and bin colours by content, so two styles built from
 * separate but equal arrays match.
 */
using System;
using System.Drawing;
using System.Linq;

namespace calnera.shareui.controls.histogram;

public struct DataRowStyle
{
  public DataRowStyle(Color color)
  {
    m_color = color;
    m_binColors = null;
    m_fill = true;
  }

  public DataRowStyle(Color[] binColors)
  {
    m_color = DefaultColor;
    m_binColors = binColors;
    m_fill = true;
  }

  public static Color DefaultColor => Color.FromArgb(124, 124, 124);

  public Color Color => m_color;

  public Color[] BinColors => m_binColors;

  public bool FillCurve => m_fill;

  public override bool Equals(object obj)
  {
    return obj is DataRowStyle && Equals((DataRowStyle)obj);
  }

  public override int GetHashCode()
  {
    // The seed exceeds int.MaxValue, so the unchecked cast lets it wrap to a negative int. Each
    // later value is then folded in by multiplying and xoring.
    int hashValue = unchecked((int)2166136261);
    if (BinColors != null)
    {
      // Hashes each bin colour by value, so styles with equal contents hash alike.
      foreach (Color binColor in BinColors)
      {
        hashValue = (hashValue * 16777619) ^ binColor.ToArgb();
      }
    }
    hashValue = (hashValue * 16777619) ^ Color.ToArgb();
    hashValue = (hashValue * 16777619) ^ FillCurve.GetHashCode();
    return hashValue;
  }

  public bool Equals(DataRowStyle other)
  {
    // Colours match by ARGB value, not by name. Bin colours match when both are null, when both
    // are the same array, or when they are equal element by element.
    return (Color.ToArgb() == other.Color.ToArgb()) &&
      (FillCurve == other.FillCurve) &&
      ((BinColors == other.BinColors) || 
      (BinColors != null && other.BinColors != null && BinColors.SequenceEqual(other.BinColors)));
  }


  public static bool operator ==(DataRowStyle lhs, DataRowStyle rhs)
  {
    return lhs.Equals(rhs);
  }

  public static bool operator !=(DataRowStyle lhs, DataRowStyle rhs)
  {
    return !lhs.Equals(rhs);
  }

  private Color m_color;
  private Color[] m_binColors;
  private bool m_fill;
}
