using System.Drawing;
using System.Windows.Forms;

namespace calnera.browser;

/// <summary>
/// Asks whether an existing export target is replaced. getState: Overwrite (1), Skip (2) or
/// Cancel (4), plus ApplyToAll (16) when the answer holds for the following files too.
/// </summary>
internal class OverwriteDialog : Form
{
  public const int Overwrite  = 1;
  public const int Skip       = 2;
  public const int Cancel     = 4;
  public const int ApplyToAll = 16;

  private readonly CheckBox m_applyToAll;
  private int               m_state = Cancel;

  public OverwriteDialog(string fileName, string documentName)
  {
    Text            = "File exists";
    FormBorderStyle = FormBorderStyle.FixedDialog;
    StartPosition   = FormStartPosition.CenterParent;
    MinimizeBox     = false;
    MaximizeBox     = false;
    ClientSize      = new Size(420, 130);

    var message = new Label
    {
      Text     = string.Format("The file {0} (export of {1}) already exists. Do you want to overwrite it?", fileName, documentName),
      Location = new Point(12, 12),
      Size     = new Size(396, 48),
    };
    m_applyToAll = new CheckBox { Text = "Apply to all files of this export", Location = new Point(12, 64), AutoSize = true };
    Button overwrite = AddButton("Overwrite", Overwrite, 168);
    AddButton("Skip", Skip, 252);
    Button cancel = AddButton("Cancel", Cancel, 336);
    Controls.Add(message);
    Controls.Add(m_applyToAll);
    AcceptButton = overwrite;
    CancelButton = cancel;
  }

  private Button AddButton(string text, int state, int x)
  {
    var button = new Button { Text = text, Location = new Point(x, 96), Size = new Size(75, 23) };
    button.Click += (sender, e) =>
    {
      m_state      = state;
      DialogResult = state == Cancel ? DialogResult.Cancel : DialogResult.OK;
      Close();
    };
    Controls.Add(button);
    return button;
  }

  /// <summary>The answer, with ApplyToAll when the box is checked; Cancel when the dialog was closed otherwise.</summary>
  public int getState()
  {
    return m_applyToAll.Checked && m_state != Cancel ? m_state | ApplyToAll : m_state;
  }
}
