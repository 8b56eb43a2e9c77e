/*
 * Builds the creation dialog for a channel feature, where the user picks a one-based channel
 * number. Each validation regenerates the read-only feature name from the channel factory and
 * flags channels already in use. The caller passes the used channels to SetExistingChannels, which
 * proposes the channel after the highest one and re-runs validation. FeatureChannel converts
 * between the zero-based index the code uses and the one-based value shown.
 */
using calnera.objectstore.features;

using BrowserControls;
using BrowserControls.Dialogs;

using System.ComponentModel;

using System.Windows.Forms;

#pragma warning disable S1104 // Allow public fields for documentation and editor designer

namespace calnera.objectstoreui.featureeditors;


/// <summary>
/// Class implements a feature dialog for channel features.
/// </summary>
[DesignerCategory("Generic")]
class ChannelFeatureDialog : AbstractEditFeatureDialog
{
    #region C O N S T A N T S

    /// <summary>
    /// 1 &lt;&lt; 30 is 1073741824. The spinner maximum is one above it because the displayed value
    /// is the index plus one.
    /// </summary>
    private const int MaxChannelIndex = 1 << 30; // Limit channels to this value, also used as return type for NumericUpDown.Value

    #endregion

    #region M E M B E R S

    private NumericUpDownDialogPart m_channelPart;

    IChannelFeatureDescriptorFactory m_featureFactory;

    SortedSet<int>? m_existingChannels;


    #endregion

    #region C O N S T R U C T I O N

    public ChannelFeatureDialog(IFeatureDescriptorFactory<IFeature> factory)
    {
        // The cast throws InvalidCastException when a factory of another kind is passed.
        m_featureFactory = (IChannelFeatureDescriptorFactory)factory;

        // Read-only because the name is overwritten from the channel on each validation.
        m_namePart.TextBox.ReadOnly = true;

        m_channelPart = new NumericUpDownDialogPart();
        m_channelPart.Name = "Channel";
        m_channelPart.NumericUpDown.Minimum = 1;
        m_channelPart.NumericUpDown.Maximum = MaxChannelIndex + 1;
        m_channelPart.Value = 1;
        m_channelPart.Validating += On_channelPart_Validating;

        AddPart(m_namePart);
        AddPart(m_channelPart);

        AddShowColumnsPart(factory);

        CreatePartControls();
        // More than 20 value names produce a long checkbox group, so the dialog is made taller.
        if (factory.GetValueNames()?.Length > 20)
        {
            SetSizeWithAutoscale(500, 450);
        }
        else
        {
            SetSizeWithAutoscale(500, 240);
        }
    }

    public void SetExistingChannels(System.Collections.Generic.IEnumerable<int> channels)
    {
        m_existingChannels = new SortedSet<int>(channels);

        int maxChannelIndex = m_existingChannels.Max;
        if (m_existingChannels.Count > 0 && maxChannelIndex < MaxChannelIndex)
        {
            // Proposes the channel after the highest one in use. Existing indices {0, 2} give
            // index 3, which is shown as 4.
            FeatureChannel = m_existingChannels.Max + 1;
        }
        else
        {
            FeatureChannel = 0;
        }

        // Validation is called directly so the status and the generated name match the proposed
        // channel before the user edits anything.
        On_channelPart_Validating(m_channelPart, new System.ComponentModel.CancelEventArgs());
    }

    #endregion P R O P E R T I E S


    public int FeatureChannel
    {
        // The spinner shows the index plus one, so a displayed 1 is index 0.
        get => m_channelPart.IntValue - 1;
        set => m_channelPart.Value = value + 1;
    }

    private void On_channelPart_Validating(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        int channel = FeatureChannel;
        if (channel < 0)
        {
            m_channelPart.UpdateStatus(Status.Error($"Invalid Channel"));
        }
        else
        {
            if (m_existingChannels != null && m_existingChannels.Contains(channel))
            {
                string msg = $"Feature for channel {channel + 1} already exists.";
                m_channelPart.UpdateStatus(Status.Error(msg));
            }
            else
            {
                m_channelPart.UpdateStatus(null);
            }
        }

        // The name is refreshed even when the channel is invalid or already taken.
        m_namePart.Text = m_featureFactory.GetFeatureName(channel);
    }

    #region P R O T E C T E D   M E T H O D S

    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
        // Marking the event handled keeps it from reaching parent controls.
        ContextHelpProvider.ShowHelp(5038);
        hevent.Handled = true;
    }

    #endregion
}
