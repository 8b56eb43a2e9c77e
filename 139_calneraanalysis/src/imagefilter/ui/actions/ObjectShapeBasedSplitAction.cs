/*
 * Provides a menu action that splits selected objects by their shape. Run takes the document,
 * scope and selection from the viewer's stack view model and passes them to InternalRun.
 * InternalRun reads the scope's tag names from the object store and shows a modal dialog for split
 * sensitivity, an optional tag and whether to remove the originals. It then configures an
 * ObjectShapeBasedSplitJob and schedules it with a progress dialog. The job's results are read
 * right after scheduling: invalid objects cause a message and a null result, otherwise the created
 * ids are returned and Run selects them.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.imagefilter.ui.background;
using calnera.analysis.objectmodification;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.menus;
// using calnera.browser.ui.controls.scopebrowser; (no such namespace; nothing of it is used here)
// using calnera.browser.users; (no such namespace; nothing of it is used here)
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
// using calnera.Units; (no such namespace; nothing of it is used here)
using calnera.visionui;
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.analysis.imagefilter.ui.actions
{
    /// <summary>
    /// Menu contribution under Objects &gt; Create; the constructor only sets its id, label, sort
    /// key, menu path and tooltip.
    /// </summary>
    internal class ObjectShapeBasedSplitAction : UIContributionInfo
    {
        public ObjectShapeBasedSplitAction()
        {
            id = "imagefilterui.actions.objectShapeBasedSplit";
            label = "Split Segments...";
            sortLabel = "15";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine(new string[] { "Objects", "Create" });
            tooltip = "Splits the selected segments based on their shape.";
        }

        /// <summary>
        /// Returns quietly when there is no stack view model, document or scope, and changes the
        /// view selection only when InternalRun returns a non-null array.
        /// </summary>
        public override void Run(ViewerContext viewerContext, object userData)
        {
            var viewModel = viewerContext?.getStackViewModel() as StackViewModel;
            if (viewModel == null)
                return;

            Document doc        = viewModel.getDocument();
            IImage5D scope      = viewModel.getScope();
            if (doc == null || scope == null)
                return;

            var settings = viewModel.ObjectSettings;

            var ids = viewerContext.GetSelection(userData);
            var created = InternalRun(doc, scope, ids, settings);
            if (created != null)
                viewModel.getViewSelection().SetRange(created);
        }

        /// <summary>
        /// Static, so it can be called without the menu action. Returns null for a missing document
        /// or image, a null or empty selection, a cancelled dialog or any invalid object; otherwise
        /// returns the job's CreatedIds.
        /// </summary>
        public static long[] InternalRun(calnera.browser.Document document, IImage5D image, long[] objectIds, calnera.visionui.ObjectViewSettings settings)
        {
            if (document == null || image == null)
                return null;

            if (objectIds == null || objectIds.Length == 0)
                return null;

            string[] tags;
            // The commands object is disposed once the tag names are read, before the dialog
            // opens; settings.UseAnalysis chooses the store here and again on the job.
            using (var commands = DocumentObjectStore.GetStore(document, settings.UseAnalysis).CreateCommands())
                tags = commands.GetTagsForScope(commands.GetScopeID(image)).Select(tag => tag.Name).ToArray();

            // Initial values put into the dialog; all three are replaced by the dialog values once
            // OK is pressed.
            double sensitivity  = 0.5;
            string tagName      = string.Empty;
            bool removeOriginal = true;

            using (var dialog = new ObjectShapeBasedSplitDialog())
            {
                dialog.RemoveOriginal = removeOriginal;
                dialog.TagName        = tagName;
                dialog.SetTags(tags);

                dialog.RemoveOriginal = removeOriginal;
                // The object count becomes the dialog's message; any result other than OK aborts
                // before a job is created.
                if (dialog.ShowDialog(objectIds.Length) != DialogResult.OK)
                    return null;

                // The slider works in percent, so 50 becomes 0.5 for the job.
                sensitivity    = dialog.SplitSensitivity * 0.01;
                tagName        = dialog.TagName;
                removeOriginal = dialog.RemoveOriginal;
            }

            var job = new ObjectShapeBasedSplitJob(document, objectIds, removeOriginal);
            job.SplitSensitivity    = sensitivity;
            job.ScopeId             = image.Id;
            job.UseAnalysisStore    = settings.UseAnalysis;

            job.RemoveOriginals =  removeOriginal;
            // Starts from the primary settings' tags, or an empty array when Primary or its Tags
            // is null. A non-blank dialog tag is added with Union, which drops duplicates:
            // {"a","b"} with "b" stays {"a","b"}.
            job.TagsToAdd = settings.Primary?.Tags ?? new string[0];
            if (!string.IsNullOrWhiteSpace(tagName))
                job.TagsToAdd = job.TagsToAdd.Union(new string[] { tagName }).ToArray();

            Browser.JobManager.schedule(job, JobSchedulingFlags.ShowProgressDialog);

            var errors = job.NumberOfInvalidObjects;
            // A single invalid object is enough to show the message and return null, so CreatedIds
            // is not returned in that case.
            if (errors != 0)
            {
                System.Windows.Forms.MessageBox.Show($"{errors} of selected object(s) is(are) not valid and couldn't be split. Only segments are valid objects for this operator.", "Shape-based Split Objects");
                return null;
            }

            return job.CreatedIds;
        }
    }

    /// <summary>
    /// Modal dialog with three parts: a sensitivity slider, a tag combo box and a remove-originals
    /// check box.
    /// </summary>
    [DesignerCategory("Generic")]
    class ObjectShapeBasedSplitDialog : StatusDialog
    {
        #region Dialog Parts
        private FloatSliderDialogPart m_splitSensivityPart;
        private TagsDialogPart m_tagsPart;
        private CheckBoxDialogPart m_removePart;
        #endregion

        /// <summary>
        /// Value is in percent, matching the "%" unit set in the constructor; InternalRun scales it
        /// by 0.01.
        /// </summary>
        public float SplitSensitivity => m_splitSensivityPart.Slider.Value;

        public string TagName
        {
            get => m_tagsPart.TagName;
            set => m_tagsPart.TagName = value;
        }

        public bool RemoveOriginal
        {
            get=> m_removePart.Checked;
            set => m_removePart.Checked= value;
        }
        
        public void SetTags(string[] tags)
        {
            m_tagsPart.SetTags(tags);
        }

        public ObjectShapeBasedSplitDialog()
        {
            // ===== Sensitivity =====
            m_splitSensivityPart = new FloatSliderDialogPart();
            m_splitSensivityPart.Name = "Split Sensitivity";
            m_splitSensivityPart.SetSliderUnit("%");
            m_splitSensivityPart.SetSliderValue(0.0f, 100.0f, 50.0f);
            m_splitSensivityPart.IsFloatValue = true;
                        
            // ===== Tags
            m_tagsPart = new TagsDialogPart();
            m_tagsPart.Name = "Tag (optional):";

            // ==== Remove
            m_removePart = new CheckBoxDialogPart();
            m_removePart.Text = "Remove original objects";

            AddPart(m_splitSensivityPart);
            AddPart(m_tagsPart);
            AddPart(m_removePart);

            CreatePartControls();

            Text = "Shape-based Split Objects";
            InfoHeader = "Split Segments based on Shape";
            ClientSize = ApplyAutoScaleDimensions(new Size(500, 220));
            // Taken after ClientSize is set, so the dialog cannot shrink below its scaled initial
            // size.
            MinimumSize = Size;
            StartPosition = FormStartPosition.CenterParent;
            FinishButtonText = "OK";
        }

        /// <summary>
        /// Clears WorstStatus before the modal dialog is shown.
        /// </summary>
        internal DialogResult ShowDialog(long objCount)
        {
            ActivePanel.DefaultMessage = $"{objCount} object(s) will be Split.";
            WorstStatus = null;
            return ShowDialog();
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(5025);
            // Marked handled so the help request is not processed further.
            hevent.Handled = true;
        }
    }

    /// <summary>
    /// TagName reads and writes the control's text, not a selected list item.
    /// </summary>
    class TagsDialogPart : ComboBoxDialogPart
    {
        #region Construction

        public TagsDialogPart()
        {
        }
        #endregion

        public void SetTags(string[] tags)
        {
            // Clearing first means each SetTags call replaces the list instead of appending to it.
            ComboBox.Items.Clear();
            ComboBox.Items.AddRange(tags);
        }

        public string TagName
        {
            get => Text;
            set => Text = value;
        }
    }

}
