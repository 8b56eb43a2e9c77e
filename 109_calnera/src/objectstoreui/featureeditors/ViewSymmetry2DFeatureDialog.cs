/*
 * Read-only view of a 2D symmetry feature that shows only the settings in use and sizes itself to
 * the rows added.
 */
using System;
using System.ComponentModel;

namespace calnera.objectstoreui.featureeditors
{
    [DesignerCategory("Generic")]
    class ViewSymmetry2DFeatureDialog : AbstractViewFeatureDialog
    {

        public ViewSymmetry2DFeatureDialog(string name, int channel, int radial, int angular)
        {
            int numAdditionalParts = 0;

            AddTextPart("Name:", name);

            if (channel >= 0)
            {
                AddTextPart("Channel:", Convert.ToString(channel + 1));
                numAdditionalParts++;
            }
            if (radial != 0)
            {
                AddTextPart("RadialDependency:", Convert.ToString(radial));
                numAdditionalParts++;
            }
            if (angular != 0)
            {
                AddTextPart("AngularDependency:", Convert.ToString(angular));
                numAdditionalParts++;
            }

            CreatePartControls();

            // Base height is 130 plus 30 per optional row: channel 2 with radial 1 and angular 0
            // shows channel 3 and radial 1, giving 190.
            SetSizeWithAutoscale(500, 130 + numAdditionalParts * 30);
        }
    }
}
