/*
 * Callback for instance member calls. It takes an instance id, member name, resolver, encoder,
 * encoded parameters and raw data, and returns encoded results through out arrays.
 */
using System;

#nullable enable
namespace calnera.scripting.ipc.start.callvision4d
{
    /// <summary>
    /// Separates success from an unknown instance and an unknown member.
    /// </summary>
    public enum EInstanceCallResult { OK, InstanceNotFound, MemberNotFound };

    /// <summary>
    /// Gets called for instance member calls.
    /// </summary>
    public interface IInstanceMemberCaller
    {
        EInstanceCallResult Call(
            IScriptingInstanceResolver resolver,
            uint instanceId,
            string memberName,
            protocolhelper.contracts.IValueEncoder encoder,
            ArraySegment<byte>? encodedParameters,
            ArraySegment<byte>? unencodedRawData,
            out Byte[]? encodedReturnValue,
            out Byte[]? additionalRawResultData
        );
    }
}
