
/*
 * Persists an ordered list of single-channel chart settings as repeated SingleChannelChartSettings
 * elements, rebuilding the list on load and removing existing nodes on save before adding one
 * element per item; Clone copies each item.
 */
namespace Zenlelio.Micro.Metadata;

public class SingleChannelChartSettingsCollection : FreezableBindableObjectCollection<MeanRoiSingleChannelChartSettings>, IXPersistable
{
    public SingleChannelChartSettingsCollection Clone()
    {
        var result = new SingleChannelChartSettingsCollection();

        foreach (var setting in this)
        {
            result.Add(setting.Clone());
        }

        return result;
    }

    public void LoadFromXml(IXStorage st)
    {
        // Clearing first makes a load replace the list instead of appending to it.
        Clear();

        var settingsStorages = st.GetElements("SingleChannelChartSettings");

        foreach (var settingsStorage in settingsStorages)
        {
            var settings = new MeanRoiSingleChannelChartSettings();

            settingsStorage.LoadElementData(settings);

            Add(settings);
        }
    }

    public void SaveToXml(IXStorage st)
    {
        st.RemoveNodes();

        // ToArray takes a snapshot, so the loop enumerates a copy of the list.
        foreach (var settings in this.ToArray())
        {
            st.SaveAddElementData("SingleChannelChartSettings", settings);
        }
    }
}
