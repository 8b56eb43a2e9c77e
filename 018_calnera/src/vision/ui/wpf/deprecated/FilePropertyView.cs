/*
 * Presents a file-path property as one row of a WinForms property view: a name label or activation
 * checkbox, a filename text box, a "..." browse button and a tool toggle, laid out by the designer
 * part. Text-box edits are written into the property model, and the model's change notifications
 * refresh the name, text, tooltip and enabled state. The m_updatingUI and m_updatingProperty flags
 * keep these two directions from feeding back into each other. The browse button opens an Excel
 * export dialog, a generic save dialog or a standard open dialog, depending on the model's export
 * flag and filter, and stores the chosen path.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
using calnera.browser.runtime;
using calnera.browser.ui;
using BrowserControls;
using ExcelExportUI;

namespace calnera.vision.ui.wpf.deprecated
{
	public partial class FilePropertyView : PropertyView
	{
		private FilePropertyModel FileProperty
		{
			get { return Property as FilePropertyModel; }
		}

		/// <summary>
		/// True when the property name is shown as the activation checkbox's caption instead of the
		/// label; only UpdateName sets it, and both width properties use it to choose which control
		/// to measure or resize.
		/// </summary>
		private bool m_checkBoxIsUsedAsLabel;

		public override int MinimumLabelWidth
		{
			get
			{
				// 24 pixels are added to the measured caption, so a caption measuring 60 wide
				// yields 84.
				if (m_checkBoxIsUsedAsLabel)
					return 24 + TextRenderer.MeasureText(m_activeStateCheckBox.Text, m_activeStateCheckBox.Font).Width;
				else
				{
					// A hidden label, which happens when the name is empty, claims no width.
					if (m_propertyLabel.Visible == false)
						return 0;
					else
						return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
				}
			}
		}

		public override int LabelWidth
		{
			get
			{
				if (m_checkBoxIsUsedAsLabel)
					return m_activeStateCheckBox.MinimumSize.Width;
				else
					return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
			}
			set
			{
				// Only a minimum width is imposed; a height of 0 leaves the height unconstrained.
				if (m_checkBoxIsUsedAsLabel)
				{
					m_activeStateCheckBox.MinimumSize = new System.Drawing.Size(value, 0);
				}
				else
				{
					m_propertyLabel.MinimumSize = new System.Drawing.Size(DecreaseMinimumLabelWidth(value), 0);
				}
			}
		}

		protected override CheckBox ActiveStatusCheckBox
		{
			get { return m_activeStateCheckBox; }
		}

		protected override CheckBox ToolCheckBox
		{
			get { return m_toolCheckBoxButton; }
		}

		public FilePropertyView(FilePropertyModel property)
			: base(property)
		{
			InitializeComponent();
		}

		private void m_propertyContent_FilenameChanged(object sender, EventArgs e)
		{
			// Returns early while m_updatingUI is set, so changes made during a refresh from the
			// model are not written back to it.
			if (m_updatingUI)
				return;

			try
			{
				// Marks the write as coming from this view; the finally block clears the flag even
				// if the setter throws.
				m_updatingProperty = true;
				Property.ValueAsString = m_propertyContent.Filename;
				UpdateTooltip();
			}
			finally
			{
				m_updatingProperty = false;
			}
		}

		private void m_openFileDialogButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Export properties get a save-style dialog: the Excel filter picks the Excel
				// dialog, and any other filter picks SaveDialog.
				if (FileProperty.IsExport)
				{
					if (FileProperty.Filter == FilePropertyModel.ExcelFilter)
					{
						using (ExcelExportDialog excelDialog = new ExcelExportDialog())
						{
							excelDialog.PathIdentifier = KnownPaths.Results;
							excelDialog.DialogOptions = SaveDialogOption.AllowNewFolder;
							excelDialog.HeaderText = "Export '" + FileProperty.Title + "'";
							excelDialog.DefaultMessage = "Save '" + FileProperty.Title.ToLowerInvariant() + "' as file";
							excelDialog.FinishButtonText = "Save";
							excelDialog.SourceDocument = FileProperty.Document;

							string targetPath = FileProperty.ValueAsString;
							// With no stored path, a ".xlsx" name is generated using
							// DefaultPostfix and then made unique; otherwise the stored path is
							// reused.
							if (string.IsNullOrEmpty(targetPath))
							{
								excelDialog.GenerateTargetFileName(".xlsx", FileProperty.DefaultPostfix);
								excelDialog.MakeTargetFileUnique();
							}
							else
							{
								excelDialog.TargetFile = targetPath;
							}

							// Cancelling any of the three dialogs leaves the property unchanged.
							if (excelDialog.ShowDialog() == DialogResult.OK)
							{
								FileProperty.ValueAsString = excelDialog.TargetPath;
							}
						}
					}
					else
					{
						using (SaveDialog saveFileDialog = new SaveDialog())
						{
							saveFileDialog.PathIdentifier = KnownPaths.Results;
							saveFileDialog.DialogOptions = SaveDialogOption.AllowNewFolder;
							saveFileDialog.HeaderText = "Export '" + FileProperty.Title + "'";
							saveFileDialog.DefaultMessage = "Save '" + FileProperty.Title.ToLowerInvariant() + "' as file";
							saveFileDialog.FinishButtonText = "Save";
							saveFileDialog.SourceDocument = FileProperty.Document;
							saveFileDialog.Filter = FileProperty.Filter;
							saveFileDialog.TargetPath = FileProperty.ValueAsString;

							if (saveFileDialog.ShowDialog() == DialogResult.OK)
							{
								FileProperty.ValueAsString = saveFileDialog.TargetPath;
							}
						}
					}
				}
				else
				{
					using (var dialog = new OpenFileDialog())
					{
						dialog.Filter = FileProperty.Filter;
						dialog.Multiselect = false;
						dialog.CheckFileExists = true;
						dialog.AutoUpgradeEnabled = true;

						dialog.InitialDirectory = FileProperty.InitialDirectory;
						// If assigning the stored value as FileName throws, the exception is
						// swallowed so the dialog still opens.
						try
						{
							dialog.FileName = FileProperty.ValueAsString;
						}
						catch (Exception)
						{
						}

						if (dialog.ShowDialog() == DialogResult.OK)
						{
							FileProperty.ValueAsString = dialog.FileName;
						}
					}
				}
			}
			catch
			{
				// if sth went wrong, we just leave the dialog
			}
		}

		protected override void PerformInitialization()
		{
			base.PerformInitialization();

			UpdateName();
			UpdateText();
			UpdateTooltip();
			// StringPropertyModel values are left-aligned and all other property types
			// right-aligned.
			m_propertyContent.TextAlign = Property is StringPropertyModel ? HorizontalAlignment.Left : HorizontalAlignment.Right;

			// ContentEnabled gates both the text box and the browse button; HandlePropertyChanged
			// re-applies it after every notification.
			m_propertyContent.Enabled = this.ContentEnabled;
			m_openFileDialogButton.Enabled = this.ContentEnabled;
		}

		protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
		{
			base.HandlePropertyChanged(e);
			// Property names are matched as strings; any name not listed only re-applies the
			// enabled state below.
			switch (e.PropertyName)
			{
				case "Name":
					UpdateName();
					break;
				case "ValueAsString":
					UpdateText();
					break;
				case "Description":
				case "FirstError":
					UpdateTooltip();
					break;
			}

			m_propertyContent.Enabled = this.ContentEnabled;
			m_openFileDialogButton.Enabled = this.ContentEnabled;
		}

		private void UpdateName()
		{
			if (string.IsNullOrEmpty(Property.Name))
			{
				m_propertyLabel.Visible = false;
				m_checkBoxIsUsedAsLabel = false;
			}
			else
			{
				// A property that can be deactivated shows its name on the checkbox and hides the
				// label.
				if (Property.CanBeDeactivated)
				{
					m_activeStateCheckBox.Text = PrepareTextForLabel(Property.Name);
					m_propertyLabel.Visible = false;
					m_checkBoxIsUsedAsLabel = true;
				}
				else
				{
					m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
					m_propertyLabel.Visible = true;
					m_checkBoxIsUsedAsLabel = false;
				}
			}
		}

		private void UpdateText()
		{
			// A null or empty value becomes an empty string, and it is written to both Text and
			// Filename.
			m_propertyContent.Filename = m_propertyContent.Text = string.IsNullOrEmpty(FileProperty.ValueAsString) ? string.Empty : FileProperty.ValueAsString;
		}

		private void UpdateTooltip()
		{
			SetToolTip(m_activeStateCheckBox, Property.Description);
			SetToolTip(m_propertyLabel, Property.Description);
			SetToolTip(m_propertyContent, Property.Description);
		}

		protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
		{
			base.HandleErrorsChangedCore(sender, e);
			// While the property has errors, the text box takes the error colour; otherwise the
			// colour is reset.
			if (Property.HasErrors)
			{
				m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
			}
			else
			{
				m_propertyContent.ResetBackColor();
			}
		}
	}
}
