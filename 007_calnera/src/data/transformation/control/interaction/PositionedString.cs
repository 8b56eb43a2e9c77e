namespace calnera.data.transformation.control.interaction;

using System;
using System.Drawing;

/// <summary>
/// Class providing a description for drawing a string at 
/// a position such as text in a report heading, which will exactly match the
/// printed text.
/// </summary>
public class PositionedString
{
  //--- Attributes -----------------------------------------------------------

  /// <summary>
  /// The text which was used to exactly calculate the size.
  /// </summary>
  public string Text;

  /// <summary>
  /// The nice, positionally correct starting point for the text (short space
  /// above the base line). Always use this position as the starting 
  /// point for drawing, not the normal origin of a text (base line)!
  /// </summary>
  public Point Position;

  /// <summary>
  /// The size of the text sitting exactly on the starting position.
  /// </summary>
  public SizeF Size;

  //--- Properties ---------------------------------------------------------------

  /// <summary>
  /// Returns the left border of the string.
  /// </summary>
  public int Left => Position.X;

  /// <summary>
  /// Returns the right border of the string, rounded up.
  /// </summary>
  public int Right => (int)Math.Ceiling(Position.X + Size.Width);

  /// <summary>
  /// Returns the top border of the string.
  /// </summary>
  public int Top => Position.Y;

  /// <summary>
  /// Returns the bottom border of the string, rounded up.
  /// </summary>
  public int Bottom => (int)Math.Ceiling(Position.Y + Size.Height);
}
