#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;

namespace calnera.vision.remote.v1 {
  /// <summary>
  /// Holds only static state, so every client and every server binding in the process shares one
  /// set of marshallers and Method objects. Static field initializers run in the order they are
  /// written. That is why __ServiceName and the marshallers come before the Method fields that read
  /// them: a Method field moved above its marshaller would see that field still null when it is
  /// built.
  /// </summary>
  public static class Viewer3dService
  {
    /// <summary>
    /// Full service name sent on the wire as the first part of every call path,
    /// "/calnera.vision.remote.v1.Viewer3dService/&lt;Method&gt;". Client and server must agree on
    /// it exactly. Renaming it here without renaming it on the other side makes every call fail as
    /// unimplemented.
    /// </summary>
    static readonly string __ServiceName = "calnera.vision.remote.v1.Viewer3dService";

    /// <summary>
    /// Each marshaller pairs the shared __Helper_SerializeMessage with a lambda that parses through
    /// the message type's static Parser. Each type gets its own typed deserializer while all types
    /// share one serializer. This one is used only for the request of SetActive.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.DocumentReference> __Marshaller_calnera_vision_remote_v1_DocumentReference = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.DocumentReference.Parser));
    /// <summary>
    /// Every Method field uses this as its response marshaller, since all fourteen calls return
    /// Empty. Empty has no fields, so a reply from the server serializes to a zero-length payload.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    /// <summary>
    /// Request marshaller for SetRGBMergeMode. The generic argument ties the Parser's type to the
    /// field's type, so pairing a marshaller with the wrong parser fails to compile instead of
    /// misreading bytes at run time.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetRGBMergeModeRequest> __Marshaller_calnera_vision_remote_v1_SetRGBMergeModeRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetRGBMergeModeRequest.Parser));
    /// <summary>
    /// Request marshaller for SetChannelProperties. Serialization for this and all the other
    /// marshallers goes through __Helper_SerializeMessage, so a change in that helper alters all
    /// fifteen at once.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetChannelPropertiesRequest> __Marshaller_calnera_vision_remote_v1_SetChannelPropertiesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetChannelPropertiesRequest.Parser));
    /// <summary>
    /// Request marshaller for SetTimepoint. Its delegates capture nothing per call, only the static
    /// Parser, so one instance serves concurrent calls.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetTimepointRequest> __Marshaller_calnera_vision_remote_v1_SetTimepointRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetTimepointRequest.Parser));
    /// <summary>
    /// Request marshaller for SetZoom, read only by __Method_SetZoom.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetZoomRequest> __Marshaller_calnera_vision_remote_v1_SetZoomRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetZoomRequest.Parser));
    /// <summary>
    /// SetCameraRequest is consumed by the call named SetCameraProperties, so the type name and the
    /// call name differ here, and a search by one will not find the other.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetCameraRequest> __Marshaller_calnera_vision_remote_v1_SetCameraRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetCameraRequest.Parser));
    /// <summary>
    /// SetClippingRequest belongs to the call named SetClippingProperties, the same split between
    /// type name and call name as for the camera call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetClippingRequest> __Marshaller_calnera_vision_remote_v1_SetClippingRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetClippingRequest.Parser));
    /// <summary>
    /// SetLightingRequest belongs to the call named SetLightingProperties, again with the request
    /// type name shorter than the call name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetLightingRequest> __Marshaller_calnera_vision_remote_v1_SetLightingRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetLightingRequest.Parser));
    /// <summary>
    /// Request marshaller for SetScaleZ, read only by __Method_SetScaleZ.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetScaleZRequest> __Marshaller_calnera_vision_remote_v1_SetScaleZRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetScaleZRequest.Parser));
    /// <summary>
    /// Request marshaller for SetSceneProperties. Unlike the camera, clipping and lighting types,
    /// this type name is the call name plus "Request".
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetScenePropertiesRequest> __Marshaller_calnera_vision_remote_v1_SetScenePropertiesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetScenePropertiesRequest.Parser));
    /// <summary>
    /// Request marshaller for SetOpacityCurve, read only by __Method_SetOpacityCurve.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetOpacityCurveRequest> __Marshaller_calnera_vision_remote_v1_SetOpacityCurveRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetOpacityCurveRequest.Parser));
    /// <summary>
    /// Request marshaller for SetRenderMode, read only by __Method_SetRenderMode.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetRenderModeRequest> __Marshaller_calnera_vision_remote_v1_SetRenderModeRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetRenderModeRequest.Parser));
    /// <summary>
    /// Request marshaller for SetBackground, read only by __Method_SetBackground.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetBackgroundRequest> __Marshaller_calnera_vision_remote_v1_SetBackgroundRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetBackgroundRequest.Parser));
    /// <summary>
    /// Last request marshaller. A call added with a new request type needs its marshaller declared
    /// here, above the Method field that reads it, because of the initializer order.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.SetIsoSurfacesRequest> __Marshaller_calnera_vision_remote_v1_SetIsoSurfacesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.SetIsoSurfacesRequest.Parser));
    
    /// <summary>
    /// Joins __ServiceName and "SetActive" into the call path
    /// "/calnera.vision.remote.v1.Viewer3dService/SetActive" that both sides match on. The string,
    /// not the field name, is what travels. MethodType.Unary means one request and one response per
    /// call, which matches the UnaryServerMethod handlers bound below. DocumentReference is the
    /// only request type here not named Set…Request.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.DocumentReference, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetActive = new grpc::Method<global::calnera.vision.remote.v1.DocumentReference, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetActive",
        __Marshaller_calnera_vision_remote_v1_DocumentReference,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Path ".../SetRGBMergeMode". The generic arguments require the SetRGBMergeModeRequest
    /// marshaller for requests and the Empty marshaller for responses, so the compiler rejects any
    /// other pairing.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetRGBMergeModeRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetRGBMergeMode = new grpc::Method<global::calnera.vision.remote.v1.SetRGBMergeModeRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetRGBMergeMode",
        __Marshaller_calnera_vision_remote_v1_SetRGBMergeModeRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Changing only the "SetChannelProperties" string renames the call on the wire. A client and a
    /// server built from different strings then no longer meet, and the server answers the call as
    /// unimplemented.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetChannelPropertiesRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetChannelProperties = new grpc::Method<global::calnera.vision.remote.v1.SetChannelPropertiesRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetChannelProperties",
        __Marshaller_calnera_vision_remote_v1_SetChannelPropertiesRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Like every Method field here it is static readonly, so the descriptor is built once per
    /// process and reused by every client call and every server binding.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetTimepointRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetTimepoint = new grpc::Method<global::calnera.vision.remote.v1.SetTimepointRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetTimepoint",
        __Marshaller_calnera_vision_remote_v1_SetTimepointRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Path ".../SetZoom", paired with the SetZoomRequest marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetZoomRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetZoom = new grpc::Method<global::calnera.vision.remote.v1.SetZoomRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetZoom",
        __Marshaller_calnera_vision_remote_v1_SetZoomRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// The wire name is "SetCameraProperties" while the request type is SetCameraRequest. The
    /// client methods, the server handler and this string all follow the call name, not the type
    /// name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetCameraRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetCameraProperties = new grpc::Method<global::calnera.vision.remote.v1.SetCameraRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetCameraProperties",
        __Marshaller_calnera_vision_remote_v1_SetCameraRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Wire name "SetClippingProperties" with request type SetClippingRequest, the same naming
    /// split as the camera call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetClippingRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetClippingProperties = new grpc::Method<global::calnera.vision.remote.v1.SetClippingRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetClippingProperties",
        __Marshaller_calnera_vision_remote_v1_SetClippingRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Wire name "SetLightingProperties" with request type SetLightingRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetLightingRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetLightingProperties = new grpc::Method<global::calnera.vision.remote.v1.SetLightingRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetLightingProperties",
        __Marshaller_calnera_vision_remote_v1_SetLightingRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Path ".../SetScaleZ", paired with the SetScaleZRequest marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetScaleZRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetScaleZ = new grpc::Method<global::calnera.vision.remote.v1.SetScaleZRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetScaleZ",
        __Marshaller_calnera_vision_remote_v1_SetScaleZRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Path ".../SetSceneProperties", paired with the SetScenePropertiesRequest marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetScenePropertiesRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetSceneProperties = new grpc::Method<global::calnera.vision.remote.v1.SetScenePropertiesRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetSceneProperties",
        __Marshaller_calnera_vision_remote_v1_SetScenePropertiesRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Path ".../SetOpacityCurve", paired with the SetOpacityCurveRequest marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetOpacityCurveRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetOpacityCurve = new grpc::Method<global::calnera.vision.remote.v1.SetOpacityCurveRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetOpacityCurve",
        __Marshaller_calnera_vision_remote_v1_SetOpacityCurveRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Path ".../SetRenderMode", paired with the SetRenderModeRequest marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetRenderModeRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetRenderMode = new grpc::Method<global::calnera.vision.remote.v1.SetRenderModeRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetRenderMode",
        __Marshaller_calnera_vision_remote_v1_SetRenderModeRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Path ".../SetBackground", paired with the SetBackgroundRequest marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetBackgroundRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetBackground = new grpc::Method<global::calnera.vision.remote.v1.SetBackgroundRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetBackground",
        __Marshaller_calnera_vision_remote_v1_SetBackgroundRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// Last of the fourteen calls. A new call needs a field here, four client methods, an entry in
    /// both BindService overloads and a base handler; if any one is left out, that side cannot make
    /// or serve the call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.SetIsoSurfacesRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_SetIsoSurfaces = new grpc::Method<global::calnera.vision.remote.v1.SetIsoSurfacesRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetIsoSurfaces",
        __Marshaller_calnera_vision_remote_v1_SetIsoSurfacesRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      // Reads the first service of the file-level descriptor held by Viewer3DServiceReflection;
      // note that its capital D differs from Viewer3dService here. Index 0 holds only while this
      // service is declared first in its .proto file. If another service were declared ahead of
      // it, this property would return that other service's descriptor. The value is looked up
      // each time the property is read.
      get { return global::calnera.vision.remote.v1.Viewer3DServiceReflection.Descriptor.Services[0]; }
    }

    /// <summary>
    /// Declares no fields of its own: every call goes through the CallInvoker kept by ClientBase.
    /// Every call method is virtual, so a subclass can replace single calls and leave the rest
    /// going to the wire.
    /// </summary>
    public class Viewer3dServiceClient : grpc::ClientBase<Viewer3dServiceClient>
    {
      /// <summary>Creates a new client for Viewer3dService</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public Viewer3dServiceClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for Viewer3dService that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public Viewer3dServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected Viewer3dServiceClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected Viewer3dServiceClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// Packs headers, deadline and cancellation token into CallOptions and forwards to the
      /// options overload. With the defaults, no headers are sent, no deadline is set and the token
      /// never cancels. The blocking form holds the calling thread until the reply arrives, and a
      /// non-OK status surfaces as RpcException.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetActive(global::calnera.vision.remote.v1.DocumentReference request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetActive(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetActive(global::calnera.vision.remote.v1.DocumentReference request, grpc::CallOptions options)
      {
        // Passing the static __Method_SetActive selects both the path and the marshallers. A null
        // host leaves the target to the channel the client was built on.
        return CallInvoker.BlockingUnaryCall(__Method_SetActive, null, options, request);
      }

      /// <summary>
      /// Returns at once with an AsyncUnaryCall. Its ResponseAsync completes with Empty or faults
      /// with RpcException, and awaiting the call itself awaits that response.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetActiveAsync(global::calnera.vision.remote.v1.DocumentReference request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetActiveAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetActiveAsync(global::calnera.vision.remote.v1.DocumentReference request, grpc::CallOptions options)
      {
        // Uses the same Method object as the blocking form, so both forms reach the same server
        // handler and differ only in how the caller waits.
        return CallInvoker.AsyncUnaryCall(__Method_SetActive, null, options, request);
      }

      /// <summary>
      /// Same shape as SetActive. Each of the fourteen calls has four client methods, two blocking
      /// and two asynchronous, and the overloads taking headers, deadline and token only build
      /// CallOptions.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetRGBMergeMode(global::calnera.vision.remote.v1.SetRGBMergeModeRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetRGBMergeMode(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetRGBMergeMode(global::calnera.vision.remote.v1.SetRGBMergeModeRequest request, grpc::CallOptions options)
      {
        // The blocking call for SetRGBMergeMode. Returning without an exception is the only sign
        // of success, since Empty carries no data.
        return CallInvoker.BlockingUnaryCall(__Method_SetRGBMergeMode, null, options, request);
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetRGBMergeModeAsync(global::calnera.vision.remote.v1.SetRGBMergeModeRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetRGBMergeModeAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetRGBMergeModeAsync(global::calnera.vision.remote.v1.SetRGBMergeModeRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetRGBMergeMode, null, options, request);
      }

      /// <summary>
      /// Empty carries no data, so a caller learns nothing back beyond success or an RpcException.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetChannelProperties(global::calnera.vision.remote.v1.SetChannelPropertiesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetChannelProperties(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetChannelProperties(global::calnera.vision.remote.v1.SetChannelPropertiesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetChannelProperties, null, options, request);
      }

      /// <summary>
      /// The asynchronous SetChannelProperties call. The AsyncUnaryCall is IDisposable, and
      /// disposing it before it completes cancels the call.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetChannelPropertiesAsync(global::calnera.vision.remote.v1.SetChannelPropertiesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetChannelPropertiesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetChannelPropertiesAsync(global::calnera.vision.remote.v1.SetChannelPropertiesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetChannelProperties, null, options, request);
      }

      /// <summary>
      /// A deadline given here applies to this single call. Once the deadline passes, the call ends
      /// with a DeadlineExceeded status, raised as RpcException.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetTimepoint(global::calnera.vision.remote.v1.SetTimepointRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetTimepoint(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetTimepoint(global::calnera.vision.remote.v1.SetTimepointRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetTimepoint, null, options, request);
      }

      /// <summary>
      /// Cancelling the token ends the wait with an RpcException whose status is Cancelled.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetTimepointAsync(global::calnera.vision.remote.v1.SetTimepointRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetTimepointAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetTimepointAsync(global::calnera.vision.remote.v1.SetTimepointRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetTimepoint, null, options, request);
      }

      /// <summary>
      /// Headers passed here become request metadata and are sent ahead of the SetZoomRequest
      /// message.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetZoom(global::calnera.vision.remote.v1.SetZoomRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetZoom(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetZoom(global::calnera.vision.remote.v1.SetZoomRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetZoom, null, options, request);
      }

      /// <summary>
      /// The asynchronous SetZoom call. Several asynchronous calls can be started from one client
      /// without waiting for earlier replies, since the client keeps no per-call state of its own.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetZoomAsync(global::calnera.vision.remote.v1.SetZoomRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetZoomAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetZoomAsync(global::calnera.vision.remote.v1.SetZoomRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetZoom, null, options, request);
      }

      /// <summary>
      /// Takes a SetCameraRequest although the method and the wire call are named
      /// SetCameraProperties, matching __Method_SetCameraProperties.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetCameraProperties(global::calnera.vision.remote.v1.SetCameraRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetCameraProperties(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetCameraProperties(global::calnera.vision.remote.v1.SetCameraRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetCameraProperties, null, options, request);
      }

      /// <summary>
      /// The asynchronous camera call. Response headers and trailers are reachable through the
      /// returned AsyncUnaryCall, not through the Empty result.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetCameraPropertiesAsync(global::calnera.vision.remote.v1.SetCameraRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetCameraPropertiesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetCameraPropertiesAsync(global::calnera.vision.remote.v1.SetCameraRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetCameraProperties, null, options, request);
      }

      /// <summary>
      /// Takes a SetClippingRequest for the call named SetClippingProperties. The options it builds
      /// go straight to the overload below, which does the invocation.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetClippingProperties(global::calnera.vision.remote.v1.SetClippingRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetClippingProperties(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetClippingProperties(global::calnera.vision.remote.v1.SetClippingRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetClippingProperties, null, options, request);
      }

      /// <summary>
      /// The asynchronous clipping call. It returns before the server has seen the request, so two
      /// calls started back to back have no order guaranteed by this code.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetClippingPropertiesAsync(global::calnera.vision.remote.v1.SetClippingRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetClippingPropertiesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetClippingPropertiesAsync(global::calnera.vision.remote.v1.SetClippingRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetClippingProperties, null, options, request);
      }

      /// <summary>
      /// Takes a SetLightingRequest for the call named SetLightingProperties. Its behavior on
      /// failure is the same as for the other blocking calls.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetLightingProperties(global::calnera.vision.remote.v1.SetLightingRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetLightingProperties(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetLightingProperties(global::calnera.vision.remote.v1.SetLightingRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetLightingProperties, null, options, request);
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetLightingPropertiesAsync(global::calnera.vision.remote.v1.SetLightingRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetLightingPropertiesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetLightingPropertiesAsync(global::calnera.vision.remote.v1.SetLightingRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetLightingProperties, null, options, request);
      }

      /// <summary>
      /// Blocking SetScaleZ call. Like the others it is virtual, so a test subclass can override
      /// this overload or the options one on its own.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetScaleZ(global::calnera.vision.remote.v1.SetScaleZRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetScaleZ(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetScaleZ(global::calnera.vision.remote.v1.SetScaleZRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetScaleZ, null, options, request);
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetScaleZAsync(global::calnera.vision.remote.v1.SetScaleZRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetScaleZAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetScaleZAsync(global::calnera.vision.remote.v1.SetScaleZRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetScaleZ, null, options, request);
      }

      /// <summary>
      /// Blocking SetSceneProperties call. The options overload below is the one that actually
      /// reaches the CallInvoker.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetSceneProperties(global::calnera.vision.remote.v1.SetScenePropertiesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetSceneProperties(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetSceneProperties(global::calnera.vision.remote.v1.SetScenePropertiesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetSceneProperties, null, options, request);
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetScenePropertiesAsync(global::calnera.vision.remote.v1.SetScenePropertiesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetScenePropertiesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetScenePropertiesAsync(global::calnera.vision.remote.v1.SetScenePropertiesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetSceneProperties, null, options, request);
      }

      /// <summary>
      /// Blocking SetOpacityCurve call. The request message is serialized through the shared helper
      /// when the call is invoked.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetOpacityCurve(global::calnera.vision.remote.v1.SetOpacityCurveRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetOpacityCurve(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetOpacityCurve(global::calnera.vision.remote.v1.SetOpacityCurveRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetOpacityCurve, null, options, request);
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetOpacityCurveAsync(global::calnera.vision.remote.v1.SetOpacityCurveRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetOpacityCurveAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetOpacityCurveAsync(global::calnera.vision.remote.v1.SetOpacityCurveRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetOpacityCurve, null, options, request);
      }

      /// <summary>
      /// Blocking SetRenderMode call, with the same convenience defaults as the others.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetRenderMode(global::calnera.vision.remote.v1.SetRenderModeRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetRenderMode(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetRenderMode(global::calnera.vision.remote.v1.SetRenderModeRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetRenderMode, null, options, request);
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetRenderModeAsync(global::calnera.vision.remote.v1.SetRenderModeRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetRenderModeAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetRenderModeAsync(global::calnera.vision.remote.v1.SetRenderModeRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetRenderMode, null, options, request);
      }

      /// <summary>
      /// Blocking SetBackground call, with the same convenience defaults as the others.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetBackground(global::calnera.vision.remote.v1.SetBackgroundRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetBackground(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetBackground(global::calnera.vision.remote.v1.SetBackgroundRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetBackground, null, options, request);
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetBackgroundAsync(global::calnera.vision.remote.v1.SetBackgroundRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetBackgroundAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetBackgroundAsync(global::calnera.vision.remote.v1.SetBackgroundRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetBackground, null, options, request);
      }

      /// <summary>
      /// Blocking SetIsoSurfaces call, the last pair of client methods. Its options overload and
      /// its asynchronous pair follow the same pattern.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetIsoSurfaces(global::calnera.vision.remote.v1.SetIsoSurfacesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetIsoSurfaces(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty SetIsoSurfaces(global::calnera.vision.remote.v1.SetIsoSurfacesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetIsoSurfaces, null, options, request);
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetIsoSurfacesAsync(global::calnera.vision.remote.v1.SetIsoSurfacesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetIsoSurfacesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> SetIsoSurfacesAsync(global::calnera.vision.remote.v1.SetIsoSurfacesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetIsoSurfaces, null, options, request);
      }
      /// <summary>
      /// ClientBase calls this when it needs a copy of the client with changed configuration, for
      /// example from WithHost. A subclass adding its own state must override it, or the copy comes
      /// back as a plain Viewer3dServiceClient.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected override Viewer3dServiceClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new Viewer3dServiceClient(configuration);
      }
    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public static grpc::ServerServiceDefinition BindService(Viewer3dServiceBase serviceImpl)
    {
      // Builds a fixed definition for a server that takes ServerServiceDefinition objects. Each
      // AddMethod turns a virtual method of serviceImpl into a handler delegate, so the overrides
      // in serviceImpl's actual type are the ones that run. serviceImpl must not be null here,
      // because creating a delegate from a null instance throws.
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_SetActive, serviceImpl.SetActive)
          .AddMethod(__Method_SetRGBMergeMode, serviceImpl.SetRGBMergeMode)
          .AddMethod(__Method_SetChannelProperties, serviceImpl.SetChannelProperties)
          .AddMethod(__Method_SetTimepoint, serviceImpl.SetTimepoint)
          .AddMethod(__Method_SetZoom, serviceImpl.SetZoom)
          .AddMethod(__Method_SetCameraProperties, serviceImpl.SetCameraProperties)
          .AddMethod(__Method_SetClippingProperties, serviceImpl.SetClippingProperties)
          .AddMethod(__Method_SetLightingProperties, serviceImpl.SetLightingProperties)
          .AddMethod(__Method_SetScaleZ, serviceImpl.SetScaleZ)
          .AddMethod(__Method_SetSceneProperties, serviceImpl.SetSceneProperties)
          .AddMethod(__Method_SetOpacityCurve, serviceImpl.SetOpacityCurve)
          .AddMethod(__Method_SetRenderMode, serviceImpl.SetRenderMode)
          .AddMethod(__Method_SetBackground, serviceImpl.SetBackground)
          .AddMethod(__Method_SetIsoSurfaces, serviceImpl.SetIsoSurfaces).Build();
    }

    /// <summary>Registers the service methods with the given service binder.</summary>
    /// <param name="serviceBinder">The service binder used to register the service methods.</param>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public static void BindService(grpc::ServiceBinderBase serviceBinder, Viewer3dServiceBase serviceImpl)
    {
      // Registers each call with a binder instead of building a definition; this is the overload
      // named by BindServiceMethod on the base class. When serviceImpl is null, every call is
      // still registered, with a null handler, because creating a delegate from a null instance
      // would throw.
      serviceBinder.AddMethod(__Method_SetActive, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.DocumentReference, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetActive));
      serviceBinder.AddMethod(__Method_SetRGBMergeMode, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetRGBMergeModeRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetRGBMergeMode));
      serviceBinder.AddMethod(__Method_SetChannelProperties, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetChannelPropertiesRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetChannelProperties));
      serviceBinder.AddMethod(__Method_SetTimepoint, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetTimepointRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetTimepoint));
      serviceBinder.AddMethod(__Method_SetZoom, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetZoomRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetZoom));
      // The type argument is SetCameraRequest for the call named SetCameraProperties, the same
      // pairing as in the Method field.
      serviceBinder.AddMethod(__Method_SetCameraProperties, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetCameraRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetCameraProperties));
      serviceBinder.AddMethod(__Method_SetClippingProperties, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetClippingRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetClippingProperties));
      serviceBinder.AddMethod(__Method_SetLightingProperties, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetLightingRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetLightingProperties));
      serviceBinder.AddMethod(__Method_SetScaleZ, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetScaleZRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetScaleZ));
      serviceBinder.AddMethod(__Method_SetSceneProperties, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetScenePropertiesRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetSceneProperties));
      serviceBinder.AddMethod(__Method_SetOpacityCurve, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetOpacityCurveRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetOpacityCurve));
      serviceBinder.AddMethod(__Method_SetRenderMode, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetRenderModeRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetRenderMode));
      serviceBinder.AddMethod(__Method_SetBackground, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetBackgroundRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetBackground));
      // Both BindService overloads list the same fourteen calls in the same order. A call left out
      // of one overload would be missing only on servers that bind through that overload.
      serviceBinder.AddMethod(__Method_SetIsoSurfaces, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.SetIsoSurfacesRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.SetIsoSurfaces));
    }

    /// <summary>
    /// Static generic class, so its field is computed once for each closed message type on first
    /// use. Every later parse of that type reads the cached flag instead of repeating the
    /// reflection check.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
        /// <summary>
        /// Holds when T implements IBufferMessage. In that case __Helper_DeserializeMessage parses
        /// from the received sequence instead of from a copied array.
        /// </summary>
        public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    /// <summary>
    /// The one serializer behind all fifteen marshallers. It takes IMessage so that a single method
    /// fits every message type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
        // This is checked for each message at run time, while the parse side caches the same test
        // per type.
        if (message is global::Google.Protobuf.IBufferMessage)
        {
            // The payload length must be set before writing so the transport knows the size of the
            // frame. CalculateSize walks the message once to get it.
            context.SetPayloadLength(message.CalculateSize());
            // Writes the message straight into the transport's buffer writer, with no intermediate
            // byte array.
            global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
            // Complete with no argument finishes the payload written through the buffer writer.
            // The return skips the fallback below, which would complete the context a second time.
            context.Complete();
            return;
        }
        // Fallback for messages without IBufferMessage: the whole message is copied into a new
        // array and handed over in one Complete call, costing one extra allocation per message.
        context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    /// <summary>
    /// The shared deserializer. T and the parser come from the lambda of each marshaller, and the
    /// constraint limits it to protobuf messages.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
        // The cached per-type flag picks the parse path without reflection on each message.
        if (__Helper_MessageCache<T>.IsBufferMessage)
        {
            // Parses directly from the received ReadOnlySequence, which may span several segments,
            // so no contiguous copy is made.
            return parser.ParseFrom(context.PayloadAsReadOnlySequence());
        }
        // Otherwise the payload is first copied into a new array. An empty payload gives an empty
        // array, and parsing it yields a message with every field at its default.
        return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    /// <summary>Base class for server-side implementations of Viewer3dService</summary>
    [grpc::BindServiceMethod(typeof(Viewer3dService), "BindService")]
    public abstract class Viewer3dServiceBase
    {
      /// <summary>
      /// Every handler is virtual, and its default body throws. A server subclass can override only
      /// the calls it serves, and the others fail call by call instead of at startup.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetActive(global::calnera.vision.remote.v1.DocumentReference request, grpc::ServerCallContext context)
      {
        // Thrown directly instead of returned as a faulted Task. The server turns the exception's
        // status into the call's status, so the client gets an RpcException with
        // StatusCode.Unimplemented.
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// An override returns Task&lt;Empty&gt;, and completing that task with an Empty message is
      /// what ends the call successfully for the client.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetRGBMergeMode(global::calnera.vision.remote.v1.SetRGBMergeModeRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetChannelProperties(global::calnera.vision.remote.v1.SetChannelPropertiesRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// The ServerCallContext gives the handler the call's deadline, cancellation token and
      /// request headers, so it can stop work once the client has given up.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetTimepoint(global::calnera.vision.remote.v1.SetTimepointRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetZoom(global::calnera.vision.remote.v1.SetZoomRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// The handler receives a SetCameraRequest under the call name SetCameraProperties, the same
      /// pairing used by the client and by both BindService overloads.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetCameraProperties(global::calnera.vision.remote.v1.SetCameraRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// A handler that throws an RpcException of its own passes that status to the client, just as
      /// the default body passes Unimplemented.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetClippingProperties(global::calnera.vision.remote.v1.SetClippingRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetLightingProperties(global::calnera.vision.remote.v1.SetLightingRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetScaleZ(global::calnera.vision.remote.v1.SetScaleZRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetSceneProperties(global::calnera.vision.remote.v1.SetScenePropertiesRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// Same default as the other handlers: until SetOpacityCurve is overridden, each call to it
      /// ends as unimplemented.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetOpacityCurve(global::calnera.vision.remote.v1.SetOpacityCurveRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetRenderMode(global::calnera.vision.remote.v1.SetRenderModeRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetBackground(global::calnera.vision.remote.v1.SetBackgroundRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> SetIsoSurfaces(global::calnera.vision.remote.v1.SetIsoSurfacesRequest request, grpc::ServerCallContext context)
      {
        // Default for the last of the fourteen handlers. It behaves like every other default here
        // until a subclass overrides SetIsoSurfaces.
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

  }
}
#endregion
