/*
 * Defines two protobuf message types for viewer requests: a lighting request (azimuth, elongation,
 * intensity, light mode, tone-mapping flag, target document) and a z-axis scale request (scale
 * plus target document). Writing goes from WriteTo through the stream's buffered path into
 * InternalWriteTo. CalculateSize applies the same skip rules to predict the encoded byte count.
 * Reading goes from Parser or MergeFrom(CodedInputStream) into InternalMergeFrom, a loop that
 * dispatches on wire tags and keeps unrecognised data in _unknownFields so it can be written back
 * out. Every field left at its default is skipped alike by write, size, hash and merge, so a
 * default value cannot be told apart from one never set.
 */
#pragma warning disable 0414, 1591
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace calnera.vision.remote.v1 {
  /// <summary>
  /// Sets the light as defined in the request.
  /// </summary>
  public sealed class SetLightingRequest : pb::IMessage<SetLightingRequest>, pb::IBufferMessage {
    /// <summary>
    /// Shared by all callers; its factory makes an empty request that parsing then fills, so each
    /// parse yields a new instance.
    /// </summary>
    private static readonly pb::MessageParser<SetLightingRequest> _parser = new pb::MessageParser<SetLightingRequest>(() => new SetLightingRequest());
    /// <summary>
    /// Stays null until a tag with no matching case is read; its contents are re-emitted after the
    /// known fields and count in equality, hashing and size.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<SetLightingRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 selects this message from the file descriptor's list of message types, so it must
      // match this type's position in that list or reflection and JSON output would use the wrong
      // schema.
      get { return global::calnera.vision.remote.v1.Viewer3DServiceReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetLightingRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetLightingRequest(SetLightingRequest other) : this() {
      // Scalar fields copy by value, while the nested document reference is cloned below, so
      // changing the copy's TargetDocument leaves the original untouched.
      azimuth_ = other.azimuth_;
      elongation_ = other.elongation_;
      intensity_ = other.intensity_;
      mode_ = other.mode_;
      isToneMappingEnabled_ = other.isToneMappingEnabled_;
      targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetLightingRequest Clone() {
      return new SetLightingRequest(this);
    }

    /// <summary>Field number for the "azimuth" field.</summary>
    public const int AzimuthFieldNumber = 1;
    /// <summary>
    /// No range is checked by any setter here; any double, including NaN or a negative value, is
    /// stored and sent as given.
    /// </summary>
    private double azimuth_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public double Azimuth {
      get { return azimuth_; }
      set {
        azimuth_ = value;
      }
    }

    /// <summary>Field number for the "elongation" field.</summary>
    public const int ElongationFieldNumber = 2;
    private double elongation_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public double Elongation {
      get { return elongation_; }
      set {
        elongation_ = value;
      }
    }

    /// <summary>Field number for the "intensity" field.</summary>
    public const int IntensityFieldNumber = 3;
    private double intensity_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public double Intensity {
      get { return intensity_; }
      set {
        intensity_ = value;
      }
    }

    /// <summary>Field number for the "mode" field.</summary>
    public const int ModeFieldNumber = 4;
    /// <summary>
    /// Head is handled as the default value: it is never written, hashed or merged in, so a request
    /// set to Head reads back identical to one that never set Mode.
    /// </summary>
    private global::calnera.vision.remote.v1.LightMode mode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::calnera.vision.remote.v1.LightMode Mode {
      get { return mode_; }
      set {
        mode_ = value;
      }
    }

    /// <summary>Field number for the "isToneMappingEnabled" field.</summary>
    public const int IsToneMappingEnabledFieldNumber = 5;
    private bool isToneMappingEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool IsToneMappingEnabled {
      get { return isToneMappingEnabled_; }
      set {
        isToneMappingEnabled_ = value;
      }
    }

    /// <summary>Field number for the "targetDocument" field.</summary>
    public const int TargetDocumentFieldNumber = 6;
    /// <summary>
    /// Null means no target document; assigning null clears the field so it is omitted on write.
    /// </summary>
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
      return Equals(other as SetLightingRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(SetLightingRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Doubles are compared by bit pattern instead of ==, so two NaNs with identical bits count
      // as equal while 0.0 and -0.0 do not.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Azimuth, other.Azimuth)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Elongation, other.Elongation)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Intensity, other.Intensity)) return false;
      if (Mode != other.Mode) return false;
      if (IsToneMappingEnabled != other.IsToneMappingEnabled) return false;
      // object.Equals counts two nulls as equal and otherwise defers to DocumentReference's own
      // Equals.
      if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
      // Unrecognised fields take part in equality, so two requests whose known values match but
      // whose unknown data differ are unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only fields that differ from their defaults, the same test the
      // writer uses, so equal messages always hash alike.
      int hash = 1;
      if (Azimuth != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Azimuth);
      if (Elongation != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Elongation);
      if (Intensity != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Intensity);
      if (Mode != global::calnera.vision.remote.v1.LightMode.Head) hash ^= Mode.GetHashCode();
      if (IsToneMappingEnabled != false) hash ^= IsToneMappingEnabled.GetHashCode();
      if (targetDocument_ != null) hash ^= TargetDocument.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // Produces JSON text meant for logs and debugging, not for the wire.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the stream's buffered path, which calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag byte is (field number << 3) | wire type: 9 is field 1 as a fixed 64-bit value, 17
      // field 2 and 25 field 3. A value equal to 0D, which includes -0.0, is not written at all.
      if (Azimuth != 0D) {
        output.WriteRawTag(9);
        output.WriteDouble(Azimuth);
      }
      if (Elongation != 0D) {
        output.WriteRawTag(17);
        output.WriteDouble(Elongation);
      }
      if (Intensity != 0D) {
        output.WriteRawTag(25);
        output.WriteDouble(Intensity);
      }
      if (Mode != global::calnera.vision.remote.v1.LightMode.Head) {
        // 32 is field 4 and 40 field 5, both varint; 50 is field 6 as a length-delimited nested
        // message.
        output.WriteRawTag(32);
        output.WriteEnum((int) Mode);
      }
      if (IsToneMappingEnabled != false) {
        output.WriteRawTag(40);
        output.WriteBool(IsToneMappingEnabled);
      }
      if (targetDocument_ != null) {
        output.WriteRawTag(50);
        output.WriteMessage(TargetDocument);
      }
      // Unknown fields are written last, after every known field.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // Must mirror the skip tests in InternalWriteTo exactly, because callers size buffers and
      // length prefixes from it; azimuth 1.5 with tone mapping on and all else default gives
      // (1+8)+(1+1) = 11 bytes.
      int size = 0;
      if (Azimuth != 0D) {
        size += 1 + 8;
      }
      if (Elongation != 0D) {
        size += 1 + 8;
      }
      if (Intensity != 0D) {
        size += 1 + 8;
      }
      if (Mode != global::calnera.vision.remote.v1.LightMode.Head) {
        // The varint length depends on the enum's numeric value, so it is computed rather than
        // fixed.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Mode);
      }
      if (IsToneMappingEnabled != false) {
        size += 1 + 1;
      }
      if (targetDocument_ != null) {
        // ComputeMessageSize covers the nested message's length prefix plus its own encoded bytes.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(TargetDocument);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(SetLightingRequest other) {
      // A null source leaves this request unchanged.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so merging cannot reset a field; merging Azimuth 0 into
      // a request holding 30 keeps 30.
      if (other.Azimuth != 0D) {
        Azimuth = other.Azimuth;
      }
      if (other.Elongation != 0D) {
        Elongation = other.Elongation;
      }
      if (other.Intensity != 0D) {
        Intensity = other.Intensity;
      }
      if (other.Mode != global::calnera.vision.remote.v1.LightMode.Head) {
        Mode = other.Mode;
      }
      if (other.IsToneMappingEnabled != false) {
        IsToneMappingEnabled = other.IsToneMappingEnabled;
      }
      // The nested document is merged field by field into this request's own instance, which is
      // created first if absent, so the two requests never share that object.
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
      // Fields already set stay as they are unless the input carries a new value for them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the enclosing nested message, which ends
      // the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag without a case, including a known field number arriving with another wire
            // type, is kept as an unknown field rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 9: {
            // If a field repeats in the input, the later value replaces the earlier one.
            Azimuth = input.ReadDouble();
            break;
          }
          case 17: {
            Elongation = input.ReadDouble();
            break;
          }
          case 25: {
            Intensity = input.ReadDouble();
            break;
          }
          case 32: {
            // The raw integer is cast directly, so a number with no matching LightMode name is
            // still stored and round-trips.
            Mode = (global::calnera.vision.remote.v1.LightMode) input.ReadEnum();
            break;
          }
          case 40: {
            IsToneMappingEnabled = input.ReadBool();
            break;
          }
          case 50: {
            // Repeated occurrences of field 6 merge into the same DocumentReference instead of
            // replacing it.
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
  /// Sets the scale of the z axis as defined in the request.
  /// </summary>
  public sealed class SetScaleZRequest : pb::IMessage<SetScaleZRequest>, pb::IBufferMessage {
    /// <summary>
    /// Same pattern as the lighting request: each parse starts from a fresh empty instance.
    /// </summary>
    private static readonly pb::MessageParser<SetScaleZRequest> _parser = new pb::MessageParser<SetScaleZRequest>(() => new SetScaleZRequest());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<SetScaleZRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 3 must match this message's position in the file descriptor's message list.
      get { return global::calnera.vision.remote.v1.Viewer3DServiceReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetScaleZRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetScaleZRequest(SetScaleZRequest other) : this() {
      // The document reference is deep-cloned, so the copy shares no mutable state with the
      // source.
      scaleZ_ = other.scaleZ_;
      targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetScaleZRequest Clone() {
      return new SetScaleZRequest(this);
    }

    /// <summary>Field number for the "scaleZ" field.</summary>
    public const int ScaleZFieldNumber = 1;
    /// <summary>
    /// Zero is the default and is never written, so a scale of exactly 0 looks the same on the wire
    /// as an unset one.
    /// </summary>
    private double scaleZ_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public double ScaleZ {
      get { return scaleZ_; }
      set {
        scaleZ_ = value;
      }
    }

    /// <summary>Field number for the "targetDocument" field.</summary>
    public const int TargetDocumentFieldNumber = 3;
    /// <summary>
    /// Its field number is 3, so its tag is 26 ((3 &lt;&lt; 3) | 2); data tagged as field 2 has no
    /// case below and is kept in unknown fields.
    /// </summary>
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
      return Equals(other as SetScaleZRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(SetScaleZRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Bitwise comparison, so NaN with the same bits matches and -0.0 differs from 0.0.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ScaleZ, other.ScaleZ)) return false;
      if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Default-valued fields are left out, matching the writer, so equal requests hash alike.
      if (ScaleZ != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ScaleZ);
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
      // Tag 9 is field 1 with the fixed 64-bit wire type, followed by the 8-byte double.
      if (ScaleZ != 0D) {
        output.WriteRawTag(9);
        output.WriteDouble(ScaleZ);
      }
      if (targetDocument_ != null) {
        output.WriteRawTag(26);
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
      // ScaleZ 2.0 with a target whose encoded body is 10 bytes gives (1+8) + 1 + (1+10) = 21, the
      // one-byte length prefix fitting because 10 is below 128.
      if (ScaleZ != 0D) {
        size += 1 + 8;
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
    public void MergeFrom(SetScaleZRequest other) {
      if (other == null) {
        return;
      }
      // A zero scale in the source cannot clear a non-zero scale here.
      if (other.ScaleZ != 0D) {
        ScaleZ = other.ScaleZ;
      }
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
      // Reads through InternalMergeFrom below, adding to the current field values rather than
      // starting from scratch.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Unmatched tags are preserved, not discarded, and are written back on the next write.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 9: {
            ScaleZ = input.ReadDouble();
            break;
          }
          // Tag 26 is field 3, length-delimited; repeats merge into the existing document
          // reference.
          case 26: {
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

}

#endregion Designer generated code
