/*
 * Callback for static member calls, taking a member name, resolver, encoder and encoded input and
 * returning encoded results.
 */
using System;

#nullable enable
namespace calnera.scripting.ipc.start.callvision4d
{

    /// <summary>
    /// Gets called for static calls.
    /// </summary>
    public interface IStaticMemberCaller
    {
        /// <summary>
        /// The result is only a bool, with no instance or member distinction.
        /// </summary>
        bool Call(
            IScriptingInstanceResolver resolver,
            string memberName,
            protocolhelper.contracts.IValueEncoder encoder,
            ArraySegment<byte>? encodedParameters,
            ArraySegment<byte>? unencodedRawData,
            out Byte[]? encodedReturnValue,
            out Byte[]? additionalRawResultData
        );
    }
}
