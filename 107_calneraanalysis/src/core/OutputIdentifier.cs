using Newtonsoft.Json;
using calnera.analysis.xml; 

namespace calnera.analysis.core
{
  /// <summary>
  /// Base for the named outputs a step exposes on a port. ParentId links a feature to its enclosing
  /// channel feature.
  /// </summary>
  public abstract class OutputIdentifier
  {
    /// <summary>
    /// Only Id, ParentId, Name and IsActive are required; the other values default to null or
    /// false.
    /// </summary>
    protected OutputIdentifier(string id, string parentId, string name, bool isActive, string parentOperationName = null, string originalName = null, bool isOptional = false)
    {
      this.Id = id;
      this.ParentId = parentId;
      this.ParentOperationName = parentOperationName;
      this.Name = name;
      this.IsActive = isActive;
      this.OriginalName = originalName;
      this.IsOptional = isOptional;
      }

    /// <summary>
    /// Identifier of the actual channel or color managment/features descriptor
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Identifier of the parent/enclosing channel feature.
    /// </summary>
    public string ParentId { get; set; }

    /// <summary>
    /// Readable name of the feature.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Name of the operation providing the feature.
    /// </summary>
    public string ParentOperationName { get; internal set; }

    /// <summary>
    /// Original name of the feature (for backwards compatibility).
    /// </summary>
    public string OriginalName { get; internal set; }

    /// <summary>
    /// State defining if the feature is optional.
    /// </summary>
    public bool IsOptional { get; internal set; }

    /// <summary>
    /// State defining if the feature is actually used downstream.
    /// </summary>
    public bool IsActive { get; set; }
  }

  /// <summary>
  /// Serialized through its own converter, so added properties are not written or read unless the
  /// converter handles them.
  /// </summary>
  [JsonConverter(typeof(ChannelOutputIdentifierJsonConverter))] // attribute automatically add converter
  public class ChannelOutputIdentifier : OutputIdentifier
  {
    public ChannelOutputIdentifier(string id, string parentId, string name, bool isActive, calnera.ImageAbstraction.ColorGradient gradient = null, string parentOperationName = null, string originalName = null, bool isOptional = false) :
      base(id, parentId, name, isActive, parentOperationName, originalName, isOptional)
    {
      this.Gradient = gradient;
    }

    /// <summary>
    /// LUT which defines how to convert the current channel to an RGB image.
    /// </summary>
    public calnera.ImageAbstraction.ColorGradient Gradient { get; set; }
  }

  /// <summary>
  /// Serialized through its own converter, so added properties are not written or read unless the
  /// converter handles them.
  /// </summary>
  [JsonConverter(typeof(ObjectTagOutputIdentifierJsonConverter))] // attribute automatically add converter
  public class ObjectTagOutputIdentifier : OutputIdentifier
  {
    /// <summary>
    /// supportedColorModes may be left null, so readers of SupportedColorModes must allow for null.
    /// </summary>
    public ObjectTagOutputIdentifier(string id, string parentId, string name, bool isActive, ColorMode colorMode, System.Drawing.Color customColor, ColorMode[] supportedColorModes = null, string parentOperationName = null, string originalName = null, bool isOptional = false) :
      base(id, parentId, name, isActive, parentOperationName, originalName, isOptional)
    {
      this.ColorMode = colorMode;
      this.CustomColor = customColor;
      this.SupportedColorModes = supportedColorModes;
    }

    /// <summary>
    /// Allowed color modes for the current feature.
    /// </summary>
    public ColorMode[] SupportedColorModes { get; internal set; }

    /// <summary>
    /// How should the objects be colored?
    /// </summary>
    public ColorMode ColorMode { get; set; }

    /// <summary>
    /// Objects color
    /// </summary>
    public System.Drawing.Color CustomColor { get; set; }
  }
}
