/*
 * Shows one channel as a ListView row with four columns: the channel label, its action, its
 * threshold and a summary of its exponential fitting parameters. The row keeps the channel object
 * and rereads it in UpdateFromModel, which callers run after each change to the channel.
 */
using calnera.data.transformation.bleachcorrection;
using calnera.datatransformation.bleachcorrection;

namespace calnera.datatransformationui.bleachcorrection
{
    internal class ChannelListViewItem : ListViewItem
    {
        private BleachCorrectionChannel m_model;

        public ChannelListViewItem(string name, BleachCorrectionChannel channelModel)
        {
            Text = name;
            m_model = channelModel;
            // Creates the sub-items at indexes 1 to 3 that UpdateFromModel overwrites. The action
            // is filled now, while the threshold and fitting columns stay empty until the first
            // refresh.
            SubItems.Add(channelModel.Action.ToString());
            SubItems.Add(string.Empty);
            SubItems.Add(string.Empty);
        }

        public BleachCorrectionChannel Model => m_model;

        public void UpdateFromModel()
        {
            this.SubItems[1].Text = m_model.Action.ToString();
            // The threshold and fitting columns are shown only for bleach-corrected channels; for
            // any other action both are blanked.
            if (m_model.Action == ChannelAction.BleachCorrection)
            {
                if (m_model.Threshold != null)
                {
                    SubItems[2].Text = string.Format("{0:N3}", m_model.Threshold.Value);
                }
                else
                {
                    SubItems[2].Text = string.Empty;
                }
                if (m_model.Method == BleachCorrectionMethod.ExponentialFitting)
                {
                    // Reads parameters 0, 1 and 2, so a manual parameter array needs at least
                    // three entries. For example, [1.0, -0.1, 0.0] is shown as "A:1.000   B:-0.100
                    // C:0.000", formatted with the current culture.
                    if (m_model.ManualFitting && m_model.ManualParameter != null)
                    {
                        var parameter = new string[]
                        {
                            string.Format("A:{0:N3}", m_model.ManualParameter[0]),
                            string.Format("B:{0:N3}", m_model.ManualParameter[1]),
                            string.Format("C:{0:N3}", m_model.ManualParameter[2])
                        };
                        SubItems[3].Text = string.Join("   ", parameter);
                    }
                    else
                    {
                        SubItems[3].Text = "automatic fitting";
                    }
                }
                else
                {
                    SubItems[3].Text = string.Empty;
                }
            }
            else
            {
                SubItems[2].Text = string.Empty;
                SubItems[3].Text = string.Empty;
            }
        }
    }
}
