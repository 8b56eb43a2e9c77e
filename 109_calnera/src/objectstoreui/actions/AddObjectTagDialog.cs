using System;
using System.Linq;
using System.Windows.Forms;

using Microsoft.Extensions.Logging;


using BrowserControls;
using BrowserControls.Dialogs;

using calnera.browser;
using calnera.browser.image;

using calnera.visionui;
using calnera.visionui.util;

using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;


namespace calnera.objectstoreui.actions
{
    class AddObjectTagDialog: StatusDialog
    {
        private MultiItemAutoCompleter  m_tagsAutoCompleter;
        private TextBoxDialogPart       m_tagPart;

        public AddObjectTagDialog(ViewerContext viewerContext) {
            m_tagPart       = new TextBoxDialogPart();
            m_tagPart.Name  = "Tags:";
            m_tagPart.Validating += On_tagPart_Validating;

            // offer all existing Tags
            m_tagsAutoCompleter = new MultiItemAutoCompleter();
            m_tagsAutoCompleter.Connect(m_tagPart.TextBox);
            var document = viewerContext.getDocument()!;
            var objectSettings = viewerContext.getStackViewModel()!.ObjectSettings;
            // The store is disposed right after the names are read, so the dialog holds no open
            // store.
            using(var client = DocumentObjectStore.GetStore(document, objectSettings.UseAnalysis).CreateCommands()) {
                var scopeId = client.GetScopeID(viewerContext.getStackViewModel()!.getScope());
                var tags = client.GetTagsForScope(scopeId).Select(tag => tag.Name);
                m_tagsAutoCompleter.Items = tags.ToArray();
            }

            AddPart(m_tagPart);

            CreatePartControls();

            Text                = "Add Tags";
            FinishButtonText    = "Add Tags";

            InfoPanel.Visible               = false;
            ButtonPanel.FinishButton.Enabled = false;

            Size            = ApplyAutoScaleDimensions(new System.Drawing.Size(400, 140));
            MinimumSize     = Size;
            StartPosition   = FormStartPosition.CenterParent;
            AcceptButton    = ButtonPanel.FinishButton;
        }

        public string[] GetTags() {
            // Comma-separated input: "a, ,b," gives ["a","b"]. Duplicates are kept.
            return m_tagPart.Text.Split(',').Select(x => x.Trim()).Where(x => ! string.IsNullOrEmpty(x)).ToArray();
        }

        protected override void OnHelpRequested(HelpEventArgs hevent) {
            ContextHelpProvider.ShowHelp(5010);
            hevent.Handled = true;
        }

        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            // Focus is set after showing, when the control can receive it.
            m_tagPart.TextBox.Focus();
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Released when the dialog closes, because it is connected to the text box.
            m_tagsAutoCompleter.Dispose();
        }

        private void On_tagPart_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            var tags = GetTags();
            if (tags.Length == 0) {
                m_tagPart.UpdateStatus(Status.Error("Specify a tag"));
                // Finish is enabled and disabled only here, so it follows the last validation
                // result.
                ButtonPanel.FinishButton.Enabled = false;
            }
            else {
                m_tagPart.UpdateStatus(null);
                ButtonPanel.FinishButton.Enabled = true;
            }
        }

    }
}
