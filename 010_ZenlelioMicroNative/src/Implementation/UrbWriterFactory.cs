/*
 * Creates a new UnbufferedWriter from the given create options on each call.
 */
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation;

internal class UrbWriterFactory : IUnbufferedWriterFactory
{
    public IUnbufferedWriter CreateUrbWriter(UrbCreateOptions createOptions)
    {
        return new UnbufferedWriter(createOptions);
    }
}
