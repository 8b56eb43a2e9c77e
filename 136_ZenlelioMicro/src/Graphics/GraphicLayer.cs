/*
 * Holds a named layer of graphic elements with usage, visibility, protection, animation and
 * opacity settings, and raises change notifications through BindableObject. Rendering asks each
 * element that implements IVisualizeGraphicElement to draw itself, in collection order. XML
 * loading copies known children into properties and keeps unknown children in a side storage;
 * SaveToXml writes that storage back after the known values, so unrecognised data survives a round
 * trip. Subclasses extend cloning, loading and saving through CloneCore, LoadFromXmlCore and
 * SaveToXmlCore, and the last two run after the base work. Changing IsProtected pushes the flag to
 * the current elements, and changes to the animation settings mark every element modified.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics.Animation;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

using System.Xml.Serialization;

namespace Zenlelio.Micro.Graphics {
  [System.Diagnostics.DebuggerDisplay("{Name} {Usage}")]
  public class GraphicLayer : BindableObject, IVisualizeGraphicElement, IXPersistable {
    #region Public const
    /// <summary>
    /// Prefix of the resource key built in UsageLocalizedString, for example
    /// "GraphicsLayerUsage_Annotation".
    /// </summary>
    public const string UsageLocalizerGroupKey = "GraphicsLayerUsage";
    #endregion

    #region Private variables

    string name;
    bool isProtected;
    bool isAnimationEnabled;
    Zenlelio.Micro.Imaging.ImageDimension animationDimension;
    GraphicElementCollection elements = new GraphicElementCollection();
    /// <summary>
    /// New layers start with only the Visible flag set.
    /// </summary>
    GraphicLayerFlags layerFlags = GraphicLayerFlags.Visible;
    /// <summary>
    /// Usage is kept as a string, so values that are not members of GraphicLayerUsage can also be
    /// stored; the default is the enum name "Annotation".
    /// </summary>
    string usage = GraphicLayerUsage.Annotation.ToString();
    bool isAnimationAllowed;

    /// <summary>
    /// Active chooses which of activeOpacity or inactiveOpacity is copied into opacity.
    /// </summary>
    bool active = true;
    double opacity = 1.0;
    double inactiveOpacity = 0.5;
    double activeOpacity = 1.0;

    /// <summary>
    /// Starts at default(Visibility), which SaveToXml leaves unwritten.
    /// </summary>
    Visibility visibility;

    /// <summary>
    /// Collects XML children that LoadFromXml does not recognise; it is replaced at the start of
    /// each load and written back by SaveToXml.
    /// </summary>
    IXStorage storage = new XStorage("tmp");
    /// <summary>
    /// GraphicLayerCollection.SaveToXml writes only layers whose flag is true.
    /// </summary>
    bool isPersistable = true;

    #endregion


    #region Constructor

    public GraphicLayer() {
      name = string.Empty;
    }

    public GraphicLayer(string name) {
      this.name = name;
    }
    #endregion

    public string UsageLocalizedString {
      get {
        // Builds the key from the group key and Usage and looks it up in the imaging resource
        // strings, passing Usage as the second argument.
        return StringPool.GetString(UsageLocalizerGroupKey + "_" + this.Usage, this.Usage, Zenlelio.Micro.Imaging.Resources.ResourceStrings.ResourceManager);
      }
    }

    public GraphicElementCollection Elements {
      get { return elements; }
    }

    /// <summary>
    /// GraphicLayerCollection.SaveToXml uses this to skip layers that have no elements.
    /// </summary>
    public virtual bool IsEmpty {
      get { return Elements.Count == 0; }
    }

    /// <summary>
    /// Always false in the base class; subclasses that draw through RenderBackground can override
    /// it.
    /// </summary>
    public virtual bool NeedBackgroundRender {
      get { return false; }
    }

    public string Name {
      get { return this.name; }
      // This setter, like the others, raises a change notification only when the value really
      // changes.
      set {
        if (name != value) {
          this.name = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.Name));
        }
      }
    }

    public string Usage {
      get { return this.usage; }
      set {
        if (usage != value) {
          this.usage = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.Usage));
        }
      }
    }

    public bool IsProtected {
      get { return this.isProtected; }
      set {
        if (isProtected != value) {
          this.isProtected = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.IsProtected));
        }
      }
    }

    public bool IsAnimationEnabled {
      get { return this.isAnimationEnabled; }
      set {
        if (isAnimationEnabled != value) {
          this.isAnimationEnabled = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.IsAnimationEnabled));
          // Each element is marked modified and has its Animation property raised again, so
          // anything bound to it refreshes.
          SetElementsModified();
        }
      }
    }
    public bool IsAnimationAllowed {
      get { return this.isAnimationAllowed; }
      set {
        if (isAnimationAllowed != value) {
          this.isAnimationAllowed = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.IsAnimationAllowed));
          // Unlike IsAnimationEnabled, this only marks elements modified and raises no Animation
          // property change on them.
          foreach (GraphicElement element in this.Elements) {
            element.SetModified();
          }
        }
      }
    }

    public Zenlelio.Micro.Imaging.ImageDimension AnimationDimension {
      get { return this.animationDimension; }
      set {
        if (animationDimension != value) {
          this.animationDimension = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.AnimationDimension));
          SetElementsModified();
        }
      }
    }


    public GraphicLayerFlags LayerFlags {
      get { return layerFlags; }
      set {
        if (layerFlags != value) {
          layerFlags = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.LayerFlags));
        }
      }
    }

    public Visibility Visibility {
      get { return visibility; }
      set {
        if (visibility != value) {
          // Collapsed is stored as Hidden, so the getter never returns Collapsed. Example: setting
          // Collapsed leaves Visibility equal to Hidden.
          if (value == Visibility.Collapsed) {
            value = Visibility.Hidden;
          }
          visibility = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.Visibility));
        }
      }
    }

    /// <summary>
    /// The change goes through the Opacity property, so the Opacity notification is raised before
    /// the Active one. With the default values, setting Active to false gives an Opacity of 0.5.
    /// </summary>
    public bool Active {
      get { return active; }
      set {
        if (active != value) {
          active = value;
          if (active) {
            Opacity = this.activeOpacity;
          } else {
            Opacity = this.inactiveOpacity;
          }
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.Active));
        }
      }
    }

    public double Opacity {
      get { return opacity; }
      set {
        if (opacity != value) {
          opacity = value;
          OnThisPropertyChanged(PropertySupport.ExtractPropertyName(() => this.Opacity));
        }
      }
    }

    /// <summary>
    /// Setting this neither changes Opacity nor raises a notification; the value takes effect the
    /// next time Active changes.
    /// </summary>
    public double InactiveOpacity {
      get { return inactiveOpacity; }
      set { inactiveOpacity = value; }
    }

    public double ActiveOpacity {
      get { return activeOpacity; }
      set { activeOpacity = value; }
    }

    public bool IsPersistable {
      get { return isPersistable; }
      set { isPersistable = value; }

    }

    public GraphicAnimationRenderHelper AnimationRenderHelper {
      get;
      set;
    }
    /// <summary>
    /// Goes through the virtual CloneCore so that subclasses can return their own type.
    /// </summary>
    public GraphicLayer Clone() {
      return CloneCore();
    }

    #region IVisualizeGraphicElement Members

    /// <summary>
    /// Elements are drawn in collection order, so later elements paint over earlier ones; elements
    /// without IVisualizeGraphicElement are skipped.
    /// </summary>
    public void Render(DrawingContext drawingContext, RenderContext renderContext) {
      foreach (GraphicElement element in this.Elements) {
        IVisualizeGraphicElement visualElement = element as IVisualizeGraphicElement;
        if (visualElement != null) {
          visualElement.Render(drawingContext, renderContext);
        }
      }
    }

    public void RenderAdornerLayer(DrawingContext drawingContext, RenderContext renderContext) {
    }

    /// <summary>
    /// RenderBackground is used to render layer background that should be behind all the elements that are part of a layer
    /// Use of this method is expected to render parts of a layer that should not work well as an element e.g Heat map
    /// </summary>
    /// <param name="drawingContext"></param>
    public virtual void RenderBackground(DrawingContext drawingContext) {
    }

    /// <summary>
    /// Returns a new, empty collection on every call.
    /// </summary>
    public HandleCollection GetHandles() {
      return new HandleCollection();
    }

    /// <summary>
    /// OnLayoutUpdated is used to sync any layer properties that are not part of XML persistence
    /// </summary>
    public virtual void OnLayoutUpdated() {
    }

    #endregion IVisualizeGraphicElement Members

    #region IXPersistable Members

    /// <summary>
    /// Values are read by name from the layer storage itself, so a repeated child is read again
    /// with the same value; unknown children are copied into the side storage, which is reset
    /// at the start of each load.
    /// </summary>
    public void LoadFromXml(IXStorage st) {
      if (st != null) {
        // Replacing the side storage stops unknown data from an earlier load from piling up.
        this.storage = new XStorage("tmp");
        IXStorage[] elems = st.GetElements(null);
        foreach (IXStorage elem in elems) {
          switch (elem.Name) {
            case "Usage":
              this.Usage = st.GetElementValue("Usage", usage);
              break;
            case "Visibility":
              // Text that cannot be converted keeps the current Visibility as the fallback.
              this.Visibility = PropertyConverter.GetVisibilityFromString(
                st.GetElementValue("Visibility", string.Empty), this.Visibility);
              break;
            case "Name":
              this.Name = st.GetAttributeValue("Name", name);
              break;
            case "IsProtected":
              this.IsProtected = st.GetElementValue("IsProtected", this.IsProtected);
              break;
            case "IsAnimationEnabled":
              this.IsAnimationEnabled = st.GetElementValue("IsAnimationEnabled", this.IsAnimationEnabled);
              break;
            case "AnimationDimension":
              string animationDimension = st.GetElementValue("AnimationDimension", string.Empty);
              // IsDefined on a string matches only member names, so empty text, unknown names and
              // numeric text all keep the current value.
              if (Enum.IsDefined(typeof(Zenlelio.Micro.Imaging.ImageDimension), animationDimension)) {
                this.AnimationDimension = (Zenlelio.Micro.Imaging.ImageDimension)Enum.Parse(typeof(Zenlelio.Micro.Imaging.ImageDimension), animationDimension);
              }
              break;
            case "LayerFlags":
              // Flags are stored as an integer, so combined flags survive the round trip.
              this.LayerFlags = (GraphicLayerFlags)st.GetElementValue("LayerFlags", (int)this.LayerFlags);
              break;
            case "Elements":
              // Elements are loaded into the existing collection instance.
              st.LoadElementData("Elements", this.Elements);
              break;
            default:
              // An unrecognised child is copied whole into the side storage under its own name.
              IXStorage tempElement = this.storage.AddElement(elem.Name);
              XStorageExtensions.MergeAddXmlContent(tempElement, elem);
              break;
          }
        }
      }

      // Runs even when st is null, so overrides must accept a null storage.
      LoadFromXmlCore(st);
    }

    public void SaveToXml(IXStorage st) {
      // When the element is absent, the next load keeps the layer's current Visibility.
      if (this.Visibility != default(Visibility)) {
        st.SetElementValue("Visibility", PropertyConverter.GetInvariantStringFromEnum(this.Visibility));
      }
      st.SetElementValue("Usage", this.Usage);
      if (!string.IsNullOrEmpty(name)) {
        // Name is written as an attribute rather than a child element, and is left out when empty.
        st.SetAttributeValue("Name", (object)this.Name);
      }

      st.SetElementValue("IsProtected", this.IsProtected);
      st.SetElementValue("IsAnimationEnabled", this.IsAnimationEnabled);
      // Written as the enum value; LoadFromXml parses it back by member name.
      st.SetElementValue("AnimationDimension", this.AnimationDimension);

      st.SetElementValue("LayerFlags", (int)LayerFlags);

      st.SaveElementData("Elements", Elements);

      // save all unknown data
      foreach (IXStorage sub in this.storage.GetElements(null)) {
        // Unknown children are added after all the known values.
        IXStorage tempStorage = st.AddElement(sub.Name);
        XStorageExtensions.MergeAddXmlContent(tempStorage, sub);
      }

      // Subclass data is always written last.
      SaveToXmlCore(st);
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Every property change raised through this layer passes here; only IsProtected is acted on,
    /// and elements added later do not receive the flag from this code.
    /// </summary>
    protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e) {
      base.OnPropertyChanged(e);

      string propName = e.PropertyName;
      if (propName == "IsProtected") {
        // Update isProtected flag for all graphic elements.
        foreach (GraphicElement element in this.Elements) {
          element.IsProtected = this.IsProtected;
        }
      }
    }

    /// <summary>
    /// Elements are deep-cloned through GraphicElement.Clone. The private fields are assigned
    /// directly, so the clone raises no notifications for them and pushes nothing to its elements.
    /// Active, the active and inactive opacities, AnimationRenderHelper and the unknown-data
    /// storage are not copied, so the clone starts with defaults for these.
    /// </summary>
    protected virtual GraphicLayer CloneCore() {
      GraphicLayer clone = new GraphicLayer();
      clone.Name = this.Name;
      clone.Opacity = this.Opacity;
      clone.Usage = this.Usage;
      clone.LayerFlags = this.LayerFlags;

      foreach (GraphicElement e in this.Elements) {
        clone.Elements.Add(e.Clone());
      }

      // clone private variables
      clone.isProtected = this.isProtected;
      clone.isAnimationEnabled = this.isAnimationEnabled;
      clone.animationDimension = this.animationDimension;
      clone.isAnimationAllowed = this.isAnimationAllowed;
      clone.isPersistable = this.isPersistable;
      clone.visibility = this.visibility;

      return clone;
    }

    protected virtual void LoadFromXmlCore(IXStorage st) {
    }

    protected virtual void SaveToXmlCore(IXStorage st) {
    }

    #endregion

    #region Private methods
    /// <summary>
    /// Marks each element modified and raises its Animation property change.
    /// </summary>
    private void SetElementsModified() {
      foreach (GraphicElement element in this.Elements) {
        element.SetModified();
        element.RaisePropertyChanged(PropertySupport.ExtractPropertyName(() => element.Animation));
      }
    }
    #endregion
  }
}
