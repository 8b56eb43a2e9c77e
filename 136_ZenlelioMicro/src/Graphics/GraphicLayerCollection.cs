/*
 * Manages an ordered collection of GraphicLayer objects, with lookup by name and usage, merging,
 * XML persistence and rendering. Several operations run inside Lockable or MultiLock actions.
 * Loading reads each "Layer" child: when a layer with the same name and usage already exists, its
 * elements are cleared and it is reloaded in place; otherwise a new layer comes from a factory
 * backed by plug-ins and is appended. Saving clears the storage and writes only the layers that
 * qualify. Rendering hands off to each layer in turn.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Graphics {
  public sealed class GraphicLayerCollection : WeakFreezableObservableCollection<GraphicLayer>, IVisualizeGraphicElement, IXPersistable, IXmlSerializableElement, IXmlSerializable {
    #region Private Static Fields

    static readonly ILogger Log = new Logger(typeof(GraphicLayerCollection));
    /// <summary>
    /// Lazy builds the factory the first time a new layer is needed while loading, and that
    /// triggers plug-in discovery only once.
    /// </summary>
    static readonly Lazy<LayerFactory> Factory = new Lazy<LayerFactory>();

    #endregion Private Static Fields

    #region Constructor

    public GraphicLayerCollection() {
    }

    #endregion

    /// <summary>
    /// Deep copy: each layer is cloned through GraphicLayer.Clone, and the order is kept.
    /// </summary>
    public GraphicLayerCollection Clone() {
      GraphicLayerCollection gc = new GraphicLayerCollection();
      foreach (GraphicLayer layer in this) {
        GraphicLayer clone = layer.Clone();
        gc.Add(clone);
      }
      return gc;
    }

    /// <summary>
    /// Locks both collections for read-write while adding every layer of other that Contains does
    /// not already find; the layer objects are shared, not copied.
    /// </summary>
    public void Merge(GraphicLayerCollection other) {
      if (other != null) {
        MultiLock.PerformAction(() => {
          foreach (GraphicLayer layer in other) {
            Merge(layer);
          }
        }, new ILockable[] { this, other }, Access.ReadWrite);
      }
    }

    /// <summary>
    /// Takes the write lock on this collection, also when it is called from the merge of a whole
    /// collection above.
    /// </summary>
    public void Merge(GraphicLayer otherLayer) {
      Lockable.PerformAction(this, () => {
        if (!Contains(otherLayer)) {
          Add(otherLayer);
        }
      }, Access.ReadWrite);
    }

    /// <summary>
    /// Returns the first layer with that exact name, or null.
    /// </summary>
    public GraphicLayer FindName(string name) {
      foreach (GraphicLayer layer in this) {
        if (layer.Name == name) {
          return layer;
        }
      }
      return null;
    }

    public GraphicLayer FindFirstLayer(string usage) {
      foreach (GraphicLayer layer in this) {
        if (layer.Usage == usage) {
          return layer;
        }
      }
      return null;
    }

    /// <summary>
    /// The result holds the same layer instances. Null or empty usage returns null rather than an
    /// empty collection.
    /// </summary>
    public GraphicLayerCollection FindLayers(string usage) {
      if (!string.IsNullOrEmpty(usage)) {
        GraphicLayerCollection gc = new GraphicLayerCollection();
        foreach (GraphicLayer layer in this) {
          if (layer.Usage == usage) {
            gc.Add(layer);
          }
        }
        return gc;
      }
      return null;
    }

    public GraphicLayer EnsureLayer(GraphicLayerUsage usage, GraphicLayerFlags newLayerFlags= GraphicLayerFlags.Visible) {
      return EnsureLayer(usage.ToString(), newLayerFlags);
    }

    /// <summary>
    /// Returns the first layer with this usage. If none exists, a new layer with the given flags is
    /// appended. Example: calling EnsureLayer("Annotation") twice creates the layer only once.
    /// </summary>
    public GraphicLayer EnsureLayer(string usage, GraphicLayerFlags newLayerFlags= GraphicLayerFlags.Visible) {
      GraphicLayer layer = FindFirstLayer(usage);
      if (layer == null) {
        GraphicLayer newLayer = new GraphicLayer();
        newLayer.Usage = usage;
        newLayer.LayerFlags = newLayerFlags;
        this.Add(newLayer);
        layer = newLayer;
      }
      return layer;
    }
    /// <summary>
    /// An index outside 0 to Count-1 appends instead. Example: with 3 layers, an index of 3 or -1
    /// adds the layer at the end.
    /// </summary>
    public GraphicLayer EnsureLayer(string usage, int index, GraphicLayerFlags newLayerFlags = GraphicLayerFlags.Visible) {
      GraphicLayer layer = FindFirstLayer(usage);
      if (layer == null) {
        GraphicLayer newLayer = new GraphicLayer();
        newLayer.Usage = usage;
        newLayer.LayerFlags = newLayerFlags;
        layer = newLayer;
        Lockable.PerformAction(this, () => {
          if (index >= 0 && index < base.Count) {
            this.Insert(index, newLayer);
          } else {
            Add(newLayer);
          }
        }, Access.ReadWrite);
      }
      return layer;
    }

    /// <summary>
    /// Returns false for null, and true when others is empty.
    /// </summary>
    public bool ContainsAll(GraphicLayerCollection others) {
      if (others != null) {
        bool allLayersFound = true;
        MultiLock.PerformAction(() => {
          foreach (GraphicLayer layer in others) {
            if (!this.Contains(layer)) {
              allLayersFound = false;
              break;
            }
          }
        }, new ILockable[] { this, others }, Access.Read);
        return allLayersFound;
      }
      return false;
    }

    /// <summary>
    /// Flattens the elements in layer order, then in element order within each layer.
    /// </summary>
    public List<GraphicElement> GetAllElements() {
      var results = this.SelectMany(layer => layer.Elements).ToList();
      return results;
    }

    #region IXPersistable Members

    public void LoadFromXml(IXStorage st) {
      this.LoadFromXmlCore(st);
    }

    public void SaveToXml(IXStorage st) {
      // Clearing first keeps a repeated save from duplicating layers.
      st.RemoveNodes();
      foreach (GraphicLayer layer in this) {
        // A layer is written when it has elements, or when its element collection reports storage
        // elements, and in either case only if IsPersistable is true.
        if (!layer.IsEmpty || layer.Elements.HasStorageElements) {
          // to avoid problems while loading, only save persistable layers
          if (layer.IsPersistable) {
            st.SaveAddElementData("Layer", layer);
          }
        }
      }
    }

    #endregion

    #region IVisualizeGraphicElement Members

    void IVisualizeGraphicElement.Render(DrawingContext drawingContext, RenderContext renderContext) {
      foreach (GraphicLayer layer in this) {
        IVisualizeGraphicElement visualElement = layer as IVisualizeGraphicElement;
        if (visualElement != null) {
          visualElement.Render(drawingContext, renderContext);
        }
      }
    }

    void IVisualizeGraphicElement.RenderAdornerLayer(DrawingContext drawingContext, RenderContext renderContext) {
    }

    /// <summary>
    /// Returns null, unlike GraphicLayer.GetHandles, which returns an empty collection.
    /// </summary>
    HandleCollection IVisualizeGraphicElement.GetHandles() {
      return null;
    }

    #endregion IVisualizeGraphicElement Members

    /// <summary>
    /// Wraps the content in a "Layers" element.
    /// </summary>
    void IXmlSerializableElement.WriteElement(XmlWriter writer) {
      writer.WriteStartElement("Layers");
      this.WriteXmlContent(writer);
      writer.WriteEndElement();
    }

    #region IXmlSerializable Members

    XmlSchema IXmlSerializable.GetSchema() {
      return null;
    }

    void IXmlSerializable.ReadXml(XmlReader reader) {
      this.ReadXmlContent(reader);
    }

    void IXmlSerializable.WriteXml(XmlWriter writer) {
      this.WriteXmlContent(writer);
    }

    #endregion IXmlSerializable Members

    #region Private methods
    /// <summary>
    /// The whole load runs under the write lock. Existing layers that have no matching "Layer"
    /// child are kept as they are.
    /// </summary>
    private void LoadFromXmlCore(IXStorage st) {
      Lockable.PerformAction(this, () => {
        IXStorage[] layerStorages = st.GetElements("Layer");
        for (int i = 0; i < layerStorages.Length; i++) {
          // If the layer already exists in the document with the same usage then it's a data update from the server, reload the data instead of a layer copy
          bool isNewLayer = true;
          GraphicLayer graphicLayerForLoad;

          string layerName = layerStorages[i].GetAttributeValue("Name", string.Empty);
          string layerUsage = layerStorages[i].GetElementValue("Usage", string.Empty);

          // The lookup is by name; if the name matches but the usage differs, a second layer with
          // the same name is created and appended.
          GraphicLayer existingSameUsageLayer = this.FindName(layerName);
          if (existingSameUsageLayer != null && existingSameUsageLayer.Usage == layerUsage) {
            // Got an existing layer with the same usage, reload the layer elements only.
            existingSameUsageLayer.Elements.Clear();
            graphicLayerForLoad = existingSameUsageLayer;
            isNewLayer = false;
          } else {
            // A plug-in factory may return null; such a layer is skipped by the check below.
            graphicLayerForLoad = Factory.Value.CreateLayer(layerName);
          }
          if (graphicLayerForLoad != null) {
            layerStorages[i].LoadElementData(graphicLayerForLoad);
            if (isNewLayer) {
              Add(graphicLayerForLoad);
            }
          }

        }
      }, Access.ReadWrite);
    }

    /// <summary>
    /// Hands creation to the first plug-in factory whose CanBuildLayer accepts the name; otherwise
    /// it makes a plain GraphicLayer with that name.
    /// </summary>
    sealed class LayerFactory : IGraphicLayerFactory {

      readonly IGraphicLayerFactory[] factories;

      public LayerFactory() {
        // Plug-ins are resolved once, when the factory is constructed.
        var pluginProvider = ApplicationServiceProvider.Instance.GetService<IPlugInProvider>();
        var types = pluginProvider.GetPlugInTypes(typeof(IGraphicLayerFactory));
        var instances = pluginProvider.CreatePlugInInstances<IGraphicLayerFactory>(types);

        factories = instances.ToArray();
      }

      public GraphicLayer CreateLayer(string name) {

        var factory = factories.FirstOrDefault(f => f.CanBuildLayer(name));

        if (factory != null) {
          return factory.CreateLayer(name);
        }

        // Not found, default creation
        var layer = new GraphicLayer { Name = name };
        return layer;
      }


      bool IGraphicLayerFactory.CanBuildLayer(string name) {
        return true;
      }
    }

    #endregion Private methods
  }
}
