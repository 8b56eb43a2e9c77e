/*
 * Shows a channel feature's name and channel as read-only rows, displaying the channel one-based
 * as the creation dialog does.
 */
using calnera.objectstore.features;

using System.ComponentModel;

#pragma warning disable S1104 // Allow public fields for documentation and editor designer

namespace calnera.objectstoreui.featureeditors;


/// <summary>
/// Class implements a feature dialog for channel features.
/// </summary>
[DesignerCategory("Generic")]
class ViewChannelFeatureDialog : AbstractViewFeatureDialog
{
    #region C O N S T R U C T I O N

    public ViewChannelFeatureDialog(string name, int channel)
    {
        AddTextPart("Name:", name);
        // Index 0 is shown as 1.
        AddTextPart("Channel:", Convert.ToString(channel + 1));

        CreatePartControls();

        SetSizeWithAutoscale(500, 180);
    }
    #endregion
}
