/*
 * Builds and drives the save-destination section of a status dialog: a radio group of offered
 * options plus parts for a file path, a new image-set name and an existing image set. Radio
 * indices map to the options array given to AddDialogParts, and choosing an option enables only
 * the parts it uses. AddDialogParts must run first, because the other members use the parts and
 * option array it creates; InitExistingScopes then fills the existing-set list and disables
 * options the document cannot take.
 */
using calnera.browser;
using calnera.browser.labelprovider;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
using calnera.ImageAbstraction;
using BrowserControls;
using BrowserControls.Dialogs;
using TeltaTec.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysis.imagefilter.ui.background
{
    static class SaveAsOptionExtensions
    {
        /// <summary>
        /// True when value equals any listed option; an empty list gives false.
        /// </summary>
        public static bool IsAny(this SaveAsOption value, params SaveAsOption[] others)
        {
            foreach (var other in others)
            {
                if (value == other)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Radio-button captions; options not listed here, such as Undefined, give null.
        /// </summary>
        public static string GetName(this SaveAsOption option)
        {
            switch (option)
            {
                case SaveAsOption.NewChannels:
                    return "New Channel(s)";
                case SaveAsOption.NewFile:
                    return "New File";
                case SaveAsOption.NewScope:
                    return "New Image Set";
                case SaveAsOption.ExistingScope:
                    return "Existing Image Set";
                case SaveAsOption.Inplace:
                    return "Replace Original";
                default:
                    return null;
            }
        }
    }

    public class SaveAsAdapter
    {
        RadioGroupDialogPart m_optionsPart;
        ComboBoxDialogPart m_existingScopePart;
        TextBoxDialogPart m_newScopePart;
        SaveFileDialogPart m_filePart;
        ScopeDescriptor[] m_existingScopes;
        SaveAsOption[] m_optionValues;

        /// <summary>
        /// Radio index i stands for m_optionValues[i]: with options NewFile and NewScope, index 1
        /// reads as NewScope. An out-of-range index reads as Undefined, and setting an option that
        /// is not offered is ignored.
        /// </summary>
        public SaveAsOption SelectedOption
        {
            get
            {
                int index = m_optionsPart.SelectedIndex;
                if (0 <= index && index < m_optionValues.Length)
                    return m_optionValues[index];
                return SaveAsOption.Undefined;
            }
            set
            {
                int index = Array.IndexOf(m_optionValues, value);
                if (index != -1)
                    m_optionsPart.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Before AddDialogParts creates the file part, this reads the default value and ignores
        /// writes.
        /// </summary>
        public FileSaveCapabilities RequiredFileSaveCapability
        {
            get => m_filePart?.RequiredFileSaveCapability ?? default;
            set
            {
                if (m_filePart != null)
                    m_filePart.RequiredFileSaveCapability = value;
            }
        }

        public string ExistingScopeId => (m_existingScopePart.ComboBox.SelectedItem as ScopeDescriptor)?.ScopeId;

        public string NewScopeName
        {
            get => m_newScopePart.Text;
            set => m_newScopePart.Text = value;
        }

        /// <summary>
        /// Each candidate is built from the unchanged original name, so suffixes do not stack: with
        /// sets "Result" and "Result 2", "Result" becomes "Result 3". Needs m_existingScopes from
        /// InitExistingScopes.
        /// </summary>
        public void CreateUniqueNewScopeName()
        {
            var scopeName = NewScopeName;
            var postfix = 2;
            while (m_existingScopes.ToList().Find(s => string.Equals(s.ScopeName, scopeName)) is not null)
                scopeName = $"{NewScopeName} {postfix++}";
            NewScopeName = scopeName;
        }

        public string FileName
        {
            get => m_filePart.Path;
            set => m_filePart.Path = value;
        }

        public void InitExistingScopes(Document document, IImage5D? sourceImage)
        {
            var requiredModification = Modifications.ChannelSettings | Modifications.ImageData;

            // New image set is the default; when the document is null or refuses channel and
            // image-data changes, only New File stays enabled and selected.
            SelectedOption = SaveAsOption.NewScope;

            if (!(document?.ImageContainer.IsModificationAllowed(requiredModification) ?? false))
            {
                // disable all but new file
                for (var i = 0; i < m_optionValues.Length; i++)
                {
                    var option = m_optionValues[i];
                    m_optionsPart.Buttons[i].Enabled = option == SaveAsOption.NewFile;
                }
                SelectedOption = SaveAsOption.NewFile;
            }

            var allScopes = ScopeLabelProvider.GetAllScopeDescriptors(document, true);
            if (sourceImage is null)
            {
                m_existingScopes = allScopes;
            }
            else
            {
                var sourceScopeId = sourceImage.Id;
                // The source image's own set is left out of the existing-set choices.
                m_existingScopes = allScopes.Where(s => s.ScopeId != sourceScopeId).ToArray();
            }

            m_existingScopePart.ComboBox.Items.Clear();
            m_existingScopePart.ComboBox.Items.AddRange(m_existingScopes);

            // With no other sets, both the combo box and the Existing Image Set button are
            // disabled; otherwise the first set is preselected.
            if (m_existingScopes.Length == 0)
            {
                m_existingScopePart.Enabled = false;
                var existingScopeOption = Array.IndexOf(m_optionValues, SaveAsOption.ExistingScope);
                if (existingScopeOption != -1)
                    m_optionsPart.Buttons[existingScopeOption].Enabled = false;
            }
            else
            {
                m_existingScopePart.ComboBox.SelectedIndex = 0;
            }
        }

        public void AddDialogParts(StatusDialogPanel panel, params SaveAsOption[] options)
        {
            // All parts are created before the handler is attached and index 0 is set, because
            // handleOptionChanged touches every part.
            m_optionValues = options;
            var names = options.Select(x => x.GetName()).ToArray();
            m_optionsPart = new(names);
            m_existingScopePart = new();
            m_newScopePart = new();
            m_filePart = new();
            m_optionsPart.Name = "Save as:";
            m_optionsPart.SelectedIndexChanged += handleOptionChanged;
            m_optionsPart.SelectedIndex = 0;

            m_filePart.Name = "File Name:";
            m_filePart.FileDialog.Filter = Strings.sis_fileformat_filter + "|" + Strings.all_fileformat_filter;

            m_newScopePart.Name = "Image Set Name:";
            m_newScopePart.Validating += validateNewScope;

            m_existingScopePart.Name = "Image Set:";
            m_existingScopePart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            panel.AddPart(m_optionsPart);
            panel.AddPart(m_filePart);
            panel.AddPart(m_newScopePart);
            panel.AddPart(m_existingScopePart);
        }

        private void handleOptionChanged(object? sender, EventArgs e)
        {
            var option = SelectedOption;
            // The name box serves both New File and New Image Set, and is revalidated when enabled
            // so its status matches the current option.
            m_existingScopePart.Enabled = option == SaveAsOption.ExistingScope;
            m_newScopePart.Enabled = option.IsAny(SaveAsOption.NewFile, SaveAsOption.NewScope);
            if (m_newScopePart.Enabled)
                validateNewScope(null, null);
            m_filePart.Enabled = option == SaveAsOption.NewFile;
        }

        private void validateNewScope(object? sender, CancelEventArgs? e)
        {
            // Returns until InitExistingScopes has run. A duplicate name raises only an info
            // status, because a same-named set is still created; for New File no check is made and
            // the status is cleared.
            if (m_existingScopes == null)
                return;
            var option = SelectedOption;
            var newScopeName = m_newScopePart.Text;
            if (option != SaveAsOption.NewFile && m_existingScopes.Any(x => x.ScopeName == newScopeName))
            {
                var message = $"An image set with the name '{newScopeName}' already exists. A new image set with the same name will be created.";
                m_newScopePart.UpdateStatus(Status.Info(message));
            }
            else
            {
                m_newScopePart.UpdateStatus(null);
            }
        }
    }
}
