/*
 * A wizard dialog that lists the trainings stored in a document so the user can open one or go on
 * to edit it. The constructor fills a sortable list view from the helper's metadata infos, skips
 * trained entries flagged IsDeprecatedVigraTraining, and keeps a parallel list of the infos it
 * added. FindConfigIndex maps the selected row back into that list by training name;
 * Configuration, the edit button and the selection handler all depend on it. When the operation
 * type is Object the list has four columns; other types add a fifth Scaling column.
 */
using calnera.analysis.classifier.classifier.design;
using calnera.machinelearning.core;
using BrowserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static calnera.BrowserUI;
using calnera.analysis.classifier;
using calnera.analysis.ui.classifier.Properties;
using calnera.browser;
using imagecore.metadata;

namespace calnera.analysis.ui.classifier.util
{
    using Resources = calnera.analysis.ui.classifier.Properties.Resources; // the part's own images, not calnera.analysis.ui.Resources
	/// <exclude/>
	public class TrainingSelectionDialog : WizardDialog
	{

		/// <summary>
		/// Name used to find the edit button again among the button panel's controls.
		/// </summary>
		const string EditButtonName = "EditBtn";
		/// <summary>
		/// Infos that were successfully added as rows, in insertion order; FindConfigIndex returns
		/// indices into this list rather than into the list view, because sorting reorders the
		/// rows.
		/// </summary>
		private List<ITrainingBasicInfo> m_metaDataInfos;
		private ViewerContext m_viewerContext;
		private MLMetaInfoHelper m_metaInfoHelper;
		private ListViewColumnSorter m_lvwColumnSorter;
		/// <summary>
		/// Supplies the metadata tags and the panel id used by the edit button.
		/// </summary>
		private IUIAdapter<ISerializer> m_adaptor;
		private MLOperationType m_type;

		public TrainingSelectionDialog(ViewerContext viewerContext, MLMetaInfoHelper metaInfoHelper, MLOperationType type)
		{
			InitializeComponent();
			m_type = type;       
			m_metaInfoHelper = metaInfoHelper;
			m_adaptor = metaInfoHelper.SourceAdaptor;
			// Headers are added only after m_type is set, because the column count depends on it.
			AddHeaders();
			m_metaDataInfos = new List<ITrainingBasicInfo>();
			// Create an instance of a ListView column sorter and assign it 
			// to the ListView control.
			m_lvwColumnSorter = new ListViewColumnSorter();
			this.m_trainings.ListViewItemSorter = m_lvwColumnSorter;
			m_trainings.ColumnClick += new ColumnClickEventHandler(ColumnClicked);
			m_viewerContext = viewerContext;
			AcceptButton = this.ButtonPanel.FinishButton;
			CancelButton = this.ButtonPanel.CancelButton;

			var editButton = new Button();
			editButton.Name = EditButtonName;
			editButton.Text = "Edit Training";
			editButton.Dock = DockStyle.Left;
			editButton.Click += new EventHandler(this.EditBtn_Click);
			ButtonPanel.Controls.Add(editButton);

			List<ITrainingBasicInfo> metaInfos = metaInfoHelper.GetMetaInfos();
			var imageList = new ImageList();
			// Image index 0 marks trained rows and 1 untrained rows, matching the order in which
			// the images are added here.
			imageList.Images.Add(Resources.run_16);
			imageList.Images.Add(Resources.stop_16);
			m_trainings.SmallImageList = imageList;

			// Untrained entries are always listed; trained ones are skipped only when flagged as
			// deprecated.
			foreach (ITrainingBasicInfo metaInfo in metaInfos)
			{
				if (metaInfo.IsTrained)
				{
					var imageInfo = metaInfo as ImageTrainingBasicInfo;
					if (imageInfo != null && imageInfo.IsDeprecatedVigraTraining)
					{
						continue;
					}

					var objectInfo = metaInfo as ObjectTrainingBasicInfo;
					if (objectInfo != null && objectInfo.IsDeprecatedVigraTraining)
					{
						continue;
					}
				}

				// An exception while building a row is swallowed and the info is not added to
				// m_metaDataInfos, although the row itself may already be in the list.
				try
				{
					var newItem = new ListViewItem();
					newItem.ImageIndex = metaInfo.IsTrained ? 0 : 1;
					var item = m_trainings.Items.Add(newItem);
					// Sub-item 1 holds the training name, which FindConfigIndex reads to find the
					// info behind a row.
					item.SubItems.Add(metaInfo.TrainingName);

					if (metaInfo.ClassList == null || metaInfo.ClassList.Count == 0)
					{
						item.SubItems.Add("none");

					}
					else
					{
						item.SubItems.Add(string.Join(", ", metaInfo.ClassList.Select(cls=>cls.Name)));
					}

					if (IsOCSelection())
					{
						item.SubItems.Add(metaInfo.FeatureSetName);

					}
					else
					{
						var ch = metaInfo as ImageTrainingBasicInfo;
						if (ch != null)
						{
							if (ch.Use3DFeatures)
							{
								item.SubItems.Add(ch.FeatureSetName + " (3D)");

							}
							else
							{
								item.SubItems.Add(ch.FeatureSetName + " (2D)");

							}

							// Feature zoom is shown as a percentage; a zoom of 0.5 shows as "50%".
							item.SubItems.Add((ch.FeatureZoom*100d).ToString() + "%");
						}
					}

					m_metaDataInfos.Add(metaInfo);
				}
				catch
				{
				}
			}

		  SizeHeaders();
			InfoPanel.Visible = false;
			// Finish stays disabled until a trained row is selected; the call below sets the edit
			// button for the empty initial selection.
			ButtonPanel.FinishButton.Enabled = false;
		  StartPosition = FormStartPosition.CenterParent;
			m_trainings_SelectionChanged(this, EventArgs.Empty);
			HelpRequested += TrainingSelectionDialog_HelpRequested;
		}


    private void TrainingSelectionDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
      // Each operation type opens its own context help topic, and the event is marked handled in
      // every case.
      switch (m_type)
      {
        case MLOperationType.Voxel:
          ContextHelpProvider.ShowHelp(1096);
          break;
        case MLOperationType.Segmenter:
          ContextHelpProvider.ShowHelp(1095);
          break;
        case MLOperationType.Object:
          ContextHelpProvider.ShowHelp(1069);
          break;
      }
      hlpevent.Handled = true;
    }

    /// <summary>
    /// Clicking the currently sorted column flips the direction, and clicking another column sorts
    /// it ascending; a new sorter is on column 0 with order None, so the first click on column 0
    /// gives Ascending.
    /// </summary>
    private void ColumnClicked(object sender, ColumnClickEventArgs e)
    {
      // Determine if clicked column is already the column that is being sorted.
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

    /// <summary>
    /// Stores the selected training as the document's active classifier, then runs the adapter's
    /// panel action and closes the dialog. The active-classifier record is a metadata entry tagged
    /// ActiveClassifierTag whose string value is the selected training entry's id, and it is
    /// created when it does not exist yet.
    /// </summary>
    private void EditBtn_Click(object sender, EventArgs e)
		{
			if (m_viewerContext != null)
			{
				//set active classifier
				var selectedConfigIndex = this.FindConfigIndex();
				if (m_trainings.SelectedIndices.Count > 0 )
				{
					
					var query = new MetadataQuery {Tag = m_adaptor.ActiveClassifierTag, Parts = MetadataEntryParts.All};
					using (var metaDataStore = m_metaInfoHelper.SourceDocument.CreateMetadataStore())
					{
						var entry = metaDataStore.QueryFirst(query);

						if (entry == null)
						{
							//create

							string name;
							if (IsOCSelection())
							{
								name = "Active Object Classification Training";
							}
							else
							{
								name = "Active MachineLearning Training";
							}
							entry = new MetadataEntry()
							{
								Id = MetadataEntry.INVALID_ID,
								Name = name,
								Tags = new[] { m_adaptor.ActiveClassifierTag }
							};
						}

						query = new MetadataQuery {Tag = m_adaptor.ClassifierTag, Parts = MetadataEntryParts.All};
					    MetadataEntry[] queriedEntries = metaDataStore.Query(query);


						// If the selected row maps to no stored info, the method returns without
						// running the action or closing the dialog.
						if (selectedConfigIndex == -1)
						{
							return;
						}

						// The training's metadata entry is found by name among entries tagged
						// ClassifierTag, and the first match is used.
						var trainingEntry = queriedEntries.Where(
								training => training.Name == m_metaDataInfos[selectedConfigIndex].TrainingName
							).FirstOrDefault();

						if (trainingEntry != null)
						{
							entry.StringValue = trainingEntry.Id.ToString();	

							// A newly created entry still has INVALID_ID, so it has to be added
							// rather than updated.
							if (entry.Id != MetadataEntry.INVALID_ID)
								metaDataStore.UpdateMetadata(entry);
							else
								metaDataStore.AddMetadata(entry);

							metaDataStore.UpdateMetadata(trainingEntry);
						}
					}
				}
				// Also runs when nothing is selected, so the panel still opens with the active
				// classifier unchanged.
				calnera.BrowserUI.ActionManager.runActionWithLogging(m_adaptor.PanelId, m_viewerContext, false, "analysis_pipeline");
				this.Close();

			}
		}

    private void AddHeaders()
    {

      if (!IsOCSelection())
      {
        m_trainings.Columns.AddRange(new ColumnHeader[] { Status, Training, Classes, Feature, Scaling });
      }
      else
      {
        m_trainings.Columns.AddRange(new ColumnHeader[] { Status, Training, Classes, Feature });
      }
    }

    /// <summary>
    /// Status and Scaling fit their headers and Training and Classes their content, with Classes
    /// widened to its header when narrower than 80 pixels; Feature takes the remaining width less
    /// 5. For a 476-pixel list with columns of 57, 76, 113 and 60, Feature gets 476-60-113-76-57-5
    /// = 165.
    /// </summary>
    private void SizeHeaders()
    {
      if (!IsOCSelection())
      {
        m_trainings.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
        m_trainings.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
        m_trainings.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
        m_trainings.Columns[4].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
        if( m_trainings.Columns[2].Width < 80)
          m_trainings.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
        m_trainings.Columns[3].Width = m_trainings.Width - m_trainings.Columns[4].Width
                                      - m_trainings.Columns[2].Width - m_trainings.Columns[1].Width
                                      - m_trainings.Columns[0].Width - 5;
      }
      else
      {
        m_trainings.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
        m_trainings.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
        m_trainings.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
        if (m_trainings.Columns[2].Width < 80)
          m_trainings.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
        m_trainings.Columns[3].Width = m_trainings.Width
                                      - m_trainings.Columns[2].Width - m_trainings.Columns[1].Width
                                      - m_trainings.Columns[0].Width - 5;
      }
    }

    private bool IsOCSelection()
    {
      return m_type == MLOperationType.Object;
    }

    /// <summary>
    /// Finish is enabled only when the selected row maps to a trained info, and this check runs
    /// only when the edit button is found among the panel's controls.
    /// </summary>
    private void m_trainings_SelectionChanged(object sender, EventArgs e)
    {
      var enable = m_trainings.SelectedIndices.Count > 0;
      foreach (var control in this.ButtonPanel.Controls)
      {
        if(control is Button && (control as Button).Name == EditButtonName)
        {
          (control as Button).Enabled = enable;
          var configIndex = FindConfigIndex();
          this.ButtonPanel.FinishButton.Enabled = configIndex != -1 && enable && m_metaDataInfos[configIndex].IsTrained;
        }
      }
    }

    private void TrainingSelectionDialog_FinishClicked(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.OK;
      this.Close();
    }

    /// <summary>
    /// Loads the selected training's full configuration from metadata on every read, and returns
    /// null when no row maps to an info.
    /// </summary>
    public IConfiguration Configuration
    {
      get
      {
        var configIndex = FindConfigIndex();
        if (configIndex == -1)
          return null;

        return m_metaInfoHelper.GetConfiguration(m_metaDataInfos[configIndex].MetadataId);
      }
    }

    /// <summary>
    /// Returns -1 when nothing is selected or the row's name is not among the stored infos; if
    /// names repeat, the first match wins.
    /// </summary>
    private int FindConfigIndex()
    {
      if (m_trainings.SelectedIndices.Count == 0)
        return -1;
      int selIndex = m_trainings.SelectedIndices[0];
      string trainingName = m_trainings.Items[selIndex].SubItems[1].Text;
      for (int i = 0; i < m_metaDataInfos.Count; ++i )
      {
        if (m_metaDataInfos[i].TrainingName == trainingName)
          return i;
      }
      return -1;
    }

    #region Windows Form Designer generated code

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

    private System.ComponentModel.IContainer components = null;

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
      // TrainingSelectionDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(476, 305);
      this.Controls.Add(this.m_trainings);
      this.FinishButtonText = "&Open";
      this.InfoMessage = "Select the classification best matching your analysis problem.";
      this.MinimumSize = new System.Drawing.Size(300, 300);
      this.Name = "TrainingSelectionDialog";
      this.Text = "Open Training";
      this.FinishClicked += new System.EventHandler(this.TrainingSelectionDialog_FinishClicked);
      this.Controls.SetChildIndex(this.m_trainings, 0);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private System.Windows.Forms.ListView m_trainings;
    private System.Windows.Forms.ColumnHeader Training;
    private System.Windows.Forms.ColumnHeader Classes;
    private System.Windows.Forms.ColumnHeader Status;
    private System.Windows.Forms.ColumnHeader Feature;
    private System.Windows.Forms.ColumnHeader Scaling;
  }
}
