/*
 * Builds the protobuf schema description for the 3D viewer service and exposes it through the
 * Descriptor property. The static constructor joins a series of base64 chunks, decodes them to the
 * serialized descriptor bytes, and links them with the descriptors of six dependent schemas: the
 * Empty well-known type, viewer service, document service, numerics, viewer3d and color. It also
 * maps each of nine request message classes to its parser and property names. The first read of
 * Descriptor runs the constructor, which in turn reads each dependency's Descriptor, so the
 * dependencies are built before this one.
 */
#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace calnera.vision.remote.v1 {

	/// <summary>
	/// A static class cannot be instantiated, so its only state is the shared descriptor field that
	/// the static constructor fills in.
	/// </summary>
	public static class Viewer3DServiceReflection {

		#region Descriptor
		/// <summary>File descriptor for Viewer3dService.proto</summary>
		public static pbr::FileDescriptor Descriptor {
			// Returns the field the static constructor assigned. If that constructor throws, the
			// runtime raises a TypeInitializationException on this and every later access instead
			// of returning a value.
			get { return descriptor; }
		}
		/// <summary>
		/// Assigned in exactly one place, the static constructor, and not written again afterwards.
		/// </summary>
		private static pbr::FileDescriptor descriptor;

		/// <summary>
		/// The runtime runs a static constructor at most once per application domain, before the
		/// first member access. Concurrent first readers of Descriptor therefore all see the same
		/// single descriptor instance.
		/// </summary>
		static Viewer3DServiceReflection() {
			// The chunks are concatenated before decoding, so the full text must be valid base64
			// as a whole. Convert.FromBase64String throws FormatException on bad input, and that
			// exception would surface as a type initialization failure. Any edit to these chunks
			// changes the serialized schema, which must still match the message classes registered
			// below.
			byte[] descriptorData = global::System.Convert.FromBase64String(
				string.Concat(
					"ChVWaWV3ZXIzZFNlcnZpY2UucHJvdG8SF2FyaXZpcy52aXNpb24ucmVtb3Rl",
					"LnYxGhtnb29nbGUvcHJvdG9idWYvZW1wdHkucHJvdG8aE1ZpZXdlclNlcnZp",
					"Y2UucHJvdG8aFURvY3VtZW50U2VydmljZS5wcm90bxoYQmFzZVR5cGVzL051",
					"bWVyaWNzLnByb3RvGhhCYXNlVHlwZXMvVmlld2VyM2QucHJvdG8aFUJhc2VU",
					"eXBlcy9Db2xvci5wcm90byLeAwoQU2V0Q2FtZXJhUmVxdWVzdBIyCghQb3Np",
					"dGlvbhgBIAEoCzIgLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlZlY3RvcjMS",
					"MAoGTG9va0F0GAIgASgLMiAuYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuVmVj",
					"dG9yMxIsCgJVcBgDIAEoCzIgLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlZl",
					"Y3RvcjMSLwoFUmlnaHQYBCABKAsyIC5hcml2aXMudmlzaW9uLnJlbW90ZS52",
					"MS5WZWN0b3IzEi8KBUZyb250GAUgASgLMiAuYXJpdmlzLnZpc2lvbi5yZW1v",
					"dGUudjEuVmVjdG9yMxI6Cg5Nb2RlbFRyYW5zZm9ybRgGIAEoCzIiLmFyaXZp",
					"cy52aXNpb24ucmVtb3RlLnYxLk1hdHJpeDR4NBI1CgtNb2RlbENlbnRlchgH",
					"IAEoCzIgLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlZlY3RvcjMSHQoVUGVy",
					"c3BlY3RpdmVEaXN0b3J0aW9uGAggASgCEkIKDlRhcmdldERvY3VtZW50GAkg",
					"ASgLMiouYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuRG9jdW1lbnRSZWZlcmVu",
					"Y2UingEKElNldENsaXBwaW5nUmVxdWVzdBJECg5DbGlwcGluZ1BsYW5lcxgB",
					"IAMoCzIsLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLkNsaXBwaW5nRGVzY3Jp",
					"cHRpb24SQgoOVGFyZ2V0RG9jdW1lbnQYAiABKAsyKi5hcml2aXMudmlzaW9u",
					"LnJlbW90ZS52MS5Eb2N1bWVudFJlZmVyZW5jZSLgAQoSU2V0TGlnaHRpbmdS",
					"ZXF1ZXN0Eg8KB0F6aW11dGgYASABKAESEgoKRWxvbmdhdGlvbhgCIAEoARIR",
					"CglJbnRlbnNpdHkYAyABKAESMAoETW9kZRgEIAEoDjIiLmFyaXZpcy52aXNp",
					"b24ucmVtb3RlLnYxLkxpZ2h0TW9kZRIcChRJc1RvbmVNYXBwaW5nRW5hYmxl",
					"ZBgFIAEoCBJCCg5UYXJnZXREb2N1bWVudBgGIAEoCzIqLmFyaXZpcy52aXNp",
					"b24ucmVtb3RlLnYxLkRvY3VtZW50UmVmZXJlbmNlImYKEFNldFNjYWxlWlJl",
					"cXVlc3QSDgoGU2NhbGVaGAEgASgBEkIKDlRhcmdldERvY3VtZW50GAMgASgL",
					"MiouYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuRG9jdW1lbnRSZWZlcmVuY2Ui",
					"hwIKGVNldFNjZW5lUHJvcGVydGllc1JlcXVlc3QSFAoMSXNCb3hWaXNpYmxl",
					"GAEgASgIEhgKEElzQm94R3JpZFZpc2libGUYAiABKAgSFgoOSXNTY2FsZVZp",
					"c2libGUYAyABKAgSGgoSSXNTY2FsZVRleHRWaXNpYmxlGAQgASgIEiEKGUlz",
					"T3JpZW50YXRpb25Dcm9zc1Zpc2libGUYBSABKAgSHwoXSXNPcmllbnRhdGlv",
					"bkNyb3NzT25Cb3gYBiABKAgSQgoOVGFyZ2V0RG9jdW1lbnQYByABKAsyKi5h",
					"cml2aXMudmlzaW9uLnJlbW90ZS52MS5Eb2N1bWVudFJlZmVyZW5jZSKlAQoW",
					"U2V0T3BhY2l0eUN1cnZlUmVxdWVzdBJHCg1PcGFjaXR5Q3VydmVzGAEgAygL",
					"MjAuYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuT3BhY2l0eUN1cnZlRGVzY3Jp",
					"cHRpb24SQgoOVGFyZ2V0RG9jdW1lbnQYAiABKAsyKi5hcml2aXMudmlzaW9u",
					"LnJlbW90ZS52MS5Eb2N1bWVudFJlZmVyZW5jZSKNAQoUU2V0UmVuZGVyTW9k",
					"ZVJlcXVlc3QSMQoETW9kZRgBIAEoDjIjLmFyaXZpcy52aXNpb24ucmVtb3Rl",
					"LnYxLlJlbmRlck1vZGUSQgoOVGFyZ2V0RG9jdW1lbnQYAiABKAsyKi5hcml2",
					"aXMudmlzaW9uLnJlbW90ZS52MS5Eb2N1bWVudFJlZmVyZW5jZSKKAQoUU2V0",
					"QmFja2dyb3VuZFJlcXVlc3QSLgoFQ29sb3IYASABKAsyHy5hcml2aXMudmlz",
					"aW9uLnJlbW90ZS52MS5Db2xvcjMSQgoOVGFyZ2V0RG9jdW1lbnQYAiABKAsy",
					"Ki5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5Eb2N1bWVudFJlZmVyZW5jZSKg",
					"AQoVU2V0SXNvU3VyZmFjZXNSZXF1ZXN0EkMKC0lzb1N1cmZhY2VzGAEgAygL",
					"Mi4uYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuSXNvU3VyZmFjZURlc2NyaXB0",
					"aW9uEkIKDlRhcmdldERvY3VtZW50GAIgASgLMiouYXJpdmlzLnZpc2lvbi5y",
					"ZW1vdGUudjEuRG9jdW1lbnRSZWZlcmVuY2Uy9AkKD1ZpZXdlcjNkU2Vydmlj",
					"ZRJPCglTZXRBY3RpdmUSKi5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5Eb2N1",
					"bWVudFJlZmVyZW5jZRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJaCg9TZXRS",
					"R0JNZXJnZU1vZGUSLy5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5TZXRSR0JN",
					"ZXJnZU1vZGVSZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5EmQKFFNl",
					"dENoYW5uZWxQcm9wZXJ0aWVzEjQuYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEu",
					"U2V0Q2hhbm5lbFByb3BlcnRpZXNSZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVm",
					"LkVtcHR5ElQKDFNldFRpbWVwb2ludBIsLmFyaXZpcy52aXNpb24ucmVtb3Rl",
					"LnYxLlNldFRpbWVwb2ludFJlcXVlc3QaFi5nb29nbGUucHJvdG9idWYuRW1w",
					"dHkSSgoHU2V0Wm9vbRInLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlNldFpv",
					"b21SZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5ElgKE1NldENhbWVy",
					"YVByb3BlcnRpZXMSKS5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5TZXRDYW1l",
					"cmFSZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5ElwKFVNldENsaXBw",
					"aW5nUHJvcGVydGllcxIrLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlNldENs",
					"aXBwaW5nUmVxdWVzdBoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJcChVTZXRM",
					"aWdodGluZ1Byb3BlcnRpZXMSKy5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5T",
					"ZXRMaWdodGluZ1JlcXVlc3QaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSTgoJ",
					"U2V0U2NhbGVaEikuYXJpdmlzLnZpc2lvbi5yZW1vdGUudjEuU2V0U2NhbGVa",
					"UmVxdWVzdBoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJgChJTZXRTY2VuZVBy",
					"b3BlcnRpZXMSMi5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5TZXRTY2VuZVBy",
					"b3BlcnRpZXNSZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5EloKD1Nl",
					"dE9wYWNpdHlDdXJ2ZRIvLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlNldE9w",
					"YWNpdHlDdXJ2ZVJlcXVlc3QaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSVgoN",
					"U2V0UmVuZGVyTW9kZRItLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlNldFJl",
					"bmRlck1vZGVSZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5ElYKDVNl",
					"dEJhY2tncm91bmQSLS5hcml2aXMudmlzaW9uLnJlbW90ZS52MS5TZXRCYWNr",
					"Z3JvdW5kUmVxdWVzdBoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJYCg5TZXRJ",
					"c29TdXJmYWNlcxIuLmFyaXZpcy52aXNpb24ucmVtb3RlLnYxLlNldElzb1N1",
					"cmZhY2VzUmVxdWVzdBoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eUIaqgIXYXJp",
					"dmlzLnZpc2lvbi5yZW1vdGUudjFiBnByb3RvMw=="));
			// FromGeneratedCode resolves the imports named in the bytes against the dependency
			// array and wires up the message and service definitions. In the outer
			// GeneratedClrTypeInfo, the first argument is the file-level enum types and the second
			// is the file-level extensions; both are null here, and the nested array lists the
			// messages. The library matches that array to the descriptor's messages by position,
			// so its order must follow the order of the messages in the schema. In each entry, the
			// property names follow the field order of that message. For example, SetScaleZRequest
			// lists ScaleZ then TargetDocument. The trailing nulls mean the message has no oneofs,
			// nested enums, extensions or nested messages.
			descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
				new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, global::calnera.vision.remote.v1.ViewerServiceReflection.Descriptor, global::calnera.vision.remote.v1.DocumentServiceReflection.Descriptor, global::calnera.vision.remote.v1.NumericsReflection.Descriptor, global::calnera.vision.remote.v1.Viewer3DReflection.Descriptor, global::calnera.vision.remote.v1.ColorReflection.Descriptor, },
				new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetCameraRequest), global::calnera.vision.remote.v1.SetCameraRequest.Parser, new[]{ "Position", "LookAt", "Up", "Right", "Front", "ModelTransform", "ModelCenter", "PerspectiveDistortion", "TargetDocument" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetClippingRequest), global::calnera.vision.remote.v1.SetClippingRequest.Parser, new[]{ "ClippingPlanes", "TargetDocument" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetLightingRequest), global::calnera.vision.remote.v1.SetLightingRequest.Parser, new[]{ "Azimuth", "Elongation", "Intensity", "Mode", "IsToneMappingEnabled", "TargetDocument" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetScaleZRequest), global::calnera.vision.remote.v1.SetScaleZRequest.Parser, new[]{ "ScaleZ", "TargetDocument" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetScenePropertiesRequest), global::calnera.vision.remote.v1.SetScenePropertiesRequest.Parser, new[]{ "IsBoxVisible", "IsBoxGridVisible", "IsScaleVisible", "IsScaleTextVisible", "IsOrientationCrossVisible", "IsOrientationCrossOnBox", "TargetDocument" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetOpacityCurveRequest), global::calnera.vision.remote.v1.SetOpacityCurveRequest.Parser, new[]{ "OpacityCurves", "TargetDocument" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetRenderModeRequest), global::calnera.vision.remote.v1.SetRenderModeRequest.Parser, new[]{ "Mode", "TargetDocument" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetBackgroundRequest), global::calnera.vision.remote.v1.SetBackgroundRequest.Parser, new[]{ "Color", "TargetDocument" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::calnera.vision.remote.v1.SetIsoSurfacesRequest), global::calnera.vision.remote.v1.SetIsoSurfacesRequest.Parser, new[]{ "IsoSurfaces", "TargetDocument" }, null, null, null, null)
				}));
		}
		#endregion
	}
}
#endregion Designer generated code
