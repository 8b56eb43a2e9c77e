/*
 * Defines request messages for a remote viewer interface and the descriptor that describes them,
 * each request carrying a DocumentReference target plus at most one setting such as an RGB merge
 * mode or a list of channel descriptions. The static reflection class decodes an embedded
 * descriptor once, links it to the descriptors of the document and viewer definitions, and binds
 * each message class to its parser and property names. Each message class reads and writes the
 * protobuf binary wire format through IBufferMessage, computes its size before writing, merges
 * field by field, and keeps fields it does not recognise so they survive a round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace calnera.vision.remote.v1 {

/// <summary>
/// Holds the file descriptor; each message class's Descriptor property indexes into its
/// MessageTypes list by position, so the order of the type infos below must match those indices.
/// </summary>
public static class ViewerServiceReflection {
  #region Descriptor
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  /// <summary>
  /// Assigned once in the static constructor, so reading Descriptor always gives the fully built
  /// descriptor.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// Runs the first time the class is used; touching the dependency Descriptor properties in the
  /// array below runs their static constructors first, so the dependencies exist before this
  /// descriptor links to them.
  /// </summary>
  static ViewerServiceReflection() {
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "ChNWaWV3ZXJTZXJ2aWNlLnByb3RvEhdhcml2aXMudmlzaW9uLnJlbW90ZS52",
          "MRoVRG9jdW1lbnRTZXJ2aWNlLnByb3RvGhZCYXNlVHlwZXMvVmlld2VyLnBy",
          "b3RvIlYKEFNldEFjdGl2ZVJlcXVlc3QSQgoOVGFyZ2V0RG9jdW1lbnQYASAB",
          "KAsyKi5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5Eb2N1bWVudFJlZmVyZW5j",
          "ZSKRAQoWU2V0UkdCTWVyZ2VNb2RlUmVxdWVzdBIzCgRNb2RlGAEgASgOMiUu",
          "YXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuUkdCTWVyZ2VNb2RlEkIKDlRhcmdl",
          "dERvY3VtZW50GAIgASgLMiouYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuRG9j",
          "dW1lbnRSZWZlcmVuY2UioAEKG1NldENoYW5uZWxQcm9wZXJ0aWVzUmVxdWVz",
          "dBI9CghDaGFubmVscxgBIAMoCzIrLmFyaXZpcy52aXNpb24ucmVtb3RlLnYx",
          "LkNoYW5uZWxEZXNjcmlwdGlvbhJCCg5UYXJnZXREb2N1bWVudBgCIAEoCzIq",
          "LmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLkRvY3VtZW50UmVmZXJlbmNlImwK",
          "E1NldFRpbWVwb2ludFJlcXVlc3QSEQoJVGltZXBvaW50GAEgASgFEkIKDlRh",
          "cmdldERvY3VtZW50GAIgASgLMiouYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEu",
          "RG9jdW1lbnRSZWZlcmVuY2UiYgoOU2V0Wm9vbVJlcXVlc3QSDAoEWm9vbRgB",
          "IAEoAhJCCg5UYXJnZXREb2N1bWVudBgCIAEoCzIqLmFyaXZpcy52aXNpb24u",
          "cmVtb3RlLnYxLkRvY3VtZW50UmVmZXJlbmNlQhqqAhdhcml2aXMudmlzaW9u",
          "LnJlbW90ZS52MWIGcHJvdG8z"));
    // The dependency array lets field types declared elsewhere, such as DocumentReference and
    // ChannelDescription, resolve by name; each type info pairs a CLR type and its parser with
    // property names listed in field order for reflection.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::calnera.vision.remote.v1.DocumentServiceReflection.Descriptor, global::calnera.vision.remote.v1.ViewerReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetActiveRequest), global::calnera.vision.remote.v1.SetActiveRequest.Parser, new[]{ "TargetDocument" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetRGBMergeModeRequest), global::calnera.vision.remote.v1.SetRGBMergeModeRequest.Parser, new[]{ "Mode", "TargetDocument" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetChannelPropertiesRequest), global::calnera.vision.remote.v1.SetChannelPropertiesRequest.Parser, new[]{ "Channels", "TargetDocument" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetTimepointRequest), global::calnera.vision.remote.v1.SetTimepointRequest.Parser, new[]{ "Timepoint", "TargetDocument" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetZoomRequest), global::calnera.vision.remote.v1.SetZoomRequest.Parser, new[]{ "Zoom", "TargetDocument" }, null, null, null, null)
        }));
  }
  #endregion
}

#region Messages
/// <summary>
/// A single optional field, the target document as field 1; an unset target stays null rather than
/// becoming an empty message.
/// </summary>
public sealed class SetActiveRequest : pb::IMessage<SetActiveRequest>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<SetActiveRequest> _parser = new pb::MessageParser<SetActiveRequest>(() => new SetActiveRequest());
  /// <summary>
  /// Collects fields read from the wire that this class does not know, so WriteTo can write them
  /// back unchanged; stays null until such a field turns up.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  public const int TargetDocumentFieldNumber = 1;
  private global::calnera.vision.remote.v1.DocumentReference targetDocument_;
  public static pb::MessageParser<SetActiveRequest> Parser { get { return _parser; } }
  public static pbr::MessageDescriptor Descriptor {
    // Index 0 matches this type's place in the type info list of the reflection class.
    get { return global::calnera.vision.remote.v1.ViewerServiceReflection.Descriptor.MessageTypes[0]; }
  }
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }
  public SetActiveRequest() {}
  /// <summary>
  /// Deep copy: the target document is cloned, not shared, so changing the copy's target does not
  /// touch the source.
  /// </summary>
  public SetActiveRequest(SetActiveRequest other) : this() {
    targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }
  public SetActiveRequest Clone() { return new SetActiveRequest(this); }
  public global::calnera.vision.remote.v1.DocumentReference TargetDocument {
    get { return targetDocument_; }
    set {
      targetDocument_ = value;
    }
  }
  public override bool Equals(object other) { return Equals(other as SetActiveRequest); }
  /// <summary>
  /// Value equality over the target and the unknown fields; object.Equals treats two null targets
  /// as equal and a null against a set one as unequal.
  /// </summary>
  public bool Equals(SetActiveRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
    return object.Equals(_unknownFields, other._unknownFields);
  }
  public override int GetHashCode() {
    // Starts at 1 and XORs in each set part, so two requests that differ only in an unset target
    // still match Equals and hash alike.
    int hash = 1;
    if (targetDocument_ != null) hash ^= TargetDocument.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  /// <summary>
  /// Writes fields in field-number order and unknown fields last; a null target writes nothing, so
  /// an empty request encodes as zero bytes.
  /// </summary>
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (targetDocument_ != null) {
      // Tag 10 is field 1 with wire type 2 (length-delimited): (1 << 3) | 2 = 10.
      output.WriteRawTag(10);
      output.WriteMessage(TargetDocument);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }
  public int CalculateSize() {
    int size = 0;
    if (targetDocument_ != null) {
      // One byte for the tag plus the length prefix and body; for a 5-byte target,
      // ComputeMessageSize gives 1 + 5 = 6, so this adds 7.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TargetDocument);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }
  /// <summary>
  /// Protobuf merge rules: a null other is ignored, and a set target is merged field by field into
  /// the existing target, or into a fresh one if none exists, instead of replacing it.
  /// </summary>
  public void MergeFrom(SetActiveRequest other) {
    if (other == null) {
      return;
    }
    if (other.targetDocument_ != null) {
      if (targetDocument_ == null) {
        TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
      }
      TargetDocument.MergeFrom(other.TargetDocument);
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  /// <summary>
  /// Parses fields in any order; if tag 10 appears more than once, every occurrence merges into the
  /// same TargetDocument, because it is only created when still null.
  /// </summary>
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of this message's bytes, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Unknown tags are skipped over but stored, not dropped, so newer fields survive a parse
          // and rewrite.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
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
/// Field 1 is an RGBMergeMode enum and field 2 the target document; the enum's default Min is
/// treated as unset throughout.
/// </summary>
public sealed class SetRGBMergeModeRequest : pb::IMessage<SetRGBMergeModeRequest>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<SetRGBMergeModeRequest> _parser = new pb::MessageParser<SetRGBMergeModeRequest>(() => new SetRGBMergeModeRequest());
  private pb::UnknownFieldSet _unknownFields;
  public const int ModeFieldNumber = 1;
  /// <summary>
  /// Starts at Min; hashing, writing, sizing and merging all skip Min, so Min is never written to
  /// the wire and a message with no mode field parses as Min.
  /// </summary>
  private global::calnera.vision.remote.v1.RGBMergeMode mode_ = global::calnera.vision.remote.v1.RGBMergeMode.Min;
  public const int TargetDocumentFieldNumber = 2;
  private global::calnera.vision.remote.v1.DocumentReference targetDocument_;
  public static pb::MessageParser<SetRGBMergeModeRequest> Parser { get { return _parser; } }
  public static pbr::MessageDescriptor Descriptor {
    get { return global::calnera.vision.remote.v1.ViewerServiceReflection.Descriptor.MessageTypes[1]; }
  }
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }
  public SetRGBMergeModeRequest() {}
  /// <summary>
  /// The enum is copied by value and the target cloned, so the copy shares no mutable state with
  /// the source.
  /// </summary>
  public SetRGBMergeModeRequest(SetRGBMergeModeRequest other) : this() {
    mode_ = other.mode_;
    targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }
  public SetRGBMergeModeRequest Clone() { return new SetRGBMergeModeRequest(this); }
  public global::calnera.vision.remote.v1.RGBMergeMode Mode {
    get { return mode_; }
    set {
      mode_ = value;
    }
  }
  public global::calnera.vision.remote.v1.DocumentReference TargetDocument {
    get { return targetDocument_; }
    set {
      targetDocument_ = value;
    }
  }
  public override bool Equals(object other) { return Equals(other as SetRGBMergeModeRequest); }
  public bool Equals(SetRGBMergeModeRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Enum values compare directly; Min and an absent field are the same thing, since Min is never
    // written.
    if (Mode != other.Mode) return false;
    if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
    return object.Equals(_unknownFields, other._unknownFields);
  }
  public override int GetHashCode() {
    int hash = 1;
    // Leaving Min out of the hash keeps it consistent with Equals, where Min counts as unset.
    if (Mode != global::calnera.vision.remote.v1.RGBMergeMode.Min) hash ^= Mode.GetHashCode();
    if (targetDocument_ != null) hash ^= TargetDocument.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Tag 8 is field 1 with wire type 0 (varint): (1 << 3) | 0 = 8; the enum is written as its
    // integer value.
    if (Mode != global::calnera.vision.remote.v1.RGBMergeMode.Min) {
      output.WriteRawTag(8);
      output.WriteEnum((int) Mode);
    }
    if (targetDocument_ != null) {
      // Tag 18 is field 2, length-delimited: (2 << 3) | 2 = 18.
      output.WriteRawTag(18);
      output.WriteMessage(TargetDocument);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }
  public int CalculateSize() {
    int size = 0;
    // Must skip Min exactly as InternalWriteTo does, or the computed size would not match the
    // bytes written.
    if (Mode != global::calnera.vision.remote.v1.RGBMergeMode.Min) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Mode);
    }
    if (targetDocument_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TargetDocument);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }
  public void MergeFrom(SetRGBMergeModeRequest other) {
    if (other == null) {
      return;
    }
    // Because Min is skipped, merging a source whose mode is Min never resets a mode already set
    // here; only a non-Min mode overwrites.
    if (other.Mode != global::calnera.vision.remote.v1.RGBMergeMode.Min) {
      Mode = other.Mode;
    }
    if (other.targetDocument_ != null) {
      if (targetDocument_ == null) {
        TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
      }
      TargetDocument.MergeFrom(other.TargetDocument);
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // The integer read is cast straight to the enum, so values with no named member are kept
          // as plain numbers, not rejected; a later tag 8 overwrites an earlier one.
          Mode = (global::calnera.vision.remote.v1.RGBMergeMode) input.ReadEnum();
          break;
        }
        case 18: {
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
/// Field 1 is a repeated list of channel descriptions and field 2 the target document; the list is
/// never null, only empty.
/// </summary>
public sealed class SetChannelPropertiesRequest : pb::IMessage<SetChannelPropertiesRequest>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<SetChannelPropertiesRequest> _parser = new pb::MessageParser<SetChannelPropertiesRequest>(() => new SetChannelPropertiesRequest());
  private pb::UnknownFieldSet _unknownFields;
  public const int ChannelsFieldNumber = 1;
  /// <summary>
  /// The codec pairs tag 10 with the ChannelDescription parser, so every list element is written
  /// and read as its own length-delimited field 1 entry.
  /// </summary>
  private static readonly pb::FieldCodec<global::calnera.vision.remote.v1.ChannelDescription> _repeated_channels_codec
      = pb::FieldCodec.ForMessage(10, global::calnera.vision.remote.v1.ChannelDescription.Parser);
  /// <summary>
  /// Readonly with no setter on Channels, so callers change the list's contents but cannot replace
  /// the list; only the copy constructor assigns it.
  /// </summary>
  private readonly pbc::RepeatedField<global::calnera.vision.remote.v1.ChannelDescription> channels_ = new pbc::RepeatedField<global::calnera.vision.remote.v1.ChannelDescription>();
  public const int TargetDocumentFieldNumber = 2;
  private global::calnera.vision.remote.v1.DocumentReference targetDocument_;
  public static pb::MessageParser<SetChannelPropertiesRequest> Parser { get { return _parser; } }
  public static pbr::MessageDescriptor Descriptor {
    get { return global::calnera.vision.remote.v1.ViewerServiceReflection.Descriptor.MessageTypes[2]; }
  }
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }
  public SetChannelPropertiesRequest() {}
  public SetChannelPropertiesRequest(SetChannelPropertiesRequest other) : this() {
    // Clones the list, so adding to or removing from the copy's list leaves the source's list as
    // it was.
    channels_ = other.channels_.Clone();
    targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }
  public SetChannelPropertiesRequest Clone() { return new SetChannelPropertiesRequest(this); }
  public pbc::RepeatedField<global::calnera.vision.remote.v1.ChannelDescription> Channels {
    get { return channels_; }
  }
  public global::calnera.vision.remote.v1.DocumentReference TargetDocument {
    get { return targetDocument_; }
    set {
      targetDocument_ = value;
    }
  }
  public override bool Equals(object other) { return Equals(other as SetChannelPropertiesRequest); }
  public bool Equals(SetChannelPropertiesRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // List equality compares element by element in order, so the same channels in a different
    // order are not equal.
    if(!channels_.Equals(other.channels_)) return false;
    if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
    return object.Equals(_unknownFields, other._unknownFields);
  }
  public override int GetHashCode() {
    int hash = 1;
    // Hashed unconditionally, since an empty list is still a valid value, unlike the null target.
    hash ^= channels_.GetHashCode();
    if (targetDocument_ != null) hash ^= TargetDocument.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Writes one tag 10 entry per element in list order; an empty list writes no bytes.
    channels_.WriteTo(ref output, _repeated_channels_codec);
    if (targetDocument_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(TargetDocument);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }
  public int CalculateSize() {
    int size = 0;
    // Sums tag, length prefix and body for each element, using the same codec as the write, so the
    // size matches the bytes written.
    size += channels_.CalculateSize(_repeated_channels_codec);
    if (targetDocument_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TargetDocument);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }
  public void MergeFrom(SetChannelPropertiesRequest other) {
    if (other == null) {
      return;
    }
    // Repeated fields merge by appending: merging a request with two channels into one with three
    // leaves five, with the source's entries last.
    channels_.Add(other.channels_);
    if (other.targetDocument_ != null) {
      if (targetDocument_ == null) {
        TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
      }
      TargetDocument.MergeFrom(other.TargetDocument);
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // Each tag 10 entry appends one parsed ChannelDescription, so repeated entries build up
          // the list in wire order, and the list is never cleared first.
          channels_.AddEntriesFrom(ref input, _repeated_channels_codec);
          break;
        }
        case 18: {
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

#endregion
