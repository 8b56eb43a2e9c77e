/*
 * A dialog form with an info panel docked at the top and a button panel. It re-raises the Finish,
 * Cancel, Back and Next clicks of the button panel as its own events, with the dialog as sender.
 * The wrapper properties read and write the panels' own controls directly. Both panels are also
 * exposed so that callers can add controls to them. The dialog starts in single-page form: Back
 * and Next are hidden, and Finish and Cancel act as the form's Enter and Escape buttons.
 */
namespace BrowserControls
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  [
  ToolboxBitmap(typeof(Form)) //The icon shown in the toolbox page.
  ]
  public class WizardDialog : Form
  {
    public WizardDialog()
    {
      InitializeComponent();
      // The handlers are hooked after InitializeComponent because the panels, and so their
      // buttons, exist only once it has run.
      m_buttonPanel.FinishButton.Click += new EventHandler( OnFinishClicked );
      m_buttonPanel.CancelButton.Click += new EventHandler( OnCancelClicked );
      m_buttonPanel.BackButton.Click += new EventHandler( OnBackClicked );
      m_buttonPanel.NextButton.Click += new EventHandler( OnNextClicked );

      // Both are hidden by default; a multi-page caller makes them visible through these
      // properties.
      this.BackButtonVisible = false;
      this.NextButtonVisible = false;

      // Pressing Enter or Escape clicks these buttons, so they also raise FinishClicked and
      // CancelClicked through the handlers hooked above.
      this.AcceptButton = m_buttonPanel.FinishButton;
      this.CancelButton = m_buttonPanel.CancelButton;
    }
    protected override void Dispose( bool disposing )
    {
        if ( disposing && components != null )
        {
            m_buttonPanel.FinishButton.Click -= new EventHandler( OnFinishClicked );
            m_buttonPanel.CancelButton.Click -= new EventHandler( OnCancelClicked );
            m_buttonPanel.BackButton.Click -= new EventHandler( OnBackClicked );
            m_buttonPanel.NextButton.Click -= new EventHandler( OnNextClicked );
            components.Dispose();
        }
        base.Dispose( disposing );
    }

    // Set and get the info panel header and message, which correspond to the
    // Header and Message members of the aggregated InfoPanel.
    [
    Category("InfoPanel"),
    Description("Gets or sets the text that will be in the header line of the info panel.")
    ]
    public string InfoHeader
    {
      // Reads and writes go straight to the info panel, so this property and InfoPanel.HeaderText
      // share the same state.
      get { return m_infoPanel.HeaderText; }
      set { m_infoPanel.HeaderText = value; }
    }
    [
    Category("InfoPanel"),
    Description("Gets or sets the text that will be in the message line of the info panel.")
    ]
    public string InfoMessage
    {
      get { return m_infoPanel.MessageText; }
      set { m_infoPanel.MessageText = value; }
    }
    [
    Category("InfoPanel"),
    Description("Gets or sets the style for the info message in the info panel.")
    ]
    public InfoPanelMessageStyle MessageStyle
    {
      get { return m_infoPanel.MessageStyle; }
      set { m_infoPanel.MessageStyle = value; }
    }

    // ButtonPanel properties
    [
    Category("ButtonPanel"),
    Description("The text associated with the Finish button")
    ]
    public string FinishButtonText
    {
      // The button text lives only on the button itself, so there is no separate copy to keep in
      // sync.
      get { return m_buttonPanel.FinishButton.Text; }
      set { m_buttonPanel.FinishButton.Text = value; }
    }
    [
    Category("ButtonPanel"),
    Description("The text associated with the Cancel button")
    ]
    public string CancelButtonText
    {
      get { return m_buttonPanel.CancelButton.Text; }
      set { m_buttonPanel.CancelButton.Text = value; }
    }
    [
    Category("ButtonPanel"),
    Description("Determines whether the Next button is visible or hidden.")
    ]
    public bool NextButtonVisible
    {
      get { return m_buttonPanel.NextButton.Visible; }
      set { m_buttonPanel.NextButton.Visible = value; }
    }
    [
    Category("ButtonPanel"),
    Description("The text associated with the Next button")
    ]
    public string NextButtonText
    {
      get { return m_buttonPanel.NextButton.Text; }
      set { m_buttonPanel.NextButton.Text = value; }
    }
    [
    Category("ButtonPanel"),
    Description("Determines whether the Back button is visible or hidden.")
    ]
    public bool BackButtonVisible
    {
      get { return m_buttonPanel.BackButton.Visible; }
      set { m_buttonPanel.BackButton.Visible = value; }
    }
    [
    Category("ButtonPanel"),
    Description("The text associated with the Back button")
    ]
    public string BackButtonText
    {
      get { return m_buttonPanel.BackButton.Text; }
      set { m_buttonPanel.BackButton.Text = value; }
    }

    // Aggregated control properties - expose the controls so that the
    // programmer can add controls to them.
    [Browsable(false)]
    public ButtonPanel ButtonPanel
    {
      get { return m_buttonPanel; }
    }
    [Browsable(false)]
    public InfoPanel InfoPanel
    {
      get { return m_infoPanel; }
    }

    // Events, so that the host application can Respond when buttons are pressed.
    public event EventHandler FinishClicked;
    public event EventHandler CancelClicked;
    public event EventHandler NextClicked;
    public event EventHandler BackClicked;

    // Event handlers, which the base class hooks up to internal aggregated controls,
    // which then raise events themselves to be hooked.
    protected virtual void OnFinishClicked( object sender, EventArgs e )
    {
      // The dialog replaces the button as sender, so subscribers see the wizard. A derived class
      // can override this method to act on the click or to suppress the event.
      if ( FinishClicked != null )
      {
        FinishClicked( this, e );
      }
    }
    protected virtual void OnCancelClicked( object sender, EventArgs e )
    {
      // This follows the same pattern as Finish. Escape reaches this handler as well, because the
      // Cancel button is the form's CancelButton.
      if ( CancelClicked != null )
      {
        CancelClicked( this, e );
      }
    }

    protected virtual void OnNextClicked( object sender, EventArgs e )
    {
      // This is raised only when the Next button is visible and clicked, since the constructor
      // hides it.
      if ( NextClicked != null )
      {
        NextClicked(this, e);
      }
    }

    protected virtual void OnBackClicked( object sender, EventArgs e )
    {
      if ( BackClicked != null )
      {
        BackClicked( this, e );
      }
    }

    // Implementation.
    private void InitializeComponent()
    {
      this.m_buttonPanel = new BrowserControls.ButtonPanel();
      this.m_infoPanel = new BrowserControls.InfoPanel();
      this.SuspendLayout();
      // 
      // m_buttonPanel
      // 
      this.m_buttonPanel.Name = "m_buttonPanel";
      this.m_buttonPanel.TabIndex = 3;
      // 
      // m_infoPanel
      // 
      this.m_infoPanel.BackColor = System.Drawing.SystemColors.Window;
      this.m_infoPanel.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
      this.m_infoPanel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
      this.m_infoPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.m_infoPanel.HeaderText = "WizardHeader";
      this.m_infoPanel.Location = new System.Drawing.Point(0, 0);
      this.m_infoPanel.MessageStyle = BrowserControls.InfoPanelMessageStyle.Message;
      this.m_infoPanel.MessageText = "WizardMessage";
      this.m_infoPanel.Name = "m_infoPanel";
      this.m_infoPanel.Size = new System.Drawing.Size(442, 67);
      this.m_infoPanel.TabIndex = 0;
      // 
      // WizardDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(442, 316);
      this.Controls.Add(this.m_buttonPanel);
      this.Controls.Add(this.m_infoPanel);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "WizardDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "WizardDialog";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.ComponentModel.IContainer components;
    /// <summary>
    /// The info panel is docked to the top at 67 pixels high and starts with placeholder header and
    /// message text until callers set their own.
    /// </summary>
    private InfoPanel m_infoPanel;
    private ButtonPanel m_buttonPanel;
  }
}
