/*
 * Read-only view of an object count feature's name, tag, object type and sub group setting.
 */
using System.ComponentModel;
using calnera.objectstore.features.impl;

namespace calnera.objectstoreui.featureeditors
{
    [DesignerCategory("Generic")]
    class ViewObjectCountFeatureDialog : AbstractViewFeatureDialog
    {
        public ViewObjectCountFeatureDialog(string name, ObjCountFeatureParameter parameter)
        {

            AddTextPart("Name:", name);

            // A missing object type shows as "All", as in the edit dialog's list, and a missing
            // tag shows as an empty row.
            var objectType = parameter.ObjectType.HasValue ? calnera.objectstore.ObjectTypes.GetName(parameter.ObjectType.Value) : "All";

            AddTextPart("Tag:", parameter.Tag ?? string.Empty);
            AddTextPart("Object Type:", objectType);
            AddTextPart("Sub groups:", parameter.Subgroups ? "Yes" : "No");

            CreatePartControls();

            SetSizeWithAutoscale(500, 220);
        }
    }
}
