/*
 * Dialog for a tag feature with a name, an optional tag chosen from the existing tags, and the
 * show-columns part; ReadOnly disables both inputs.
 */
using calnera.objectstore.features;

namespace calnera.objectstoreui.featureeditors
{
    using System.ComponentModel;

    [DesignerCategory("Generic")]
    class TagFeatureDialog : AbstractEditFeatureDialog
    {

        private readonly TagsDialogPart m_tagsPart = new TagsDialogPart();
        public TagFeatureDialog(IFeatureDescriptorFactory<IFeature> factory)
        {

            m_tagsPart.Name = "Tag (optional):";

            AddPart(m_namePart);
            AddPart(m_tagsPart);

            AddShowColumnsPart(factory);

            CreatePartControls();

            SetSizeWithAutoscale(500, 220);
            // Finish is enabled explicitly after the controls are created, in line with the tag
            // being optional.
            this.ButtonPanel.FinishButton.Enabled = true;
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

        public bool ReadOnly
        {
            // ReadOnly is read from the name part alone, but setting it changes both parts
            // together.
            get => !m_namePart.Enabled; set
            {
                m_namePart.Enabled = !value;
                m_tagsPart.Enabled = !value;
            }
        }
    }
}
