/*
 * Defines two protobuf request messages for a 2D viewer service: SetPlaneRequest carries an int32
 * plane and an optional DocumentReference, and SetViewportRequest carries an optional Rect
 * viewport and the same optional reference. Serialization goes from WriteTo through
 * CodedOutputStream.WriteRawMessage into each class's InternalWriteTo. Parsing goes from
 * MergeFrom(CodedInputStream) through ReadRawMessage into InternalMergeFrom, which dispatches on
 * wire tags and keeps any unrecognised tags in an UnknownFieldSet so they survive a round trip.
 * Fields holding their default (zero or null) are skipped when writing, sizing and hashing.
 * Descriptor resolves each class by its position in Viewer2DServiceReflection's message list.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace calnera.vision.remote.v1 {

  public sealed class SetPlaneRequest : pb::IMessage<SetPlaneRequest>, pb::IBufferMessage {

    /// <summary>
    /// A single static parser is shared by all callers; its factory builds an empty message that
    /// parsing then fills in.
    /// </summary>
    private static readonly pb::MessageParser<SetPlaneRequest> _parser = new pb::MessageParser<SetPlaneRequest>(() => new SetPlaneRequest());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<SetPlaneRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Position 0 in the reflection descriptor's message list, so this class must stay the first
      // message type registered there.
      get { return global::calnera.vision.remote.v1.Viewer2DServiceReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetPlaneRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetPlaneRequest(SetPlaneRequest other) : this() {
      // The plane is an int and is copied by value, while the target document is cloned so the
      // copy never shares a mutable sub-message with the source; unknown fields are cloned as
      // well.
      plane_ = other.plane_;
      targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetPlaneRequest Clone() {
      return new SetPlaneRequest(this);
    }

    /// <summary>Field number for the "plane" field.</summary>
    public const int PlaneFieldNumber = 1;
    /// <summary>
    /// In proto3 semantics a plane of 0 is indistinguishable from "not set": it is not written, not
    /// counted in the size, not mixed into the hash, and not merged.
    /// </summary>
    private int plane_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Plane {
      get { return plane_; }
      set {
        plane_ = value;
      }
    }

    /// <summary>Field number for the "target_document" field.</summary>
    public const int TargetDocumentFieldNumber = 2;
    /// <summary>
    /// A null reference means the field is absent on the wire; the non-null checks throughout the
    /// class rely on this.
    /// </summary>
    private DocumentReference targetDocument_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DocumentReference TargetDocument {
      get { return targetDocument_; }
      set {
        targetDocument_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as SetPlaneRequest);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(SetPlaneRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Plane != other.Plane) return false;
      // object.Equals tolerates null on either side and otherwise delegates to DocumentReference's
      // own value equality.
      if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
      // Unknown fields take part in equality, so two messages with identical known fields but
      // different preserved unknown data compare unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only non-default fields, which matches Equals: equal messages skip
      // the same fields and produce the same hash.
      int hash = 1;
      if (Plane != 0) hash ^= Plane.GetHashCode();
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
      if (Plane != 0) {
        // Tag 8 is (field 1 << 3) | wire type 0 (varint), written as a single byte before the
        // value.
        output.WriteRawTag(8);
        output.WriteInt32(Plane);
      }
      if (targetDocument_ != null) {
        // Tag 18 is (field 2 << 3) | wire type 2 (length-delimited); WriteMessage emits the length
        // prefix before the nested bytes.
        output.WriteRawTag(18);
        output.WriteMessage(TargetDocument);
      }
      if (_unknownFields != null) {
        // Preserved unknown fields are written after all known fields.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Plane != 0) {
        // The tag needs 1 byte because field numbers up to 15 fit in a single-byte tag. For
        // example, Plane = 5 gives 1 + 1 = 2 bytes, while any negative plane takes 1 + 10 bytes
        // because int32 varints are sign-extended.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Plane);
      }
      if (targetDocument_ != null) {
        // ComputeMessageSize already includes the varint length prefix of the nested message, so
        // only the tag byte is added here.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(TargetDocument);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(SetPlaneRequest other) {
      // Merging from null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // A zero plane in the source never overwrites this message's plane, so a merge cannot reset
      // the plane to 0.
      if (other.Plane != 0) {
        Plane = other.Plane;
      }
      if (other.targetDocument_ != null) {
        // The target sub-message is created lazily and then merged field by field, so values
        // already set here survive unless the source overrides them.
        if (targetDocument_ == null) {
          TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
        }
        TargetDocument.MergeFrom(other.TargetDocument);
      }
      // Unknown fields from both messages are combined rather than replaced.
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
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0)
      switch(tag) {
        default:
          // Any tag not matched below is stored, including known field numbers that arrive with an
          // unexpected wire type.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // If the plane appears more than once in the input, the last value read wins.
          Plane = input.ReadInt32();
          break;
        }
        case 18: {
          // Repeated occurrences of the document field merge into one instance instead of
          // replacing it, following protobuf's rule for message fields.
          if (targetDocument_ == null) {
            TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
          }
          input.ReadMessage(TargetDocument);
          break;
        }
      }
    }

  }

  public sealed class SetViewportRequest : pb::IMessage<SetViewportRequest>, pb::IBufferMessage {

    private static readonly pb::MessageParser<SetViewportRequest> _parser = new pb::MessageParser<SetViewportRequest>(() => new SetViewportRequest());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<SetViewportRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Position 1 in the same descriptor list, so this class must stay the second registered
      // message.
      get { return global::calnera.vision.remote.v1.Viewer2DServiceReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetViewportRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetViewportRequest(SetViewportRequest other) : this() {
      // Both sub-messages are cloned independently; either one may be null in the source and then
      // stays null here.
      viewport_ = other.viewport_ != null ? other.viewport_.Clone() : null;
      targetDocument_ = other.targetDocument_ != null ? other.targetDocument_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SetViewportRequest Clone() {
      return new SetViewportRequest(this);
    }

    /// <summary>Field number for the "viewport" field.</summary>
    public const int ViewportFieldNumber = 1;
    /// <summary>
    /// Null means no viewport was sent; there is no scalar default for a message-typed field.
    /// </summary>
    private global::calnera.vision.remote.v1.Rect viewport_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::calnera.vision.remote.v1.Rect Viewport {
      get { return viewport_; }
      set {
        viewport_ = value;
      }
    }

    /// <summary>Field number for the "target_document" field.</summary>
    public const int TargetDocumentFieldNumber = 2;
    private DocumentReference targetDocument_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DocumentReference TargetDocument {
      get { return targetDocument_; }
      set {
        targetDocument_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as SetViewportRequest);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(SetViewportRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Both fields are message references, so each is compared with null-tolerant object.Equals
      // rather than !=.
      if (!object.Equals(Viewport, other.Viewport)) return false;
      if (!object.Equals(TargetDocument, other.TargetDocument)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // A null viewport adds nothing to the hash, matching the null-equals-null case in Equals.
      if (viewport_ != null) hash ^= Viewport.GetHashCode();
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
      if (viewport_ != null) {
        // Tag 10 is (field 1 << 3) | wire type 2, the length-delimited form used for nested
        // messages.
        output.WriteRawTag(10);
        output.WriteMessage(Viewport);
      }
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
      if (viewport_ != null) {
        // As with the document field, one tag byte plus the prefixed nested size; an empty Rect
        // still costs 2 bytes (tag plus zero length).
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Viewport);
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
    public void MergeFrom(SetViewportRequest other) {
      if (other == null) {
        return;
      }
      if (other.viewport_ != null) {
        // The viewport is merged into an existing Rect rather than replaced, so coordinates set
        // only on this side are kept.
        if (viewport_ == null) {
          Viewport = new global::calnera.vision.remote.v1.Rect();
        }
        Viewport.MergeFrom(other.Viewport);
      }
      if (other.targetDocument_ != null) {
        if (targetDocument_ == null) {
          TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
        }
        TargetDocument.MergeFrom(other.TargetDocument);
      }
      // Runs even when neither sub-message was present, so unknown data from the source is never
      // dropped.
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
      while ((tag = input.ReadTag()) != 0)
      switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        // Case labels are full tags, not field numbers; a field-1 value sent with another wire
        // type falls through to the default branch.
        case 10: {
          if (viewport_ == null) {
            Viewport = new global::calnera.vision.remote.v1.Rect();
          }
          // ReadMessage limits reading to the length prefix, so the nested Rect parse stops at its
          // own end before control returns to this loop.
          input.ReadMessage(Viewport);
          break;
        }
        case 18: {
          if (targetDocument_ == null) {
            TargetDocument = new global::calnera.vision.remote.v1.DocumentReference();
          }
          // Mirrors the viewport case for field 2; both message fields start null and are created
          // only when their tag appears.
          input.ReadMessage(TargetDocument);
          break;
        }
      }
    }

  }

}

#endregion Designer generated code
