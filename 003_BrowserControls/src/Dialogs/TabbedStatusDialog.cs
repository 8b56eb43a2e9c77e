/*
 * A status dialog with one StatusDialogPanel per tab page. Pages are created with AddTabPage and
 * filled with AddPart under the same key, then CreatePartControls builds every page's table.
 * Whenever a panel's worst status changes, every tab's icon and tooltip are refreshed and the
 * dialog's WorstStatus becomes the worst over all tabs. Switching tabs makes the selected tab's
 * panel the active one for the header and the default message.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using BrowserControls.Properties;

namespace BrowserControls.Dialogs
{
  public class TabbedStatusDialog : StatusDialogBase
  {
    public TabbedStatusDialog()
      : base()
    {
      InitializeComponent();
      // The order matters, because UpdateTabPage uses indexes 0, 1 and 2 for Info, Warning and
      // Error.
      m_tabImages.Images.Add( InfoPanelResources.info );
      m_tabImages.Images.Add( InfoPanelResources.warning_yellow );
      m_tabImages.Images.Add( InfoPanelResources.error_red );
    }

    public void AddTabPage( string key, string text, string header, string message )
    {
      // Create standard tab page w/ initial status "ok"
      m_tabs.TabPages.Add( key, text );
      var tabPage = m_tabs.TabPages[key];
      tabPage.UseVisualStyleBackColor = true;

      // Create and add the actual contents of the page.
      var contentPanel = new StatusDialogPanel();
      contentPanel.Padding = new Padding( 4 );
      contentPanel.Header = header;
      contentPanel.DefaultMessage = message;
      contentPanel.Dock = DockStyle.Fill;
      tabPage.Controls.Add( contentPanel );

      // Only the first page becomes active here; later pages become active when their tab is
      // selected.
      if( m_tabs.TabCount == 1 )
        ActivePanel = contentPanel;
    }

    public void AddPart( string key, IStatusDialogPart part )
    {
      // The panel is found as the page's first control, as placed by AddTabPage. An unknown key
      // yields no page, and the call throws NullReferenceException.
      var panel = m_tabs.TabPages[key].Controls[0] as StatusDialogPanel;
      panel.WorstStatusChanged += HandleStatusChanged;
      panel.AddPart( part );
    }

    public void CreatePartControls()
    {
      this.SuspendLayout();
      foreach( TabPage tab in m_tabs.TabPages )
      {
        var contentPanel = tab.Controls[0] as StatusDialogPanel;
        contentPanel.SuspendLayout();
        contentPanel.CreatePartControls();
        contentPanel.ResumeLayout( false );
      }
      OnActivePanelChanged();
      this.ResumeLayout( false );
      this.PerformLayout();
    }

    private void HandleStatusChanged( object sender, EventArgs e )
    {
      StatusList statusList = new StatusList();

      // All tabs are recomputed, not just the sender's, so each tab's icon always matches its
      // panel.
      foreach( TabPage tab in m_tabs.TabPages )
      {
        var tabPanel = tab.Controls[0] as StatusDialogPanel;
        var tabStatus = tabPanel.WorstStatus;

        UpdateTabPage( tab, tabStatus );

        if( tabStatus != null)
          statusList.Add( tabStatus );
      }

      WorstStatus = statusList.Worst;
    }

    private void UpdateTabPage( TabPage tabPage, Status tabPageStatus )
    {
      if( tabPageStatus == null )
      {
        // An ImageIndex of -1 removes the tab's icon.
        tabPage.ImageIndex = -1;
        tabPage.ToolTipText = null;
        return;
      }

      switch( tabPageStatus.Type )
      {
        case StatusType.Info:
          tabPage.ImageIndex = 0;
          break;
        case StatusType.Warning:
          tabPage.ImageIndex = 1;
          break;
        case StatusType.Error:
          tabPage.ImageIndex = 2;
          break;
        // StatusType.None shows no icon but still sets the tooltip from the message.
        default:
          tabPage.ImageIndex = -1;
          break;
      }

      tabPage.ToolTipText = tabPageStatus.Message;
    }

    private void HandleTabChanged(object sender, EventArgs e)
    {
      TabPage sel = m_tabs.SelectedTab;
      // With no selection, there is no active panel, so the header becomes empty.
      ActivePanel = ( sel != null ) ? sel.Controls[0] as StatusDialogPanel : null;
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
      components = new System.ComponentModel.Container();
      m_tabs = new TabControl();
      m_tabImages = new ImageList(components);
      SuspendLayout();
      // 
      // m_tabs
      // 
      m_tabs.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
      m_tabs.ImageList = m_tabImages;
      m_tabs.Location = new System.Drawing.Point(12, 73);
      m_tabs.Name = "m_tabs";
      m_tabs.SelectedIndex = 0;
      m_tabs.ShowToolTips = true;
      m_tabs.Size = new System.Drawing.Size(466, 273);
      m_tabs.TabIndex = 4;
      m_tabs.SelectedIndexChanged += HandleTabChanged;
      // 
      // m_tabImages
      // 
      m_tabImages.ColorDepth = ColorDepth.Depth8Bit;
      m_tabImages.ImageSize = new System.Drawing.Size(16, 16);
      m_tabImages.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // TabbedStatusDialog
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      ClientSize = new System.Drawing.Size(490, 395);
      Controls.Add(m_tabs);
      Name = "TabbedStatusDialog";
      Controls.SetChildIndex(m_tabs, 0);
      ResumeLayout(false);
      PerformLayout();

    }

    #endregion

    private IContainer components;
    private TabControl m_tabs;
    private ImageList m_tabImages;
  }
}
