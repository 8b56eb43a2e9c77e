/*
 * Common base for drawable Haml shapes. It keeps the Name that is used as the XML element name,
 * and it forwards IXPersistable loading and saving to overridable core methods, which subclasses
 * extend after calling the base. Each subclass supplies Render, which HamlCollection calls with
 * one shared draw context.
 */
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics;

public abstract class HamlBase : IXPersistable
{
    protected HamlBase(string name)
    {
        Name                    = name;
    }

    public string? Name { get; set; }

    #region IXPersistable Members

    void IXPersistable.LoadFromXml(IXStorage st)
    {
        LoadFromXmlCore(st);
    }

    void IXPersistable.SaveToXml(IXStorage st)
    {
        SaveToXmlCore(st);
    }

    protected virtual void LoadFromXmlCore(IXStorage st)
    {
    }

    protected virtual void SaveToXmlCore(IXStorage st)
    {
    }

    #endregion

    /// <summary>
    /// Called once per shape, in list order. Every shape receives the same context, so pen and
    /// brushes are shared.
    /// </summary>
    internal abstract void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext);
}
