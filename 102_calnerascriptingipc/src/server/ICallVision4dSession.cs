/*
 * Server-side session that carries out decoded remote calls: static member calls by type name,
 * member calls on an object picked by type and instance id, and dropping instance ids. Both call
 * methods report a CallResultCode and hand back encoded return bytes plus optional raw result
 * bytes, using the encoder passed in. The session is disposable.
 */
#nullable enable
using calnera.scripting.ipc.protocolhelper.contracts;
using System;

namespace calnera.scripting.ipc.server {
    internal interface ICallVision4dSession : IDisposable {

        Type[] GetTypesToIgnoreTypeConverterFor();

        public protocol.CallResultCode CallStatic(
            string type,
            string member,
            ArraySegment<byte>? encodedParameters,
            IValueEncoder encoder,
            ArraySegment<byte>? unencodedRawData,
            out byte[]? encodedReturnValue,
            out byte[]? additionalRawResultData
            
        );

        public protocol.CallResultCode CallObject(
            string type, uint instanceId,
            string member,
            ArraySegment<byte>? encodedParameters,
            IValueEncoder encoder,
            ArraySegment<byte>? unencodedRawData,
            out byte[]? encodedReturnValue,
            out byte[]? additionalRawResultData
        );

        public void DropInstanceIds(uint[] instanceIds);
    }
}
