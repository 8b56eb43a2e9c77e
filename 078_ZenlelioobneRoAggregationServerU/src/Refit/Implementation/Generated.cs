/*
 * Implements IAggregationServerUpsertRestApi on top of Refit. Each operation packs its arguments
 * into an object array. It then asks the injected IRequestBuilder for a delegate chosen by method
 * name and parameter types, runs that delegate with the stored HttpClient, and awaits the task it
 * returns. The client and builder are set once in the constructor and shared by every call. No
 * other state is kept between requests.
 */
namespace Refit.Implementation {
    using global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi;
    using global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests;
    using global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;
    using global::Zenlelio.obneRo.AggregationServer.Upsert.RestApiRefitInternalGenerated;

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::Zenlelio.obneRo.AggregationServer.Upsert.RestApiRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class Generated {
        /// <summary>
        /// Runs when the module loads, and its body does nothing. The DynamicDependency attribute
        /// marks every member of Generated as needed, so trimming keeps the nested client class.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(Generated))]
        public static void Initialize() {
        }

        /// <summary>
        /// Client class that carries two copies of each operation, a public one and an explicit
        /// interface one, with identical bodies. Calls made through an
        /// IAggregationServerUpsertRestApi reference reach the explicit versions.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Zenlelio.obneRo.AggregationServer.Upsert.RestApiRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class ZeissobneRoAggregationServerUpsertRestApiIAggregationServerUpsertRestApi : global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.IAggregationServerUpsertRestApi
        {
            /// <summary>
            /// Passed to every request delegate, and nothing in this class disposes it.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Supplies, for a given method name and parameter type list, the delegate that takes
            /// the client and the arguments and returns the call's task.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// Neither argument is checked here, so a null builder only fails when the first
            /// operation calls it.
            /// </summary>
            public ZeissobneRoAggregationServerUpsertRestApiIAggregationServerUpsertRestApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// Signature used by the builder to find UpsertRunFeaturesRegionsAsync. Its order
            /// (path, request, token) must match the arguments array built in the method.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(string), typeof(global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertRunFeaturesRegionsRequest), typeof(global::System.Threading.CancellationToken) };

            /// <summary>
            /// Signature for UpsertStatisticsAsync, in the same path, request, token order as its
            /// arguments array.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(string), typeof(global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertStatisticsRequest), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertRunFeaturesRegionsResponse> UpsertRunFeaturesRegionsAsync(string path, global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertRunFeaturesRegionsRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                // Positions line up one to one with ______typeParameters, so reordering either one
                // hands values to the wrong parameters.
                var ______arguments = new object[] { path, request, cancellationToken };
                // Lookup is by this literal name. If the interface method is renamed, the string
                // must change with it.
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UpsertRunFeaturesRegionsAsync", ______typeParameters);
                // The delegate returns object, so its result is cast to the typed task that yields
                // the response record.
                var ______task = (global::System.Threading.Tasks.Task<global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertRunFeaturesRegionsResponse>)______func(Client, ______arguments);
                // ConfigureAwait(false) lets the continuation run without returning to a captured
                // synchronization context.
                return await ______task.ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task UpsertStatisticsAsync(string path, global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertStatisticsRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { path, request, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UpsertStatisticsAsync", ______typeParameters0);
                // Only a non-generic Task is cast here, because this operation yields no response
                // value.
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                // Awaiting lets any failure from the request surface to the caller as an
                // exception.
                await ______task.ConfigureAwait(false);
            }
            /// <summary>
            /// Same types as ______typeParameters, held separately for the explicit interface
            /// implementation below.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(string), typeof(global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertRunFeaturesRegionsRequest), typeof(global::System.Threading.CancellationToken) };

            /// <summary>
            /// Same types as ______typeParameters0, used by the explicit UpsertStatisticsAsync.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(string), typeof(global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertStatisticsRequest), typeof(global::System.Threading.CancellationToken) };

            /// <summary>
            /// Explicit interface version, which takes precedence for interface-typed calls. Its
            /// steps match the public method, but it passes ______typeParameters1.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertRunFeaturesRegionsResponse> global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.IAggregationServerUpsertRestApi.UpsertRunFeaturesRegionsAsync(string path, global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertRunFeaturesRegionsRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { path, request, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UpsertRunFeaturesRegionsAsync", ______typeParameters1);
                var ______task = (global::System.Threading.Tasks.Task<global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertRunFeaturesRegionsResponse>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit interface version of UpsertStatisticsAsync, and it uses
            /// ______typeParameters2.
            /// </summary>
            async global::System.Threading.Tasks.Task global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.IAggregationServerUpsertRestApi.UpsertStatisticsAsync(string path, global::Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests.UpsertStatisticsRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { path, request, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UpsertStatisticsAsync", ______typeParameters2);
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                await ______task.ConfigureAwait(false);
            }
        }
    }
}

namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApiRefitInternalGenerated
{
    using System;

    /// <summary>
    /// Marker attribute placed on the client types above. Its two public flag fields default to
    /// false, and it has no behavior of its own.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
