using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// Lets the user choose one of several actions, each with a title and an explanation; the id
  /// given with the chosen action is <see cref="SelectedId"/>. F1 opens the help topic set with
  /// <see cref="SetHelpId"/>.
  /// </summary>
  public class ActionChooser : Form
  {
    private readonly Label m_description = new Label { AutoSize = true, MaximumSize = new Size( 420, 0 ), Margin = new Padding( 3, 3, 3, 9 ) };
    private readonly Label m_warning = new Label { AutoSize = true, MaximumSize = new Size( 420, 0 ), ForeColor = Color.DarkRed, Margin = new Padding( 3, 9, 3, 3 ) };
    private readonly FlowLayoutPanel m_actions = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false };
    private int m_helpId;

    public ActionChooser()
    {
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      KeyPreview = true;

      var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
      var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
      var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
      buttons.Controls.Add( cancel );
      buttons.Controls.Add( ok );
      AcceptButton = ok;
      CancelButton = cancel;

      var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Padding = new Padding( 9 ) };
      layout.Controls.Add( m_description );
      layout.Controls.Add( m_actions );
      layout.Controls.Add( m_warning );
      layout.Controls.Add( buttons );
      Controls.Add( layout );
    }

    /// <summary>The text above the actions.</summary>
    public string Description
    {
      get { return m_description.Text; }
      set { m_description.Text = value; }
    }

    /// <summary>The text below the actions; none is shown when it is empty.</summary>
    public string Warning
    {
      get { return m_warning.Text; }
      set { m_warning.Text = value; m_warning.Visible = !string.IsNullOrEmpty( value ); }
    }

    /// <summary>The id of the chosen action; null while none is chosen.</summary>
    public object SelectedId { get; set; }

    /// <summary>Adds an action; the first one added is chosen at the start.</summary>
    public void AddAction( string title, string message, object id )
    {
      var radio = new RadioButton { Text = title, Tag = id, AutoSize = true, Font = new Font( Font, FontStyle.Bold ) };
      radio.CheckedChanged += ( s, e ) => { if( radio.Checked ) SelectedId = radio.Tag; };
      m_actions.Controls.Add( radio );
      m_actions.Controls.Add( new Label { Text = message, AutoSize = true, MaximumSize = new Size( 400, 0 ), Margin = new Padding( 20, 0, 3, 6 ) } );
      if( SelectedId == null )
        radio.Checked = true;
    }

    /// <summary>The help topic F1 opens; the context names the help book and is not needed to find the topic.</summary>
    public void SetHelpId( string context, int helpId )
    {
      m_helpId = helpId;
    }

    protected override void OnKeyDown( KeyEventArgs e )
    {
      if( e.KeyCode == Keys.F1 && m_helpId > 0 )
      {
        ContextHelpProvider.ShowHelp( m_helpId );
        e.Handled = true;
      }
      base.OnKeyDown( e );
    }
  }
}
