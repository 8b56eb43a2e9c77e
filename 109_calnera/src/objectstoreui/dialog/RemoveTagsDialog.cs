/*
 * Lets the user pick tags to remove from selected objects. The constructor fills a checked list
 * with candidate tag names from the document's object store, and GetSelectedTags returns the
 * checked names after the dialog closes. The Remove Tags button closes with OK and Cancel closes
 * with Cancel.
 */
using System.Linq;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.visionui;
using BrowserControls;

namespace calnera.objectstoreui.dialog
{
  public class RemoveTagsDialog : Form
  {
    private System.ComponentModel.IContainer components;
    private CheckedListBox m_tagSelections;
    private Button m_okay;

    public RemoveTagsDialog(calnera.browser.ViewerContext viewerContext, long[] selection)
    {
      InitializeComponent();
      var document = viewerContext.getDocument();
      IImage5D scope;

      ObjectViewSettings  settings = viewerContext.getStackViewModel().ObjectSettings;
      IObjectStoreFactory factory  = DocumentObjectStore.GetStore(document, settings.UseAnalysis);
      {
        scope = viewerContext.getStackViewModel().getScope();
      }

      // The commands object is disposed at the end of this block, so every query runs inside it.
      using (var commands = factory.CreateCommands())
      {
        string[] distinctTags;
        // For up to 100 ids, each object's tags are merged into a set so that each name appears
        // once. Larger selections list every tag of the scope instead of only the selection's
        // tags.
        if (selection.Length <= 100)
        {
          var tags = new System.Collections.Generic.HashSet<string>();
          foreach (long id in selection)
          {
            var objectTags = commands.GetTags(id);

            var objectTagNames = objectTags.Select(t => t.Name);

            tags.UnionWith(objectTagNames);
          }
          distinctTags = tags.ToArray();
        }
        else
        {
          var scopeId = commands.GetScopeID(scope);
          distinctTags = commands.GetTagsForScope(scopeId).Select(tag => tag.Name).ToArray();
        }
        m_tagSelections.Items.AddRange(distinctTags);
      }
    }

    protected override void OnHelpRequested (HelpEventArgs hevent)
    {
      ContextHelpProvider.ShowHelp(5022);
      hevent.Handled = true;
    }

    public string[] GetSelectedTags()
    {
      // Returns an empty array when nothing is checked.
      return m_tagSelections.CheckedItems.Cast<string>().ToArray();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout: the list fills the padded content panel below its label, and the bottom
    /// button panel holds Remove Tags as AcceptButton and Cancel as CancelButton.
    /// </summary>
    private void InitializeComponent()
    {
      m_tagSelections = new CheckedListBox();
      m_okay = new Button();
      var control = new Panel();
      var button = new Button();
      var panel = new DialogButtonPanel();
      var label = new Label();
      control.SuspendLayout();
      panel.SuspendLayout();
      base.SuspendLayout();

      m_tagSelections.CheckOnClick = true;
      m_tagSelections.Dock = DockStyle.Fill;
      m_tagSelections.FormattingEnabled = true;
      m_tagSelections.IntegralHeight = false;
      m_tagSelections.Location = new System.Drawing.Point(15, 0x1f);
      m_tagSelections.Name = "m_tagSelections";
      m_tagSelections.Size = new System.Drawing.Size(0x162, 0xac);
      m_tagSelections.TabIndex = 0;
      control.Controls.Add(m_tagSelections);
      control.Controls.Add(label);
      control.Dock = DockStyle.Fill;
      control.Location = new System.Drawing.Point(0, 0);
      control.Name = "content";
      control.Padding = new Padding(15);
      control.Size = new System.Drawing.Size(0x180, 0xda);
      control.TabIndex = 5;
      m_okay.Anchor = AnchorStyles.Right;
      m_okay.AutoSize = true;
      m_okay.DialogResult = DialogResult.OK;
      m_okay.Location = new System.Drawing.Point(0xbf, 10);
      m_okay.Margin = new Padding(8);
      m_okay.Name = "m_okay";
      m_okay.Size = new System.Drawing.Size(95, 0x17);
      m_okay.TabIndex = 1;
      m_okay.Text = "Remove Tags";
      m_okay.UseVisualStyleBackColor = true;
      button.Anchor = AnchorStyles.Right;
      button.AutoSize = true;
      button.DialogResult = DialogResult.Cancel;
      button.Location = new System.Drawing.Point(0x126, 10);
      button.Margin = new Padding(8);
      button.Name = "cancel";
      button.Size = new System.Drawing.Size(75, 0x17);
      button.TabIndex = 2;
      button.Text = "Cancel";
      button.UseVisualStyleBackColor = true;
      panel.BorderStyle = DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
      panel.Controls.Add(button);
      panel.Controls.Add(m_okay);
      panel.Location = new System.Drawing.Point(0, 0xda);
      panel.Name = "dialogbuttons";
      panel.Padding = new Padding(15, 10, 15, 10);
      panel.Size = new System.Drawing.Size(0x180, 0x2b);
      panel.TabIndex = 4;
      label.AutoSize = true;
      label.Dock = DockStyle.Top;
      label.Location = new System.Drawing.Point(15, 15);
      label.Name = "label";
      label.Padding = new Padding(0, 0, 0, 3);
      label.Size = new System.Drawing.Size(0x4c, 0x10);
      label.TabIndex = 1;
      label.Text = "Available tags:";
      base.AcceptButton = m_okay;
      base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      base.AutoScaleMode = AutoScaleMode.Font;
      base.CancelButton = button;
      base.ClientSize = new System.Drawing.Size(0x180, 0x105);
      base.Controls.Add(control);
      base.Controls.Add(panel);
      base.MaximizeBox = false;
      base.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(400, 300);
      base.Name = "RemoveTagsDialog";
      base.ShowIcon = false;
      base.ShowInTaskbar = false;
      base.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Remove Tags";
      control.ResumeLayout(false);
      control.PerformLayout();
      panel.ResumeLayout(false);
      panel.PerformLayout();
      base.ResumeLayout(false);
      base.PerformLayout();
    }
  }
}
