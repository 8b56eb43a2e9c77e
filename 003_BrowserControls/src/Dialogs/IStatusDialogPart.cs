using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// One row group of a status dialog: lays its controls out in a table and reports a status.
  /// </summary>
  public interface IStatusDialogPart
  {
    StatusDialogLayoutInfo LayoutInfo { get; }

    void FillTableLayout( TableLayoutPanel parent, int row, StatusDialogLayoutInfo fullLayoutInfo );

    Status Status { get; }

    event EventHandler StatusChanged;

    Label StatusIndicator { get; }

    event CancelEventHandler Validating;

    bool Enabled { get; set; }

    void UpdateStatus( Status status );
  }
}
