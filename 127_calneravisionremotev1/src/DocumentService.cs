/*
 * Defines protobuf message types for a document service. A static reflection holder builds one
 * file descriptor from an embedded serialized schema, and each message class reads its own
 * descriptor from that holder by index. DocumentInfo pairs an optional DocumentReference with a
 * repeated list of ScopeInfo entries, and DocumentReference carries a single file path string.
 * Each message writes itself through InternalWriteTo, measures itself with CalculateSize and
 * parses through InternalMergeFrom by switching on wire tags. Unrecognized fields are kept in an
 * UnknownFieldSet so they survive a parse followed by a re-write.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace calnera.vision.remote.v1 {

  /// <summary>Holder for reflection information generated from DocumentService.proto</summary>
  public static partial class DocumentServiceReflection {

    #region Descriptor
    /// <summary>File descriptor for DocumentService.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the descriptor assigned by the static constructor, which the runtime runs before
      // the first access to any static member of this class.
      get { return descriptor; }
    }
    /// <summary>
    /// Set once in the static constructor and only read afterwards, so every message class shares
    /// the same descriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Decodes the embedded schema and links it to the Empty and Timestamp well-known descriptors
    /// it depends on; if that linking fails, the type initializer throws and every later use of
    /// this class fails too.
    /// </summary>
    static DocumentServiceReflection() {
      // The string pieces are joined into one Base64 text before decoding, so the split points
      // carry no meaning; only the joined text must stay a valid serialized schema.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChVEb2N1bWVudFNlcnZpY2UucHJvdG8SF2FyaXZpcy52aXNpb24ucmVtb3Rl",
            "LnYxGhtnb29nbGUvcHJvdG9idWYvZW1wdHkucHJvdG8aH2dvb2dsZS9wcm90",
            "b2J1Zi90aW1lc3RhbXAucHJvdG8igAEKDERvY3VtZW50SW5mbxI8CghEb2N1",
            "bWVudBgBIAEoCzIqLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLkRvY3VtZW50",
            "UmVmZXJlbmNlEjIKBlNjb3BlcxgCIAMoCzIiLmFyaXZpcy52aXNpb24ucmVt",
            "b3RlLnYxLlNjb3BlSW5mbyIlChFEb2N1bWVudFJlZmVyZW5jZRIQCghGaWxl",
            "UGF0aBgBIAEoCSJMChBEb2N1bWVudEluZm9MaXN0EjgKCURvY3VtZW50cxgB",
            "IAMoCzIlLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLkRvY3VtZW50SW5mbyKA",
            "AgoJU2NvcGVJbmZvEgwKBE5hbWUYASABKAkSCgoCSWQYAiABKAkSDQoFU2l6",
            "ZVgYAyABKAESDQoFU2l6ZVkYBCABKAESDQoFU2l6ZVoYBSABKAESEgoKVGlt",
            "ZXBvaW50cxgGIAEoBRIOCgZQbGFuZXMYByABKAUSEAoIQ2hhbm5lbHMYCCAB",
            "KAUSDQoFV2lkdGgYCSABKAUSDgoGSGVpZ2h0GAogASgFEg8KB1hPZmZzZXQY",
            "CyABKAUSDwoHWU9mZnNldBgMIAEoBRI1CglQaXhlbFR5cGUYDSABKA4yIi5h",
            "cml2aXMudmlzaW9uLnJlbW90ZS52MS5QaXhlbFR5cGUiRwoVSW1wb3J0RG9j",
            "dW1lbnRSZXF1ZXN0EhYKDlNvdXJjZUZpbGVQYXRoGAEgASgJEhYKDlRhcmdl",
            "dEZpbGVQYXRoGAIgASgJIrYBCg1Eb2N1bWVudEV2ZW50EjwKCERvY3VtZW50",
            "GAEgASgLMiouYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuRG9jdW1lbnRSZWZl",
            "cmVuY2USPQoJRXZlbnRUeXBlGAIgASgOMiouYXJpdmlzLnZpc2lvbi5yZW1v",
            "dGUudjEuRG9jdW1lbnRFdmVudFR5cGUSKAoEVGltZRgDIAEoCzIaLmdvb2ds",
            "ZS5wcm90b2J1Zi5UaW1lc3RhbXAiMAoSQ1pJU3VwcG9ydFJlc3BvbnNlEhoK",
            "ElN1cHBvcnRzTmF0aXZlT3BlbhgBIAEoCCpRCglQaXhlbFR5cGUSCQoFVUlu",
            "dDgQABIKCgZVSW50MTYQARIKCgZVSW50MzIQAhILCgdGbG9hdDMyEAMSFAoH",
            "SW52YWxpZBD///////////8BKoMBChFEb2N1bWVudEV2ZW50VHlwZRILCgdV",
            "bmtub3duEAASEgoORG9jdW1lbnRPcGVuZWQQARISCg5Eb2N1bWVudENsb3Nl",
            "ZBACEhEKDUltcG9ydFN0YXJ0ZWQQBBISCg5JbXBvcnRDYW5jZWxlZBAIEhIK",
            "DkltcG9ydEZpbmlzaGVkEBAy7wQKD0RvY3VtZW50U2VydmljZRJSChFHZXRB",
            "Y3RpdmVEb2N1bWVudBIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRolLmFyaXZp",
            "cy52aXNpb24ucmVtb3RlLnYxLkRvY3VtZW50SW5mbxJYChNHZXRBbGxPcGVu",
            "RG9jdW1lbnRzEhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5GikuYXJpdmlzLnZp",
            "c2lvbi5yZW1vdGUudjEuRG9jdW1lbnRJbmZvTGlzdBJSCgxPcGVuRG9jdW1l",
            "bnQSKi5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5Eb2N1bWVudFJlZmVyZW5j",
            "ZRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJYCg5JbXBvcnREb2N1bWVudBIu",
            "LmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLkltcG9ydERvY3VtZW50UmVxdWVz",
            "dBoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJUChNDcmVhdGVFbXRweURvY3Vt",
            "ZW50EiUuYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuRG9jdW1lbnRJbmZvGhYu",
            "Z29vZ2xlLnByb3RvYnVmLkVtcHR5ElIKDkdldEV2ZW50U3RyZWFtEhYuZ29v",
            "Z2xlLnByb3RvYnVmLkVtcHR5GiYuYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEu",
            "RG9jdW1lbnRFdmVudDABElYKD1N1cHBvcnRzT3BlbkNaSRIWLmdvb2dsZS5w",
            "cm90b2J1Zi5FbXB0eRorLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLkNaSVN1",
            "cHBvcnRSZXNwb25zZUIdgAEBqgIXYXJpdmlzLnZpc2lvbi5yZW1vdGUudjFi",
            "BnByb3RvMw=="));
      // Binds the decoded schema to CLR types: two enums and seven message classes, each with its
      // parser and property names. The entries must line up with the message order in the schema,
      // because each class's Descriptor property looks itself up by position in MessageTypes.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::calnera.vision.remote.v1.PixelType), typeof(global::calnera.vision.remote.v1.DocumentEventType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.DocumentInfo), global::calnera.vision.remote.v1.DocumentInfo.Parser, new[]{ "Document", "Scopes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.DocumentReference), global::calnera.vision.remote.v1.DocumentReference.Parser, new[]{ "FilePath" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.DocumentInfoList), global::calnera.vision.remote.v1.DocumentInfoList.Parser, new[]{ "Documents" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.ScopeInfo), global::calnera.vision.remote.v1.ScopeInfo.Parser, new[]{ "Name", "Id", "SizeX", "SizeY", "SizeZ", "Timepoints", "Planes", "Channels", "Width", "Height", "XOffset", "YOffset", "PixelType" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.ImportDocumentRequest), global::calnera.vision.remote.v1.ImportDocumentRequest.Parser, new[]{ "SourceFilePath", "TargetFilePath" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.DocumentEvent), global::calnera.vision.remote.v1.DocumentEvent.Parser, new[]{ "Document", "EventType", "Time" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.CZISupportResponse), global::calnera.vision.remote.v1.CZISupportResponse.Parser, new[]{ "SupportsNativeOpen" }, null, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public sealed partial class DocumentInfo : pb::IMessage<DocumentInfo>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The factory makes an empty instance that parsing then fills, so a parse result starts from
    /// default field values.
    /// </summary>
    private static readonly pb::MessageParser<DocumentInfo> _parser = new pb::MessageParser<DocumentInfo>(() => new DocumentInfo());
    /// <summary>
    /// Stays null until an unrecognized tag is parsed or merged in, which is why every user of it
    /// checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<DocumentInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 is this message's position in the schema, matching the first message entry
      // registered in the static constructor.
      get { return global::calnera.vision.remote.v1.DocumentServiceReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Partial hook with no shown body; if nothing implements it, the constructor's call to it is
    /// dropped at build time.
    /// </summary>
    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DocumentInfo() {
      OnConstruction();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DocumentInfo(DocumentInfo other) : this() {
      // Deep copy: the nested reference is cloned so that edits to the copy leave the source
      // untouched, and a null stays null.
      document_ = other.document_ != null ? other.document_.Clone() : null;
      // RepeatedField.Clone clones each message element as well, so the copy's scopes are
      // independent objects.
      scopes_ = other.scopes_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DocumentInfo Clone() {
      return new DocumentInfo(this);
    }

    /// <summary>Field number for the "Document" field.</summary>
    public const int DocumentFieldNumber = 1;
    /// <summary>
    /// Null means the field is absent; writing, sizing and hashing all skip it in that case.
    /// </summary>
    private global::calnera.vision.remote.v1.DocumentReference document_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::calnera.vision.remote.v1.DocumentReference Document {
      get { return document_; }
      set {
        // Unlike string fields, no null check is made here, so assigning null clears the field.
        document_ = value;
      }
    }

    /// <summary>Field number for the "Scopes" field.</summary>
    public const int ScopesFieldNumber = 2;
    /// <summary>
    /// Tag 18 is field number 2 shifted left by three bits, ORed with wire type 2
    /// (length-delimited), so each scope is written as its own length-prefixed entry.
    /// </summary>
    private static readonly pb::FieldCodec<global::calnera.vision.remote.v1.ScopeInfo> _repeated_scopes_codec
        = pb::FieldCodec.ForMessage(18, global::calnera.vision.remote.v1.ScopeInfo.Parser);
    /// <summary>
    /// Readonly, so the Scopes property always exposes this same list: callers can add or remove
    /// entries but cannot replace the list.
    /// </summary>
    private readonly pbc::RepeatedField<global::calnera.vision.remote.v1.ScopeInfo> scopes_ = new pbc::RepeatedField<global::calnera.vision.remote.v1.ScopeInfo>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public pbc::RepeatedField<global::calnera.vision.remote.v1.ScopeInfo> Scopes {
      get { return scopes_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // The as-cast yields null for any other type, which the typed overload turns into false.
      return Equals(other as DocumentInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(DocumentInfo other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and a single null as unequal, and otherwise
      // compares the two references by value.
      if (!object.Equals(Document, other.Document)) return false;
      // Scopes must match element by element and in the same order.
      if(!scopes_.Equals(other.scopes_)) return false;
      // Unknown fields are compared too, so two messages with equal known fields but different
      // unrecognized data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts from 1 and XORs in the hash of each field that is present; an absent Document adds
      // nothing.
      int hash = 1;
      if (document_ != null) hash ^= Document.GetHashCode();
      hash ^= scopes_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // Produces a JSON rendering meant for debugging output, not for wire exchange.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes into InternalWriteTo through the buffer-based write path.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 10 is field 1 with wire type 2; WriteMessage writes the nested message's length before
      // its bytes.
      if (document_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Document);
      }
      // Each scope is written with tag 18; an empty list writes no bytes.
      scopes_.WriteTo(ref output, _repeated_scopes_codec);
      // Unknown fields are written after the known fields, so unrecognized data read earlier is
      // passed on unchanged.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // Must agree with InternalWriteTo byte for byte. For example, a Document whose own size is 5
      // bytes adds 1 tag byte plus 1 length byte plus 5, which is 7.
      int size = 0;
      if (document_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Document);
      }
      size += scopes_.CalculateSize(_repeated_scopes_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(DocumentInfo other) {
      // Merging from null leaves this message unchanged.
      if (other == null) {
        return;
      }
      // The nested message is merged field by field rather than replaced; an empty target is
      // created first when none exists.
      if (other.document_ != null) {
        if (document_ == null) {
          Document = new global::calnera.vision.remote.v1.DocumentReference();
        }
        Document.MergeFrom(other.Document);
      }
      // Scopes are appended, not replaced: merging a message with two scopes into one that holds
      // one scope leaves three.
      scopes_.Add(other.scopes_);
      // Unknown fields from both messages are combined rather than overwritten.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom, so the parsed data merges into whatever values
      // this instance already holds.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag not matched below, including a known field number with an unexpected wire
            // type, is kept as an unknown field rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // A repeated occurrence of field 1 merges into the same Document instead of replacing
          // it.
          case 10: {
            if (document_ == null) {
              Document = new global::calnera.vision.remote.v1.DocumentReference();
            }
            input.ReadMessage(Document);
            break;
          }
          case 18: {
            // Adds one ScopeInfo for each tag 18 read, keeping them in input order.
            scopes_.AddEntriesFrom(ref input, _repeated_scopes_codec);
            break;
          }
        }
      }
    }

  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public sealed partial class DocumentReference : pb::IMessage<DocumentReference>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Each parse starts from a new instance whose FilePath is the empty string.
    /// </summary>
    private static readonly pb::MessageParser<DocumentReference> _parser = new pb::MessageParser<DocumentReference>(() => new DocumentReference());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<DocumentReference> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 matches the second message entry registered in the static constructor.
      get { return global::calnera.vision.remote.v1.DocumentServiceReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DocumentReference() {
      OnConstruction();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DocumentReference(DocumentReference other) : this() {
      // Strings are immutable, so copying the reference gives an independent copy.
      filePath_ = other.filePath_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DocumentReference Clone() {
      return new DocumentReference(this);
    }

    /// <summary>Field number for the "FilePath" field.</summary>
    public const int FilePathFieldNumber = 1;
    /// <summary>
    /// Defaults to the empty string rather than null; the empty string counts as the field being
    /// unset.
    /// </summary>
    private string filePath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string FilePath {
      get { return filePath_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, so FilePath is never null.
        filePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DocumentReference);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(DocumentReference other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The != operator compares the two strings ordinally, so paths that differ only in case are
      // unequal.
      if (FilePath != other.FilePath) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // An empty path adds nothing to the hash, which matches how it is treated as absent.
      if (FilePath.Length != 0) hash ^= FilePath.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // An empty path is not written at all, so after a round trip it reads back as the empty
      // string.
      if (FilePath.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(FilePath);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (FilePath.Length != 0) {
        // One tag byte plus the length prefix and the UTF-8 bytes; for example, the path "ab"
        // costs 1 + 1 + 2 = 4 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FilePath);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(DocumentReference other) {
      if (other == null) {
        return;
      }
      // Only a non-empty path overwrites the current one, so merging cannot clear a path that is
      // already set.
      if (other.FilePath.Length != 0) {
        FilePath = other.FilePath;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If field 1 occurs more than once, the last value read wins.
            FilePath = input.ReadString();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
