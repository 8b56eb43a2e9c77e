/*
 * Dialog for defining an object count feature: the user picks a name, an optional tag, an object
 * type and whether sub groups are searched recursively, followed by the inherited show-columns
 * part. Its properties read and write the part controls directly, so the editor fills them before
 * ShowDialog and reads them back after OK.
 */
using calnera.objectstore.features;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    [DesignerCategory("Generic")]
    class ObjCountFeatureDialog : AbstractEditFeatureDialog
    {
        /// <summary>
        /// Leading spaces in the part names indent these labels below the explanatory text part.
        /// </summary>
        private TagsDialogPart m_tagsPart = new()
        {
            Name = "   Tag:"
        };
        private readonly BrowserControls.Dialogs.CheckBoxDialogPart m_subgroupsPart = new()
        {
            Name = "   Sub groups:",
            Text = "Include objects from sub groups (recursively)",
            SeparateLabel = true
        };
        private readonly ObjectTypeDialogPart m_objectTypePart = new()
        {
            Name = "   Object Type:"
        };

        public ObjCountFeatureDialog(IFeatureDescriptorFactory<IFeature> factory)
        {
            AddPart(m_namePart);
            AddPart(new BrowserControls.Dialogs.SeparatorDialogPart() { Name = "-" });
            AddPart(new BrowserControls.Dialogs.TextDialogPart() { Text = "Child objects to include in this feature:" });
            AddPart(m_tagsPart);
            AddPart(m_objectTypePart);
            AddPart(m_subgroupsPart);

            AddShowColumnsPart(factory);

            // Called once after the last part is added, as in every dialog of these editors.
            CreatePartControls();

            SetSizeWithAutoscale(500, 300);
        }

        public bool Subgroups
        {
            get => m_subgroupsPart.Checked;
            set => m_subgroupsPart.Checked = value;
        }

        public int? ObjectType
        {
            get => m_objectTypePart.ObjectType;
            set => m_objectTypePart.ObjectType = value;
        }

        public string? TagName
        {
            get { return m_tagsPart.TagName; }

            set { m_tagsPart.TagName = value; }
        }

        public void SetTags(string[] tags)
        {
            m_tagsPart.SetTags(tags);
        }

        /// <summary>
        /// Shows this dialog's context help topic and marks the event handled so it does not go on
        /// to the parent.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(5037);
            hevent.Handled = true;
        }
    }
}
