using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// A labelled button that shows a color as its back color; a click lets the user pick another
  /// color, which then raises Validating.
  /// </summary>
  public class ColorButtonDialogPart : ButtonDialogPart
  {
    public ColorButtonDialogPart()
      : base()
    {
      Button.FlatStyle = FlatStyle.Flat;
      Button.BackColor = Color.White;
    }

    public Color Color
    {
      get { return Button.BackColor; }
      set { Button.BackColor = value; }
    }

    protected override void OnButtonClick( object sender, EventArgs e )
    {
      using( var dialog = new ColorDialog() )
      {
        dialog.Color = Color;
        dialog.FullOpen = true;
        if( dialog.ShowDialog( Button.FindForm() ) == DialogResult.OK )
        {
          Color = dialog.Color;
          RaiseValidating( this, EventArgs.Empty );
        }
      }
      base.OnButtonClick( sender, e );
    }
  }
}
