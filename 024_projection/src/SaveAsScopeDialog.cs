using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using BrowserControls;
using BrowserControls.Dialogs;
using calnera.browser;
// using calnera.browser.infrastructure; (not in this code base; nothing of it is used here)
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using TeltaTec.Resources;

namespace projection
{
    /// <summary>
    /// This dialog specifies how and where to save the results of some operation.
    /// The results can be saved in a new file, a new image set within the current document
    /// or in an existing image set.
    /// </summary>
    internal class SaveAsScopeDialog : StatusDialog
    {
        /// <summary>
        /// The available options.
        /// </summary>
        public enum Option
        {
            /// <summary>
            /// Undefined is returned by SelectedOption when no radio button maps to a value; it
            /// never appears in the option list itself.
            /// </summary>
            Undefined = 0,
            NewChannels = 1,
            NewFile = 2,
            NewScope = 3,
            ExistingScope = 4
        }

        protected RadioGroupDialogPart m_optionsPart;
        protected ComboBoxDialogPart m_existingScopePart;
        protected TextBoxDialogPart m_newScopePart;
        protected SaveFileDialogPart m_filePart;

        protected ScopeDescriptor[] m_existingScopes;
        /// <summary>
        /// Parallel to the radio buttons: entry i is the option for button i, so SelectedOption and
        /// the enabling loops depend on matching order.
        /// </summary>
        protected Option[] m_optionValues;

        #region CTORS

        /// <summary>
        /// AddDialogParts must run before any property, InitExistingScopes or option handler is
        /// used, since the parts are created there.
        /// </summary>
        public SaveAsScopeDialog()
        {
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        #endregion

        #region PROPERTIES

        public Option SelectedOption
        {
            get
            {
                int selIndex = m_optionsPart.SelectedIndex;
                if (selIndex >= 0 && selIndex < m_optionValues.Length)
                    return m_optionValues[selIndex];
                else
                    return Option.Undefined;
            }
        }

        /// <summary>
        /// The id of the image set (scope) that is selected or null.
        /// </summary>
        public string ExistingScopeId
        {
            get
            {
                ScopeDescriptor descriptor = m_existingScopePart.ComboBox.SelectedItem as ScopeDescriptor;
                return descriptor != null ? descriptor.ScopeId : null;
            }
        }

        /// <summary>
        /// The text of the new image set name field.
        /// </summary>
        public string NewScopeName
        {
            get { return m_newScopePart.Text; }
            set { m_newScopePart.Text = value; }
        }

        /// <summary>
        /// The filesystem path for the new image file.
        /// </summary>
        public string FileName
        {
            get { return m_filePart.Path; }
            set { m_filePart.Path = value; }
        }

        #endregion

        #region INIT & HELPER METHODS

        /// <summary>
        /// This method must be called before showing the dialog to setup the list of existing image sets.
        /// </summary>
        /// <param name="document">The document in which to search for existing image sets.</param>
        /// <param name="sourceScope">
        /// The image set that should be excluded from the result list
        /// or whose name should be used for creating a new file name (e.g. as a base).
        /// </param>
        public void InitExistingScopes(Document document, IImage5D sourceScope)
        {
            int index;

            // Without a document, or when the container forbids adding or replacing images, only
            // the New File button stays enabled.
            if (document == null || !document.ImageContainer.IsModificationAllowed(Modifications.AddImageSet))
            {
                for (int i = 0; i < m_optionValues.Length; ++i)
                    m_optionsPart.Buttons[i].Enabled = m_optionValues[i] == Option.NewFile;
            }
            // sourceScope must not be null; its Id is read unconditionally.
            ScopeDescriptor[] allScopes = ScopeLabelProvider.GetAllScopeDescriptors(document, true);
            string sourceID = sourceScope.Id;
            // Linear search for the source image set; the empty loop body leaves index at its
            // position, or at Length when absent.
            for (index = 0; index < allScopes.Length && allScopes[index].ScopeId != sourceID; ++index) ;
            if (index < allScopes.Length)
            {
                // Copies everything except the source, e.g. five sets with the source at index 2
                // give four sets: 0, 1, then 3, 4.
                m_existingScopes = new ScopeDescriptor[allScopes.Length - 1];
                Array.Copy(allScopes, 0, m_existingScopes, 0, index);
                Array.Copy(allScopes, index + 1, m_existingScopes, index, m_existingScopes.Length - index);
            }
            else
                m_existingScopes = allScopes;

            m_existingScopePart.ComboBox.Items.Clear();
            m_existingScopePart.ComboBox.Items.AddRange(m_existingScopes);
            // With nothing left to choose, the Existing Image Set button is disabled; this relies
            // on ExistingScope being present in m_optionValues.
            if (m_existingScopes.Length == 0)
            {
                m_existingScopePart.Enabled = false;
                index = Array.IndexOf(m_optionValues, Option.ExistingScope);
                m_optionsPart.Buttons[index].Enabled = false;
            }
            else
                m_existingScopePart.ComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// This method adds dialog parts for specifing the save options to the dialog.
        /// The parts may be arranged specifically in the dialog.
        /// </summary>
        public void AddDialogParts(bool withChannelsOption)
        {
            string[] options;
            if (withChannelsOption)
            {
                m_optionValues = new Option[] { Option.NewChannels, Option.NewFile, Option.NewScope, Option.ExistingScope };
                options = new string[] { "New Channel(s)", "New File", "New Image Set", "Existing Image Set" };
            }
            else
            {
                m_optionValues = new Option[] { Option.NewFile, Option.NewScope, Option.ExistingScope };
                options = new string[] { "New File", "New Image Set", "Existing Image Set" };
            }

            m_optionsPart = new RadioGroupDialogPart(options);
            m_existingScopePart = new ComboBoxDialogPart();
            m_newScopePart = new TextBoxDialogPart();
            m_filePart = new SaveFileDialogPart();

            m_optionsPart.Name = "Save as:";
            m_optionsPart.SelectedIndexChanged += handleOptionChanged;
            // Setting the index after subscribing runs handleOptionChanged, but only if the part
            // raises the event for this assignment.
            m_optionsPart.SelectedIndex = 0;
            
            m_filePart.Name = "File Name:";
            // The separator joins the two filter strings into a single filter list for the file
            // dialog.
            string filter = "|";
            m_filePart.FileDialog.Filter = Strings.sis_fileformat_filter + filter + Strings.all_fileformat_filter;
            m_newScopePart.Name = "Image Set Name:";
            m_newScopePart.Validating += validateNewScope;
            m_existingScopePart.Name = "Image Set:";
            m_existingScopePart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            AddPart(m_optionsPart);
            AddPart(m_filePart);
            AddPart(m_newScopePart);
            AddPart(m_existingScopePart);
        }

        /// <summary>
        /// This method is called when the dialog shows and one options is selected that isn't
        /// the currently selected option. Overriding types may want to call this base class
        /// implementation to handle the option change.
        /// </summary>
        protected virtual void handleOptionChanged(object sender, EventArgs e)
        {
            Option option = SelectedOption;
            m_existingScopePart.Enabled = option == Option.ExistingScope;
            m_newScopePart.Enabled = option == Option.NewScope;
            m_filePart.Enabled = option == Option.NewFile;
        }

        /// <summary>
        /// The validating handler for the new scope part text.
        /// </summary>
        protected void validateNewScope(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Matching names only produce an info status, never a cancel, so duplicate image set
            // names are allowed.
            if (m_existingScopes != null)
            {
                string name = m_newScopePart.Text;
                foreach (ScopeDescriptor scope in m_existingScopes)
                {
                    if (scope.ScopeName == name)
                    {
                        string msg = string.Format("An image set with the name '{0}' already exists. A new image set with the same name will be created.", name);
                        m_newScopePart.UpdateStatus(Status.Info(msg));
                        return;
                    }
                }
                // Clears a previous duplicate-name notice once the name is unique.
                m_newScopePart.UpdateStatus(null);
            }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(9002);
            // Marking the event handled suppresses the default help window.
            hevent.Handled = true; // avoid showing the default help window with table of contents for now...
        }

        #endregion

    }
}
