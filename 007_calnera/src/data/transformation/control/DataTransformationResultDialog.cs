/*
 * Builds a status dialog that asks where a transformation result should go: a new image set named
 * in a text box, an existing image set picked from a drop-down, or a new file chosen through a
 * save-file part. A radio group holds the choice, and its change handler enables only the part
 * that matches the selected option. Callers construct the dialog, then call InitExistingScopes to
 * fill the scope lists and possibly disable the scope options, and read the choice back through
 * the properties. The new-name validator and the ExistingScopeId setter both need the arrays that
 * InitExistingScopes fills.
 */
using System;
using System.Collections.Generic;
using calnera.browser;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using BrowserControls;
using BrowserControls.Dialogs;
using TeltaTec.Resources;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
// using ShareUI.CS.Dialogs; (not in this code base; nothing of it is used here)

namespace calnera.data.transformation.control {
    internal class DataTransformationResultDialog : StatusDialog {
		/// <summary>
		/// Indices of the radio buttons in the order given in AddDialogParts; they are compared
		/// with SelectedIndex and used to index Buttons, so both orders must stay in step.
		/// </summary>
		public const int OptionNewScope = 0;
		public const int OptionExistingScope = 1;
		public const int OptionNewFile = 2;

		protected RadioGroupDialogPart m_optionsPart;
		protected TextBoxDialogPart m_newScopePart;
		protected ComboBoxDialogPart m_existingScopePart;
		protected SaveFileDialogPart m_filePart;

		/// <summary>
		/// m_allScopes holds every scope of the document; m_existingScopes is the same list without
		/// the source image set and backs the combo box, so a combo index is also an index into it.
		/// </summary>
		protected ScopeDescriptor [] m_allScopes;
		protected ScopeDescriptor [] m_existingScopes;

		private int m_helpId;

		#region Construction

		public DataTransformationResultDialog(int helpId) {
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;

			// Parts must exist and be added before CreatePartControls builds their controls.
			AddDialogParts();

			Text = DataTransformationMain._DataTransformationResultCaption;
			ActivePanel.Header = DataTransformationMain._DataTransformationResultMessage;
			ActivePanel.DefaultMessage = DataTransformationMain._DataTransformationResultNote;
			FinishButtonText = StringTable._Ok;

			CreatePartControls();

			ClientSize = ApplyAutoScaleDimensions(new System.Drawing.Size(550, 250), new System.Drawing.SizeF(6f, 13f));
			
			m_helpId = helpId;
		}

		private void AddDialogParts() {
			m_optionsPart = new RadioGroupDialogPart(new string[] {
					"New Image Set",
					"Existing Image Set",
					"New Document"
				});
			m_newScopePart = new TextBoxDialogPart();
			m_existingScopePart = new ComboBoxDialogPart();
			m_filePart = new SaveFileDialogPart();
			m_optionsPart.Name = "Save as:";

			m_optionsPart.SelectedIndexChanged += handleOptionChanged;
			// Set after the handler is attached so that, if the change raises
			// SelectedIndexChanged, the two scope parts start out disabled.
			m_optionsPart.SelectedIndex = OptionNewFile;

			m_newScopePart.Name = "Image Set Name:";
			m_newScopePart.Validating += validateNewScope;

			m_existingScopePart.Name = "Image Set:";
			m_existingScopePart.ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

			m_filePart.Name = "File Name:";
			m_filePart.FileDialog.Filter = Strings.sis_or_czi_fileformat_filter + "|" + Strings.all_fileformat_filter;

			AddPart(m_optionsPart);
			AddPart(m_newScopePart);
			AddPart(m_existingScopePart);
			AddPart(m_filePart);
		}

		#endregion

		#region Overrides

		protected override void OnHelpRequested(System.Windows.Forms.HelpEventArgs hevent) {
			ContextHelpProvider.ShowHelp(m_helpId);
			hevent.Handled = true;
		}

		#endregion

		#region Properties

		public int SelectedOption {
			get { return m_optionsPart.SelectedIndex; }
			// Checks the button instead of setting SelectedIndex; the value is not range-checked
			// here.
			set { m_optionsPart.Buttons[value].Checked = true; }
		}

		public string NewScopeName {
			get { return m_newScopePart.Text; }
			set { m_newScopePart.Text = value != null ? value : String.Empty; }
		}

		public string ExistingScopeName {
			get {
				ScopeDescriptor sd = m_existingScopePart.ComboBox.SelectedItem as ScopeDescriptor;
				return sd != null ? sd.ScopeName : String.Empty;
			}
		}

		public string ExistingScopeId {
			get {
				ScopeDescriptor sd = m_existingScopePart.ComboBox.SelectedItem as ScopeDescriptor;
				return sd != null ? sd.ScopeId : null;
			}
            // Linear search by id; m_existingScopes is null until InitExistingScopes has run. An
            // unknown id leaves the current selection as it is.
            set {
				int idx = -1;
				for (int i = 0; i < m_existingScopes.Length; i++) {
					if (m_existingScopes [i].ScopeId == value) {
						idx = i;
						break;
					}
				}

				if (idx > -1)
					m_existingScopePart.ComboBox.SelectedIndex = idx;
			}
		}

		public string FileName {
			get {
				return m_filePart.Path;
			}
			set {
				m_filePart.Path = value != null ? value : String.Empty;
			}
		}
		
		public FileSaveCapabilities RequiredFileSaveCapability {
			get {
				// When no capability has been set, the enum's default value is returned.
				return m_filePart.RequiredFileSaveCapability.GetValueOrDefault();
			}
			set {
				if (m_filePart != null) {
					m_filePart.RequiredFileSaveCapability = value;
				}
			}
		}

		#endregion

		#region Methods

		public void InitExistingScopes(Document document, IImage5D sourceImage, PixelType targetPixelType) {
			Modifications modifications = Modifications.AnnotationsModification | Modifications.ClassesModification | Modifications.RegionsModification;
			// Scope options are turned off when there is no document, when the container refuses
			// annotation, class or region changes, or when the target pixel type is compound; the
			// method still goes on to fill the combo box.
			if (document == null || !document.ImageContainer.IsModificationAllowed(modifications) || targetPixelType.Info().IsCompound) {
				m_optionsPart.SelectedIndex = OptionNewFile;
				m_optionsPart.Buttons[OptionNewScope].Enabled = false;
				m_optionsPart.Buttons[OptionExistingScope].Enabled = false;
			}

			m_allScopes = ScopeLabelProvider.GetAllScopeDescriptors(document, true);
			
			//Eliminate the imageset itself from the list
			string imageSetId = sourceImage.Id;
			int idx = -1;
			for (int i = 0; i < m_allScopes.Length; i++) {
				if (m_allScopes [i].ScopeId == imageSetId) {
					idx = i;
					break;
				}
			}
			
			if (idx == -1) {
				m_existingScopes = m_allScopes;
			} else {
				// Copies around the removed entry. Example: 5 scopes with the source at idx 2
				// gives length 4; the first copy takes items 0 and 1, the second copies 4 - 2 = 2
				// items starting at 3 into positions 2 and 3.
				m_existingScopes = new ScopeDescriptor [m_allScopes.Length - 1];
				Array.Copy (m_allScopes, 0, m_existingScopes, 0, idx);
				Array.Copy (m_allScopes, idx + 1, m_existingScopes, idx, m_existingScopes.Length - idx);
			}

			m_existingScopePart.ComboBox.Items.Clear();
			m_existingScopePart.ComboBox.Items.AddRange (m_existingScopes);

			// An empty list disables both the combo part and its radio button; otherwise the first
			// entry is preselected so the name and id getters return a value.
			if (m_existingScopes.Length == 0)
			{
				m_existingScopePart.Enabled = false;
				m_optionsPart.Buttons[OptionExistingScope].Enabled = false;
			} else {
				m_existingScopePart.ComboBox.SelectedIndex = 0;
			}
		}

		#endregion

		#region Private Event Handling Methods

		void handleOptionChanged (object sender, EventArgs e) {
			m_newScopePart.Enabled = m_optionsPart.SelectedIndex == OptionNewScope;
			m_existingScopePart.Enabled = m_optionsPart.SelectedIndex == OptionExistingScope;
			m_filePart.Enabled = m_optionsPart.SelectedIndex == OptionNewFile;
		}

		void validateNewScope (object sender, System.ComponentModel.CancelEventArgs e) {
			string newName = m_newScopePart.Text;

			// Only an info status is shown; e is never cancelled, so a blank name does not block
			// the dialog.
			if (String.IsNullOrWhiteSpace(newName)) {
				string message = "Please enter a image set name";
				m_newScopePart.UpdateStatus(Status.Info(message));
				return;
			}

			// Compares against m_allScopes, so the source image set counts too; the match is an
			// exact, case-sensitive ==, and a duplicate only produces a notice.
			foreach (ScopeDescriptor sd in m_allScopes) {
				if (sd.ScopeName == newName) {
					string message = String.Format ("An image set with the name '{0}' already exists. A new image set with the same name will be created.", newName);
					m_newScopePart.UpdateStatus(Status.Info(message));
					return;
				}
			}

			m_newScopePart.UpdateStatus(null);
		}


        #endregion
    }
}
