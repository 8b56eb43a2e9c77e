/*
 * Wraps one HamlCollection and keeps its XML inside a child element named "g". Loading, saving and
 * rendering are all passed straight to that collection.
 */
using System.Windows;

namespace Zenlelio.Micro.Graphics;

public class Haml : IXPersistable
{
    private readonly HamlCollection hamlCollection = new HamlCollection();

    public HamlCollection Collection
    {
        get { return hamlCollection; }
    }

    #region IXPersistable Members

    void IXPersistable.LoadFromXml(IXStorage st)
    {
        // Reads from the same "g" child element that SaveToXml writes.
        var xStorageGraphics = st.GetElement("g");
        xStorageGraphics.LoadElementData(hamlCollection);
    }

    void IXPersistable.SaveToXml(IXStorage st)
    {
        st.SaveElementData("g", hamlCollection);
    }

    #endregion

    internal void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset)
    {
        hamlCollection.Render(wbm, polylinePainter, renderScaleInfo, offset);
    }
}
