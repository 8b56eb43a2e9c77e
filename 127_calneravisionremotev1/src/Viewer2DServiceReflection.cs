/*
 * Builds the protobuf file descriptor for Viewer2dService.proto once and exposes it through
 * Descriptor. The static constructor decodes the embedded base64 text, links the result to four
 * dependency descriptors, and registers two generated message classes with their parsers and
 * property names. This registration lets reflection-based protobuf code map descriptor fields to
 * C# properties.
 */
#region Designer generated code

using System;
using System.IO;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace calnera.vision.remote.v1 {

  /// <summary>Holder for reflection information generated from Viewer2dService.proto</summary>
  public static class Viewer2DServiceReflection {

    #region Descriptor
    /// <summary>File descriptor for Viewer2dService.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field filled by the static constructor, which the runtime runs before this
      // getter is first used. If that constructor threw, the getter raises
      // TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Written only by the static constructor, so every caller shares the same descriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs at most once per application domain, on first access to any member of this class.
    /// </summary>
    static Viewer2DServiceReflection() {
      // The serialized descriptor is stored as chunked base64 text and joined with string.Concat
      // before decoding. The chunking only shapes the source layout and does not change the
      // decoded bytes.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChVWaWV3ZXIyZFNlcnZpY2UucHJvdG8SF2FyaXZpcy52aXNpb24ucmVtb3Rl",
            "LnYxGhtnb29nbGUvcHJvdG9idWYvZW1wdHkucHJvdG8aE1ZpZXdlclNlcnZp",
            "Y2UucHJvdG8aFURvY3VtZW50U2VydmljZS5wcm90bxoYQmFzZVR5cGVzL051",
            "bWVyaWNzLnByb3RvImQKD1NldFBsYW5lUmVxdWVzdBINCgVQbGFuZRgBIAEo",
            "BRJCCg5UYXJnZXREb2N1bWVudBgCIAEoCzIqLmFyaXZpcy52aXNpb24ucmVt",
            "b3RlLnYxLkRvY3VtZW50UmVmZXJlbmNlIokBChJTZXRWaWV3cG9ydFJlcXVl",
            "c3QSLwoIVmlld3BvcnQYASABKAsyHS5hcml2aXMudmlzaW9uLnJlbW90ZS52",
            "MS5SZWN0EkIKDlRhcmdldERvY3VtZW50GAIgASgLMiouYXJpdmlzLnZpc2lv",
            "bi5yZW1vdGUudjEuRG9jdW1lbnRSZWZlcmVuY2Uy6AQKD1ZpZXdlcjJkU2Vy",
            "dmljZRJPCglTZXRBY3RpdmUSKi5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5E",
            "b2N1bWVudFJlZmVyZW5jZRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJaCg9T",
            "ZXRSR0JNZXJnZU1vZGUSLy5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5TZXRS",
            "R0JNZXJnZU1vZGVSZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5EmQK",
            "FFNldENoYW5uZWxQcm9wZXJ0aWVzEjQuYXJpdmlzLnZpc2lvbi5yZW1vdGUu",
            "djEuU2V0Q2hhbm5lbFByb3BlcnRpZXNSZXF1ZXN0GhYuZ29vZ2xlLnByb3Rv",
            "YnVmLkVtcHR5EkwKCFNldFBsYW5lEiguYXJpdmlzLnZpc2lvbi5yZW1vdGUu",
            "djEuU2V0UGxhbmVSZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5ElQK",
            "DFNldFRpbWVwb2ludBIsLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlNldFRp",
            "bWVwb2ludFJlcXVlc3QaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSUgoLU2V0",
            "Vmlld3BvcnQSKy5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5TZXRWaWV3cG9y",
            "dFJlcXVlc3QaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSSgoHU2V0Wm9vbRIn",
            "LmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlNldFpvb21SZXF1ZXN0GhYuZ29v",
            "Z2xlLnByb3RvYnVmLkVtcHR5QhqqAhdhcml2aXMudmlzaW9uLnJlbW90ZS52",
            "MWIGcHJvdG8z"));
      // Reading each dependency's Descriptor first forces that class's own static initializer to
      // run. The GeneratedClrTypeInfo entries are matched to the file's messages by position, and
      // each lists property names in field order, for example Plane then TargetDocument.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, global::calnera.vision.remote.v1.ViewerServiceReflection.Descriptor, global::calnera.vision.remote.v1.DocumentServiceReflection.Descriptor, global::calnera.vision.remote.v1.NumericsReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetPlaneRequest), global::calnera.vision.remote.v1.SetPlaneRequest.Parser, new[]{ "Plane", "TargetDocument" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetViewportRequest), global::calnera.vision.remote.v1.SetViewportRequest.Parser, new[]{ "Viewport", "TargetDocument" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
