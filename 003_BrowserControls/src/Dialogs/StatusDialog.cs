/*
 * Hosts one StatusDialogPanel that fills the form and copies that panel's worst status into the
 * base dialog, which then updates the message area and the buttons. Callers add parts and then
 * call CreatePartControls to build the table and refresh the header.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using BrowserControls.Properties;

namespace BrowserControls.Dialogs
{
  public class StatusDialog : StatusDialogBase
  {
    public StatusDialog()
      : base()
    {
      InitializeComponent();

      ActivePanel = m_contentPanel;
    }

    public void AddPart( IStatusDialogPart part )
    {
      m_contentPanel.AddPart( part );
    }

    public void RemovePart( IStatusDialogPart part )
    {
      m_contentPanel.RemovePart( part );
    }

    public void CreatePartControls()
    {
      this.SuspendLayout();
      m_contentPanel.CreatePartControls();
      // Re-reads the panel's Header and DefaultMessage, which may have been set after
      // construction.
      OnActivePanelChanged();
      this.ResumeLayout( false );
      this.PerformLayout();
    }

    private void HandleStatusChanged( object sender, EventArgs e )
    {
      WorstStatus = m_contentPanel.WorstStatus;
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
        components.Dispose();
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      m_contentPanel = new StatusDialogPanel();
      SuspendLayout();
      // 
      // m_contentPanel
      // 
      m_contentPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 444F ) );
      m_contentPanel.DefaultMessage = null;
      m_contentPanel.Dock = DockStyle.Fill;
      m_contentPanel.Header = null;
      m_contentPanel.Location = new Point( 0, 67 );
      m_contentPanel.Name = "m_contentPanel";
      m_contentPanel.Padding = new Padding( 5, 15, 15, 15 );
      m_contentPanel.Size = new Size( 442, 206 );
      m_contentPanel.TabIndex = 4;
      m_contentPanel.WorstStatusChanged += HandleStatusChanged;
      // 
      // StatusDialog
      // 
      AutoScaleDimensions = new SizeF( 6F, 13F );
      ClientSize = new Size( 442, 316 );
      Controls.Add( m_contentPanel );
      Name = "StatusDialog";
      Controls.SetChildIndex( m_contentPanel, 0 );
      ResumeLayout( false );
      PerformLayout();
    }

    #endregion

    private IContainer components;
    private StatusDialogPanel m_contentPanel;
  }
}
