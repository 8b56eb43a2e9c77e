/*
 * Describes the view panel by a fixed id and display name, and creates a new ViewPanel for each
 * viewer context passed to CreateViewPanel.
 */
using calnera.browser.objectclassification.ui;

namespace calnera.browser.objectclassification {
    class ObjectClassificationDescriptor : ViewPanelDescriptor {
        public const string ML_OC_VIEWPANEL_ID = "ml.oc.viewpanel";
        public const string NAME = "ML Object Trainer";

        public ObjectClassificationDescriptor() {
            Id = ML_OC_VIEWPANEL_ID;
            Name = NAME;
        }

        public override IViewPanel CreateViewPanel(ViewerContext viewerContext) {
            return new ViewPanel(viewerContext);
        }
    }
}
