#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace calnera.vision.remote.v1 {
  public static class PipelineService
  {
    static readonly string __ServiceName = "calnera.vision.remote.v1.PipelineService";

    #region Marshallers
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      #endif
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.DocumentReference> __Marshaller_calnera_vision_remote_v1_DocumentReference = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.DocumentReference.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.GetPipelinesResponse> __Marshaller_calnera_vision_remote_v1_GetPipelinesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.GetPipelinesResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.PipelineInfo> __Marshaller_calnera_vision_remote_v1_PipelineInfo = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.PipelineInfo.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.OpenPipelineRequest> __Marshaller_calnera_vision_remote_v1_OpenPipelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.OpenPipelineRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::calnera.vision.remote.v1.ImportPipelineRequest> __Marshaller_calnera_vision_remote_v1_ImportPipelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::calnera.vision.remote.v1.ImportPipelineRequest.Parser));
    #endregion

    #region Descriptors
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::calnera.vision.remote.v1.PipelineServiceReflection.Descriptor.Services[0]; }
    }
    #endregion

    #region Methods
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.DocumentReference, global::calnera.vision.remote.v1.GetPipelinesResponse> __Method_GetPipelines = new grpc::Method<global::calnera.vision.remote.v1.DocumentReference, global::calnera.vision.remote.v1.GetPipelinesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetPipelines",
        __Marshaller_calnera_vision_remote_v1_DocumentReference,
        __Marshaller_calnera_vision_remote_v1_GetPipelinesResponse);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.DocumentReference, global::calnera.vision.remote.v1.PipelineInfo> __Method_GetActivePipeline = new grpc::Method<global::calnera.vision.remote.v1.DocumentReference, global::calnera.vision.remote.v1.PipelineInfo>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetActivePipeline",
        __Marshaller_calnera_vision_remote_v1_DocumentReference,
        __Marshaller_calnera_vision_remote_v1_PipelineInfo);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.OpenPipelineRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_OpenPipeline = new grpc::Method<global::calnera.vision.remote.v1.OpenPipelineRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "OpenPipeline",
        __Marshaller_calnera_vision_remote_v1_OpenPipelineRequest,
        __Marshaller_google_protobuf_Empty);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::calnera.vision.remote.v1.ImportPipelineRequest, global::calnera.vision.remote.v1.PipelineInfo> __Method_ImportPipeline = new grpc::Method<global::calnera.vision.remote.v1.ImportPipelineRequest, global::calnera.vision.remote.v1.PipelineInfo>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ImportPipeline",
        __Marshaller_calnera_vision_remote_v1_ImportPipelineRequest,
        __Marshaller_calnera_vision_remote_v1_PipelineInfo);

    #endregion

    #region Client
    /// <summary>Client for PipelineService</summary>
    public class PipelineServiceClient : grpc::ClientBase<PipelineServiceClient>
    {
      /// <summary>Creates a new client for PipelineService</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public PipelineServiceClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for PipelineService that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public PipelineServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected PipelineServiceClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected PipelineServiceClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// Lists all pipelines in given documents
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::calnera.vision.remote.v1.GetPipelinesResponse GetPipelines(global::calnera.vision.remote.v1.DocumentReference request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetPipelines(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Lists all pipelines in given documents
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::calnera.vision.remote.v1.GetPipelinesResponse GetPipelines(global::calnera.vision.remote.v1.DocumentReference request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetPipelines, null, options, request);
      }
      /// <summary>
      /// Lists all pipelines in given documents
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::calnera.vision.remote.v1.GetPipelinesResponse> GetPipelinesAsync(global::calnera.vision.remote.v1.DocumentReference request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetPipelinesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Lists all pipelines in given documents
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::calnera.vision.remote.v1.GetPipelinesResponse> GetPipelinesAsync(global::calnera.vision.remote.v1.DocumentReference request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetPipelines, null, options, request);
      }
      /// <summary>
      /// Gets the active pipeline
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::calnera.vision.remote.v1.PipelineInfo GetActivePipeline(global::calnera.vision.remote.v1.DocumentReference request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetActivePipeline(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Gets the active pipeline
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::calnera.vision.remote.v1.PipelineInfo GetActivePipeline(global::calnera.vision.remote.v1.DocumentReference request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetActivePipeline, null, options, request);
      }
      /// <summary>
      /// Gets the active pipeline
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::calnera.vision.remote.v1.PipelineInfo> GetActivePipelineAsync(global::calnera.vision.remote.v1.DocumentReference request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetActivePipelineAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Gets the active pipeline
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::calnera.vision.remote.v1.PipelineInfo> GetActivePipelineAsync(global::calnera.vision.remote.v1.DocumentReference request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetActivePipeline, null, options, request);
      }
      /// <summary>
      /// Opens the given pipeline in Viewer
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty OpenPipeline(global::calnera.vision.remote.v1.OpenPipelineRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return OpenPipeline(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Opens the given pipeline in Viewer
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty OpenPipeline(global::calnera.vision.remote.v1.OpenPipelineRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_OpenPipeline, null, options, request);
      }
      /// <summary>
      /// Opens the given pipeline in Viewer
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> OpenPipelineAsync(global::calnera.vision.remote.v1.OpenPipelineRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return OpenPipelineAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Opens the given pipeline in Viewer
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> OpenPipelineAsync(global::calnera.vision.remote.v1.OpenPipelineRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_OpenPipeline, null, options, request);
      }
      /// <summary>
      /// Imports a pipeline
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::calnera.vision.remote.v1.PipelineInfo ImportPipeline(global::calnera.vision.remote.v1.ImportPipelineRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ImportPipeline(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Imports a pipeline
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::calnera.vision.remote.v1.PipelineInfo ImportPipeline(global::calnera.vision.remote.v1.ImportPipelineRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ImportPipeline, null, options, request);
      }
      /// <summary>
      /// Imports a pipeline
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::calnera.vision.remote.v1.PipelineInfo> ImportPipelineAsync(global::calnera.vision.remote.v1.ImportPipelineRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ImportPipelineAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Imports a pipeline
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::calnera.vision.remote.v1.PipelineInfo> ImportPipelineAsync(global::calnera.vision.remote.v1.ImportPipelineRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ImportPipeline, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected override PipelineServiceClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new PipelineServiceClient(configuration);
      }
    }

    #endregion

    #region Service base class
    /// <summary>Base class for server-side implementations of PipelineService</summary>
    [grpc::BindServiceMethod(typeof(PipelineService), "BindService")]
    public abstract class PipelineServiceBase
    {
      /// <summary>
      /// Lists all pipelines in given documents
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::calnera.vision.remote.v1.GetPipelinesResponse> GetPipelines(global::calnera.vision.remote.v1.DocumentReference request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// Gets the active pipeline
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::calnera.vision.remote.v1.PipelineInfo> GetActivePipeline(global::calnera.vision.remote.v1.DocumentReference request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// Opens the given pipeline in Viewer
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> OpenPipeline(global::calnera.vision.remote.v1.OpenPipelineRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// Imports a pipeline
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::calnera.vision.remote.v1.PipelineInfo> ImportPipeline(global::calnera.vision.remote.v1.ImportPipelineRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

    #endregion

    #region Service binding helpers
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public static grpc::ServerServiceDefinition BindService(PipelineServiceBase serviceImpl)
    {
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_GetPipelines, serviceImpl.GetPipelines)
          .AddMethod(__Method_GetActivePipeline, serviceImpl.GetActivePipeline)
          .AddMethod(__Method_OpenPipeline, serviceImpl.OpenPipeline)
          .AddMethod(__Method_ImportPipeline, serviceImpl.ImportPipeline).Build();
    }

    /// <summary>Register service method with the service binder with or without implementation. Useful when customizing the service binding logic.
    /// Note: this method is part of an experimental API that can change or be removed without any prior notice.</summary>
    /// <param name="serviceBinder">Service methods will be bound by calling <c>AddMethod</c> on this object.</param>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public static void BindService(grpc::ServiceBinderBase serviceBinder, PipelineServiceBase serviceImpl)
    {
      serviceBinder.AddMethod(__Method_GetPipelines, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.DocumentReference, global::calnera.vision.remote.v1.GetPipelinesResponse>(serviceImpl.GetPipelines));
      serviceBinder.AddMethod(__Method_GetActivePipeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.DocumentReference, global::calnera.vision.remote.v1.PipelineInfo>(serviceImpl.GetActivePipeline));
      serviceBinder.AddMethod(__Method_OpenPipeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.OpenPipelineRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.OpenPipeline));
      serviceBinder.AddMethod(__Method_ImportPipeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::calnera.vision.remote.v1.ImportPipelineRequest, global::calnera.vision.remote.v1.PipelineInfo>(serviceImpl.ImportPipeline));
    }

    #endregion
  }
}
#endregion
