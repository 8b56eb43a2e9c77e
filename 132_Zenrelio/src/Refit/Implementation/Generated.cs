/*
 * Implements the model-store interface as a thin HTTP client built on Refit's request builder.
 * Each method asks the builder for a request function by method name and an empty parameter-type
 * list, runs that function on the shared HttpClient with an empty argument array, and casts the
 * returned object to the interface's task type. The constructor stores the client and builder, and
 * every call reuses them. The public methods and the explicit interface implementations do the
 * same work, so a call reaches the same request whether it goes through the class or through
 * IAiModelStore.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Zenrelio.AiModel.Models.V100;
using Zenrelio.AiModel.Store;
using Zenrelio.AiModel.Store.V100;

namespace Refit.Implementation
{
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [Zenrelio.AiModelRefitInternalGenerated.Preserve]
    [Obfuscation(Exclude = true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    static class Generated
    {
        [ExcludeFromCodeCoverage]
        [DebuggerNonUserCode]
        [Zenrelio.AiModelRefitInternalGenerated.Preserve]
        [Obfuscation(Exclude = true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        class ZenrelioAiModelStoreV100IAiModelStore : IAiModelStore
        {
            private readonly IRequestBuilder requestBuilder;

            
            public HttpClient Client { get; }

            public ZenrelioAiModelStoreV100IAiModelStore(HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }



            /// <inheritdoc />
            public Task<ApiVersionInfo[]> GetVersionAsync()
            {
                var arguments = new object[] {};
                // The name string must match the interface method exactly, and the empty Type
                // array selects the overload that takes no parameters.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetVersionAsync", new Type[] {  });
                // The cast works only when the builder's function returns a task of this exact
                // type; any other type throws InvalidCastException.
                return (Task<ApiVersionInfo[]>)func(Client, arguments);
            }

            /// <inheritdoc />
            public Task<System.Collections.Generic.IList<Zenrelio.AiModel.Models.V100.AiModel>> GetAiModelsAsync()
            {
                var arguments = new object[] {};
                var func = requestBuilder.BuildRestResultFuncForMethod("GetAiModelsAsync", new Type[] {  });
                return (Task<System.Collections.Generic.IList<Zenrelio.AiModel.Models.V100.AiModel>>)func(Client, arguments);
            }
            

            /// <summary>
            /// Calls made through an IAiModelStore reference bind to this explicit implementation
            /// rather than the public method above, so both paths must stay identical.
            /// </summary>
            Task<ApiVersionInfo[]> global::Zenrelio.AiModel.Store.V100.IAiModelStore.GetVersionAsync()
            {
                var arguments = new object[] {};
                var func = requestBuilder.BuildRestResultFuncForMethod("GetVersionAsync", new Type[] {  });
                return (Task<ApiVersionInfo[]>)func(Client, arguments);
            }

            Task<System.Collections.Generic.IList<Zenrelio.AiModel.Models.V100.AiModel>> global::Zenrelio.AiModel.Store.V100.IAiModelStore.GetAiModelsAsync()
            {
                var arguments = new object[] {};
                var func = requestBuilder.BuildRestResultFuncForMethod("GetAiModelsAsync", new Type[] {  });
                return (Task<System.Collections.Generic.IList<Zenrelio.AiModel.Models.V100.AiModel>>)func(Client, arguments);
            }

        }
    }
}
