/*
 * Shared base for status dialogs. ActivePanel supplies the header and the default message, and
 * WorstStatus sets the message style, the message text and whether Finish and Next are enabled.
 * Subclasses set both through the protected setters, and the Finish button closes the dialog with
 * result OK.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using BrowserControls.Properties;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// Base class for any wizard dialog that has an overall status (StatusDialog, TabbedStatusDialog).
  /// </summary>
  public class StatusDialogBase : WizardDialog
  {
    public StatusDialogBase()
      : base()
    {
      this.Text = String.Empty;
      InfoHeader = String.Empty;
      InfoMessage = String.Empty;

      // With no AcceptButton, pressing Enter does not trigger Finish.
      this.AcceptButton = null;
      ButtonPanel.FinishButton.DialogResult = DialogResult.OK;

      ButtonPanel.FinishButton.Click += new EventHandler( HandleFinishClick );
    }

    public StatusDialogPanel ActivePanel
    {
      get { return m_activePanel; }
      protected set
      {
        // Assigning the same panel again does nothing, while a new panel refreshes the header and
        // the message.
        if( m_activePanel != value )
        {
          m_activePanel = value;
          OnActivePanelChanged();
        }
      }
    }

    public Status WorstStatus
    {
      get { return m_worstStatus; }
      protected set
      {
        // Unlike ActivePanel, every assignment refreshes the message and the buttons, even when
        // the status is unchanged.
        m_worstStatus = value;
        UpdateStatusMessage( value );
        UpdateButtonState( value );
      }
    }

    /// <summary>
    /// Rescales a size designed at other scale dimensions, e.g. 100x50 at (6,13) becomes 200x100 at
    /// (12,26); an empty AutoScaleDimensions returns it unchanged.
    /// </summary>
    /// <summary>
    /// Rescales a size designed at the default scale dimensions (6,13).
    /// </summary>
    public Size ApplyAutoScaleDimensions( Size size )
    {
      return ApplyAutoScaleDimensions( size, new SizeF( 6F, 13F ) );
    }

    public Size ApplyAutoScaleDimensions( Size size, SizeF sizeScaleDimensions )
    {
      SizeF currentScaleDim = AutoScaleDimensions;
      if( currentScaleDim.IsEmpty )
        return size;

      // Uses the ratio of current to design dimensions on each axis. For example, current (7,15)
      // and design (6,13) turn 100x50 into 117x58, rounded from 116.67 and 57.69. Math.Round sends
      // exact halves to the nearest even integer.
      float dimX = currentScaleDim.Width / sizeScaleDimensions.Width;
      float dimY = currentScaleDim.Height / sizeScaleDimensions.Height;
      return new Size( (int)Math.Round( size.Width * dimX ), (int)Math.Round( size.Height * dimY ) );
    }

    protected virtual void OnActivePanelChanged()
    {
      InfoHeader = ( m_activePanel != null ) ? m_activePanel.Header ?? String.Empty : String.Empty;
      // A null status shows the panel's default message, so the message must be reapplied for the
      // new panel.
      UpdateStatusMessage( WorstStatus );
    }

    private void UpdateStatusMessage( Status status )
    {
      // With no status, the active panel's default message is shown in plain style, or an empty
      // message if there is no panel.
      if( status == null )
      {
        InfoMessage = ( m_activePanel != null ) ? m_activePanel.DefaultMessage ?? String.Empty : String.Empty;
        MessageStyle = InfoPanelMessageStyle.Message;
      }
      else
      {
        switch( status.Type )
        {
          case StatusType.Warning:
            MessageStyle = InfoPanelMessageStyle.Warning;
            break;
          case StatusType.Info:
            MessageStyle = InfoPanelMessageStyle.Info;
            break;
          case StatusType.Error:
            MessageStyle = InfoPanelMessageStyle.Error;
            break;
          default:
            // StatusType.None and any other type show the status's own message in plain style.
            MessageStyle = InfoPanelMessageStyle.Message;
            break;
        }

        InfoMessage = ( status.Message != null ) ? status.Message : String.Empty;
      }
    }

    private void UpdateButtonState( Status status )
    {
      // Only an Error status disables Finish and Next; no status, None, Info and Warning all leave
      // them enabled.
      bool enable = ( status == null ) || ( status.Type != StatusType.Error );
      ButtonPanel.FinishButton.Enabled = enable;
      ButtonPanel.NextButton.Enabled = enable;
    }

    void HandleFinishClick(object sender, EventArgs e)
    {
      // Copies the button's OK result onto the form before closing.
      DialogResult = ButtonPanel.FinishButton.DialogResult;
      this.Close();
    }

    private StatusDialogPanel m_activePanel;
    private Status m_worstStatus;
  }
}
