/*
 * Defines two wire-format messages for a 3D viewer: a clipping plane with position, color, render
 * mode, on/off switches, two angles and a normal axis, and an iso surface with channel, threshold,
 * timepoint, visibility and color. Parsing enters through MergeFrom(CodedInputStream) into
 * InternalMergeFrom. Writing goes through WriteTo into InternalWriteTo, and CalculateSize must
 * predict the same byte count. Fields at their default (false, zero, null or the first enum
 * member) are skipped when writing, hashing and merging, so a default and an absent field look
 * alike. Unrecognised tags are kept and written back out.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace calnera.vision.remote.v1 {

  #region Messages

  /// <summary>
  /// A description of a three dimenisonal clipping plane.
  /// </summary>
  public sealed partial class ClippingDescription : pb::IMessage<ClippingDescription>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser that builds each result from a fresh empty instance; being static and
    /// readonly, it is created once per type.
    /// </summary>
    private static readonly pb::MessageParser<ClippingDescription> _parser = new pb::MessageParser<ClippingDescription>(() => new ClippingDescription());
    /// <summary>
    /// Holds tags the parser did not recognise; it stays null until the first unknown tag arrives,
    /// and each method below checks for null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<ClippingDescription> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 ties this class to the first message type in the file descriptor, so the message
      // order in the schema and these indexes must stay in step.
      get { return global::calnera.vision.remote.v1.Viewer3DReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public ClippingDescription() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public ClippingDescription(ClippingDescription other) : this() {
      // Sub-messages are cloned rather than shared, so later edits to the copy's Position or Color
      // leave the source untouched; a null source field stays null.
      position_ = other.position_ != null ? other.position_.Clone() : null;
      // Enums, bools and floats are value types, so plain assignment already copies them.
      renderMode_ = other.renderMode_;
      color_ = other.color_ != null ? other.color_.Clone() : null;
      isEnabled_ = other.isEnabled_;
      isOutlineVisible_ = other.isOutlineVisible_;
      clipNormal_ = other.clipNormal_;
      clipCounterNormal_ = other.clipCounterNormal_;
      applyClippingToVolumeRendering_ = other.applyClippingToVolumeRendering_;
      angle1_ = other.angle1_;
      angle2_ = other.angle2_;
      dimension_ = other.dimension_;
      // Unknown fields are cloned as well, so the copy writes the same unrecognised data as the
      // source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public ClippingDescription Clone() {
      return new ClippingDescription(this);
    }

    /// <summary>Field number for the "position" field.</summary>
    public const int PositionFieldNumber = 1;
    /// <summary>
    /// Null means the position is absent; it is then neither written nor counted in the hash.
    /// </summary>
    private calnera.vision.remote.v1.Vector3 position_;
    /// <summary>
    /// The position relative to an axis parallel to the clipping plane.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public calnera.vision.remote.v1.Vector3 Position {
      get { return position_; }
      set {
        // There is no null check: assigning null clears the field, and MergeFrom and the parser
        // create an empty Vector3 again when they next need one.
        position_ = value;
      }
    }

    /// <summary>Field number for the "render_mode" field.</summary>
    public const int RenderModeFieldNumber = 2;
    /// <summary>
    /// SliceRenderMode.None is the default, so a message carrying None writes no bytes for this
    /// field and cannot be told apart from one that never set it.
    /// </summary>
    private calnera.vision.remote.v1.SliceRenderMode renderMode_ = calnera.vision.remote.v1.SliceRenderMode.None;
    /// <summary>
    /// Only shows a slice of the volume if set to anything but `NONE`, where the volume is cut at the clipping plane.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public calnera.vision.remote.v1.SliceRenderMode RenderMode {
      get { return renderMode_; }
      set {
        renderMode_ = value;
      }
    }

    /// <summary>Field number for the "color" field.</summary>
    public const int ColorFieldNumber = 3;
    private calnera.vision.remote.v1.Color3 color_;
    /// <summary>
    /// The color the volume is cut with if 'render_mode' is not 'None'.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public calnera.vision.remote.v1.Color3 Color {
      get { return color_; }
      set {
        // Assigning null here drops the color from the output, just as for Position.
        color_ = value;
      }
    }

    /// <summary>Field number for the "is_enabled" field.</summary>
    public const int IsEnabledFieldNumber = 4;
    /// <summary>
    /// Like the other bools in this class, false is the default and is never written, hashed or
    /// merged, so merging cannot switch a true flag back off.
    /// </summary>
    private bool isEnabled_;
    /// <summary>
    /// If set to 'true', the volume is cut at the clipping plane.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool IsEnabled {
      get { return isEnabled_; }
      set {
        isEnabled_ = value;
      }
    }

    /// <summary>Field number for the "is_outline_visible" field.</summary>
    public const int IsOutlineVisibleFieldNumber = 5;
    private bool isOutlineVisible_;
    /// <summary>
    /// If set to 'true' displays a white outline around the clipping plane.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool IsOutlineVisible {
      get { return isOutlineVisible_; }
      set {
        isOutlineVisible_ = value;
      }
    }

    /// <summary>Field number for the "clip_normal" field.</summary>
    public const int ClipNormalFieldNumber = 6;
    private bool clipNormal_;
    /// <summary>
    /// If set to 'true' cuts the volume normal to the clipping plane.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool ClipNormal {
      get { return clipNormal_; }
      set {
        clipNormal_ = value;
      }
    }

    /// <summary>Field number for the "clip_counter_normal" field.</summary>
    public const int ClipCounterNormalFieldNumber = 7;
    private bool clipCounterNormal_;
    /// <summary>
    /// If set to 'true' cuts the volume normal to the inverse clipping plane.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool ClipCounterNormal {
      get { return clipCounterNormal_; }
      set {
        clipCounterNormal_ = value;
      }
    }

    /// <summary>Field number for the "apply_clipping_to_volume_rendering" field.</summary>
    public const int ApplyClippingToVolumeRenderingFieldNumber = 8;
    private bool applyClippingToVolumeRendering_;
    /// <summary>
    /// If set to 'true' applies the clipping plane to volume rendering.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool ApplyClippingToVolumeRendering {
      get { return applyClippingToVolumeRendering_; }
      set {
        applyClippingToVolumeRendering_ = value;
      }
    }

    /// <summary>Field number for the "angle1" field.</summary>
    public const int Angle1FieldNumber = 9;
    /// <summary>
    /// Angles travel as four fixed bytes; 0 counts as unset, so a zero angle is never written and
    /// never overwrites a target during a merge.
    /// </summary>
    private float angle1_;
    /// <summary>
    /// The rotation around the major normal axis.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public float Angle1 {
      get { return angle1_; }
      set {
        angle1_ = value;
      }
    }

    /// <summary>Field number for the "angle2" field.</summary>
    public const int Angle2FieldNumber = 10;
    private float angle2_;
    /// <summary>
    /// The rotation around the minor normal axis.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public float Angle2 {
      get { return angle2_; }
      set {
        angle2_ = value;
      }
    }

    /// <summary>Field number for the "dimension" field.</summary>
    public const int DimensionFieldNumber = 11;
    /// <summary>
    /// X is the default axis, so a plane normal to X sends nothing for this field and relies on the
    /// reader's default.
    /// </summary>
    private calnera.vision.remote.v1.OrthogonalDimension dimension_ = calnera.vision.remote.v1.OrthogonalDimension.X;
    /// <summary>
    /// The dimension to which the clipping plane is normal.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public calnera.vision.remote.v1.OrthogonalDimension Dimension {
      get { return dimension_; }
      set {
        dimension_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // The 'as' cast turns any argument that is not a ClippingDescription into null, which the
      // typed overload answers with false.
      return Equals(other as ClippingDescription);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(ClippingDescription other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals handles null on either side and otherwise defers to the sub-message's own
      // value equality, so two separately built but equal positions compare equal.
      if (!object.Equals(Position, other.Position)) return false;
      if (RenderMode != other.RenderMode) return false;
      if (!object.Equals(Color, other.Color)) return false;
      if (IsEnabled != other.IsEnabled) return false;
      if (IsOutlineVisible != other.IsOutlineVisible) return false;
      if (ClipNormal != other.ClipNormal) return false;
      if (ClipCounterNormal != other.ClipCounterNormal) return false;
      if (ApplyClippingToVolumeRendering != other.ApplyClippingToVolumeRendering) return false;
      // Floats are compared by bit pattern, so NaN equals a NaN with the same bits while 0.0 and
      // -0.0 differ.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Angle1, other.Angle1)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Angle2, other.Angle2)) return false;
      if (Dimension != other.Dimension) return false;
      // Unknown fields take part in equality, so two messages with identical known fields still
      // differ if only one carried extra unrecognised data.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each non-default field, so messages that are equal field by field
      // give equal hashes.
      int hash = 1;
      if (position_ != null) hash ^= Position.GetHashCode();
      if (RenderMode != global::calnera.vision.remote.v1.SliceRenderMode.None) hash ^= RenderMode.GetHashCode();
      if (color_ != null) hash ^= Color.GetHashCode();
      if (IsEnabled != false) hash ^= IsEnabled.GetHashCode();
      if (IsOutlineVisible != false) hash ^= IsOutlineVisible.GetHashCode();
      if (ClipNormal != false) hash ^= ClipNormal.GetHashCode();
      if (ClipCounterNormal != false) hash ^= ClipCounterNormal.GetHashCode();
      if (ApplyClippingToVolumeRendering != false) hash ^= ApplyClippingToVolumeRendering.GetHashCode();
      // Uses the same bitwise float comparer as Equals, so hashing follows the same notion of
      // float equality.
      if (Angle1 != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Angle1);
      if (Angle2 != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Angle2);
      if (Dimension != global::calnera.vision.remote.v1.OrthogonalDimension.X) hash ^= Dimension.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // Produces JSON text of the current field values, meant for logs and debugging rather than
      // for transfer.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands the stream to the buffer-based writer, which ends up in InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order and only when non-default, so a fresh
      // instance serialises to zero bytes.
      if (position_ != null) {
        // Each raw tag is the field number shifted left three bits, ORed with the wire type: 10 =
        // (1 << 3) | 2, field 1 as a length-delimited embedded message.
        output.WriteRawTag(10);
        output.WriteMessage(Position);
      }
      if (RenderMode != global::calnera.vision.remote.v1.SliceRenderMode.None) {
        // 16 = (2 << 3) | 0: field 2 as a varint, with the enum sent as its int value.
        output.WriteRawTag(16);
        output.WriteEnum((int) RenderMode);
      }
      if (color_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Color);
      }
      if (IsEnabled != false) {
        // 32 = (4 << 3) | 0: a varint holding 1 for true.
        output.WriteRawTag(32);
        output.WriteBool(IsEnabled);
      }
      if (IsOutlineVisible != false) {
        output.WriteRawTag(40);
        output.WriteBool(IsOutlineVisible);
      }
      if (ClipNormal != false) {
        output.WriteRawTag(48);
        output.WriteBool(ClipNormal);
      }
      if (ClipCounterNormal != false) {
        output.WriteRawTag(56);
        output.WriteBool(ClipCounterNormal);
      }
      if (ApplyClippingToVolumeRendering != false) {
        output.WriteRawTag(64);
        output.WriteBool(ApplyClippingToVolumeRendering);
      }
      if (Angle1 != 0F) {
        // 77 = (9 << 3) | 5: field 9 with wire type 5, a fixed 32-bit little-endian float.
        output.WriteRawTag(77);
        output.WriteFloat(Angle1);
      }
      if (Angle2 != 0F) {
        // 85 = (10 << 3) | 5: field 10 as a fixed 32-bit float.
        output.WriteRawTag(85);
        output.WriteFloat(Angle2);
      }
      if (Dimension != global::calnera.vision.remote.v1.OrthogonalDimension.X) {
        // 88 = (11 << 3) | 0: field 11 as a varint.
        output.WriteRawTag(88);
        output.WriteEnum((int) Dimension);
      }
      if (_unknownFields != null) {
        // Unrecognised data is appended after the known fields, so it reaches whoever reads the
        // message next.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // Must mirror InternalWriteTo exactly, because callers use this count for buffer sizes and
      // length prefixes; a field added to one method must be added to the other.
      int size = 0;
      if (position_ != null) {
        // Each field number here is at most 15, so each tag costs one byte; ComputeMessageSize
        // includes the nested message's length prefix.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Position);
      }
      if (RenderMode != global::calnera.vision.remote.v1.SliceRenderMode.None) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) RenderMode);
      }
      if (color_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Color);
      }
      if (IsEnabled != false) {
        // One tag byte plus one varint byte for the bool.
        size += 1 + 1;
      }
      if (IsOutlineVisible != false) {
        size += 1 + 1;
      }
      if (ClipNormal != false) {
        size += 1 + 1;
      }
      if (ClipCounterNormal != false) {
        size += 1 + 1;
      }
      if (ApplyClippingToVolumeRendering != false) {
        size += 1 + 1;
      }
      if (Angle1 != 0F) {
        // One tag byte plus four bytes for the fixed-width float; with both angles set, the
        // message grows by 10 bytes.
        size += 1 + 4;
      }
      if (Angle2 != 0F) {
        size += 1 + 4;
      }
      if (Dimension != global::calnera.vision.remote.v1.OrthogonalDimension.X) {
        // An enum value from 1 to 127 fits in one varint byte, giving 2 bytes in total; a negative
        // value takes ten.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Dimension);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(ClippingDescription other) {
      // A null source is ignored rather than throwing.
      if (other == null) {
        return;
      }
      if (other.position_ != null) {
        // An empty target is created first so the source's set sub-fields merge into it; an
        // existing target keeps whatever fields the source leaves at default.
        if (position_ == null) {
          Position = new global::calnera.vision.remote.v1.Vector3();
        }
        Position.MergeFrom(other.Position);
      }
      // Scalars are copied only when non-default in the source, so merging a message whose
      // RenderMode is None keeps this instance's current mode.
      if (other.RenderMode != global::calnera.vision.remote.v1.SliceRenderMode.None) {
        RenderMode = other.RenderMode;
      }
      if (other.color_ != null) {
        if (color_ == null) {
          Color = new global::calnera.vision.remote.v1.Color3();
        }
        Color.MergeFrom(other.Color);
      }
      // A false source flag never clears a true one; to turn a flag off, assign the property
      // directly.
      if (other.IsEnabled != false) {
        IsEnabled = other.IsEnabled;
      }
      if (other.IsOutlineVisible != false) {
        IsOutlineVisible = other.IsOutlineVisible;
      }
      if (other.ClipNormal != false) {
        ClipNormal = other.ClipNormal;
      }
      if (other.ClipCounterNormal != false) {
        ClipCounterNormal = other.ClipCounterNormal;
      }
      if (other.ApplyClippingToVolumeRendering != false) {
        ApplyClippingToVolumeRendering = other.ApplyClippingToVolumeRendering;
      }
      if (other.Angle1 != 0F) {
        Angle1 = other.Angle1;
      }
      if (other.Angle2 != 0F) {
        Angle2 = other.Angle2;
      }
      if (other.Dimension != global::calnera.vision.remote.v1.OrthogonalDimension.X) {
        Dimension = other.Dimension;
      }
      // Unknown fields from both sides are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Parsing merges into this instance, so parsing into a populated message keeps its existing
      // values wherever the input is silent.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or at the current length limit, which ends the
      // loop; for a nested message the limit is that message's length.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed, including a known field number sent with an unexpected wire
            // type, is stored as an unknown field instead of failing.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated tag 10 merges into the existing Position, so a later occurrence updates
            // only the sub-fields it carries.
            if (position_ == null) {
              Position = new global::calnera.vision.remote.v1.Vector3();
            }
            input.ReadMessage(Position);
            break;
          }
          case 16: {
            // The int is cast without a range check, so a value outside the declared members is
            // kept as a plain number and written back unchanged.
            RenderMode = (global::calnera.vision.remote.v1.SliceRenderMode) input.ReadEnum();
            break;
          }
          case 26: {
            if (color_ == null) {
              Color = new global::calnera.vision.remote.v1.Color3();
            }
            input.ReadMessage(Color);
            break;
          }
          case 32: {
            // For scalar fields the last occurrence of a tag in the input wins.
            IsEnabled = input.ReadBool();
            break;
          }
          case 40: {
            IsOutlineVisible = input.ReadBool();
            break;
          }
          case 48: {
            ClipNormal = input.ReadBool();
            break;
          }
          case 56: {
            ClipCounterNormal = input.ReadBool();
            break;
          }
          case 64: {
            ApplyClippingToVolumeRendering = input.ReadBool();
            break;
          }
          case 77: {
            // Reads four little-endian bytes as a float.
            Angle1 = input.ReadFloat();
            break;
          }
          case 85: {
            Angle2 = input.ReadFloat();
            break;
          }
          case 88: {
            Dimension = (global::calnera.vision.remote.v1.OrthogonalDimension) input.ReadEnum();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// A description of an ISO surface.
  /// </summary>
  public sealed partial class IsoSurfaceDescription : pb::IMessage<IsoSurfaceDescription>, pb::IBufferMessage {
    /// <summary>
    /// Follows the same parser pattern as ClippingDescription, building each result from a new
    /// empty instance.
    /// </summary>
    private static readonly pb::MessageParser<IsoSurfaceDescription> _parser = new pb::MessageParser<IsoSurfaceDescription>(() => new IsoSurfaceDescription());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<IsoSurfaceDescription> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 selects the second message type in the file descriptor.
      get { return global::calnera.vision.remote.v1.Viewer3DReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public IsoSurfaceDescription() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public IsoSurfaceDescription(IsoSurfaceDescription other) : this() {
      channel_ = other.channel_;
      threshold_ = other.threshold_;
      timepoint_ = other.timepoint_;
      isVisible_ = other.isVisible_;
      // Color is the only reference-type field, so it alone needs a deep copy.
      color_ = other.color_ != null ? other.color_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public IsoSurfaceDescription Clone() {
      return new IsoSurfaceDescription(this);
    }

    /// <summary>Field number for the "channel" field.</summary>
    public const int ChannelFieldNumber = 1;
    /// <summary>
    /// Zero is the default and is never written, so channel 0 arrives as an absent field and is
    /// restored by the reader's default.
    /// </summary>
    private int channel_;
    /// <summary>
    /// The channel whose data is used to create the ISO surface
    /// if there are multiple surfaces it indicates the priority or z order with the top most surface with channel 0
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Channel {
      get { return channel_; }
      set {
        channel_ = value;
      }
    }

    /// <summary>Field number for the "threshold" field.</summary>
    public const int ThresholdFieldNumber = 2;
    /// <summary>
    /// A threshold of exactly 0 is not written, and the reader's default of 0 restores it.
    /// </summary>
    private float threshold_;
    /// <summary>
    /// The threshold used to determine whether a pixel is part of the ISO surface.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public float Threshold {
      get { return threshold_; }
      set {
        threshold_ = value;
      }
    }

    /// <summary>Field number for the "timepoint" field.</summary>
    public const int TimepointFieldNumber = 3;
    /// <summary>
    /// Encoded as an int32 varint, so small non-negative timepoints are cheap while negative ones
    /// take ten bytes.
    /// </summary>
    private int timepoint_;
    /// <summary>
    /// The timepoint of the ISO surface.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Timepoint {
      get { return timepoint_; }
      set {
        timepoint_ = value;
      }
    }

    /// <summary>Field number for the "is_visible" field.</summary>
    public const int IsVisibleFieldNumber = 4;
    /// <summary>
    /// False is the default, so merging cannot hide a surface that is visible; set IsVisible
    /// directly to hide it.
    /// </summary>
    private bool isVisible_;
    /// <summary>
    /// A boolean indicating whether to show the ISO surface or to hide it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool IsVisible {
      get { return isVisible_; }
      set {
        isVisible_ = value;
      }
    }

    /// <summary>Field number for the "color" field.</summary>
    public const int ColorFieldNumber = 5;
    /// <summary>
    /// Null means no color was given, and the field is then neither written nor hashed.
    /// </summary>
    private calnera.vision.remote.v1.Color3 color_;
    /// <summary>
    /// The color to use to show the ISO surface.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public calnera.vision.remote.v1.Color3 Color {
      get { return color_; }
      set {
        color_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // Any argument that is not an IsoSurfaceDescription becomes null and compares unequal.
      return Equals(other as IsoSurfaceDescription);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(IsoSurfaceDescription other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Channel != other.Channel) return false;
      // The threshold is compared by bit pattern, the same way the clipping angles are.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Threshold, other.Threshold)) return false;
      if (Timepoint != other.Timepoint) return false;
      if (IsVisible != other.IsVisible) return false;
      if (!object.Equals(Color, other.Color)) return false;
      // Unrecognised data also has to match for two instances to be equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Only non-default fields contribute, which keeps the hash in line with Equals.
      if (Channel != 0) hash ^= Channel.GetHashCode();
      if (Threshold != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Threshold);
      if (Timepoint != 0) hash ^= Timepoint.GetHashCode();
      if (IsVisible != false) hash ^= IsVisible.GetHashCode();
      if (color_ != null) hash ^= Color.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // JSON text for diagnostics, not for transfer.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Channel != 0) {
        // 8 = (1 << 3) | 0: field 1 as a varint.
        output.WriteRawTag(8);
        output.WriteInt32(Channel);
      }
      if (Threshold != 0F) {
        // 21 = (2 << 3) | 5: field 2 as a fixed 32-bit float.
        output.WriteRawTag(21);
        output.WriteFloat(Threshold);
      }
      if (Timepoint != 0) {
        // 24 = (3 << 3) | 0: field 3 as a varint.
        output.WriteRawTag(24);
        output.WriteInt32(Timepoint);
      }
      if (IsVisible != false) {
        output.WriteRawTag(32);
        output.WriteBool(IsVisible);
      }
      if (color_ != null) {
        // 42 = (5 << 3) | 2: field 5 as a length-delimited Color message.
        output.WriteRawTag(42);
        output.WriteMessage(Color);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // For example, Channel 3, Threshold 0.5 and IsVisible true give (1+1) + (1+4) + (1+1) = 9
      // bytes, matching what InternalWriteTo emits.
      int size = 0;
      if (Channel != 0) {
        // ComputeInt32Size gives 1 byte for 0 to 127 and 10 bytes for any negative value, because
        // negatives are sign-extended to 64 bits.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Channel);
      }
      if (Threshold != 0F) {
        size += 1 + 4;
      }
      if (Timepoint != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Timepoint);
      }
      if (IsVisible != false) {
        size += 1 + 1;
      }
      if (color_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Color);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(IsoSurfaceDescription other) {
      if (other == null) {
        return;
      }
      // Non-default source scalars overwrite, and defaults in the source leave this instance
      // unchanged.
      if (other.Channel != 0) {
        Channel = other.Channel;
      }
      if (other.Threshold != 0F) {
        Threshold = other.Threshold;
      }
      if (other.Timepoint != 0) {
        Timepoint = other.Timepoint;
      }
      if (other.IsVisible != false) {
        IsVisible = other.IsVisible;
      }
      if (other.color_ != null) {
        // The source color merges into an existing Color, so fields set here but unset in the
        // source survive.
        if (color_ == null) {
          Color = new global::calnera.vision.remote.v1.Color3();
        }
        Color.MergeFrom(other.Color);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // The loop runs until ReadTag reports the end of input with 0.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Unlisted tags are kept as unknown fields so they are written back out later.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            Channel = input.ReadInt32();
            break;
          }
          case 21: {
            Threshold = input.ReadFloat();
            break;
          }
          case 24: {
            // If timepoint appears more than once, the last value read wins.
            Timepoint = input.ReadInt32();
            break;
          }
          case 32: {
            IsVisible = input.ReadBool();
            break;
          }
          case 42: {
            // Color is created on first use, and then the nested bytes are merged into it.
            if (color_ == null) {
              Color = new global::calnera.vision.remote.v1.Color3();
            }
            input.ReadMessage(Color);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
