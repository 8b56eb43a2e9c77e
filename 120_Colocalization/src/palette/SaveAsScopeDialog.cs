/*
 * Base dialog for choosing where results are saved: optionally new channels, a new file, a new
 * image set or an existing image set, with one dialog part per target. AddDialogParts builds the
 * parts and fills m_optionValues in step with the radio button labels. InitExistingScopes relies
 * on that, because it indexes both the option array and the buttons. Each change of option enables
 * only the part for the chosen target. EnsureValidOutputSelection moves the selection off a button
 * that has been disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

using BrowserControls;
using BrowserControls.Dialogs;

using calnera.ImageAbstraction;

using calnera.browser;
using calnera.browser.labelprovider;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;

using TeltaTec.Resources;

namespace Colocalization.palette
{
    [DesignerCategory("")]
    class SaveAsScopeDialog : StatusDialog
	{
		protected RadioGroupDialogPart           m_optionsPart;
		protected ComboBoxDialogPart             m_existingScopePart;
		protected TextBoxDialogPart              m_newScopePart;
		protected SaveFileDialogPart             m_filePart;

		/// <summary>
		/// Scopes listed in the combo box. The field stays null until InitExistingScopes runs, and
		/// validateNewScope treats null as nothing to compare against.
		/// </summary>
		protected ScopeDescriptor[]              m_existingScopes;
		/// <summary>
		/// Parallel to the radio labels: the button at index i stands for m_optionValues[i].
		/// </summary>
		protected SaveAsScopeDialogOption[]      m_optionValues;


		public SaveAsScopeDialog()
		{
			StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
		}

        public SaveAsScopeDialogOption SelectedOption
        {
            get 
            { 
                // An index outside the array, such as -1 when nothing is selected, yields
                // Undefined.
                int i = m_optionsPart.SelectedIndex;
                if ((i >= 0) && (i < m_optionValues.Length))
                {
                    return m_optionValues[i];
                }
                return SaveAsScopeDialogOption.Undefined;
            }
        }

        public string ExistingScopeId
        {
            get 
            { 
                // Gives null when nothing is selected or when the item is not a ScopeDescriptor.
                ScopeDescriptor sd = m_existingScopePart.ComboBox.SelectedItem as ScopeDescriptor;
                if (sd != null)
                {
                    return sd.ScopeId;
                }
                return null;
            }
        }

		public string NewScopeName
		{
			get { return m_newScopePart.Text; }
			set { m_newScopePart.Text = value; }
		}

        public string FileName
        {
            get { return m_filePart.Path; }
            set { m_filePart.Path = value; }
        }

        public void InitExistingScopes(
            Document document,
            IImage5D image)
        {
			// don't allow Modify interactions:
			const Modifications AllModify = (Modifications)485;
			// With no document, or when the container refuses these modifications, only the
			// NewFile button stays enabled, and the selection is moved to an enabled button.
			if ((document == null) ||
			    ! document.ImageContainer.IsModificationAllowed(AllModify))
			{
                for (int i = 0; i < m_optionValues.Length; i++) 
				{
                    SaveAsScopeDialogOption option = m_optionValues[i];
                    m_optionsPart.Buttons[i].Enabled = 
                        (option == SaveAsScopeDialogOption.NewFile);
                }
                EnsureValidOutputSelection();
			}
			ScopeDescriptor[] searchedScopes = 
            	ScopeLabelProvider.GetAllScopeDescriptors(document, true);
                
            string currentScopeId = image.Id;
            int currentIndex = -1;
            // Finds the scope of the current image so it can be left out of the list; only the
            // first match is removed.
            for (int i = 0; i < searchedScopes.Length; i++)
            {
                if (searchedScopes[i].ScopeId == currentScopeId)
                {
                    currentIndex = i;
                    break;
                }
            }                

            if (currentIndex == -1)
            {
                m_existingScopes = searchedScopes;
            }
            else
            {
                // Removes the current scope by copying the entries before and after it. With 5
                // scopes and the current one at index 2, indices 0–1 and then 3–4 are copied into
                // a 4-element array.
                m_existingScopes = new ScopeDescriptor[searchedScopes.Length - 1];
                Array.Copy(searchedScopes, 0, m_existingScopes, 0, currentIndex);
                Array.Copy(searchedScopes, currentIndex + 1, 
                    m_existingScopes, currentIndex, m_existingScopes.Length - currentIndex);
            }            
                
            m_existingScopePart.ComboBox.Items.Clear();
            m_existingScopePart.ComboBox.Items.AddRange(m_existingScopes);
            // With no other scopes, the combo box and the ExistingScope button are disabled. Both
            // option arrays contain ExistingScope, so IndexOf always finds it.
            if (m_existingScopes.Length == 0)
            {
                m_existingScopePart.Enabled = false;
                int i = Array.IndexOf<SaveAsScopeDialogOption>(
                            m_optionValues, 
                            SaveAsScopeDialogOption.ExistingScope);
                m_optionsPart.Buttons[i].Enabled = false;
                EnsureValidOutputSelection();
                return;
            }
            // Preselects the first scope, so ExistingScopeId is not null when this option is
            // chosen.
            m_existingScopePart.ComboBox.SelectedIndex = 0;
        }

		/// <summary>
		/// Must run before InitExistingScopes and before CreatePartControls. Subclasses may add
		/// their own parts before and after this call.
		/// </summary>
		public void AddDialogParts(bool withChannelsOption)
		{
            string[] options;
            if (withChannelsOption)
            {
                m_optionValues = new SaveAsScopeDialogOption[]{
                    SaveAsScopeDialogOption.NewChannels,
                    SaveAsScopeDialogOption.NewFile,
                    SaveAsScopeDialogOption.NewScope,
                    SaveAsScopeDialogOption.ExistingScope};

                options = new string[]{
				    "New Channel(s)",
				    "New File",
				    "New Image Set",
				    "Existing Image Set"};
            }
            else
            {
                m_optionValues = new SaveAsScopeDialogOption[]{
                    SaveAsScopeDialogOption.NewFile,
                    SaveAsScopeDialogOption.NewScope,
                    SaveAsScopeDialogOption.ExistingScope};

                options = new string[]{
				    "New File",
				    "New Image Set",
				    "Existing Image Set"};
            }       
			// The labels above and m_optionValues must keep the same length and order, since
			// SelectedOption maps buttons by index.
			m_optionsPart         = new RadioGroupDialogPart(options);
			m_existingScopePart   = new ComboBoxDialogPart();
			m_newScopePart        = new TextBoxDialogPart();
			m_filePart            = new SaveFileDialogPart();

			m_optionsPart.Name = "Save as:";
			m_optionsPart.SelectedIndexChanged += new EventHandler(handleOptionChanged);

			m_optionsPart.SelectedIndex = 0;

			m_filePart.Name = "File Name:";
			m_filePart.FileDialog.Filter = 
				Strings.sis_fileformat_filter + "|" +
				Strings.all_fileformat_filter; 
			
			m_newScopePart.Name = "Image Set Name:";
			m_newScopePart.Validating += new CancelEventHandler(validateNewScope);

			m_existingScopePart.Name = "Image Set:";
			m_existingScopePart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;


			AddPart(m_optionsPart);
			AddPart(m_filePart);
			AddPart(m_newScopePart);
			AddPart(m_existingScopePart);
		}

		/// <summary>
		/// Virtual so subclasses can manage extra parts. Each part is enabled only for its own
		/// option, so choosing NewChannels disables all three.
		/// </summary>
		protected virtual void handleOptionChanged(
            object sender, 
            EventArgs e)
		{
		    SaveAsScopeDialogOption option = this.SelectedOption;
			m_existingScopePart.Enabled = 
				(option == SaveAsScopeDialogOption.ExistingScope);
			m_newScopePart.Enabled = 
				(option == SaveAsScopeDialogOption.NewScope);
			m_filePart.Enabled = 
				(option == SaveAsScopeDialogOption.NewFile);
		}

        protected void validateNewScope(
            object sender,
            CancelEventArgs e)
        {
            // Before InitExistingScopes has run, there is nothing to compare the name with.
            if (m_existingScopes == null)
            {
                return;
            }

            string scopeName = m_newScopePart.Text;
            foreach (ScopeDescriptor sd in m_existingScopes)
            {                
                // A duplicate name only raises an info status. e.Cancel is never set, so the name
                // is still accepted.
                if (sd.ScopeName == scopeName)
                {
                    string message = string.Format("An image set with the name '{0}' already exists. A new image set with the same name will be created." ,
                                                    scopeName);                                    
                    m_newScopePart.UpdateStatus(Status.Info(message));
                    return;
                }
            }
            // Clears any earlier status once the name is unique.
            m_newScopePart.UpdateStatus(null);
        }

        private void EnsureValidOutputSelection()
        {
            // This can be called before the option part or its buttons exist, and then it does
            // nothing.
            if ((m_optionsPart == null) || 
                (m_optionsPart.Buttons == null))
            {
                return;
            }

            int current = m_optionsPart.SelectedIndex;
            // Acts only when nothing is selected or the selected button is disabled. It then picks
            // the first enabled button, and leaves the selection as it is if no button is enabled.
            if ((current == -1) || 
                (! m_optionsPart.Buttons[current].Enabled))
            {
                for (int i = 0; i < m_optionsPart.Buttons.Length; i++) 
                {                    
                    if (m_optionsPart.Buttons[i].Enabled)
                    {
                        m_optionsPart.SelectedIndex = i;
                        return;
                    }
                }           
            }

        }
	}
}
