/*
 * Defines two protocol buffer messages for a remote 3D viewer: SetCameraRequest holds camera
 * vectors, a model transform and center, a perspective distortion value and a target document, and
 * SetClippingRequest holds a list of clipping descriptions and a target document. Each type reads
 * tagged fields in InternalMergeFrom and writes them in InternalWriteTo, and CalculateSize has to
 * predict exactly the bytes that InternalWriteTo produces. A message field counts as present when
 * it is non-null, and a float counts as present when it is non-zero. Fields the type does not
 * recognise are kept and written back out. Clone and the copy constructor make deep copies, and
 * MergeFrom layers one message onto another.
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
/// Camera request made of five Vector3 fields, a Matrix4x4, another Vector3, a float and a
/// DocumentReference. A null message field means absent. The float is absent when it equals zero,
/// so a receiver cannot tell an explicit 0 from an unset value.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
public sealed class SetCameraRequest : pb::IMessage<SetCameraRequest>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared parser whose factory gives each parse a fresh, empty SetCameraRequest, which
  /// InternalMergeFrom then fills.
  /// </summary>
  private static readonly pb::MessageParser<SetCameraRequest> _parser = new pb::MessageParser<SetCameraRequest>(() => new SetCameraRequest());
  /// <summary>
  /// Stays null until parsing or merging meets a tag this type does not recognise. Those bytes are
  /// then kept and written out again, so a round trip does not drop them.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<SetCameraRequest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 0 selects this message from the file descriptor's message list, so it must match this
    // type's position there. SetClippingRequest uses index 1.
    get { return global::calnera.vision.remote.v1.Viewer3DServiceReflection.Descriptor.MessageTypes[0]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public SetCameraRequest() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public SetCameraRequest(SetCameraRequest other) : this() {
    // Each sub-message is cloned rather than shared, so editing the copy's Position never changes
    // the source. A null source field stays null in the copy.
    position_ = other.position_ != null ? other.position_.Clone() : null;
    lookAt_ = other.lookAt_ != null ? other.lookAt_.Clone() : null;
    up_ = other.up_ != null ? other.up_.Clone() : null;
    right_ = other.right_ != null ? other.right_.Clone() : null;
    front_ = other.front_ != null ? other.front_.Clone() : null;
    modelTransform_ = other.modelTransform_ != null ? other.modelTransform_.Clone() : null;
    modelCenter_ = other.modelCenter_ != null ? other.modelCenter_.Clone() : null;
    // The float is a value type, so plain assignment already copies it.
    perspectiveDistortion_ = other.perspectiveDistortion_;
    targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
    // Copies the preserved unknown fields, so the clone writes out the same extra bytes as its
    // source.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public SetCameraRequest Clone() {
    return new SetCameraRequest(this);
  }

  /// <summary>Field number for the "position" field.</summary>
  public const int PositionFieldNumber = 1;
  private global::calnera.vision.remote.v1.Vector3 position_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.Vector3 Position {
    get { return position_; }
    set {
      // There is no null check: assigning null clears the field, and InternalWriteTo and
      // CalculateSize then skip it.
      position_ = value;
    }
  }

  /// <summary>Field number for the "look_at" field.</summary>
  public const int LookAtFieldNumber = 2;
  private global::calnera.vision.remote.v1.Vector3 lookAt_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.Vector3 LookAt {
    get { return lookAt_; }
    set {
      lookAt_ = value;
    }
  }

  /// <summary>Field number for the "up" field.</summary>
  public const int UpFieldNumber = 3;
  private global::calnera.vision.remote.v1.Vector3 up_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.Vector3 Up {
    get { return up_; }
    set {
      up_ = value;
    }
  }

  /// <summary>Field number for the "right" field.</summary>
  public const int RightFieldNumber = 4;
  private global::calnera.vision.remote.v1.Vector3 right_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.Vector3 Right {
    get { return right_; }
    set {
      right_ = value;
    }
  }

  /// <summary>Field number for the "front" field.</summary>
  public const int FrontFieldNumber = 5;
  private global::calnera.vision.remote.v1.Vector3 front_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.Vector3 Front {
    get { return front_; }
    set {
      front_ = value;
    }
  }

  /// <summary>Field number for the "model_transform" field.</summary>
  public const int ModelTransformFieldNumber = 6;
  /// <summary>
  /// The single Matrix4x4 field; it is cloned, merged, compared and sized the same way as the
  /// Vector3 fields.
  /// </summary>
  private global::calnera.vision.remote.v1.Matrix4x4 modelTransform_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.Matrix4x4 ModelTransform {
    get { return modelTransform_; }
    set {
      modelTransform_ = value;
    }
  }

  /// <summary>Field number for the "model_center" field.</summary>
  public const int ModelCenterFieldNumber = 7;
  private global::calnera.vision.remote.v1.Vector3 modelCenter_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.Vector3 ModelCenter {
    get { return modelCenter_; }
    set {
      modelCenter_ = value;
    }
  }

  /// <summary>Field number for the "perspective_distortion" field.</summary>
  public const int PerspectiveDistortionFieldNumber = 8;
  /// <summary>
  /// Scalar with no separate presence flag: 0 is both the default and the "not set" marker, so it
  /// is never written while it is zero.
  /// </summary>
  private float perspectiveDistortion_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public float PerspectiveDistortion {
    get { return perspectiveDistortion_; }
    set {
      perspectiveDistortion_ = value;
    }
  }

  /// <summary>Field number for the "target_document" field.</summary>
  public const int TargetDocumentFieldNumber = 9;
  private global::calnera.vision.remote.v1.DocumentReference targetDocument_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.DocumentReference TargetDocument {
    get { return targetDocument_; }
    set {
      targetDocument_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    // The as-cast yields null for any object that is not a SetCameraRequest, and the typed
    // overload returns false for null.
    return Equals(other as SetCameraRequest);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(SetCameraRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // object.Equals treats two nulls as equal and otherwise calls the sub-message's own Equals, so
    // the comparison is by field contents, not by reference.
    if (!object.Equals(Position, other.Position)) return false;
    if (!object.Equals(LookAt, other.LookAt)) return false;
    if (!object.Equals(Up, other.Up)) return false;
    if (!object.Equals(Right, other.Right)) return false;
    if (!object.Equals(Front, other.Front)) return false;
    if (!object.Equals(ModelTransform, other.ModelTransform)) return false;
    if (!object.Equals(ModelCenter, other.ModelCenter)) return false;
    // Compares the float bit for bit. NaN equals NaN when the bit patterns match, and 0.0 and -0.0
    // compare unequal even though == treats them as equal.
    if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PerspectiveDistortion, other.PerspectiveDistortion)) return false;
    if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
    // Unknown fields take part as well, so two messages with identical known fields but different
    // unrecognised bytes are unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each present field. Absent fields add nothing, so an
    // empty message with no unknown fields hashes to 1.
    int hash = 1;
    if (position_ != null) hash ^= Position.GetHashCode();
    if (lookAt_ != null) hash ^= LookAt.GetHashCode();
    if (up_ != null) hash ^= Up.GetHashCode();
    if (right_ != null) hash ^= Right.GetHashCode();
    if (front_ != null) hash ^= Front.GetHashCode();
    if (modelTransform_ != null) hash ^= ModelTransform.GetHashCode();
    if (modelCenter_ != null) hash ^= ModelCenter.GetHashCode();
    // Skips the float when it equals 0F, matching the presence test used when writing.
    if (PerspectiveDistortion != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PerspectiveDistortion);
    if (targetDocument_ != null) hash ^= TargetDocument.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    // Produces diagnostic JSON text for logs and debugging, not a wire encoding.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Goes through the buffer-based writer, which calls InternalWriteTo below.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Fields are written in ascending field-number order. Each tag is (field number << 3) | wire
    // type; for example, position is field 1 with the length-delimited type 2, so its tag is 8 + 2
    // = 10.
    if (position_ != null) {
      output.WriteRawTag(10);
      // WriteMessage puts the sub-message's length, as a varint, before its bytes so that a reader
      // knows where it ends.
      output.WriteMessage(Position);
    }
    if (lookAt_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(LookAt);
    }
    if (up_ != null) {
      output.WriteRawTag(26);
      output.WriteMessage(Up);
    }
    if (right_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(Right);
    }
    if (front_ != null) {
      output.WriteRawTag(42);
      output.WriteMessage(Front);
    }
    if (modelTransform_ != null) {
      output.WriteRawTag(50);
      output.WriteMessage(ModelTransform);
    }
    if (modelCenter_ != null) {
      output.WriteRawTag(58);
      output.WriteMessage(ModelCenter);
    }
    // Must use the same 0F test as CalculateSize. If the two disagreed, the length prefix an
    // enclosing message computes would not match the bytes written.
    if (PerspectiveDistortion != 0F) {
      // Tag 69 is field 8 with wire type 5 (fixed 32-bit): 8 << 3 = 64, plus 5.
      output.WriteRawTag(69);
      output.WriteFloat(PerspectiveDistortion);
    }
    if (targetDocument_ != null) {
      // Tag 74 is field 9, length-delimited: 9 << 3 = 72, plus 2.
      output.WriteRawTag(74);
      output.WriteMessage(TargetDocument);
    }
    if (_unknownFields != null) {
      // Unrecognised fields are appended after all known ones, whatever position they had in the
      // input.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    // Enclosing messages rely on this value for their length prefix, so it must equal the byte
    // count InternalWriteTo emits.
    int size = 0;
    if (position_ != null) {
      // Counts one tag byte, since every tag here is below 128 and so fits in one varint byte,
      // plus ComputeMessageSize, which covers the length prefix and the body.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Position);
    }
    if (lookAt_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(LookAt);
    }
    if (up_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Up);
    }
    if (right_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Right);
    }
    if (front_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Front);
    }
    if (modelTransform_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ModelTransform);
    }
    if (modelCenter_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ModelCenter);
    }
    if (PerspectiveDistortion != 0F) {
      // One tag byte plus four fixed bytes for the float, whatever its value.
      size += 1 + 4;
    }
    if (targetDocument_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TargetDocument);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(SetCameraRequest other) {
    // Merging null does nothing; it is not an error.
    if (other == null) {
      return;
    }
    if (other.position_ != null) {
      // Sub-messages merge recursively. An absent local field is first created empty, then the
      // source's set fields are laid over it, so fields set only locally survive.
      if (position_ == null) {
        Position = new global::calnera.vision.remote.v1.Vector3();
      }
      Position.MergeFrom(other.Position);
    }
    if (other.lookAt_ != null) {
      if (lookAt_ == null) {
        LookAt = new global::calnera.vision.remote.v1.Vector3();
      }
      LookAt.MergeFrom(other.LookAt);
    }
    if (other.up_ != null) {
      if (up_ == null) {
        Up = new global::calnera.vision.remote.v1.Vector3();
      }
      Up.MergeFrom(other.Up);
    }
    if (other.right_ != null) {
      if (right_ == null) {
        Right = new global::calnera.vision.remote.v1.Vector3();
      }
      Right.MergeFrom(other.Right);
    }
    if (other.front_ != null) {
      if (front_ == null) {
        Front = new global::calnera.vision.remote.v1.Vector3();
      }
      Front.MergeFrom(other.Front);
    }
    if (other.modelTransform_ != null) {
      if (modelTransform_ == null) {
        ModelTransform = new global::calnera.vision.remote.v1.Matrix4x4();
      }
      ModelTransform.MergeFrom(other.ModelTransform);
    }
    if (other.modelCenter_ != null) {
      if (modelCenter_ == null) {
        ModelCenter = new global::calnera.vision.remote.v1.Vector3();
      }
      ModelCenter.MergeFrom(other.ModelCenter);
    }
    // Only a non-zero source value overwrites, so a merge can never reset PerspectiveDistortion to
    // 0. For example, a local value of 1.5 merged with a source of 0 stays 1.5, and merged with a
    // source of 2.0 becomes 2.0.
    if (other.PerspectiveDistortion != 0F) {
      PerspectiveDistortion = other.PerspectiveDistortion;
    }
    if (other.targetDocument_ != null) {
      if (targetDocument_ == null) {
        TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
      }
      TargetDocument.MergeFrom(other.TargetDocument);
    }
    // Combines the unknown fields of both messages.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Goes through the ParseContext-based reader, which calls InternalMergeFrom.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or at the end of the current length-limited
    // sub-message, and that ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Any tag not listed below is stored rather than rejected. This includes a known field
          // number sent with an unexpected wire type, because the tag value then differs.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // If the same field appears more than once, the later occurrence is read into the
          // existing instance, so the occurrences merge rather than replace each other.
          if (position_ == null) {
            Position = new global::calnera.vision.remote.v1.Vector3();
          }
          input.ReadMessage(Position);
          break;
        }
        case 18: {
          if (lookAt_ == null) {
            LookAt = new global::calnera.vision.remote.v1.Vector3();
          }
          input.ReadMessage(LookAt);
          break;
        }
        case 26: {
          if (up_ == null) {
            Up = new global::calnera.vision.remote.v1.Vector3();
          }
          input.ReadMessage(Up);
          break;
        }
        case 34: {
          if (right_ == null) {
            Right = new global::calnera.vision.remote.v1.Vector3();
          }
          input.ReadMessage(Right);
          break;
        }
        case 42: {
          if (front_ == null) {
            Front = new global::calnera.vision.remote.v1.Vector3();
          }
          input.ReadMessage(Front);
          break;
        }
        case 50: {
          if (modelTransform_ == null) {
            ModelTransform = new global::calnera.vision.remote.v1.Matrix4x4();
          }
          input.ReadMessage(ModelTransform);
          break;
        }
        case 58: {
          if (modelCenter_ == null) {
            ModelCenter = new global::calnera.vision.remote.v1.Vector3();
          }
          input.ReadMessage(ModelCenter);
          break;
        }
        case 69: {
          // A repeated float tag simply overwrites, so the last value read wins.
          PerspectiveDistortion = input.ReadFloat();
          break;
        }
        case 74: {
          if (targetDocument_ == null) {
            TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
          }
          input.ReadMessage(TargetDocument);
          break;
        }
      }
    }
  }
}

/// <summary>
/// Request carrying zero or more clipping descriptions and an optional document reference; a null
/// reference is left off the wire.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
public sealed class SetClippingRequest : pb::IMessage<SetClippingRequest>
    , pb::IBufferMessage
{
  /// <summary>
  /// Same parser pattern as SetCameraRequest: each parse starts from a fresh, empty instance.
  /// </summary>
  private static readonly pb::MessageParser<SetClippingRequest> _parser = new pb::MessageParser<SetClippingRequest>(() => new SetClippingRequest());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<SetClippingRequest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 1 is this message's position in the file descriptor's message list.
    get { return global::calnera.vision.remote.v1.Viewer3DServiceReflection.Descriptor.MessageTypes[1]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public SetClippingRequest() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public SetClippingRequest(SetClippingRequest other) : this() {
    // The list is cloned rather than shared, so adding to the copy's ClippingPlanes leaves the
    // source untouched.
    clippingPlanes_ = other.clippingPlanes_.Clone();
    targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public SetClippingRequest Clone() {
    return new SetClippingRequest(this);
  }

  /// <summary>Field number for the "clipping_planes" field.</summary>
  public const int ClippingPlanesFieldNumber = 1;
  /// <summary>
  /// Codec for the repeated field. Each element is written as its own tag-10 entry (field 1,
  /// length-delimited), and Parser builds each element when reading.
  /// </summary>
  private static readonly pb::FieldCodec<global::calnera.vision.remote.v1.ClippingDescription> _repeated_clippingPlanes_codec
      = pb::FieldCodec.ForMessage(10, global::calnera.vision.remote.v1.ClippingDescription.Parser);
  /// <summary>
  /// Readonly and never null. The property has no setter, so callers change the list in place
  /// through its own methods such as Add and Clear.
  /// </summary>
  private readonly pbc::RepeatedField<global::calnera.vision.remote.v1.ClippingDescription> clippingPlanes_ = new pbc::RepeatedField<global::calnera.vision.remote.v1.ClippingDescription>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::RepeatedField<global::calnera.vision.remote.v1.ClippingDescription> ClippingPlanes {
      get { return clippingPlanes_; }
  }

  /// <summary>Field number for the "target_document" field.</summary>
  public const int TargetDocumentFieldNumber = 2;
  private global::calnera.vision.remote.v1.DocumentReference targetDocument_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::calnera.vision.remote.v1.DocumentReference TargetDocument {
    get { return targetDocument_; }
    set {
      targetDocument_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as SetClippingRequest);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(SetClippingRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // RepeatedField.Equals compares the count and then each element in order, so the same planes
    // in a different order make the messages unequal.
    if(!clippingPlanes_.Equals(other.clippingPlanes_)) return false;
    if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Hashed without a null test because the list always exists; an empty list still contributes
    // its own hash.
    hash ^= clippingPlanes_.GetHashCode();
    if (targetDocument_ != null) hash ^= TargetDocument.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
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
    // Writes one tagged entry per element, so an empty list writes nothing.
    clippingPlanes_.WriteTo(ref output, _repeated_clippingPlanes_codec);
    if (targetDocument_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(TargetDocument);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    // Sums tag byte, length prefix and body over all elements, using the same codec that writing
    // uses.
    size += clippingPlanes_.CalculateSize(_repeated_clippingPlanes_codec);
    if (targetDocument_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TargetDocument);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(SetClippingRequest other) {
    if (other == null) {
      return;
    }
    // Appends the source's planes after the local ones with no de-duplication. For example, 2
    // local planes plus 3 source planes gives 5.
    clippingPlanes_.Add(other.clippingPlanes_);
    if (other.targetDocument_ != null) {
      if (targetDocument_ == null) {
        TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
      }
      TargetDocument.MergeFrom(other.TargetDocument);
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
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // Each tag-10 occurrence adds its element, so planes spread across the input build up in
          // the order they arrive.
          clippingPlanes_.AddEntriesFrom(ref input, _repeated_clippingPlanes_codec);
          break;
        }
        case 18: {
          // As with the camera request, a repeated document reference is merged into the existing
          // instance instead of replacing it.
          if (targetDocument_ == null) {
            TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
          }
          input.ReadMessage(TargetDocument);
          break;
        }
      }
    }
  }
}

#endregion

}

#endregion Designer generated code
