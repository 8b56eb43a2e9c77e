/*
 * Bridges incoming IPC calls to .NET members for one script session. The constructor registers the
 * current thread with the script's thread tracker and creates an instance manager that maps
 * objects to numeric ids; Dispose releases both. CallObject and CallStatic resolve a caller for
 * the type name and invoke the member through it, passing the session's instance manager. They
 * turn the outcome or any exception into a CallResultCode and, on failure, write an encoded error
 * description into the return buffer. DropInstanceIds lets the remote side release ids it no
 * longer references.
 */
using System;
using System.Linq;

using calnera.scripting.ipc.preferences;
using calnera.scripting.ipc.protocol;
using calnera.scripting.ipc.protocolhelper;
using calnera.scripting.ipc.protocolhelper.contracts;
using calnera.scripting.ipc.protocolhelper.encoder;
using calnera.scripting.ipc.server;
using calnera.scripting.ipc.start.callvision4d.fromreflection;

using Microsoft.Extensions.Logging;

namespace calnera.scripting.ipc.start.callvision4d
{
    /// <summary>
    /// 
    /// "Server" that implements the hooks for the infrastructure that runs the specific API.
    /// 
    /// This specific implementation supports compile time and reflection time registration
    /// of marshaling code. It accepts an instance that resolves types to object references and
    /// object references to types and uses that for all serialization.
    /// 
    /// One instance belongs to one script session.
    /// 
    /// </summary>
    public class APISessionOnTypes : ICallVision4dSession, IDisposable
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(APISessionOnTypes));

        /// <summary>
        /// Resolves type names to instance and static callers; when it is a
        /// ScriptingTypeCallResolver, it also provides the table of serializable types.
        /// </summary>
        private readonly IScriptingCallerManager Vision4dTypes;
        /// <summary>
        /// Undone in Dispose; with an ActiveScriptSession as tracker, this is a per-thread
        /// registration that has to be disposed on the constructing thread.
        /// </summary>
        private readonly System.IDisposable UsingThisThreadForCurrentSession;
        /// <summary>
        /// Shared by every call in this session, so ids returned by one call can be passed as
        /// arguments to later calls.
        /// </summary>
        private readonly ScriptingInstanceManager Vision4dInstances;
        private readonly bool LogCalls;

        public APISessionOnTypes(IScriptingCallerManager caller, IScriptThreadTracker threadTracker)
        {
            this.Vision4dTypes = caller ?? throw new ArgumentNullException(nameof(caller), "ScriptCallerManager is null");
            this.UsingThisThreadForCurrentSession = threadTracker.RegisterCurrentThreadForCurrentScript();

            this.Vision4dInstances = new ScriptingInstanceManager(caller);

            // Read once at construction, so changing the preference later does not affect an
            // existing session.
            this.LogCalls = IPCPreferences.DebugCallLogging;
        }

        #region IDisposable
        public void Dispose()
        {
            // Session objects are released before the thread registration is undone.
            this.Vision4dInstances.Dispose();
            this.UsingThisThreadForCurrentSession.Dispose();
        }
        #endregion

        #region ICallVision4dSession - publically visible API
        public Type[] GetTypesToIgnoreTypeConverterFor()
        {
            // Returns the types whose mapping is ManualCode; any other kind of caller manager has
            // no such table, so the result is null and callers must handle that.
            if(this.Vision4dTypes is ScriptingTypeCallResolver resolver)
            {
                return resolver.AllTypes.DirectySerializableTypes.Where(kv => kv.Value.MapType == PythonNonScriptingTypeMapping.Map.ManualCode).Select(kv => kv.Key).ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses two try levels. The inner one covers the member invocation and maps its exceptions
        /// to InvalidCallParameter or ExceptionInCall. The outer one catches failures while
        /// resolving the caller, including exceptions thrown while encoding an error in the inner
        /// catches, and reports InternalError.
        /// </summary>
        public CallResultCode CallObject(string typeName, uint instanceId, string memberName, ArraySegment<byte>? encodedParameters, IValueEncoder encoder, ArraySegment<byte>? unencodedRawData, out byte[] encodedReturnValue, out byte[] additionalRawResultData)
        {
            try
            {
                var caller = this.Vision4dTypes.ResolveInstanceCaller(typeName);
                // An unknown type returns TypeNotFound with both outputs null and no encoded
                // error.
                if(caller is null)
                {
                    encodedReturnValue = null;
                    additionalRawResultData = null;

                    return CallResultCode.TypeNotFound;
                }

                try
                {
                    if(this.LogCalls) Log.Info($"{typeName}[{instanceId}].{memberName} start");

                    EInstanceCallResult subres = caller.Call(this.Vision4dInstances, instanceId, memberName, encoder, encodedParameters, unencodedRawData, out encodedReturnValue, out additionalRawResultData);

                    if(this.LogCalls) Log.Info($"{typeName}[{instanceId}].{memberName} done");

                    // The ArgumentException for an unexpected enum value is thrown inside the
                    // inner try, so it reaches the remote side as ExceptionInCall, not
                    // InternalError.
                    switch(subres)
                    {
                        case EInstanceCallResult.OK:
                            return CallResultCode.Success;
                        case EInstanceCallResult.InstanceNotFound:
                            return CallResultCode.InstanceNotFound;
                        case EInstanceCallResult.MemberNotFound:
                            return CallResultCode.MemberNotFound;
                        default:
                            throw new ArgumentException("unhandled result: " + subres.ToString());
                    }


                }
                catch(ValueDecodingException e)
                {
                    // OnlyInnerException logs the wrapped cause when there is one, while the full
                    // exception is still encoded for the caller.
                    Log.Warn("Scripting call failed with decoding problem", OnlyInnerException(e));

                    // The error payload is encoded with the encoder the caller supplied, so the
                    // remote side decodes it the same way as a normal return value.
                    encodedReturnValue = encoder.Encode(error_info.FromException(e));
                    additionalRawResultData = null;

                    return CallResultCode.InvalidCallParameter;
                }
                catch(Exception e)
                {
                    // Every other failure raised by the invoked member ends up here as
                    // ExceptionInCall, including the ArgumentException MemberCaller throws for an
                    // instance of the wrong type.
                    Log.Warn("Scripting call failed", OnlyInnerException(e));
                    
                    encodedReturnValue = encoder.Encode(error_info.FromException(e));
                    additionalRawResultData = null;

                    return CallResultCode.ExceptionInCall;
                }
            }
            catch(Exception e)
            {
                // Logged at Info with the full exception, unlike the Warn-level failures of the
                // call itself.
                Log.Info("Unexpected error in scripting call infrastructure", e);

                encodedReturnValue = encoder.Encode(error_info.FromException(e));
                additionalRawResultData = null;

                return CallResultCode.InternalError;
            }
        }

        public CallResultCode CallStatic(string typeName, string memberName, ArraySegment<byte>? encodedParameters, IValueEncoder encoder, ArraySegment<byte>? unencodedRawData, out byte[] encodedReturnValue, out byte[] additionalRawResultData)
        {
            try
            {
                var caller = this.Vision4dTypes.ResolveStaticCaller(typeName);
                if(caller is null)
                {
                    encodedReturnValue = null;
                    additionalRawResultData = null;

                    return CallResultCode.TypeNotFound;
                }

                try
                {
                    if(this.LogCalls) Log.Info($"{typeName}.{memberName} start");

                    // The static caller reports only whether the member was found, so false
                    // becomes MemberNotFound.
                    bool subres = caller.Call(this.Vision4dInstances, memberName, encoder, encodedParameters, unencodedRawData, out encodedReturnValue, out additionalRawResultData);
                    
                    if(this.LogCalls) Log.Info($"{typeName}.{memberName} done");

                    if(subres)
                    {
                        return CallResultCode.Success;
                    }
                    else
                    {
                        return CallResultCode.MemberNotFound;
                    }
                }
                catch(ValueDecodingException e)
                {
                    Log.Warn("Scripting call failed with decoding problem", OnlyInnerException(e));

                    encodedReturnValue = encoder.Encode(error_info.FromException(e));
                    additionalRawResultData = null;

                    return CallResultCode.InvalidCallParameter;
                }
                catch(Exception e)
                {
                    Log.Warn("Scripting call failed", OnlyInnerException(e));

                    encodedReturnValue = encoder.Encode(error_info.FromException(e));
                    additionalRawResultData = null;

                    return CallResultCode.ExceptionInCall;
                }
            }
            catch(Exception e)
            {
                Log.Info("Unexpected error in scripting infrastructure", e);

                encodedReturnValue = encoder.Encode(error_info.FromException(e));
                additionalRawResultData = null;

                return CallResultCode.InternalError;
            }
        }

        public void DropInstanceIds(uint[] instanceIds)
        {
            // The ids are those the session's instance manager handed out in earlier call results.
            this.Vision4dInstances.DropInstanceIds(instanceIds);
        }
        #endregion     

        private static Exception OnlyInnerException(Exception decodeException)
        {
            // Returns the inner exception when present and otherwise the exception itself; a null
            // argument yields null.
            return decodeException?.InnerException ?? decodeException;
        }
    }
}
