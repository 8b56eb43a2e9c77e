/*
 * Shows a dialog that lists trained, deprecated Vigra image trainings supplied by an
 * MLMetaInfoHelper and returns the configuration of the one picked. The constructor fills a
 * ListView with one row per qualifying training and keeps the matching info objects in a parallel
 * list. Column clicks re-sort the rows, so a selected row is mapped back to that list by training
 * name, not by row index. The operation type chooses both the column set and the help topic.
 * Selection changes drive the Finish button, and after OK the caller reads Configuration.
 */
namespace calnera.analysis.ui.classifier.imageML_deprecated
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using calnera.analysis.classifier;
	using calnera.analysis.classifier.classifier.design;
	using calnera.analysis.ui.classifier.util;
	using calnera.browser;
	using calnera.machinelearning.core;
	using BrowserControls;

	/// <summary>
	/// Dialog for selecting a trained deprecated Vigra training.
	/// </summary>
	public class VigraTrainingSelectionDialog : WizardDialog
	{
		private const string EditButtonName = "EditBtn";

		/// <summary>
		/// Holds only the trainings that were listed, in insertion order, which is not the row
		/// order once the view is sorted.
		/// </summary>
		private System.Collections.Generic.List<ITrainingBasicInfo> m_metaDataInfos;

		private MLMetaInfoHelper m_metaInfoHelper;
		private ListViewColumnSorter m_lvwColumnSorter;
		private MLOperationType m_type;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private ListView m_trainings;
		private ColumnHeader Training;
		private ColumnHeader Classes;
		private ColumnHeader Status;
		private ColumnHeader Feature;
		private ColumnHeader Scaling;
		private ColumnHeader Channel;

		public VigraTrainingSelectionDialog(ViewerContext viewerContext, MLMetaInfoHelper metaInfoHelper, MLOperationType type)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// m_type must be set before AddHeaders, because AddHeaders and IsOCSelection read it;
			// set later, object operations would get the six-column layout.
			m_type = type;
			this.m_metaInfoHelper = metaInfoHelper;

			AddHeaders();
			m_metaDataInfos = new System.Collections.Generic.List<ITrainingBasicInfo>();

			m_lvwColumnSorter = new ListViewColumnSorter();
			m_trainings.ListViewItemSorter = m_lvwColumnSorter;
			m_trainings.ColumnClick += new ColumnClickEventHandler(ColumnClicked);

			AcceptButton = ButtonPanel.FinishButton;

			CancelButton = ButtonPanel.CancelButton;

			System.Collections.Generic.List<ITrainingBasicInfo> metaInfos = metaInfoHelper.GetMetaInfos();

			// Image index 0 is the run icon and index 1 is the stop icon; ImageIndex below picks
			// between them.
			ImageList images = new ImageList();
			images.Images.Add(Properties.Resources.run_16);
			images.Images.Add(Properties.Resources.stop_16);
			m_trainings.SmallImageList = images;



			foreach( ITrainingBasicInfo obj in metaInfos)
			{
				ImageTrainingBasicInfo imgInfo = obj as ImageTrainingBasicInfo;

				// Any entry that is not an ImageTrainingBasicInfo, not trained or not a deprecated
				// Vigra training is skipped without a row.
				if(imgInfo != null && imgInfo.IsTrained && imgInfo.IsDeprecatedVigraTraining)
				{
					try
					{
						// The item text stays empty, so the Status column shows only the icon, and
						// each added subitem fills the next column in header order.
						ListViewItem item = new ListViewItem();
						item.ImageIndex = obj.IsTrained == false ? 1 : 0;

						ListViewItem newItem = m_trainings.Items.Add(item);
						newItem.SubItems.Add(obj.TrainingName);

						if(obj.ClassList == null || obj.ClassList.Count == 0)
							newItem.SubItems.Add("none");
						else
							newItem.SubItems.Add(String.Join(", ", System.Linq.Enumerable.Select(obj.ClassList, cls => cls.Name)));

						if(IsOCSelection())
						{
							newItem.SubItems.Add(obj.FeatureSetName);
						}
						else
						{
							ImageTrainingBasicInfo imageInfo = obj as ImageTrainingBasicInfo;

							if(imageInfo != null && imageInfo.IsDeprecatedVigraTraining)
							{
								if(imageInfo.Use3DFeatures == true)
									newItem.SubItems.Add(imageInfo.FeatureSetName + " (3D)");
								else
									newItem.SubItems.Add(imageInfo.FeatureSetName + " (2D)");

								// A FeatureZoom of 0.5 is shown as "50%"; the Channel column gets
								// no subitem.
								newItem.SubItems.Add((imageInfo.FeatureZoom * 100.0).ToString() + "%");
							}
						}

						// This is reached only when every subitem was added, so an exception
						// partway through can leave a row whose name has no entry here;
						// FindConfigIndex then returns -1 for it and Finish stays disabled.
						m_metaDataInfos.Add(obj);
					}
					catch
					{
					}
				}
			}

			SizeHeaders();

			InfoPanel.Visible = false;
			ButtonPanel.FinishButton.Enabled = false;

			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

			// Runs the selection handler once so the Edit and Finish buttons match the empty
			// initial selection.
			m_trainings_SelectionChanged(this, EventArgs.Empty);

			HelpRequested += new HelpEventHandler(VigraTrainingSelectionDialog_HelpRequested);
		}

		private void VigraTrainingSelectionDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			switch (m_type)
			{
				case MLOperationType.Voxel:
					ContextHelpProvider.ShowHelp(1008);
					break;
                case MLOperationType.Segmenter:
					ContextHelpProvider.ShowHelp(1042);
					break;
                case MLOperationType.Object:
					ContextHelpProvider.ShowHelp(1069);
					break;
			}

			// Marked handled even for operation types with no help topic, so the request never
			// goes to parent controls.
			hlpevent.Handled = true;
		}

		private void ColumnClicked(object sender,ColumnClickEventArgs e)
		{
			// The sorter starts on column 0 with order None, so a first click on column 0 takes
			// the else branch of the inner test and sorts ascending.
			if (e.Column == m_lvwColumnSorter.SortColumn)
			{
				// Reverse the current sort direction for this column.
				if (m_lvwColumnSorter.Order == SortOrder.Ascending)
				{
					m_lvwColumnSorter.Order = SortOrder.Descending;
				}
				else
				{
					m_lvwColumnSorter.Order = SortOrder.Ascending;
				}
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				m_lvwColumnSorter.SortColumn = e.Column;
				m_lvwColumnSorter.Order = SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			m_trainings.Sort();
		}

		private void AddHeaders()
		{
			if(IsOCSelection() == false)
			{
				m_trainings.Columns.AddRange(new ColumnHeader[] {
                         Status, Training, Classes, Feature, Scaling, Channel });
			}
			else
			{
				m_trainings.Columns.AddRange(new ColumnHeader[] { Status,
																	Training,
                                                                Classes,
																Feature});
			}
			
		}

		private void SizeHeaders()
		{
			if(IsOCSelection() == false)
			{
				this.m_trainings.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				this.m_trainings.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				this.m_trainings.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				this.m_trainings.Columns[4].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				this.m_trainings.Columns[5].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);


				// If fitting the Classes column to its content leaves it under 80 pixels, it is
				// refitted to the header width instead.
				if(this.m_trainings.Columns[2].Width < 80)
				{
					this.m_trainings.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				}
 

				// The Feature column takes the remaining width less 5 pixels; with a 476-pixel
				// list and other columns of 57, 76, 113, 60 and 91, it becomes 476 - 397 - 5 = 74.
				this.m_trainings.Columns[3].Width = m_trainings.Width - this.m_trainings.Columns[4].Width - 
                    this.m_trainings.Columns[5].Width - this.m_trainings.Columns[2].Width - 
                    this.m_trainings.Columns[1].Width - this.m_trainings.Columns[0].Width - 5;
			}
			else
			{
				this.m_trainings.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				this.m_trainings.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				this.m_trainings.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);

				if(this.m_trainings.Columns[2].Width < 80)
				{
					this.m_trainings.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				}
 

				this.m_trainings.Columns[3].Width = m_trainings.Width - 
					this.m_trainings.Columns[2].Width - this.m_trainings.Columns[1].Width - this.m_trainings.Columns[0].Width - 5;
			}
		}

		private bool IsOCSelection()
		{
			return m_type == MLOperationType.Object;
		}


		private void m_trainings_SelectionChanged(object sender, EventArgs e)
		{
			bool bSelected = m_trainings.SelectedIndices.Count > 0;

			// Finish is enabled or disabled only inside this loop, so unless the button panel
			// contains a button named EditBtn, it keeps the disabled state the constructor gave
			// it.
			foreach( object cont in ButtonPanel.Controls )
			{
				if( cont is Button && (cont as Button).Name == EditButtonName)
				{
					(cont as Button).Enabled = bSelected;

					int selIndex = FindConfigIndex();
					if(selIndex != -1)
					{
						ButtonPanel.FinishButton.Enabled = 
							bSelected && m_metaDataInfos[selIndex].IsTrained;
					}
					else
					{
						ButtonPanel.FinishButton.Enabled = false;
					}
				}
					 
			}
		}

		private void VigraTrainingSelectionDialog_FinishClicked(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;

			Close();
		}

		public IConfiguration Configuration
		{
			get
			{
				int selIndex = FindConfigIndex();

				if(selIndex == -1)
					return null;

				// Returns null when no row is selected; otherwise the helper loads the
				// configuration by the selected training's metadata id.
				return m_metaInfoHelper.GetConfiguration(m_metaDataInfos[selIndex].MetadataId);
			}
		}

		private int FindConfigIndex()
		{
			if(m_trainings.SelectedIndices.Count != 0)
			{
				int xSel = m_trainings.SelectedIndices[0];

				// Subitem 1 holds the training name; if two trainings share a name, the first one
				// in m_metaDataInfos is returned.
				string selString = m_trainings.Items[xSel].SubItems[1].Text;

				for(int i=0; i<m_metaDataInfos.Count; i++)
				{
					if(m_metaDataInfos[i].TrainingName == selString)
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_trainings = new System.Windows.Forms.ListView();
			this.Status = new System.Windows.Forms.ColumnHeader();
			this.Training = new System.Windows.Forms.ColumnHeader();
			this.Classes = new System.Windows.Forms.ColumnHeader();
			this.Feature = new System.Windows.Forms.ColumnHeader();
			this.Scaling = new System.Windows.Forms.ColumnHeader();
			this.Channel = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// m_trainings
			// 
			this.m_trainings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_trainings.FullRowSelect = true;
			this.m_trainings.HideSelection = false;
			this.m_trainings.Location = new System.Drawing.Point(0, 67);
			this.m_trainings.MultiSelect = false;
			this.m_trainings.Name = "m_trainings";
			this.m_trainings.Size = new System.Drawing.Size(476, 195);
			this.m_trainings.TabIndex = 4;
			this.m_trainings.UseCompatibleStateImageBehavior = false;
			this.m_trainings.View = System.Windows.Forms.View.Details;
			this.m_trainings.SelectedIndexChanged += new System.EventHandler(this.m_trainings_SelectionChanged);
			// 
			// Status
			// 
			this.Status.Text = "Status";
			this.Status.Width = 57;
			// 
			// Training
			// 
			this.Training.Text = "Training";
			this.Training.Width = 76;
			// 
			// Classes
			// 
			this.Classes.Text = "Classes";
			this.Classes.Width = 113;
			// 
			// Feature
			// 
			this.Feature.Text = "Feature";
			this.Feature.Width = 69;
			// 
			// Scaling
			// 
			this.Scaling.Text = "Scaling";
			// 
			// Channel
			// 
			this.Channel.Text = "Channel #";
			this.Channel.Width = 91;
			// 
			// VigraTrainingSelectionDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(476, 305);
			this.Controls.Add(this.m_trainings);
            this.FinishButtonText = "&Open";
			this.InfoMessage = "Select the classification best matching your analysis problem.";
			this.MinimumSize = new System.Drawing.Size(300, 300);
			this.Name = "VigraTrainingSelectionDialog";
			this.Text = "Open Training";
			this.FinishClicked += new System.EventHandler(this.VigraTrainingSelectionDialog_FinishClicked);
			this.Controls.SetChildIndex(this.m_trainings, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
