using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The base of every graphic element (overlay, ROI and measurement shapes) held in a
    /// <see cref="GraphicElementCollection"/> of a <see cref="GraphicLayer"/>.
    /// </summary>
    public abstract class GraphicElement : BindableObject, IXPersistable
    {
    }
}
