/*
 * Builds and drives the "Save as" section of a status dialog panel: a radio group of SaveAsOption
 * values, a file chooser, a new image-set name box and a combo of existing image sets.
 * AddDialogParts must run before anything else, because every property and handler dereferences
 * the parts it creates. InitExistingScopes then fills the combo from the document and disables
 * options the document cannot accept. Radio changes flow through handleOptionChanged, which
 * enables only the parts the chosen option uses, and the name box is checked against the listed
 * scope names to show an informational status.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.Dialogs;
using calnera.browser;
using calnera.browser.labelprovider;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;

namespace calnera.datatransformationui.bleachcorrection
{
    internal class SaveAsAdapter
    {
        BrowserControls.Dialogs.RadioGroupDialogPart m_optionsPart;
        BrowserControls.Dialogs.ComboBoxDialogPart m_existingScopePart;
        BrowserControls.Dialogs.TextBoxDialogPart m_newScopePart;
        SaveFileDialogPart m_filePart;
        ScopeDescriptor[] m_existingScopes;
        /// <summary>
        /// Option values in the same order as the radio buttons, so a radio index maps directly
        /// into this array.
        /// </summary>
        SaveAsOption[] m_optionValues;

        #region Properties

        public SaveAsOption SelectedOption
        {
            get
            {
                // An index outside the array, such as -1 with no selection, yields
                // SaveAsOption.Undefined.
                var optionIdx = m_optionsPart.SelectedIndex;

                if (optionIdx >= 0 && optionIdx < m_optionValues.Length)
                {
                    return m_optionValues[optionIdx];
                }
                else
                {
                    return SaveAsOption.Undefined;
                }
            }
            set
            {
                // A value not offered in AddDialogParts gives -1 and leaves the selection
                // unchanged.
                var index = Array.IndexOf(m_optionValues, value);
                if (index != -1)
                {
                    m_optionsPart.SelectedIndex = index;
                }
            }
        }

        public BrowserControls.FileSaveCapabilities RequiredFileSaveCapability
        {
            get
            {
                // The part holds a nullable value; when none is set this returns the enum's
                // default value.
                return m_filePart.RequiredFileSaveCapability.GetValueOrDefault();
            }
            set
            {
                if (m_filePart != null)
                {
                    m_filePart.RequiredFileSaveCapability = value;
                }
            }
        }

        public string ExistingScopeId
        {
            get
            {
                // Returns null when nothing is selected or the selected item is not a
                // ScopeDescriptor.
                return (m_existingScopePart.ComboBox.SelectedItem as ScopeDescriptor)?.ScopeId;
            }
        }

        public string NewScopeName
        {
            get
            {
                return m_newScopePart.Text;
            }
            set
            {
                m_newScopePart.Text = value;
            }
        }

        public string FileName
        {
            get
            {
                return m_filePart.Path;
            }
            set
            {
                m_filePart.Path = value;
            }
        }

        #endregion

        #region Methods

        public void InitExistingScopes(Document document, ImageAbstraction.IImage5D sourceImage)
        {
            // Flags for the modifications a save into the current document would need; the
            // container is asked whether it allows them.
            var modification = ImageAbstraction.Modifications.ImageData|
                                                ImageAbstraction.Modifications.SizeS|
                                                ImageAbstraction.Modifications.ImageData|
                                                ImageAbstraction.Modifications.SizeC;

            // With no document, or a container that refuses the change, only the NewFile radio
            // button stays enabled; all others are disabled.
            if (document == null || !document.ImageContainer.IsModificationAllowed(modification))
            {
                for (int i = 0; i < m_optionValues.Length; i++)
                {
                    var option = m_optionValues[i];
                    m_optionsPart.Buttons[i].Enabled = option == SaveAsOption.NewFile;
                }
            }
            var scopes = ScopeLabelProvider.GetAllScopeDescriptors(document, true);

            // source scope selectable only if already open
            if (sourceImage == null)
            {
                m_existingScopes = scopes;
            }
            else
            {
                var sourceScopeId = sourceImage.Id;
                // The source image's own scope is removed by Id so it cannot be chosen as the
                // target.
                m_existingScopes = scopes.Where(s => (s.ScopeId != sourceScopeId)).ToArray();
            }

            // fill combo box
            m_existingScopePart.ComboBox.Items.Clear();
            m_existingScopePart.ComboBox.Items.AddRange(m_existingScopes);
            // With nothing to pick, both the combo and the ExistingScope radio button (if offered)
            // are disabled; otherwise the first scope is preselected so ExistingScopeId is not
            // null.
            if (m_existingScopes.Length == 0)
            {
                m_existingScopePart.Enabled = false;
                var optionIdx = Array.IndexOf(m_optionValues, SaveAsOption.ExistingScope);
                if (optionIdx != -1)
                    m_optionsPart.Buttons[optionIdx].Enabled = false;
            }
            else
            {
                m_existingScopePart.ComboBox.SelectedIndex = 0;
            }
        }

        #endregion

        #region Dialog parts

        public void AddDialogParts(StatusDialogPanel panel, params SaveAsOption[] options)
        {
            // Radio labels come from each option's GetName, in the order given, matching
            // m_optionValues by index.
            m_optionValues = options;
            var label = options.Select(x => x.GetName()).ToArray();

            m_optionsPart = new BrowserControls.Dialogs.RadioGroupDialogPart(label);
            m_existingScopePart = new BrowserControls.Dialogs.ComboBoxDialogPart();
            m_newScopePart = new BrowserControls.Dialogs.TextBoxDialogPart();
            m_filePart = new SaveFileDialogPart();

            // init parts
            m_optionsPart.Name = "Save as:";
            // The handler is attached before SelectedIndex is assigned, so the initial selection
            // can be handled.
            m_optionsPart.SelectedIndexChanged += handleOptionChanged;
            m_optionsPart.SelectedIndex = 0;

            m_filePart.Name = "File Name:";
            // The filter concatenates two resource filter strings with "|", the separator the file
            // dialog filter format uses between entries.
            m_filePart.FileDialog.Filter = TeltaTec.Resources.Strings.sis_fileformat_filter +
                                            "|" +
                                            TeltaTec.Resources.Strings.all_fileformat_filter;

            m_newScopePart.Name = "Image Set Name:";
            // Also called directly from handleOptionChanged with null arguments; the handler never
            // reads them.
            m_newScopePart.Validating += validateNewScope;

            m_existingScopePart.Name = "Image Set:";
            m_existingScopePart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            // add parts to panel
            panel.AddPart(m_optionsPart);
            panel.AddPart(m_filePart);
            panel.AddPart(m_newScopePart);
            panel.AddPart(m_existingScopePart);
        }

        void handleOptionChanged(object sender, EventArgs e)
        {
            var option = SelectedOption;
            // NewFile enables both the name box and the file part; NewScope enables only the name
            // box; ExistingScope enables only the combo.
            m_existingScopePart.Enabled = option == SaveAsOption.ExistingScope;
            m_newScopePart.Enabled = option.IsAny(SaveAsOption.NewFile, SaveAsOption.NewScope);
            if (m_newScopePart.Enabled)
            {
                // Rechecked on enabling so a stale or missing duplicate-name status matches the
                // newly chosen option.
                validateNewScope(null, null);
            }
            m_filePart.Enabled = option == SaveAsOption.NewFile;
        }

        void validateNewScope(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Before InitExistingScopes there is nothing to compare against, so no status is set.
            if (m_existingScopes == null)
            {
                return;
            }
            var option = SelectedOption;
            var newScopeName = m_newScopePart.Text;

            // Example: with an existing set named "A" and option NewScope, typing "A" shows the
            // info; with NewFile the status is cleared. The message is informational only and
            // e.Cancel is never set, so focus is not held.
            if (option != SaveAsOption.NewFile &&
                m_existingScopes.Any(x => x.ScopeName == newScopeName))
            {
                var message = String.Format("An image set with the name '{0}' already exists. A new image set with the same name will be created.", newScopeName);
                m_newScopePart.UpdateStatus(Status.Info(message));
            }
            else
            {
                m_newScopePart.UpdateStatus(null);
            }
        }

        #endregion
    }
}
