/*
 * Shows the image sets that can be imported in a virtual list view and lets the user pick some of
 * them. The constructor builds a SelectScopeModel around the caller's list and adds nine columns,
 * whose order must match the sub-items the model fills in and the column numbers its sorter
 * switches on. When the user confirms, the sorted selection indices go to the model, which cuts
 * the caller's list down to the chosen entries. The Import button is enabled only while at least
 * one row is selected.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;
using static calnera.Browser;
using calnera.MediaHandler;
using calnera.browser.importexport;
using calnera;

namespace importhandler.dialogs
{
	/// <summary>
	/// Dialog for selecting the image sets to import.
	/// </summary>
	class SelectScopeDialog : System.Windows.Forms.Form
	{
	 	SelectScopeModel m_model;
		
		#region Constructor

		/// <summary>
		/// Initializes widgets and the private model by the passed data.
		/// </summary>
		/// <param name="importInfoColl">A list of file informations.</param>
		public SelectScopeDialog(List<ImportScopeInfo> importInfoColl)
		{
			InitializeComponent();
			m_model = new SelectScopeModel(m_listview, importInfoColl);
			m_listview.Model = m_model;
			
			// In details view the row height follows the height of the small image list, so a
			// 1-pixel-wide image keeps rows 19 pixels tall without showing an icon.
			m_listview.SmallImageList = new ImageList();
			m_listview.SmallImageList.ImageSize = new Size(1, 19); 
			
			// This runs after InitializeComponent, which set the flag to false, so true is the
			// value that holds.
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

		#region Event Handling
		
        /// <summary>
        /// Displays Help Topic 'Select Items To Import'.
        /// </summary>
		protected override void OnHelpRequested( HelpEventArgs hevent )
		{		
            ContextHelpProvider.ShowHelp( ApplicationDialogContextHelpTopic.SelectToImport );//3301
			hevent.Handled = true;	
		}
		
		void handleImportClick( object sender, System.EventArgs e )
		{
            // The model rebuilds its list from these indices in ascending order, so the caller's
            // list keeps the displayed order of the picked rows.
            m_model.SelectItems(GetSelectedIndexSorted());
            DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}
		
		void handleItemSelected( object sender, EventArgs e )
		{
			m_buttonImport.Enabled = m_listview.SelectedIndices.Count > 0;
		}
		
		/// <summary>
		/// Range selections in virtual mode raise this event, so both handlers apply the same
		/// enable rule.
		/// </summary>
		void handleSelectionChanged( object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e )
		{
			m_buttonImport.Enabled = m_listview.SelectedIndices.Count > 0;
		}
		
		void handleSelectAllClick( object sender, System.EventArgs e )
		{
			this.m_listview.SelectAllItems();
			this.m_listview.Focus();
		}
		
		#endregion
		
		#region Private methods

        /// <summary>
        /// Add a column to the ListView.
        /// </summary>
        void AddColumn(string name, int width)
		{
			ColumnHeader header = new ColumnHeader();
			header.Name = name;
			header.Text = name;
			header.Width = width;
			
			m_listview.Columns.Add(header);
		}

        /// <summary>
        /// Returns the selected indizes sorted ascending.
        /// </summary>
        int[] GetSelectedIndexSorted()
        {
            // SelectedIndices comes in selection order, so for example a selection of [4, 1] is
            // returned as [1, 4].
            int[] idx = new int[m_listview.SelectedIndices.Count];
            m_listview.SelectedIndices.CopyTo(idx, 0);
            Array.Sort(idx);
            return idx;
        }
		
		#endregion
		
		#region Constructors, destructors, the Dispose pattern
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null)) 
				components.Dispose();
				
			base.Dispose( disposing );
		}
		
		#endregion
		
		#region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
			this.m_listview = new BrowserControls.VirtualListView();
			this.m_notice = new System.Windows.Forms.Label();
			this.m_buttonImport = new System.Windows.Forms.Button();
			TableLayoutPanel layoutpanel = new TableLayoutPanel();
			Button selectAllButton = new Button();
			Button buttonCancel = new Button();

			layoutpanel.SuspendLayout();
			this.SuspendLayout();

			//
			// layoutpanel
			//
			layoutpanel.ColumnCount = 4;
			layoutpanel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
			layoutpanel.ColumnStyles.Add( new ColumnStyle( ) ); // notice field
			layoutpanel.ColumnStyles.Add( new ColumnStyle()	); // cancel button
			layoutpanel.ColumnStyles.Add( new ColumnStyle()	); // import button
			
			layoutpanel.Controls.Add( selectAllButton, 0, 1 );
			layoutpanel.Controls.Add( m_listview, 0, 0 );
			layoutpanel.Controls.Add( m_notice, 0, 1 );
			layoutpanel.Controls.Add( buttonCancel, 2, 1 );
			layoutpanel.Controls.Add( m_buttonImport, 3, 1 );
			layoutpanel.Dock = DockStyle.Fill;
			layoutpanel.Location = new System.Drawing.Point(0, 0);
			layoutpanel.Name = "layoutpanel";
			layoutpanel.RowCount = 2;
			
			layoutpanel.RowStyles.Add( new RowStyle(SizeType.Percent,100F) );
			layoutpanel.RowStyles.Add( new RowStyle() );
			
			layoutpanel.Size = new System.Drawing.Size(840, 427);
			layoutpanel.TabIndex = 0;
			//
			// selectAllButton
			//
			selectAllButton.Anchor = AnchorStyles.Right;
			selectAllButton.AutoSize = true;
			selectAllButton.Location = new System.Drawing.Point(579, 395);
			selectAllButton.Margin = new System.Windows.Forms.Padding(9,9,0,9);
			selectAllButton.Name = "selectAllButton";
			selectAllButton.Size = new System.Drawing.Size(61, 23);
			selectAllButton.TabIndex = 5;
			selectAllButton.Text = "Select All";
			selectAllButton.UseVisualStyleBackColor = true;
			selectAllButton.Click += new System.EventHandler(this.handleSelectAllClick);
			//
			// m_listview
			//
			layoutpanel.SetColumnSpan(m_listview, 4);
			m_listview.Dock = DockStyle.Fill;
			m_listview.FullRowSelect = true;
			m_listview.HideSelection = false;
			m_listview.Location = new System.Drawing.Point(3, 3);
			m_listview.Name = "m_listview";
			m_listview.Size = new System.Drawing.Size(834, 380);
			m_listview.TabIndex = 1;
			m_listview.UseCompatibleStateImageBehavior = false;
			m_listview.View = System.Windows.Forms.View.Details;
			m_listview.VirtualMode = true;
			m_listview.SelectedIndexChanged += new System.EventHandler(this.handleItemSelected);
			m_listview.VirtualItemsSelectionRangeChanged += new ListViewVirtualItemsSelectionRangeChangedEventHandler(this.handleSelectionChanged);
			m_listview.UseDefaultSorting = false;
			//
			// m_notice
			//
			m_notice.Anchor = AnchorStyles.Left;
			m_notice.AutoSize = true;
			m_notice.Location = new System.Drawing.Point(5, 400);
			m_notice.Margin = new System.Windows.Forms.Padding(5);
			m_notice.Name = "m_notice";
			m_notice.TabIndex = 3;
			m_notice.Size = new System.Drawing.Size(454, 13);
			m_notice.Text = "* Ambiguous file structure, it is unknown whether the images in the file are planes or time points.";
			//
			// buttonCancel
			//
			buttonCancel.Anchor = AnchorStyles.Right;
			buttonCancel.AutoSize = true;
			buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			buttonCancel.Location = new System.Drawing.Point(649, 395);
			buttonCancel.Margin = new System.Windows.Forms.Padding(9, 9, 0, 9);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new System.Drawing.Size(50, 23);
			buttonCancel.TabIndex = 4;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			// 
			// m_buttonImport
			//
			m_buttonImport.Anchor = AnchorStyles.Right;
			m_buttonImport.AutoSize = true;
            m_buttonImport.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			m_buttonImport.Location = new System.Drawing.Point(708, 395);
			m_buttonImport.Margin = new System.Windows.Forms.Padding(9,9,9,9);
			m_buttonImport.Name = "m_buttonImport";
			m_buttonImport.Size = new System.Drawing.Size(123, 23);
			m_buttonImport.TabIndex = 0;
			m_buttonImport.Text = "Import selection";
			m_buttonImport.UseVisualStyleBackColor = true;
			m_buttonImport.Click += new System.EventHandler(this.handleImportClick);
			//
			// SelectScopeDialog
			//
			this.AcceptButton = this.m_buttonImport;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = buttonCancel;
            this.ClientSize = new System.Drawing.Size(840, 427);
            this.Controls.Add(layoutpanel);
			this.Name = "SelectScopeDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Select Import Item";

			layoutpanel.ResumeLayout( false );
        	layoutpanel.PerformLayout( );
			this.ResumeLayout(false);
		}
		
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label m_notice;
		
		private BrowserControls.VirtualListView m_listview;
		private System.Windows.Forms.Button m_buttonImport;

		#endregion
	}
}
