/*
 * Read-only view of a tag feature's name and tag on a fixed 500 by 180 dialog.
 */
using System.ComponentModel;

namespace calnera.objectstoreui.featureeditors
{
    [DesignerCategory("Generic")]
    class ViewTagFeatureDialog : AbstractViewFeatureDialog
    {
        public ViewTagFeatureDialog(string name, string tag)
        {

            AddTextPart("Name", name);
            AddTextPart("Tag", tag);

            this.CreatePartControls();

            SetSizeWithAutoscale(500, 180);
        }
    }
}
