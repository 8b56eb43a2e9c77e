/*
 * A read-only dialog that shows an is-frame-touched feature's name, frame tag and planewise flag
 * as text rows.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    [System.ComponentModel.DesignerCategory("Generic")]
    class ViewIsFrameTouchedFeatureDialog : AbstractViewFeatureDialog
    {
        public ViewIsFrameTouchedFeatureDialog(string name, string frameTag, bool performPlanewise)
        {
            AddTextPart("Name:", name);
            AddTextPart("Frame Tag:", frameTag);
            // Convert.ToString renders the flag as "True" or "False".
            AddTextPart("Perform Planewise:", Convert.ToString(performPlanewise));
            CreatePartControls();
            SetSizeWithAutoscale(500, 200);
        }
    }
}
