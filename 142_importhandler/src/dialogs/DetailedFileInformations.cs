/*
 * Shows a table of import scope entries, one row per item with path, file name, image set,
 * dimensions and pixel type, and lets the user reorder or remove them. A FileInfoModel wraps the
 * given list and is set as the virtual list view's model. Toolbar buttons pass the sorted selected
 * row indices to the model's move and remove methods. When a move succeeds, its handler rebuilds
 * the selection at the rows' new positions and scrolls by one row or to the moved block, so the
 * moved rows stay selected for repeated clicks.
 */
using calnera.MediaHandler;
using BrowserControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace importhandler.dialogs
{
  /// <summary>
  /// Summary description for DetailedFileInformations.
  /// </summary>
  class DetailedFileInformations : Form
  {
    /// <summary>
    /// Created over the caller's list together with the list view and set as the view's Model;
    /// every move and removal goes through it.
    /// </summary>
    private FileInfoModel m_model;

    #region Construction and Destruction
    public DetailedFileInformations(List<ImportScopeInfo> importInfoColl)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      m_model = new FileInfoModel(m_listview, importInfoColl);
      m_listview.Model = m_model;

      m_listview.SmallImageList = new ImageList();
      // In a details view the row height follows the small image height, so a 1 by 19 pixel image
      // list gives taller rows without visible icons.
      m_listview.SmallImageList.ImageSize = new Size(1, 19); // asymetric pixel size, fill not possible with ListView.

      // Overrides the designer's false and turns column sorting on; each move handler sets
      // SortColumn to -1 before reading the selection.
      m_listview.UseDefaultSorting = true;

      AddColumn("Path", 100);
      AddColumn("Filename", 180);
      AddColumn("Image Set", 180);
      AddColumn("Planes", 50);
      AddColumn("Time Points", 50);
      AddColumn("Channels", 65);
      AddColumn("Width", 50);
      AddColumn("Height", 50);
      AddColumn("PixelType", 70);
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Enables or disables the Remove toolbar button; ConfirmationDialog sets it to false.
    /// </summary>
    public bool CanRemoveItems
    {
      get { return m_removeItem.Enabled; }
      set { m_removeItem.Enabled = value; }
    }
    #endregion

    #region Overridden protected methods

    /// <summary>
    /// Handles help requests for this form. 
    /// </summary>
    /// <param name="hevent">Event defining the help request.</param>
    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
      ContextHelpProvider.ShowHelp(3301);
      hevent.Handled = true;
    }
    #endregion

    #region Implementation

    private void buttonClose_Click(object sender, System.EventArgs e)
    {
      // Close always reports OK, whether reached by click, Enter or Escape.
      DialogResult = DialogResult.OK;
      this.Close();
    }

    /// <summary>
    /// Name and header text are both the given label; the width is in pixels.
    /// </summary>
    private void AddColumn(string name, int width)
    {
      ColumnHeader hdr = new ColumnHeader();
      hdr.Name = name;
      hdr.Text = name;
      hdr.Width = width;
      m_listview.Columns.Add(hdr);
    }

    private void handleMoveTop(System.Object sender, System.EventArgs e)
    {
      m_listview.SortColumn = -1;

      int[] arr = GetSelectedIndexSorted();

      if (m_model.MoveTop(arr))
      {
        m_listview.BeginUpdate();
        m_listview.SelectedIndices.Clear();
        // The reselection assumes the model packs the moved rows at the top in order: selecting
        // rows 3, 5 and 7 leaves rows 0, 1 and 2 selected.
        for (int i = 0; i < arr.Length; i++)
        {
          m_listview.SelectedIndices.Add(i);
        }
        m_listview.EndUpdate();
      }
    }

    private void handleMoveUp(System.Object sender, System.EventArgs e)
    {
      m_listview.SortColumn = -1;

      int[] arr = GetSelectedIndexSorted();

      if (m_model.MoveUp(arr))
      {
        m_listview.BeginUpdate();
        m_listview.SelectedIndices.Clear();
        // Every selected row shifts up by one, so a selection of 2 and 5 becomes 1 and 4. When
        // MoveUp returns false, the selection is left as it was.
        foreach (int idx in arr)
        {
          m_listview.SelectedIndices.Add(idx - 1);
        }
        m_listview.EndUpdate();

        // Scroll so that it shows the first selected
        int topIdx = m_listview.TopItem.Index;
        // Scroll up one row unless row 0 is already at the top.
        if (topIdx > 0)
        {
          m_listview.TopItem = m_listview.Items[topIdx - 1];
        }
      }
    }

    private void handleMoveDown(System.Object sender, System.EventArgs e)
    {
      m_listview.SortColumn = -1;

      int[] arr = GetSelectedIndexSorted();

      if (m_model.MoveDown(arr))
      {
        m_listview.BeginUpdate();
        m_listview.SelectedIndices.Clear();
        foreach (int idx in arr)
        {
          // Every selected row shifts down by one, so a selection of 2 and 5 becomes 3 and 6.
          m_listview.SelectedIndices.Add(idx + 1);
        }
        m_listview.EndUpdate();
        // Scroll so that it shows the first selected
        int topIdx = m_listview.TopItem.Index;
        // Scroll down one row unless the top row is already the last one.
        if (topIdx < m_model.ItemCount - 1)
        {
          m_listview.TopItem = m_listview.Items[topIdx + 1];
        }
      }
    }

    private void handleMoveBottm(System.Object sender, System.EventArgs e)
    {
      m_listview.SortColumn = -1;

      int[] arr = GetSelectedIndexSorted();

      if (m_model.MoveBottom(arr))
      {
        m_listview.BeginUpdate();
        m_listview.SelectedIndices.Clear();
        // The moved block fills the last rows: with 10 items and 3 selected, rows 7, 8 and 9 are
        // selected and row 7 is scrolled to the top.
        int newIdx = m_model.ItemCount - arr.Length;
        for (int i = newIdx; i < m_model.ItemCount; i++)
        {
          m_listview.SelectedIndices.Add(i);
        }
        m_listview.EndUpdate();

        // Scroll so that it shows the first selected
        m_listview.TopItem = m_listview.Items[newIdx];
      }
    }

    private void handleRemoveItem(System.Object sender, System.EventArgs e)
    {
      int[] arr = GetSelectedIndexSorted();

      // Unlike the moves, removal neither checks a result nor rebuilds the selection.
      m_model.RemoveItems(arr);
    }

    private int[] GetSelectedIndexSorted()
    {
      // Copies the view's selection and sorts it ascending, so selecting rows 7, 3 then 5 yields
      // 3, 5, 7. An empty selection yields an empty array, which is still passed to the model.
      int[] sel = new int[m_listview.SelectedIndices.Count];
      m_listview.SelectedIndices.CopyTo(sel, 0);

      Array.Sort(sel);

      return sel;
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

		#region Windows Form Designer generated code
    /// <summary>
    /// This method is required for Windows Forms designer support.
    /// Do not change the method contents inside the source code editor. The Forms designer might
    /// not be able to load this method if it was changed manually.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_addFile = new System.Windows.Forms.ToolStripButton();
      this.m_addFolder = new System.Windows.Forms.ToolStripButton();
      this.m_removeItem = new System.Windows.Forms.ToolStripButton();
      this.m_moveTop = new System.Windows.Forms.ToolStripButton();
      this.m_moveUp = new System.Windows.Forms.ToolStripButton();
      this.m_moveDown = new System.Windows.Forms.ToolStripButton();
      this.m_moveBottom = new System.Windows.Forms.ToolStripButton();
      this.m_listview = new BrowserControls.VirtualListView();
      this.m_notice = new System.Windows.Forms.Label();
      this.buttonClose = new System.Windows.Forms.Button();
      System.Windows.Forms.ToolStrip toolstrip = new System.Windows.Forms.ToolStrip();
      System.Windows.Forms.ToolStripSeparator seperator = new System.Windows.Forms.ToolStripSeparator();
      System.Windows.Forms.TableLayoutPanel layoutpanel = new System.Windows.Forms.TableLayoutPanel();
      toolstrip.SuspendLayout();
      layoutpanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolstrip
      // 
      toolstrip.BackColor = System.Drawing.SystemColors.Control;
      toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_addFile,
            this.m_addFolder,
            this.m_removeItem,
            seperator,
            this.m_moveTop,
            this.m_moveUp,
            this.m_moveDown,
            this.m_moveBottom});
      toolstrip.Location = new System.Drawing.Point(0, 0);
      toolstrip.Name = "toolstrip";
      toolstrip.Padding = new System.Windows.Forms.Padding(2, 0, 1, 0);
      toolstrip.Size = new System.Drawing.Size(840, 25);
      toolstrip.TabIndex = 3;
      toolstrip.Text = "toolStrip1";
      // 
      // m_addFile
      // 
      this.m_addFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_addFile.Image = importhandler.Properties.Resources.addFile;
      this.m_addFile.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_addFile.Name = "m_addFile";
      this.m_addFile.Size = new System.Drawing.Size(23, 22);
      this.m_addFile.Text = "Add file(s)";
      this.m_addFile.Visible = false;
      // 
      // m_addFolder
      // 
      this.m_addFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_addFolder.Image = importhandler.Properties.Resources.addFolder;
      this.m_addFolder.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_addFolder.Name = "m_addFolder";
      this.m_addFolder.Size = new System.Drawing.Size(23, 22);
      this.m_addFolder.Text = "Add folder";
      this.m_addFolder.Visible = false;
      // 
      // m_removeItem
      // 
      this.m_removeItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_removeItem.Image = importhandler.Properties.Resources.removeItem;
      this.m_removeItem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_removeItem.Name = "m_removeItem";
      this.m_removeItem.Size = new System.Drawing.Size(23, 22);
      this.m_removeItem.Text = "Remove";
      this.m_removeItem.Click += new System.EventHandler(this.handleRemoveItem);
      // 
      // seperator
      // 
      seperator.Name = "seperator";
      seperator.Size = new System.Drawing.Size(6, 25);
      // 
      // m_moveTop
      // 
      this.m_moveTop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_moveTop.Image = importhandler.Properties.Resources.moveTop;
      this.m_moveTop.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_moveTop.Name = "m_moveTop";
      this.m_moveTop.Size = new System.Drawing.Size(23, 22);
      this.m_moveTop.Text = "Move to top";
      this.m_moveTop.Click += new System.EventHandler(this.handleMoveTop);
      // 
      // m_moveUp
      // 
      this.m_moveUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_moveUp.Image = importhandler.Properties.Resources.moveUp;
      this.m_moveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_moveUp.Name = "m_moveUp";
      this.m_moveUp.Size = new System.Drawing.Size(23, 22);
      this.m_moveUp.Text = "Move up";
      this.m_moveUp.Click += new System.EventHandler(this.handleMoveUp);
      // 
      // m_moveDown
      // 
      this.m_moveDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_moveDown.Image = importhandler.Properties.Resources.moveDown;
      this.m_moveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_moveDown.Name = "m_moveDown";
      this.m_moveDown.Size = new System.Drawing.Size(23, 22);
      this.m_moveDown.Text = "Move down";
      this.m_moveDown.Click += new System.EventHandler(this.handleMoveDown);
      // 
      // m_moveBottom
      // 
      this.m_moveBottom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_moveBottom.Image = importhandler.Properties.Resources.moveBottom;
      this.m_moveBottom.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_moveBottom.Name = "m_moveBottom";
      this.m_moveBottom.Size = new System.Drawing.Size(23, 22);
      this.m_moveBottom.Text = "Move to bottom";
      this.m_moveBottom.Click += new System.EventHandler(this.handleMoveBottm);
      // 
      // layoutpanel
      // 
      layoutpanel.ColumnCount = 2;
      layoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      layoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      layoutpanel.Controls.Add(this.m_listview, 0, 0);
      layoutpanel.Controls.Add(this.m_notice, 0, 1);
      layoutpanel.Controls.Add(this.buttonClose, 1, 1);
      layoutpanel.Dock = System.Windows.Forms.DockStyle.Fill;
      layoutpanel.Location = new System.Drawing.Point(0, 25);
      layoutpanel.Name = "layoutpanel";
      layoutpanel.RowCount = 2;
      layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      layoutpanel.Size = new System.Drawing.Size(840, 402);
      layoutpanel.TabIndex = 0;
      // 
      // m_listview
      // 
      layoutpanel.SetColumnSpan(this.m_listview, 2);
      this.m_listview.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_listview.FullRowSelect = true;
      this.m_listview.HideSelection = false;
      this.m_listview.Location = new System.Drawing.Point(3, 3);
      this.m_listview.Name = "m_listview";
      this.m_listview.Size = new System.Drawing.Size(834, 355);
      this.m_listview.TabIndex = 1;
      this.m_listview.UseCompatibleStateImageBehavior = false;
      this.m_listview.UseDefaultSorting = false;
      this.m_listview.View = System.Windows.Forms.View.Details;
      this.m_listview.VirtualMode = true;
      // 
      // m_notice
      // 
      this.m_notice.AutoSize = true;
      this.m_notice.Location = new System.Drawing.Point(5, 366);
      this.m_notice.Margin = new System.Windows.Forms.Padding(5);
      this.m_notice.Name = "m_notice";
      this.m_notice.Size = new System.Drawing.Size(454, 13);
      this.m_notice.TabIndex = 3;
      this.m_notice.Text = "* Ambiguous file structure, it is unknown whether the images in the file are plane" +
    "s or time points.";
      // 
      // buttonClose
      // 
      this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.buttonClose.AutoSize = true;
      this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonClose.Location = new System.Drawing.Point(756, 370);
      this.buttonClose.Margin = new System.Windows.Forms.Padding(9);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(75, 23);
      this.buttonClose.TabIndex = 0;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
      // 
      // DetailedFileInformations
      // 
      this.AcceptButton = this.buttonClose;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonClose;
      this.ClientSize = new System.Drawing.Size(840, 427);
      this.Controls.Add(layoutpanel);
      this.Controls.Add(toolstrip);
      this.Name = "DetailedFileInformations";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Detailed file information";
      toolstrip.ResumeLayout(false);
      toolstrip.PerformLayout();
      layoutpanel.ResumeLayout(false);
      layoutpanel.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private System.Windows.Forms.Button buttonClose;
    /// <summary>
    /// Virtual-mode list whose rows come from m_model.
    /// </summary>
    private BrowserControls.VirtualListView m_listview;
    private System.Windows.Forms.ToolStripButton m_moveTop;
    private System.Windows.Forms.ToolStripButton m_moveUp;
    private System.Windows.Forms.ToolStripButton m_moveDown;
    private System.Windows.Forms.ToolStripButton m_moveBottom;
    private System.Windows.Forms.ToolStripButton m_addFile;
    private System.Windows.Forms.ToolStripButton m_addFolder;
    /// <summary>
    /// Its Enabled state is what CanRemoveItems reads and writes.
    /// </summary>
    private System.Windows.Forms.ToolStripButton m_removeItem;
    private System.Windows.Forms.Label m_notice;
    #endregion
  }
}
