/*
 * A dialog for entering a frame tag and a planewise flag. Every change to either part runs one
 * validation handler. That handler flags an empty tag, or a tag and flag pair that an existing
 * descriptor already has, and rewrites the read-only name from the current values.
 * SetExistingFeatures should follow construction: it turns on the duplicate check and fills in the
 * name, and until it runs only the empty-tag check applies.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider;
using calnera.objectstoreui.features;
using BrowserControls;
using BrowserControls.Dialogs;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    [DesignerCategory("Generic")]
    class IsFrameTouchedFeatureDialog : AbstractEditFeatureDialog
    {
        IsFrameTouchedFeatureDescriptorFactory m_featureFactory;
        /// <summary>
        /// Array snapshot of the existing descriptors, compared on both tag and flag; while null,
        /// duplicates are not detected.
        /// </summary>
        ICollection<IsFrameTouchedFeatureDescriptor> m_existingFeatures;
        private TextBoxDialogPart m_tagPart;
        private CheckBoxDialogPart m_planewisePart;

        public string FrameTag
        {
            get { return m_tagPart.Text; }
            set { m_tagPart.Text = value; }
        }

        public bool PerformPlanewise
        {
            get { return m_planewisePart.Checked; }
            set { m_planewisePart.Checked = value; }
        }

        public IsFrameTouchedFeatureDialog(IFeatureDescriptorFactory<IFeature> factory)
        {
            // The cast throws if the factory is of another type, so callers must pass the
            // frame-touched factory, as the editor's CanCreate check guarantees.
            m_featureFactory = (IsFrameTouchedFeatureDescriptorFactory)factory;

            // Setting up the name part
            m_namePart.TextBox.ReadOnly = true;

            // Setting up the tag part
            m_tagPart = new TextBoxDialogPart();
            m_tagPart.Name = "Frame Tag";
            m_tagPart.Text = "Frame";
            m_tagPart.Validating += On_Validating;

            // Setting up the perform planewise part
            m_planewisePart = new CheckBoxDialogPart();
            m_planewisePart.Text = "Perform Planewise";
            m_planewisePart.Checked = true;
            m_planewisePart.Validating += On_Validating;

            // Setting up the dialog
            AddPart(m_namePart);
            AddPart(m_tagPart);
            AddPart(m_planewisePart);
            AddShowColumnsPart(factory);

            // Sizing the dialog
            CreatePartControls();
            SetSizeWithAutoscale(500, 240);
        }

        public void SetExistingFeatures(IEnumerable<IsFrameTouchedFeatureDescriptor> features)
        {
            // ToArray materializes the sequence once, so a lazy query such as the editor's OfType
            // is not re-run on every validation.
            m_existingFeatures = features.ToArray();

            // to set the updated name
            On_Validating(m_tagPart, new CancelEventArgs());
        }

        private void On_Validating(object sender, CancelEventArgs e)
        {
            var tag = FrameTag;
            var planewise = PerformPlanewise;

            // An empty tag makes the duplicate question moot, so the planewise part's status is
            // cleared instead of flagged.
            if (string.IsNullOrWhiteSpace(tag))
            {
                m_tagPart.UpdateStatus(Status.Error("Empty tag"));
                m_planewisePart.UpdateStatus(null);
            }
            else if (m_existingFeatures != null && m_existingFeatures.Any(
                feat => feat.FrameTag == tag && feat.PerformPlanewise == planewise))
            {
                // For example, tag "Frame" with planewise off gives "Feature for tag Frame that is
                // not performing planewise already exists."; with planewise on, the empty string
                // leaves "that is performing".
                var msg = string.Format(
                    "Feature for tag {0} that is {1} performing planewise already exists.",
                    tag, planewise ? "" : "not ");

                // Both parts show the error because changing either one can resolve the clash.
                m_tagPart.UpdateStatus(Status.Error(msg));
                m_planewisePart.UpdateStatus(Status.Error(msg));
            }
            else
            {
                m_tagPart.UpdateStatus(null);
                m_planewisePart.UpdateStatus(null);
            }

            // The name is recomputed after every validation, even when the values are invalid, so
            // it always mirrors what is typed.
            m_namePart.Text = IsFrameTouchedFeatureDescriptorFactory.GetFeatureName(new IsFrameTouchedFeatureParameter() {
                FrameTag = tag, PerformPlanewise = planewise
            });
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(5039);
            hevent.Handled = true;
        }
    }
}
