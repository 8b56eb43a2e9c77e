/*
 * Holds the column plan for one part or a merged set of parts. The table has one status-indicator
 * column at index 0, followed by the left, center and right blocks. For example, L=1, C=3 and R=1
 * give StartCenter 2, StartRight 5 and TotalColumns 6.
 */
using System;

namespace BrowserControls.Dialogs
{
  public struct StatusDialogLayoutInfo
  {
    public int Rows;
    public int LeftColumns;
    public int CenterColumns;
    public int RightColumns;
    public int CenterFillColumn; // index within the center columns (not the table!)

    public int StartLeft { get { return 1; } }
    public int StartCenter { get { return LeftColumns + 1; } }
    public int StartRight { get { return LeftColumns + CenterColumns + 1; } }
    public int TotalColumns { get { return 1 + LeftColumns + CenterColumns + RightColumns; } }

    /// <summary>
    /// Widths take the maximum so every part fits the shared blocks, while rows add up because
    /// parts are stacked one below another.
    /// </summary>
    public void Merge( StatusDialogLayoutInfo other )
    {
      LeftColumns = Math.Max( LeftColumns, other.LeftColumns );
      CenterColumns = Math.Max( CenterColumns, other.CenterColumns );
      RightColumns = Math.Max( RightColumns, other.RightColumns );
      CenterFillColumn = Math.Max( CenterFillColumn, other.CenterFillColumn );
      Rows += other.Rows;
    }
  }
}
